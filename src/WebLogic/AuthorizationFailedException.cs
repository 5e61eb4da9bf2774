using System;
using System.Runtime.Serialization;
using Scada.WebEngine.Data;

namespace Scada.WebEngine.WebLogic
{
    /// <summary>The user's level is below the one an element asks for.</summary>
    [Serializable]
    public class AuthorizationFailedException : UserException
    {
        public AuthorizationFailedException(string message) : base(message) { }

        protected AuthorizationFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
