/*
 * Writes a tab-separated copy number and expression table. ExportCNExpressionReport loads the
 * region and AED files into a CNExpressionReportBase, fills the inherited exportParams from the
 * XML parameters and checks them, then hands off to GenerateReport. GenerateReport writes two
 * file-used lines and the header row. Then, for each input file, it reads that file's genome data
 * and, for every region in the region file, asks cnExpReport to compute the region's values, which
 * PostValues copies into one reused row array. The cnExpReport field is set per export call and
 * read by all three helpers, so they depend on ExportCNExpressionReport having loaded it first.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using Zensaro.AnalysisApplication.QCResults.Properties;
using Utilities;

namespace Zensaro.AnalysisApplication.QCResults.CytoScanExport
{
    public class CytoCNExpressionReport : TableExport
    {
        /// <summary>
        /// Created fresh on each export call; it holds the region and AED readers and the
        /// per-region values that GetData fills and PostValues reads.
        /// </summary>
        private CNExpressionReportBase cnExpReport;
        /// <summary>
        /// Only its first character, '/', is used by GetOutputValue, which trims trailing slashes
        /// from each multi-value cell.
        /// </summary>
        private string delimiter = "//";

        public bool ExportCNExpressionReport(string[] files, string outputFilePath, XPathNavigator reportParameter,
            Action<double> onProgressUpdated, out string errorMessage)
        {
            errorMessage = string.Empty;
            cnExpReport = new CNExpressionReportBase();
            // Both paths come from attributes of the report parameter element, and a missing
            // attribute reads as an empty string. A load failure returns false with the loader's
            // message, before any output file is created.
            if (!cnExpReport.LoadGenomeFiles(reportParameter.GetAttribute("genome-file", string.Empty), reportParameter.GetAttribute("aed-file", string.Empty), out errorMessage))
            {
                return false;
            }

            // exportParams must already be non-null, because ParseReportParameters assigns its
            // lists; it also throws when the DataGroupName attribute is empty.
            ParseReportParameters(reportParameter);

            #region Check parameters
            // These checks throw instead of returning false, and they run outside GenerateReport's
            // catch, so the caller receives the exception.
            if (string.IsNullOrWhiteSpace(exportParams.DataGroupNames[0]))
            {
                throw new ArgumentException("A data group name must be specified.");
            }

            if (exportParams.TableColumns.Count <= 0)
            {
                throw new Exception("There must be at least one valid table column");
            }
            #endregion

            return GenerateReport(files, outputFilePath, out errorMessage, onProgressUpdated);
        }//end.  ExportCNExpressionReport(...)

        private bool GenerateReport(String[] files, String outputFilePath, out string errorMessage, Action<double> onProgressUpdated)
        {
            StreamWriter resultsWriter = null;
            errorMessage = null;
            // The 19 fixed cells are filename, gene, chromosome, start, end, boundary size, CN
            // state, segment ID, start, end, size, overlap, plus the 7 cells from LOH to gene
            // symbol. The array holds exactly the cells PostValues writes, one per header column.
            int totalOutputFields = exportParams.HeaderParamColumns.Count() + 19;
            int currentFileCount = 0;

            try
            {
                // Passing false overwrites any existing file at this path.
                resultsWriter = new StreamWriter(outputFilePath, false);

                resultsWriter.WriteLine(string.Format("# Region File Used: {0}", cnExpReport.RegionFileReader.FileName));
                resultsWriter.WriteLine(string.Format("# AED File Used: {0}", cnExpReport.AEDReader.FileName));
                resultsWriter.WriteLine(ReportColumnHeaders());

                // One array is reused for every row; PostValues resets it to noData before filling
                // it.
                string[] values = new string[totalOutputFields];

                foreach (string file in files)
                {
                    try
                    {
                        // IsCancelling is backed by a static field, so setting it on any
                        // TableExport instance stops this loop too; returning inside the try still
                        // runs finally, which closes the writer on the partial file.
                        if (IsCancelling)
                        {
                            errorMessage = "Cancelled";
                            return false;
                        }

                        List<GenomeData> genomeCnData = null;  // generics are scary now.

                        // Get the data needed for all regions in the results file.
                        CalvinGenomeData genomeData = new CalvinGenomeData();
                        // On failure the reader's message is returned as is, and rows already
                        // written for earlier files stay in the output.
                        if (!genomeData.GetGenomeData(file, exportParams, out genomeCnData, out errorMessage))
                        {
                            return false;
                        }

                        foreach (GenomeRegion geneRegion in cnExpReport.RegionFileReader.Data.GenomeList)
                        {
                            if (IsCancelling)
                            {
                                errorMessage = "Cancelled";
                                return false;
                            }

                            // Entries 0 and 1 are passed as the two data sets for the region's
                            // chromosome; a list with fewer than two entries throws, and the outer
                            // catch turns that into false.
                            cnExpReport.GetData(geneRegion, genomeCnData[0].GetGenomeDataForChromosome(geneRegion.Chr), genomeCnData[1].GetGenomeDataForChromosome(geneRegion.Chr));
                            PostValues(geneRegion, file, ref values);
                            resultsWriter.WriteLine(String.Join("\t", values));
                        } //end. foreach( genomeRegion... ) 
                    }
                    catch (Exception)
                    {
                        // Rethrown unchanged, so the outer catch records the message and returns
                        // false.
                        throw;
                    }

                    currentFileCount++;

                    if (onProgressUpdated != null)
                    {
                        // This is the fraction of files finished, for example 3 of 4 files gives
                        // 0.75. With an empty files array this never runs and only the header
                        // lines are written.
                        onProgressUpdated((double)currentFileCount / files.Length);
                    }
                }//end.  foreach( file ...)

                return true;
            }
            catch (Exception ex)
            {
                // Every exception ends here as false with its message. The finally block closes
                // the writer, so the partial file is flushed.
                errorMessage = ex.Message;
                return false;
            }
            finally
            {
                if (resultsWriter != null)
                {
                    resultsWriter.Close();
                }
            }
        }//end. GenerateReport()  

        private void PostValues(GenomeRegion geneRegion, string file, ref string[] values)
        {
            int index = 0;
            // Resets every cell so a value from the previous region never carries over when a
            // later cell is skipped.
            for (index = 0; index < values.Length; index++)
            {
                values[index] = noData;
            }

            index = 0;
            values[index++] = Path.GetFileName(file);

            values[index++] = geneRegion.RegionDesc;
            values[index++] = ChomosomeParser.ConvertChromosomeToName(geneRegion.Chr);
            values[index++] = geneRegion.StartPosition.ToString();
            values[index++] = geneRegion.EndPosition.ToString();
            values[index++] = cnExpReport.GeneBoundarySize;
            // Only the first segment property is shown; without any, the cell stays noData.
            if (cnExpReport.SegmentsDataProperties.Count > 0)
            {
                values[index++] = GetOutputValue(cnExpReport.SegmentsDataProperties[0], delimiter);
            }
            else
            {
                values[index++] = noData;
            }

            // GetOutputValue gives noData for null or empty text and trims trailing '/'
            // characters, so "12//34//" becomes "12//34".
            values[index++] = GetOutputValue(cnExpReport.SegmentId, delimiter);
            values[index++] = GetOutputValue(cnExpReport.SegmentStartPosition, delimiter);
            values[index++] = GetOutputValue(cnExpReport.SegmentEndPosition, delimiter);
            values[index++] = GetOutputValue(cnExpReport.SegmentSize, delimiter);
            values[index++] = GetOutputValue(cnExpReport.PercentGeneOverlap, delimiter);

            // Header parameter values follow Percent Gene Overlap and are the same on every row,
            // matching where ReportColumnHeaders puts their names; with 2 header columns the row
            // has 21 cells.
            for (int j = 0; j < exportParams.HeaderParamColumns.Count(); j++)
            {
                values[index++] = exportParams.HeaderParamColumns[j].HeaderValue;
            }

            values[index++] = GetOutputValue(cnExpReport.SegmentLOH, delimiter);
            values[index++] = GetOutputValue(cnExpReport.TCID, delimiter);
            values[index++] = GetOutputValue(cnExpReport.FoldChange, delimiter);
            values[index++] = GetOutputValue(cnExpReport.TcStart, delimiter);
            values[index++] = GetOutputValue(cnExpReport.TcEnd, delimiter);
            values[index++] = GetOutputValue(cnExpReport.PValue, delimiter);
            values[index++] = GetOutputValue(cnExpReport.GeneSymbol, delimiter);
        }

        /// <summary>
        /// The column names here and the writes in PostValues must stay in the same order and
        /// count.
        /// </summary>
        private string ReportColumnHeaders()
        {
            string headerParams = string.Empty;
            foreach (HeaderParamColumn item in exportParams.HeaderParamColumns)
            {
                headerParams += "\t" + item.ColumnName;
            }
            // headerParams is a single string, each name led by a tab, so it is appended to the
            // column before it. When there are no header columns it adds no column.

            return String.Join("\t", new string[] { 
                "Filename" 
                , "Gene"
                , "Chromosome"
                , "Gene Start Position"
                , "Gene End Position"
                , "Gene Boundary Size (bp)"

                //Order is important!  Must be consistent w/ content
                , "CN State"  
                , "SegmentID" 
                , "Segment Start Position"
                , "Segment End Position"
                , "Segment Size (bp)"

                , "Percent Gene Overlap" + headerParams
                , "LOH" 
                , "TCID"
                , "Fold Change"
                , "TCID Start Position"
                , "TCID End Position"
                , "TCID P-Value"
                , "TCID Gene Symbol"
           });
        }
    }
}
