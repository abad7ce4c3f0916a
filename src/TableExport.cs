using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Xml.XPath;
using Zensaro.AnalysisApplication.QCResults.Properties;
using System.IO;
using System.Windows;

namespace Zensaro.AnalysisApplication.QCResults
{
    /// <summary>
    /// Base class for the tab-delimited exporters. A subclass fills exportParams through
    /// ParseReportParameters before building rows, and writes "-" for any missing cell.
    /// </summary>
    public abstract class TableExport
    {
        protected const string BLANK_STRING = "---";
        public const string noData = "-";

        /// <summary>
        /// The flag is static, so setting IsCancelling on any instance cancels every export in the
        /// process. It is volatile so that a UI thread can set it while the export loop reads it.
        /// </summary>
        private static volatile bool _isCancelling;
        public bool IsCancelling { get { return _isCancelling; } set { _isCancelling = value; } }

        public TableExportParams exportParams;

        public TableExport()
        {
            // This clears the shared cancel flag for all instances, not just this one, so a new
            // exporter resets any cancel still pending on another.
            IsCancelling = false;
        }

        /// <summary>
        /// Converts the value to a string
        /// and returns the converted value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected String ConvertToString(Object value)
        {
            // Both null and an empty ToString() result become "---". This is distinct from the "-"
            // that GetOutputValue uses.
            if (value == null)
            {
                return BLANK_STRING;
            }
            String str = value.ToString();
            if (String.IsNullOrEmpty(str))
            {
                return BLANK_STRING;
            }
            return str;
        }

        protected String FormatDataGroupNotFoundMessage(String dataGroupName, String filePath)
        {
            return String.Format(Resources.DataGroupNotFoundMessage, dataGroupName, Path.GetFileName(filePath));
        }
        protected String FormatTableNotFoundMessage(String tableName, String dataGroupName, String filePath)
        {
            return String.Format(Resources.TableNotFoundMessage, tableName, dataGroupName, Path.GetFileName(filePath));
        }
        protected String FormatColumnNotFoundMessage(String columnName, String tableName, String filePath)
        {
            return String.Format(Resources.ColumnNotFoundMessage, columnName, tableName, Path.GetFileName(filePath));
        }

        /// <summary>
        /// Gets the value that should be written to the output file and handles delimiters and null values.
        /// </summary>
        /// <param name="value">The original value from the data file.</param>
        /// <returns>The value that will be written to the output file.</returns>
        protected string GetOutputValue(string value, string delimiter)
        {
            if (string.IsNullOrEmpty(value))
            {
                return noData;
            }

            // Only the first character of the delimiter is trimmed. For "//" this strips every
            // trailing '/', so a value ending in "a//" becomes "a".
            return value.TrimEnd(delimiter[0]); // Remove any trailing delimiters characters.
        }

