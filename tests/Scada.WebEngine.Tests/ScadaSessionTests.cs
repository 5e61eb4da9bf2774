using System;
using Scada.WebEngine.Data;
using Scada.WebEngine.Data.ScadaAPI;
using ScadaRuntime;
using Xunit;

namespace Scada.WebEngine.Tests
{
    public class ScadaSessionTests : IDisposable
    {
        private readonly RuntimeServer _server = new RuntimeServer("127.0.0.1:0", TestPaths.RuntimeJson);

        public ScadaSessionTests() => _server.Start();

        public void Dispose() => _server.Stop();

        private ScadaSession Open()
        {
            var session = new ScadaSession("s", "127.0.0.1:" + _server.Port);
            session.Open();
            return session;
        }

        [Fact]
        public void LogInChecksProof()
        {
            using (var session = Open())
            {
                // Builds the proof the same way WebSessionContext.LogIn does, with client salt "c"
                // and server salt "s", which concatenate to "sc".
                int LogIn(string user, string password) =>
                    session.LogIn(user, CryptShared.Hash(CryptShared.Hash(password) + "sc"), "c", "s");
                // Admin with the right password must yield level 9; a wrong password or an unknown
                // user must throw ScadaLogInException.
                Assert.Equal(9, LogIn("admin", "admin"));
                Assert.Throws<ScadaLogInException>(() => LogIn("admin", "wrong"));
                Assert.Throws<ScadaLogInException>(() => LogIn("nobody", "admin"));
            }
        }

        [Fact]
        public void UnreachableConnectorIsUserException()
        {
            // Nothing is expected to listen on port 1, so Open must fail, and the failure must
            // surface as UserException.
            Assert.Throws<UserException>(() => new ScadaSession("s", "127.0.0.1:1").Open());
        }
    }
}
