using System;
using System.Collections.Generic;
using Zensaro.WorkflowFramework;
using System.Linq;

namespace Zensaro.AnalysisApplication.QCResults.CytoScanExport
{
    /// <summary>
    /// Generates CytoScan report exports by routing each request to a report class chosen by its
    /// sub-report type name.
    /// </summary>
    public class CytoScanTableExporter : TableExport, IReportGenerator
    {
        /// <summary>
        /// Static, and created on first use, so one CytoCNExpressionReport instance is shared by
        /// every exporter instance and every call.
        /// </summary>
        private static CytoCNExpressionReport cnExpReport;
        /// <summary>
        /// Shared in the same way as cnExpReport; the ProbesetTable and GenotypeRpt reports, by
        /// contrast, get a new instance on each call.
        /// </summary>
        private static CytoGeneReport geneReport;

        #region IReportGenerator implementations

        /// <summary>
        /// Generate report for the given chp files
        /// </summary>
        public bool GenerateReport(string[] files, string subReportType, string[] outputFilePaths, System.Xml.XPath.XPathNavigator reportParameter, Action<double> onProgressUpdated, out string errorMessage, out List<string> warningMessages)
        {
            // Supplies an empty parameter dictionary, so GeneReport and GenotypeRpt requests made
            // through this overload receive no dialog parameters.
            Dictionary<string, List<KeyValuePair<string, string>>> paramValues = new Dictionary<string, List<KeyValuePair<string, string>>>();
            return GenerateReport(files, subReportType, outputFilePaths, reportParameter,
                onProgressUpdated, out errorMessage, out warningMessages, paramValues);
        }

        /// <summary>
        /// Checks that there is at least one input file and exactly one non-blank output path, then
        /// dispatches on an exact, case-sensitive match of subReportType. An unmatched type throws
        /// NotSupportedException. The chosen report sets errorMessage and supplies the return
        /// value, while warningMessages is always returned as null.
        /// </summary>
        public bool GenerateReport(string[] files, string subReportType, string[] outputFilePaths, System.Xml.XPath.XPathNavigator reportParameter,
                Action<double> onProgressUpdated, out string errorMessage, out List<string> warningMessages, Dictionary<string, List<KeyValuePair<string, string>>> paramValues)
        {
            warningMessages = null;
            if (files == null || !files.Any())
                throw new ArgumentException(ConstResource.AtLeaseOneFile, ConstResource.Files);
            // A path array with two entries, or with a single blank entry, throws
            // ArgumentException before any report runs.
            if (outputFilePaths.Length != 1 || string.IsNullOrWhiteSpace(outputFilePaths[0]))
                throw new ArgumentException(string.Format(ConstResource.ExpectingOnOutputFilePath, subReportType), ConstResource.OutputFilePaths);
            switch (subReportType)
            {
                case "ProbesetTable":
                    var prbTable = new CytoProbeseTableExport();
                    return prbTable.ExportProbesetTable(files, outputFilePaths[0], reportParameter, onProgressUpdated, out errorMessage);
                case "CopyNumberOverlapReport":
                    if (cnExpReport == null)
                    {
                        cnExpReport = new CytoCNExpressionReport();
                    }
                    return cnExpReport.ExportCNExpressionReport(files, outputFilePaths[0], reportParameter, onProgressUpdated,  out errorMessage);
                case "GeneReport":
                    if (geneReport == null)
                    {
                        geneReport = new CytoGeneReport();
                    }
                    // Only the gene and genotype reports receive paramValues, the dictionary
                    // holding values collected from dialogs such as the one that adds the
                    // GenotypeReport entry.
                    return geneReport.ExportGeneReport(files, outputFilePaths[0], reportParameter,
                        onProgressUpdated, paramValues, out errorMessage);
                case "GenotypeRpt":
                    var genotypeReport= new CytoGenotypeReport();
                    return genotypeReport.ExportCytoGenotypeReport(files, outputFilePaths[0], reportParameter,
                        onProgressUpdated, paramValues, out errorMessage);
            }
            throw new NotSupportedException(string.Format(ConstResource.TheSubReportTypeNotSupported, subReportType));
        }

        #endregion

        /// <summary>
        /// Query the value of a column in the current row of the table
        /// </summary>
        /// <param name="table">the Calvin table to peform the operation</param>
        /// <param name="dataSetCursor">the cursor of the table</param>
        /// <param name="tablecolumns">All the column names in the table</param>
        /// <param name="index">the index of the column name in tablecolumns</param>
        /// <returns>the column value as a string</returns>
        private string QueryRowValue(Zensaro.Data.Calvin.DataSet table, Zensaro.Data.Calvin.IDataSetCursor dataSetCursor, List<string> tablecolumns, int index)
        {
            // Finds the column by the name stored at tablecolumns[index], then converts the
            // cursor's value in the current row to text with ConvertToString.
            Zensaro.Data.Calvin.IColumn column = table.Columns[tablecolumns[index]];
            return ConvertToString(dataSetCursor.GetColumnValueObject(column));
        }
    }
}
