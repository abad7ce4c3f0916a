/*
 * Loads genome regions from a Calvin file into GenomeData objects, one per table entry built for
 * the file's configured data group. GetGenomeData opens the file and confirms that the first name
 * in DataGroupNames exists. It then asks CalvinDataColumns for the column layout and reads every
 * row of each table. Finally it copies matching header parameters into the HeaderParamColumn
 * objects of the same TableExportParams. The export parameters are kept in a field, which
 * GetHeaderColumnValues and GetTableDetails read, so GetGenomeData must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zensaro.Data.Calvin;
using Utilities;

namespace Zensaro.AnalysisApplication.QCResults
{
    public class CalvinGenomeData
    {
        /// <summary>
        /// Returns false with a message for a missing data group, table or column; any other
        /// exception has its message written to errorMessage and is rethrown. The finally block
        /// closes the file stream in every case.
        /// </summary>
        public bool GetGenomeData(string file, TableExportParams exportParams, 
                                    out List<GenomeData> genomeDataList, out string errorMessage)
        {
            this.exportParams = exportParams;
            errorMessage = null;
            // Both lists are only sized to the configured table count; skipped or absent tables
            // change how many entries are actually added.
            var tableDetails = new List<KeyValuePair<string, TableDetails>>(exportParams.DataTableNames.Count);
            
            CalvinData calvinData = null;
            CalvinProcessor calvinReader = null;
            System.IO.FileStream calvinFileStream = null;
            genomeDataList = new List<GenomeData>(exportParams.DataTableNames.Count);

            try
            {
                calvinFileStream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                calvinReader = CalvinProcessor.OpenCalvinData(calvinFileStream, out calvinData);

                //get only the first datagroup. Currently we are using the first only. The value is in the header.
                // "zensaro-genfile-exp-virtualportion-datagroup-name"
                if (calvinData.DataGroups.Where(q => q.Name.Equals(exportParams.DataGroupNames[0])).FirstOrDefault() == null)
                {
                    errorMessage = string.Format(Properties.Resources.DataGroupNotFoundMessage, exportParams.DataGroupNames[0], file);
                    return (false);
                }

                DataGroup dataGroup = calvinData.DataGroups[exportParams.DataGroupNames[0]];
                var cfiColumns = new CalvinDataColumns();

                // The layout must be complete before rows are read: GetResultFileData takes its
                // column indices and its output order from tableDetails.
                if (!cfiColumns.GetCalvinDataColumns(dataGroup, ref tableDetails, file, exportParams, out errorMessage))
                {
                    return (false);
                }


                this.GetResultFileData(calvinReader, calvinData.DataGroups[exportParams.DataGroupNames[0]], tableDetails, ref genomeDataList);
                // Header values are set only after all rows are read, so an exception while
                // reading leaves the earlier HeaderValue strings untouched.
                GetHeaderColumnValues(calvinData);
                return (true);
            }
            catch(Exception ex)
            {
                errorMessage = ex.Message;
                throw;
            }
            finally
            {
                calvinData = null;
                if (calvinFileStream != null)
                    calvinFileStream.Close();
            }
        }


        /// <summary>
        /// If a parameter name appears more than once, the last match wins; columns with no match
        /// are empty.
        /// </summary>
        protected void GetHeaderColumnValues(CalvinData calvinData)
        {
            // Writes into the HeaderParamColumn objects held by exportParams, so the caller sees
            // the values through the same TableExportParams it passed in.
            ParameterCollection parameters = calvinData.DataHeader.Parameters;
            foreach (HeaderParamColumn hdrParam in exportParams.HeaderParamColumns)
            {
                hdrParam.HeaderValue = String.Empty;
                foreach (Parameter param in parameters)
                {
                    if (param.Name == hdrParam.ParameterName)
                    {
                        hdrParam.HeaderValue = param.ValueString;
                    }
                }
            }
        }

        /// <summary>
        /// Builds an empty GenomeData whose properties follow tableDetail.columns in order,
        /// numbered 0, 1, 2 and on, including columns absent from the file. Each row's value list
        /// is built in that same order, so position n of a row matches property n.
        /// </summary>
        GenomeData InitializeGenomeData(TableDetails tableDetail)
        {
            int propertyDetailIndex = 0;
            List<GenomeProperty> propDetail = new List<GenomeProperty>();
            foreach (IndexedTableColumn tc in tableDetail.columns)
            {
                var gp = new GenomeProperty(tc.Column.ColumnName, tc.Column.ColumnName, string.Empty, propertyDetailIndex++);
                propDetail.Add(gp);
            }

            return new GenomeData(propDetail);
        }

        /// <summary>
        /// Adds one GenomeData per tableDetails entry, in the same order. Chromosome, start and
        /// stop come only from common columns named "Chromosome", "StartPosition" and
        /// "StopPosition". If the start or stop column is not among CommonColumns, its value stays
        /// empty and Convert.ToInt32 throws a FormatException, which GetGenomeData reports and
        /// rethrows.
        /// </summary>
        void GetResultFileData(CalvinProcessor calvinReader, DataGroup dataGroup,
            List<KeyValuePair<string, TableDetails>> tableDetails,
            ref List<GenomeData> genomeDataList)
        {
            //There can be more than one table
            string chrVal = string.Empty;
            string startVal = string.Empty;
            string endVal = string.Empty;
            string probeSetID = string.Empty;
            foreach (var xTable in tableDetails)
            {
                chrVal = string.Empty;
                startVal = string.Empty;
                endVal = string.Empty;
                probeSetID = string.Empty;
                List<string> columnValues;
                TableDetails tableDetail = new TableDetails();
                tableDetail = xTable.Value;
                // An absent optional table has only notRequiredColumnNames: it gets an empty
                // GenomeData, so the list stays aligned with tableDetails.
                if (tableDetail.notRequiredColumnNames != null)
                {
                    genomeDataList.Add(new GenomeData(new List<GenomeProperty>()));
                    continue;
                }
                var genomeData = InitializeGenomeData(tableDetail);
                genomeDataList.Add(genomeData);
                var dataSet = dataGroup.DataSets[xTable.Key];
                // The row count sizes the cursor, which the using block disposes once the table is
                // read, even on an exception.
                uint rowCount = calvinReader.GetDataSetRowCount(dataGroup.Name, dataSet.Name);
                using (var dataSetCursor = calvinReader.OpenDataSet(dataGroup.Name, dataSet.Name, rowCount))
                {
                    while (dataSetCursor.HasNextRow())
                    {
                        // Reset per row so a value from the previous row can never carry over.
                        chrVal = string.Empty;
                        startVal = string.Empty;
                        endVal = string.Empty;
                        probeSetID = string.Empty;
                        dataSetCursor.NextRow();
                        columnValues = new List<string>();
                        // The key column's value becomes the region's identifier.
                        IColumn column = dataSet.Columns[(tableDetail.keyColumn.Index)];
                        probeSetID = dataSetCursor.GetColumnValueObject(column).ToString();

                        foreach (var comCol in tableDetail.commonColumns)
                        {
                            column = dataSet.Columns[comCol.Index];
                            switch (comCol.Column.ColumnName)
                            {
                                case "Chromosome":
                                    chrVal = dataSetCursor.GetColumnValueObject(column).ToString();
                                    break;
                                case "StartPosition":
                                    startVal = dataSetCursor.GetColumnValueObject(column).ToString();
                                    break;
                                case "StopPosition":
                                    endVal = dataSetCursor.GetColumnValueObject(column).ToString();
                                    break;
                                // Other common columns are read neither here nor into the property
                                // values.
                                default:
                                    break;
                            }
                        }

                        foreach (IndexedTableColumn indexedColumn in tableDetail.columns)
                        {
                            // Absent optional columns (index -1) contribute "-", so the row keeps
                            // one value per configured column.
                            if (indexedColumn.Index > -1)
                            {
                                column = dataSet.Columns[indexedColumn.Index];
                                columnValues.Add(dataSetCursor.GetColumnValueObject(column).ToString());
                                // Property entries are added only for names not yet present, at
                                // the next free index, so repeated rows never add a name twice.
                                if (!genomeData.propertyDetail.ContainsKey(column.Name))
                                {
                                    genomeData.propertyDetail.Add(column.Name, new GenomeProperty(column.Name, column.Name, "string", genomeData.propertyDetail.Count));
                                }
                            }
                            else
                            {
                                columnValues.Add("-");
                            }
                        }
                        genomeData.AddRegion(chrVal, Convert.ToInt32(startVal), Convert.ToInt32(endVal), probeSetID, columnValues);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same layout steps as CalvinDataColumns.GetCalvinDataColumns, with two
        /// differences. Every configured table is treated as required, whatever its data group.
        /// With no table-specific key, the default key column is not looked up by name: it takes
        /// the value left in index, which is 0 at that point.
        /// </summary>
        bool GetTableDetails(DataGroup dataGroup, ref List<KeyValuePair<string, TableDetails>> tableDetails,
                                      string file, out string errorMessage)
        {
            errorMessage = null;
            foreach (var tableName in exportParams.DataTableNames.Keys)
            {
                var dataSet = dataGroup.DataSets[tableName];
                if (dataSet == null)
                {
                    errorMessage = string.Format(Properties.Resources.TableNotFoundMessage, tableName, exportParams.DataGroupNames[0], file);
                    return (false);
                }
                var columnNames = dataSet.Columns.Select(q => q.Name).ToList();

                var details = new TableDetails();

                var index = 0;
                foreach (var keyColumn in exportParams.TableKeyColumns)
                {
                    if (keyColumn.TableName == tableName)
                    {
                        index = columnNames.IndexOf(keyColumn.KeyColumnName);
                        if (index < 0)
                        {
                            errorMessage = string.Format(Properties.Resources.ColumnNotFoundMessage, exportParams.KeyColumn, dataGroup.Name, file);
                            return (false);
                        }
                        var keyTableColumn = new TableColumn(tableName, keyColumn.KeyColumnName);
                        details.keyColumn = new IndexedTableColumn(keyTableColumn, index);
                        break;
                    }
                }

                if (details.keyColumn == null)
                {
                    var tableColumn = new TableColumn(tableName, exportParams.KeyColumn);
                    details.keyColumn = new IndexedTableColumn(tableColumn, index);
                }
                foreach (var commonColumnName in exportParams.CommonColumns)
                {
                    index = columnNames.IndexOf(commonColumnName);
                    if (index < 0)
                    {
                        errorMessage = string.Format(Properties.Resources.ColumnNotFoundMessage, commonColumnName, tableName, file);
                        return (false);
                    }
                    var tableColumn = new TableColumn(tableName, commonColumnName);
                    if (details.commonColumns == null)
                        details.commonColumns = new List<IndexedTableColumn>();
                    details.commonColumns.Add(new IndexedTableColumn(tableColumn, index));
                }

                foreach (var column in exportParams.TableColumns)
                {
                    if (column.TableName == tableName)
                    {
                        index = columnNames.IndexOf(column.ColumnName);
                        if (index < 0 && column.Required == "true")
                        {
                            errorMessage = string.Format(Properties.Resources.ColumnNotFoundMessage, column.ColumnName, tableName, file);
                            return (false);
                        }
                        if (details.columns == null)
                            details.columns = new List<IndexedTableColumn>();
                        details.columns.Add(new IndexedTableColumn(column, index));
                    }
                }

                tableDetails.Add(new KeyValuePair<string, TableDetails>(tableName, details));
            }
            return (true);
        }
        private TableExportParams exportParams = default(TableExportParams);
    }
}
