namespace Scada.WebEngine.WebLogic
{
    /// <summary>The variable of an element and its current value, for the set point dialog.</summary>
    public class SetPointDescription
    {
        public string VariableName { get; set; }
        public double Value { get; set; }
    }
}
