using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zensaro.AnalysisApplication.Infrastructure;
using IxmelorUtils;
using Zensaro.WorkflowFramework;

namespace Zensaro.AnalysisApplication.QCResults
{
  public class ReportOutputFileNames
  {
    private IIxmelorSaveFileDialogService _saveFileDialog;
    private  string _initialPath = string.Empty;

    /// <summary>
    /// Get the output paths.  Loop until valid paths exist.
    /// </summary>
    /// <param name="extensions">The expected extensions.</param>
    /// <param name="initialPath">If there is an initial path, call with this path to set the starting point.</param>
    /// <param name="messageService">The message service.</param>
    /// <param name="dialog">The dialog.</param>
    /// <param name="fileList">The return result of output file paths, as chosen by the user.</param>
    /// <returns>True if successful, false if not.</returns>
    public bool GetOutputFileNames(IEnumerable<string> extensions, string initialPath, IMessageBoxService messageService, IIxmelorSaveFileDialogService dialog, out string[] fileList)
    {
      // Kept in fields because the private overload reads them on every pass of the loop.
      this._saveFileDialog = dialog;
      this._initialPath = initialPath;
      var charCheck = new IxmelorValidCharCheck();
      fileList = null;
      var success = false;

      // Reopens the dialog until every name passes the character check and the folder grants
      // access; cancel is the only other way out.
      while (!success)
      {
        // Fresh each pass so names from an earlier rejected choice are not reported again.
        var invalidChars = new List<string>();

        // Get file names returns true if user clicked ok.  False if user clicked cancel.
        if (!GetOutputFileNames(extensions, out fileList))
        {
          // User clicked cancel
          return false;
        }

        // Only the first path sets the folder whose access is checked, so all chosen files are
        // taken to share one folder.
        var outputFolder = Path.GetDirectoryName(fileList[0]);
        // Check for valid/wide chars
        foreach (var s in fileList)
        {
          if (!charCheck.CheckValidAndWideCharacters(s))
          {
            invalidChars.Add(s);
          }
        }

        // Character errors are reported before the folder is checked, so an access failure only
        // shows once all names are valid.
        if (invalidChars.Count > 0)
        {
          var invalidCharMessage = string.Join(", ", invalidChars);
          var invalidCharError = String.Format("The following output file name(s) contain characters that are not valid for this operating system.  Please select different file names.\n\r {0}. \n\r Please see {1}", invalidCharMessage, "http://www.arrayvendor.example/developer/invalid_characters.html");

          messageService.ShowError(invalidCharError);
        }
        else if (!UtilitiesHelper.AddUserDirectoryReadWriteOnlyAccess(outputFolder))
        {
          messageService.ShowError(string.Format("The logged in user does not have access to the folder {0}.  Please select a different output path.", outputFolder));
        }
        else
        {
          success = true;
        }
      }

      return true;
    }

    /// <summary>
    /// Get the output paths.
    /// </summary>
    /// <param name="extensions">The expected extensions.</param>
    /// <param name="outputPaths">Array of file paths chosen by the user.</param>
    /// <returns>True if user did not cancel and selected at least one file path.  False if not.</returns>
    private bool GetOutputFileNames(IEnumerable<string> extensions, out string[] outputPaths)
    {
      outputPaths = null;
      var dlg = this._saveFileDialog.New();
      string extensionFilter = null;

      if (extensions.Count() == 1)
      {
        // Setup file extension filter
        var fileTypeExtension = extensions.First();
        if (fileTypeExtension.StartsWith("."))
        {
          fileTypeExtension = fileTypeExtension.Substring(1);
        }
        // The filter label uses the extension as given, with its dot, while the extension list
        // gets it without the dot, e.g. ".xml" gives label "*.xml" and extension "xml".
        extensionFilter = "*" + extensions.First();

        dlg.WindowTitle = " Output File(s) selection";
        dlg.AddExtension(extensionFilter, new string[] { fileTypeExtension });
        dlg.AddExtension("All files (*.*)", new string[] { "." });
        // Selects the extension's filter, which is also made the default filter further down.
        dlg.CurrentSelectedFilter = extensionFilter;
      }
      else // Same thing for multiple extensions
      {
        var extensionArray = extensions.ToArray();
        // Multiple extensions become one combined filter, e.g. ".a", ".b" gives "*.a; *.b".
        extensionFilter = string.Join("; ", extensionArray.Select(s => "*" + s));

        var extensionParameters = new string[extensionArray.Count()];
        // Leading dots are stripped the same way as in the single-extension branch.
        for (var i = 0; i < extensionArray.Count(); i++)
        {
          var extension = extensionArray[i];
          if (extension.StartsWith("."))
          {
            extensionParameters[i] = extension.Substring(1);
          }
          else
          {
            extensionParameters[i] = extension;
          }
        }

        dlg.AddExtension(extensionFilter, extensionParameters);
      }

      dlg.DefaultFilter = extensionFilter;
      dlg.DefaultFileName = "Result";

      //doesn't seem to give a problem on Windows 7, but does on OS X.
      dlg.CheckPathExists = false;
      // Save the path
      var parameters = new List<string>();
      // A blank or whitespace initial path leaves the dialog's own starting folder.
      if (!String.IsNullOrWhiteSpace(this._initialPath))
      {
        parameters.Add(this._initialPath);
        dlg.InitialDirectory = this._initialPath;
      }

      var result = dlg.ShowModalDialog(parameters);
      // A null FileNames after OK counts as cancel, so callers never get a null list with a true
      // result.
      if (result == true && dlg.FileNames != null)
      {
        outputPaths = dlg.FileNames;
        return true;
      }

      return false;
    }
  }
}
