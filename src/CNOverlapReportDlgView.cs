using System;
using System.Windows;
using Zensaro.AnalysisApplication.IxmelorAnalysisDialogLib;

namespace Zensaro.AnalysisApplication.QCResults
{
    /// <summary>
    /// CN Overlap report dialog box.
    /// </summary>
    internal partial class CNOverlapReportDlgView : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CNOverlapReportDlgView" /> class.
        /// </summary>
        /// <param name="vm"></param>
        public CNOverlapReportDlgView(CNOverlapReportDlgViewModel vm)
        {
            InitializeComponent();
            _vm = vm;
            // The region, AED and output text boxes bind one way to the view model's file name
            // properties, so the view model must be the DataContext.
            DataContext = _vm;
        }

        /// <summary>
        /// Select the region file click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void RegionFile_Click(object sender, RoutedEventArgs e)
        {
            // Selection is delegated to the view model, which may first show an error and return
            // without opening a dialog if the genome build or array type is unknown.
            _vm.SelectRegionFile();
        }

        /// <summary>
        /// Select the AED file click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void AEDFile_Click(object sender, RoutedEventArgs e)
        {
            _vm.SelectAEDFile();
        }

        /// <summary>
        /// Select the output file click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void OutputFile_Click(object sender, RoutedEventArgs e)
        {
            _vm.SelectOutputFile();
        }

        /// <summary>
        /// Validate the selections and close the dialog click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set only when validation passes; on failure the dialog stays open so
            // the user can correct the selections that Save reported.
            if (_vm.Save())
                DialogResult = true;
        }

        /// <summary>
        /// Cancel the operation click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog; the header X button and the Cancel button
            // both route here.
            DialogResult = false;
        }

        /// <summary>
        /// on closed event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // The view model is disposed here, after the base close handling, so a view model
            // passed in must not be reused once this window has closed.
            _vm.Dispose();
        }

        #region private data

        private readonly CNOverlapReportDlgViewModel _vm;

        #endregion
    }
}
