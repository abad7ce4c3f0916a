/*
 * Links a table name to the name of its key column; both are fixed at construction.
 */
namespace Zensaro.AnalysisApplication.QCResults
{
    public class TableKeyColumn
    {
        public string TableName { get;  private set; }
        public string KeyColumnName { get;  private set; }

        public TableKeyColumn(string tableName, string keyColumnName)
        {
            TableName = tableName;
            KeyColumnName = keyColumnName;

        }
    }
}
