/*
 * Tests that the results-files service from an initialized container writes, on each export, an
 * XML list with a schema version and one File element per selected path, in the given order. A
 * second export through the same container must hold only its own samples.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Unity;
using Xunit;
using Zensaro.AnalysisApplication.Infrastructure;

namespace QCResults.Tests
{
    public class ResultsFilesTests
    {
        // The view-in-browser list, written as QCResultTableViewModel.ExportResultsFile writes it on each click,
        // through the results-files service that QCResultsModule2.Initialize registers.
        private static XElement Export(IUnityContainer container, string path, string[] samples)
        {
            var resultFiles = container.Resolve<IResultsFiles>();
            resultFiles.OpenResultFile(path);
            resultFiles.WriteResultInfo("1.0.0", samples);
            resultFiles.CloseResultFile();
            // The file is read only after CloseResultFile, the same order an export follows.
            return XDocument.Load(path).Root;
        }

        [Fact]
        public void EachExportWritesOnlyTheSelectedResultFilesInOrder()
        {
            IUnityContainer container = ScriptRunner.InitializedContainer();
            string folder = TestFiles.NewFolder();
            // A space and an ampersand check that paths come back unchanged through the XML
            // attribute.
            string[] first = { @"C:\data\sample 2.chp", @"C:\data\a&b.chp" };

            XElement list = Export(container, Path.Combine(folder, "first.xml"), first);
            // Reusing the same container shows that entries from the first export do not carry
            // over.
            XElement again = Export(container, Path.Combine(folder, "second.xml"), new[] { @"C:\data\sample 1.chp" });

            Assert.Equal("ResultsFiles", list.Name.LocalName);
            Assert.Equal("1.0.0", (string)list.Attribute("schemaVersion"));
            Assert.Equal(first, list.Elements("File").Select(f => (string)f.Attribute("path")));
            Assert.Equal(new[] { @"C:\data\sample 1.chp" }, again.Elements("File").Select(f => (string)f.Attribute("path")));
        }
    }
}
