using System;
using System.IO;

namespace QCResults.Tests
{
    // Paths of the repository's library/ folder and of a fresh scratch folder per test; a report's lines; the AED
    // columns every AED file starts with.
    internal static class TestFiles
    {
        public const string AedHeader = "bio:sequence(aed:String)\tbio:start(aed:Integer)\tbio:end(aed:Integer)\taed:name(aed:String)\t";

        public static string[] Lines(string path) => File.ReadAllText(path).Replace("\r\n", "\n").TrimEnd('\n').Split('\n');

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
