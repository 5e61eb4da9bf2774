namespace Scada.WebEngine.Data.InstanceModel
{
    /// <summary>Frame showing one screen.</summary>
    public class FrameInstance : PropertyObject
    {
        public string ScreenId { get; set; }
    }
}
