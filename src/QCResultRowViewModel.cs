/*
 * Wraps one QC result file as a selectable grid row. The static ReadFile builds the row, checks
 * that the file exists, and loads its header parameters from an HDF5 or a Calvin reader into a
 * string dictionary. Header values are read through the string indexer, and each threshold check
 * against them is cached until ClearCache is called. Selection changes raise both a property
 * notification and the OnSelectionChanged event, so an owner can track which rows are selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Zensaro.Data.Hdf5;
using Zensaro.AnalysisApplication.Infrastructure;
using Utilities;

namespace Zensaro.AnalysisApplication.QCResults
{
    internal class QCResultRowViewModel : ViewModelBase
    {
        private bool _isSelected;
        private readonly string _filePath;
        public event Action<QCResultRowViewModel> OnSelectionChanged;

        private bool _exist;
        public Dictionary<string, string> _headerDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Caches each threshold's pass result, so Pass evaluates a given threshold against the
        /// header only once.
        /// </summary>
        private readonly Dictionary<QCThreshold, bool> _thresholdsDictionary = new Dictionary<QCThreshold, bool>();

        /// <summary>
        /// A missing file is not an error: it returns true with an empty header and a null
        /// ArrayType, leaving Exist false for the row to show. Any exception, including a null
        /// fileFormat or a missing array-type key, becomes false with the exception message and a
        /// null row.
        /// </summary>
        public static bool ReadFile(string filePath, string fileFormat, out QCResultRowViewModel rowVM, out string message)
        {
            try {
                rowVM = new QCResultRowViewModel(filePath);
                if (!rowVM.Exist) {
                    message = null;
                    return true;
                }

                // Lower-casing lets "HDF5" or "Calvin" match, and an unknown format yields false
                // with a formatted message.
                switch (fileFormat.ToLower()) {
                    case "hdf5":
                        string arrayType;
                        rowVM._headerDictionary = LoadHDF5HeaderInformation(filePath, out arrayType);
                        rowVM.ArrayType = arrayType;
                        message = null;
                        return true;
                    case "calvin":
                        string arrType;
                        rowVM._headerDictionary = LoadCalvinHeaderInformation(filePath, out arrType);
                        rowVM.ArrayType = arrType;
                        message = null;
                        return true;
                    default:
                        message = string.Format(ConstResource.FileFormatNoSupport, fileFormat);
                        rowVM = null;
                        return false;
                }
            }
            catch (Exception e) {
                message = e.Message;
                rowVM = null;
                return false;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Equal values return early, so the notification and the event fire only on real
                // changes.
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                if (OnSelectionChanged != null) {
                    OnSelectionChanged(this);
                }
            }
        }

        public string FileName
        {
            get { return !string.IsNullOrEmpty(_filePath) ? Path.GetFileName(_filePath) : string.Empty; }
        }

        public string FilePath
        {
            get { return _filePath; }
        }

        public ICommand SelectCommand { get; private set; }

        public bool Exist
        {
            get { return _exist; }
            private set
            {
                if (_exist == value) return;
                _exist = value;
                OnPropertyChanged("Exist");
            }
        }

        public string ArrayType { get; private set; }

        private QCResultRowViewModel(string filePath)
        {
            _filePath = filePath;
            SelectCommand = new GenericCommand(OnSelectCommand);
            // Runs in the constructor so ReadFile can test Exist before opening the file; it is
            // public so callers can refresh the flag later.
            CheckFileExistence();
        }

        public bool CheckFileExistence()
        {
            Exist = File.Exists(FilePath);
            return Exist;
        }

        public bool AllPass(IEnumerable<QCThreshold> thresholds)
        {
            // True when every threshold passes; an empty sequence gives true because Any finds
            // nothing.
            return !thresholds.Any(t => !Pass(t));
        }

        public bool Pass(QCThreshold threshold)
        {
            bool result;
            // A header key that is absent reaches threshold.Pass as null from the indexer. The
            // cache is keyed by the threshold object, so a stored result is reused until
            // ClearCache empties it.
            if (!_thresholdsDictionary.TryGetValue(threshold, out result)) {
                result = threshold.Pass(this[threshold.Key]);
                _thresholdsDictionary[threshold] = result;
            }

            return result;
        }

        public void ClearCache()
        {
            _thresholdsDictionary.Clear();
        }

        private static Dictionary<string, string> LoadCalvinHeaderInformation(string filePath, out string arrayType)
        {
            var parameters = CalvinFileReader.GetAllHeaderParameters(filePath);
            // The array-type parameter is required; without it, the thrown exception becomes
            // ReadFile's failure message.
            if (!parameters.TryGetValue("zensaro-array-type", out arrayType))
                throw new Exception("Unknown ArrayType");

            return parameters;
        }

        private static Dictionary<string, string> LoadHDF5HeaderInformation(string filePath, out string arrayType)
        {
            Dictionary<string, string> headerDictionary = new Dictionary<string, string>();
            using (Hdf5ResultFileReader resultReader = new Hdf5ResultFileReader()) {
                resultReader.Open(filePath);
                // Parameters are copied through the indexer, so a repeated key keeps its last
                // value; the using block disposes the reader even if reading throws.
                foreach (KeyValuePair<string, string> p in resultReader.GetAllParameters("")) {
                    headerDictionary[p.Key] = p.Value;
                }
                resultReader.Close();
            }

            if(!headerDictionary.TryGetValue("zensaro-array-type", out arrayType))
                throw new Exception("Unknown ArrayType");

            return headerDictionary;
        }

        private void OnSelectCommand()
        {
            // Flips the selection, so the command alone toggles a row on and off through the
            // IsSelected setter.
            IsSelected = !IsSelected;
        }

        /// <summary>
        /// A string indexer for results file header information
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value;
                return _headerDictionary.TryGetValue(key, out value) ? value : null;
            }
        }
    }
}
