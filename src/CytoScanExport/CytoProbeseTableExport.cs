using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Zensaro.Data.Calvin;
using System.Xml.XPath;
using Zensaro.AnalysisApplication.QCResults.Properties;

namespace Zensaro.AnalysisApplication.QCResults.CytoScanExport
{
    public class CytoProbeseTableExport : TableExport
    {
        private double progressSteps;
        private int progressCount;

        /// <summary>
        /// Exports the Probeset Table of multiple .calvin cyto result objects
        /// </summary>
        /// <param name="files">Array of chp files to export</param>
        /// <param name="outputFilePath">Path of the output file to write to</param>
        /// <param name="reportParameter">Xml containing various data that describes the Calvin data files</param>
        /// <param name="onProgressUpdated">Callback delegate for progress</param>
        /// <param name="errorMessage">Error message</param>
        /// <returns>True if successful; Otherwise, false</returns>
        public bool ExportProbesetTable(string[] files, string outputFilePath,
            XPathNavigator reportParameter, Action<double> onProgressUpdated, out string errorMessage)
        {
            progressCount = 0;
            // Two progress steps per file (start and halfway through each data set) plus one at
            // the start and one before writing. With 3 files that is 8 steps, each about 0.125.
            progressSteps = files.Length * 2 + 2;
            if (onProgressUpdated != null)
                onProgressUpdated(progressCount / progressSteps);
            progressCount++;
            // Parse the extra Parameters in the reportInputParameters
            ParseReportParameters(reportParameter, "probesetDataGroupName");

            // Create the major datastructures to store our data. Rows stores the actual data.
            // colIndicies provides index of the "header" (stored in Rows) for each output column
            // Note that the #cols will always be the same, so we determine actual Index in the output table
            // with a simple calculation (that is known as soon as the first file is handled)
            // row format == keyValue | commonCol1 .... commonColN | file1data | file2data | ... | fileNdata
            Dictionary<string, string[]> rows = new Dictionary<string, string[]>();
            // Table column indices continue after the common ones, so a file's data column lands
            // at this index plus the file offset.
            Dictionary<string, int> outputColumnIndicies = GetOutputColIndicies();
            // Common columns appear once and the per-file columns repeat per file. With 2 common,
            // 3 table columns and 4 files that gives 14 slots; the key is written separately and
            // is not counted.
            int columnCount = exportParams.CommonColumns.Count + (exportParams.TableColumns.Count * files.Length);
            errorMessage = null;

            for (int fileIndex = 0; fileIndex < files.Length; fileIndex++)
            {
                if (IsCancelling)
                {
                    errorMessage = "Cancelled";
                    return false;
                }
                // Rows are shared across files, so a probeset first seen in a later file still
                // gets a full-width row with blanks for the earlier files.
                if (!GetCHPFileData(files[fileIndex], rows, outputColumnIndicies, columnCount, fileIndex, onProgressUpdated, out errorMessage))
                    return false;
            }
            if (IsCancelling)
            {
                errorMessage = "Cancelled";
                return false;
            }
            if (onProgressUpdated != null)
                onProgressUpdated(progressCount / progressSteps);
            progressCount++;
            // Rows are written in dictionary enumeration order, not sorted by key.
            return WriteOutput(files, outputFilePath, rows, columnCount);
        }

        private bool WriteOutput(string[] files, string outputFilePath, Dictionary<string, string[]> rows, int columnCount)
        {
            // Write the header first
            string resultHeader = exportParams.KeyColumn + "\t";
            foreach (string col in exportParams.CommonColumns)
                resultHeader += col + "\t";
            foreach (string file in files)
            {
                // Strip off the path from the filename (IE "C:\Temp\File.chp" => "File.chp")
                string filename = Path.GetFileName(file);
                foreach (TableColumn col in exportParams.TableColumns)
                {
                    // Each per-file header carries the bare file name so repeated column names
                    // stay distinguishable.
                    resultHeader += String.Format("{0} ({1})", col.ColumnName, filename) + "\t";
                }
            }
            // Write the output in to the table
            StreamWriter outfile = null;
            try
            {
                outfile = new StreamWriter(outputFilePath, false);
                outfile.WriteLine(resultHeader);
                foreach (KeyValuePair<string, string[]> dataRow in rows)
                {
                    outfile.Write(dataRow.Key); // The row id
                    foreach (string val in dataRow.Value)
                    {
                        outfile.Write("\t");
                        // Cells are pre-filled with BLANK_STRING, but a null that was stored later
                        // is still written as blank.
                        outfile.Write(val ?? BLANK_STRING);
                    }
                    outfile.WriteLine();
                }
                return true;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (outfile != null)
                    outfile.Close();
            }
        }

