/*
 * Tests DataBundleManager and WorkspaceContext against the demo bundles under the repository's
 * src/App_Data/Bundles, located through TestPaths. xUnit creates a new instance for each test and
 * disposes it afterwards, so each test starts with a fresh manager and no bundle loaded.
 */
using System;
using System.IO;
using System.Threading;
using Scada.WebEngine.Data;
using Scada.WebEngine.Data.MetadataFormat;
using Scada.WebEngine.Data.TemplateModel;
using Xunit;

namespace Scada.WebEngine.Tests
{
    public class DataTests : IDisposable
    {
        private readonly DataBundleManager _manager = new DataBundleManager(TestPaths.DemoBundles);

        public void Dispose() => _manager.Dispose();

        [Fact]
        public void ListsAndLoadsBundles()
        {
            Assert.Contains("Demo", _manager.GetDataBundles());
            // An unknown bundle name must throw UserException; only afterwards is the real bundle
            // loaded and checked.
            Assert.Throws<UserException>(() => _manager.LoadDataBundle("Nothing"));
            _manager.LoadDataBundle("Demo");
            Assert.True(_manager.IsDataBundleValid);
            Assert.Equal("ShowMain", new TemplateModelContext(_manager).StartupFunction);
        }

        [Fact]
        public void DeletingLoadedBundleRaisesRemoved()
        {
            // Works on a private copy in a fresh temporary folder holding only bundle.json, so
            // deleting the bundle leaves the demo bundles untouched.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var bundle = Directory.CreateDirectory(Path.Combine(dir, "Demo")).FullName;
            File.Copy(Path.Combine(TestPaths.DemoBundles, "Demo/bundle.json"), Path.Combine(bundle, "bundle.json"));
            using (var manager = new DataBundleManager(dir))
            using (var removed = new ManualResetEventSlim())
            {
                manager.FileSystemDataBundleRemoved += (s, e) => removed.Set();
                manager.LoadDataBundle("Demo");
                Directory.Delete(bundle, true);
                // The removal event comes asynchronously after the delete, so the test waits up to
                // five seconds for it before checking validity.
                Assert.True(removed.Wait(5000));
                Assert.False(manager.IsDataBundleValid);
            }
            Directory.Delete(dir);
        }

        [Fact]
        public void GetImageFileGivesBundleImagesOnly()
        {
            var context = new WorkspaceContext(_manager);
            string type;
            // With no bundle loaded, even an image the demo bundle does contain is refused.
            Assert.Throws<UserException>(() => context.GetImageFile("plan.png", out type));
            _manager.LoadDataBundle("Demo");
            Assert.Equal(Path.Combine(TestPaths.DemoBundles, "Demo/plan.png"), context.GetImageFile("plan.png", out type));
            Assert.Equal("image/png", type);
            // A missing file, a relative path climbing out of the bundle, the parent folder itself
            // and an absolute path must all be refused.
            foreach (var id in new[] { "missing.png", "../Demo/plan.png", "..", "/etc/passwd" })
                Assert.Throws<UserException>(() => context.GetImageFile(id, out type));
        }
    }
}
