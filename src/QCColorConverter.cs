/*
 * Picks the background of one QC metric cell: transparent when the row has no data or passes the
 * threshold given at construction, otherwise the failure brush given with it. A value that is not
 * a QCResultRowViewModel also gets the failure brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Zensaro.AnalysisApplication.QCResults
{
  internal class QCColorConverter : IValueConverter
  {
    private readonly QCThreshold _threshold;
    private readonly Brush _failedColor;
    public QCColorConverter(QCThreshold threshold, Brush failedColor)
    {
      _threshold = threshold;
      _failedColor = failedColor;
    }
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      QCResultRowViewModel vm = value as QCResultRowViewModel;
      if (vm != null)
      {
        //check if threshold passed.
        if (!vm.Exist || vm.Pass(_threshold))
        {
          return Brushes.Transparent;
        }
      }
      // A row with data that fails the threshold ends here.
      return _failedColor;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
