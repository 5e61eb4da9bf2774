/*
 * Tracks what each frame of a web session shows. ScreenSwitch copies a template screen into a
 * frame, subscribes its variables and fills in their values. OnValueChanged and SetUserName keep
 * every shown copy current and report each change to the sink. _frames and _screens share their
 * keys, since a frame is only added together with its screen and removed after it. Message screens
 * are handed to EventMessageController when shown and closed once no frame shows them.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Scada.WebEngine.Data;
using Scada.WebEngine.Data.InstanceModel;
using Scada.WebEngine.Localization;

namespace Scada.WebEngine.WebLogic.Controllers
{
    /// <summary>The open frames of a session, each showing a copy of a template screen.</summary>
    public class ViewController
    {
        private readonly WebSessionContext _context;
        private readonly Dictionary<string, FrameInstance> _frames = new Dictionary<string, FrameInstance>();
        private readonly Dictionary<string, ScreenInstance> _screens = new Dictionary<string, ScreenInstance>();
        /// <summary>
        /// The last known value of every variable this session has seen, kept across screen
        /// switches.
        /// </summary>
        private readonly Dictionary<string, double> _values = new Dictionary<string, double>();
        private string _userName;

        internal ViewController(WebSessionContext context)
        {
            _context = context;
        }

        public SetPointDescription GetSetPointDescription(string frameId, string elementId)
        {
            var e = GetElement(frameId, elementId);
            // Elements bound only to a function have no set point.
            if (e.VariableName == null) throw new UserException(string.Format(Resources.WebLogic_NoVariable, elementId));
            return new SetPointDescription { VariableName = e.VariableName, Value = e.Value };
        }

        public void CloseFramesById(string frameId)
        {
            // Throws for an unknown frame before anything is unloaded.
            GetScreen(frameId);
            UnloadScreen(frameId);
            // The screen is unloaded before the frame that holds it.
            _context.Sink.OnElementUnloading(_context.Session, _frames[frameId]);
            _frames.Remove(frameId);
        }

        /// <summary>The element of the screen shown in a frame; unknown → UserException.</summary>
        internal ElementInstance GetElement(string frameId, string elementId)
        {
            return GetScreen(frameId).Elements.FirstOrDefault(e => e.Id == elementId)
                ?? throw new UserException(string.Format(Resources.WebLogic_ElementNotFound, elementId, frameId));
        }

        internal void ScreenSwitch(string frameId, string screenId)
        {
            // The template is looked up first, so an unknown screen changes nothing.
            var template = _context.Template.Screens.FirstOrDefault(s => s.Id == screenId)
                ?? throw new UserException(string.Format(Resources.WebLogic_ScreenNotFound, screenId));
            FrameInstance frame;
            // Showing the screen a frame already shows does nothing, so the frame keeps its state
            // and message list.
            if (_frames.TryGetValue(frameId, out frame) && frame.ScreenId == screenId) return;
            // A JSON round trip gives each frame its own elements, so setting values here never
            // touches the template or other frames.
            var screen = JsonConvert.DeserializeObject<ScreenInstance>(JsonConvert.SerializeObject(template));
            var names = screen.Elements.Select(e => e.VariableName).Where(n => n != null)
                .Concat(screen.AggregatedElements.SelectMany(a => a.VariableNames)).Distinct().ToList();
            // Subscribe returns the current values; names are made distinct across plain and
            // aggregated elements, so a shared variable is asked for only once.
            if (names.Count > 0)
                foreach (var v in _context.Session.Subscribe(names)) _values[v.Key] = v.Value;
            foreach (var e in screen.Elements.Where(e => e.VariableName != null)) e.Value = ValueOf(e.VariableName);
            // An aggregated element sums its variables, with unknown ones counting as 0; for
            // example, A = 2 and B = 3 give 5.
            foreach (var a in screen.AggregatedElements) a.Value = a.VariableNames.Sum(ValueOf);
            var sink = _context.Sink;
            // A new frame is announced as loaded; a reused frame first unloads its old screen and
            // then reports the changed ScreenId.
            if (frame == null)
            {
                _frames[frameId] = frame = new FrameInstance { Id = frameId, ScreenId = screenId };
                sink.OnElementLoaded(_context.Session, frame);
            }
            else
            {
                UnloadScreen(frameId);
                frame.ScreenId = screenId;
                sink.OnElementPropertyChanged(_context.Session, frame, "ScreenId");
            }
            // A screen shown after log-in still gets the current user name.
            screen.UserName = _userName;
            _screens[frameId] = screen;
            // The screen is stored before its message list opens, and the list is filled before
            // the screen is announced.
            if (screen.Messages != null) _context.EventMessageController.Open(screen);
            sink.OnElementLoaded(_context.Session, screen);
        }

        internal void OnValueChanged(string name, double value)
        {
            _values[name] = value;
            // Every frame that shows the variable is updated, and each change is sent to the sink.
            foreach (var s in _screens.Values)
            {
                foreach (var e in s.Elements.Where(e => e.VariableName == name))
                {
                    e.Value = value;
                    _context.Sink.OnElementPropertyChanged(_context.Session, e, "Value");
                }
                foreach (var a in s.AggregatedElements.Where(a => a.VariableNames.Contains(name)))
                {
                    // The whole sum is recomputed from _values, which already holds the new value.
                    a.Value = a.VariableNames.Sum(ValueOf);
                    _context.Sink.OnElementPropertyChanged(_context.Session, a, "Value");
                }
            }
        }

        internal void SetUserName(string userName)
        {
            _userName = userName;
            foreach (var s in _screens.Values)
            {
                s.UserName = userName;
                _context.Sink.OnElementPropertyChanged(_context.Session, s, "UserName");
            }
        }

        private ScreenInstance GetScreen(string frameId)
        {
            ScreenInstance screen;
            if (frameId == null || !_screens.TryGetValue(frameId, out screen))
                throw new UserException(string.Format(Resources.WebLogic_FrameNotOpen, frameId));
            return screen;
        }

        private void UnloadScreen(string frameId)
        {
            var screen = _screens[frameId];
            _screens.Remove(frameId);
            _context.Sink.OnElementUnloading(_context.Session, screen);
            // Another frame may show the same screen id and share its list, so the list closes
            // only when the last such frame is unloaded.
            if (!_screens.Values.Any(s => s.Id == screen.Id)) _context.EventMessageController.Close(screen.Id);
        }

        private double ValueOf(string name)
        {
            double value;
            // Returns 0 for a variable the runtime has not reported.
            return _values.TryGetValue(name, out value) ? value : 0;
        }
    }
}
