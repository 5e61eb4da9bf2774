/*
 * Signals that the license does not allow a client connection; as a UserException it is reported
 * through the same paths as other user errors.
 */
using System;
using System.Runtime.Serialization;
using Scada.WebEngine.Data;

namespace Scada.WebEngine.WebApplication
{
    [Serializable]
    public class LicenseException : UserException
    {
        public LicenseException()
        {
        }

        public LicenseException(string message)
            : base(message)
        {
        }

        public LicenseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Used when the exception is deserialized.
        /// </summary>
        protected LicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
