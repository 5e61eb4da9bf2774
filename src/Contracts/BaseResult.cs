namespace Scada.WebEngine.WebApplication.Contracts
{
    /// <summary>
    /// Result of server operation.
    /// </summary>
    public abstract class BaseResult
    {
        /// <summary>
        /// If true - operation was successfull.
        /// </summary>
        public bool IsSuccessfull { get; private set; }

        /// <summary>
        /// Error message.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Initializes a new instance of the base result.
        /// </summary>
        /// <param name="isSucessfull">if set to <c>true</c> [is sucessfull].</param>
        /// <param name="errorMessage">The error message.</param>
        protected BaseResult(bool isSucessfull, string errorMessage)
        {
            // The two properties are set only in the constructors. Their private setters keep a
            // result unchanged once it is built.
            IsSuccessfull = isSucessfull;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Initializes a new instance of the base result.
        /// </summary>
        /// <param name="isSucessfull">if set to <c>true</c> [is sucessfull].</param>
        protected BaseResult(bool isSucessfull)
        {
            // ErrorMessage is left null here, so success results built through this overload carry
            // no message.
            IsSuccessfull = isSucessfull;
        }
    }
}
