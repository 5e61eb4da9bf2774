using System.Web.Mvc;

namespace Scada.WebEngine.WebApplication
{
    /// <summary>
    /// Represents a filter that handles exceptions by on AJAX calls.
    /// </summary>
    public class JsonErrorHandlingAttribute : HandleErrorAttribute
    {
        /// <summary>
        /// Called when exception occures.
        /// </summary>
        /// <param name="filterContext">Filter context.</param>
        public override void OnException(ExceptionContext filterContext)
        {
            // Only AJAX requests with an exception get JSON. Everything else falls back to the
            // standard HandleError handling.
            if (filterContext.HttpContext.Request.IsAjaxRequest() && filterContext.Exception != null)
            {
                filterContext.HttpContext.Response.StatusCode = 500;
                // AllowGet lets the JSON body go out for GET requests, which MVC otherwise
                // refuses. The 500 status still triggers client error handlers.
                filterContext.Result = new JsonResult()
                {
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                    Data = new { Message = filterContext.Exception.Message, StackTrace = filterContext.Exception.StackTrace }
                };
                filterContext.ExceptionHandled = true;
            }
            else
                base.OnException(filterContext);
        }
    }
}
