/*
 * Builds a tab-separated genotype report from one or more Calvin result files and an annotation
 * database. ExportCytoGenotypeReport checks the settings, and GenerateReport drives the work in
 * order: it reads the optional SNP list, loads the annotation rows and the chromosome table, then
 * reads each result file. The first result file decides which probesets appear in the report, and
 * later files keep only those probesets. The writers then emit one line per probeset, into a
 * single file or one file per result file, and either layout can be split by chromosome. Parsed
 * settings, the probeset arrays and the progress counters live in fields shared by all methods.
 * None of these fields is reset, so a second export on the same instance would start from the
 * first one's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Zensaro.Data.Calvin;
using Zensaro.AnalysisApplication.QCResults.Properties;
using System.Windows.Documents;
using Utilities;
using System.Xml.XPath;

namespace Zensaro.AnalysisApplication.QCResults.CytoScanExport
{
    /// <summary>
    /// Derives from TableExport and reads its exportParams, ParseReportParameters and IsCancelling
    /// members.
    /// </summary>
    public class CytoGenotypeReport : TableExport
    {
        /// <summary>
        /// Genotype rows for each result file path, in report row order. A file with no matching
        /// rows is never added here.
        /// </summary>
        private Dictionary<string, List<GenotypeTableData>> _genotypeFileData = new Dictionary<string, List<GenotypeTableData>>();
        /// <summary>
        /// Annotation values keyed by probeset ID, filled from the annotation rows whose ID starts
        /// with S. Every probeset that is written must have an entry here, or the row lookup
        /// throws.
        /// </summary>
        private Dictionary<string, GenotypeAnnotationData> _annotData;
        /// <summary>
        /// Maps each probeset name to its row number in the probeset arrays. Only the first result
        /// file fills it, and its count sets how many data lines each output gets.
        /// </summary>
        private Dictionary<string, int> _probesetsInReport = new Dictionary<string, int>();
        /// <summary>
        /// Probeset IDs from the SNP list, with -1 as a placeholder value. It is set to null after
        /// each result file, because only the first file consults it.
        /// </summary>
        private Dictionary<string, int> _snpListProbes;
        private Dictionary<char, char> reverseStrandMap = new Dictionary<char, char>();
        /// <summary>
        /// Parallel arrays read from the first file's CopyNumber set. They are indexed by the Index
        /// column of the genotype rows.
        /// </summary>
        private Array _probesetNames;
        private Array _positions;
        private Array _chromosomes;
        private string _selectedChromosome = "All";
        /// <summary>
        /// Annotation chromosome key for _selectedChromosome. The value -1 means no chromosome
        /// filter, as with All.
        /// </summary>
        private int _intSelectedChromosome = -1;
        private string _selectedSNPList;
        /// <summary>
        /// The value -1 means no region was given. CheckProbeset and WriteHeaders both test for
        /// that value.
        /// </summary>
        private double _selectedBeginRegion = -1;
        private double _selectedEndRegion = -1;
        /// <summary>
        /// Maps chromosome key to short name, taken from the annotation Chromosome table without
        /// the names that start with MT.
        /// </summary>
        private Dictionary<string, string> _chrList = new Dictionary<string, string>();
        private bool _selectedPerResultFile = false;
        private bool _selectedPerChromosome = false;
        private string _snpListCheckSum;
        /// <summary>
        /// progressCount is incremented before each callback and divided by progressSteps, which
        /// GenerateReport sets.
        /// </summary>
        private int progressCount;
        private int progressSteps;
        private Action<double> _onProgressUpdated;

        private string _annotArrayType = string.Empty;
        private string _annotNCBIGenomeVersion = string.Empty;
        private string _annotUSCSGenomeVersion = string.Empty;
        private string _annotDBSnpVersion = string.Empty;
        private string _annotNetAffxBuild = string.Empty;
        private string _annotFileName = string.Empty;
        /// <summary>
        /// _filesNotExported lists the result files that had no matching rows. _filesWritten lists
        /// every output path opened, so that a cancel can delete them all.
        /// </summary>
        private List<string> _filesNotExported = new List<string>();
        private List<string> _filesWritten = new List<string>();


        public CytoGenotypeReport()
        {
        }

        /// <summary>
        /// Public interface to  generate genotype report based upon the input parameters
        /// </summary>
        /// <param name="files"></param>
        /// <param name="outputFilePath"></param>
        /// <param name="reportParameter"></param>
        /// <param name="onProgressUpdated"></param>
        /// <param name="paramValues"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool ExportCytoGenotypeReport(string[] files, string outputFilePath, XPathNavigator reportParameter, Action<double> onProgressUpdated,
            Dictionary<string, List<KeyValuePair<string, string>>> paramValues, out string errorMessage)
        {
            errorMessage = string.Empty;

            // parse the report from the xml
            ParseReportParameters(reportParameter);

            // check some report parameters
            if (string.IsNullOrWhiteSpace(exportParams.DataGroupNames[0]))
                throw new ArgumentException("A data group name must be specified.");
            // A failed check throws here instead of returning false. The GenotypeReport entry is
            // the only part of paramValues that is checked, and its list is passed on unchanged.
            if (exportParams.TableColumns.Count <= 0)
                throw new Exception("There must be at least one valid table column");
            if (!(paramValues.ContainsKey("GenotypeReport")))
                throw new Exception("The parameter values required for the report could not be found.");
            // Stored in a field because the reading methods report progress through
            // _onProgressUpdated rather than through a parameter.
            _onProgressUpdated = onProgressUpdated;
            return GenerateReport(files, outputFilePath, out errorMessage, paramValues["GenotypeReport"], onProgressUpdated);
        }

        /// <summary>
        /// Generate the genotype  report based upon the input parameters
        /// </summary>
        /// <param name="files"></param>
        /// <param name="outputFilePath"></param>
        /// <param name="errorMessage"></param>
        /// <param name="reportParams"></param>
        /// <param name="onProgressUpdated"></param>
        /// <returns></returns>
        private bool GenerateReport(string[] files, string outputFilePath, out string errorMessage, List<KeyValuePair<string, string>> reportParams, Action<double> onProgressUpdated)
        {
            errorMessage = null;

            // An unknown key or an unparsable position stops the report here with a message. A
            // FilePerChp or FilePerChr value that Convert.ToBoolean cannot read throws instead of
            // returning false.
            if (!ParseReportParams(reportParams, out errorMessage))
                return false;

            // Each file gives two ticks: one halfway through its genotype rows and one after it is
            // read. The remaining four ticks are fixed steps: the SNP list, the annotation rows,
            // the annotation file as a whole and writing the output.
            progressSteps = 2 * files.Length + 4;

            // The SNP list is read before any result file because CheckProbeset filters the first
            // file against it. The checksum reads the same file a second time.
            if (!string.IsNullOrEmpty(_selectedSNPList))
            {
                if (!GetProbesetsFromSnpList(out errorMessage))
                    return false;
                _snpListCheckSum = CheckSumForSNPList();
            }

            // First tick. With two result files progressSteps is 8, so this call reports 1/8 and
            // the write step at the end reports 8/8.
            if (_onProgressUpdated != null)
                _onProgressUpdated((double)++progressCount / (double)progressSteps);

            if (!BuildDataTables(files, out errorMessage, onProgressUpdated))
                return false;

            // A file without matching rows is only skipped. The report fails only when every file
            // was skipped.
            if (_filesNotExported.Count == files.Length)
            {
                errorMessage = "None of the requested files contained data for the export.  No files were written.";
                return false;
            }

            // get the map for reverse base calls
            reverseStrandMap = GetReverseStrandMap();

            // output the genotyping data
            string baseOutputFilePath = this.GetBaseOutputFilePath(outputFilePath);

            // In per-file mode each output is named from the base path: report.txt and a result
            // file s1.CHP give report_s1.txt. Otherwise all result files share the given path as
            // columns of one table.
            bool written;
            if (_selectedPerResultFile)
                written = this.OneFilePerChp(baseOutputFilePath, out errorMessage);
            else
                written = WriteChpOutput(_genotypeFileData, outputFilePath, out errorMessage);
            if (!written)
                return false;

            // Final tick, sent after every output file has been closed.
            if (onProgressUpdated != null)
                onProgressUpdated((double)++progressCount / (double)progressSteps);
            // build an error message for the update
            if (_filesNotExported.Count > 0)
            {
                // errorMessage can still hold text from the writer, so the skipped-file notice is
                // appended after a separator.
                if (!string.IsNullOrEmpty(errorMessage))
                    errorMessage += "\n\r";
                errorMessage += "The files below did not contain data for the export.  Export files were not created for them. \n\r";
                foreach (string file in _filesNotExported)
                    errorMessage += file + "\n";
            }

            return true;
        }

        /// <summary>
        /// Strips a trailing .txt and appends an underscore, so both report.txt and report become
        /// report_. Only the lowercase extension is stripped.
        /// </summary>
        private string GetBaseOutputFilePath(string outputFilePath)
        {
            string chpOuputPath;
            if (outputFilePath.EndsWith(".txt"))
                chpOuputPath = outputFilePath.Substring(0, outputFilePath.Length - 4);
            else
                chpOuputPath = outputFilePath;
            chpOuputPath += "_";
            return chpOuputPath;
        }
        /// <summary>
        /// parse the report parameters
        /// </summary>
        /// <param name="rptParams"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool ParseReportParams(List<KeyValuePair<string, string>> rptParams, out string errorMessage)
        {
            // Each key sets one field. The first unknown key or bad number ends parsing with
            // false, so later pairs are never read. Keys missing from the list keep their
            // defaults: all chromosomes, no SNP list, no region and single-file output.
            errorMessage = null;

            foreach (KeyValuePair<string, string> kvPair in rptParams)
            {
                switch (kvPair.Key)
                {
                    case "AnnotationFile":
                        _annotFileName = kvPair.Value;
                        break;
                    case "Chromosome":
                        _selectedChromosome = kvPair.Value;
                        break;
                    case "SnpList":
                        _selectedSNPList = kvPair.Value;
                        break;
                    case "StartPos":
                        // On failure TryParse sets the field to 0, but the report stops anyway.
                        if (!double.TryParse(kvPair.Value, out _selectedBeginRegion))
                        {
                            errorMessage = "The report cannot be created because a problem was detected with the value selected for the region start position.";
                            return false;
                        }
                        break;
                    case "StopPos":
                        if (!double.TryParse(kvPair.Value, out _selectedEndRegion))
                        {
                            errorMessage = "The report cannot be created because a problem was detected with the value selected for the region stop position.";
                            return false;
                        }
                        break;
                    case "FilePerChp":
                        _selectedPerResultFile = Convert.ToBoolean(kvPair.Value);
                        break;
                    case "FilePerChr":
                        _selectedPerChromosome = Convert.ToBoolean(kvPair.Value);
                        break;
                    default:
                        errorMessage = string.Format("The parameter {0} could not be parsed.", kvPair.Key);
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes each result file to its own output by passing a one-entry dictionary to
        /// WriteChpOutput, and stops at the first failure.
        /// </summary>
        private bool OneFilePerChp(string outputFilePath, out string errorMessage)
        {
            errorMessage = null;
            string outputFile = string.Empty;

            // modify the outputFilePath
            string outputFilePathMod = outputFilePath;
            Dictionary<string, int> newNames = new Dictionary<string, int>();

            foreach (string file in this._genotypeFileData.Keys)
            {
                outputFile = System.IO.Path.GetFileNameWithoutExtension(file);

                // Names are compared in lower case. S1.CHP in one folder and s1.chp in another
                // give report_S1.txt and report_s1(1).txt, and a third such file would get (2).
                string key = outputFile.ToLower();
                if (!newNames.ContainsKey(key))
                    newNames.Add(key, 0);
                else
                {
                    int count = newNames[key];
                    newNames[key] = ++count;
                    string app = "(" + count.ToString() + ")";
                    outputFile += app;
                }

                Dictionary<string, List<GenotypeTableData>> fileData = new Dictionary<string, List<GenotypeTableData>>();
                fileData.Add(file, _genotypeFileData[file]);
                // The base path already ends in an underscore, so only the name and extension are
                // appended.
                outputFile = outputFilePathMod + outputFile + ".txt";
                if (!WriteChpOutput(fileData, outputFile, out errorMessage))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Write the genotype report for a set of files
        /// </summary>
        /// <param name="genotypeData"></param>
        /// <param name="outputFile"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool WriteChpOutput(Dictionary<string, List<GenotypeTableData>> genotypeData, string outputFile, out string errorMessage)
        {
            StreamWriter writer = null;
            errorMessage = null;

            // The value -1 means no per-chromosome piece is open yet, so the first probeset always
            // counts as a change. With per-chromosome output off, this value never changes.
            int currentPsChromosome = -1;

            string outputChromosome = _selectedChromosome;
            string currentFile = outputFile;
            // first makes the next row open the file and write the headers. It is set again each
            // time a new chromosome piece starts.
            bool first = true;

            GenotypeAnnotationData annotationData = new GenotypeAnnotationData();

            try
            {
                // Two result files give 14 slots: the ID, 5 + 5 per-file values and 3 annotation
                // values. ReportColumnHeaders produces the same count.
                string[] values = new string[5 * genotypeData.Keys.Count + 4];
                int probesetTableIndex = 0;
                for (int row = 0; row < this._probesetsInReport.Count; row++)
                {
                    for (int i = 0; i < values.Length; i++) // clear before each record
                        values[i] = string.Empty;

                    int valuesIndex = 0;
                    foreach (string file in genotypeData.Keys)
                    {
                        // allow the file output to be aborted
                        if (IsCancelling)
                        {
                            CloseOutputFile(writer);
                            CleanupAfterCancel(writer);
                            errorMessage = "Cancelled";
                            return false;
                        }

                        // Rows come from the shared _genotypeFileData by key, so genotypeData only
                        // decides which files are written and in what order.
                        List<GenotypeTableData> data = _genotypeFileData[file];

                        // save the probeset id
                        if (valuesIndex == 0)
                        {
                            // The first file's row supplies the probeset ID, the annotation lookup
                            // and the row number reused for the annotation columns. A probeset
                            // missing from _annotData makes the lookup throw, which ends in the
                            // catch below.
                            probesetTableIndex = data[row].Index;
                            values[valuesIndex++] = _probesetNames.GetValue(data[row].Index).ToString();
                            annotationData = _annotData[values[0]];

                            if (_selectedPerChromosome)
                            {
                                // The chromosome is compared on each row, so a new piece opens
                                // whenever it differs from the previous row's. A key missing from
                                // _chrList, such as an MT one, makes the lookup throw.
                                if (Convert.ToInt32(_chromosomes.GetValue(data[row].Index)) != currentPsChromosome)
                                {
                                    if (currentPsChromosome != -1)
                                        CloseOutputFile(writer);

                                    currentPsChromosome = Convert.ToInt32(_chromosomes.GetValue(data[row].Index));
                                    outputChromosome = _chrList[currentPsChromosome.ToString()];
                                    // "report_a.txt" becomes "report_a_Y.txt". Replace changes
                                    // every ".txt" in the path, not only the last one.
                                    if (outputFile.EndsWith(".txt"))
                                        currentFile = outputFile.Replace(".txt", "_" + outputChromosome + ".txt"); // save legacy formatting
                                    else
                                        currentFile = outputFile + outputChromosome + ".txt";
                                    first = true;
                                }
                            }
                            // Headers are written as each file opens, so every per-chromosome
                            // piece is a complete report with its own header block.
                            if (first)
                            {
                                if (!OpenOutputFile(ref writer, currentFile, ref errorMessage))
                                    return false;
                                WriteHeaders(writer, genotypeData.Keys.ToList(), _selectedChromosome, outputChromosome);
                                first = false;
                            }
                        }

                        // Advances valuesIndex by five per file, so after the loop it points at
                        // the first annotation slot.
                        GetChpData(ref values, ref valuesIndex, row, data, annotationData);
                    }
                    GetAnnotationData(ref values, valuesIndex, row, probesetTableIndex, annotationData);
                    // writer is set by this point because the first row always passes through the
                    // opening branch above.
                    writer.WriteLine(string.Join("\t", values));
                }

                return true;
            }
            catch
            {
                // Any exception, such as a missing annotation or chromosome key, deletes only the
                // current file, and files finished earlier stay. errorMessage may be null here,
                // which += treats as empty.
                if (writer != null)
                {
                    CloseOutputFile(writer);
                    try
                    {
                        File.Delete(currentFile);
                    }
                    catch { }
                }
                errorMessage += string.Format(" A problem was detected when generating the file {0}", currentFile);
                return false;
            }
            finally
            {
                // Also runs after the catch and the early returns. A second close is harmless
                // because CloseOutputFile swallows errors.
                CloseOutputFile(writer);
            }
        }

        /// <summary>
        /// Get file data for one chip
        /// </summary>
        /// <param name="values"></param>
        /// <param name="valuesIndex"></param>
        /// <param name="row"></param>
        /// <param name="data"></param>
        /// <param name="annotationData"></param>
        private void GetChpData(ref string[] values, ref int valuesIndex, int row, List<GenotypeTableData> data, GenotypeAnnotationData annotationData)
        {
            // GetCallValue turns the numeric call into a code. The same code feeds the forward
            // strand column, which stays empty unless the code is two letters that are each A or
            // B.
            string tempCall = data[row].GetCallValue(data[row].Call.ToString());
            values[valuesIndex++] = data[row].GetCallValue(data[row].Call.ToString());
            values[valuesIndex++] = data[row].Confidence.ToString();
            values[valuesIndex++] = data[row].SignalA.ToString();
            values[valuesIndex++] = data[row].SignalB.ToString();
            values[valuesIndex++] = GetReverseStrandBaseCall(tempCall, annotationData.AlleleA, annotationData.AlleleB, annotationData.ReverseStrand, reverseStrandMap);
        }

        /// <summary>
        /// get the annotation stuff
        /// </summary>
        /// <param name="values"></param>
        /// <param name="valuesIndex"></param>
        /// <param name="row"></param>
        /// <param name="probesetTableIndex"></param>
        /// <param name="annotationData"></param>
        private void GetAnnotationData(ref string[] values, int valuesIndex, int row, int probesetTableIndex, GenotypeAnnotationData annotationData)
        {
            // Chromosome and position come from the probeset arrays by row number. Only the RS ID
            // comes from the annotation.
            values[valuesIndex++] = annotationData.DBSnpRSID;
            values[valuesIndex++] = ChomosomeParser.ConvertChromosomeToName(_chromosomes.GetValue(probesetTableIndex).ToString());
            values[valuesIndex++] = _positions.GetValue(probesetTableIndex).ToString();
        }

        /// <summary>
        /// output the genotyping report headers
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="files"></param>
        /// <param name="chr"></param>
        /// <param name="outputChromosome"></param>
        /// <returns></returns>
        private bool WriteHeaders(StreamWriter writer, List<String> files, string chr, string outputChromosome)
        {
            // The header block holds the annotation metadata from StoreInfoTableValues, the
            // optional SNP list lines, one numbered line per result file, the input selection and
            // the output chromosome, followed by the column names.
            writer.WriteLine(string.Format("# Annotation DB Used: {0}", _annotFileName));
            writer.WriteLine(string.Format("# Array Type: {0}", _annotArrayType));
            // A new GUID is made on each call, so every output file, including each per-chromosome
            // piece, gets a different one.
            writer.WriteLine(string.Format("# Export GUID: {0}", Guid.NewGuid().ToString()));
            writer.WriteLine(string.Format("# Array Annotation Database NetAffx Build: {0}", _annotNetAffxBuild));
            writer.WriteLine(string.Format("# UCSC Genomic Version: {0}", _annotUSCSGenomeVersion));
            writer.WriteLine(string.Format("# NCBI Genomic Version: {0}", _annotNCBIGenomeVersion));
            writer.WriteLine(string.Format("# dbSNP Version: {0}", _annotDBSnpVersion));
            if (!string.IsNullOrEmpty(_selectedSNPList))
            {
                writer.WriteLine("#SNP List File: " + _selectedSNPList);
                // _snpListCheckSum holds the byte-sum value from CheckSumForSNPList.
                writer.WriteLine("#SNP List MD5: " + _snpListCheckSum);
            }

            int j = 1;
            string na = "NA" + _annotNetAffxBuild;
            // Files are numbered from 1, each followed by the NetAffx build prefixed with NA.
            for (int i = 0; i < files.Count; i++)
                writer.WriteLine(string.Format("# CHP File {0} {1} ({2})", j++.ToString(), files[i], na));

            writer.WriteLine(string.Format("# Input Chromosome: {0}", chr));
            // The region line appears only when a start was given. The end shows as -1 if no
            // StopPos was sent.
            if (_selectedBeginRegion != -1)
                writer.WriteLine(string.Format("# Input Region: {0} to {1}", _selectedBeginRegion.ToString(), _selectedEndRegion.ToString()));
            writer.WriteLine(string.Format("# Out Chromosome: {0}", outputChromosome));

            writer.WriteLine(ReportColumnHeaders(files));

            return true;
        }

        /// <summary>
        /// set up the columns names for genotyping report
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        private string ReportColumnHeaders(List<string> files)
        {
            string headerName = string.Empty;
            string[] columnNames = { "Call Codes", "Confidence", "Signal A", "Signal B", "Forward Strand Base Calls" };
            // With one file the column names are bare. With several, each name is prefixed with
            // its file name: a.CHP Call Codes through a.CHP Forward Strand Base Calls, then the
            // same for b.CHP.
            if (files.Count == 1)
            {
                for (int i = 0; i < columnNames.Length; i++)
                    headerName += columnNames[i] + "\t";
            }
            else
            {
                string file = string.Empty;
                for (int i = 0; i < files.Count; i++)
                {
                    file = Path.GetFileName(files[i]);
                    for (int j = 0; j < columnNames.Length; j++)
                        headerName += file + " " + columnNames[j] + "\t";
                }
            }

            // The loop leaves a trailing tab, which is removed so the join adds no empty column.
            headerName = headerName.TrimEnd(new char[] { '\t' });

            return (string.Join("\t", (new string[] { "Probe Set ID", headerName, "dbSNP RS ID", "Chromosome", "Chromosomal Position" })));
        }

        /// <summary>
        /// cleanup any partial output
        /// </summary>
        /// <param name="writer"></param>
        private void CleanupAfterCancel(StreamWriter writer)
        {
            // Deletes every path opened in this export, including outputs already finished in
            // per-file or per-chromosome mode. A file that cannot be deleted is ignored.
            foreach (string file in _filesWritten)
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
        }

        /// <summary>
        /// close the output file
        /// </summary>
        /// <param name="writer"></param>
        private void CloseOutputFile(StreamWriter writer)
        {
            // Errors on close are swallowed, so this can be called on a writer that is already
            // closed.
            if (writer != null)
            {
                try
                {
                    writer.Close();
                    writer = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// open the output file
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="outputFilePath"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool OpenOutputFile(ref StreamWriter writer, string outputFilePath, ref string errorMessage)
        {
            try
            {
                // Passing false overwrites an existing file. The path is recorded only after the
                // file has opened.
                writer = new StreamWriter(outputFilePath, false);
                _filesWritten.Add(outputFilePath);
                return true;
            }
            catch
            {
                errorMessage = "The output file could not be created.  Please make sure that a file with that name is not open in other software.";
                return false;
            }
        }

        /// <summary>
        /// Generate the reverse base calls map
        /// </summary>
        private Dictionary<char, char> GetReverseStrandMap()
        {
            // Complement map that covers A, C, G and T only.
            return new Dictionary<char, char>() { { 'A', 'T' }, { 'T', 'A' }, { 'C', 'G' }, { 'G', 'C' } };
        }

        /// <summary>
        /// Reverse base calls if required
        /// </summary>
        /// <param name="callCode"></param>
        /// <param name="reverseMap"></param>
        /// <returns></returns>        
        private string GetReverseStrandBaseCall(string callCode, string alleleA, string alleleB, bool reverseStrand, Dictionary<char, char> reverseMap)
        {
            // Maps each letter of the call code to the first character of its allele, then
            // complements both when the annotation marks the reverse strand. Call AB with alleles
            // G and T on the reverse strand gives C and A, so the result is CA. Without reversal
            // the result is GT. Any letter other than A or B returns empty.
            char[] bases = new char[2];

            // genotype fields are ('NC' == No Call, 'NN' == Normal, 'AA' == Homozygous A, 'BB' == Homozygous B, 'AB' == SNP 6 Hybrid)
            if (string.IsNullOrEmpty(callCode) || callCode.Length < 2)
                return string.Empty;

            // An empty allele string makes the [0] index throw, and a base outside the map makes
            // the lookup below throw. Both end in WriteChpOutput's catch.
            if (alleleA == null || alleleB == null)
                return string.Empty;

            for (int i = 0; i < 2; i++)
            {
                if (callCode[i] == 'A')
                    bases[i] = alleleA[0];
                else if (callCode[i] == 'B')
                    bases[i] = alleleB[0];
                else
                    return string.Empty;
            }

            if (reverseStrand)
            {
                for (int i = 0; i < 2; i++)
                    bases[i] = reverseMap[bases[i]];
            }

            string baseCalls = "";

            for (int i = 0; i < 2; i++)
                baseCalls += bases[i].ToString();

            return baseCalls;
        }

        /// <summary>
        /// Build data tables needed by this export
        /// </summary>
        /// <param name="files"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool BuildDataTables(string[] files, out string errorMessage, Action<double> onProgressUpdated)
        {
            // Order matters. The annotation comes first because it fills _chrList, which resolves
            // the chromosome name. The first result file follows, filling the probeset arrays and
            // _probesetsInReport that later files are filtered against.
            errorMessage = null;

            if (IsCancelling)
            {
                errorMessage = "Cancelled";
                return false;
            }
            try
            {
                // get the data that is needed from the annotation file
                if (!GetDataFromAnnotFile(out errorMessage))
                    throw new Exception(errorMessage);
                if (_onProgressUpdated != null)
                    _onProgressUpdated((double)++progressCount / (double)progressSteps);

                // build the dictionary files needed for the export
                bool first = true;

                // Finds the key whose short name equals the selection, using a case-sensitive
                // match. The query itself is never null, so only the Any check can fail.
                if (_selectedChromosome != "All")
                {
                    var res = from val in _chrList
                              where val.Value == _selectedChromosome
                              select val.Key;
                    if (res == null || !res.Any())
                    {
                        errorMessage = string.Format("The selected chromosome {0} could not be found in the list of chromosomes supported by this array.", _selectedChromosome);
                        return false;
                    }

                    _intSelectedChromosome = Convert.ToInt32(res.ElementAt(0));
                }

                foreach (string file in files)
                {
                    // Cancel is checked between files, and the annotation loop and the writers
                    // check it as well.
                    if (IsCancelling)
                    {
                        errorMessage = "Cancelled";
                        return false;
                    }

                    if (!BuildCalvinDataTables(file, first, out errorMessage))
                            throw new Exception(errorMessage);
                    if (_onProgressUpdated != null)
                        _onProgressUpdated((double)++progressCount / (double)progressSteps);
                    first = false;
                    // Only the first file consults the SNP list, so it is dropped after that file.
                    _snpListProbes = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures inside set their message before throwing, so that message is kept. Only
                // exceptions from elsewhere get the generic text.
                if (errorMessage == null)
                    errorMessage = "A problem was detected with accessing the data for this report.";
                return false;
            }
        }

        /// <summary>
        /// Build the Calvin cytoscan genotyping data
        /// </summary>
        /// <param name="file"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool BuildCalvinDataTables(string file, bool first, out string errorMessage )
        {
            // Opens the file read-only. Only the first file's probeset table is read, so every
            // file is indexed by the first file's probeset arrays. Any exception becomes a message
            // and is rethrown for BuildDataTables to catch.
            errorMessage = null;
            CalvinData calData = null;
            CalvinProcessor calvinReader = null;
            FileStream str = null;
            
            try
            {
                // get probeset ID, chromosome, etc
                str = new FileStream(file, FileMode.Open, FileAccess.Read);
                calvinReader = CalvinProcessor.OpenCalvinData(str, out calData);
                if (first)
                {
                    if (! this.GetProbesetTableData(calData, calvinReader, file, out errorMessage))
                        return false;
                }
                var dgp = from q in calData.DataGroups where q.Name.Equals("Genotyping") select q;
                if (dgp.FirstOrDefault() == null)
                {
                    errorMessage = string.Format(Resources.DataGroupNotFoundMessage, exportParams.DataGroupNames[0], file);
                    return false;
                }
                return GetGenotypeData(calData, calvinReader, file, first, out errorMessage);
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("A problem was detected when reading the file {0}", file);
                throw new Exception(errorMessage);
            }
            finally
            {
                // Runs even when the FileStream constructor threw, in which case str is still
                // null and there is nothing to close.
                if (str != null)
                    str.Close();
                str = null;
                calvinReader = null;
                calData = null;
            }
        }

        /// <summary>
        /// Reads the Genotyping rows through a cursor, filters each one with CheckProbeset, and
        /// stores the kept rows under the file path.
        /// </summary>
        private bool GetGenotypeData(CalvinData calvinData, CalvinProcessor calvinReader, string file, bool firstFile, out string errorMessage)
        {
            var dg = from q in calvinData.DataGroups where q.Name.Equals("Genotyping") select q;
            if (dg.FirstOrDefault() == null)
            {
                errorMessage = string.Format(Resources.DataGroupNotFoundMessage, this.exportParams.DataGroupNames[0], file);
                return false;
            }

            List<KeyValuePair<string, TableDetails>> outputTables = new List<KeyValuePair<string, TableDetails>>();
            CalvinDataColumns colData = new CalvinDataColumns();
            DataGroup genoGrp = calvinData.DataGroups["Genotyping"];
            // The first table returned by GetCalvinDataColumns names both the data set and the
            // columns to read.
            if (!colData.GetCalvinDataColumns(genoGrp, ref outputTables, file, this.exportParams, out errorMessage, false))
                return false;
            DataSet genoSet = genoGrp.DataSets[outputTables[0].Key];
            int index = -1;
            int callCode = -1;
            string confidence = string.Empty;
            string signalA = string.Empty;
            string signalB = string.Empty;
            List<GenotypeTableData> data = new List<GenotypeTableData>();
            uint dataSetRowCount = calvinReader.GetDataSetRowCount(genoGrp.Name, genoSet.Name);
            // progressStep counts down to the halfway tick and is unsigned. With fewer than two
            // rows it starts at zero and wraps on the first decrement, so no halfway tick is sent.
            // An early stop before halfway also skips that tick.
            uint progressStep = dataSetRowCount / 2;
            bool endOfChromosome = false;
            using (IDataSetCursor cursor = calvinReader.OpenDataSet(genoGrp.Name, genoSet.Name, dataSetRowCount))
            {
                // endOfChromosome ends the read once CheckProbeset sees a row past the selected
                // chromosome or region. This relies on the rows being ordered by chromosome and
                // then position.
                while (cursor.HasNextRow() && endOfChromosome == false)
                {
                    progressStep--;
                    if (progressStep == 0)
                        if (_onProgressUpdated != null)
                            _onProgressUpdated((double)++progressCount / (double)progressSteps);
                    index = -1;
                    callCode = -1;
                    confidence = string.Empty;
                    signalA = string.Empty;
                    signalB = string.Empty;

                    cursor.NextRow();
                    bool go = true;
                    // Columns are read in list order. Once Index rejects the row the remaining
                    // columns are skipped, though columns listed before Index have already been
                    // read.
                    foreach (IndexedTableColumn idxCol in outputTables[0].Value.columns)
                    {
                        if (!go)
                            break;
                        IColumn colToRead = genoSet.Columns[idxCol.Index];
                        switch (idxCol.Column.ColumnName)
                        {
                            case "Index":
                                // Index is a row number into the probeset arrays read from the
                                // first file.
                                index = Convert.ToInt32(cursor.GetColumnValueObject(colToRead).ToString());
                                go = CheckProbeset(index, firstFile, ref endOfChromosome);
                                break;
                            case "Call":
                                callCode = Convert.ToInt32(cursor.GetColumnValueObject(colToRead).ToString());
                                break;
                            case "Confidence":
                                // Confidence keeps full precision, while the signals are rounded
                                // to four places, so 1.234567 becomes 1.2346. ToString uses the
                                // current culture.
                                confidence = Convert.ToDouble(cursor.GetColumnValueObject(colToRead)).ToString();
                                break;
                            case "ASignal":
                                signalA = Math.Round(Convert.ToDouble(cursor.GetColumnValueObject(colToRead)), 4).ToString();
                                break;
                            case "BSignal":
                                signalB = Math.Round(Convert.ToDouble(cursor.GetColumnValueObject(colToRead)), 4).ToString();
                                break;
                        }
                    }
                    // The chromosome stored with the row is looked up from the probeset arrays by
                    // the same index.
                    if (go)
                        data.Add(new GenotypeTableData(index, callCode, confidence, signalA, signalB, _chromosomes.GetValue(index).ToString()));
                }
            }
            // A file with no kept rows is recorded as not exported and still counts as success.
            if (data.Count < 1)
            {
                _filesNotExported.Add(file);
                data = null;
                genoSet = null;
                return true;
            }

            // Add throws if the same path appears twice in the file list, which ends in
            // BuildCalvinDataTables' catch.
            _genotypeFileData.Add(file, data);
            genoSet = null;

            return true;
        }

        /// <summary>
        /// Decides whether a row goes into the report. For the first file it applies the filters
        /// and records each kept probeset. For later files it only checks membership, so later
        /// files can never add probesets.
        /// </summary>
        private bool CheckProbeset(int index, bool first, ref bool endOfChromsome)
        {
            string probeset = _probesetNames.GetValue(index).ToString();

            if (first)
            {
                // A SNP list overrides the chromosome and region filters, and only list membership
                // counts. Duplicate IDs are guarded here but not in the Add further down.
                if (!string.IsNullOrEmpty(_selectedSNPList))
                {
                    if (_snpListProbes.ContainsKey(probeset))
                    {
                        if (!_probesetsInReport.ContainsKey(probeset))
                            _probesetsInReport.Add(probeset, index);
                        return true;
                    }
                    return false;
                }

                // With selected key 3, rows on chromosome 2 are skipped, rows on 3 are kept, and
                // the first row on 4 sets endOfChromosome. The region applies only within a
                // selected chromosome: with start 1000 and stop 5000, position 999 is skipped and
                // 5001 ends reading.
                if (_intSelectedChromosome != -1)
                {
                    int chr = Convert.ToInt32(_chromosomes.GetValue(index));
                    if (chr < _intSelectedChromosome)
                        return false;
                    if (chr > _intSelectedChromosome)
                    {
                        endOfChromsome = true; // no need to go past the end of the chromosome
                        return false;
                    }
                    if (_selectedBeginRegion > -1)
                    {
                        long pos = Convert.ToInt64(_positions.GetValue(index));
                        if (pos < _selectedBeginRegion)
                            return false;
                        if (pos > _selectedEndRegion)
                        {
                            endOfChromsome = true; // no need to go past the end of the region
                            return false;
                        }
                    }
                }

                // Throws if a probeset name repeats in the first file, which ends the read in the
                // callers' catch.
                _probesetsInReport.Add(probeset, index);
                return true;
            }

            return _probesetsInReport.ContainsKey(probeset);
        }

        /// <summary>
        /// Reads probeset name, position and chromosome for every row of the CopyNumber set into
        /// three parallel arrays. Each column goes into slot 0, 1 or 2 according to its name.
        /// </summary>
        private bool GetProbesetTableData(CalvinData calvinData, CalvinProcessor calvinReader, string file, out string errorMessage)
        {
            var dgp = from q in calvinData.DataGroups where q.Name.Equals("ProbeSets") select q;
            if (dgp.FirstOrDefault() == null)
            {
                errorMessage = string.Format(Resources.DataGroupNotFoundMessage, exportParams.DataGroupNames[0], file);
                return false;
            }
            List<KeyValuePair<string, TableDetails>> outputTables = new List<KeyValuePair<string, TableDetails>>();
            DataGroup psGrp = calvinData.DataGroups["ProbeSets"];
            DataSet copySet = psGrp.DataSets["CopyNumber"];
            CalvinDataColumns colData = new CalvinDataColumns();
            if (!colData.GetCalvinDataColumns(psGrp, ref outputTables, file, this.exportParams, out errorMessage, false))
                return false;

            // The array is sized to the selected column count, but only the three known names are
            // assigned a slot.
            IColumn[] valueCols = new Column[outputTables[0].Value.columns.Count];
            TableDetails outCols = outputTables[0].Value;
            for (int i = 0; i < outCols.columns.Count; i++)
            {
                switch (outCols.columns[i].Column.ColumnName)
                {
                    case "ProbeSetName":
                        valueCols[0] = copySet.Columns[outCols.columns[i].Index];
                        break;
                    case "Position":
                        valueCols[1] = copySet.Columns[outCols.columns[i].Index];
                        break;
                    case "Chromosome":
                        valueCols[2] = copySet.Columns[outCols.columns[i].Index];
                        break;
                }
            }
            IDictionary<IColumn, Array> values = calvinReader.ReadColumnValues("ProbeSets", "CopyNumber", valueCols);
            _probesetNames = values[valueCols[0]];
            _positions = values[valueCols[1]];
            _chromosomes = values[valueCols[2]];
            copySet = null;
            valueCols = null;
            return true;
        }

        /// <summary>
        /// Read the SNP list files to find the list of probesets to include in the report
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool GetProbesetsFromSnpList(out string errorMessage)
        {
            // Loads the list IDs into _snpListProbes, skipping a probeset_id header in any letter
            // case and ignoring repeats.
            errorMessage = null;
            SNPListReader snpReader = new SNPListReader();

            try
            {
                if (!snpReader.Open(_selectedSNPList))
                {
                    errorMessage = string.Format("The report cannot be generated because the SNP List {0} could not be read.", _selectedSNPList);
                    return false;
                }

                _snpListProbes = new Dictionary<string, int>();
                foreach (string probesetId in snpReader.SnpList)
                {
                    if (probesetId.ToLower() != "probeset_id")
                    {
                        if (!_snpListProbes.ContainsKey(probesetId))
                            _snpListProbes.Add(probesetId, -1);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("{0} The report cannot be generated.", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Get a checksum for the snp list file
        /// </summary>
        /// <returns></returns>
        private string CheckSumForSNPList()
        {
            // Sums every byte of the file and keeps the low eight bits, so the result lies between
            // 0 and 255. Bytes 200 and 100 sum to 300, and 300 & 0xFF gives 44. An int wraparound
            // on a large file does not change the low eight bits.
            byte[] snpListText = File.ReadAllBytes(_selectedSNPList);
            int checkSum = 0;
            foreach (byte val in snpListText)
                checkSum += val;
            checkSum &= 0xFF;
            return checkSum.ToString();
        }

        /// <summary>
        /// Loads the annotation metadata, then the RS ID, strand and alleles for each probeset,
        /// then the chromosome table. All three are needed before any result file is read.
        /// </summary>
        private bool GetDataFromAnnotFile(out string errorMessage)
        {
            errorMessage = null;
            _annotData = new Dictionary<string, GenotypeAnnotationData>();
            AnnotationReader annotReader = null;
            Dictionary<string, string> infoTableValues = null;

            try
            {
                // The filter keeps only rows whose ProbeSet_ID starts with S. The info table
                // values come back through the out parameter.
                annotReader = new AnnotationReader(_annotFileName, "Annotations", " where ProbeSet_ID like 'S%'", out infoTableValues);

                if (!StoreInfoTableValues(infoTableValues))
                {
                    errorMessage = string.Format("Required information could not be found in the annotation file {0}", _annotFileName);
                    return false;
                }

                int probesetIndex = -1;
                int dbSnpRSIDIndex = -1;
                int alleleAIndex = -1;
                int alleleBIndex = -1;
                int strandIndex = -1;

                for (int i = 0; i < annotReader.Columns.Length; i++)
                {
                    switch (annotReader.Columns[i])
                    {
                        case "ProbeSet_ID":
                            probesetIndex = i;
                            break;
                        case "dbSNP_RS_ID":
                            dbSnpRSIDIndex = i;
                            break;
                        case "Allele_A":
                            alleleAIndex = i;
                            break;
                        case "Allele_B":
                            alleleBIndex = i;
                            break;
                        case "Strand":
                            strandIndex = i;
                            break;
                    }
                }


                // Columns are found by name, so their order in the file does not matter, but all
                // five must be present.
                if (probesetIndex == -1 || dbSnpRSIDIndex == -1 || strandIndex == -1 || alleleAIndex == -1 || alleleBIndex == -1)
                {
                    errorMessage = string.Format("The annotation file {0} does not have the required columns.", _annotFileName);
                    return false;
                }

                while (annotReader.MoveNext())
                {
                    if (IsCancelling)
                    {
                        errorMessage = "Cancelled";
                        return false;
                    }
                    GenotypeAnnotationData annotData = new GenotypeAnnotationData(annotReader.Current[dbSnpRSIDIndex].ToString(), annotReader.Current[strandIndex].ToString(), annotReader.Current[alleleAIndex].ToString(), annotReader.Current[alleleBIndex].ToString());
                    // A repeated probeset ID makes Add throw, which the catch reports as a general
                    // reading problem.
                    _annotData.Add(annotReader.Current[probesetIndex].ToString(), annotData);
                }

                if (_onProgressUpdated != null)
                    _onProgressUpdated((double)++progressCount / (double)progressSteps);

                // The chromosome table is read through a second reader on the same file.
                if (!LoadChromosomeList())
                {
                    errorMessage = string.Format("A problem was detected with reading the chromosomes from the annotaton file {0}.  The report cannot be generated.", _annotFileName);
                    return false;
                }

                return true;
            }
            catch(Exception ex)
            {
                errorMessage = string.Format("A problem was detected with reading the annotation file {0}.", _annotFileName);
                return false;
            }
            finally
            {
                annotReader = null;
            }
        }

        /// <summary>
        /// All five info keys are required. Values found before a missing key are still stored in
        /// their fields.
        /// </summary>
        private bool StoreInfoTableValues(Dictionary<string, string> infoTableValues)
        {
            if (infoTableValues == null || infoTableValues.Count < 1)
                return false;

            if (!infoTableValues.ContainsKey(AffxResource.AnnotNetAffxAnnotBuild))
                return false;

            _annotNetAffxBuild = infoTableValues[AffxResource.AnnotNetAffxAnnotBuild];

            if (!infoTableValues.ContainsKey(AffxResource.AnnotArrayType))
                return false;

            _annotArrayType = infoTableValues[AffxResource.AnnotArrayType];

            if (!infoTableValues.ContainsKey(AffxResource.AnnotNCBIGenomeVersion))
                return false;

            _annotNCBIGenomeVersion = infoTableValues[AffxResource.AnnotNCBIGenomeVersion];

            if (!infoTableValues.ContainsKey(AffxResource.AnnotUSCSGenomeVersion))
                return false;

            _annotUSCSGenomeVersion = infoTableValues[AffxResource.AnnotUSCSGenomeVersion];

            if (!infoTableValues.ContainsKey(AffxResource.AnnotDbSnpVersion))
                return false;

            _annotDBSnpVersion = infoTableValues[AffxResource.AnnotDbSnpVersion];

            return true;
        }
        /// <summary>
        /// Read the chromosome info table and build a list of chromosomes
        /// </summary>
        /// <returns></returns>
        private bool LoadChromosomeList()
        {
            // Builds _chrList from the key and shortname columns. Keys are kept as strings, which
            // BuildDataTables converts to int.
            AnnotationReader annotReader = null;
            int chrKeyIndex = -1;
            int chrShortNameIndex = -1;
            try
            {
                annotReader = new AnnotationReader(_annotFileName, "Chromosome");

                for (int i = 0; i < annotReader.Columns.Length; i++)
                {
                    if (annotReader.Columns[i] == "key")
                        chrKeyIndex = i;

                    else if (annotReader.Columns[i] == "shortname")
                        chrShortNameIndex = i;
                }

                if (chrKeyIndex == -1 || chrShortNameIndex == -1)
                    return false;

                while (annotReader.MoveNext())
                {
                    string chrKey = annotReader.Current[chrKeyIndex].ToString();
                    string shortname = annotReader.Current[chrShortNameIndex].ToString();
                    // Short names starting with MT are left out, so those chromosomes cannot be
                    // selected and have no name for per-chromosome output. A repeated key makes
                    // Add throw, and the method returns false.
                    if (!shortname.StartsWith("MT"))
                        _chrList.Add(chrKey, shortname);
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

            finally
            {
                annotReader = null;
            }
        }
    }
}
