using System.Collections.Generic;

namespace Scada.WebEngine.WebLogic
{
    /// <summary>What a function gives back to the client: the URLs to choose from, if several.</summary>
    public class ExecuteFunctionResultValue
    {
        public List<string> Urls { get; set; }
    }
}
