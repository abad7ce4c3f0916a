/*
 * Hosts a WPF table of QC result rows and replaces the DataGrid's built-in sorting with comparers
 * chosen by column type. When a header is clicked, DataGrid_Sorting flips the column's direction,
 * reads the ColumnViewModel held in the header and sets a CustomSort on the default
 * ListCollectionView of the grid's items. File names and text metrics go through
 * AlphaNumericComparer, numeric metrics through NumericComparer, and the pass/fail column through
 * ThresholdTestSort with the thresholds of all QC columns. Other handlers toggle row selection on
 * click, copy column display order back to the column view models, and open a button's context
 * menu as a dropdown.
 */
namespace Zensaro.AnalysisApplication.QCResults
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    
    /// <summary>
    /// Interaction logic for QCResultTableView.xaml
    /// </summary>
    public partial class QCResultTableView
    {
        /// <summary>
        /// Button visibility is decided once, here, from static flags on QCResultsViewModel2, so
        /// changing those flags later does not affect a view that already exists.
        /// </summary>
        public QCResultTableView()
        {
            InitializeComponent();

            if (QCResultsViewModel2.GenerateReportsBtnIsVisible)
            {
                BtnGenerateReport.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the button's layout space, so the surrounding
                // layout does not shift; disabling it as well stops the invisible button from
                // reacting.
                BtnGenerateReport.Visibility = Visibility.Hidden;
                BtnGenerateReport.IsEnabled = false;
            }

            if (QCResultsViewModel2.ViewInBrowserBtnIsVisible)
            {
                BtnViewInBrowser.Visibility = Visibility.Visible;
            }
            else
            {
                BtnViewInBrowser.Visibility = Visibility.Hidden;
                BtnViewInBrowser.IsEnabled = false;
            }
                   
        }

        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled first stops the DataGrid from applying its own
            // SortDescriptions, even when the method returns early below.
            e.Handled = true;

            var dataGrid = sender as DataGrid;
            if (dataGrid == null || e == null || e.Column == null || string.IsNullOrWhiteSpace(e.Column.SortMemberPath))
            {
                return;
            }

            var vm = dataGrid.DataContext as QCResultTableViewModel;
            if (vm == null)
            {
                return;
            }

            // A column with no direction yet (null) or Descending becomes Ascending, and only
            // Ascending flips to Descending. Writing it back to the column drives the header's
            // sort arrow, which the suppressed default sort would otherwise set.
            var sortDirection = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            e.Column.SortDirection = sortDirection;

            // Assigning CustomSort on a ListCollectionView re-sorts the view at once through the
            // comparer's IComparer.Compare(object, object) overload.
            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
            var column = e.Column.Header as ColumnViewModel;
            switch (column.Type)
            {
                case ColumnType.FileName:
                    view.CustomSort = new FileNameSort(sortDirection);
                    break;
                case ColumnType.ThresholdTest:
                    // The thresholds come from every column that has a QC, not only the clicked
                    // one, so the order reflects all tests. The Where/Select query is deferred and
                    // is evaluated afresh over vm.Columns whenever it is enumerated.
                    view.CustomSort = new ThresholdTestSort(sortDirection, vm.Columns.Where(c =>
                    {
                        return (c.QC != null);
                    }).Select(c =>
                    {
                        return c.QC;
                    }));
                    break;
                case ColumnType.QCMetric:
                    // Only metrics whose threshold type is Numeric compare as doubles; all others
                    // use the alphanumeric string order.
                    view.CustomSort = new CustomSort(sortDirection, column.QC.Key, column.QC.Type == ThresholdType.Numeric);
                    break;
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "The Column Type \"{0}\" is not supported for sorting.", column.Type));
            }
        }

        /// <summary>
        /// Orders rows by FileName with natural-order rules, so "scan2" comes before "scan10";
        /// descending is done by swapping the arguments rather than negating the result.
        /// </summary>
        private class FileNameSort : IComparer, IComparer<QCResultRowViewModel>
        {
            private readonly ListSortDirection _sortDirection;
            private readonly IComparer<string> _stringComparer;

            public FileNameSort(ListSortDirection sortDirection)
            {
                _sortDirection = sortDirection;
                // Passing true on ascending puts empty names last, because _firstMissingResult = 1 ranks an
                // empty x after y. In the descending branch the arguments are swapped, so empty
                // names end up last there too.
                _stringComparer = new AlphaNumericComparer(_sortDirection == ListSortDirection.Ascending);
            }

            public int Compare(QCResultRowViewModel x, QCResultRowViewModel y)
            {
                if (_sortDirection == ListSortDirection.Ascending)
                {
                    return _stringComparer.Compare(x.FileName, y.FileName);
                }

                return _stringComparer.Compare(y.FileName, x.FileName);
            }

            public int Compare(object x, object y)
            {
                return Compare((QCResultRowViewModel)x, (QCResultRowViewModel)y);
            }
        }

        /// <summary>
        /// Orders rows by whether they pass all given thresholds, with rows whose Exist is false
        /// placed last in both directions.
        /// </summary>
        private class ThresholdTestSort : IComparer, IComparer<QCResultRowViewModel>
        {
            private readonly ListSortDirection _sortDirection;
            private readonly IEnumerable<QCThreshold> _thresholds;
            private readonly int _firstMissingResult = -1;
            private readonly int _secondMissingResult = 1;

            public ThresholdTestSort(ListSortDirection sortDirection, IEnumerable<QCThreshold> thresholds)
            {
                _sortDirection = sortDirection;
                _thresholds = thresholds;
                if (_sortDirection == ListSortDirection.Ascending)
                {
                    _firstMissingResult = 1;
                    _secondMissingResult = -1;
                }
            }


            /// <summary>
            /// Ascending trace: x missing and y present returns 1, so x sorts after y; two missing
            /// rows tie. With both present, bool.CompareTo ranks false before true, so failing rows
            /// come first when ascending.
            /// </summary>
            public int Compare(QCResultRowViewModel x, QCResultRowViewModel y)
            {
                if (_sortDirection == ListSortDirection.Ascending)
                {
                    if (!x.Exist)
                    {
                        return y.Exist ? _firstMissingResult : 0;
                    }
                    
                    if (!y.Exist)
                    {
                        return _secondMissingResult;
                    }

                    return x.AllPass(_thresholds).CompareTo(y.AllPass(_thresholds));
                }

                // Descending checks y first with _firstMissingResult = -1: a missing y with a
                // present x returns -1, so x goes first and the missing row still ends up last.
                if (!y.Exist)
                {
                    return x.Exist ? _firstMissingResult : 0;
                }

                if (!x.Exist)
                {
                    return _secondMissingResult;
                }

                // Operands are swapped here, so passing rows come first when descending.
                return y.AllPass(_thresholds).CompareTo(x.AllPass(_thresholds));
            }

            public int Compare(object x, object y)
            {
                return Compare((QCResultRowViewModel)x, (QCResultRowViewModel)y);
            }
        }

        /// <summary>
        /// Sorts rows by the cell value under one QC key, choosing numeric or string comparison and
        /// the direction once in the constructor and storing the choice as a delegate, so each
        /// comparison skips those checks.
        /// </summary>
        private class CustomSort : IComparer, IComparer<QCResultRowViewModel>
        {
            private readonly string _key;
            private readonly ListSortDirection _sortDirection;
            private readonly IComparer<string> _stringComparer;
            private readonly IComparer<double> _numericComparer;
            private readonly Func<QCResultRowViewModel, QCResultRowViewModel, int> _comparer;

            public CustomSort(ListSortDirection sortDirection, string key, bool isNumeric)
            {
                _key = key;
                _sortDirection = sortDirection;
                if (isNumeric)
                {
                    _numericComparer = new NumericComparer();
                    if (_sortDirection == ListSortDirection.Ascending)
                    {
                        _comparer = (x, y) => _numericComparer.Compare(Convert.ToDouble(x[key]), Convert.ToDouble(y[key]));
                    }
                    else
                    {
                        _comparer = (x, y) => _numericComparer.Compare(Convert.ToDouble(y[key]), Convert.ToDouble(x[key]));
                    }
                }
                else
                {
                    // The flag puts empty values last when ascending and, because the descending
                    // delegate swaps its arguments, last when descending too.
                    _stringComparer = new AlphaNumericComparer(_sortDirection == ListSortDirection.Ascending);
                    if (_sortDirection == ListSortDirection.Ascending)
                    {
                        _comparer = (x, y) => _stringComparer.Compare(x[key], y[key]);
                    }
                    else
                    {
                        _comparer = (x, y) => _stringComparer.Compare(y[key], x[key]);
                    }
                }
            }

            public int Compare(object x, object y)
            {
                return Compare((QCResultRowViewModel)x, (QCResultRowViewModel)y);
            }

            public int Compare(QCResultRowViewModel x, QCResultRowViewModel y)
            {
                return _comparer(x, y);
            }
        }

        private class NumericComparer : IComparer<double>
        {
            public int Compare(double f1, double f2)
            {
                return f1.CompareTo(f2);
            }
        }

        /// <summary>
        /// Natural-order string comparer that splits both strings into alternating runs of digits
        /// and non-digits and compares them run by run. The constructor flag decides whether null
        /// or empty strings rank after (true) or before (false) any non-empty string.
        /// </summary>
        private class AlphaNumericComparer : IComparer<string>
        {
            private readonly int _firstMissingResult;
            private readonly int _secondMissingResult;

            public AlphaNumericComparer(bool nullOrEmptyValueLast)
            {
                if (nullOrEmptyValueLast)
                {
                    _firstMissingResult = 1;
                    _secondMissingResult = -1;
                }
                else
                {
                    _firstMissingResult = -1;
                    _secondMissingResult = 1;
                }
            }

            public int Compare(string s1, string s2)
            {
                if (string.IsNullOrEmpty(s1))
                {
                    // Two null or empty strings tie.
                    return string.IsNullOrEmpty(s2) ? 0 : _firstMissingResult;
                }

                if (string.IsNullOrEmpty(s2))
                {
                    return _secondMissingResult;
                }

                var len1 = s1.Length;
                var len2 = s2.Length;

                var marker1 = 0;
                var marker2 = 0;

                // Each pass reads one run from each string at the current markers; the loop stops
                // as soon as either string is used up.
                while (marker1 < len1
                       && marker2 < len2)
                {
                    var ch1 = s1[marker1];
                    var ch2 = s2[marker2];

                    // Buffers are sized to the whole string because a single run can span all of
                    // it.
                    var space1 = new char[len1];
                    var loc1 = 0;

                    var space2 = new char[len2];
                    var loc2 = 0;

                    // A run continues while each next character has the same digit-ness as the
                    // run's first character, so "ab12c" yields "ab", "12" and "c".
                    do
                    {
                        space1[loc1++] = ch1;
                        marker1++;

                        if (marker1 >= len1)
                        {
                            break;
                        }

                        ch1 = s1[marker1];
                    }
                    while (char.IsDigit(ch1) == char.IsDigit(space1[0]));

                    do
                    {
                        space2[loc2++] = ch2;
                        marker2++;

                        if (marker2 >= len2)
                        {
                            break;
                        }

                        ch2 = s2[marker2];
                    }
                    while (char.IsDigit(ch2) == char.IsDigit(space2[0]));

                    var str1 = new string(space1, 0, loc1);
                    var str2 = new string(space2, 0, loc2);

                    int result;

                    // Runs of up to 18 digits always fit in a long, so they compare by value: "2"
                    // against "10" gives 2 < 10, where text order would put "10" first. Longer
                    // digit runs, or a digit run against a letter run, fall back to
                    // culture-sensitive string.CompareTo.
                    if (str1.Length <= 18
                        && str2.Length <= 18
                        && char.IsDigit(space1[0])
                        && char.IsDigit(space2[0]))
                    {
                        var thisNumericChunk = long.Parse(str1);
                        var thatNumericChunk = long.Parse(str2);
                        result = thisNumericChunk.CompareTo(thatNumericChunk);
                    }
                    else
                    {
                        result = str1.CompareTo(str2);
                    }

                    if (result != 0)
                    {
                        return result;
                    }
                }

                // All compared runs were equal, so the shorter string comes first: "ab" against
                // "ab1" gives 2 - 3 = -1, and "1" against "01", equal as numbers, gives 1 - 2 =
                // -1.
                return (len1 - len2);
            }
        }

        /// <summary>
        /// A click toggles IsSelected on the row's view model instead of using the grid's own
        /// selection, so each click adds or removes that row while earlier selections stay. Focus
        /// is set by hand because the handled event skips the grid's default click handling.
        /// </summary>
        private void Row_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var row = sender as DataGridRow;
            if (row != null)
            {
                row.Focus();
                e.Handled = true;

                var rowVm = row.DataContext as QCResultRowViewModel;
                if (rowVm != null)
                {
                    rowVm.IsSelected = !rowVm.IsSelected;
                }
            }
        }

        /// <summary>
        /// Moving one column shifts the DisplayIndex of others, so every column's view model is
        /// updated, not only the moved one.
        /// </summary>
        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null && dataGrid.Columns != null)
            {
                foreach (DataGridColumn column in dataGrid.Columns)
                {
                    var columnVm = column.Header as ColumnViewModel;
                    if (columnVm != null)
                    {
                        columnVm.ColumnIndex = column.DisplayIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the sender's own ContextMenu directly below it on a click, so the button acts as a
        /// dropdown; handling the event stops it from bubbling further up.
        /// </summary>
        private void DropDownButton_Click(object sender, RoutedEventArgs e)
        {
            var ctrl = sender as FrameworkElement;
            if (ctrl != null)
            {
                ContextMenu cm = ctrl.ContextMenu;
                cm.PlacementTarget = ctrl;
                cm.Placement = PlacementMode.Bottom;
                cm.IsOpen = true;
                e.Handled = true;
            }
        }
    }
}
