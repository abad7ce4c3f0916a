/*
 * Numeric codes are explicit, with None as zero and so the default value.
 */
namespace Zensaro.AnalysisApplication.QCResults
{
  public enum ThresholdOperator
  {
    None = 0,
    Equals = 1,
    NotEquals = 2,
    Contains = 3,
    GreaterThan = 4,
    GreaterThanOrEqual = 5,
    LessThan = 6,
    LessThanOrEqual = 7,
    Invalid = 8,
  }
}
