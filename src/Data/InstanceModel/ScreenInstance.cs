/*
 * A screen as the client receives it; ViewController copies one of these templates into each
 * frame.
 */
using System.Collections.Generic;

namespace Scada.WebEngine.Data.InstanceModel
{
    /// <summary>Screen; Messages is null, "Alarms" or "Events".</summary>
    public class ScreenInstance : PropertyObject
    {
        public List<ElementInstance> Elements { get; set; } = new List<ElementInstance>();
        public List<AggregatedElementInstance> AggregatedElements { get; set; } = new List<AggregatedElementInstance>();
        public string Messages { get; set; }
        /// <summary>
        /// Zero or less means the message list has no length limit.
        /// </summary>
        public int MaxCount { get; set; }
        public string UserName { get; set; }
    }
}