        protected void ParseReportParameters(XPathNavigator reportParameter)
        {
            ParseReportParameters(reportParameter, "DataGroupName");
        }
        /// <summary>
        /// dataGroupName is the name of the attribute to read, not the group itself. The
        /// one-argument overload reads "DataGroupName".
        /// </summary>
        protected void ParseReportParameters(XPathNavigator reportParameter, string dataGroupName)
        {
            exportParams.DataGroupNames = new List<string>();
            exportParams.DataTableNames = new Dictionary<string, TableAttributes>();
            string dgName = string.Empty;
            dgName = reportParameter.GetAttribute(dataGroupName, string.Empty);
            exportParams.KeyColumn = reportParameter.GetAttribute("keyColumnName", string.Empty);

            if (string.IsNullOrEmpty(dgName))
            {
                throw new System.Exception(string.Format("The datagroup {0} could not be found in the parameter file", dataGroupName));
            }

            // A comma-separated attribute gives one group per entry, and entries are kept
            // untrimmed. AddTableName falls back to the first entry when a table has no group of
            // its own.
            string[] delimDNames = dgName.Split(',');
            foreach(string s in delimDNames)
            {
                exportParams.DataGroupNames.Add(s);
            }

            foreach (XPathNavigator nav in reportParameter.Select("TableAttributes/TableAttribute"))
            {
                string tableName = nav.GetAttribute("tableName", string.Empty);
                if (!string.IsNullOrWhiteSpace(tableName))
                {
                    // A table without a dataGroup of its own belongs to the first data group.
                    string dataGroup = nav.GetAttribute("dataGroup", string.Empty);
                    if (String.IsNullOrEmpty(dataGroup))
                    {
                        dataGroup = exportParams.DataGroupNames[0];
                    }
                    string required = nav.GetAttribute("required", string.Empty);
                    required = required.ToLower();
                    // An empty or unrecognised "required" counts as true. Checking here keeps
                    // Convert.ToBoolean from throwing.
                    if (required != "true" && required != "false")
                    {
                        required = "true";
                    }
                    TableAttributes ta = new TableAttributes(dataGroup, Convert.ToBoolean(required));
                    // If a table is listed twice, the first entry wins.
                    if (!exportParams.DataTableNames.ContainsKey(tableName))
                    {
                        exportParams.DataTableNames.Add(tableName, ta);
                    }
                }
            }

            exportParams.CommonColumns = new List<string>();
            foreach (XPathNavigator nav in reportParameter.Select("CommonColumns/CommonColumn"))
            {
                string columnName = nav.GetAttribute("columnName", string.Empty);
                if (!string.IsNullOrWhiteSpace(columnName))
                {
                    exportParams.CommonColumns.Add(columnName);
                }
            }

            exportParams.StateColumns = new List<StateColumn>();
            foreach (XPathNavigator nav in reportParameter.Select("StateColumns/StateColumn"))
            {
                string columnName = nav.GetAttribute("columnName", string.Empty);
                string typeName = nav.GetAttribute("typeName", string.Empty);
                string tableName = nav.GetAttribute("tableName", string.Empty);
                if (!string.IsNullOrWhiteSpace(columnName) && !string.IsNullOrWhiteSpace(typeName) && !string.IsNullOrWhiteSpace(tableName))
                {
                    exportParams.StateColumns.Add(new StateColumn(tableName, typeName, columnName));
                }
                // This runs even when the column was skipped as incomplete, so a table named in a
                // rejected StateColumn is still registered as required. An empty tableName is
                // not registered.
                AddTableName(tableName, nav.GetAttribute("dataGroupName", string.Empty), true);
            }

            exportParams.HeaderParamColumns = new List<HeaderParamColumn>();
            foreach (XPathNavigator nav in reportParameter.Select("HeaderColumns/HeaderColumn"))
            {
                string dataSetName = nav.GetAttribute("dataSetName", string.Empty);
                string parameterName = nav.GetAttribute("parameterName", string.Empty);
                string columnName = nav.GetAttribute("columnName", string.Empty);
                string required = nav.GetAttribute("required", string.Empty);
                // An empty "required" defaults to true. Any other value is passed on as text
                // without checking.
                if (string.IsNullOrEmpty(required))
                    required = "true";

                if (!string.IsNullOrWhiteSpace(columnName) && !string.IsNullOrWhiteSpace(dataSetName) && !string.IsNullOrWhiteSpace(parameterName))
                {
                    exportParams.HeaderParamColumns.Add(new HeaderParamColumn(dataSetName, parameterName, columnName, required));
                }
            }

            exportParams.TableColumns = new List<TableColumn>();
            foreach (XPathNavigator nav in reportParameter.Select("TableColumns/TableColumn"))
            {
                string columnName = nav.GetAttribute("columnName", string.Empty);
                string tableName = nav.GetAttribute("tableName", string.Empty);
                string tableKey = nav.GetAttribute("tableKey", string.Empty);
                string required = nav.GetAttribute("required", string.Empty);
                if (string.IsNullOrEmpty(required))
                    required = "true";
                if (!string.IsNullOrWhiteSpace(columnName) && !string.IsNullOrWhiteSpace(tableName))
                {

                    exportParams.TableColumns.Add(new TableColumn(tableName, columnName, required));
                }
                // Convert.ToBoolean throws FormatException if "required" is anything other than
                // true or false. The flag only affects a table not yet registered.
                AddTableName(tableName, nav.GetAttribute("dataGroupName", string.Empty), Convert.ToBoolean(required));
            }

            exportParams.TableKeyColumns = new List<TableKeyColumn>();
            foreach (XPathNavigator nav in reportParameter.Select("TableKeyColumns/TableKeyColumn"))
            {
                string columnName = nav.GetAttribute("keyColumnName", string.Empty);
                string tableName = nav.GetAttribute("tableName", string.Empty);
                if (!string.IsNullOrWhiteSpace(columnName) && !string.IsNullOrWhiteSpace(tableName))
                {
                    exportParams.TableKeyColumns.Add(new TableKeyColumn(tableName, columnName));
                }
                AddTableName(tableName, nav.GetAttribute("dataGroupName", string.Empty), true);
            }
        }//end.  ParseReportParameters(...)

