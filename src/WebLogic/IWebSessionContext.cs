using Scada.WebEngine.WebLogic.Controllers;

namespace Scada.WebEngine.WebLogic
{
    /// <summary>The state of one browser session: its controllers and its connection to the SCADA runtime.</summary>
    public interface IWebSessionContext
    {
        ViewController ViewController { get; }
        VariableController VariableController { get; }
        FunctionExecutionController FunctionExecutionController { get; }
        UserManagementController UserManagementController { get; }
        EventMessageController EventMessageController { get; }

        /// <summary>Connects to the runtime, runs the startup function and returns the server salt.</summary>
        string Start(string startupFunctionName);

        /// <summary>Logs in with a plain password and the given salts (auto log-in).</summary>
        void LogIn(string user, string password, string clientSalt, string serverSalt);

        /// <summary>Closes the connection to the runtime.</summary>
        void Stop();
    }
}
