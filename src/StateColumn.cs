/*
 * Names one state column by table, type and column name; all three are fixed at construction.
 */
namespace Zensaro.AnalysisApplication.QCResults
{
    public class StateColumn
    {
        public string TableName { get; private set; }
        public string TypeName { get; private set; }
        public string ColumnName { get; private set; }

        public StateColumn(string tableName, string typeName, string columnName)
        {
            TableName = tableName;
            TypeName = typeName;
            ColumnName = columnName;

        }
    }
}
