namespace Zensaro.AnalysisApplication.QCResults
{
  /// <summary>
  /// Distinguishes between different types of columns used to collect QCResults
  /// </summary>
  internal enum ColumnType
  {
    /// <summary>
    /// Names of the different arrays being tested
    /// </summary>
    FileName = 0,

    /// <summary>
    /// Results for arrays being tested against given threshholds
    /// </summary>
    ThresholdTest,

    /// <summary>
    /// Results of tests for a particular metric with thresholds
    /// </summary>
    QCMetric,
  }
}
