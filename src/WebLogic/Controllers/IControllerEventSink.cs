/*
 * Lets the controllers push changes to the browsers without knowing the transport; each call names
 * the session it concerns.
 */
using System.Collections.Generic;
using Scada.WebEngine.Data.InstanceModel;
using Scada.WebEngine.Data.ScadaAPI;

namespace Scada.WebEngine.WebLogic.Controllers
{
    /// <summary>Receives what the controllers send to the browsers.</summary>
    public interface IControllerEventSink
    {
        void DisconnectAllClients(string message, bool force);
        void DisconnectClient(string connectionId, string message, bool forceRestartSession);
        void OpenUrlInNewContext(ISession session, string url);
        void OnElementPropertyChanged(ISession session, PropertyObject propertyObject, string propertyName);
        void OnElementLoaded(ISession session, PropertyObject propertyObject);
        void OnElementUnloading(ISession session, PropertyObject propertyObject);
        /// <summary>
        /// In the message calls, totalCount is the list length after the change and indices are
        /// positions in that screen's list; OnMessagesUpdated maps each index to its new message.
        /// </summary>
        void OnMessagesAdded(ISession session, string screenId, IEnumerable<IEventMessage> eventMessages, int totalCount);
        void OnMessagesInserted(ISession session, string screenId, int startIndex, IEnumerable<IEventMessage> eventMessages, int totalCount);
        void OnMessagesUpdated(ISession session, string screenId, IDictionary<int, IEventMessage> eventMessages, int totalCount);
        void OnMessagesRemoved(ISession session, string screenId, int startIndex, int count, int totalCount);
    }
}
