namespace Scada.WebEngine.Data.InstanceModel
{
    /// <summary>Message filter: texts containing Text, case-insensitive; empty = all.</summary>
    public class ScreenFilterInstance
    {
        public string Text { get; set; }
    }
}
