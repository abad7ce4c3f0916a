/*
 * Builds the grid columns for QC results from a sequence of ColumnViewModel items, returning a new
 * ObservableCollection of read-only, sortable text columns for a grid's column list. Every
 * column's text shares one style with ellipsis trimming, vertical centering and 5-unit side
 * padding, and colored cells derive from the application's own DataGridCell style. File-name
 * columns show the file path as a tooltip, metric columns read the row's indexer by the QC key and
 * color cells through QCColorConverter, and the threshold-test column checks every QC found in the
 * input. All bindings are OneTime, so cells keep their first values. ConvertBack is not supported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Zensaro.AnalysisApplication.Infrastructure;
using System.Globalization;

namespace Zensaro.AnalysisApplication.QCResults
{
  /// <summary>
  /// One-way converter; the bound value should be an enumerable of ColumnViewModel, and anything
  /// else yields an empty column list.
  /// </summary>
  internal class ColumnsConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      ObservableCollection<DataGridColumn> columns = new ObservableCollection<DataGridColumn>();
      Style dataGridTextStyle = new Style(typeof(TextBlock));
      // Long values are cut with an ellipsis instead of widening the column.
      dataGridTextStyle.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
      dataGridTextStyle.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));
      dataGridTextStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(5, 0, 5, 0)));
      //use this so we can get access to application resource items.
      FrameworkElement tempElem = new FrameworkElement();
      //derive a custom style
      Style derivedStyle = new Style(typeof(DataGridCell), (Style)tempElem.FindResource(typeof(DataGridCell)));
      // TryFindResource returns null when the key is missing, so the failure color falls back to
      // plain red.
      Brush redBrush = tempElem.TryFindResource("CheckedButtonBackground") as Brush;
      if (redBrush == null)
      {
        redBrush = Brushes.Red;
      }
      // A null value or a value of another type skips the loop, and an empty collection is
      // returned.
      IEnumerable<ColumnViewModel> columnsViewModel = value as IEnumerable<ColumnViewModel>;
      if (columnsViewModel != null)
      {
        foreach (var current in columnsViewModel)
        {
          // Column types without a case here add no column.
          switch (current.Type)
          {
            case ColumnType.FileName:
              Style tooltipStyle = new Style(typeof(TextBlock), dataGridTextStyle);
              tooltipStyle.Setters.Add(new Setter(TextBlock.ToolTipProperty, new Binding("FilePath") { Mode = BindingMode.OneTime })); //tooltip for file name cell
              tooltipStyle.Setters.Add(new Setter(ToolTipService.ShowOnDisabledProperty, true));
              tooltipStyle.Setters.Add(new Setter(ToolTipService.ShowDurationProperty, 60000));
              columns.Add(new DataGridTextColumn()
              {
                Header = current,
                IsReadOnly = true,
                Binding = new Binding("FileName") { Mode = BindingMode.OneTime },
                CanUserSort = true,
                SortMemberPath = "FileName",
                ElementStyle = tooltipStyle
              });
              break;
            case ColumnType.ThresholdTest:
              // This is a lazy query over the whole input, so each converter that enumerates it
              // sees every column's QC, not just those before this one.
              IEnumerable<QCThreshold> qcs = columnsViewModel.Where(c => c.QC != null).Select(c => c.QC);
              // With no QC anywhere in the input, the threshold-test column is left out entirely.
              if (qcs.Any())
              {
                Style thresholdTestCellStyle = new Style(typeof(DataGridCell), derivedStyle);
                // A binding with no path passes the whole row item to the converter, which decides
                // the background from all thresholds at once.
                thresholdTestCellStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, new Binding() {Mode= BindingMode.OneTime, Converter = new ThresholdTestColorConverter(qcs, redBrush) }));
                columns.Add(new DataGridTextColumn()
                {
                  Header = current,
                  IsReadOnly = true,
                  Binding = new Binding() {Mode= BindingMode.OneTime, Converter = new ThresholdTestConverter(qcs) },
                  CanUserSort = true,
                  SortMemberPath = "ThresholdTest",
                  CellStyle = thresholdTestCellStyle,
                  ElementStyle = dataGridTextStyle
                });
              }
              break;
            case ColumnType.QCMetric:
              // The indexer path reads the row's value for this QC key; a key "abc" gives
              // ".[abc]", which is also the sort path. QC must be non-null for metric columns.
              String valuePath = ".[" + current.QC.Key + "]";
            Style cellStyle = new Style(typeof(DataGridCell), derivedStyle);
              cellStyle.Setters.Add(new Setter(DataGridCell.BackgroundProperty, new Binding() {Mode = BindingMode.OneTime, Converter = new QCColorConverter(current.QC, redBrush) }));
              Style textAlignStyle = new Style(typeof(TextBlock), dataGridTextStyle);
              textAlignStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty,TextAlignment.Right));
              Binding binding = new Binding(valuePath) { Mode = BindingMode.OneTime};
              // Only numeric thresholds get DoubleToStringConverter; string values are shown as
              // stored.
              if (current.QC.Type == ThresholdType.Numeric)
	              binding.Converter = new DoubleToStringConverter();
              columns.Add(new DataGridTextColumn()
              {
                Header = current,
                IsReadOnly = true,
                Binding = binding,
                ElementStyle = textAlignStyle,
                CanUserSort = true,
                SortMemberPath = valuePath,
                CellStyle = cellStyle
              });
              break;
          }
          
        }
      }
      // The caller receives a new collection on each conversion, so columns are never shared
      // between conversions.
      return columns;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
