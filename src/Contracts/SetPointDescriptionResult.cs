using Scada.WebEngine.WebLogic;

namespace Scada.WebEngine.WebApplication.Contracts
{
    /// <summary>
    /// Контракт результата запроса данных для ввода значения.
    /// </summary>
    public class SetPointDescriptionResult : BaseResult
    {
        /// <summary>
        /// Данные для задания.
        /// </summary>
        public SetPointDescription SetPointDescription { get; private set; }

        /// <summary>
        /// Инициализирует новый экземпляр результата запроса данных для ввода значения.
        /// </summary>
        /// <param name="setPointDescription">Данные для задания.</param>
        public SetPointDescriptionResult(SetPointDescription setPointDescription)
            : base(true)
        {
            // Only the success constructor sets this. On the error path it stays null and
            // ErrorMessage holds the text to show.
            SetPointDescription = setPointDescription;
        }

        /// <summary>
        /// Инициализирует новый экземпляр SetPointDescriptionResult.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        public SetPointDescriptionResult(string errorMessage)
            : base(false, errorMessage)
        {
        }
    }
}
