namespace Scada.WebEngine.WebApplication.Contracts
{
    /// <summary>
    /// Контракт результата закрытия фрейма.
    /// </summary>
    public class CloseFramesByIdResult : BaseResult
    {
        /// <summary>
        /// c'tor.
        /// </summary>
        public CloseFramesByIdResult()
            : base(true)
        {
        }
        /// <summary>
        /// Инициализирует новый экземпляр результата закрытия фрейма.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        public CloseFramesByIdResult(string errorMessage)
            : base(false, errorMessage)
        {
        }
    }
}
