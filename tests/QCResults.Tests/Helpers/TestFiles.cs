using System;
using System.IO;

namespace QCResults.Tests
{
    // Paths of the repository's library/ folder and of a fresh scratch folder per test.
    internal static class TestFiles
    {
        public static string Library(string name)
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "library")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "library", name);
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "qcresults-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
