using Scada.WebEngine.WebLogic;

namespace Scada.WebEngine.WebApplication.Contracts
{
    /// <summary>
    /// Контракт результата исполнения функции.
    /// </summary>
    public class ExecuteFunctionResult : BaseResult
    {
        /// <summary>
        /// Значение, описывающее результат исполнения функции.
        /// </summary>
        public ExecuteFunctionResultValue ExecuteFunctionResultValue { get; private set; }

        /// <summary>
        /// c'tor.
        /// </summary>
        /// <param name="executeFunctionResultValue">Значение, описывающее результат исполнения функции.</param>
        public ExecuteFunctionResult(ExecuteFunctionResultValue executeFunctionResultValue)
            : base(true)
        {
            // Only the success constructor sets this value. The error constructor leaves it null,
            // so check IsSuccessfull before reading it.
            ExecuteFunctionResultValue = executeFunctionResultValue;
        }

        /// <summary>
        /// c'tor.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        public ExecuteFunctionResult(string errorMessage)
            : base(false, errorMessage)
        {
        }
    }
}
