/*
 * Connection is allowed with a full licence or an unexpired demo.
 */
using CDNetWrapper;

namespace Scada.WebEngine.WebApplication
{
	public static class Extensions
	{
		public static bool IsConnectAllowed(this WebLicence _this)
		{
			return _this.IsLicensed() || (_this.IsDemo() && !_this.IsDemoExpired());
		}
	}
}
