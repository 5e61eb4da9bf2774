namespace Scada.WebEngine.WebApplication.Contracts
{
    /// <summary>
    /// Контракт результата задания значения переменной.
    /// </summary>
    public class UpdateVariableResult : BaseResult
    {
        /// <summary>
        /// c'tor.
        /// </summary>
        public UpdateVariableResult() 
            : base(true)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр UpdateVariableResult.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        public UpdateVariableResult(string errorMessage) 
            : base(false, errorMessage)
        {
        }
    }
}
