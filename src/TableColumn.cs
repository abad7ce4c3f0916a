/*
 * Names a column within a table. Required is text: the two-argument constructor sets it to "true",
 * and the three-argument one takes it as given.
 */
using System;

namespace Zensaro.AnalysisApplication.QCResults
{
    public class TableColumn
    {
        public string TableName { get; private set; }
        public string ColumnName { get; private set; }
        public string Required { get; private set; }

        public TableColumn(string tableName, string columnName)
        {
            TableName = tableName;
            ColumnName = columnName;
            Required = "true";
        }

        public TableColumn(string tableName, string columnName, String required)
        {
            TableName = tableName;
            ColumnName = columnName;
            Required = required;
        }
    }
}
