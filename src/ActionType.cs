namespace Zensaro.AnalysisApplication.QCResults
{
  /// <summary>
  /// None is zero, so an unset value means no action.
  /// </summary>
  public enum ActionType
  {
    /// <summary>
    /// Denotes no action to be taken
    /// </summary>
    None = 0,

    /// <summary>
    /// Denotes a value from the QC file to be reversed during a threshold test
    /// </summary>
    ReverseSign,
  }
}
