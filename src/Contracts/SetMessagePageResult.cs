using System.Collections.Generic;
using Scada.WebEngine.Data.ScadaAPI;

namespace Scada.WebEngine.WebApplication.Contracts
{
    /// <summary>
    /// Контракт результата задания текущей страницы сообщений.
    /// </summary>
    public class SetMessagePageResult : BaseResult
    {
        /// <summary>
        /// Страница сообщений.
        /// </summary>
        public IEnumerable<IEventMessage> EventMessages { get; private set; }

        /// <summary>
        /// Общее количество сообщений.
        /// </summary>
        public int TotalCount { get; private set; }

        /// <summary>
        /// Инициализирует новый экземпляр результата задания текущей страницы сообщений.
        /// </summary>
        /// <param name="eventMessages">Страница сообщений.</param>
        /// <param name="totalCount">Общее количество сообщений.</param>
        public SetMessagePageResult(IEnumerable<IEventMessage> eventMessages, int totalCount)
            : base(true)
        {
            // EventMessages is one page while TotalCount counts all messages. For example, 350 in
            // total at 20 per page gives 18 pages.
            EventMessages = eventMessages;
            // The error constructor leaves EventMessages null and TotalCount zero, so a zero count
            // alone does not mean an empty result.
            TotalCount = totalCount;
        }

        /// <summary>
        /// Инициализирует новый экземпляр результата задания текущей страницы сообщений.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        public SetMessagePageResult(string errorMessage)
            : base(false, errorMessage)
        {
        }

    }
}
