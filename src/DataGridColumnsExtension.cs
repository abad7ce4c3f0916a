/*
 * Adds a bindable "Columns" attached property so a DataGrid's column list can follow an
 * ObservableCollection of columns, such as the one ColumnsConverter returns. When a new collection
 * is set on a grid, the grid's columns are replaced with its contents and a handler copies later
 * adds, removes and resets onto the grid. The handler is stored on the grid in a private attached
 * property so it can be unhooked from the old collection when the collection is replaced.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Zensaro.AnalysisApplication.QCResults
{
  internal static class DataGridColumnsExtension
  {
    /// <summary>
    /// The default is a single collection instance shared by every object, and the change callback
    /// does not run for it.
    /// </summary>
    public static readonly DependencyProperty ColumnsProperty =
        DependencyProperty.RegisterAttached("Columns",
        typeof(ObservableCollection<DataGridColumn>),
        typeof(DataGridColumnsExtension),
        new UIPropertyMetadata(new ObservableCollection<DataGridColumn>(), OnDataGridColumnsPropertyChanged));
    // Each grid's handler, so that it can be removed from the collection that is replaced.
    private static readonly DependencyProperty ColumnsHandlerProperty =
        DependencyProperty.RegisterAttached("ColumnsHandler", typeof(NotifyCollectionChangedEventHandler), typeof(DataGridColumnsExtension));
    public static ObservableCollection<DataGridColumn> GetColumns(DependencyObject obj)
    {
      return (ObservableCollection<DataGridColumn>)obj.GetValue(ColumnsProperty);
    }

    public static void SetColumns(DependencyObject obj, ObservableCollection<DataGridColumn> value)
    {
      obj.SetValue(ColumnsProperty, value);
    }

    private static void OnDataGridColumnsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Only an exact DataGrid is handled; subclasses of DataGrid are ignored.
      if (d.GetType() == typeof(DataGrid))
      {
        DataGrid myGrid = d as DataGrid;
        ObservableCollection<DataGridColumn> oldColumns = (ObservableCollection<DataGridColumn>)e.OldValue;
        if (oldColumns != null)
        {
          // Removes the handler this grid stored for the old collection, so it no longer changes
          // the grid.
          oldColumns.CollectionChanged -= (NotifyCollectionChangedEventHandler)myGrid.GetValue(ColumnsHandlerProperty);
        }
        ObservableCollection<DataGridColumn> newColumns = (ObservableCollection<DataGridColumn>)e.NewValue;
        // Setting null unhooks the old collection but leaves its columns on the grid.
        if (newColumns != null)
        {
          //remove existing columns.
          myGrid.Columns.Clear();
          //add columns currently in vm.
          if (newColumns != null && newColumns.Count > 0)
          {
            foreach (DataGridColumn current in newColumns)
            {
              myGrid.Columns.Add(current);
            }
          }
          //listen for changes in vm.
          NotifyCollectionChangedEventHandler handler = (sender, args) =>
          {
            // A reset (Clear) carries no item lists, so the grid's columns are cleared with it.
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
              // A reset event carries no item lists, so the grid is cleared to match.
              myGrid.Columns.Clear();
            }
            if (args.NewItems != null)
            {
              foreach (var current in args.NewItems.Cast<DataGridColumn>())
              {
                // Added columns go to the end of the grid's list, whatever index the event gives.
                myGrid.Columns.Add(current);
              }
            }
            if (args.OldItems != null)
            {
              foreach (var current in args.OldItems.Cast<DataGridColumn>())
              {
                myGrid.Columns.Remove(current);
              }
            }
          };
          myGrid.SetValue(ColumnsHandlerProperty, handler);
          newColumns.CollectionChanged += handler;
        }
      }
    }
  }
}
