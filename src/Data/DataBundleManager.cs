/*
 * Resolves a data directory against the application base folder, lists the sub-folders that hold a
 * bundle.json and deserializes one of them as the loaded bundle. It also watches the whole folder
 * tree, so deleting or renaming the loaded folder or its file unloads the bundle. The bundle and
 * its path are always set together under a lock on the watcher. LoadDataBundle and the watcher
 * callback both take that lock, and the callback runs on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using Scada.WebEngine.Data.TemplateModel;
using Scada.WebEngine.Localization;

namespace Scada.WebEngine.Data
{
    /// <summary>Lists, loads and watches the data bundles (sub-folders holding bundle.json).</summary>
    public class DataBundleManager : IDisposable
    {
        private const string BundleFile = "bundle.json";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly string _path;
        private readonly FileSystemWatcher _watcher;

        public DataBundleManager(string dataDirectoryPath)
        {
            // A relative dataDirectoryPath is taken from the application base folder; an absolute
            // one replaces the base in Path.Combine.
            _path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataDirectoryPath));
            _watcher = new FileSystemWatcher(_path) { IncludeSubdirectories = true };
            _watcher.Deleted += OnRemoved;
            _watcher.Renamed += OnRemoved;
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>Raised (once) when the loaded bundle's folder or its bundle.json is deleted or renamed; the bundle is then unloaded.</summary>
        public event EventHandler FileSystemDataBundleRemoved;

        public string DataBundlePath { get; private set; }

        public DataBundle DataBundle { get; private set; }

        public bool IsDataBundleValid
        {
            get { var path = DataBundlePath; return path != null && File.Exists(Path.Combine(path, BundleFile)); }
        }

        public IList<string> GetDataBundles()
        {
            // Only direct sub-folders count, sorted by ordinal name, so "B" comes before "a".
            return Directory.GetDirectories(_path).Where(d => File.Exists(Path.Combine(d, BundleFile)))
                .Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList();
        }

        public void LoadDataBundle(string name)
        {
            Logger.Debug("LoadDataBundle('{0}')::Start", name);
            // Checking against the listed names means only an existing sub-folder that holds a
            // bundle.json can be loaded.
            if (!GetDataBundles().Contains(name))
                throw new UserException(string.Format(Resources.Data_BundleNotFound, name));
            var path = Path.Combine(_path, name);
            // A read or JSON error propagates here, before the lock, so the previously loaded
            // bundle stays in place.
            var bundle = JsonConvert.DeserializeObject<DataBundle>(File.ReadAllText(Path.Combine(path, BundleFile)));
            lock (_watcher)
            {
                DataBundle = bundle;
                DataBundlePath = path;
            }
        }

        private void OnRemoved(object sender, FileSystemEventArgs e)
        {
            // For a rename the old path is compared, since that is the path the loaded bundle was
            // stored under.
            var removed = e is RenamedEventArgs ? ((RenamedEventArgs)e).OldFullPath : e.FullPath;
            lock (_watcher)
            {
                // Only an exact match of the loaded folder or its bundle.json path unloads;
                // changes to other files inside the folder are ignored.
                if (DataBundlePath == null || removed != DataBundlePath && removed != Path.Combine(DataBundlePath, BundleFile))
                    return;
                DataBundlePath = null;
                DataBundle = null;
            }
            Logger.Info("Data bundle removed: {0}", removed);
            try
            {
                // The handler runs outside the lock, and its exceptions are logged so they do not
                // escape into the watcher.
                var handler = FileSystemDataBundleRemoved;
                if (handler != null) handler(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
            }
        }

        public void Dispose()
        {
            _watcher.Dispose();
        }
    }
}
