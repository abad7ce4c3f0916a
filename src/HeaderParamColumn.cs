/*
 * Describes one header parameter to be exported as a column, named by data set, parameter and
 * column. Required is held as text and is "true" unless the four-argument constructor is used.
 * HeaderValue starts empty and is the only property callers can change afterwards.
 */
using System;

namespace Zensaro.AnalysisApplication.QCResults
{
    public class HeaderParamColumn
    {
        public string DataSetName { get; private set; }
        public string ParameterName { get; private set; }
        public string ColumnName { get; private set; }
        public string Required { get; private set; }
        public string HeaderValue { get; set; }

        public HeaderParamColumn(string dataSetName, string parameterName, string columnName)
        {
            DataSetName = dataSetName;
            ParameterName = parameterName;
            ColumnName = columnName;
            Required = "true";
            HeaderValue = String.Empty;
        }

        public HeaderParamColumn(string dataSetName, string parameterName, string columnName, String required)
        {
            DataSetName = dataSetName;
            ParameterName = parameterName;
            ColumnName = columnName;
            Required = required;
            HeaderValue = String.Empty;
        }
    }
}
