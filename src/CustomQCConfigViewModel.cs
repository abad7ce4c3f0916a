/*
 * Edits the thresholds of one QC config file chosen from a list and saves them under a new file
 * name. Choosing a file rebuilds Collection with one CustomThresholdViewModel per threshold and
 * copies the file's name into NewQCFileName, while every row picks from one catalog of distinct
 * thresholds built from all files. Save validates the rows and the name, rejects names already
 * used in the library folder, asks before overwriting in the user-settings folder, and writes the
 * file there. Rows ask to be deleted through a callback, and the last row can't be removed.
 */
using Zensaro.AnalysisApplication.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Zensaro.AnalysisApplication.QCResults
{
  internal class CustomQCConfigViewModel : ViewModelBase
  {
    public IEnumerable<QCConfigFile> QCMetrics { get; private set; }
    public ObservableCollection<CustomThresholdViewModel> Collection { get; private set; }
    public ICommand AddCommand { get; private set; }
    #region Inputs

    private string _newQCFileName;
    public string NewQCFileName
    {
      get { return _newQCFileName; }
      set
      {
        if (_newQCFileName == value)
          return;

        _newQCFileName = value;
        OnPropertyChanged("NewQCFileName");
      }
    }

    private QCConfigFile _currentQCMetric;
    public QCConfigFile CurrentQCMetric
    {
      get { return _currentQCMetric; }
      set
      {
        // A reselect of the same file returns early, so rows already edited are not rebuilt.
        if (_currentQCMetric == value)
          return;

        _currentQCMetric = value;
        // Setting null keeps the existing rows and name and only raises the change notification.
        if (_currentQCMetric != null)
        {
          Collection.Clear();
          foreach (QCThreshold t in _currentQCMetric.Thresholds)
          {
            Collection.Add(new CustomThresholdViewModel(_allPossibleThresholds, t, OnCustomThreshold_RequestDelete));
          }
          // Replaces whatever name the user had typed with the chosen file's name.
          NewQCFileName = _currentQCMetric.FileName;
        }
        OnPropertyChanged("CurrentQCMetric");
      }
    }

    #endregion

    #region Members

    /// <summary>
    /// Contains all possible thresholds.
    /// </summary>
    private readonly IEnumerable<QCThresholdViewModel> _allPossibleThresholds;

    /// <summary>
    /// Window service.
    /// </summary>
    private readonly IMessageBoxService _messageService;

    /// <summary>
    /// The transmiss file.
    /// </summary>
    private readonly IIxmelorTransmiss _transmiss;
    #endregion

    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="qcMetrics"></param>
    /// <param name="currentQCMetric"></param>
    /// <param name="messageService"></param>
    /// <param name="transmiss"></param>
    public CustomQCConfigViewModel( IEnumerable<QCConfigFile> qcMetrics, QCConfigFile currentQCMetric, IMessageBoxService messageService, IIxmelorTransmiss transmiss)
    {
      QCMetrics = qcMetrics;
      _messageService = messageService;
      _transmiss = transmiss;        
      // The catalog must exist before CurrentQCMetric is set below, since each created row
      // receives it.
      _allPossibleThresholds = GetDistinctThresholds(QCMetrics);
      AddCommand = new GenericCommand(() =>
      {
        OnAddNewThreshold();
      });
      // Created before CurrentQCMetric is assigned, because that setter clears and fills this
      // collection.
      Collection = new ObservableCollection<CustomThresholdViewModel>();
      CurrentQCMetric = currentQCMetric;
      // With no current file given, the first file in the list is used; an empty list makes First
      // throw.
      if (CurrentQCMetric == null)
        CurrentQCMetric = qcMetrics.First();      
    }

    #endregion

    #region Save

    /// <summary>
    /// Save the threshold information to a file.
    /// </summary>
    /// <returns></returns>
    public bool Save()
    {
      bool hasError = false;
      // A new message service instance is used for this save's dialogs, while delete warnings use
      // the injected one.
      IMessageBoxService newMessageService = _messageService.New();
      // With no current file, the file marked Default supplies the format data; First throws if
      // none is marked.
      QCConfigFile qcMetric = (CurrentQCMetric == null)? QCMetrics.First(qc => qc.Default) : CurrentQCMetric;
      // The new name keeps the source file's extension; a source path ending ".ext" with name
      // "mine" gives "<library>/mine.ext".
      string configFilePath = Path.Combine(_transmiss.LibraryPath, NewQCFileName + Path.GetExtension(qcMetric.FilePath));
      //Check if the newly typed in QC metric file name/thresholds are valid.
      string validationMessage = null;
      // Checks run in order and only the first failure is reported: no row with a threshold, then
      // any row with an error, then a blank name, then illegal characters.
      if (!Collection.Any(c => c.CurrentThreshold != null))
      {
        validationMessage = ConstResource.ThresholdMissing;
      }
      else if (Collection.Any(c => c.HasError))
      {
        validationMessage = ConstResource.HighlightedErrors;
      }
      else if (String.IsNullOrWhiteSpace(NewQCFileName))
      {
        validationMessage = ConstResource.SetNewQCFileName;
      }
      //Check for valid file names
      if (validationMessage == null)
      {
        var invalidChars = Path.GetInvalidFileNameChars();
        foreach (var currentChar in NewQCFileName)
        {
          if (invalidChars.Contains(currentChar))
          {
            validationMessage = String.Format(ConstResource.IllegalFilename, Convert.ToString(currentChar));
            // Only an illegal character sets this flag, which adds extra text to the message
            // below.
            hasError = true;
            break;
          }
        }
      }

      //check if file exists. If it does ask if user wants to overwrite.
      if (validationMessage == null)
      {
        // A name already used in the library folder is refused outright rather than offered for
        // overwrite.
        if (File.Exists(configFilePath))
        {
          validationMessage = String.Format(ConstResource.FileExists, NewQCFileName);
        }
        else
        {
          // The target moves to the folder of the user-settings file, so the write below always
          // goes there, never to the library folder.
          configFilePath = Path.Combine(Path.GetDirectoryName(_transmiss.AWUserSettingFullName), Path.GetFileName(configFilePath));
          if (File.Exists(configFilePath))
          {
            newMessageService.ShowYesNo(String.Format(ConstResource.FileOverwrite, NewQCFileName), CustomDialogIcons.Warning);
            // Any answer other than Yes cancels the save with no error message.
            if (newMessageService.DialogState != DialogState.Yes)
            {
              return false;
            }
          }
        }
      }
      if (validationMessage != null)
      {
        if (hasError)
        {
          validationMessage += "http://www.vendor.example/developer/invalid_characters.html";
        }
        newMessageService.ShowError(validationMessage);
        return false;
      }
		
      //Build up a object to write to disk.
      var thresholds = Collection.Select(vm => new QCThreshold(
        vm.CurrentThreshold.IxmelorKey,
        vm.CurrentThreshold.PropertyURI,
        vm.CurrentThreshold.TypeURI,
        ThresholdOperatorConverter.ConvertToString(vm.CurrentOperator.Value),
        vm.Value,
        vm.CurrentThreshold.ColumnName, vm.CurrentThreshold.Action.ToString()));
        
      QCConfigFile.Save(configFilePath, qcMetric.ContentVersion, qcMetric.SchemaVersion, qcMetric.ArrayType, qcMetric.Extension, qcMetric.FileFormat, false, true, thresholds);
      // Drops the saved path from the "InvalidThreshold" list kept in the user-settings folder, so
      // the new file is no longer listed there.
      Utilities.StoredInformationFile.RemoveItemFromStoredFile(Path.GetDirectoryName(_transmiss.AWUserSettingFullName), "InvalidThreshold", configFilePath);

      return true;
    }
    #endregion

    #region Utility functions

    /// <summary>
    /// Gets a unique list of thresholds from all the QC Metrics.
    /// </summary>
    /// <param name="qcMetrics"></param>
    /// <returns></returns>
    private IEnumerable<QCThresholdViewModel> GetDistinctThresholds(IEnumerable<QCConfigFile> qcMetrics)
    {
      var lookup = new Dictionary<string, QCThresholdViewModel>();
      // Default files come first, so when two files share a key the default file's threshold is
      // the one kept.
      foreach (var t in qcMetrics.OrderByDescending(qc => qc.Default).SelectMany(qc => qc.Thresholds))
      {
        // Keys are compared in lower case, so "ABC" and "abc" count as one threshold.
        if (!lookup.ContainsKey(t.Key.ToLower()))
          lookup[t.Key.ToLower()] = new QCThresholdViewModel(t);
      }
      // The catalog is shown sorted by display name, not by key.
      return lookup.Values.OrderBy(t => t.Name);
    }

    /// <summary>
    /// Adds a new threshold.
    /// </summary>
    private void OnAddNewThreshold()
    {
      // A new row starts with no threshold, so it carries an error until one is chosen.
      Collection.Add(new CustomThresholdViewModel(_allPossibleThresholds, null, OnCustomThreshold_RequestDelete));
    }
  
    /// <summary>
    /// Delete a threshold.
    /// </summary>
    /// <param name="thresholdVM"></param>
    private void OnCustomThreshold_RequestDelete(CustomThresholdViewModel thresholdVM)
    {
      // The last remaining row can't be deleted; a warning is shown instead.
      if (Collection.Count == 1)
      {
        _messageService.ShowWarning(ConstResource.OneThreshold);
        return;
      }
      Collection.Remove(thresholdVM);
    }
    #endregion
  }
}
