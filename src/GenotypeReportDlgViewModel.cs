/*
 * Backs the genotype export dialog. The constructor fills the chromosome list from the Chromosome
 * table of the SQLite annotation file, skipping blank names and names beginning with MT. The user
 * picks one of three modes: all chromosomes, one chromosome with an optional region, or a SNP list
 * file. The user also picks an output folder and a report name through the injected dialog
 * services. Save runs every check, reports all problems in one message, and only then adds a
 * GenotypeReport entry to the caller's parameter dictionary and turns GenotypeOutputFolder into
 * the full output file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using IxmelorUtils;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.WorkflowFramework;
using Zensaro.Data.Calvin;


namespace Zensaro.AnalysisApplication.QCResults
{
    internal class GenotypeReportDlgViewModel : ViewModelBase
    {
        /// <summary>
        /// Chr exports one selected chromosome, SnpList exports the SNPs named in a text file, and
        /// AllChr exports everything; AllChr is the starting mode.
        /// </summary>
        internal enum ExportMode
        {
            Chr, SnpList, AllChr
        }
        #region private variables

        readonly string _libraryPath;
        private readonly IMessageBoxService _messageService;
        private readonly IIxmelorAnalysisOpenFileServiceAddSourceDialog _openFileDialog;
        private readonly IIxmelorAnalysisSelectLocationService _saveFolderDialog;

        readonly string _annotationFile;
        /// <summary>
        /// Trimmed key and short-name pairs from the annotation; ChrList holds the same short names
        /// in the same order.
        /// </summary>
        List<KeyValuePair<string, string>> _kvpChrList = new List<KeyValuePair<string,string>>();

        ExportMode _mode = ExportMode.AllChr; 
        string _arrayType;
        string _selectedChr = string.Empty;
        string _outputPath = string.Empty;
        string _fileName = string.Empty;
        string _snpList;
        string _regionStartPosition = string.Empty;
        string _regionEndPosition = string.Empty;
        bool _chkRegion = false;
        bool _filePerChp = false;
        bool _filePerChr = false;
        /// <summary>
        /// The CanCombineChrs getter derives its value from the mode and does not read this field.
        /// </summary>
        bool _canCombineChrs = true;

        /// <summary>
        /// Dictionary owned by the caller; a successful Save adds one entry to it under the key
        /// GenotypeReport.
        /// </summary>
        Dictionary<string, List<KeyValuePair<string, string>>> _paramValues;

        List<string> _chrList = new List<string>();
        #endregion private variables

        #region properties

        /// <summary>
        /// Besides Mode, also notifies the three mode flags and the two options that depend on the
        /// mode, so the bound view re-reads them all after a switch.
        /// </summary>
        public ExportMode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value)
                    return;
                _mode = value;
                OnPropertyChanged("Mode", "IsChr", "IsSnpList", "IsAllChr", "CanCombineChrs", "FilePerChr");
            }
        }

        /// <summary>
        /// Raises no change notification; the value is only read by Save and SetReportParamValues.
        /// </summary>
        public string SelectedChr
        {
            get { return _selectedChr; }
            set { _selectedChr = value; }
        }

        public List<string> ChrList
        {
            get { return _chrList; }
        }

        /// <summary>
        /// Any assignment, false as well as true, switches Mode to Chr; the same holds for
        /// IsSnpList and IsAllChr.
        /// </summary>
        public bool IsChr
        {
            get { return _mode == ExportMode.Chr; }
            set
            {
                Mode = ExportMode.Chr;
            }
        }

        public bool IsSnpList
        {
            get { return _mode == ExportMode.SnpList; }
            set
            {
                Mode = ExportMode.SnpList;
            }
        }

        public bool IsAllChr
        {
            get { return _mode == ExportMode.AllChr; }
            set
            {
                Mode = ExportMode.AllChr;
            }
        }

        public string SnpList
        {
            get { return _snpList; }
            set
            {
                if (_snpList == value)
                    return;
                _snpList = value;
                OnPropertyChanged("SnpList");
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName == value)
                    return;
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public bool ChkRegion
        {
            get { return _chkRegion; }
            set
            {
                if (_chkRegion == value)
                    return;
                _chkRegion = value;
                OnPropertyChanged("ChkRegion");
            }
        }

        public string RegionStart
        {
            get { return _regionStartPosition; }
            set
            {
                if (_regionStartPosition == value)
                    return;
                _regionStartPosition = value;
                OnPropertyChanged("RegionStart");
            }
        }

        public string RegionEnd
        {
            get { return _regionEndPosition; }
            set
            {
                if (_regionEndPosition == value)
                    return;
                _regionEndPosition = value;
                OnPropertyChanged("RegionEnd");
            }
        }

        public bool FilePerChp
        {
            get { return _filePerChp; }
            set
            {
                if (_filePerChp == value)
                    return;
                _filePerChp = value;
                OnPropertyChanged("FilePerChp");
            }
        }

        public bool FilePerChr
        {
            // Reading this property while in Chr mode clears the stored flag. Because the Mode
            // setter notifies FilePerChr, a bound view reading it after a switch to Chr leaves
            // _filePerChr false.
            get { if (_mode == ExportMode.Chr) _filePerChr = false; return _filePerChr; }
            set
            {
                if (_filePerChr == value)
                    return;
                _filePerChr = value;
                OnPropertyChanged("FilePerChr");
            }
        }

        public bool CanCombineChrs
        {
             // False only in Chr mode, so chromosomes can be combined in the AllChr and SnpList
             // modes.
             get { return (_mode == ExportMode.Chr) ? false : true; }
             private set
             {
                 if (_canCombineChrs == value)
                     return;
                 _canCombineChrs = (_mode == ExportMode.Chr) ? false : true;
                 OnPropertyChanged("CanCombineChrs");

             }
        }

        public string GenotypeOutputFolder
        {
            get
            {
                return _outputPath;
            }
            set
            {
                if (_outputPath == value)
                    return;
                _outputPath = value;
                OnPropertyChanged("GenotypeOutputFolder");
            }
        }

        /// <summary>
        /// Shows only the file name, while _annotationFile keeps the value given to the constructor
        /// for reading and for the report parameter.
        /// </summary>
        public string AnnotationFile
        {
            get
            {
                return Path.GetFileName(_annotationFile);
            }
        }

        public string ArrayType
        {
            get
            {
                return _arrayType;
            }
            set
            {
                if (_arrayType == value)
                    return;
                _arrayType = value;
                OnPropertyChanged("ArrayType");
            }
        }

        #endregion properties

        #region constructor

        /// <summary>
        /// The result of LoadChromosomeList is not checked, so an unreadable annotation file leaves
        /// ChrList empty instead of failing construction. FilePerChp starts as true and goes
        /// through its setter, so it raises a change notification.
        /// </summary>
        public GenotypeReportDlgViewModel(string arrayType, string annotationFile, string libraryPath, string outputPath,
            IMessageBoxService messageService,  IIxmelorAnalysisOpenFileServiceAddSourceDialog openFileDialog, IIxmelorAnalysisSelectLocationService saveFolderDialog, Dictionary<string, List<KeyValuePair<string, string>>> paramValues, int rowCount)
        {
            _arrayType = arrayType;
            _libraryPath = libraryPath;
            _messageService = messageService;
            _openFileDialog = openFileDialog;
            _saveFolderDialog = saveFolderDialog;
            _annotationFile = annotationFile;

            _paramValues = paramValues;

            _outputPath = outputPath;

            LoadChromosomeList(_annotationFile);

            FilePerChp = true;
        }
        #endregion constructor

        #region public methods

        /// <summary>
        /// Opens a new folder dialog from the service, starting at the current output path. It
        /// returns false if nothing was chosen or if the chosen folder fails OutputPathOk, and in
        /// the second case it shows the problem.
        /// </summary>
        public bool SelectOutputPath()
        {
            IIxmelorAnalysisSelectLocationService folderDialog = _saveFolderDialog.New();

            folderDialog.InitialDirectory = _outputPath;
            folderDialog.SpecialFolders = new List<string> { _outputPath };

            folderDialog.WindowTitle = "Select Output Path for the Genotype Export Report";
            folderDialog.ShowEnableOtherLocations = false;
            folderDialog.EnableInputBox = false;
            folderDialog.ShowModalDialog(null);

            if (string.IsNullOrEmpty(folderDialog.FileName))
                return false;

            List<string> errorList = new List<string> ();
            if (OutputPathOk(folderDialog.FileName, ref errorList) == true)
            {
                GenotypeOutputFolder = folderDialog.FileName;
                _outputPath = folderDialog.FileName;
                return true;
            }

            // OutputPathOk adds exactly one message whenever it returns false, so errorList[0]
            // always exists here.
            _messageService.ShowError(string.Format("The following issue was detected with the selected output folder\n\r{0}", errorList[0]));
            return false;
        }

        /// <summary>
        /// Lets the user pick one .txt file as the SNP list, starting in the user's Personal
        /// folder, or in the library path when that folder does not exist.
        /// </summary>
        public bool SelectSnpList()
        {
            string ext = "Text File (*.txt)";

            IIxmelorAnalysisOpenFileServiceAddSourceDialog dlg = _openFileDialog.New();
            dlg.AddExtension("Text File (*.txt)", new string[] { ".txt" });
            dlg.Multiselect = false;
            dlg.DefaultFilter = ext;
            dlg.CurrentSelectedFilter = ext;
            dlg.ArrayTypeFilter = null;
            dlg.ShowEnableOtherLocations = false;
            if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal)))
            {
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                dlg.InitialDirectory = _libraryPath;
            }
            

            // Appends to whatever title the new dialog already carries.
            dlg.WindowTitle += ":  Select SNP List";
            var initialDirectories = new List<string>();
            if (!string.IsNullOrWhiteSpace(_libraryPath))
            {
                initialDirectories.Add(_libraryPath);
            }

            bool? result = dlg.ShowModalDialog(initialDirectories);

            // A file is accepted only when the dialog returned true and reported at least one file
            // name; otherwise the current SNP list is kept.
            if (result == true && dlg.FileNames != null && dlg.FileNames.Length > 0 && dlg.FileName != null)
            {
                SnpList = dlg.FileName;
                _snpList = dlg.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every check adds to one error list rather than stopping at the first failure, so the
        /// user sees all problems together. Parameters are written only when the list stays empty,
        /// so a failed Save leaves the shared dictionary and GenotypeOutputFolder unchanged.
        /// </summary>
        public bool Save()
        {
            List<string> errorList = new List<string>();
            // The return value is not needed because any failure is recorded in errorList.
            OutputPathOk(_outputPath, ref errorList);
            VerifyFileName(ref errorList);

            if (_mode == ExportMode.SnpList)
            {
                if (string.IsNullOrEmpty(_snpList))
                    errorList.Add("Please select a SNP List");

                else if (!File.Exists(_snpList))
                    errorList.Add(string.Format("The SNP List {0} could not be found.  Please select a different SNP List", _snpList));
            }

           // The chromosome choice and the region are checked only in Chr mode, and the region
           // only when ChkRegion is set.
           if (_mode == ExportMode.Chr)
           {
                if (string.IsNullOrEmpty(_selectedChr))
                    errorList.Add("Please select a chromosome to export");

                if (_chkRegion == true)
                {
                    if (string.IsNullOrEmpty(_regionStartPosition) || string.IsNullOrEmpty(_regionEndPosition))
                    {
                        errorList.Add("Please enter a start and stop position for the region");
                    }
                    else
                    {
                        double start = -1;
                        double stop = -1;
                        bool valueWarning = false;
                        // double.TryParse uses the current culture, so the decimal separator the
                        // user types must match that culture.
                        if (!double.TryParse(_regionStartPosition, out start))
                        {
                            errorList.Add("Please enter a number for the region start position");
                            valueWarning = true;
                        }
                        if (!double.TryParse(_regionEndPosition, out stop))
                        {
                            errorList.Add("Please enter a number for the region end position");
                            valueWarning = true;
                        }

                        if (valueWarning == false)
                        {
                            // With start 100 and stop 50, or with both equal, this fails; start 0
                            // and stop 1 pass. Negative values also fail.
                            if (start < 0 || stop < 0 || stop <= start)
                            {
                                errorList.Add("The value(s) entered for the start and stop positions are not valid. The values must be zero or greater.  Also, the value of the start position must be less than that of the stop position.");
                            }
                        }
                    }
                }
            }

           if (errorList.Count > 0)
           {
               string error = string.Format("The following issue(s) were detected when reviewing your selections for the Genotype Export report: \n\n{0}", string.Join("\n", errorList));
               _messageService.ShowError(error);
               return false;
           }

            SetReportParamValues();
            return true;
        }
        #endregion public methods
            
        #region private methods

        /// <summary>
        /// Reports a missing name, a name whose report prefix already exists in the output folder,
        /// or invalid characters. A conflict found by the prefix check returns before the character
        /// check runs.
        /// </summary>
        private void VerifyFileName(ref List<string> errorList)
        {
            if (string.IsNullOrEmpty(_fileName))
            {
                errorList.Add("Please select a name for the Genotype Export report.");
                return;
            }

            // A missing folder yields no files, so the prefix check passes; OutputPathOk reports
            // that case separately.
            string[] files = Directory.Exists(_outputPath) ? Directory.GetFiles(_outputPath) : new string[0];
            string name;
            // The extension test ignores case, so both geno.txt and geno.TXT give the prefix
            // geno_, while geno gives geno_ too.
            if (Path.GetExtension(_fileName).ToLower() == ".txt")
                name = Path.GetFileNameWithoutExtension(_fileName) + "_";

            else
                name = _fileName + "_";

            string pathToCheck = Path.Combine(_outputPath, name);
            for (int i = 0; i < files.Length; i++)
            {
                // For the name geno, an existing file such as geno_chr1.txt in the output folder
                // matches the combined path prefix and blocks the save.
                if (files[i].StartsWith(pathToCheck))
                {
                    errorList.Add(string.Format("Files with the prefix {0} exist in the folder {1}.  Please select a different file name or output folder", _fileName, _outputPath));
                    return;
                }
            }

            IxmelorValidCharCheck affxValidCharCheck = new IxmelorValidCharCheck();
            if (!affxValidCharCheck.CheckValidAndWideCharacters(_fileName))
            {
                errorList.Add(string.Format("The file {0} includes characters that are not valid for analysis.  Please select a different name. See {1}", _fileName,
                    "http://www.vendor.example/developer/invalid_characters.html"));
            }
        }

        /// <summary>
        /// Builds the parameter list in this order: AnnotationFile, Chromosome, then StartPos and
        /// StopPos if present, SnpList, FilePerChp and FilePerChr. It stores the list in the shared
        /// dictionary and then fixes the output file name.
        /// </summary>
        private void SetReportParamValues()
        {
            List<KeyValuePair<string, string>> reportParams = new List<KeyValuePair<string, string>>();
            
            // Path.Combine returns _annotationFile unchanged when it is already a rooted path, so
            // a full path is not prefixed twice.
            KeyValuePair<string, string> param = new KeyValuePair<string,string> ("AnnotationFile", Path.Combine(_libraryPath, _annotationFile));
            reportParams.Add(param);

            // The SNP list mode also sends Chromosome as All; the file itself is passed separately
            // as SnpList.
            if (_mode == ExportMode.AllChr || _mode == ExportMode.SnpList)
            {
                param = new KeyValuePair<string, string>("Chromosome", "All");
                reportParams.Add(param);
            }

           else
           {
               param = new KeyValuePair<string, string>("Chromosome", _selectedChr);
               reportParams.Add(param);

               if (_chkRegion == true)
               {
                   param = new KeyValuePair<string, string>("StartPos", _regionStartPosition);
                   reportParams.Add(param);

                   param = new KeyValuePair<string, string>("StopPos", _regionEndPosition);
                   reportParams.Add(param);
               }
           }

           if (_mode == ExportMode.SnpList)
           {
               param = new KeyValuePair<string, string>("SnpList", _snpList);
               reportParams.Add(param);
           }

           string chkValue = "true";
           // Only flags that are set are written, with the value true; a flag that is not set is
           // simply absent from the list.
           if (_filePerChp)
           {
               param = new KeyValuePair<string, string>("FilePerChp", chkValue);
               reportParams.Add(param);
           }
           // Reads the field, not the property, so the Chr-mode clearing applies only if the
           // FilePerChr property was read after the mode changed.
           if (_filePerChr)
           {
               param = new KeyValuePair<string, string>("FilePerChr", chkValue);
               reportParams.Add(param);
           }

            // Dictionary.Add throws if GenotypeReport is already present, so the same dictionary
            // can take only one successful Save.
            _paramValues.Add("GenotypeReport", reportParams);

            // The ".txt" match ignores case, as in VerifyFileName, and the extension is written
            // as ".txt", so "a.TXT" becomes "a.txt" and the report writes the checked "a_" prefix.
            if (Path.GetExtension(_fileName).ToLower() != ".txt")
            {
                _fileName += ".txt";
            }
            else
            {
                _fileName = Path.ChangeExtension(_fileName, ".txt");
            }
            // For the folder out and the name geno, the file name becomes geno.txt and
            // GenotypeOutputFolder becomes out\geno.txt, a file path instead of a folder.
            GenotypeOutputFolder = Path.Combine(GenotypeOutputFolder, _fileName);
        }

        /// <summary>
        /// Checks, in order, that the path is not empty, that the folder exists and that the user
        /// has read and write access, and records only the first failure.
        /// </summary>
        private bool OutputPathOk(string path, ref List<string> errorList)
        {
            string error = string.Empty;

            if (string.IsNullOrEmpty(path))
                error = "Please select an output path for the genotype report.";

            else if (!Directory.Exists(path))
                error = string.Format("The output path {0} could not be found.", path);

            else if (!UtilitiesHelper.AddUserDirectoryReadWriteOnlyAccess(path))
                error = string.Format("The logged in user does not have access to the folder {0}.  Please select a different output path.", path);

            if (string.IsNullOrEmpty(error))
                return true;

            errorList.Add(error);
            return false;
        }

        /// <summary>
        /// Reads the Chromosome table and finds the columns named exactly key and shortname. It
        /// returns false if either column is missing or if reading throws; rows added before an
        /// exception stay in both lists.
        /// </summary>
        private bool LoadChromosomeList(string annotationFile)
        {
            AnnotationReader reader = null;

            int keyIndex = -1;
            int shortidx = -1;
            try
            {
                reader = new AnnotationReader(annotationFile, "Chromosome");

                for (int i = 0; i < reader.Columns.Length; i++)
                {
                    if (reader.Columns[i] == "key")
                        keyIndex = i;
                    else if (reader.Columns[i] == "shortname")
                        shortidx = i;

                }

                if (keyIndex == -1 || shortidx == -1)
                    return false;

                while (reader.MoveNext())
                {
                    string key = reader.Current[keyIndex].ToString();
                    string shortname = reader.Current[shortidx].ToString();

                    // Skips blank short names and any name beginning with MT, so those never
                    // appear in ChrList.
                    if(string.IsNullOrEmpty(shortname) || string.IsNullOrWhiteSpace(shortname) || shortname.StartsWith("MT"))
                        continue;

                    KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(key.Trim(), shortname.Trim());
                    _kvpChrList.Add(kvp);
                    _chrList.Add(shortname.Trim());
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }

            finally
            {
                // The reader is disposed on every path, which closes its SQLite connection.
                if (reader != null)
                    reader.Dispose();
                reader = null;
            }
        }

        #endregion private methods
    }
}
