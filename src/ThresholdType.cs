/*
 * Unknown is zero, so an unassigned ThresholdType reads as Unknown.
 */
namespace Zensaro.AnalysisApplication.QCResults
{
  public enum ThresholdType
  {
    Unknown = 0,
    Numeric = 1,
    String = 2,
  }
}
