using System;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Zensaro.AnalysisApplication.QCResults
{
  /// <summary>
  /// This class wraps the threshold class and provides proper formatting and properties for thresholds for the UI.
  /// </summary>
  internal class QCThresholdViewModel
  {
    ///<summary>
    /// Get the colunn key.
    ///</summary>
    public string Key { get; private set; }

    /// <summary>
    /// Get the column name.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Gets the column type.
    /// </summary>
    public ThresholdType Type { get; private set; }

    /// <summary>
    /// Gets the property url.
    /// </summary>
    public string PropertyURI  { get; private set; }

    /// <summary>
    /// Gets the type URL.
    /// </summary>
    public string TypeURI { get;  private set; }

    /// <summary>
    /// Gets the column name.
    /// </summary>
    public string ColumnName { get; private set; }

    /// <summary>
    /// Gets the tag as it was read in; Save writes it back.
    /// </summary>
    public string IxmelorKey { get; private set; }

    /// <summary>
    /// Gets the action as it was read in; Save writes it back.
    /// </summary>
    public ActionType Action { get; private set; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="qc"></param>
    public QCThresholdViewModel(QCThreshold qc)
    {
      // Copies the display fields from the QCThreshold once; later changes to it are not seen
      // here.
      Key = qc.Key;
      Name = qc.Name;
      Type = qc.Type;
      PropertyURI = qc.PropertyURI;
      TypeURI = qc.TypeURI;
      ColumnName = qc.ColumnName;
      IxmelorKey = qc.IxmelorKey;
      Action = qc.Action;
    }
   }
}
