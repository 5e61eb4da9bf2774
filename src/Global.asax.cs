/*
 * Sets up the web application at start: installs an assembly resolver, then registers areas,
 * global filters and routes, and closes shared state when the application ends.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Scada.WebEngine.WebApplication
{
	/// <summary>
	/// Web application
	/// </summary>
	public class WebApiApplication : System.Web.HttpApplication
	{
		/// <summary>
		/// Application start
		/// </summary>
		protected void Application_Start()
		{
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

			AreaRegistration.RegisterAllAreas();
			FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
			RouteConfig.RegisterRoutes(RouteTable.Routes);
		}

		/// <summary>
		/// Application end
		/// </summary>
		/// <remarks>Does not fire every time when server is stopped</remarks>
		protected void Application_End()
		{
			Global.Close();
		}

		private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			if (args.Name.Contains("CDNetWrapper"))
			{
				// Keeps the text before the first comma, which is the simple assembly name, and
				// loads that .dll from the bin subfolder that matches the process bitness.
				var dllName = args.Name.Split(',')[0];
				return Assembly.LoadFile(GetDllFolder() + dllName + ".dll");
			}

			// Any other failed assembly load is left unresolved.
			return null;
		}

		private string GetBaseDirectoryAppBinPath()
		{
			// Uses the code base rather than a possibly shadow-copied location, which gives the
			// folder of the deployed bin.
			return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).LocalPath);
		}

		private string GetSubBinPathDependingOnBitness()
		{
			if (!Environment.Is64BitProcess)
			{
				return @"x86\";
			}

			return @"x64\";
		}

		private string GetDllFolder()
		{
			return Path.Combine(GetBaseDirectoryAppBinPath(), GetSubBinPathDependingOnBitness());
		}
	}
}
