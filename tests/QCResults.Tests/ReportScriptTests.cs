/*
 * Checks that ReportScript refuses a script with no report name: a library script with reportName
 * renamed to name makes the constructor throw an Exception that names the file.
 */
using System;
using System.IO;
using Xunit;
using Zensaro.AnalysisApplication.QCResults;

namespace QCResults.Tests
{
    public class ReportScriptTests
    {
        [Fact]
        public void ScriptWithoutAReportNameIsRefused()
        {
            string path = Path.Combine(TestFiles.NewFolder(), "bad.ReportScript");
            File.WriteAllText(path, File.ReadAllText(TestFiles.Library("ArrayA.ProbesetTable.ReportScript")).Replace("reportName=", "name="));

            // Assert.Throws matches the exact Exception type, not a subclass.
            Exception e = Assert.Throws<Exception>(() => new ReportScript(path));
            Assert.Equal("ReportName is not specified in bad.ReportScript", e.Message);
        }
    }
}
