using System;
using System.Globalization;
using System.Windows.Data;

namespace Zensaro.AnalysisApplication.QCResults
{
  /// <summary>
  /// Parses a numeric cell with the fixed "en-US" style, then shows it formatted for the current
  /// thread's culture.
  /// </summary>
  internal class DoubleToStringConverter : IValueConverter
  {
    private static readonly NumberStyles _numberStyles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign |
                                 NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;
    private static readonly CultureInfo _culture = CultureInfo.CreateSpecificCulture("en-US");
    /// <summary>
    /// Interface required.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return Convert(value);
    }


    /// <summary>
    /// Interface required.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // One-way only; any edits made in the grid are discarded.
      return null; // not required
    }


    /// <summary>
    /// Convert to a string, assuming value is a string and value is a double.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string Convert(object value)
    {
      string doubleString = value as string;
      double number;
      if (doubleString != null && Double.TryParse(doubleString, _numberStyles, _culture, out number))
      {
        // For example "1.5E3" becomes "1500". Strings that cannot be parsed, and any value that is
        // not a string, come back unchanged, or as null when not a string.
        return number.ToString();
      }
      return doubleString;
    }
  }
}
