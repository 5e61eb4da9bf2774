namespace Scada.WebEngine.Data.ScadaAPI
{
    /// <summary>A web session's connection to the SCADA runtime.</summary>
    public interface ISession
    {
        string SessionId { get; }
    }
}
