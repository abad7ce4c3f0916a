using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Zensaro.AnalysisApplication.QCResults
{
    /// <summary>
    /// CN Overlap report dialog view model class.
    /// </summary>
    internal class CNOverlapReportDlgViewModel : ViewModelBase
    {
        #region Public properties

        /// <summary>
        /// Gets the add command.
        /// </summary>
        /// <value>
        /// The add command.
        /// </value>
        public ICommand AddCommand { get; private set; }


        /// <summary>
        /// Gets or sets the name of the region file.
        /// </summary>
        /// <value>
        /// The name of the region file.
        /// </value>
        public string RegionFileName
        {
            get { return _regionFileName; }
            set 
            { 
                if (_regionFileName == value) return;
                _regionFileName = value;
                OnPropertyChanged("RegionFileName");
            }
        }

        /// <summary>
        /// Gets or sets the name of the AED file.
        /// </summary>
        /// <value>
        /// The name of the AED file.
        /// </value>
        public string AEDFileName
        {
            get { return _aedFileName; }
            set 
            { 
                if (_aedFileName == value) return;
                _aedFileName = value;
                OnPropertyChanged("AEDFileName");
            }
        }

        /// <summary>
        /// Gets or sets the name of the output file.
        /// </summary>
        /// <value>
        /// The name of the output file.
        /// </value>
        public string OutputFileName
        {
            get { return _outputFileName; }
            set 
            { 
                if (_outputFileName == value) return;
                _outputFileName = value;
                OnPropertyChanged("OutputFileName");
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="CNOverlapReportDlgViewModel" /> class.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="messageService">The message service.</param>
        public CNOverlapReportDlgViewModel(Report report, IMessageBoxService messageService)
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CNOverlapReportDlgViewModel" /> class.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="libraryPath">The library path.</param>
        /// <param name="outputPath">The output path.</param>
        /// <param name="resultFileHeaderParams">The result file header parameters.</param>
        /// <param name="messageService">The message service.</param>
        /// <param name="openFileDialog">The open file dialog.</param>
        /// <param name="saveFileDialog">The save file dialog.</param>
        public CNOverlapReportDlgViewModel(Report report, string libraryPath,string outputPath,
            Dictionary<string, string> resultFileHeaderParams, IMessageBoxService messageService, 
            IIxmelorAnalysisOpenFileServiceAddSourceDialog openFileDialog, IIxmelorSaveFileDialogService saveFileDialog)
        {
            _report = report;
            _libraryPath = libraryPath;
            _messageService = messageService;
            _resultFileHeaderParams = resultFileHeaderParams;
            // Header values are looked up lazily on the first file selection rather than here, so
            // errors appear only when the user picks a file.
            _paramValuesFound = false;
            _openFileDialog = openFileDialog;
            _saveFileDialog = saveFileDialog;

            //Files always go to output path
            _outputPath = outputPath;
        }

        /// <summary>
        /// Selects the region file.
        /// </summary>
        public void SelectRegionFile()
        {
            string regionFileName = string.Empty;

            if (!_paramValuesFound)
            {
                // The header parameters are read once; after a success they are not checked again,
                // but after a failure every click retries and shows the error again.
                if (!GetHeaderParamValues()) return;
            }
            
            GenomeFileUtils genomeFileUtils = new GenomeFileUtils();
            // The picked path is kept only when the helper reports success, so cancelling leaves
            // any earlier choice in place.
            if (genomeFileUtils.GetGenomeFile(ref regionFileName, _resultFileHeaderParams,
                _messageService, _report.SubReportName, _libraryPath, _openFileDialog))
            {
                RegionFileName = regionFileName;
                // The setter has already stored the value and raised the change, so this
                // assignment leaves the field unchanged.
                _regionFileName = regionFileName;         
            }
        }

        /// <summary>
        /// Selects the AED file.
        /// </summary>
        public void SelectAEDFile()
        {
            if (!_paramValuesFound)
            {
                if (!GetHeaderParamValues()) return;
            }

            string aedFileName = string.Empty;
            GenomeFileUtils genomeFileUtils = new GenomeFileUtils();
            if (genomeFileUtils.GetAEDFile(ref aedFileName, _resultFileHeaderParams,
                _messageService, _report.SubReportName, _libraryPath, _openFileDialog))
            {
                AEDFileName = aedFileName;
                _aedFileName = aedFileName;
            }
        }

        /// <summary>
        /// Selects the output file.
        /// </summary>
        public void SelectOutputFile()
        {
            IEnumerable<string> outputExtensions = _report.OutputExtensions;
            
            // A report with no configured output extensions falls back to a single ".txt"
            // extension, so the save dialog always gets at least one.
            if (!outputExtensions.Any())
                outputExtensions = new List<string> { ".txt" };

            string[] outputFiles;
            ReportOutputFileNames fileNames = new ReportOutputFileNames();
            
            if (!fileNames.GetOutputFileNames(outputExtensions, _outputPath, _messageService, 
                _saveFileDialog, out  outputFiles)) return;

            // The helper can succeed but still return no names; in that case the previous output
            // file is left as it was.
            if (outputFiles == null) return;

            // Only the first returned name is used, even when several extensions produce several
            // output names.
            OutputFileName = outputFiles[0];
            _outputFileName = OutputFileName;
        }

        /// <summary>
        /// Determines whether this instance can save.
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            string message = string.Empty;

            // The checks append to one message so every problem is reported in a single error box
            // instead of one at a time.
            if (string.IsNullOrEmpty(RegionFileName))
            {
                message = "Please select the region file before pressing the 'OK' button.  ";
            }
            else if (!File.Exists(RegionFileName))
            {
                // Existence is checked at save time because a file can be moved or deleted after
                // it was picked.
                message = string.Format("The selected region file {0} could not be found.  Please select a different file.  ",
                    RegionFileName);
            }

            if (string.IsNullOrEmpty(AEDFileName))
            {
                message += "Please select the AED file before pressing the 'OK' button.  ";
            }
            else if (!File.Exists(AEDFileName))
            {
                message += string.Format("The selected AED file {0} could not be found.  Please select a different file.  ",
                    AEDFileName);
            }

            // The output file is only required to be named; unlike the inputs it is not checked
            // for existence.
            if (string.IsNullOrEmpty(OutputFileName))
            {
                message += "Please select the name for the output file before pressing the 'OK' button.  ";
            }

            if (!string.IsNullOrEmpty(message))
            {
                _messageService.ShowError(message);
                return false;
            }

            return true;
        }

        #endregion

        #region private methods

        private bool GetHeaderParamValues()
        {
            string message = string.Empty;
            try
            {
                // Both values are lowercased here; an exception from either lookup is swallowed
                // and leaves the field empty, which the checks below turn into an error message.
                _hgVersion = ResultFileUtils.GetResultFileGenomeVersion(_resultFileHeaderParams).ToLower();
                _arrayType = ResultFileUtils.GetResultFileArrayType(_resultFileHeaderParams).ToLower();
            }
            catch
            {
            }
            // A missing hg version and a missing array type each add their own sentence, so both
            // can appear in the same message.
            if (string.IsNullOrEmpty(_hgVersion))
            {
                message = "The report cannot be generated because the hg version of the results files could not be identified. ";
            }

            if (string.IsNullOrEmpty(_arrayType))
            {
                message += "The report cannot be generated because the array type of the results files could not be identified.";
            }

            if (string.IsNullOrEmpty(message))
            {
                _paramValuesFound = true;
            }
            else
            {
                _messageService.ShowError(message);
            }

            // Returns false when either value is missing; callers then stop without opening a file
            // dialog.
            return _paramValuesFound;
        }

        #endregion

        private readonly Report _report;
        private readonly string _libraryPath;
        private readonly string _outputPath;
        private readonly IMessageBoxService _messageService;
        private readonly Dictionary<string, string> _resultFileHeaderParams;
        private readonly IIxmelorAnalysisOpenFileServiceAddSourceDialog _openFileDialog;
        private readonly IIxmelorSaveFileDialogService _saveFileDialog;
        
        private string _arrayType;

        private string _hgVersion;

        private string _regionFileName;
        private string _aedFileName;
        private string _outputFileName;
        private bool _paramValuesFound;
    }
}
