namespace Scada.WebEngine.Data.InstanceModel
{
    /// <summary>Element bound to a variable and/or a function; Level is the user level needed to use it.</summary>
    public class ElementInstance : PropertyObject
    {
        public string VariableName { get; set; }
        public double Value { get; set; }
        public string FunctionName { get; set; }
        public int Level { get; set; }
    }
}
