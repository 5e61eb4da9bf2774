using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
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
                int LogIn(string user, string password) =>
                    session.LogIn(user, CryptShared.Hash(CryptShared.Hash(password) + "sc"), "c", "s");
                Assert.Equal(9, LogIn("admin", "admin"));
                Assert.Throws<ScadaLogInException>(() => LogIn("admin", "wrong"));
                Assert.Throws<ScadaLogInException>(() => LogIn("nobody", "admin"));
            }
        }

        [Fact]
        public void UnreachableConnectorIsUserException()
        {
            Assert.Throws<UserException>(() => new ScadaSession("s", "127.0.0.1:1").Open());
        }

        [Fact]
        public void SessionsSeeEachOthersWritesAndAlarms()
        {
            using (var a = Open())
            using (var b = Open())
            {
                var pushes = new BlockingCollection<string>();
                b.ValueChanged += (name, value) => pushes.Add(name + "=" + value);
                b.EventMessageReceived += m => pushes.Add(m.Id + (m.IsAlarm ? " alarm " : " ") + m.Text);
                b.Subscribe(new[] { "Pump1.Speed" });
                a.Write("Pump1.Speed", 150, "admin");
                a.Write("Pump1.Speed", 50, "admin");
                Assert.Equal(new[] { "Pump1.Speed=150", "1 Pump1.Speed = 150 (admin)", "2 alarm Pump1.Speed above limit",
                    "Pump1.Speed=50", "3 Pump1.Speed = 50 (admin)", "2 alarm Pump1.Speed above limit (cleared)" },
                    pushes.GetConsumingEnumerable(new CancellationTokenSource(5000).Token).Take(6).ToList());
            }
        }
    }
}
