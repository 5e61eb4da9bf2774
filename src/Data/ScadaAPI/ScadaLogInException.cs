/*
 * Thrown by ScadaSession.LogIn. As a UserException, its message is shown to the user; the
 * protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Scada.WebEngine.Data.ScadaAPI
{
    /// <summary>Unknown user or wrong proof.</summary>
    [Serializable]
    public class ScadaLogInException : UserException
    {
        public ScadaLogInException(string message) : base(message) { }

        protected ScadaLogInException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
