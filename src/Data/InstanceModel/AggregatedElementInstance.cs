using System.Collections.Generic;

namespace Scada.WebEngine.Data.InstanceModel
{
    /// <summary>Element showing the sum of its variables' values.</summary>
    public class AggregatedElementInstance : PropertyObject
    {
        public List<string> VariableNames { get; set; } = new List<string>();
        public double Value { get; set; }
    }
}
