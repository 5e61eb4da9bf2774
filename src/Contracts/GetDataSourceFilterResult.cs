using Scada.WebEngine.Data.InstanceModel;

namespace Scada.WebEngine.WebApplication.Contracts
{
    /// <summary>
    /// Контракт результата запроса фильтра источника данных.
    /// </summary>
    public class GetDataSourceFilterResult : BaseResult
    {
        /// <summary>
        /// Фильтр источника данных.
        /// </summary>
        public ScreenFilterInstance Filter { get; private set; }

        /// <summary>
        /// Инициализирует новый экземпляр результата запроса фильтра источника данных.
        /// </summary>
        /// <param name="screenFilter">Фильтр источника данных.</param>
        public GetDataSourceFilterResult(ScreenFilterInstance screenFilter)
            : base(true)
        {
            // Set only on success. The error constructor leaves Filter null, so callers should
            // read it only when IsSuccessfull is true.
            Filter = screenFilter;
        }

        /// <summary>
        /// Инициализирует новый экземпляр результата запроса фильтра источника данных.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        public GetDataSourceFilterResult(string errorMessage)
            : base(false, errorMessage)
        {
        }
    }
}