        public void AddTableName(string tableName, string dataGroup, bool required)
        {
            // Entries added earlier, such as TableAttributes, keep their own group and required
            // flag. An element without a table name registers nothing.
            if (!String.IsNullOrWhiteSpace(tableName) && !exportParams.DataTableNames.ContainsKey(tableName))
            {
                if (String.IsNullOrEmpty(dataGroup))
                {
                    dataGroup = exportParams.DataGroupNames[0];
                }
                TableAttributes ta = new TableAttributes(dataGroup, required);
                exportParams.DataTableNames.Add(tableName, ta);
            }
        }

        /// <summary>
        /// Start or end position in region?
        /// </summary>
        /// <param name="region"></param>
        /// <param name="startPosition"></param>
        /// <param name="endPosition"></param>
        /// <returns></returns>
        public bool IncludeRegion(Utilities.IGenomeRegion region, int startPosition, int endPosition)
        {
            // Both positions are inclusive. The region matches if either endpoint falls inside it,
            // or if the span covers it entirely. For region 100–200, the span 50–100 matches,
            // 50–300 matches, and 201–300 does not.
            if (startPosition >= region.StartPosition && startPosition <= region.EndPosition)
            {
                return true;
            }
            if (endPosition >= region.StartPosition && endPosition <= region.EndPosition)
            {
                return true;
            }
            // The region exceeds the start and end of the ROH
            if (startPosition < region.StartPosition && endPosition > region.EndPosition)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the precision for each delimited float value.
        /// </summary>
        /// <param name="val">delimited list of values</param>
        /// <param name="precision">the precision to set</param>
        /// <param name="delimiter">the delimiter to use</param>
        /// <returns></returns>
        protected string SetPrecisionForFloat(string val, int precision, string delimiter)
        {
            string floatVal = string.Empty;

            // The string is split on the delimiter's first character, so a "//" delimiter leaves
            // empty pieces between values, and these are skipped.
            string[] values = val.Split(delimiter[0]);
            bool atLeastOne = false;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != delimiter && !string.IsNullOrEmpty(values[i]))
                {
                    // "-" placeholders are kept in position, but they alone do not make the result
                    // non-empty.
                    if (values[i] == noData)
                    {
                        // add this if its a "-"
                        floatVal += values[i] + delimiter;
                    }
                    else
                    {
                        atLeastOne = true;
                        floatVal += SetPrecisionForFloat(values[i], precision) + delimiter;
                    }
                }
            }

            // If no numeric piece was found, such as when the input is all "-" or empty, the whole
            // value becomes a single "-".
            if (atLeastOne)
            {
                return floatVal.TrimEnd(delimiter[0]);
            }

            return noData;
        }

        /// <summary>
        /// sets the float to the specified precision (only 3 or less are tested)
        /// </summary>
        /// <param name="val">The value to convert</param>
        /// <param name="precision">The precision to set</param>
        /// <returns></returns>
        protected string SetPrecisionForFloat(string val, int precision)
        {
            // just return if its a NaN
            if (val.ToLower() == "nan")
            {
                // The check ignores case, and the original text is returned unchanged.
                return val;
            }

            try
            {
                float result = 0;
                // Parsing uses the current culture, so the decimal separator depends on the
                // machine.
                bool parse = float.TryParse(val, out result);

                if (parse)
                {
                    // The value is rounded to the given precision. For example, 1.23456 at 3
                    // gives "1.235". Text that does not parse becomes "-".
                    return Convert.ToString(Math.Round(result, precision));
                }
            }
            catch
            {
            }

            return noData;
        }
    }
}
