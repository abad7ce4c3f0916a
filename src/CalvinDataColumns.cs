/*
 * Works out, for one data group of a Calvin file, where each exported table's key, common and
 * output columns sit, as configured in TableExportParams. For every configured table of that group
 * it looks up the data set and appends a TableDetails holding column indices to tableDetails. A
 * missing required table or column returns false at once with a formatted message. Entries already
 * appended for earlier tables stay in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zensaro.Data.Calvin;
using Zensaro.AnalysisApplication.QCResults;

namespace Zensaro.AnalysisApplication.QCResults
{
    class CalvinDataColumns
    {
        /// <summary>
        /// The caller's list is appended to, not replaced, so entries already in it stay ahead of
        /// the new ones.
        /// </summary>
        public bool GetCalvinDataColumns(DataGroup dataGroup, ref List<KeyValuePair<string, TableDetails>> tableDetails,
                                      string file, TableExportParams exportParams, out string errorMessage, bool getHeaders = false)
        {
            errorMessage = null;
            DataSet dataSet = null;
            foreach (var tableName in exportParams.DataTableNames.Keys)
            {
                var tableAttributes = exportParams.DataTableNames[tableName];
                // Tables configured for a different data group are skipped and get no entry.
                if (tableAttributes.DataGroup != dataGroup.Name)
                    continue;
                try
                {
                    // A required table is reported the same way whether the lookup returns null or
                    // throws. For an optional table only the null case leaves a placeholder entry;
                    // the thrown case adds nothing.
                    dataSet = dataGroup.DataSets[tableName];
                    if (dataSet == null)
                    { 

                        if (tableAttributes.Required)
                        {
                            errorMessage = string.Format(Properties.Resources.TableNotFoundMessage, tableName, dataGroup.Name, file);
                            return (false);
                        }
                        // The placeholder carries only notRequiredColumnNames, listing every
                        // configured column of the absent table; readers use that non-null list to
                        // tell it apart from a loaded table.
                        var detail = new TableDetails 
                            {
                                notRequiredColumnNames = new List<string>()
                            };

                        foreach (var col in exportParams.TableColumns)
                        {
                            if (col.TableName == tableName)
                                detail.notRequiredColumnNames.Add(col.ColumnName);
                        }

                        tableDetails.Add(new KeyValuePair<string, TableDetails>(tableName, detail));
                        continue;
                    }

                }
                catch
                {
                    if (tableAttributes.Required)
                    {
                        errorMessage = string.Format(Properties.Resources.TableNotFoundMessage, tableName, dataGroup.Name, file);
                        return (false);
                    }
                    continue;
                }

                // Column positions below are indexes into this name list, which follows the data
                // set's column order.
                var columnNames = dataSet.Columns.Select(q => q.Name).ToList();

                var details = new TableDetails {tableName = tableName};

                var index = 0;

                // Only the first key column set up for this table is used; if it is missing, the
                // error message names it and its table.
                foreach (var keyColumn in exportParams.TableKeyColumns)
                {
                    if (keyColumn.TableName == tableName)
                    {
                        index = columnNames.IndexOf(keyColumn.KeyColumnName);
                        if (index < 0)
                        {
                            errorMessage = string.Format(Properties.Resources.ColumnNotFoundMessage, keyColumn.KeyColumnName, tableName, file);
                            return (false);
                        }
                        var keyTableColumn = new TableColumn(tableName, keyColumn.KeyColumnName);
                        details.keyColumn = new IndexedTableColumn(keyTableColumn, index);
                        break;
                    }
                }

                // With no table-specific key, the default KeyColumn is looked up by name; a table
                // without a column of that name uses index 0.
                if (details.keyColumn == null)
                {
                    var tableColumn = new TableColumn(tableName, exportParams.KeyColumn);
                    index = Math.Max(columnNames.IndexOf(exportParams.KeyColumn), 0);
                    details.keyColumn = new IndexedTableColumn(tableColumn, index);
                }
                // Every common column is required in every table: one missing name fails the whole
                // call.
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
                        // An optional column that is absent is still added, with index -1, so the
                        // configured column order is kept and readers can write a placeholder for
                        // it.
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
        private string columnHeaders = string.Empty;
    }
}
