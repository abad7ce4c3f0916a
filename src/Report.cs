/*
 * Holds one sub-report entry read from a report script, normalising its comma-separated output
 * extensions and its progress weight.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace Zensaro.AnalysisApplication.QCResults
{
	public class Report
	{
        public string SubReportType { get; private set; }
        public string SubReportName { get; private set; }
        public string[] OutputExtensions { get; private set; }
        public double ProgressWeight { get; private set; }
        public string DialogEntry { get; private set; }
        public XPathNavigator ReportParameter { get; private set; }

        /// <summary>
        /// A null reportParameter throws ArgumentNullException, so every Report has a
        /// ReportParameter node; the other strings are stored as given, null included.
        /// </summary>
        public Report(string subReportType, string subReportName, string outputExtensions, string progressWeight, string dialogEntry, XPathNavigator reportParameter)
        {
            if (reportParameter == null)
            {
                throw new ArgumentNullException("reportParameter", "ReportParameter does not exist.");
            }

            this.SubReportType = subReportType;
            this.SubReportName = subReportName;
            this.ReportParameter = reportParameter;
            this.DialogEntry = dialogEntry;

            if (string.IsNullOrWhiteSpace(outputExtensions))
            {
                this.OutputExtensions = new string[] { };
            }
            else
            {
                // Splits on commas, trims and drops blank items: " csv, ,txt " gives ["csv",
                // "txt"]. A null, empty or blank string gives an empty array instead.
                string[] extensionsArray = outputExtensions.Split(new[] { ',' });
                List<string> trimmedExtensions = new List<string>();

                foreach (string ext in extensionsArray)
                {
                    if (!string.IsNullOrWhiteSpace(ext))
                    {
                        trimmedExtensions.Add(ext.Trim());
                    }
                }

                this.OutputExtensions = trimmedExtensions.ToArray();
            }

            double progWeight;
            // An unparsable or missing weight leaves ProgressWeight at 0 rather than failing.
            // The script's weight is read in the invariant culture, whatever the machine's.
            if (double.TryParse(progressWeight, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out progWeight))
            {
                this.ProgressWeight = progWeight;
            }
        }
	}
}
