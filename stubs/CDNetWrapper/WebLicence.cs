// Stand-in for the licence library's client, whose licence server is not available: it always refuses.
// No setting, key or date makes it grant a licence.
using System;

namespace CDNetWrapper
{
    /// <summary>Licence of the web engine, as the licence server grants it: never.</summary>
    public class WebLicence : IDisposable
    {
        /// <summary>Raised when the demo period ends.</summary>
        public event Action DemoExpired;

        /// <summary>Raised when a licence is granted.</summary>
        public event Action LicenceGot;

        /// <summary>Raised when the licence is lost.</summary>
        public event Action LicenceLost;

        /// <summary>Asks the licence server; it refuses.</summary>
        public void CheckLicense()
        {
        }

        /// <summary>Asks for a new demo period; it is refused.</summary>
        public void RenewDemoPeriod()
        {
        }

        /// <summary>Whether a full licence is granted.</summary>
        public bool IsLicensed()
        {
            return false;
        }

        /// <summary>Whether a demo period is granted.</summary>
        public bool IsDemo()
        {
            return false;
        }

        /// <summary>Whether the demo period has ended.</summary>
        public bool IsDemoExpired()
        {
            return false;
        }

        /// <summary>Whether the licence allows writing values.</summary>
        public bool IsWriteAllowed()
        {
            return false;
        }

        /// <summary>Seconds left in the demo period.</summary>
        public int GetSecondsToDemoExpiry()
        {
            return 0;
        }

        /// <summary>Seconds until the demo period may be renewed.</summary>
        public int GetSecondsToDemoRenewal()
        {
            return 0;
        }

        /// <summary>Nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}
