using System;
using System.IO;
using System.Web;
using Scada.WebEngine.Localization;

namespace Scada.WebEngine.Data.MetadataFormat
{
    /// <summary>File access to the loaded data bundle.</summary>
    public class WorkspaceContext : IDisposable
    {
        public WorkspaceContext(DataBundleManager dataBundleManager)
        {
            DataBundleManager = dataBundleManager;
        }

        protected DataBundleManager DataBundleManager { get; private set; }

        /// <summary>Full path and MIME type of the image file <paramref name="id"/> of the loaded bundle.</summary>
        public string GetImageFile(string id, out string contentType)
        {
            var folder = DataBundleManager.DataBundlePath;
            if (folder == null)
                throw new UserException(Resources.Data_NoBundleLoaded);
            var path = string.IsNullOrEmpty(id) || id.Contains("..") || id.IndexOfAny(new[] { '/', '\\' }) >= 0
                ? null : Path.Combine(folder, id);
            if (path == null || !File.Exists(path))
                throw new UserException(string.Format(Resources.Data_ImageNotFound, id));
            contentType = MimeMapping.GetMimeMapping(path);
            return path;
        }

        /// <summary>Nothing to release: the manager belongs to its creator.</summary>
        public void Dispose()
        {
        }
    }
}
