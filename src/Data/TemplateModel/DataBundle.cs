/*
 * Deserialized from bundle.json by DataBundleManager; lists that are left out of the file start as
 * empty lists rather than null.
 */
using System.Collections.Generic;
using Scada.WebEngine.Data.InstanceModel;

namespace Scada.WebEngine.Data.TemplateModel
{
    /// <summary>Contents of bundle.json.</summary>
    public class DataBundle
    {
        public string StartupFunction { get; set; }
        public List<ScreenInstance> Screens { get; set; } = new List<ScreenInstance>();
        public List<FunctionTemplate> Functions { get; set; } = new List<FunctionTemplate>();
    }
}
