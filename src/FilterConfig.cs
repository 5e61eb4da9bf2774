using System.Web.Mvc;

namespace Scada.WebEngine.WebApplication
{
	/// <summary>
	/// Filter for exceptions.
	/// </summary>
	public class FilterConfig
	{
		/// <summary>
		/// Registers exception handler.
		/// </summary>
		public static void RegisterGlobalFilters(GlobalFilterCollection filters)
		{
			// Added globally, so it applies to every MVC action.
			filters.Add(new JsonErrorHandlingAttribute());
		}
	}
}
