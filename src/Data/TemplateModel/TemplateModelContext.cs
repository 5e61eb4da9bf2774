/*
 * Exposes the loaded bundle's startup function, screens and functions by reading
 * DataBundleManager.DataBundle on each access, so a bundle loaded or unloaded later is seen at
 * once. With no bundle loaded, each of these properties throws a UserException.
 */
using System.Collections.Generic;
using Scada.WebEngine.Data.InstanceModel;
using Scada.WebEngine.Data.MetadataFormat;
using Scada.WebEngine.Localization;

namespace Scada.WebEngine.Data.TemplateModel
{
    /// <summary>The loaded bundle's template, read through the manager at each use.</summary>
    public class TemplateModelContext : WorkspaceContext
    {
        public TemplateModelContext(DataBundleManager dataBundleManager) : base(dataBundleManager) { }

        public string StartupFunction { get { return Bundle.StartupFunction; } }

        public IList<ScreenInstance> Screens { get { return Bundle.Screens; } }

        public IList<FunctionTemplate> Functions { get { return Bundle.Functions; } }

        private DataBundle Bundle
        {
            get { return DataBundleManager.DataBundle ?? throw new UserException(Resources.Data_NoBundleLoaded); }
        }
    }
}
