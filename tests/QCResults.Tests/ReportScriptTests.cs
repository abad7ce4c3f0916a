using System;
using System.IO;
using Xunit;
using Zensaro.AnalysisApplication.QCResults;

namespace QCResults.Tests
{
    public class ReportScriptTests
    {
        [Fact]
        public void LibraryScriptGivesItsAttributesAndReports()
        {
            var script = new ReportScript(TestFiles.Library("ArrayA.ProbesetTable.ReportScript"));

            Assert.Equal("CytoScanTableExporter", script.ReportType);
            Assert.Equal("ArrayA", script.ArrayType);
            Assert.True(script.ShowProgress);
            Report report = Assert.Single(script.GetReports());
            Assert.Equal("ProbesetTable", report.SubReportType);
            Assert.Equal(new[] { "txt" }, report.OutputExtensions);
            Assert.Equal("ProbeSets", report.ReportParameter.GetAttribute("probesetDataGroupName", ""));
        }

        [Fact]
        public void ScriptWithoutAReportNameIsRefused()
        {
            string path = Path.Combine(TestFiles.NewFolder(), "bad.ReportScript");
            File.WriteAllText(path, File.ReadAllText(TestFiles.Library("ArrayA.ProbesetTable.ReportScript")).Replace("reportName=", "name="));

            Exception e = Assert.Throws<Exception>(() => new ReportScript(path));
            Assert.Equal("ReportName is not specified in bad.ReportScript", e.Message);
        }
    }
}
