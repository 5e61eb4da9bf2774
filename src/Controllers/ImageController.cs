/*
 * Streams an image file from the workspace straight into the HTTP response. The workspace context
 * resolves both the file path and its content type from the id given in the URL.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web.Mvc;
using NLog;

namespace Scada.WebEngine.WebApplication.Controllers
{
    /// <summary>
    /// Image controller.
    /// </summary>
    public class ImageController : Controller
    {
        /// <summary>
        /// Логгер
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// c'tor
        /// </summary>
        public ImageController()
        {
            Logger.Debug("c'tor");
        }

        /// <summary>
        /// Отобразить представление.
        /// </summary>
        /// <param name="id">Название файла картинки.</param>
        /// <returns></returns>
        public ActionResult Value(string id)
        {
            Logger.Debug("Value ('{0}'): Start", id);

            try
            {
                string contentType;
                var path = Global.WorkspaceContext.GetImageFile(id, out contentType);

                Response.ContentType = contentType;
                Response.AddHeader("Content-Disposition", "inline");
                Response.WriteFile(path);
                // CompleteRequest skips the remaining pipeline events once the file is written;
                // the action then returns null, which MVC runs as an empty result, so nothing more
                // is added to the body.
                HttpContext.ApplicationInstance.CompleteRequest();


                Logger.Debug("Value ('{0}'): Completed", id);

                return null;
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown, leaving the error response to ASP.NET.
                Logger.Error(ex, ex.Message);
                throw;
            }
        }
    }
}
