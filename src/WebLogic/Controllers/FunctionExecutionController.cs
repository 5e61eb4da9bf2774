/*
 * Looks up a bundle function by name and carries it out through the view controller or the sink.
 * ExecuteFunction first checks the triggering element's level, a check that also fails when the
 * frame or element is unknown; Run skips that check.
 */
using System.Linq;
using Scada.WebEngine.Data;
using Scada.WebEngine.Localization;

namespace Scada.WebEngine.WebLogic.Controllers
{
    /// <summary>Runs the functions of the bundle.</summary>
    public class FunctionExecutionController
    {
        private readonly WebSessionContext _context;

        internal FunctionExecutionController(WebSessionContext context)
        {
            _context = context;
        }

        public void ExecuteFunction(string frameId, string elementId, string functionName, ExecuteFunctionResultValue result)
        {
            _context.VariableController.CheckUserLevel(frameId, elementId, null);
            Run(functionName, result);
        }

        /// <summary>Runs a function without an element (also the startup function).</summary>
        internal void Run(string functionName, ExecuteFunctionResultValue result)
        {
            var f = _context.Template.Functions.FirstOrDefault(x => x.Name == functionName);
            // An unknown name leaves f null, and an unknown type also falls through to the
            // default; both throw.
            switch (f?.Type)
            {
                case "ScreenSwitch": _context.ViewController.ScreenSwitch(f.Frame, f.Screen); break;
                case "CloseFrame": _context.ViewController.CloseFramesById(f.Frame); break;
                case "OpenUrl":
                    // A single URL is opened directly through the sink; zero or several URLs are
                    // handed back in result instead.
                    if (f.Urls.Count == 1) _context.Sink.OpenUrlInNewContext(_context.Session, f.Urls[0]);
                    else result.Urls = f.Urls;
                    break;
                default: throw new UserException(string.Format(Resources.WebLogic_FunctionNotFound, functionName));
            }
        }
    }
}
