/*
 * Ties one browser session to one connection to the SCADA runtime. The constructor creates the
 * connection and the five controllers, each given this context, and routes the connection's value,
 * message and close events to them under a lock on this context. Start opens the connection,
 * records it in a process-wide set so CloseFinally can dispose whatever is left, runs the startup
 * function and returns the server salt. Stop removes and disposes the connection, and does nothing
 * on later calls; once it has run, the event handlers drop pushes.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Scada.WebEngine.Data;
using Scada.WebEngine.Data.ScadaAPI;
using Scada.WebEngine.Data.TemplateModel;
using Scada.WebEngine.Localization;
using Scada.WebEngine.WebLogic.Controllers;

namespace Scada.WebEngine.WebLogic
{
    /// <summary>One browser session: its controllers over one ScadaSession.</summary>
    public class WebSessionContext : IWebSessionContext
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by every context in the process and guarded by locking the set itself; it holds
        /// only sessions that Start opened and Stop has not yet removed.
        /// </summary>
        private static readonly HashSet<ScadaSession> OpenSessions = new HashSet<ScadaSession>();
        internal readonly TemplateModelContext Template;
        internal readonly IControllerEventSink Sink;
        internal readonly ScadaSession Session;
        internal readonly bool IsWriteAllowed;
        /// <summary>
        /// Set once by Stop; the three event handlers test it so that pushes arriving after Stop
        /// reach no controller.
        /// </summary>
        private bool _stopped;

        public WebSessionContext(TemplateModelContext templateModelContext, IControllerEventSink sink, string sessionId, string connectorServer, bool isWriteAllowed)
        {
            Template = templateModelContext;
            Sink = sink;
            Session = new ScadaSession(sessionId, connectorServer);
            IsWriteAllowed = isWriteAllowed;
            ViewController = new ViewController(this);
            VariableController = new VariableController(this);
            FunctionExecutionController = new FunctionExecutionController(this);
            UserManagementController = new UserManagementController(this);
            EventMessageController = new EventMessageController(this);
            // Pushes come on the session's event thread; the hub locks this context the same way.
            Session.ValueChanged += (name, value) => { lock (this) if (!_stopped) ViewController.OnValueChanged(name, value); };
            Session.EventMessageReceived += m => { lock (this) if (!_stopped) EventMessageController.OnMessage(m); };
            // On connection loss the context stops itself and then tells the client to disconnect
            // with the connection-lost text; a context that is already stopped returns early, so
            // the client is not told twice.
            Session.Closed += (s, e) =>
            {
                lock (this)
                {
                    if (_stopped) return;
                    Logger.Debug("Connection lost ({0})", sessionId);
                    Stop();
                    sink.DisconnectClient(sessionId, Resources.WebLogic_ConnectionLost, false);
                }
            };
        }

        public ViewController ViewController { get; }
        public VariableController VariableController { get; }
        public FunctionExecutionController FunctionExecutionController { get; }
        public UserManagementController UserManagementController { get; }
        public EventMessageController EventMessageController { get; }

        public string Start(string startupFunctionName)
        {
            Logger.Debug("Start('{0}')", startupFunctionName);
            Session.Open();
            // Recorded only after Open returns, so a session whose Open throws is never tracked.
            lock (OpenSessions) OpenSessions.Add(Session);
            // A null or empty name falls back to the bundle's startup function; the result value
            // passed in is not read afterwards.
            FunctionExecutionController.Run(string.IsNullOrEmpty(startupFunctionName) ? Template.StartupFunction : startupFunctionName, new ExecuteFunctionResultValue());
            return UserManagementController.CurrentServerSalt;
        }

        public void LogIn(string user, string password, string clientSalt, string serverSalt)
        {
            // The proof is Hash(Hash(password) + serverSalt + clientSalt); with server salt "s"
            // and client salt "c" it is Hash(Hash(password) + "sc"), as the session tests build
            // it.
            UserManagementController.LogIn(user, CryptShared.Hash(CryptShared.Hash(password) + serverSalt + clientSalt), clientSalt, serverSalt);
        }

        public void Stop()
        {
            if (_stopped) return;
            _stopped = true;
            // Removed from the shared set before disposal, so CloseFinally will not dispose this
            // session a second time.
            lock (OpenSessions) OpenSessions.Remove(Session);
            Session.Dispose();
        }

        /// <summary>Closes every ScadaSession still open.</summary>
        public static void CloseFinally()
        {
            ScadaSession[] sessions;
            lock (OpenSessions)
            {
                // Copied and cleared under the lock, then disposed outside it, so Dispose never
                // runs while the lock is held and a concurrent Stop finds nothing left to remove.
                sessions = OpenSessions.ToArray();
                OpenSessions.Clear();
            }
            foreach (var s in sessions) s.Dispose();
        }
    }
}
