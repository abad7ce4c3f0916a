using System;
using System.Collections.Generic;
using System.Linq;

namespace Zensaro.AnalysisApplication.QCResults
{
    public class TableDetails
    {
        // The Report Database Table Name
        public String tableName { get; set; }

        public IndexedTableColumn keyColumn { get; set; }
        // The list of common columns for this report.  i.e. probeset_id, 
        public List<IndexedTableColumn> commonColumns { get; set; }
        // The list of columns from the the current sql result.
        public List<IndexedTableColumn> columns { get; set; }
        // Columns that are not required for this report, so missing is okay.
        public List<String> notRequiredColumnNames { get; set; }

        /// <summary>
        /// Indexes of -1 or below mark common columns not found and are left out; order follows
        /// commonColumns.
        /// </summary>
        public List<int> CommonColumnIndexes()
        {
            var indexes = new List<int>();
            // Throws if commonColumns was never set.
            foreach (var commColumn in commonColumns)
            {
                if (commColumn.Index > -1)
                {
                    indexes.Add(commColumn.Index);
                }
            }
            return indexes;
        }
    }
}
