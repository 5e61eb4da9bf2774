using System;

namespace Scada.WebEngine.Data.ScadaAPI
{
    /// <summary>An event or alarm message of the SCADA runtime.</summary>
    public interface IEventMessage
    {
        int Id { get; }
        DateTime Time { get; }
        string Text { get; }
        bool IsAlarm { get; }
    }
}
