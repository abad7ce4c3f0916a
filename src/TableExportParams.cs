/*
 * Groups the settings for a table export. Because this is a struct, a copy shares the same list
 * and dictionary instances, and each property stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Zensaro.AnalysisApplication.QCResults
{
    public struct TableExportParams
    {
        public List<String> DataGroupNames { get; set; }
        public Dictionary<String, TableAttributes> DataTableNames { get; set; }

        public String KeyColumn { get; set; }
        public List<String> CommonColumns { get; set; }
        public List<StateColumn> StateColumns { get; set; }

        public List<TableColumn> TableColumns { get; set; }
        public List<TableKeyColumn> TableKeyColumns { get; set; }

        public List<HeaderParamColumn> HeaderParamColumns { get; set; }
    }
}
