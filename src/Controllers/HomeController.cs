/*
 * Chooses the start page from the license state held by Global.License. The other actions either
 * renew the demo period or recheck the license and then send the browser back to that choice, or
 * return plain dialog views.
 */
using System.Web.Mvc;
using Scada.WebEngine.WebApplication.ViewModels;

namespace Scada.WebEngine.WebApplication.Controllers
{
    /// <summary>
    /// Контроллер главной страницы
    /// </summary>
    public class HomeController : Controller
    {
        /// <summary>
        /// Отобразить представление.
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            // A full license or a running demo opens Index; an expired demo without a license
            // opens DemoMode with the seconds until renewal; anything else opens NotLicensed. A
            // licensed install whose demo has also expired still builds the view model, which is
            // then passed to Index.
            var isLicensed = Global.License.IsLicensed();
            var isDemo = Global.License.IsDemo() && !Global.License.IsDemoExpired();
            var isDemoExpired = Global.License.IsDemo() && Global.License.IsDemoExpired();
            var demoModeViewModel = isDemoExpired ? new DemoModeViewModel(Global.License.GetSecondsToDemoRenewal()) : null;
            var viewName = (isLicensed || isDemo) ? "Index" : (isDemoExpired ? "DemoMode" : "NotLicensed");
            
            return View(viewName, demoModeViewModel);
        }

        /// <summary>
        /// Обновить демоперсию
        /// </summary>
        /// <returns></returns>
        public ActionResult RenewDemoPeriod()
        {
            // Redirecting to Index reruns the license check there, so the page reflects the
            // renewed state.
            Global.License.RenewDemoPeriod();
            return RedirectToAction("Index", "Home");
        }

        /// <summary>
        /// Проверить лицензию.
        /// </summary>
        /// <returns></returns>
        public ActionResult CheckLicense()
        {
            Global.License.CheckLicense();
            return RedirectToAction("Index", "Home");
        }

        /// <summary>
        /// Отобразить представление.
        /// </summary>
        /// <returns></returns>
        public ActionResult SetPointInput()
        {
            return View("SetPointInputDialog");
        }

        /// <summary>
        /// Отобразить представление.
        /// </summary>
        /// <returns></returns>
        public ActionResult LicenseDialog()
        {
            return View("LicenseDialog");
        }

        /// <summary>
        /// Отобразить представление.
        /// </summary>
        /// <returns></returns>
        public ActionResult UrlListDialog()
        {
            return View("UrlListDialog");
        }
    }
}