        private bool GetCHPFileData(string file, Dictionary<string, string[]> rows, Dictionary<string, int> outputColumnIndicies,
            int columnCount, int fileIndex, Action<double> onProgressUpdated, out string errorMessage)
        {
            CalvinData cdata = null;
            FileStream stream = null;
            try
            {
                stream = new FileStream(file, FileMode.Open, FileAccess.Read);
                // DO file parsing
                CalvinProcessor processor = CalvinProcessor.OpenCalvinData(stream, out cdata);

                // Only the first configured data group name is used; a file lacking it stops the
                // whole export with a message.
                if (cdata.DataGroups.Where(q => q.Name.Equals(exportParams.DataGroupNames[0])).FirstOrDefault() == null)
                {
                    errorMessage = string.Format(Resources.DataGroupNotFoundMessage, exportParams.DataGroupNames[0], file);
                    return false;
                }

                DataGroup dataGroup = cdata.DataGroups[exportParams.DataGroupNames[0]];
                CalvinDataColumns calvinDataColumns = new CalvinDataColumns();
                //  Create the datastructures to hold the indexes of the columns in the dataset
                List<KeyValuePair<string, TableDetails>> tableDetails = new List<KeyValuePair<string, TableDetails>>(exportParams.DataTableNames.Count);
                if (!calvinDataColumns.GetCalvinDataColumns(dataGroup, ref tableDetails, file, exportParams, out errorMessage, false))
                    return false;

                // Offset of this file's column group past the common columns, which
                // GetOutputColIndicies already accounts for.
                int outputColIndex = ((fileIndex) * exportParams.TableColumns.Count);
                // Loop over the data output
                foreach (KeyValuePair<string, TableDetails> kvp in tableDetails)
                {
                    TableDetails data = new TableDetails();
                    data = kvp.Value;
                    // An optional table absent from the file leaves its columns at "---".
                    if (data.notRequiredColumnNames != null)
                        continue;
                    DataSet dataSet = dataGroup.DataSets[kvp.Key];
                    uint rowCount = processor.GetDataSetRowCount(dataGroup.Name, dataSet.Name);
                    int rowCountThreshold = -1;
                    // Progress is bumped once, halfway through each data set; an empty set never
                    // reaches it.
                    if (rowCount > 0) rowCountThreshold = (int)rowCount / 2;
                    int rowNum = 0;
                    using (IDataSetCursor cursor = processor.OpenDataSet(dataGroup.Name, dataSet.Name, rowCount))
                    {
                        while (cursor.HasNextRow())
                        {
                            rowNum++;
                            // With an odd row count such as 5 the threshold is 2; a single-row set
                            // gives threshold 0, which rowNum never equals.
                            if (rowNum == rowCountThreshold)
                            {
                                if (onProgressUpdated != null)
                                    onProgressUpdated(progressCount / progressSteps);
                                progressCount++;
                            }
                            // Cancellation is checked per row, so a long file can be abandoned
                            // partway through and no output is written.
                            if (IsCancelling)
                            {
                                errorMessage = "Cancelled";
                                return false;
                            }
                            string[] outputRow = null;
                            cursor.NextRow();
                            // Handle the "key" columns with the same code in the 2 cases below
                            IColumn keyCol = dataSet.Columns[data.keyColumn.Index];
                            var keyValue = cursor.GetColumnValueObject(keyCol).ToString();
                            // Common columns are taken only from the first file containing the
                            // key; later files never overwrite them.
                            if (!rows.ContainsKey(keyValue))
                            {
                                // Initialzie the full row
                                outputRow = new string[columnCount];
                                outputRow = Enumerable.Repeat(BLANK_STRING, columnCount).ToArray();
                                // Handle Common columns
                                foreach (IndexedTableColumn commonCol in data.commonColumns)
                                {
                                    IColumn column = dataSet.Columns[commonCol.Index];
                                    outputRow[outputColumnIndicies[commonCol.Column.ColumnName]] = cursor.GetColumnValueObject(column).ToString();
                                }
                                // Add the row, so we can set its values in the code below
                                rows.Add(keyValue, outputRow);
                            }
                            else outputRow = rows[keyValue];

                            // Now that we have our outputRow, we can write our data columns
                            foreach (IndexedTableColumn dataColumn in data.columns)
                            {
                                // A negative index marks a column not found in this data set, and
                                // its cell keeps the blank value.
                                if (dataColumn.Index > -1)
                                {
                                    IColumn column = dataSet.Columns[dataColumn.Index];
                                    // AllelePeaks0 holds a packed integer that is expanded into
                                    // formatted length and height text instead of the raw number.
                                    if (column.Name != "AllelePeaks0")
                                        outputRow[outputColumnIndicies[dataColumn.Column.ColumnName] + outputColIndex] = cursor.GetColumnValueObject(column).ToString();
                                    else
                                    {
                                        object columnValue = cursor.GetColumnValueObject(column);
                                        // Zero and NaN mean no peaks, so the cell stays blank.
                                        // Equals compares the boxed type too, so only an int 0 or
                                        // a float NaN match.
                                        if (!(columnValue.Equals((0)) || columnValue.Equals(float.NaN)))
                                        {
                                            AllelePeaksValue allPeaksVal = new AllelePeaksValue((Convert.ToInt64(columnValue)));
                                            // AlleleNLength    AlleleNHeight
                                            outputRow[outputColumnIndicies[dataColumn.Column.ColumnName] + outputColIndex] = allPeaksVal.GetFormattedAllelePeakValues();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any read or parse failure is returned as a message rather than thrown, ending
                // the export with false.
                errorMessage = ex.Message;
                return false;
            }
            finally
            {
                cdata = null;
                if (stream != null)
                    stream.Close();
                stream = null;
            }
        }

        private Dictionary<string, int> GetOutputColIndicies()
        {
            // Build a Dictionary of the columns and indexes, so we can use them for both the header and body
            // For speed in the inner loop. We should maybe append this for larger number of files
            Dictionary<string, int> outputColumnIndicies = new Dictionary<string, int>();
            int colIndex = 0;
            // Add throws on a duplicate name, so common and table column names must all be
            // distinct.
            foreach (string col in exportParams.CommonColumns)
                outputColumnIndicies.Add(col, colIndex++);
            foreach (TableColumn col in exportParams.TableColumns)
                outputColumnIndicies.Add(col.ColumnName, colIndex++);
            return outputColumnIndicies;
        }
    }
}
