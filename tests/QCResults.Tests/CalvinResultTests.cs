using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity;
using Xunit;
using Zensaro.AnalysisApplication.QCResults;
using Zensaro.WorkflowFramework;

namespace QCResults.Tests
{
    /// <summary>
    /// Reads Calvin result files into QC table rows, checks them against the thresholds of
    /// ArrayA.awqcConfig, and exports the probeset table of several files.
    /// </summary>
    public class CalvinResultTests
    {
        private static readonly (string, byte)[] CopyNumberColumns =
        {
            ("ProbeSetName", CalvinWriter.Ascii), ("Chromosome", CalvinWriter.U8), ("Position", CalvinWriter.U32),
            ("Log2Ratio", CalvinWriter.F32), ("AllelePeaks0", CalvinWriter.I32),
        };

        [Fact]
        public void CalvinFileAddedToTheQCTableGivesHeaderArrayTypeAndPassFail()
        {
            string dir = TestFiles.NewFolder();
            // The three files are one that passes, one that fails on call rate only, and one
            // without an array type.
            string good = Path.Combine(dir, "good.cychp"), bad = Path.Combine(dir, "bad.cychp"), noType = Path.Combine(dir, "none.cychp");
            // The short is written as an integer-16 parameter and comes back as "12"; the float
            // 98.5 comes back as "98.5".
            new CalvinWriter().Param("zensaro-array-type", "ArrayA").Param("zensaro-chipsummary-CallRate", 98.5f)
                .Param("zensaro-chipsummary-Gender", "female").Param("zensaro-chipsummary-SegmentCount", (short)12).Save(good);
            // With 90.25, CallRate fails while Gender still passes, so the whole row fails.
            new CalvinWriter().Param("zensaro-array-type", "ArrayA").Param("zensaro-chipsummary-CallRate", 90.25f)
                .Param("zensaro-chipsummary-Gender", "female").Save(bad);
            new CalvinWriter().Param("zensaro-chipsummary-CallRate", 98.5f).Save(noType);
            // The config constructor fills this dictionary through ref; this test does not read
            // it.
            var actions = new Dictionary<string, KeyValuePair<string, ActionType>>();
            var setting = new QCConfigFile(TestFiles.Library("ArrayA.awqcConfig"), ref actions);

            Assert.True(QCResultRowViewModel.ReadFile(good, setting.FileFormat, out QCResultRowViewModel row, out string message));
            Assert.Null(message);
            Assert.Equal("ArrayA", row.ArrayType);
            Assert.Equal("98.5", row["zensaro-chipsummary-CallRate"]);
            Assert.Equal("12", row["zensaro-chipsummary-SegmentCount"]);
            Assert.True(row.AllPass(setting.Thresholds));
            Assert.True(QCResultRowViewModel.ReadFile(bad, "calvin", out QCResultRowViewModel badRow, out message));
            Assert.False(badRow.Pass(setting.Thresholds.Single(t => t.Name == "CallRate")));
            Assert.True(badRow.Pass(setting.Thresholds.Single(t => t.Name == "Gender")));
            Assert.False(badRow.AllPass(setting.Thresholds));

            // A file without zensaro-array-type is refused, and the message names the reason.
            Assert.False(QCResultRowViewModel.ReadFile(noType, "calvin", out row, out message));
            Assert.Equal("Unknown ArrayType", message);
        }

        [Fact]
        public void ProbesetTableOfTwoFilesHasOneRowPerProbesetWithEachFilesColumns()
        {
            string dir = TestFiles.NewFolder();
            string a = Path.Combine(dir, "a.cychp"), b = Path.Combine(dir, "b.cychp"), output = Path.Combine(dir, "out.txt");
            // The packed cell holds three 10-bit fields. The export shows this value as "0,1,-1"
            // and shows 0 as "---".
            new CalvinWriter().Table("ProbeSets", "CopyNumber", CopyNumberColumns,
                new object[] { "P1", 1, 100, 0.5f, 511 | 681 << 10 | 341 << 20 },
                new object[] { "P2", 24, 200, -1.25f, 0 }).Save(a);
            new CalvinWriter().Table("ProbeSets", "CopyNumber", CopyNumberColumns,
                new object[] { "P1", 1, 100, 0.75f, 0 },
                new object[] { "P3", 2, 300, 1f, 0 }).Save(b);

            Assert.True(ScriptRunner.Run("ArrayA.ProbesetTable.ReportScript", "ProbesetTable", new[] { a, b }, new[] { output },
                null, out string error, out _), error);

            string[] lines = File.ReadAllLines(output);
            // Common columns appear once, and each per-file column gets the file name as a suffix.
            // The header line ends with a tab.
            Assert.Equal("ProbeSetName\tChromosome\tPosition\tLog2Ratio (a.cychp)\tAllelePeaks0 (a.cychp)\tLog2Ratio (b.cychp)\tAllelePeaks0 (b.cychp)\t", lines[0]);
            // Row order is not fixed, so the lines are sorted. A probeset missing from one file
            // gets "---" in that file's columns, as for P2 and P3.
            Assert.Equal(new[]
            {
                "P1\t1\t100\t0.5\t0,1,-1\t0.75\t---",
                "P2\t24\t200\t-1.25\t---\t---\t---",
                "P3\t2\t300\t---\t---\t1\t---",
            }, lines.Skip(1).OrderBy(l => l));
            // The export has closed its inputs, so nothing holds them open.
            File.Open(a, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            // A column of an optional table that the file lacks stays empty.
            string script = Path.Combine(dir, "optional.ReportScript");
            // This adds a non-required column from an AllelicData table that the written file does
            // not have.
            File.WriteAllText(script, File.ReadAllText(TestFiles.Library("ArrayA.ProbesetTable.ReportScript")).Replace("</TableColumns>",
                "<TableColumn tableName=\"AllelicData\" columnName=\"BAF\" required=\"false\"/></TableColumns>"));
            Assert.True(ScriptRunner.Run(script, "ProbesetTable", new[] { a }, new[] { output }, null, out error, out _), error);
            // With one input, the BAF cell follows the file's two columns and shows "---".
            Assert.Contains("P1\t1\t100\t0.5\t0,1,-1\t---", File.ReadAllLines(output));
        }

        [Fact]
        public void UnknownSubReportAndMissingDataGroupAreReported()
        {
            string dir = TestFiles.NewFolder();
            string other = Path.Combine(dir, "other.cychp");
            // The file has its table under a Segments group, not ProbeSets, so the script's data
            // group is missing.
            new CalvinWriter().Table("Segments", "CN", CopyNumberColumns, new object[] { "P1", 1, 100, 0.5f, 0 }).Save(other);
            // The exporter is resolved straight from the container, so an unknown sub-report name
            // reaches it without the script.
            IReportGenerator generator = ScriptRunner.InitializedContainer().Resolve<IReportGenerator>("CytoScanTableExporter");

            var e = Assert.Throws<NotSupportedException>(() => generator.GenerateReport(new[] { other }, "Unknown",
                new[] { Path.Combine(dir, "x.txt") }, null, p => { }, out _, out _, null));
            Assert.Contains("Unknown", e.Message);
            // Through ScriptRunner the missing data group is reported as false with a message, not
            // thrown.
            Assert.False(ScriptRunner.Run("ArrayA.ProbesetTable.ReportScript", "ProbesetTable", new[] { other },
                new[] { Path.Combine(dir, "out.txt") }, null, out string error, out _));
            Assert.Equal("Unable to find DataGroup name 'ProbeSets'.", error);
        }
    }
}
