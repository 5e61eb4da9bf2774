namespace Scada.WebEngine.WebApplication.ViewModels
{
    /// <summary>
    ///  Представление, описывающее DemoMode
    /// </summary>
    public class DemoModeViewModel
    {
        /// <summary>
        /// c-tor
        /// </summary>
        /// <param name="secondsToDemoModeRenewal">Количество секунд до окончания действия демоперсии</param>
        public DemoModeViewModel(int secondsToDemoModeRenewal)
        {
            // Seconds until the demo can be renewed, from GetSecondsToDemoRenewal. The model is
            // built only after the demo has expired.
            SecondsToDemoModeRenewal = secondsToDemoModeRenewal;
        }

        /// <summary>
        /// Количество секунд до окончания действия демоперсии
        /// </summary>
        public int SecondsToDemoModeRenewal { get; private set; }
    }
}
