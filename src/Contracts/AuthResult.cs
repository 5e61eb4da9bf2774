namespace Scada.WebEngine.WebApplication.Contracts
{
    /// <summary>
    /// Результат авторизации.
    /// </summary>
    public class AuthResult : BaseResult
    {
        /// <summary>
        /// Начальное значение соли.
        /// </summary>
        /// <value>
        /// The server salt.
        /// </value>
        public string ServerSalt { get; private set; }

        /// <summary>
        /// Initializes a new instance of the auth result.
        /// </summary>
        /// <param name="serverSalt">Server salt.</param>
        public AuthResult( string serverSalt)
            : base(true)
        {
            // Success form: IsSuccessfull is true and ErrorMessage stays null.
            ServerSalt = serverSalt;
        }

        /// <summary>
        /// Initializes a new instance of the auth result.
        /// </summary>
        /// <param name="authSucessfull">if set to <c>true</c> [auth successfull].</param>
        /// <param name="serverSalt">Server salt.</param>
        /// <param name="message">The message.</param>
        public AuthResult(bool authSucessfull, string serverSalt, string message)
            : base(authSucessfull, message)
        {
            // The failure form still carries the salt, so a failed log-in returns the current
            // server salt along with the message.
            ServerSalt = serverSalt;
        }
    }
}
