/*
 * Exposes the SCADA session API to browser clients over SignalR. OnConnected creates a
 * per-connection session context in the shared Global.HubManager, OnDisconnected removes it, and
 * OnReconnected drops clients whose context is gone. Each callable method follows the same order:
 * check the license, apply the connection's culture, fetch the session context, do the work under
 * a lock on that context, and wrap the outcome in a result contract. UserException failures become
 * unsuccessful results for the client; any other exception is logged and rethrown to SignalR.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using NLog;
using Scada.WebEngine.Data;
using Scada.WebEngine.Data.InstanceModel;
using Scada.WebEngine.WebApplication.Contracts;
using Scada.WebEngine.WebLogic;
using Scada.WebEngine.WebLogic.Controllers;

namespace Scada.WebEngine.WebApplication.Hubs
{
    /// <summary>
    /// SignalR.
    /// </summary>
    public class ScadaHub : Hub
    {
        /// <summary>
        /// Логгер
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// c'tor
        /// </summary>
        public ScadaHub()
        {
            // SignalR builds a new hub instance for each connection event and method call, so this
            // logs once per invocation.
            Logger.Debug("c'tor");
        }

        /// <summary>
        /// OnConnected.
        /// </summary>
        /// <returns></returns>
        public override Task OnConnected()
        {
            Logger.Debug("OnConnected('{0}')::Start", Context.ConnectionId);
            try
            {
                // A license refusal here is rethrown out of OnConnected, so no session context is
                // created for this connection.
                CheckPreconditions();

                // The context is keyed by the connection id and records the request's UI culture
                // as an IETF tag, for example en-US, for later calls on the same connection.
                Global.HubManager.CreateSessionContext(Context.ConnectionId, CultureInfo.CurrentUICulture.IetfLanguageTag);

                Logger.Debug("OnConnected::Completed");

                return base.OnConnected();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        ///  OnReconnected.
        /// </summary>
        /// <returns></returns>
        public override Task OnReconnected()
        {
            Logger.Debug("OnReconnected('{0}')::Start", Context.ConnectionId);
            try
            {
                CheckPreconditions();

                IWebSessionContext webSessionContext;
                // A reconnecting client may have no context left, for example after OnDisconnected
                // removed it; such a client is disconnected with a session-unavailable message
                // instead of continuing without state.
                if (!Global.HubManager.TryGetSessionContext(Context.ConnectionId, out webSessionContext))
                    Global.HubManager.DisconnectClient(Context.ConnectionId, Localization.Resources.WebApplication_SessionNotAvailable, false);
                Logger.Debug("OnReconnected::Completed");
                // When the context is missing the client is disconnected, yet base.OnReconnected
                // still runs.
                return base.OnReconnected();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }


        /// <summary>
        /// OnDisconnected.
        /// </summary>
        /// <returns></returns>
        public override Task OnDisconnected(bool stopCalled)
        {
            Logger.Debug("OnDisconnected('{0}')::Start", Context.ConnectionId);
            try
            {
                // Removing the context here is what lets OnReconnected detect a lost session for
                // this connection id.
                Global.HubManager.RemoveSessionContext(Context.ConnectionId);

                Logger.Debug("OnDisconnected::Completed");
                return base.OnDisconnected(stopCalled);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Получить описание значения.
        /// </summary>
        /// <param name="frameId">Id фрейма.</param>
        /// <param name="elementId">id виджета</param>
        /// <returns></returns>
        public SetPointDescriptionResult GetSetPointDescription(string frameId, string elementId)
        {
            Logger.Debug("GetSetPointDescription('{0}'->'{1}')::Start", frameId, elementId);
            try
            {
                // CheckPreconditions throws LicenseException, a UserException, so a missing
                // license comes back as an unsuccessful result rather than a hub error.
                CheckPreconditions();
                
                // Runs before the session work so any culture it applies is in place for the
                // controller calls.
                Global.HubManager.TryApplyCulture(Context.ConnectionId);
                // The context is looked up by connection id, so every call from this connection
                // works on the same object.
                var webSessionContext = Global.HubManager.GetSessionContext(Context.ConnectionId);
                SetPointDescription setPointDescription;

                // блокируем объект с целью обеспечить возможность вызова асинхронных методов
                lock (webSessionContext)
                {
                    var viewController = webSessionContext.ViewController;
                    setPointDescription = viewController.GetSetPointDescription(frameId, elementId);
                    // The variable name taken from the description is what the user's level is
                    // checked against, so the description must be fetched first; a failure in
                    // either call reaches the client as an unsuccessful result.
                    webSessionContext.VariableController.CheckUserLevel(frameId, elementId, setPointDescription.VariableName);
                }

                Logger.Debug("GetSetPointDescription::Completed");

                return new SetPointDescriptionResult(setPointDescription);
            }
            catch (UserException ex)
            {
                Logger.Error(ex, ex.Message);
                // Unlike the other methods, the exception message is returned as is rather than
                // through CreateErrorMessage, so remote clients see it too.
                return new SetPointDescriptionResult(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Updates variable value.
        /// </summary>
        /// <param name="frameId">Id of frame that contains widget.</param>
        /// <param name="elementId">widget</param>
        /// <param name="value">Value to set.</param>
        /// <returns>Operation result.</returns>
        public UpdateVariableResult UpdateVariable(string frameId, string elementId, object value)
        {
            // The value arrives as an untyped object from the client call and is handed to
            // UpdateValue unchanged, so any conversion happens there.
            Logger.Debug("UpdateVariable('{0}','{1}'->'{2}')::Start", frameId, elementId, value);
            
            try
            {
                CheckPreconditions();
                Global.HubManager.TryApplyCulture(Context.ConnectionId);

                var webSessionContext = Global.HubManager.GetSessionContext(Context.ConnectionId);

                // блокируем объект с целью обеспечить возможность вызова асинхронных методов
                lock (webSessionContext)
                {
                    var viewController = webSessionContext.ViewController;
                    // The set point description is resolved again on each update, so the variable
                    // written is the one the widget maps to now, not one remembered from
                    // GetSetPointDescription.
                    var setPointDescription = viewController.GetSetPointDescription(frameId,elementId);
                    webSessionContext.VariableController.UpdateValue(frameId, elementId, setPointDescription.VariableName, value);
                }

                Logger.Debug("UpdateVariable::Completed");

                return new UpdateVariableResult();
            }
            catch (AuthorizationFailedException ex)
            {
                // AuthorizationFailedException is handled before UserException so its own message
                // reaches the client even when the request is not local.
                Logger.Error(ex, ex.Message);
                return new UpdateVariableResult(ex.Message);
            }
            catch (UserException ex)
            {
                Logger.Error(ex, ex.Message);
                // Other user errors are masked by CreateErrorMessage unless the request is local.
                return new UpdateVariableResult(CreateErrorMessage(ex));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Actuates viewcontrol function.
        /// </summary>
        /// <param name="frameId">Frame id.</param>
        /// <param name="elementId">widget</param>
        /// <param name="functionName">Function name.</param>
        /// <returns>Result description.</returns>
        public ExecuteFunctionResult ExecuteFunction(string frameId, string elementId, string functionName)
        {
            Logger.Debug("ExecuteFunction('{0}', '{1}', '{2}')::Start", frameId, elementId, functionName);

            try
            {
                CheckPreconditions();
                Global.HubManager.TryApplyCulture(Context.ConnectionId);

                var webSessionContext= Global.HubManager.GetSessionContext(Context.ConnectionId);
                // Created empty and filled in by the function execution controller under the lock,
                // then returned to the client whole.
                var executeFunctionResultValue = new ExecuteFunctionResultValue();

                // блокируем объект с целью обеспечить возможность вызова асинхронных методов
                lock (webSessionContext)
                {
                    webSessionContext.FunctionExecutionController.ExecuteFunction(frameId, elementId, functionName, executeFunctionResultValue);
                }

                Logger.Debug("ExecuteFunction::Completed");

                return new ExecuteFunctionResult(executeFunctionResultValue);
            }
            catch (AuthorizationFailedException ex)
            {
                Logger.Error(ex, ex.Message);
                // As in UpdateVariable, an authorization failure returns its message unmasked.
                return new ExecuteFunctionResult(ex.Message);
            }
            catch (UserException ex)
            {
                Logger.Error(ex, ex.Message);
                return new ExecuteFunctionResult(CreateErrorMessage(ex));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Start.
        /// </summary>
        /// <param name="startupFunctionName">Name of startup function.</param>
        /// <returns>Result.</returns>
        public StartResult Start(string startupFunctionName)
        {
            Logger.Debug("Start::Start");

            try
            {
                CheckPreconditions();
                Global.HubManager.TryApplyCulture(Context.ConnectionId);
                // Global.LoadBundle runs on each Start call, before the session context is fetched
                // and started.
                Global.LoadBundle();

                var webSessionContext = Global.HubManager.GetSessionContext(Context.ConnectionId);
                string returnValue;

                // блокируем объект с целью обеспечить возможность вызова асинхронных методов
                lock (webSessionContext)
                {
                    // The string Start returns is handed to the client as the server salt. Still
                    // under the same lock, an automatic log-in follows only when both the
                    // configured user name and password are non-empty, using the autologin hash
                    // pair from CryptShared instead of a client salt.
                    returnValue = webSessionContext.Start(startupFunctionName);
                    // авторизация пользователя из параметров подключения
                    if (!string.IsNullOrEmpty(Global.AutoLogInUserName) && !string.IsNullOrEmpty(Global.AutoLogInPassword))
                        webSessionContext.LogIn(Global.AutoLogInUserName, Global.AutoLogInPassword, 
                            CryptShared.KeysForAutologin.ClientHash, CryptShared.KeysForAutologin.ServerHash);
                }
                Logger.Debug("Start::Completed");

                // The demo flag and seconds to expiry are read from the license when the result is
                // built, after the session has started.
                return new StartResult(Global.License.IsDemo(), Global.License.GetSecondsToDemoExpiry(),returnValue);
            }
            catch (UserException ex)
            {
                Logger.Error(ex, ex.Message);
                // Any UserException from the license check, bundle load, session start or
                // autologin ends here as a failed StartResult.
                return new StartResult(CreateErrorMessage(ex));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        ///  Метод для авторизации в системе.
        /// </summary>
        /// <param name="username">Имя пользователя</param>
        /// <param name="password">Пароль.</param>
        /// <param name="clientSalt">Соль клиента.</param>
        /// <returns>Результат выполнения операции.</returns>
        public AuthResult LogIn(string username, string password, string clientSalt)
        {
            Logger.Debug("LogIn::Start");

            // Fetched before the try block because every catch below reads its current server
            // salt; a failure here is therefore not logged by this method.
            var webSessionContext = Global.HubManager.GetSessionContext(Context.ConnectionId);

            try
            {
                CheckPreconditions();
                Global.HubManager.TryApplyCulture(Context.ConnectionId);

                // блокируем объект с целью обеспечить возможность вызова асинхронных методов
                lock (webSessionContext)
                {
                    webSessionContext.UserManagementController.LogIn(username, password, clientSalt);
                }

                Logger.Debug("LogIn::Completed");

                // The salt is read after LogIn returns, so the client receives whatever salt the
                // controller holds after the attempt; the failure paths below do the same.
                return new AuthResult(webSessionContext.UserManagementController.CurrentServerSalt);
            }
            catch (Data.ScadaAPI.ScadaLogInException ex)
            {
                Logger.Error(ex, ex.Message);
                // Log-in failures pass their own message through unmasked, while other user errors
                // go through CreateErrorMessage; both still carry the salt.
                return new AuthResult(false, webSessionContext.UserManagementController.CurrentServerSalt, ex.Message);
            }
            catch (UserException ex)
            {
                Logger.Error(ex, ex.Message);
                return new AuthResult(false,webSessionContext.UserManagementController.CurrentServerSalt, CreateErrorMessage(ex));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Close frame.
        /// </summary>
        /// <param name="frameId">Id of frame.</param>
        /// <returns>Result.</returns>
        public CloseFramesByIdResult CloseFramesById(string frameId)
        {
            Logger.Debug("CloseFramesById({0})::Start", frameId);
            try
            {
                CheckPreconditions();
                Global.HubManager.TryApplyCulture(Context.ConnectionId);

                var webSessionContext = Global.HubManager.GetSessionContext(Context.ConnectionId);

                // блокируем объект с целью обеспечить возможность вызова асинхронных методов
                lock (webSessionContext)
                {
                    // Closing runs under the session lock, so it cannot interleave with other
                    // view-controller work for this connection, such as GetSetPointDescription.
                    webSessionContext.ViewController.CloseFramesById(frameId);
                }

                Logger.Debug("CloseFramesById::Completed");

                return new CloseFramesByIdResult();
            }
            catch (UserException ex)
            {
                Logger.Error(ex, ex.Message);
                return new CloseFramesByIdResult(CreateErrorMessage(ex));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }
        
        /// <summary>
        /// Получить фильтр источника данных.
        /// </summary>
        /// <param name="screenId">id экрана</param>
        /// <returns></returns>
        public GetDataSourceFilterResult GetDataSourceFilter(string screenId)
        {
            Logger.Debug("GetDataSourceFilter({0})::Start", screenId);
            try
            {
                CheckPreconditions();
                Global.HubManager.TryApplyCulture(Context.ConnectionId);

                ScreenFilterInstance screenFilter;
                var webSessionContext = Global.HubManager.GetSessionContext(Context.ConnectionId);

                // блокируем объект с целью обеспечить возможность вызова асинхронных методов
                lock (webSessionContext)
                {
                    // The filter is returned as the event message controller holds it for this
                    // screen id; a null filter is passed to the client unchanged.
                    screenFilter = webSessionContext.EventMessageController.GetDataSourceFilter(screenId);
                }

                Logger.Debug("UpdateDataSourceFilter::Completed");

                return new GetDataSourceFilterResult(screenFilter);
            }
            catch (UserException ex)
            {
                Logger.Error(ex, ex.Message);
                return new GetDataSourceFilterResult(CreateErrorMessage(ex));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Обновить фильтр источника данных.
        /// </summary>
        /// <param name="screenId">id экрана</param>
        /// <param name="screenFilter">Фильтр</param>
        /// <returns></returns>
        public UpdateDataSourceFilterResult UpdateDataSourceFilter(string screenId, ScreenFilterInstance screenFilter)
        {
            Logger.Debug("UpdateDataSourceFilter({0})::Start", screenId);
            try
            {
                CheckPreconditions();
                Global.HubManager.TryApplyCulture(Context.ConnectionId);

                int totalCount;
                var webSessionContext = Global.HubManager.GetSessionContext(Context.ConnectionId);

                // блокируем объект с целью обеспечить возможность вызова асинхронных методов
                lock (webSessionContext)
                {
                    // The controller applies the new filter for this screen and returns the total
                    // message count matching it; SetMessagePage reports the same kind of total
                    // alongside each page.
                    totalCount = webSessionContext.EventMessageController.UpdateDataSourceFilter(screenId, screenFilter);
                }

                Logger.Debug("UpdateDataSourceFilter::Completed");

                return new UpdateDataSourceFilterResult(totalCount);
            }
            catch (UserException ex)
            {
                Logger.Error(ex, ex.Message);
                return new UpdateDataSourceFilterResult(CreateErrorMessage(ex));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Get page of messages by skip and take.
        /// </summary>
        /// <param name="screenId">Screen id.</param>
        /// <param name="skip">Number of messages to skip.</param>
        /// <param name="take">Number of messages to take.</param>
        /// <returns>Messages page.</returns>
        public SetMessagePageResult SetMessagePage(string screenId, int skip, int take)
        {
            Logger.Debug("SetMessagePage({0},{1},{2})::Start", screenId, skip, take);
            try
            {
                CheckPreconditions();
                Global.HubManager.TryApplyCulture(Context.ConnectionId);

                var webSessionContext = Global.HubManager.GetSessionContext(Context.ConnectionId);
                int totalCount;
                System.Collections.Generic.IEnumerable<Data.ScadaAPI.IEventMessage> eventMessagesPage;

                // блокируем объект с целью обеспечить возможность вызова асинхронных методов
                lock (webSessionContext)
                {
                    // skip and take select the page, for example skip 40 and take 20 asks for
                    // messages 41 to 60; the out parameter fills totalCount with the overall count
                    // rather than the page length.
                    eventMessagesPage= webSessionContext.EventMessageController.SetEventMessagePage(screenId, skip, take, out totalCount);
                }

                Logger.Debug("SetMessagePage::Completed");
                return new SetMessagePageResult(eventMessagesPage,totalCount);
            }
            catch (UserException ex)
            {
                Logger.Error(ex, ex.Message);
                return new SetMessagePageResult(CreateErrorMessage(ex));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                throw;
            }
        }
        
        /// <summary>
        /// Checks precondition for the API.
        /// </summary>
        private static void CheckPreconditions()
        {
            // Every hub entry point except OnDisconnected runs this check first; the thrown
            // LicenseException derives from UserException, which decides how each caller reports
            // it.
            if (!Global.License.IsConnectAllowed())
                throw new LicenseException(Localization.Resources.WebApplication_Exception_NoLicense);
        }

        /// <summary>
        /// Создает сообщение об ошибке.
        /// </summary>
        /// <param name="ex">Исключение.</param>
        /// <returns>Сообщение об ошибке.</returns>
        private string CreateErrorMessage(Exception ex)
        {
            // Reads the server.IsLocal flag from the OWIN environment; when it is missing the
            // request counts as remote.
            object objKeyIsLocal;
            var isLocal =false;
            if (Context.Request.Environment.TryGetValue("server.IsLocal", out objKeyIsLocal))
                isLocal = (bool) objKeyIsLocal;

            // Local requests get the introduction, a blank line and then the exception text;
            // remote requests get only the generic localized error, so exception details are not
            // sent to remote clients.
            if (isLocal)
                return Localization.Resources.ErrorIntroduction + System.Environment.NewLine
                                          + System.Environment.NewLine + ex.Message;
            return Localization.Resources.CommonError;
        }

    }
}
