using System;
using System.Windows;
using Zensaro.AnalysisApplication.IxmelorAnalysisDialogLib;

namespace Zensaro.AnalysisApplication.QCResults
{
    /// <summary>
    /// Genotype report dialog box.
    /// </summary>
    internal partial class GenotypeReportDlgView : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenotypeReportDlgView" /> class.
        /// </summary>
        /// <param name="vm"></param>
        public GenotypeReportDlgView(GenotypeReportDlgViewModel vm)
        {
            InitializeComponent();
            _vm = vm;
            // The view model becomes the DataContext so that any bindings in the view resolve
            // against it.
            DataContext = _vm;
        }

        /// <summary>
        /// Validate the selections and close the dialog click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes with a true result only when the view model accepts the input;
            // otherwise it stays open.
            if (_vm.Save())
                DialogResult = true;
        }


        /// <summary>
        /// Select the output path click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void OutputPath_Click(object sender, RoutedEventArgs e)
        {
            _vm.SelectOutputPath();
        }

        /// <summary>
        /// Select the SNP list click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void SnpList_Click(object sender, RoutedEventArgs e)
        {
            _vm.SelectSnpList();
        }

        /// <summary>
        /// Cancel the operation click event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog; the header X button and the Cancel button
            // both use this handler.
            DialogResult = false;
        }

        /// <summary>
        /// on closed event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            
            // The view model is disposed after the base close handling, so it must not be used
            // again once this window has closed.
            _vm.Dispose();
        }

        #region private data

        private readonly GenotypeReportDlgViewModel _vm;

        #endregion
    }

}
