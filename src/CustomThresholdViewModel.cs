/*
 * Backs one editable threshold row: a threshold chosen from the shared catalog, a comparison
 * operator and a text value. The operators offered depend on the chosen threshold's type, and
 * picking a threshold resets the operator to the first offered, which is always None and clears
 * the value. Each change of operator or value reruns VerifyThreshold, which sets ErrorMessage;
 * HasError and the owner's Save read that result. Delete requests are passed to the owner through
 * the callback given at construction.
 */
using Zensaro.AnalysisApplication.Infrastructure;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using System.Globalization;

namespace Zensaro.AnalysisApplication.QCResults
{
  internal class CustomThresholdViewModel : ViewModelBase
  {
    /// <summary>
    /// Numbers are parsed with these styles in a fixed en-US culture whatever the user's locale, so
    /// "1,234.5" parses as 1234.5.
    /// </summary>
    private static NumberStyles _numberStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                               NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign 
											   | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands 
											   | NumberStyles.AllowExponent;
    private static CultureInfo _culture = CultureInfo.CreateSpecificCulture("en-US");
    private static ThresholdOperatorViewModel[] _stringOperators = new[]
                                                                   {
                                                                     new ThresholdOperatorViewModel(ThresholdOperator.None, ThresholdType.String),
                                                                     new ThresholdOperatorViewModel(ThresholdOperator.Equals, ThresholdType.String),
                                                                     new ThresholdOperatorViewModel(ThresholdOperator.NotEquals, ThresholdType.String),
                                                                     new ThresholdOperatorViewModel(ThresholdOperator.Contains, ThresholdType.String),
                                                                   };
    private static ThresholdOperatorViewModel[] _numberOperators = new[]  
                                                                   {
                                                                     new ThresholdOperatorViewModel(ThresholdOperator.None, ThresholdType.Numeric),
                                                                     new ThresholdOperatorViewModel(ThresholdOperator.Equals, ThresholdType.Numeric),
                                                                     new ThresholdOperatorViewModel(ThresholdOperator.NotEquals, ThresholdType.Numeric),
                                                                     new ThresholdOperatorViewModel(ThresholdOperator.GreaterThan, ThresholdType.Numeric),
                                                                     new ThresholdOperatorViewModel(ThresholdOperator.GreaterThanOrEqual, ThresholdType.Numeric),
                                                                     new ThresholdOperatorViewModel(ThresholdOperator.LessThan, ThresholdType.Numeric),
                                                                     new ThresholdOperatorViewModel(ThresholdOperator.LessThanOrEqual, ThresholdType.Numeric),
                                                                   };
    /// <summary>
    /// Placeholder operator shown while no threshold, or one of another type, is chosen.
    /// </summary>
    private static ThresholdOperatorViewModel UnknownOperator = new ThresholdOperatorViewModel(ThresholdOperator.None, ThresholdType.Unknown);
    public IEnumerable<QCThresholdViewModel> Thresholds { get; private set; }
    public IEnumerable<ThresholdOperatorViewModel> Operators
    {
      get
      {
        if (_currentThreshold != null)
        {
          if (_currentThreshold.Type == ThresholdType.String)
            return _stringOperators;
          if (_currentThreshold.Type == ThresholdType.Numeric)
            return _numberOperators;
        }
        // A new one-item array is returned on each call when no string or numeric threshold is
        // chosen.
        return new[] { UnknownOperator };
      }
    }

    private QCThresholdViewModel _currentThreshold;
    public QCThresholdViewModel CurrentThreshold
    {
      get { return _currentThreshold; }
      set
      {
        if (_currentThreshold == value)
          return;
        _currentThreshold = value;
        OnPropertyChanged("Type", "CurrentThreshold", "Operators");
        // Every operator list starts with a None entry, so choosing a threshold sets the operator
        // to None and thereby clears Value.
        CurrentOperator = Operators.FirstOrDefault();
      }
    }

    private ActionType _currentAction;

    public ActionType CurrentAction
    {
      get { return _currentAction; }
      set 
      { 
        _currentAction = value;        
      }
    }

    public ICommand RequestDeleteCommand { get; private set; }

    private readonly Action<CustomThresholdViewModel> _onRequestDelete;

    private ThresholdOperatorViewModel _currentOperator = UnknownOperator;
    public ThresholdOperatorViewModel CurrentOperator
    {
      get { return _currentOperator; }
      set
      {
        // There is no equality check, so assigning the same operator still reruns verification and
        // notification; the value must not be null.
        _currentOperator = value;
        if (_currentOperator.Value == ThresholdOperator.None)
          Value = null;
        VerifyThreshold();
        OnPropertyChanged("CurrentOperator");
      }
    }

    private string _value;

    public string Value
    {
      get { return _value; }
      set
      {
        if (_value == value)
          return;

        _value = value;
        VerifyThreshold();
        OnPropertyChanged("Value");
      }
    }

    private string _errorMessage;

    public string ErrorMessage
    {
      get { return _errorMessage; }
      set
      {
        _errorMessage = value;
        OnPropertyChanged("HasError", "ErrorMessage");
      }
    }

    public bool HasError
    {
      get { return (!String.IsNullOrEmpty(_errorMessage)); }
    }

    public CustomThresholdViewModel(
      IEnumerable<QCThresholdViewModel> thresholds,
      QCThreshold threshold, 
      Action<CustomThresholdViewModel> onRequestDelete)
    {
      Thresholds = thresholds;
      if (threshold != null)
      {
        // Matched by key ignoring case; with no match the threshold stays null and the row reports
        // SelectThreshold.
        _currentThreshold = thresholds.FirstOrDefault(t => t.Key.Equals(threshold.Key, StringComparison.OrdinalIgnoreCase));
        // Fields are set directly instead of through the setters, so loading neither clears the
        // value nor verifies more than once; ThresholdOperatorViewModel.Equals makes this instance
        // equal to the list entry with the same operator and type.
        _currentOperator = new ThresholdOperatorViewModel(threshold.Operator, threshold.Type);
        _value = threshold.Threshold;
        _currentAction = threshold.Action;
      }
      _onRequestDelete = onRequestDelete;

      RequestDeleteCommand = new GenericCommand(() =>
      {
        RequestDelete();
      });

      // Verified once here so a row loaded with bad data shows its error right away.
      VerifyThreshold();
    }

    private void RequestDelete()
    {
      if (_onRequestDelete != null)
        _onRequestDelete(this);
    }

    /// <summary>
    /// Checks run in order: no threshold is an error, an unknown or None operator is never an
    /// error, a blank value is an error, and a numeric threshold needs a parsable number. A numeric
    /// threshold with GreaterThan and value "abc" gets SpecifyNumber; with "12.5" it has no error.
    /// </summary>
    private void VerifyThreshold()
    {
      // Cleared first so a row that now passes loses its earlier message.
      ErrorMessage = null;
      if (CurrentThreshold == null)
      {
        ErrorMessage = ConstResource.SelectThreshold;
      }
      else if (CurrentOperator.Type == ThresholdType.Unknown ||
               CurrentOperator.Value == ThresholdOperator.None)
      {
        // NOP
        // no error, as there isnt enough information to proceed.
      }
      else if (String.IsNullOrWhiteSpace(Value))
      {
        ErrorMessage = ConstResource.VerifyThreshold;
      }
      else if (CurrentThreshold.Type == ThresholdType.Numeric)
      {
        //ok, for numeric (string) thresholds, verify the number is in the proper format.
        double dummy;
        if (!Double.TryParse(Value, _numberStyle, _culture, out dummy))
          ErrorMessage = ConstResource.SpecifyNumber;
      }
    }
  }
}
