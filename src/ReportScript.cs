/*
 * Describes one report script: either a menu separator or an XML file whose root ReportScript
 * element supplies the report's identity and flags. The file constructor reads and checks the root
 * attributes. GetReports loads the same file again and turns each Reports/Report element into a
 * Report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Zensaro.AnalysisApplication.QCResults
{
	public class ReportScript
	{
        public string FilePath { get; private set; }
        public string GUID { get; private set; }
        public string ReportType { get; private set; }
        public string ArrayType { get; private set; }
        public string ReportName { get; private set; }
        public string ReportDescription { get; private set; }
        public string SchemaVersion { get; private set; }
        public bool CheckNAVersion { get; private set; }
        public bool CheckNAVersionExact { get; private set; }
        public bool ShowProgress { get; private set; }
        public bool IsProgressIndeterminate { get; private set; }
        public bool IsCancellable { get; private set; }

        /// <summary>
        /// Builds a separator entry whose name is reportNameLength dashes, so 3 gives "---"; GUID
        /// and the other text properties stay null.
        /// </summary>
        public ReportScript(string arrayType, int reportNameLength)
        {
            // Use for a menu separator
            this.FilePath = "-";
            this.ArrayType = arrayType;
            this.ReportType = "MenuSeparator";

            char[] reportNameCharacters = Enumerable.Range(0, reportNameLength).Select(i => '-').ToArray();
            this.ReportName = new string(reportNameCharacters);
        }
        
        /// <summary>
        /// A null or empty path returns an object with every property at its default, and "-" gives
        /// a separator named with underscores and no FilePath. Otherwise the file must exist and
        /// its six text attributes must be non-blank, or an exception is thrown.
        /// </summary>
        public ReportScript(string reportScriptFilePath)
        {
            if (string.IsNullOrEmpty(reportScriptFilePath))
            {
                return;
            }

            // Use for a menu separator
            if (reportScriptFilePath == "-")
            {
                this.ReportName = "_______________"; // Used to make sure item name is longest, so separator is as wide as it can be
                return;
            }
            
            if (!File.Exists(reportScriptFilePath))
            {
                throw new FileNotFoundException("The ReportScript file does not exist.", reportScriptFilePath);
            }

            XPathDocument xPathDoc = new XPathDocument(reportScriptFilePath);
            XPathNavigator reportScriptNav = xPathDoc.CreateNavigator();
            // If the document has no ReportScript root, this returns null and the first
            // GetAttribute call throws NullReferenceException.
            reportScriptNav = reportScriptNav.SelectSingleNode("ReportScript");
            
            this.FilePath = reportScriptFilePath;
            this.GUID = reportScriptNav.GetAttribute("reportGUID", string.Empty);
            this.ReportType = reportScriptNav.GetAttribute("reportType", string.Empty);
            this.ArrayType = reportScriptNav.GetAttribute("arrayType", string.Empty);
            this.ReportName = reportScriptNav.GetAttribute("reportName", string.Empty);
            this.ReportDescription = reportScriptNav.GetAttribute("reportDescription", string.Empty);
            this.SchemaVersion = reportScriptNav.GetAttribute("schemaVersion", string.Empty);
            
            CheckProperty(this.ReportType, "ReportType", this.FilePath);
            CheckProperty(this.GUID, "GUID", this.FilePath);
            CheckProperty(this.ArrayType, "ArrayType", this.FilePath);
            CheckProperty(this.ReportName, "ReportName", this.FilePath);
            CheckProperty(this.ReportDescription, "ReportDescription", this.FilePath);
            CheckProperty(this.SchemaVersion, "SchemaVersion", this.FilePath);

            // bool.Parse accepts only "true" or "false" in any case and throws FormatException on
            // anything else. That includes the empty string GetAttribute returns for a missing
            // attribute, so these four attributes are required.
            this.CheckNAVersion = bool.Parse(reportScriptNav.GetAttribute("checkNAVersion", string.Empty));
            string checkNaVer = reportScriptNav.GetAttribute("checkNAVersionExact", string.Empty);
            // Unlike the other flags, this one is lenient: a missing or unrecognised value means
            // false.
            this.CheckNAVersionExact = checkNaVer.ToLower() == "true" ? true : false;
            this.ShowProgress = bool.Parse(reportScriptNav.GetAttribute("showProgress", string.Empty));
            this.IsProgressIndeterminate = bool.Parse(reportScriptNav.GetAttribute("isProgressIndeterminate", string.Empty));
            this.IsCancellable = bool.Parse(reportScriptNav.GetAttribute("isCancellable", string.Empty));
        }

        /// <summary>
        /// Throws a plain Exception naming the property and the file name without its directory
        /// when the value is null, empty or whitespace.
        /// </summary>
        static private void CheckProperty(string propertyValue, string propertyName, string filePath)
        {
            if (string.IsNullOrWhiteSpace(propertyValue))
            {
                throw new Exception(string.Format("{0} is not specified in {1}", propertyName, Path.GetFileName(filePath)));
            }
        }

	    /// <summary>
	    /// Reads the file again from FilePath on each call, so it needs an instance built from a
	    /// real script path. Any Report element lacking a ReportParameter child makes the Report
	    /// constructor throw, failing the whole call.
	    /// </summary>
	    public Report[] GetReports()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(this.FilePath);
            XPathNavigator navigator = doc.CreateNavigator();
            List<Report> reports = new List<Report>();

            foreach (XPathNavigator reportNav in navigator.Select("ReportScript/Reports/Report"))
            {
                reports.Add(new Report(
                    reportNav.GetAttribute("subReportType", string.Empty),
                    reportNav.GetAttribute("subReportName", string.Empty),
                    reportNav.GetAttribute("outputExtensions", string.Empty),
                    reportNav.GetAttribute("progressWeight", string.Empty),
                    reportNav.GetAttribute("dialogEntry", string.Empty),
                    reportNav.SelectSingleNode("ReportParameter")));
            }

            return reports.ToArray();
        }
	}
}
