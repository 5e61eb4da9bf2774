using System.Collections.Generic;

namespace Scada.WebEngine.Data.TemplateModel
{
    /// <summary>A function of the bundle: Type is "ScreenSwitch", "CloseFrame" or "OpenUrl".</summary>
    public class FunctionTemplate
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Screen { get; set; }
        public string Frame { get; set; }
        public List<string> Urls { get; set; } = new List<string>();
    }
}
