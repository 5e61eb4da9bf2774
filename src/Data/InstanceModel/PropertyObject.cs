namespace Scada.WebEngine.Data.InstanceModel
{
    /// <summary>Base of what the client receives.</summary>
    public abstract class PropertyObject
    {
        public string Id { get; set; }
    }
}
