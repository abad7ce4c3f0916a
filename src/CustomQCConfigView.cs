/*
 * Code-behind for the dialog that edits a custom QC threshold set through CustomQCConfigViewModel,
 * which it sets as its DataContext. The add button runs the view model's AddCommand, Save closes
 * the dialog with true only when the view model's Save succeeds, and Cancel closes it with false.
 * Grid selection is undone as soon as it happens, and the view model is disposed once the window
 * has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zensaro.AnalysisApplication.IxmelorAnalysisDialogLib;

namespace Zensaro.AnalysisApplication.QCResults
{
  #region Code behind

  /// <summary>
  /// Interaction logic for CustomQCConfigView.xaml
  /// </summary>
  internal partial class CustomQCConfigView : BaseWindow
  {
    #region Members

    /// <summary>
    /// The view model.
    /// </summary>
    private readonly CustomQCConfigViewModel _vm;

    /// <summary>
    /// Set while UnselectAll runs, because that call raises SelectionChanged again; the nested call
    /// sees the flag and returns without unselecting a second time.
    /// </summary>
    private bool _unselecting;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="vm"></param>
    public CustomQCConfigView(CustomQCConfigViewModel vm)
    {
      InitializeComponent();

      _vm = vm;

      // set to view
      DataContext = _vm;
    }

    #endregion

    #region Add new threshold button events

    private void AddThreshold_Click(object sender, RoutedEventArgs e)
    {
      _vm.AddCommand.Execute(null);
    }

    private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      DataGrid dataGrid = sender as DataGrid;
      if (dataGrid != null)
      {
        if (!_unselecting)
        {
          _unselecting = true;
          dataGrid.UnselectAll();
          _unselecting = false;
        }
      }
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
      // A failed save leaves DialogResult unset, so the window stays open for the user to correct
      // the input.
      if (_vm.Save())
      {
        DialogResult = true;
      }
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

    #endregion

    #region Dispose when exit

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);

      // Disposed after the base close handling, so nothing bound to the view model is used after
      // this point.
      _vm.Dispose();
    }

    #endregion
  }

  #endregion

}
