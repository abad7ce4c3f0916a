/*
 * Shows the options dialog that a report's DialogEntry names and feeds the user's choices back
 * into the report. On OK, each report parameter whose value starts with "%" is overwritten with
 * the chosen value. The output location comes back as a one-by-one jagged array. An unknown entry
 * or a cancelled dialog returns false with outputPaths null. Only the first selected row supplies
 * header data to a dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zensaro.AnalysisApplication.IxmelorAnalysisDialogLib;
using Zensaro.AnalysisApplication.Infrastructure;


namespace Zensaro.AnalysisApplication.QCResults
{
    internal class UserSelectionDlgBoxes
    {
        /// <summary>
        /// Header key whose value in the first row names the annotation file, relative to the
        /// library path.
        /// </summary>
        internal const string AnnotationParamKey = "zensaro-algorithm-param-option-annotation-file";

        private readonly IIxmelorAnalysisOpenFileServiceAddSourceDialog _openFileDialog;
        private readonly IIxmelorSaveFileDialogService _saveFileDialog;
        private readonly IIxmelorAnalysisSelectLocationService _saveFolderDialog;
        private readonly IMessageBoxService _messageService;
        private readonly ISystemConfigurationInfo _systemConfiguration;

        /// <summary>
        /// The dialog and message services are stored and handed on to the dialog view models.
        /// </summary>
        public UserSelectionDlgBoxes(IMessageBoxService messageService, 
            IIxmelorAnalysisOpenFileServiceAddSourceDialog openFileDialog, 
            IIxmelorSaveFileDialogService saveFileDialog,
            IIxmelorAnalysisSelectLocationService saveFolderDialog,
            ISystemConfigurationInfo systemConfiguration)
        {
            _messageService = messageService;
            _openFileDialog = openFileDialog;
            _saveFileDialog = saveFileDialog;
            _saveFolderDialog = saveFolderDialog;
            _systemConfiguration = systemConfiguration;
        }

        /// <summary>
        /// Execute.
        /// </summary>
        /// <param name="outputPaths">output folders</param>
        public bool DialogEntry(Report report, IEnumerable<QCResultRowViewModel> rows, Dictionary<string, List<KeyValuePair<string, string>>> paramValues, out string[][] outputPaths)
        {
            outputPaths = null;
            // Only the first row is passed to a dialog; the genotype export also uses the row
            // count.
            QCResultRowViewModel row = rows.FirstOrDefault();
            switch (report.DialogEntry)
            {
                case "CNOverlap":
                    return GetCNOverlapExpressionSelections(report, row, out outputPaths);
                case "GenotypeExport":
                    return GetGenotypeExportSelections(report, paramValues, row, rows.Count(),out outputPaths);
            }

            return false;
        }

        private bool GetGenotypeExportSelections(Report report, Dictionary<string, List<KeyValuePair<string, string>>> paramValues, QCResultRowViewModel row, int rowCount, out string[][] outputPaths)
        {
            outputPaths = null;
            // More than ten rows are rejected before any file check or dialog.
            if(rowCount > 10)
            {
                _messageService.ShowError(string.Format("The total number of CYCHP files that can be submitted for this report is 10.  You have submitted {0}.", rowCount.ToString()));
                return false;
            }
            // If the row's value is already a rooted path, Path.Combine returns it unchanged and
            // ignores the library path.
            var annotationFileFullName = Path.Combine(_systemConfiguration.LibraryFilePath, row[AnnotationParamKey]);
            if (!File.Exists(annotationFileFullName))
            {
                _messageService.ShowError(string.Format("The annotation file required for this report {0} could not be found.", annotationFileFullName));
                return false;
            }

            var ctx = new GenotypeReportDlgViewModel(row.ArrayType, annotationFileFullName, _systemConfiguration.LibraryFilePath, _systemConfiguration.OutputResultsPath, _messageService, _openFileDialog, _saveFolderDialog, paramValues, rowCount);
            var dlg = new GenotypeReportDlgView(ctx) {Title = "Genotype Export Report"};

            bool? ok = dlg.ShowDialog();
            // Holds only when ShowDialog returned true; false and null both fall through to return
            // false.
            if (ok == true && ok != null)
            {
                outputPaths = new string[1][];
                outputPaths[0] = new string[1];
                // For this report the single output entry is a folder, not a file.
                outputPaths[0][0] = ctx.GenotypeOutputFolder;

                // Walks every attribute of the report parameter node in turn. Only values starting
                // with "%" are replaced, and only names listed in the switch; all other attributes
                // keep their values.
                report.ReportParameter.MoveToFirstAttribute();
                do
                {
                    var val = report.ReportParameter.Value;
                    if (!string.IsNullOrWhiteSpace(val) && val.StartsWith("%"))
                    {
                        var name = report.ReportParameter.Name;
                        switch (name)
                        {
                        // The resolved full path is written, so the report gets the same file
                        // whose existence was just checked.
                        case "annotation-file":
                            report.ReportParameter.SetValue(annotationFileFullName);
                            break;
                        }
                    }
                } while (report.ReportParameter.MoveToNextAttribute());

                return true;
            }

            return false;
        }

        private bool GetCNOverlapExpressionSelections(Report report, QCResultRowViewModel row, out string[][] outputPaths)
        {
            outputPaths = null;

            // The first row's header dictionary is passed on, which lets the dialog check chosen
            // files against that result file.
            var ctx = new CNOverlapReportDlgViewModel(report, _systemConfiguration.LibraryFilePath, _systemConfiguration.OutputResultsPath, 
                row._headerDictionary, _messageService, _openFileDialog, _saveFileDialog);
            var dlg = new CNOverlapReportDlgView(ctx) { Title = "CopyNumber Expression Overlap Report" };

            bool? ok = dlg.ShowDialog();
            if (ok == true && ok != null)
            {
                report.ReportParameter.MoveToFirstAttribute();
                do
                {
                    var val = report.ReportParameter.Value;
                    if (!string.IsNullOrWhiteSpace(val) && val.StartsWith("%"))
                    {
                        var name = report.ReportParameter.Name;
                        switch(name)
                        {
                        case "genome-file":
                            report.ReportParameter.SetValue(ctx.RegionFileName);
                            break;
                        // This placeholder is always set to the fixed text "bed", whatever file
                        // the user chose.
                        case "bed":
                            report.ReportParameter.SetValue("bed");
                            break;
                        case "aed-file":
                            report.ReportParameter.SetValue(ctx.AEDFileName);
                            break;
                        }
                    }
                } while (report.ReportParameter.MoveToNextAttribute());

                // Unlike the genotype export, the output entry here is the chosen output file
                // name.
                outputPaths = new string[1][];
                outputPaths[0] = new string[1];
                outputPaths[0][0] = ctx.OutputFileName;

                return true;
            }

            return false;
        }
    } //end of class
}
