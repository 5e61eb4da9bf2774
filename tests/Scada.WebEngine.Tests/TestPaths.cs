/*
 * Finds the repository root once, as the nearest folder above the test binaries that holds both
 * src and stubs, and builds the demo bundle and runtime.json paths from it.
 */
using System;
using System.IO;

namespace Scada.WebEngine.Tests
{
    /// <summary>Repository paths, found by walking up from the test assembly's folder.</summary>
    public static class TestPaths
    {
        public static string Root { get; } = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        public static string DemoBundles => Path.Combine(Root, "src/App_Data/Bundles");

        public static string RuntimeJson => Path.Combine(Root, "stubs/ScadaRuntime/runtime.json");

        private static string FindRoot(string dir)
        {
            // Climbs one folder at a time, trimming a trailing '/' first so GetDirectoryName moves
            // up a level instead of only dropping the slash; when no parent is left, the search
            // ends with DirectoryNotFoundException.
            while (!Directory.Exists(Path.Combine(dir, "src")) || !Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/')) ?? throw new DirectoryNotFoundException("repository root");
            return dir;
        }
    }
}
