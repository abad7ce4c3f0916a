/*
 * Lets the user choose a region file and checks it against the genome version recorded in a
 * results file header. Each Get method loops: show the file dialog, validate the pick with
 * CheckAEDFile or CheckBedFile, then decide. A hard failure shows an error and returns false. A
 * version warning asks yes or no, and No reopens the dialog. Cancelling the dialog also returns
 * false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zensaro.AnalysisApplication.IxmelorAnalysisDialogLib;
using Zensaro.AnalysisApplication.Infrastructure;
using Utilities;

namespace Zensaro.AnalysisApplication.QCResults
{
    class GenomeFileUtils
    {
        const string ArrayTypeHeader = "zensaro-array-type";
        const string CalvinHGVersion = "zensaro-algorithm-param-genome-version";
        const string HDF5HGVersion = "zensaro-CNReferenceHeader-algorithm-param-genome-version";

        /// <summary>
        /// Returns false with the reason in message when the file cannot be used. Returns true with
        /// an empty message when the file is fine. Returns true with a non-empty message when the
        /// file is usable but its genome version is missing or differs, so the caller should ask
        /// the user.
        /// </summary>
        public bool CheckAEDFile(string fileName, Dictionary<string, string> headerDictionary, ref string message)
        {
            AEDFileReader reader = new AEDFileReader();
            message = string.Empty;

            try
            {
                string messageTemp = string.Empty;
                reader.ValidateFile(fileName);

                // A file that validates but holds no regions is rejected outright, before any
                // version check.
                if (!reader.hasData)
                {
                    message = "The file does not contain data.";
                    return false;
                }

                string genomeVersion = ResultFileUtils.GetResultFileGenomeVersion(headerDictionary);
                if (string.IsNullOrEmpty(genomeVersion))
                {
                    messageTemp = Properties.Resources.ResultsFileHGVersionNotFound;
                }
                else
                {
                    // Only the file's version is lowercased before the compare. So a header value
                    // of "hg19" matches a file value of "HG19", but a header value with any
                    // capital letter never matches.
                    if (string.IsNullOrEmpty(reader.GenomeVersion))
                        messageTemp = string.Format(Properties.Resources.GenomeFileHGVersionNotFound, fileName);
                    else if (reader.GenomeVersion.ToLower() != genomeVersion)
                        messageTemp = string.Format(Properties.Resources.GenomeFileDifferentHGVersion, fileName, reader.GenomeVersion);

                    // Each version warning ends by stating the results file's version, so the user
                    // sees both values side by side.
                    if (!string.IsNullOrEmpty(messageTemp))
                        messageTemp = messageTemp + string.Format((Properties.Resources.GenomeFileResultsFileHGVersion), genomeVersion);
                }

                if (!string.IsNullOrEmpty(messageTemp))
                    message = message + messageTemp + "\n";

                // Any warning gets the continue question appended, with the file name formatted
                // in. GetGenomeFile and the other Get methods rely on this text for their yes/no
                // prompt.
                if (!string.IsNullOrEmpty(message))
                    message = message + string.Format("\n" + Properties.Resources.ContinueQuestion, fileName);

            }
            catch (Exception ex) 
            {
                // The exception text becomes the error shown to the user, and the file is
                // rejected.
                message = ex.Message;
                return false;
            }
            return true;
        } //end of function

        /// <summary>
        /// Works like CheckAEDFile except that an empty file is not rejected here. Also, a read
        /// failure reports a fixed message naming the file rather than the exception text.
        /// </summary>
        public bool CheckBedFile(string fileName, Dictionary<string, string> headerDictionary, ref string message)
        {
            BedFileReader reader = new BedFileReader();
            message = string.Empty;

            try
            {
                string messageTemp1 = string.Empty;
                string messageTemp2 = string.Empty;
                reader.ValidateFile(fileName);
                string arrayType = ResultFileUtils.GetResultFileArrayType(headerDictionary);
                string genomeVersion = ResultFileUtils.GetResultFileGenomeVersion(headerDictionary);

                if (string.IsNullOrEmpty(genomeVersion))
                {
                    messageTemp2 = Properties.Resources.ResultsFileHGVersionNotFound;
                }
                else
                {
                    if (string.IsNullOrEmpty(reader.GenomeVersion))
                        messageTemp2 = " " + string.Format(Properties.Resources.GenomeFileHGVersionNotFound, fileName);
                    else if (reader.GenomeVersion.ToLower() != genomeVersion)
                        messageTemp2 = string.Format(Properties.Resources.GenomeFileDifferentHGVersion, fileName, reader.GenomeVersion);

                    if (!string.IsNullOrEmpty(messageTemp2))
                        messageTemp2 = messageTemp2 + string.Format((Properties.Resources.GenomeFileResultsFileHGVersion), genomeVersion);
                }

                if (!string.IsNullOrEmpty(messageTemp1))
                    message = messageTemp1 + "\n";
                if (!string.IsNullOrEmpty(messageTemp2))
                    message = message + messageTemp2 + "\n";

                if (!string.IsNullOrEmpty(message))
                    message = message + string.Format("\n" + Properties.Resources.ContinueQuestion, fileName);

            }
            catch (Exception ex)
            {
                string exceptionMessage = ex.Message;

                // The caught exception's message is not passed on; the user sees only that this
                // file could not be read.
                message = string.Format(Properties.Resources.GenomeFileReadFailure, fileName);
                return false;
            }
            return true;
        } //end of function

        public bool GetGenomeFile(ref string userSelection, Dictionary<string, string> headerDictionary, 
            IMessageBoxService messageService, string dialogTitle, string libraryPath, IIxmelorAnalysisOpenFileServiceAddSourceDialog openFileDialog)
        {
            bool fileSelected = false;
            string message = string.Empty;
            string filter = "Region File (*.aed, *.bed)";
            dialogTitle = " Select the Region file for " + dialogTitle;


            SelectGenomeFileDialog dialog = new SelectGenomeFileDialog();
            // The loop ends only on an accepted file or a return. Answering No to a warning leaves
            // fileSelected false, so the dialog opens again with the last selection passed back
            // in.
            while (!fileSelected)
            {
                if (dialog.GetUserFileSelection(filter, ref userSelection, dialogTitle, libraryPath, openFileDialog) == false)
                    return false;

                // Reset for each pass so that a warning from an earlier pick does not carry over
                // to a file of the other type.
                message = string.Empty;
                // A file whose extension is neither .aed nor .bed skips both checks, so message
                // stays empty and the pick is accepted as it is.
                if (Path.GetExtension(userSelection).ToLower() == ".aed")
                {
                    if (!CheckAEDFile(userSelection, headerDictionary, ref message))
                    {
                        messageService.ShowError(message);
                        return false;
                    }
                }
                else if(Path.GetExtension(userSelection).ToLower() == ".bed")
                {
                    if (!CheckBedFile(userSelection, headerDictionary, ref message))
                    {
                        messageService.ShowError(message);
                        return false;
                    }
                }
                    
                if (string.IsNullOrEmpty(message))
                    fileSelected = true;
                else
                {
                    // The answer is not returned by ShowYesNo; it is read afterwards from the
                    // service's DialogState.
                    messageService.ShowYesNo(message, CustomDialogIcons.Warning);

                    if (messageService.DialogState == DialogState.Yes)
                        fileSelected = true;
                }
            }

            return fileSelected;
        }

        /// <summary>
        /// Same loop as GetGenomeFile but limited to AED files; CheckAEDFile clears message itself,
        /// so no reset is needed before each check.
        /// </summary>
        public bool GetAEDFile(ref string userSelection, Dictionary<string, string> headerDictionary,
            IMessageBoxService messageService, string dialogTitle, string libraryPath, IIxmelorAnalysisOpenFileServiceAddSourceDialog openFileDialog)
        {
            bool fileSelected = false;
            string message = string.Empty;
            string filter = "AED File (*.aed)";
            dialogTitle = " Select the AED file for " + dialogTitle;
            SelectGenomeFileDialog dialog = new SelectGenomeFileDialog();
            while (!fileSelected)
            {
                if (dialog.GetUserFileSelection(filter, ref userSelection, dialogTitle, libraryPath, openFileDialog) == false)
                    return false;


                if (!CheckAEDFile(userSelection, headerDictionary, ref message))
                {
                    messageService.ShowError(message);
                    return false;
                }
                


                if (string.IsNullOrEmpty(message))
                    fileSelected = true;
                else
                {
                    messageService.ShowYesNo(message, CustomDialogIcons.Warning);

                    if (messageService.DialogState == DialogState.Yes)
                        fileSelected = true;
                }
            }
            return fileSelected;
        }

        /// <summary>
        /// Same loop as GetAEDFile, using the BED filter and CheckBedFile.
        /// </summary>
        public bool GetBedFile(ref string userSelection, Dictionary<string, string> headerDictionary,
            IMessageBoxService messageService, string dialogTitle, string libraryPath, IIxmelorAnalysisOpenFileServiceAddSourceDialog openFileDialog)
        {
            bool fileSelected = false;
            string message = string.Empty;
            string filter = "BED File (*.bed)";
            dialogTitle = " Select the BED file for " + dialogTitle;
            SelectGenomeFileDialog dialog = new SelectGenomeFileDialog();
            while (!fileSelected)
            {
                if (dialog.GetUserFileSelection(filter, ref userSelection, dialogTitle, libraryPath, openFileDialog) == false)
                    return false;


                if (!CheckBedFile(userSelection, headerDictionary, ref message))
                {
                    messageService.ShowError(message);
                    return false;
                }

                if (string.IsNullOrEmpty(message))
                    fileSelected = true;
                else
                {
                    messageService.ShowYesNo(message, CustomDialogIcons.Warning);

                    if (messageService.DialogState == DialogState.Yes)
                        fileSelected = true;
                }
            }
            return fileSelected;
        }
    } //end of class
}
