/*
 * Connects server-side session controllers to browser clients over SignalR. Controllers call the
 * event-sink methods. Most of them look up the client proxy by the session's id through the
 * ScadaHub context and invoke a client method of the same purpose with the payload. A concurrent
 * map keyed by connection id holds each connection's session context paired with its culture name.
 * CreateSessionContext adds entries to that map, and RemoveSessionContext takes them out and stops
 * the context. The disconnect methods call RemoveSessionContext before notifying the browser. The
 * lookup methods and TryApplyCulture read the same map, so a connection id must be registered
 * before any of them find it.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Json;
using NLog;
using Scada.WebEngine.Data;
using Scada.WebEngine.Data.InstanceModel;
using Scada.WebEngine.Data.ScadaAPI;
using Scada.WebEngine.WebApplication.Hubs;
using Scada.WebEngine.WebLogic;
using Scada.WebEngine.WebLogic.Controllers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Scada.WebEngine.WebApplication
{
    public class HubManager :
            IControllerEventSink, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IHubContext _scadaHub;

        /// <summary>
        /// Keyed by SignalR connection id; Item1 is the session context, Item2 the culture name
        /// later applied to the thread by TryApplyCulture.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<IWebSessionContext, string>> _clientList;

        public HubManager()
        {
            _clientList = new ConcurrentDictionary<string, Tuple<IWebSessionContext, string>>();
            // A hub context lets this object push calls to clients from outside a hub method
            // invocation, which is how controller events reach browsers.
            _scadaHub = GlobalHost.ConnectionManager.GetHubContext<ScadaHub>();
        }

        ~HubManager()
        {
            Dispose(false);
        }
        
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is skipped, so the static close is not
            // reached a second time from the finalizer thread.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so both the finalizer and Dispose reach the same
        /// static call.
        /// </summary>
        private void Dispose(bool disposing)
        {
            WebSessionContext.CloseFinally();
        }


        #region IControllerEventSink Members

        public void DisconnectAllClients(string message, bool force)
        {
            // Iterating a snapshot of the keys gives a fixed set to remove, and each removal stops
            // that connection's context before the broadcast below.
            foreach (string id in _clientList.Keys.ToArray())
                RemoveSessionContext(id);

            // Sent to every connected client once the map has been emptied, so no context remains
            // registered when clients react.
            _scadaHub.Clients.All.OnDisconnect(message, force);
        }

        public void DisconnectClient(string connectionId, string message, bool forceRestartSession)
        {
            dynamic hub = _scadaHub.Clients.Client(connectionId);

            // On a null proxy the method returns early, and the stored context is left in the map.
            if (hub == null)
            {
                Logger.Debug("DisconnectClient: The session is already disconnected.");
                return;
            }

            // The context is stopped first, so the client learns of the disconnect only after
            // server-side work for it has ended.
            RemoveSessionContext(connectionId);
            hub.OnDisconnect(message, forceRestartSession);
        }

        public void OpenUrlInNewContext(ISession session, string url)
        {
            // The session id doubles as the SignalR connection id, matching the key used when the
            // context was created.
            dynamic hub = _scadaHub.Clients.Client(session.SessionId);

            if (hub == null)
            {
                Logger.Debug("OnElementPropertyChanged: The session is already disconnected.");
                return;
            }

            hub.OnOpenUrlInNewContext(url);
        }

        public void OnElementPropertyChanged(ISession session, PropertyObject propertyObject, string propertyName)
        {
            Logger.Debug("OnElementPropertyChanged('{0}', '{1}', '{2}')::Start", session.SessionId, propertyObject.GetType().Name, propertyName);

            dynamic hub = _scadaHub.Clients.Client(session.SessionId);

            if (hub==null)
            {
                Logger.Debug("OnElementPropertyChanged: The session is already disconnected.");
                return;
            }

            // Dispatch is by runtime type, and the first matching test wins. The property name is
            // camel-cased for the JSON side, so "BackColor" becomes "backColor". An unsupported
            // type throws only after the proxy check, so a disconnected session never reaches the
            // throw.
            if (propertyObject is ElementInstance)
                hub.OnElementChanged(propertyObject, JsonUtility.CamelCase(propertyName));
            else if (propertyObject is FrameInstance)
                hub.OnFrameChanged(propertyObject, JsonUtility.CamelCase(propertyName));
            else if (propertyObject is ScreenInstance)
                hub.OnScreenChanged(propertyObject, JsonUtility.CamelCase(propertyName));
            else if (propertyObject is AggregatedElementInstance)
                hub.OnAggregatedElementChanged(propertyObject, JsonUtility.CamelCase(propertyName));
            else throw new NotImplementedException();

            Logger.Debug("OnElementPropertyChanged::Completed");
        }

        public void OnElementLoaded(ISession session, PropertyObject propertyObject)
        {
            Logger.Debug("OnElementLoaded('{0}', '{1}')::Start", session.SessionId, propertyObject.GetType().Name);

            dynamic hub = _scadaHub.Clients.Client(session.SessionId);

            if (hub == null)
            {
                Logger.Debug("OnElementLoaded: The session is already disconnected.");
                return;
            }

            // Only frames and screens have load notifications; any other object type throws.
            if (propertyObject is FrameInstance)
                hub.OnFrameLoaded(propertyObject);
            else if (propertyObject is ScreenInstance)
                hub.OnScreenLoaded(propertyObject);
            else throw new NotImplementedException();

            Logger.Debug("OnElementLoaded::Completed");
        }

        public void OnElementUnloading(ISession session, PropertyObject propertyObject)
        {
            Logger.Debug("OnElementUnloading('{0}', '{1}')::Start", session.SessionId, propertyObject.GetType().Name);

            dynamic hub = _scadaHub.Clients.Client(session.SessionId);

            if (hub == null)
            {
                Logger.Debug("OnElementUnloading: The session is already disconnected.");
                return;
            }

            // Mirrors OnElementLoaded: frames and screens map to their own unloading calls,
            // anything else throws.
            if (propertyObject is FrameInstance)
                hub.OnFrameUnloading(propertyObject);
            else if (propertyObject is ScreenInstance)
                hub.OnScreenUnloading(propertyObject);
            else throw new NotImplementedException();

            Logger.Debug("OnElementUnloading::Completed");
        }

        public void OnMessagesAdded(ISession session, string screenId, IEnumerable<IEventMessage> eventMessages, int totalCount)
        {
            Logger.Debug("OnMessagesAdded(Screen='{0}', TC='{1}')::Start", screenId, totalCount);

            dynamic hub = _scadaHub.Clients.Client(session.SessionId);

            if (hub == null)
            {
                Logger.Debug("OnMessagesAdded: The session is already disconnected.");
                return;
            }

            // totalCount is passed along so the client can size its list without recounting the
            // added messages.
            hub.OnMessagesAdded(screenId, eventMessages, totalCount);

            Logger.Debug("OnMessagesAdded::Completed");
        }

        public void OnMessagesInserted(ISession session, string screenId, int startIndex, IEnumerable<IEventMessage> eventMessages, int totalCount)
        {
            Logger.Debug("OnMessagesInserted(Screen='{0}', TC='{1}')::Start", screenId, totalCount);

            dynamic hub = _scadaHub.Clients.Client(session.SessionId);

            if (hub == null)
            {
                Logger.Debug("OnMessagesInserted: The session is already disconnected.");
                return;
            }

            // startIndex tells the client where in its list the batch goes, for example index 0 to
            // prepend newer messages.
            hub.OnMessagesInserted(screenId, startIndex, eventMessages, totalCount);
            Logger.Debug("OnMessagesInserted::Completed");
        }

        public void OnMessagesUpdated(ISession session, string screenId, IDictionary<int, IEventMessage> eventMessages, int totalCount)
        {
            Logger.Debug("OnMessagesUpdated(Screen='{0}', TC='{1}')::Start", screenId, totalCount);

            dynamic hub = _scadaHub.Clients.Client(session.SessionId);

            if (hub == null)
            {
                Logger.Debug("OnMessagesUpdated: The session is already disconnected.");
                return;
            }

            // The dictionary keys are list positions, so only the changed entries at those indexes
            // need replacing on the client.
            hub.OnMessagesUpdated(screenId, eventMessages, totalCount);
            Logger.Debug("OnMessagesUpdated::Completed");
        }

        public void OnMessagesRemoved(ISession session, string screenId, int startIndex, int count, int totalCount)
        {
            Logger.Debug("OnMessagesRemoved(Screen='{0}', TC='{1}')::Start", screenId, totalCount);

            dynamic hub = _scadaHub.Clients.Client(session.SessionId);

            if (hub == null)
            {
                Logger.Debug("OnMessagesRemoved: The session is already disconnected.");
                return;
            }

            // This describes a contiguous range, for example startIndex 5 and count 3 drop entries
            // 5 through 7, and totalCount gives the list size after removal.
            hub.OnMessagesRemoved(screenId, startIndex, count, totalCount);
            Logger.Debug("OnMessagesRemoved::Completed");
        }

        #endregion


        #region Client maintenance

        /// <summary>
        /// Sets both formatting and UI culture on the calling thread from the stored name. It does
        /// nothing when the id is unknown.
        /// </summary>
        public void TryApplyCulture(string connectionId)
        {
            Tuple<IWebSessionContext, string> tuple;

            if (_clientList.TryGetValue(connectionId, out tuple))
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(tuple.Item2);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(tuple.Item2);
            }
        }

        public IWebSessionContext CreateSessionContext(string connectionId, string culture)
        {
            // A null or empty culture falls back to "en-US", so the stored name is never empty.
            if (string.IsNullOrEmpty(culture)) culture = "en-US";

            // Write permission is fixed from the license at creation time and passed into the
            // context together with this object as its event sink.
            IWebSessionContext sc = new WebSessionContext(Global.WorkspaceContext, this,
                connectionId, Global.ConnectorServer, Global.License.IsWriteAllowed());

            Tuple<IWebSessionContext, string> clientTuple = new Tuple<IWebSessionContext, string>(sc, culture);
            // An existing entry for the same id is replaced by the new tuple, and the value
            // returned is the freshly built context.
            clientTuple = _clientList.AddOrUpdate(connectionId, clientTuple, (key, clientTupleOld) => { return clientTuple; });

            return clientTuple.Item1;
        }

        public void RemoveSessionContext(string connectionId)
        {
            Tuple<IWebSessionContext, string> tuple;

            // TryRemove means that when two callers remove the same id concurrently, only one
            // obtains the tuple and stops its context.
            if (!_clientList.TryRemove(connectionId, out tuple))
            {
                Logger.Debug("RemoveSessionContext: Session does not exists any more");
                return;
            }

            Logger.Debug("Stopping ({0})", connectionId);

            // Locking on the context object serializes Stop with any other code that locks on the
            // same instance.
            lock (tuple.Item1)
                tuple.Item1.Stop();

            Logger.Debug("Stopping done ({0})", connectionId);
        }

        public bool TryGetSessionContext(string connectionId, out IWebSessionContext webSessionContext)
        {
            Tuple<IWebSessionContext, string> tuple;

            if (_clientList.TryGetValue(connectionId, out tuple))
            {
                webSessionContext = tuple.Item1;
                return true;
            }

            webSessionContext = null;
            return false;
        }

        /// <summary>
        /// Unlike TryGetSessionContext, an unknown id here is treated as an error and raises
        /// InvalidOperationException.
        /// </summary>
        public IWebSessionContext GetSessionContext(string connectionId)
        {
            Tuple<IWebSessionContext, string> tuple;

            if (!_clientList.TryGetValue(connectionId, out tuple))
                throw new InvalidOperationException(string.Format("No SessionContext with connection id='{0}' does exist.", connectionId));

            return tuple.Item1;
        }

        public int SessionCount
        {
            // The count is read from the concurrent map at call time and can change as soon as it
            // returns.
            get { return _clientList.Count; }
        }

        #endregion
    }
}
