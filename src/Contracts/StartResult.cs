namespace Scada.WebEngine.WebApplication.Contracts
{
    /// <summary>
    /// Контракт результата запуска WebLogic.
    /// </summary>
    public class StartResult : BaseResult
    {
        /// <summary>
        /// Начальное значение соли.
        /// </summary>
        /// <value>
        /// Соль сервера.
        /// </value>
        public string ServerSalt { get; private set; }

        /// <summary>
        /// Признак демо-режима.
        /// </summary>
        /// <value>
        /// Признак демо-режима.
        /// </value>
        public bool IsDemoMode { get; private set; }

        /// <summary>
        /// Количество секунд до конца демо-версии.
        /// </summary>
        /// <value>
        /// Количество секунд до конца демо-версии.
        /// </value>
        public int SecondsToDemoExpiry { get; private set; }

        /// <summary>
        /// Initializes a new instance of the start result.
        /// </summary>
        /// <param name="isDemoMode">if set to <c>true</c> if demo mode.</param>
        /// <param name="secondsToDemoExpiry">Seconds to demo expiry.</param>
        /// <param name="serverSalt">Server salt.</param>
        public StartResult(bool isDemoMode,int secondsToDemoExpiry, string serverSalt) 
            : base(true, null)
        {
            // ServerSalt is whatever the session Start call returned. The error constructor leaves
            // it null, IsDemoMode false and SecondsToDemoExpiry zero, whatever the license state.
            ServerSalt = serverSalt;
            // The hub reads both demo values from the license once Start finishes, so the
            // countdown is measured from that moment.
            SecondsToDemoExpiry = secondsToDemoExpiry;
            IsDemoMode = isDemoMode;
        }

        /// <summary>
        /// Initializes a new instance of the start result.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        public StartResult(string message) 
            : base(false, message)
        {
        }
    }
}
