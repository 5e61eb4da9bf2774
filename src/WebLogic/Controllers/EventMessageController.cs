/*
 * Keeps one filtered message list per open message screen, keyed by screen id, and keeps it
 * current. ViewController opens and closes the lists as frames show screens. Fill reloads a list
 * from the session, and OnMessage applies each pushed message to every list, telling the sink
 * which rows were updated, added, inserted or removed. The browser pages through a list with
 * SetEventMessagePage and changes its filter with UpdateDataSourceFilter, which refetches all
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scada.WebEngine.Data;
using Scada.WebEngine.Data.InstanceModel;
using Scada.WebEngine.Data.ScadaAPI;
using Scada.WebEngine.Localization;

namespace Scada.WebEngine.WebLogic.Controllers
{
    /// <summary>The filter and message list of each open message screen.</summary>
    public class EventMessageController
    {
        private class MessageList
        {
            public ScreenInstance Screen;
            public ScreenFilterInstance Filter = new ScreenFilterInstance { Text = "" };
            public List<IEventMessage> Items;
            /// <summary>
            /// Any Messages value other than "Alarms", such as "Events", gives an event list in
            /// oldest-first order.
            /// </summary>
            public bool IsAlarms => Screen.Messages == "Alarms";
            /// <summary>
            /// MaxCount 0 becomes int.MaxValue, so neither Take nor the overflow check ever cuts
            /// the list.
            /// </summary>
            public int MaxCount => Screen.MaxCount > 0 ? Screen.MaxCount : int.MaxValue;
        }

        private readonly WebSessionContext _context;
        private readonly Dictionary<string, MessageList> _lists = new Dictionary<string, MessageList>();

        internal EventMessageController(WebSessionContext context)
        {
            _context = context;
        }

        public ScreenFilterInstance GetDataSourceFilter(string screenId)
        {
            return Get(screenId).Filter;
        }

        public int UpdateDataSourceFilter(string screenId, ScreenFilterInstance filter)
        {
            var list = Get(screenId);
            // A null filter resets the list to show all messages.
            list.Filter = filter ?? new ScreenFilterInstance { Text = "" };
            Fill(list);
            return list.Items.Count;
        }

        public IEnumerable<IEventMessage> SetEventMessagePage(string screenId, int skip, int take, out int totalCount)
        {
            var list = Get(screenId);
            totalCount = list.Items.Count;
            // The page is a copy, so later changes to the list do not alter what the caller
            // enumerates; a skip past the end gives an empty page.
            return list.Items.Skip(skip).Take(take).ToList();
        }

        internal void Open(ScreenInstance screen)
        {
            // Frames that show the same screen share one list, so a second open keeps the existing
            // list and its filter.
            if (_lists.ContainsKey(screen.Id)) return;
            var list = new MessageList { Screen = screen };
            Fill(list);
            _lists[screen.Id] = list;
        }

        internal void Close(string screenId)
        {
            _lists.Remove(screenId);
        }

        internal void OnMessage(IEventMessage m)
        {
            var sink = _context.Sink;
            foreach (var l in _lists.Values)
            {
                string id = l.Screen.Id;
                // A message whose id is already known is replaced in place, wherever it sits and
                // even if it no longer matches the filter.
                int index = l.Items.FindIndex(x => x.Id == m.Id);
                if (index >= 0)
                {
                    l.Items[index] = m;
                    sink.OnMessagesUpdated(_context.Session, id, new Dictionary<int, IEventMessage> { { index, m } }, l.Items.Count);
                    continue;
                }
                if (!Matches(l, m)) continue;
                // Alarms go on top and events at the bottom, matching the order that Fill
                // produces.
                if (l.IsAlarms)
                {
                    l.Items.Insert(0, m);
                    sink.OnMessagesInserted(_context.Session, id, 0, new[] { m }, l.Items.Count);
                }
                else
                {
                    l.Items.Add(m);
                    sink.OnMessagesAdded(_context.Session, id, new[] { m }, l.Items.Count);
                }
                // At most one item overflows per message, and the oldest is dropped: the last item
                // of an alarm list or the first of an event list. For example, with MaxCount 3,
                // alarms [c,b,a] plus d give [d,c,b,a], and then a at index 3 is removed.
                if (l.Items.Count <= l.MaxCount) continue;
                index = l.IsAlarms ? l.Items.Count - 1 : 0;
                l.Items.RemoveAt(index);
                sink.OnMessagesRemoved(_context.Session, id, index, 1, l.Items.Count);
            }
        }

        private MessageList Get(string screenId)
        {
            MessageList list;
            if (screenId == null || !_lists.TryGetValue(screenId, out list))
                throw new UserException(string.Format(Resources.WebLogic_NotMessageScreen, screenId));
            return list;
        }

        /// <summary>Alarms: newest first; Events: oldest first; the newest MaxCount that match.</summary>
        private void Fill(MessageList l)
        {
            // When two messages have the same time, the one with the higher id counts as newer.
            var newest = _context.Session.GetEventMessages().Where(m => Matches(l, m))
                .OrderByDescending(m => m.Time).ThenByDescending(m => m.Id).Take(l.MaxCount).ToList();
            if (!l.IsAlarms) newest.Reverse();
            l.Items = newest;
        }

        private static bool Matches(MessageList l, IEventMessage m)
        {
            // Alarm screens take only alarms, while event screens take both kinds. The filter is a
            // case-insensitive substring match, so "pump" matches "Pump 2 stopped"; a null message
            // text counts as empty.
            return (m.IsAlarm || !l.IsAlarms) && (string.IsNullOrEmpty(l.Filter.Text)
                || (m.Text ?? "").IndexOf(l.Filter.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
