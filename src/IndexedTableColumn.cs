/*
 * Pairs a TableColumn with a settable position; TableDetails skips any Index of -1 or lower.
 */
namespace Zensaro.AnalysisApplication.QCResults
{
    public class IndexedTableColumn
    {
        public TableColumn Column { get; private set; }
        public int Index { get; set; }

        public IndexedTableColumn(TableColumn column, int index)
        {
            Column = column;
            Index = index;
        }
    }
}
