/*
 * Two WPF converters turn a QC result row into a threshold verdict: one gives a status text, the
 * other a brush for highlighting. Both check file existence first, then whether all thresholds
 * pass, and both convert in one direction only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Zensaro.AnalysisApplication.QCResults
{
    internal class ThresholdTestConverter : IValueConverter
    {
        private readonly IEnumerable<QCThreshold> _thresholds;

        public ThresholdTestConverter(IEnumerable<QCThreshold> thresholds)
        {
            _thresholds = thresholds;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            QCResultRowViewModel rowVm = value as QCResultRowViewModel;
            // A value that is not a row, or null thresholds, yields null and leaves the binding
            // target empty.
            if (rowVm != null && _thresholds != null) {
                return Convert(rowVm, _thresholds);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static string Convert(QCResultRowViewModel rowVM, IEnumerable<QCThreshold> thresholds)
        {
            // Existence is tested first, so a missing file never runs threshold checks.
            if (!rowVM.Exist)
                return "File Not Found";
            return rowVM.AllPass(thresholds) ? "Within Bounds" : "Outside Bounds";
        }
    }

    internal class ThresholdTestColorConverter : IValueConverter
    {
        private readonly IEnumerable<QCThreshold> _thresholds;
        private readonly Brush _failedColor;

        public ThresholdTestColorConverter(IEnumerable<QCThreshold> thresholds, Brush failedColor)
        {
            _thresholds = thresholds;
            _failedColor = failedColor;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            QCResultRowViewModel rowVm = value as QCResultRowViewModel;
            if (rowVm != null && _thresholds != null) {
                // A missing file or any failed threshold gets the failure brush; everything else,
                // including values that are not rows, is transparent.
                if (!rowVm.Exist || !rowVm.AllPass(_thresholds)) {
                    return _failedColor;
                }
            }

            return Brushes.Transparent;
        }

        /// <summary>
        /// Throws, so any binding that uses this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
