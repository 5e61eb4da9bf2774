using System;

namespace Scada.WebEngine.Data.ScadaAPI
{
    /// <summary>An event or alarm message as the runtime sends it.</summary>
    public class EventMessage : IEventMessage
    {
        public int Id { get; set; }
        public DateTime Time { get; set; }
        public string Text { get; set; }
        public bool IsAlarm { get; set; }
    }
}
