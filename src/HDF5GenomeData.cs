/*
 * Reads copy number result tables from an HDF5 file into one GenomeData per table, driven by a
 * TableExportParams. LoadFileData reads each configured table from the first data group.
 * GetTableDetails then turns configured column names into column indexes for each table.
 * GetFileData uses those indexes to turn every row into a region with key, chromosome, start, stop
 * and ordered state values. Last, the configured header parameters are filled from the file. The
 * params object is stored in a field that the later steps read, so LoadFileData must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

using Zensaro.Data.Hdf5;

namespace Zensaro.AnalysisApplication.QCResults
{
    /// <summary>
    /// This module outputs the segment positions and copynumber values for the selected chip
    /// Input is the array result file. HDF5 file
    /// </summary>
    public class HDF5GenomeData
    {
        #region member variables

        /// <summary>
        /// Set by LoadFileData and read by GetTableDetails and GetHeaderColumnValues. Calling those
        /// before a load finds it null.
        /// </summary>
        private TableExportParams exportParams;
        /// <summary>
        /// Marks a null or empty cell. It differs from the "-" that GetFileData puts in for a
        /// column the table does not have.
        /// </summary>
        protected const string BLANK_STRING = "---";


        #endregion

        #region overriden properties
        /// <summary>
        /// Gets file data by loading file data, processing it, and storing it in the GenomeData structure.
        /// </summary>
        /// <returns>true if the data is successfully read into the GenomeData structure</returns>
        public bool LoadFileData(string fileName, TableExportParams exportParams, out List<GenomeData> genomeDataList, out string errorMessage)
        {

            this.exportParams = exportParams;
            errorMessage = null;
            List<SimpleTable> tables = new List<SimpleTable>();

            Hdf5ResultFileReader hdf5FileReader = new Hdf5ResultFileReader();
            genomeDataList = new List<GenomeData>();

            try
            {
                  hdf5FileReader.Open(fileName);
                  // Tables are read in the order of the DataTableNames keys. The first missing
                  // table stops the load with an error naming the table, group and file.
                  foreach (string key in this.exportParams.DataTableNames.Keys)
                  {
                      SimpleTable fileTable = hdf5FileReader.ReadDataTableToSimpleTable(this.exportParams.DataGroupNames[0], key);
                      if (fileTable == null)
                      {
                          errorMessage = string.Format(Zensaro.AnalysisApplication.QCResults.Properties.Resources.TableNotFoundMessage, key, this.exportParams.DataGroupNames[0], fileName);
                          return false;
                      }
                      tables.Add(fileTable);
                  }

                    //Loop through each 2 tables 
                    //for Copynumber result files there is a data table and LOH table
                    List<KeyValuePair<string, TableDetails>> tableDetails = new List<KeyValuePair<string, TableDetails>>(tables.Count);
                    // Column resolution must succeed for every table before any rows are
                    // converted. On failure nothing is added to genomeDataList.
                    if (GetTableDetails(tables, ref tableDetails, fileName, out errorMessage))
                    {
                        GetFileData(tables, tableDetails, ref genomeDataList);
                        GetHeaderColumnValues(hdf5FileReader);
                        return true;
                    }

                    return false;

            }
            catch
            {
                // Exceptions reach the caller unchanged; the finally block closes the reader on
                // every path, including the early returns.
                throw;
            }
            finally
            {
                hdf5FileReader.Close();
            }
        }


        /// <summary>
        /// Property positions follow the order of tableDetail.columns, so they line up with the
        /// state values GetFileData builds for each row.
        /// </summary>
        private GenomeData InitializeGenomeData(TableDetails tableDetail)
        {
            int index = 0;
            List<GenomeProperty> listGenomeProperty = new List<GenomeProperty>();
            GenomeProperty p;
            foreach (IndexedTableColumn col in tableDetail.columns)
            {
                p = new GenomeProperty(col.Column.ColumnName, col.Column.ColumnName, string.Empty, index++);
                listGenomeProperty.Add(p);
            }

            return new GenomeData(listGenomeProperty);
        }

        /// <summary>
        /// Adds one GenomeData per file table that has a resolved TableDetails, matched by table
        /// name. Rows are added in file order.
        /// </summary>
        private void GetFileData(List<SimpleTable> fileTables, List<KeyValuePair<string, TableDetails>> tableDetails, ref List<GenomeData> genomeDataList)
        {
            TableDetails tableDetail;
            GenomeData genomeData;
            string chromosome;
            string start;
            string stop;
            string key;
            List<string> stateValues;


            foreach (SimpleTable fileTable in fileTables)
            {
                foreach (KeyValuePair<string, TableDetails> kvp in tableDetails)
                {
                    if (fileTable.TableName == kvp.Key)
                    {
                        tableDetail = new TableDetails();
                        tableDetail = kvp.Value;

                        genomeData = InitializeGenomeData(tableDetail);
                        genomeDataList.Add(genomeData);

                        //Each line in the file corresponds to a header column and valuies column
                        //each time we add to the row only when we find a match
                        foreach (object[] rowValues in fileTable.Rows)
                        {
                            chromosome = string.Empty;
                            start = string.Empty;
                            stop = string.Empty;
                            key = string.Empty;
                            stateValues = new List<string>();



                            // The key is read from the column GetTableDetails chose, which may be
                            // the table's first column when no key column was found.
                            key = ConvertToString(rowValues[tableDetail.keyColumn.Index]);


                            //State Values
                            foreach (IndexedTableColumn stateCol in tableDetail.commonColumns)
                            {
                                // Only these three common column names are used; any other
                                // configured common column is read past without effect.
                                switch (stateCol.Column.ColumnName)
                                {
                                    case "Chromosome":
                                        chromosome = ConvertToString(rowValues[stateCol.Index]);
                                        break;
                                    case "StartPosition":
                                        start = ConvertToString(rowValues[stateCol.Index]);
                                        break;
                                    case "StopPosition":
                                        stop = ConvertToString(rowValues[stateCol.Index]);
                                        break;
                                }

                            }

                            foreach (IndexedTableColumn col in tableDetail.columns)
                            {
                                // An index of -1 marks an optional column the table lacks. A "-"
                                // keeps the state values at the same positions as the properties,
                                // and no property entry is added for it.
                                if (col.Index > -1)
                                {
                                    stateValues.Add(ConvertToString(rowValues[col.Index]));
                                    if (!genomeData.propertyDetail.ContainsKey(col.Column.ColumnName))
                                        genomeData.propertyDetail.Add(col.Column.ColumnName,
                                            new GenomeProperty(col.Column.ColumnName, col.Column.ColumnName, "string", genomeData.propertyDetail.Count));
                                }
                                else
                                {
                                    stateValues.Add("-");
                                }
                            }

                            // Start and stop text must parse as integers. Convert.ToInt32 throws
                            // FormatException otherwise, including for the blank marker, and the
                            // exception leaves LoadFileData.
                            genomeData.AddRegion(chromosome, Convert.ToInt32(start), Convert.ToInt32(stop), key, stateValues);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// resolves the column indexes
        /// ensures columns containing the chomosome, start, stop, and state are indexed.
        /// </summary>
        private bool GetTableDetails(List<SimpleTable> fileTables, ref List<KeyValuePair<string, TableDetails>> tableDetails, string file, out string errorMessage)
        {
            errorMessage = null;


            //For each copynumber state table the column indexes need to be located 
            foreach (string tableName in this.exportParams.DataTableNames.Keys)
            {
                //Locate the file table for this export table ONLY
                int fileTablesIndex = 0;
                for (fileTablesIndex = 0; fileTablesIndex < fileTables.Count; fileTablesIndex++)
                {
                    if (tableName == fileTables[fileTablesIndex].TableName)
                        break;
                }

                // The loop ran off the end, so no file table has this name. The method returns
                // false and errorMessage stays null.
                if (fileTablesIndex > fileTables.Count - 1)
                    return false;

                //Retrieve the data from this file/table and store it in the table detail
                TableDetails tableDetail = new TableDetails();
                int columnIndex = 0;

                //To retieve the unique key column there maybe an specific column or the datatable name
                //therefore we need to use the key specified for the tablename if there is one or the 
                //KeyColumn value

                foreach (TableKeyColumn tableKey in this.exportParams.TableKeyColumns)
                {
                    if (tableKey.TableName == tableName)
                    {
                        columnIndex = fileTables[fileTablesIndex].Columns.IndexOf(tableKey.KeyColumnName);
                        if (columnIndex < 0)
                        {
                            errorMessage = string.Format(Zensaro.AnalysisApplication.QCResults.Properties.Resources.ColumnNotFoundMessage,
                            tableKey.KeyColumnName, tableName, file);
                            return false;
                        }
                        TableColumn keyColumn = new TableColumn(tableName, tableKey.KeyColumnName);
                        tableDetail.keyColumn = new IndexedTableColumn(keyColumn, columnIndex);
                        break;
                    }
                }

                //If a specific Tableheader columns not available then use the key column name for this table
                //(the first column when the table has no column of that name)
                if (tableDetail.keyColumn == null)
                {
                    TableColumn tc = new TableColumn(tableName, this.exportParams.KeyColumn);
                    // IndexOf returns -1 when the default key column is absent, and Math.Max turns
                    // that into 0. For example, a table without that column is keyed on its first
                    // column instead of failing.
                    columnIndex = Math.Max(fileTables[fileTablesIndex].Columns.IndexOf(this.exportParams.KeyColumn), 0);
                    tableDetail.keyColumn = new IndexedTableColumn(tc, columnIndex);
                }

                // State columns are required: a missing one fails the whole load. They are added
                // before the table columns, and that order sets each row's value order.
                for (int index = 0; index < this.exportParams.StateColumns.Count; index++)
                {
                    //Retrieve the 'state' columns for this table.
                    if (this.exportParams.StateColumns[index].TableName == tableName)
                    {
                        string colName = this.exportParams.StateColumns[index].ColumnName;
                        columnIndex = fileTables[fileTablesIndex].Columns.IndexOf(this.exportParams.StateColumns[index].ColumnName);

                        if (columnIndex < 0)
                        {
                            errorMessage = string.Format(Zensaro.AnalysisApplication.QCResults.Properties.Resources.ColumnNotFoundMessage,
                                colName, tableName, file);
                            return false;
                        }


                        TableColumn tableColumn = new TableColumn(tableName, colName);
                        if (tableDetail.columns == null)
                            tableDetail.columns = new List<IndexedTableColumn>();
                        tableDetail.columns.Add(new IndexedTableColumn(tableColumn, columnIndex));

                    }
                }

                // Every common column must exist in every configured table, not only in the table
                // it is meant for.
                foreach (string col in this.exportParams.CommonColumns)
                {
                    columnIndex = fileTables[fileTablesIndex].Columns.IndexOf(col);
                    if (columnIndex < 0)
                    {
                        errorMessage = string.Format(Zensaro.AnalysisApplication.QCResults.Properties.Resources.ColumnNotFoundMessage,
                            col, tableName, file);
                        return false;
                    }

                    TableColumn tableColumn = new TableColumn(tableName, col);

                    if (tableDetail.commonColumns == null)
                        tableDetail.commonColumns = new List<IndexedTableColumn>();
                    tableDetail.commonColumns.Add(new IndexedTableColumn(tableColumn, columnIndex));

                }

                foreach (TableColumn column in this.exportParams.TableColumns)
                {
                    if (column.TableName == tableName)
                    {

                        columnIndex = fileTables[fileTablesIndex].Columns.IndexOf(column.ColumnName);
                        // The match is on the exact text "true". A missing column not marked that
                        // way is still added with index -1, and each of its row values becomes
                        // "-".
                        if (columnIndex < 0 && column.Required == "true")
                        {
                            errorMessage = string.Format(Zensaro.AnalysisApplication.QCResults.Properties.Resources.ColumnNotFoundMessage,
                                   column.ColumnName, tableName, file);
                            return false;
                        }


                        if (tableDetail.columns == null)
                            tableDetail.columns = new List<IndexedTableColumn>();
                        tableDetail.columns.Add(new IndexedTableColumn(column, columnIndex));
                    }
                }

                // Stored under the table name so that GetFileData can pair it with the file table
                // of the same name.
                tableDetails.Add(new KeyValuePair<string, TableDetails>(tableName, tableDetail));

            }

            return true;

        }

        /// <summary>
        /// Copies each configured header parameter's value from the file, taking the first
        /// parameter with a matching name. A parameter not found gives an empty value.
        /// </summary>
        public void GetHeaderColumnValues(Hdf5ResultFileReader reader)
        {

            // Fetched once, then searched for each configured header parameter.
            List<KeyValuePair<string, string>> parameters = reader.GetAllParameters("");

            foreach (HeaderParamColumn headerParam in this.exportParams.HeaderParamColumns)
            {
                // Cleared first so that a parameter absent from this file does not keep a value
                // from an earlier load. The values are written into the parameter objects held by
                // exportParams.
                headerParam.HeaderValue = String.Empty;
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    if (headerParam.ParameterName == parameter.Key)
                    {
                        headerParam.HeaderValue = parameter.Value;
                        break;
                    }
                }

            }

        }

        #endregion overriden properties

        #region helper methods

        /// <summary>
        /// Both null and text that is empty after ToString become "---". For example, a null cell
        /// and an empty string cell give the same output.
        /// </summary>
        protected string ConvertToString(object value)
        {
            if (value == null)
                return BLANK_STRING;

            string item = value.ToString();
            if (!string.IsNullOrEmpty(item))
                return item;

            return BLANK_STRING;
        }
        #endregion helper methods

    } // end of class
}
