/*
 * Maps URLs as controller/action/id, so "/" reaches Home.Index with id optional, while .axd
 * handler requests bypass routing.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Scada.WebEngine.WebApplication
{
	public class RouteConfig
	{
		public static void RegisterRoutes(RouteCollection routes)
		{
			routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

			routes.MapRoute(
				name: "Default",
				url: "{controller}/{action}/{id}",
				defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
			);
		}
	}
}
