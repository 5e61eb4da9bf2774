/*
 * Serves the administration page and lets an operator drop every live hub client at once, then
 * returns to that page.
 */
using System.Web.Mvc;
using Scada.WebEngine.Localization;

namespace Scada.WebEngine.WebApplication.Controllers
{
    /// <summary>
    /// Контроллер администрирования.
    /// </summary>
    public class AdminController : Controller
    {
        /// <summary>
        /// Отобразить представление.
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            return View("Index");
        }

        /// <summary>
        /// Отключить клиентов.
        /// </summary>
        /// <returns></returns>
        public ActionResult DisconnectAllClients()
        {
            // Passes false as the last argument; the localized text tells the disconnected clients
            // that the disconnect was manual.
            Global.HubManager.DisconnectAllClients(Resources.WebApplication_DisconnectedManually, false);
            return RedirectToAction("Index", "Admin");
        }
    }
}
