// Stand-in for the host application's SNP list reader: a text file with one probeset id per line.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Utilities
{
    public class SNPListReader
    {
        public List<string> SnpList { get; private set; } = new List<string>();

        // Returns false when the file does not exist; blank lines are skipped.
        public bool Open(string fileName)
        {
            if (!File.Exists(fileName))
                return false;
            SnpList = File.ReadLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            return true;
        }
    }
}
