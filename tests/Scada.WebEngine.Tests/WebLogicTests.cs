/*
 * Tests a web session (WebSessionContext) against a real RuntimeServer that each test class
 * instance starts on a local port, using the Demo data bundle as the template. Start opens a
 * session and wires a recording Sink in as its event sink. Tests then compare the Sink's ordered
 * log of callback strings with expected sequences. Notifications driven by other sessions or by
 * the server arrive asynchronously, so WaitFor polls for them. Dispose tears down in reverse: it
 * closes sessions, then stops the server, then disposes the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Scada.WebEngine.Data;
using Scada.WebEngine.Data.InstanceModel;
using Scada.WebEngine.Data.ScadaAPI;
using Scada.WebEngine.Data.TemplateModel;
using Scada.WebEngine.WebLogic;
using Scada.WebEngine.WebLogic.Controllers;
using ScadaRuntime;
using Xunit;

namespace Scada.WebEngine.Tests
{
    public class WebLogicTests : IDisposable
    {
        private readonly DataBundleManager _manager = new DataBundleManager(TestPaths.DemoBundles);
        /// <summary>
        /// Port 0 lets the operating system pick a free port, and Start reads the chosen one back
        /// from _server.Port.
        /// </summary>
        private readonly RuntimeServer _server = new RuntimeServer("127.0.0.1:0", TestPaths.RuntimeJson);
        private readonly TemplateModelContext _template;
        /// <summary>
        /// Holds the salt returned by the most recent Start call and is overwritten by each later
        /// one.
        /// </summary>
        private string _salt;

        public WebLogicTests()
        {
            // The bundle is loaded before the template context is built from the same manager.
            _manager.LoadDataBundle("Demo");
            _template = new TemplateModelContext(_manager);
            _server.Start();
        }

        public void Dispose()
        {
            // CloseFinally is static, so it closes every session any test opened before the server
            // goes away.
            WebSessionContext.CloseFinally();
            _server.Stop();
            _manager.Dispose();
        }

        [Fact]
        public void StartOpensStartupScreenAndAutoLogInLogsIn()
        {
            var c = Start(out var sink);
            Assert.Equal(c.UserManagementController.CurrentServerSalt, _salt);
            Assert.Equal(new[] { "loaded MainFrame", "loaded Main" }, sink.Calls);
            // Start captured the Main screen through OnElementLoaded, so its first element shows
            // Speed 10 and its first aggregated element shows 30.
            Assert.Equal("10 30", sink.Screen.Elements[0].Value + " " + sink.Screen.AggregatedElements[0].Value);
            // Autologin keys are accepted with the plain credentials, and the login shows up as a
            // UserName change on Main.
            c.LogIn("admin", "admin", CryptShared.KeysForAutologin.ClientHash, CryptShared.KeysForAutologin.ServerHash);
            Assert.Equal("changed Main UserName admin", sink.Calls.Last());
        }

        [Fact]
        public void LogInChecksProofAndRenewsSalt()
        {
            var users = Start(out var sink).UserManagementController;
            // Each entry is "user password": a wrong password, an unknown user, then a valid pair.
            // Every attempt, failed or not, must replace the server salt.
            foreach (var login in new[] { "admin wrong", "nobody admin", "admin admin" })
            {
                var salt = users.CurrentServerSalt;
                var p = login.Split(' ');
                // The proof is Hash(Hash(password) + server salt + "c"), and "c" is also passed as
                // the client value.
                Action logIn = () => users.LogIn(p[0], CryptShared.Hash(CryptShared.Hash(p[1]) + salt + "c"), "c");
                if (login == "admin admin") logIn();
                else Assert.Throws<ScadaLogInException>(logIn);
                Assert.NotEqual(salt, users.CurrentServerSalt);
            }
            Assert.Equal("changed Main UserName admin", sink.Calls.Last());
        }

        [Fact]
        public void SetPointAndWrite()
        {
            var a = Start(out _);
            // Session "b" only observes, recording the change notifications caused by session "a".
            Start(out var other, "b");
            var d = a.ViewController.GetSetPointDescription("MainFrame", "Speed");
            Assert.Equal("Pump1.Speed 10", d.VariableName + " " + d.Value);
            // Writing before any login fails authorization, while the non-numeric value below
            // fails as a user error.
            Assert.Throws<AuthorizationFailedException>(() => Write(a, "5"));
            a.LogIn("operator", "operator", "c", "s");
            Assert.Throws<UserException>(() => Write(a, "abc"));
            Write(a, "50");
            // Moving Speed from 10 to 50 must raise TotalSpeed by the same 40, from 30 to 70, in
            // the other session.
            WaitFor(() => other.Has("changed Speed Value 50") && other.Has("changed TotalSpeed Value 70"));
            // This session has writing disabled, so even an admin login cannot write.
            var r = Start(out _, "c", false);
            r.LogIn("admin", "admin", "c", "s");
            Assert.Throws<UserException>(() => Write(r, "1"));
        }

        [Fact]
        public void ExecuteFunctionAndCloseFramesById()
        {
            var c = Start(out var sink);
            var result = new ExecuteFunctionResultValue();
            // A single result object collects output across all five calls and ends with two URLs.
            foreach (var name in new[] { "ShowAlarms", "ShowEvents", "ClosePopup", "Manual", "Documents" })
                Execute(c, name, result);
            // Skip(2) drops the two startup loads. ClosePopup unloads the inner EventList before
            // the Popup itself.
            Assert.Equal(new[] { "loaded Popup", "loaded AlarmList", "unloading AlarmList", "changed Popup ScreenId EventList",
                "loaded EventList", "unloading EventList", "unloading Popup", "url /Image/Value/manual.png" }, sink.Calls.Skip(2));
            Assert.Equal(2, result.Urls.Count);
            Assert.Throws<UserException>(() => Execute(c, "Nope", result));
            // After ClosePopup has run, closing Popup by id is rejected.
            Assert.Throws<UserException>(() => c.ViewController.CloseFramesById("Popup"));
        }

        [Fact]
        public void MessageScreens()
        {
            // Set on the template before any session starts. EventList then keeps two messages:
            // the third add triggers "removed EventList 0 1 2".
            _template.Screens.First(s => s.Id == "EventList").MaxCount = 2;
            var w = Start(out var alarms);
            w.LogIn("admin", "admin", "c", "s");
            Execute(w, "ShowAlarms", null);
            // Session "e" starts on ShowEvents, so EventList is open before the writes below.
            var e = Start(out var events, "e", true, "ShowEvents").EventMessageController;
            Write(w, "150");
            Write(w, "50");
            // Seven calls are the two startup loads plus the five message notifications listed
            // below.
            WaitFor(() => events.Calls.Count == 7 && alarms.Has("updated AlarmList 0 2 1"));
            Assert.Contains("inserted AlarmList 0 2 1", alarms.Calls);
            Assert.Equal(new[] { "added EventList 1 1", "added EventList 2 2", "added EventList 3 3", "removed EventList 0 1 2",
                "updated EventList 0 2 2" }, events.Calls.Skip(2));
            Assert.Equal("", e.GetDataSourceFilter("EventList").Text);
            // The filter update returns a count: one message matches "CLEARED" and two match empty
            // text.
            Assert.Equal(1, e.UpdateDataSourceFilter("EventList", new ScreenFilterInstance { Text = "CLEARED" }));
            Assert.Equal(2, e.UpdateDataSourceFilter("EventList", new ScreenFilterInstance { Text = "" }));
            Assert.Equal("3 2", e.SetEventMessagePage("EventList", 1, 5, out var total).Single().Id + " " + total);
            // Main is not a message screen, so asking for its filter fails.
            Assert.Throws<UserException>(() => e.GetDataSourceFilter("Main"));
        }

        [Fact]
        public void StopCloseFinallyAndConnectionLoss()
        {
            var a = Start(out _);
            var b = Start(out _, "b");
            // Stopping "a" ends only that session. "b" keeps working until CloseFinally.
            a.Stop();
            Assert.Throws<UserException>(() => Execute(a, "ShowAlarms", null));
            WebSessionContext.CloseFinally();
            Assert.Throws<UserException>(() => Execute(b, "ShowAlarms", null));
            Start(out var sink, "d");
            // Stopping the server must make session "d" report its own disconnect.
            _server.Stop();
            WaitFor(() => sink.Has("disconnect d"));
        }

        private WebSessionContext Start(out Sink sink, string id = "a", bool isWriteAllowed = true, string startup = "")
        {
            var c = new WebSessionContext(_template, sink = new Sink(), id, "127.0.0.1:" + _server.Port, isWriteAllowed);
            _salt = c.Start(startup);
            return c;
        }

        private static void Write(WebSessionContext c, string value) => c.VariableController.UpdateValue("MainFrame", "Speed", "Pump1.Speed", value);

        private static void Execute(WebSessionContext c, string name, ExecuteFunctionResultValue result) =>
            c.FunctionExecutionController.ExecuteFunction("MainFrame", "Alarms", name, result);

        private static void WaitFor(Func<bool> condition)
        {
            // Polls at most 100 times 50 ms, about five seconds. The final assert re-checks the
            // condition so that a timeout fails the test.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        private class Sink : IControllerEventSink
        {
            /// <summary>
            /// Add and Has lock this list because WaitFor polls it while notifications are
            /// arriving.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public ScreenInstance Screen;

            public bool Has(string call) { lock (Calls) return Calls.Contains(call); }
            private void Add(params object[] parts) { lock (Calls) Calls.Add(string.Join(" ", parts)); }

            public void DisconnectAllClients(string m, bool f) => Add("all");
            public void DisconnectClient(string id, string m, bool f) => Add("disconnect", id);
            public void OpenUrlInNewContext(ISession s, string url) => Add("url", url);
            /// <summary>
            /// The logged value is read by reflection from the property whose name was reported.
            /// </summary>
            public void OnElementPropertyChanged(ISession s, PropertyObject o, string p) => Add("changed", o.Id, p, o.GetType().GetProperty(p).GetValue(o));
            /// <summary>
            /// Keeps the last loaded ScreenInstance. Loads of other element types leave it
            /// unchanged.
            /// </summary>
            public void OnElementLoaded(ISession s, PropertyObject o) { Screen = o as ScreenInstance ?? Screen; Add("loaded", o.Id); }
            public void OnElementUnloading(ISession s, PropertyObject o) => Add("unloading", o.Id);
            /// <summary>
            /// Assumes exactly one message per notification. The last field logged is the total
            /// count t.
            /// </summary>
            public void OnMessagesAdded(ISession s, string id, IEnumerable<IEventMessage> m, int t) => Add("added", id, m.Single().Id, t);
            public void OnMessagesInserted(ISession s, string id, int i, IEnumerable<IEventMessage> m, int t) => Add("inserted", id, i, m.Single().Id, t);
            public void OnMessagesUpdated(ISession s, string id, IDictionary<int, IEventMessage> m, int t) => Add("updated", id, m.Single().Key, m.Single().Value.Id, t);
            public void OnMessagesRemoved(ISession s, string id, int i, int n, int t) => Add("removed", id, i, n, t);
        }
    }
}
