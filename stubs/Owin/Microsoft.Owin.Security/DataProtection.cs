// Stand-in for Microsoft.Owin.Security (2.1.0.0), which no registry serves. DPAPI is Windows-only, so on Mono
// SignalR protects its tokens by its own means; these types only let it load and ask.
using System;
using Owin;

namespace Microsoft.Owin.Security.DataProtection
{
    /// <summary>Creates data protectors.</summary>
    public interface IDataProtectionProvider
    {
        /// <summary>Creates a protector for the given purposes.</summary>
        IDataProtector Create(params string[] purposes);
    }

    /// <summary>Protects and unprotects data.</summary>
    public interface IDataProtector
    {
        /// <summary>Protects data.</summary>
        byte[] Protect(byte[] userData);

        /// <summary>Unprotects data.</summary>
        byte[] Unprotect(byte[] protectedData);
    }

    /// <summary>DPAPI provider: not available on this platform.</summary>
    public class DpapiDataProtectionProvider : IDataProtectionProvider
    {
        /// <summary>c'tor</summary>
        public DpapiDataProtectionProvider(string appName)
        {
        }

        /// <summary>DPAPI is Windows-only.</summary>
        public IDataProtector Create(params string[] purposes)
        {
            throw new PlatformNotSupportedException("DPAPI is not available on this platform.");
        }
    }

    /// <summary>Data protection settings of the app builder.</summary>
    public static class AppBuilderExtensions
    {
        /// <summary>The provider the app set, or null.</summary>
        public static IDataProtectionProvider GetDataProtectionProvider(this IAppBuilder app)
        {
            object provider;
            return app.Properties.TryGetValue("security.DataProtectionProvider", out provider) ? provider as IDataProtectionProvider : null;
        }
    }
}
