/*
 * Presents QC results by loading QC configuration files from the library folder and the
 * user-settings folder, grouping them by array type, and exposing the current array type and QC
 * metric to a view it builds itself and to a results table view model. Changing the array type
 * picks a default metric, and changing the metric saves it as the last one used for that type
 * through QCSettingIO, so later reloads and analysis events can restore it. Event-aggregator
 * notifications for a new QC result, a library path change or a configuration change rebuild the
 * file list and, in some paths, reload the table's files. Visibility flags are read from the
 * system configuration before the first reload, because report scripts are only read when the
 * generate-reports flag is on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.Common.Data.Configurations;
using Microsoft.Practices.Prism.Events;
using Unity;
using Utilities;

using Zensaro.WorkflowFramework;

namespace Zensaro.AnalysisApplication.QCResults
{
    /// <summary>
    /// Also serves as the workflow tab's view model: IsBusy, Message, Closing and View are what the
    /// host reads, and disposal detaches it from the event aggregator.
    /// </summary>
    class QCResultsViewModel2 : ViewModelBase, IViewModel, IDisposable
    {
        private IEventAggregator _eventAggregator;
        private readonly IUnityContainer _container;
        private readonly IMessageBoxService _messageBox;
        private readonly Core.Common.ILogger _logger;
        private readonly QCResultsView2 _view;
        /// <summary>
        /// Every QC config file parsed without an exception, from both folders; cleared and
        /// refilled on each reload, and the source of ArrayTypes and QCMetrics.
        /// </summary>
        private readonly List<QCConfigFile> _qcFiles = new List<QCConfigFile>();
        /// <summary>
        /// Key is the full file path, value is the display text: file name, a colon, then one
        /// tab-indented line per invalid operator.
        /// </summary>
        private List<KeyValuePair<string, string>> _invalidQCFiles = new List<KeyValuePair<string, string>>();
        private IIxmelorTransmiss _transmiss;
        /// <summary>
        /// Set by OnQCResultChanged so that the next configuration-change event is swallowed once
        /// instead of triggering a second rebuild.
        /// </summary>
        private bool invokedFromDashboard;
        private bool _invalidQCFilesMessageShown = false;
        /// <summary>
        /// Together with _invalidQCFilesMessageShown, this keeps the invalid-threshold warning off
        /// the constructor's reload and limits it to one showing until the library path changes.
        /// </summary>
        private bool _firstReoloadCall = true;
        /// <summary>
        /// Static, so every instance shares these flags; SetVisibilityOfControls overwrites them
        /// each time a view model is built.
        /// </summary>
        private static bool _generateReportsIsVisible = false;
        public static  bool _viewInBrowserIsVisible = false;
        /// <summary>
        /// Extension matched against files in the library folder only; the user-settings folder
        /// always uses "qcconfig".
        /// </summary>
        string qcExt = string.Empty;

        /// <summary>
        /// Passed by ref to each QCConfigFile constructor and handed to the table view model, so
        /// both work on the same dictionary.
        /// </summary>
        public Dictionary<string, KeyValuePair<string, ActionType>> thresholdActions = new Dictionary<string, KeyValuePair<string, ActionType>>();

        /// <summary>
        /// Reads the shared static flag that SetVisibilityOfControls sets, so the value is the same
        /// for all instances.
        /// </summary>
        public static bool GenerateReportsBtnIsVisible
        {
            get
            {
                return _generateReportsIsVisible;
            }
            private set
            {

            }
        }

        public static bool ViewInBrowserBtnIsVisible
        {
            get
            {
                return _viewInBrowserIsVisible;
            }
            private set
            {

            }
        }

        #region Command Implementations

        /// <summary>
        /// Bound to the create-settings button; runs OnCreateNewQCMetric.
        /// </summary>
        public ICommand CreateNewQCMetricCommand { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters here: the extension and visibility flags must exist before the first
        /// reload, and Table is created after it, so that reload sees a null Table and restores no
        /// rows.
        /// </summary>
        public QCResultsViewModel2(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _container = container;
            _eventAggregator = eventAggregator;
            _logger = DIContainer.Resolve<Core.Common.ILogger>(IxmelorResource.TextLoggerKey);
            _view = new QCResultsView2();

            _messageBox = _container.Resolve<IMessageBoxService>();
            _transmiss = _container.Resolve<IIxmelorTransmiss>();

            // Get the configuration extension
            qcExt = UtilitiesHelper.GetQCConfigExt(_transmiss.SystemConfigurationFullName);
            // Matching in AddQCFiles uses EndsWith on the extension, so this fallback matches
            // files such as "run.awqcConfig" regardless of case.
            if (string.IsNullOrEmpty(qcExt))
            {
                qcExt = "awqcConfig";
            }

            // The flags are set before the reload, which reads the report scripts only when shown.
            SetVisibilityOfControls();

            // Passing null means no newly created file is to be selected; as the first call it
            // also leaves the invalid-threshold warning unshown.
            ReloadArrayTypesAndQCMetrics(null);

            #region Button Command

            CreateNewQCMetricCommand = new GenericCommand(OnCreateNewQCMetric);

            #endregion

            // The table receives the ViewProperty holders for array type, metric and report
            // scripts rather than their current values, plus the shared thresholdActions
            // dictionary.
            Table = new QCResultTableViewModel(_currentArrayType, _currentQCMetric, _reportScriptsCollection,
                _messageBox,
                _container.Resolve<IIxmelorAnalysisOpenFileServiceAddSourceDialog>(),
                _container.Resolve<IIxmelorSaveFileDialogService>(),
                _container.Resolve<IIxmelorAnalysisSelectLocationService>(),
                _container.Resolve<ISystemConfigurationInfo>(),
                DIContainer.Resolve<IProgressBarManager>(IxmelorResource.ProgressView),
                _logger,
                _container,
                thresholdActions);

            #region Register Event

            // The third argument keeps a strong reference to this subscriber, so the aggregator
            // holds this instance until OnDispose unsubscribes.
            _eventAggregator.GetEvent<QCResultChangedEvent>().Subscribe(OnQCResultChanged, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<LibraryPathChangedEvent>().Subscribe(OnLibraryPathChanged, ThreadOption.UIThread, true);
            _eventAggregator.GetEvent<QCConfigurationFileChangeEvent>().Subscribe(OnQCConfigurationFileChanged, ThreadOption.UIThread, true);
            _view.DataContext = this;

            _transmiss = _container.Resolve<IIxmelorTransmiss>();
            #endregion
        }

        #endregion

        /// <summary>
        /// Each option is hidden only when its value is exactly "false"; a missing value, an empty
        /// one or "False" with a capital letter all leave the option visible.
        /// </summary>
        private void SetVisibilityOfControls()
        {
            string configValue = UtilitiesHelper.GetConfigValueByKey(_transmiss.SystemConfigurationFullName, IxmelorResource.ConfigCreateQCConfig);
            if (!string.IsNullOrEmpty(configValue) && configValue == "false")
            {
                _view.BtnCreateQCSettings.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                _view.BtnCreateQCSettings.Visibility = System.Windows.Visibility.Visible;
            }

            configValue = UtilitiesHelper.GetConfigValueByKey(_transmiss.SystemConfigurationFullName, IxmelorResource.ConfigShowGenerateReports);
            if (!string.IsNullOrEmpty(configValue) && configValue == "false")
            {
                _generateReportsIsVisible = false;
            }
            else
            {
                _generateReportsIsVisible = true;
            }

            configValue = UtilitiesHelper.GetConfigValueByKey(_transmiss.SystemConfigurationFullName, IxmelorResource.ConfigShowViewInBrowser);
            if (!string.IsNullOrEmpty(configValue) && configValue == "false")
            {
                _viewInBrowserIsVisible = false;
            }
            else
            {
                _viewInBrowserIsVisible = true;
            }
        }

        /// <summary>
        /// The first configuration change after a dashboard-driven QC result is skipped and the
        /// flag reset; later ones rebuild the lists.
        /// </summary>
        private void OnQCConfigurationFileChanged(TransferEventArgs args)
        {
            if (invokedFromDashboard)
            {
                invokedFromDashboard = false;
                return;
            }

            if (args != null && (TransferType.ConfigurationsWereChanged == args.TransType))
            {
                // With an empty table a full reload is enough; otherwise the update keeps the
                // current array type, metric path and table rows.
                if (Table.Count < 1)
                {
                    ReloadArrayTypesAndQCMetrics(null);
                    return;
                }
                UpdateArrayTypesAndQCMetrics(CurrentArrayType, CurrentQCMetric == null ? null : CurrentQCMetric.FilePath);               
            }
        }

        /// <summary>
        /// Rebuilds the lists, asks ChASQCMetrics for the result files and QC config name that
        /// apply on the analysis' submit date, selects the analysis' array type and a metric, then
        /// loads those files into the table. The submit date comes from the workflow input
        /// parameters when present, else from the module info.
        /// </summary>
        private void OnQCResultChanged(IAnalysisInfo analysisInfo)
        {
            invokedFromDashboard = true;

            ReloadArrayTypesAndQCMetrics(null);

            _transmiss = _container.Resolve<IIxmelorTransmiss>();

            IChASQCMetrics chAsqcMetrics = new ChASQCMetrics();


            List<string> qcFiles = new List<string>();

            string qcConfigFileName = null;
            chAsqcMetrics.GetChASQCConfig(_transmiss.AWConfigurationFullName,
                analysisInfo.ModuleInfo.WorkflowInputParameters == null
                    ? analysisInfo.ModuleInfo.SubmitDate
                    : analysisInfo.ModuleInfo.WorkflowInputParameters.SubmitDate, ref qcFiles, ref qcConfigFileName);

            // Setting the array type runs SetToDefaultQCMetric, which may already choose a metric;
            // the lines below then replace that choice.
            CurrentArrayType = analysisInfo.ModuleInfo.ArrayType;

            string qcMetrixFile = "";

            // A last-used record for this array type wins over the configured name; its path
            // replaces qcConfigFileName only when the file still exists, and the metric match here
            // is on the exact full path.
            if (GetLastUsedQCMetricFile(CurrentArrayType, ref qcMetrixFile))
            {
                if (File.Exists(qcMetrixFile))
                {
                    qcConfigFileName = qcMetrixFile;
                }
                CurrentQCMetric = QCMetrics.FirstOrDefault(q => q.FilePath == qcMetrixFile);
            }
            else if (!string.IsNullOrEmpty(qcConfigFileName))
            {
                CurrentQCMetric = QCMetrics.FirstOrDefault(qc => Path.GetFileName(qc.FilePath).Equals(qcConfigFileName, StringComparison.OrdinalIgnoreCase));
            }


            // When the last-used path matched no loaded metric, falls back to matching the
            // configured file name, ignoring case.
            if (CurrentQCMetric == null && !string.IsNullOrEmpty(qcConfigFileName))
            {
                CurrentQCMetric = QCMetrics.FirstOrDefault(qc => Path.GetFileName(qc.FilePath).Equals(qcConfigFileName, StringComparison.OrdinalIgnoreCase));
            }


            // With no metric the table is not loaded; qcConfigFileName may be null here, giving a
            // warning with an empty file name.
            if (CurrentQCMetric == null)
            {
                _messageBox.New().ShowWarning(string.Format(ConstResource.CouldNotFindFile, qcConfigFileName));
                return;
            }

            Table.LoadFiles(qcFiles);

        }

        private void OnLibraryPathChanged(string newLibraryPath)
        {
            _firstReoloadCall = true;
            _invalidQCFilesMessageShown = false;
            ReloadArrayTypesAndQCMetrics(null);
        }

        /// <summary>
        /// Like ReloadArrayTypesAndQCMetrics but always keeps the table's rows, never shows the
        /// invalid-threshold warning, and tries to restore the given array type and metric path.
        /// </summary>
        private void UpdateArrayTypesAndQCMetrics(string arrayType, string metricFile)
        {
            string[] oldFiles = null;

            if (Table != null)
            {
                oldFiles = Table.Rows.Select(r=>r.FilePath).ToArray();
            }

            // Clearing the metric first and then the type leaves both null; the type setter then
            // finds an empty QCMetrics list, so no metric is saved as last used.
            CurrentQCMetric = null;
            CurrentArrayType = null;

            _transmiss = _container.Resolve<IIxmelorTransmiss>();
            _qcFiles.Clear();
            _invalidQCFiles.Clear();
            // A missing or unreadable directory is ignored, as in ReloadArrayTypesAndQCMetrics.
            try
            {
                AddQCFiles(_transmiss.LibraryPath);
                AddQCFiles(Path.GetDirectoryName(_transmiss.AWUserSettingFullName));
            }
            catch
            {
            }
            GetReportScriptCollection();
            OnPropertyChanged("ArrayTypes", "QCMetrics");

            // Restores the requested type, else the first known type; the metric chosen by the
            // type setter is then replaced by a case-insensitive path match, which yields null
            // when metricFile is null or matches nothing.
            if (CurrentArrayType == null)
            {
                if (! string.IsNullOrWhiteSpace(arrayType ))
                {
                    CurrentArrayType = arrayType;
                }
                else
                {
                    CurrentArrayType = ArrayTypes.FirstOrDefault();
                }
                CurrentQCMetric = QCMetrics.FirstOrDefault(m=>m.FilePath.Equals(metricFile, StringComparison.OrdinalIgnoreCase));
            }

            // Reloading the previous file paths rebuilds the rows against the newly selected
            // metric.
            if (oldFiles != null)
            {
                Table.LoadFiles(oldFiles);
            }
        }

        /// <summary>
        /// Reads report scripts from the library folder only when the generate-reports flag is on;
        /// when it is off the collection keeps whatever value it had.
        /// </summary>
        void GetReportScriptCollection()
        {
            List<ReportScript> scripts = new List<ReportScript>();

            if (!_generateReportsIsVisible)
                return;

            IConfigurationAccess config = ConfigurationAccess.GetConfigurationInstance(_transmiss.SystemConfigurationFullName, false);
            string filterExtn = string.Empty;

            // The extension comes from the system configuration; if reading it throws,
            // ".ReportScript" is used. For example a configured value "rs" gives the filter
            // "*.rs".
            try
            {
                filterExtn = "*." + config.GetValue("ixmelor.workflowreportscript.extension");
            }
            catch
            {
                filterExtn = "*.ReportScript";
            }

            // A missing library folder gives no scripts, as it gives no QC settings.
            if (!Directory.Exists(_transmiss.LibraryPath))
            {
                _reportScriptsCollection.Value = scripts.ToArray();
                return;
            }

            Directory.GetFiles(_transmiss.LibraryPath, filterExtn);
            // Each matching file is parsed; a file whose ReportScript constructor throws is left
            // out and the rest are kept.
            foreach (string item in Directory.GetFiles(_transmiss.LibraryPath, filterExtn))
            {
                try
                {
                    ReportScript qsc = new ReportScript(item);
                    scripts.Add(qsc);
                }
                catch (Exception e)
                {
                    string msg = e.Message;
                }
            }

            _reportScriptsCollection.Value = scripts.ToArray();
        }

        /// <summary>
        /// A non-null name means a QC file was just created: only then are the table rows captured
        /// and restored, and the new file selected. With null the table rows are not reloaded.
        /// </summary>
        private void ReloadArrayTypesAndQCMetrics(string newQCMetricFileName)
        {
            string[] oldFiles = null;

            if (Table != null && newQCMetricFileName != null)
            {
                oldFiles = Table.Rows.Select(r=>r.FilePath).ToArray();
            }

            CurrentQCMetric = null;
            CurrentArrayType = null;

            // The transmiss object is resolved again so the folder paths reflect the current
            // settings, for example after a library path change.
            _transmiss = _container.Resolve<IIxmelorTransmiss>();
            _qcFiles.Clear();
            _invalidQCFiles.Clear();
            try
            {
                AddQCFiles(_transmiss.LibraryPath);
                AddQCFiles(Path.GetDirectoryName(_transmiss.AWUserSettingFullName));
            }
            catch
            {
            }

            // Skipped on the very first reload; afterwards shown once, until OnLibraryPathChanged
            // resets both flags.
            if (!_firstReoloadCall && !_invalidQCFilesMessageShown)
            {
                _invalidQCFilesMessageShown = true;
                ShowInvalidThresholdMessage();
            }
            _firstReoloadCall = false;

            GetReportScriptCollection();
            OnPropertyChanged("ArrayTypes", "QCMetrics");
            // The new file is found by exact, case-sensitive FileName; its array type is selected
            // first so that QCMetrics contains it.
            if (newQCMetricFileName != null)
            {
                QCConfigFile newQC = _qcFiles.FirstOrDefault(qc => qc.FileName.Equals(newQCMetricFileName));
                if (newQC != null)
                {
                    CurrentArrayType = newQC.ArrayType;
                    CurrentQCMetric = QCMetrics.FirstOrDefault(qc => qc.FileName.Equals(newQCMetricFileName));
                }
            }
            // With nothing selected, the most recently saved QC setting picks the array type,
            // matched ignoring case, else the first type; with no saved setting the type stays
            // null. Read exceptions are not caught here, but the reader is still disposed.
            if (CurrentArrayType == null)
            {
                QCSettingIO qcSettingIO = new QCSettingIO()
                {
                    ConfigurationFile = _transmiss.QCSettingsFilePath
                };
                try
                {
                    Common.Data.Configurations.QcSetting setting = qcSettingIO.GetLatestQCSettingData();
                    if (setting != null)
                    {
                        String arrayType = ArrayTypes.FirstOrDefault(a => a.Equals(setting.ArrayType,StringComparison.OrdinalIgnoreCase));
                        if (!string.IsNullOrWhiteSpace(arrayType ))
                        {
                            CurrentArrayType = arrayType;
                        }
                        else
                        {
                            CurrentArrayType = ArrayTypes.FirstOrDefault();
                        }
                    }
                }
                finally
                {
                    qcSettingIO.Dispose();
                }
            }
            if (oldFiles != null)
            {
                Table.LoadFiles(oldFiles);
            }
        }


        /// <summary>
        /// Scans one folder and adds every file whose extension ends with the chosen extension,
        /// ignoring case. The library folder is recognised by an exact, case-sensitive path
        /// comparison. Directory.GetFiles throws for a missing folder, and callers catch it; a file
        /// whose QCConfigFile constructor throws is skipped.
        /// </summary>
        private void AddQCFiles(string path)
        {
            string extn = string.Empty;
            if (path.Equals(_transmiss.LibraryPath))
            {
                extn = qcExt;
            }
            else
            {
                extn = "qcconfig";
            }
            foreach (string fileName in Directory.GetFiles(path))
            {
                string ext = Path.GetExtension(fileName);
                if (ext != null && ext.EndsWith(extn, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        QCConfigFile config = new QCConfigFile(fileName, ref thresholdActions);
                        _qcFiles.Add(config);
                        if (config.InvalidOperators.Count > 0)
                        {
                            string invalidOps = Path.GetFileName(config.FileName);
                            invalidOps += ":";
                            for (int i = 0; i < config.InvalidOperators.Count; i++)
                            {
                                // Operator names are rewritten for display in place on the
                                // config's list; each entry gets at most one of the two rewrites.
                                if (config.InvalidOperators[i].Contains("StartsWith"))
                                {
                                    config.InvalidOperators[i] = config.InvalidOperators[i].Replace("StartsWith", "Starts With");
                                }
                                else if (config.InvalidOperators[i].Contains("EndsWith"))
                                {
                                    config.InvalidOperators[i] = config.InvalidOperators[i].Replace("EndsWith", "Ends With");
                                }
                                // For example a file "a.qcconfig" with one invalid "StartsWith"
                                // entry yields "a.qcconfig:" followed by a newline, a tab and the
                                // entry with "Starts With".
                                invalidOps = invalidOps + "\n\t" + config.InvalidOperators[i];
                            }
                            _invalidQCFiles.Add(new KeyValuePair<string, string>(fileName, invalidOps));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Lists only the invalid files not already stored under "InvalidThreshold" in the
        /// user-settings folder. Answering anything other than Yes stores the files just shown, so
        /// they are not listed again; Yes keeps them listed next time.
        /// </summary>
        public void ShowInvalidThresholdMessage()
        {
            string dir = Path.GetDirectoryName(_transmiss.AWUserSettingFullName);
            List<string> alreadySeen = StoredInformationFile.GetStoredItemsForKey(dir, "InvalidThreshold");
            List<string> currentlySeen = new List<string>();
            StringBuilder sb = new StringBuilder();
            foreach (var pair in _invalidQCFiles)
            {
                if (!alreadySeen.Contains(pair.Key))
                {
                    sb.Append("\n" + pair.Value);
                    currentlySeen.Add(pair.Key);
                }
            }

            if (sb.Length > 0)
            {
                sb.Append("\n\n If you would like to continue seeing this warning message when the QC Result tab is selected, press ‘Yes’.  Otherwise, press ‘No’.");
                _messageBox.ShowYesNo(ConstResource.InvalidThresholds + "\n" + sb.ToString(),CustomDialogIcons.Warning);
                if (_messageBox.DialogState != DialogState.Yes)
                {
                    if (currentlySeen.Count > 0)
                    {
                        StoredInformationFile.AddItemsToStoredFile(dir, "InvalidThreshold", currentlySeen);
                    }
                }
            }
        }


        #region View Properties

        public QCResultTableViewModel Table { get; private set; }

        private ViewProperty<string> _currentArrayType = new ViewProperty<string>();
        /// <summary>
        /// The setter returns early on an equal value, raises QCMetrics as well because that list
        /// is filtered by this value, then chooses a metric for the new type.
        /// </summary>
        public string CurrentArrayType
        {
            get { return _currentArrayType.Value; }
            set
            {
                if (_currentArrayType.Value == value) return;

                _currentArrayType.Value = value;

                OnPropertyChanged("CurrentArrayType", "QCMetrics");

                SetToDefaultQCMetric();
            }
        }

        /// <summary>
        /// Picks the last-used file for the type by path ignoring case, else the metric flagged
        /// Default, else the first in QCMetrics. Because QCMetrics orders Default first, the last
        /// fallback still prefers a default when the last-used file is gone. A null or empty type
        /// gives an empty list and a null metric.
        /// </summary>
        private void SetToDefaultQCMetric()
        {
            string qcMetrixFile = "";


            if (GetLastUsedQCMetricFile(CurrentArrayType, ref qcMetrixFile))
            {
                CurrentQCMetric = QCMetrics.FirstOrDefault(q => q.FilePath.Equals(qcMetrixFile, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                CurrentQCMetric = QCMetrics.FirstOrDefault(qc => qc.Default == true);
            }

            if (CurrentQCMetric == null)
            {
                CurrentQCMetric = QCMetrics.FirstOrDefault();
            }
        }

        /// <summary>
        /// Only with an array type selected; the dialog receives the current type's metrics and the
        /// current metric, and a true result reloads and selects the file it created.
        /// </summary>
        private void OnCreateNewQCMetric()
        {
            if (!String.IsNullOrEmpty(CurrentArrayType))
            {
                CustomQCConfigViewModel viewModel = new CustomQCConfigViewModel(
                    QCMetrics, CurrentQCMetric, _container.Resolve<IMessageBoxService>(), _container.Resolve<IIxmelorTransmiss>());
                CustomQCConfigView dialog = new CustomQCConfigView(viewModel);
                dialog.Title = "New QC Setting";
                bool? result = dialog.ShowDialog();

                if (result == true)
                {
                    ReloadArrayTypesAndQCMetrics(viewModel.NewQCFileName);
                }
            }
        }

        /// <summary>
        /// Called from the metric setter; stores the array type, the metric's full path under the
        /// key "QCConfigurationFile" and the current UTC time, so the latest record per array type
        /// can be read back.
        /// </summary>
        private void SaveLastUsedQCMetricFile()
        {
            if (CurrentQCMetric != null)
            {
                var arrayType = CurrentArrayType;
                var metricFile = CurrentQCMetric.FilePath;
                if (!string.IsNullOrEmpty(arrayType)
                    &&
                    !string.IsNullOrEmpty(metricFile))
                {
                    IIxmelorTransmiss transmiss = _container.Resolve<IIxmelorTransmiss>();
                    QCSettingIO qcSettingIO = new QCSettingIO
                    {
                        ConfigurationFile = transmiss.QCSettingsFilePath
                    };

                    try
                    {
                        List<KeyValuePair<String, String>> parameters = new List<KeyValuePair<string, string>>();
                        parameters.Add(new KeyValuePair<string, string>("QCConfigurationFile", metricFile));
                        Common.Data.Configurations.QcSetting setting = new Common.Data.Configurations.QcSetting()
                        {
                            ArrayType = arrayType,
                            LastUsedDateTime = DateTime.UtcNow,
                            Settings = parameters
                        };
                        qcSettingIO.SetParameters(setting);
                    }
                    finally
                    {
                        qcSettingIO.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true whenever a saved setting with a non-null Settings list exists for the type;
        /// if that list has no "QCConfigurationFile" entry, the default pair gives qcMetricFile a
        /// null value while still returning true.
        /// </summary>
        private bool GetLastUsedQCMetricFile(String arrType, ref String qcMetricFile)
        {
            bool ret = false;

            _transmiss = _container.Resolve<IIxmelorTransmiss>();
            QCSettingIO qcSettingIO = new QCSettingIO
            {
                ConfigurationFile = _transmiss.QCSettingsFilePath
            };
            try
            {
                Common.Data.Configurations.QcSetting setting = qcSettingIO.GetLatestQCSettingData(arrType);
                if (setting != null && setting.Settings != null)
                {
                    KeyValuePair<String, String> configFile = setting.Settings.FirstOrDefault(s => s.Key == "QCConfigurationFile");
                    qcMetricFile = configFile.Value;
                    ret = true;
                }
            }
            finally
            {
                qcSettingIO.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Reads the first LastUsedQCMetricFile element of "&lt;arrType&gt;.qcconfig.user" in the
        /// user-settings folder. Returns true once that element exists, even without attributes; a
        /// missing file or any load error returns false. With XmlResolver set to null, external
        /// references in the XML are not resolved.
        /// </summary>
        private bool GetLastUsedQCMetricFile(String arrType, ref String qcMetricFile, ref bool isInLibrary)
        {
            bool ret = false;

            IIxmelorTransmiss transmiss = _container.Resolve<IIxmelorTransmiss>();
            string filePath = Path.Combine(Path.GetDirectoryName(transmiss.AWUserSettingFullName), String.Format("{0}.qcconfig.user", arrType));
            if (File.Exists(filePath))
            {
                try
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(filePath);
                    System.Xml.XmlNodeList parameterNodes = doc.GetElementsByTagName("LastUsedQCMetricFile");
                    if (parameterNodes != null)
                    {
                        foreach (System.Xml.XmlNode node in parameterNodes)
                        {
                            if (node.Attributes["File"] != null)
                            {
                                qcMetricFile = node.Attributes["File"].Value;
                            }
                            if (node.Attributes["IsInLibrary"] != null)
                            {
                                // The flag is true only for "true" in any letter case; any other
                                // text gives false.
                                isInLibrary = node.Attributes["IsInLibrary"].Value.ToLower() == "true";
                            }
                            ret = true;
                            break;
                        }
                    }
                }
                catch
                {
                }
            }
            return ret;
        }

        private ViewProperty<QCConfigFile> _currentQCMetric = new ViewProperty<QCConfigFile>();
        public QCConfigFile CurrentQCMetric
        {
            get
            {
                return _currentQCMetric.Value;
            }
            set
            {
                // An equal value changes nothing and saves nothing; a new non-null value with an
                // array type is written as last used every time, including when chosen
                // automatically by SetToDefaultQCMetric.
                if (_currentQCMetric.Value == value)
                {
                    return;
                }

                _currentQCMetric.Value = value;
                OnPropertyChanged("CurrentQCMetric");

                SaveLastUsedQCMetricFile();
            }
        }

        /// <summary>
        /// Distinct types in first-seen order, so types from library files come before those found
        /// only in the user-settings folder.
        /// </summary>
        public IEnumerable<String> ArrayTypes
        {
            get { return _qcFiles.Select(qc=>qc.ArrayType).Distinct(); }
        }

        /// <summary>
        /// Metrics for the current type only, ordered with Default ones first, then editable ones,
        /// then by file name; empty when no type is selected.
        /// </summary>
        public IEnumerable<QCConfigFile> QCMetrics
        {
            get
            {
                if (string.IsNullOrEmpty(CurrentArrayType)) return Enumerable.Empty<QCConfigFile>();
                return
                    _qcFiles.Where(qc => qc.ArrayType == CurrentArrayType)
                        .OrderByDescending(qc => qc.Default)
                        .ThenByDescending(qc => qc.Editable)
                        .ThenBy(qc => qc.FileName);
            }
        }

        private ViewProperty<System.Collections.Generic.IEnumerable<ReportScript>> _reportScriptsCollection = new ViewProperty<System.Collections.Generic.IEnumerable<ReportScript>>();

        /// <summary>
        /// Busy while the table is generating a report; false once the table has been disposed.
        /// </summary>
        public bool IsBusy { get { return Table == null ? false : Table.IsGeneratingReport; } }

        public string Message { get { return ConstResource.WorkflowCannotBeClosed; } }
        public void Closing() { }

        public object View { get { return _view; } }
        #endregion

        #region Dispose Method

        /// <summary>
        /// Unsubscribes the same three handlers that the constructor registered, which releases the
        /// strong references the aggregator holds, then disposes the table before the base cleanup.
        /// </summary>
        protected override void OnDispose()
        {
            if (_eventAggregator != null)
            {
                _eventAggregator.GetEvent<QCResultChangedEvent>().Unsubscribe(OnQCResultChanged);
                _eventAggregator.GetEvent<QCConfigurationFileChangeEvent>().Unsubscribe(OnQCConfigurationFileChanged);
                _eventAggregator.GetEvent<LibraryPathChangedEvent>().Unsubscribe(OnLibraryPathChanged);
                _eventAggregator = null;
            }
            if (Table != null)
            {
                Table.Dispose();
                Table = null;
            }
            base.OnDispose();
        }
        #endregion
    }
}
