using System;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Zensaro.AnalysisApplication.QCResults
{
  /// <summary>
  /// This class wraps the threshold class and provides proper formatting and properties for thresholds for the UI.
  /// </summary>
  internal class ThresholdOperatorViewModel
  {
    /// <summary>
    /// Gets the conventient string description of the threshold, e.g. * -> less than or equals.
    /// </summary>
    public string DisplayName
    {
      get { return ThresholdOperatorConverter.ConvertToDisplayString(Value, Type); }
    }

    /// <summary>
    /// Gets the operator.
    /// </summary>
    public ThresholdOperator Value { get; private set; }

    /// <summary>
    /// The type.
    /// </summary>
    public ThresholdType Type { get; private set; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="type"></param>
    public ThresholdOperatorViewModel(ThresholdOperator value, ThresholdType type)
    {
      Value = value;
      Type = type;
    }

    /// <summary>
    /// Compares two instances of the threshold operator.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
      ThresholdOperatorViewModel other = obj as ThresholdOperatorViewModel;
      // Value equality lets the operator loaded from a file match an item in the static lists, so
      // the combo box shows it as selected.
      return (other != null) && (Value == other.Value) && (Type == other.Type);
    }

    /// <summary>
    /// Gets the hash code.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
      // Builds the hash from the same two fields as Equals, so equal instances always give equal
      // hash codes.
      return String.Join("_", Value, Type).GetHashCode();
    }
  }
}
