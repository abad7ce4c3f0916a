/*
 * Holds a data group name and a Required flag; only the flag can change after construction.
 */
using System;

namespace Zensaro.AnalysisApplication.QCResults
{
    public class TableAttributes
    {
        public string DataGroup { get; private set; }
        public Boolean Required { get; set; }

        public TableAttributes(string dataGroup, Boolean required)
        {
            DataGroup = dataGroup;
            Required = required;
        }
    }
}
