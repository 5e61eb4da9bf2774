using System;
using System.Runtime.Serialization;

namespace Scada.WebEngine.Data
{
    /// <summary>An error the user causes or can mend; the hub shows its message.</summary>
    [Serializable]
    public class UserException : Exception
    {
        public UserException() { }

        public UserException(string message) : base(message) { }

        public UserException(string message, Exception inner) : base(message, inner) { }

        protected UserException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
