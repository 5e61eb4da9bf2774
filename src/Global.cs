using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using CDNetWrapper;
using NLog;
using NLog.Config;
using Scada.Common.Logging;
using Scada.WebEngine.Data;
using Scada.WebEngine.Data.MetadataFormat;
using Scada.WebEngine.Data.TemplateModel;
using Scada.WebEngine.Localization;

namespace Scada.WebEngine.WebApplication
{
	/// <summary>
	/// Класс для хранения статических объектов
	/// </summary>
	public static class Global
	{
		private static readonly object SyncObject = new object();
		private static DataBundleManager _dataBundleManager;
		private static TemplateModelContext _workspaceContext;
		private static WebLicence _webLicense;
		private static HubManager _hubManager;

		static Global()
		{
			// register logger target
			ConfigurationItemFactory.Default.Targets.RegisterDefinition("WebApplicationLog", typeof(LogServiceTarget));
		}

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Закрытие. Закрываем поток к БД
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public static void Close()
		{
			if (_hubManager != null)
			{
				_hubManager.Dispose();
				_hubManager = null;
			}

			if (_workspaceContext != null)
			{
				_workspaceContext.Dispose();
				_workspaceContext = null;
			}

			if (_dataBundleManager != null)
			{
				_dataBundleManager.Dispose();
				_dataBundleManager = null;
			}

			if (_webLicense != null)
			{
				lock (SyncObject)
				{
					if (_webLicense != null)
					{
						_webLicense.DemoExpired -= WebLicenseDemoExpired;
						_webLicense.LicenceGot -= WebLicenseLicenseGot;
						_webLicense.LicenceLost -= WebLicenseLicenseLost;

						_webLicense.Dispose();
						_webLicense = null;
					}
				}
			}
		}

		// probably monitor is too heavy, so use lock instead
		public static TemplateModelContext WorkspaceContext
		{
			get
			{
				if (_workspaceContext == null)
				{
					lock (SyncObject)
					{
						if (_workspaceContext == null)
						{
							if (_dataBundleManager != null)
								_dataBundleManager.Dispose();

							_dataBundleManager = new DataBundleManager(ConfigurationManager.AppSettings["DataDirectoryPath"]);
							_dataBundleManager.FileSystemDataBundleRemoved += DataBundleManager_FileSystemDataBundleRemoved;


						    _workspaceContext = new TemplateModelContext(_dataBundleManager);						    
						}
					}
				}

				return _workspaceContext;
			}
		}

		public static void LoadBundle()
		{
			if (_dataBundleManager == null)
			{
				return;
			}

			lock (SyncObject)
			{
				if (!_dataBundleManager.IsDataBundleValid)
				{
					var bundleName = _dataBundleManager.GetDataBundles().First();
					_dataBundleManager.LoadDataBundle(bundleName);
				}
			}
		}

		private static void DataBundleManager_FileSystemDataBundleRemoved(object sender, EventArgs e)
		{
			// inform all clients
			HubManager.DisconnectAllClients(Resources.WebApplication_DataBundleFileRemoved, force: false);

			// release data model
			_workspaceContext.Dispose();
			_workspaceContext = null;
		}

		public static HubManager HubManager
		{
			get
			{
				if (_hubManager == null)
				{
					lock (SyncObject)
					{
						if (_hubManager == null)
						{
							_hubManager = new HubManager();
						}
					}
				}
				return _hubManager;
			}
		}

		public static WebLicence License
		{
			get
			{
				if (_webLicense == null)
				{
					lock (SyncObject)
					{
						if (_webLicense == null)
						{
							// logging
						    LogServiceTarget.StartLogging();

							// check license
							_webLicense = new WebLicence();
							_webLicense.DemoExpired += WebLicenseDemoExpired;
							_webLicense.LicenceGot += WebLicenseLicenseGot;
							_webLicense.LicenceLost += WebLicenseLicenseLost;

							var licenseCheckStopWatch = new Stopwatch();

							try
							{
								licenseCheckStopWatch.Start();

								_webLicense.CheckLicense();
							}
							finally
							{
								licenseCheckStopWatch.Stop();
							}

							Logger.Info("License check time was {0} ms", licenseCheckStopWatch.ElapsedMilliseconds);
						}
					}
				}
				return _webLicense;
			}
		}

		public static bool IsClientSideLoggingEnabled
		{
			get { return GetConfigurationValue("EnableClientSideLogging"); }
		}

		public static bool AreDetailedErrorsEnabled
		{
			get { return GetConfigurationValue("EnableDetailedErrors"); }
		}

		public static string ConnectorServer
		{
			get { return ConfigurationManager.AppSettings["ConnectorServer"]; }
		}

        public static string AutoLogInUserName
        {
            get { return ConfigurationManager.AppSettings["AutoLogin_Username"]; }
        }

        public static string AutoLogInPassword
        {
            get { return ConfigurationManager.AppSettings["AutoLogin_Password"]; }
        }

		private static bool GetConfigurationValue(string key)
		{
			bool result;

			bool.TryParse(ConfigurationManager.AppSettings[key], out result);
			return result;
		}

		private static void WebLicenseLicenseLost()
		{
			// inform all clients
			HubManager.DisconnectAllClients("License has been lost.", force: true);
		}

		private static void WebLicenseLicenseGot()
		{
		}

		private static void WebLicenseDemoExpired()
		{
			// inform all clients
			HubManager.DisconnectAllClients("License has been lost.", force: true);
		}

		public static bool IsDebug
		{
			get
			{
#if DEBUG
				return true;
#else
				return false;
#endif
			}
		}
	}
}
