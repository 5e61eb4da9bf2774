namespace Scada.WebEngine.WebApplication.Contracts
{
    /// <summary>
    /// Контракт результата установки нового фильтра источнка данных.
    /// </summary>
    public class UpdateDataSourceFilterResult : BaseResult
    {
        /// <summary>
        /// Общее количество сообщений.
        /// </summary>
        public int TotalCount { get; private set; }

        /// <summary>
        /// Инициализирует новый экземпляр результата установки нового фильтра источнка данных.
        /// </summary>
        /// <param name="totalCount">Общее количество сообщений.</param>
        public UpdateDataSourceFilterResult(int totalCount)
            : base(true)
        {
            // The count is returned by the event message controller after it applies the filter.
            // The error constructor leaves it zero, so check IsSuccessfull first.
            TotalCount = totalCount;
        }

        /// <summary>
        /// Инициализирует новый экземпляр результата установки нового фильтра источнка данных.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        public UpdateDataSourceFilterResult(string errorMessage)
            : base(false, errorMessage)
        {
        }
    }
}
