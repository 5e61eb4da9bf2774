/*
 * Guards writes to variables before they go to the runtime. The element's Level must not exceed
 * the logged-in user's level, writing must be allowed for the session, and the value must parse as
 * a finite number.
 */
using System;
using System.Globalization;
using Scada.WebEngine.Data;
using Scada.WebEngine.Localization;

namespace Scada.WebEngine.WebLogic.Controllers
{
    /// <summary>Checks user levels and writes variables.</summary>
    public class VariableController
    {
        private readonly WebSessionContext _context;

        internal VariableController(WebSessionContext context)
        {
            _context = context;
        }

        public void CheckUserLevel(string frameId, string elementId, string variableName)
        {
            // With nobody logged in the user level is 0, so any element with a Level above 0 is
            // refused; an unknown frame or element throws first.
            if (_context.ViewController.GetElement(frameId, elementId).Level > _context.UserManagementController.Level)
                throw new AuthorizationFailedException(Resources.WebLogic_AccessDenied);
        }

        public void UpdateValue(string frameId, string elementId, string variableName, object value)
        {
            CheckUserLevel(frameId, elementId, variableName);
            if (!_context.IsWriteAllowed) throw new UserException(Resources.WebLogic_WriteNotAllowed);
            double number;
            // The value is turned into invariant text and parsed back, so 2 and "2.5" pass, while
            // "2,5", "NaN" and "Infinity" are refused.
            if (!double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                || double.IsNaN(number) || double.IsInfinity(number))
                throw new UserException(string.Format(Resources.WebLogic_NotANumber, value));
            _context.Session.Write(variableName, number, _context.UserManagementController.UserName);
        }
    }
}
