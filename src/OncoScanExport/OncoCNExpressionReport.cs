/*
 * Writes a tab-separated report that joins each region of a region file with copy-number segment
 * results and expression values. ExportGeneExpressionReport loads the genome, region and AED files
 * into a CNExpressionReportBase, parses the report parameters into exportParams and checks them
 * before GenerateReport runs. GenerateReport loops over files, then regions. For each region,
 * CNExpressionReportBase.GetData computes the segment and expression fields from the chromosome's
 * slices of the first two loaded genome data lists. PostValues then copies those fields into one
 * reused row array that is written as a line. geneReport is shared between these steps, so GetData
 * must precede PostValues for every region.
 */
using System;
using System.Xml.XPath;
using Utilities;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace Zensaro.AnalysisApplication.QCResults.OncoScanExport
{
    public class OncoCNExpressionReport : OncoScanTableExporter
    {
        /// <summary>
        /// Passed to GetOutputValue and SetPrecisionForFloat with every computed value; being
        /// protected, it is visible to subclasses.
        /// </summary>
        protected string delimiter = "//";
        /// <summary>
        /// Replaced on each export call; it holds the region and AED readers and the fields
        /// computed by the latest GetData call.
        /// </summary>
        private CNExpressionReportBase geneReport;
        
        public bool ExportGeneExpressionReport(string[] files, string outputFilePath,
            XPathNavigator reportParameter, Action<double> onProgressUpdated, out string errorMessage)
        {
            errorMessage = string.Empty;

            geneReport = new CNExpressionReportBase();
            // Both the genome-file and aed-file attributes are read; a load failure returns false
            // with the loader's message before any output file is opened.
            if (!geneReport.LoadGenomeFiles(reportParameter.GetAttribute("genome-file", string.Empty),
                reportParameter.GetAttribute("aed-file", string.Empty), out errorMessage))
            {
                return false;
            }
            // The data group parameter is named SegmentDataGroup here, unlike in the gene report;
            // this call must run before the checks, which read exportParams.
            ParseReportParameters(reportParameter, "SegmentDataGroup");

            if (string.IsNullOrWhiteSpace(exportParams.DataGroupNames[0]))
                throw new ArgumentException("A DataGroup name must be specified.");
            if (exportParams.StateColumns.Count <= 0)
                throw new Exception("There must be at least one valid state column");
            if (exportParams.TableColumns.Count <= 0)
                throw new Exception("There must be at least one valid table column");

            return GenerateReport(files, outputFilePath, out errorMessage, onProgressUpdated);
        }

        private bool GenerateReport(string[] files, string outputFilePath, out string errorMessage, Action<double> onProgressUpdated)
        {
            // PostValues writes 21 fixed columns and one per header parameter.
            int numderOfColumns = exportParams.HeaderParamColumns.Count() + 21;

            // Kept outside the try so the finally block closes it on every return, including
            // cancellation and a failed region, leaving the rows already written in the file.
            StreamWriter streamWriter = null;
            errorMessage = string.Empty;
            int fileNumber = 0;
            try
            {
                // Overwrites any existing file rather than appending.
                streamWriter = new StreamWriter(outputFilePath, false);
                // The two comment lines record which region and AED files were read; the column
                // header line follows them.
                streamWriter.WriteLine(string.Format("# Region File Used: {0}", geneReport.RegionFileReader.FileName));
                streamWriter.WriteLine(string.Format("# AED File Used: {0}", geneReport.AEDReader.FileName));
                streamWriter.WriteLine(ReportColumnHeaders());

                // Reused for every row; PostValues resets each slot to "-" before filling it.
                string[] values = new string[numderOfColumns];

                for (int fileIndex = 0; fileIndex < files.Count(); fileIndex++)
                {
                    // Cancellation is polled per file and per region, returning false with
                    // "Cancelled" rather than throwing.
                    if (IsCancelling)
                    {
                        errorMessage = "Cancelled";
                        return false;
                    }

                    HDF5GenomeData hDF5GenomeData = new HDF5GenomeData();
                    List<GenomeData> genomeDataForAllChroms = null;
                    try
                    {
                        genomeDataForAllChroms = null;

                        // A load failure ends the whole export with the loader's message; rows
                        // from earlier files remain.
                        if (!hDF5GenomeData.LoadFileData(files[fileIndex], exportParams, out genomeDataForAllChroms, out errorMessage))
                        {
                            return false;
                        }
                        foreach (GenomeRegion region in geneReport.RegionFileReader.Data.GenomeList)
                        {
                            if (IsCancelling)
                            {
                                errorMessage = "Cancelled";
                                return false;
                            }
                            // A failing region stops the report with errorMessage naming the file.
                            try
                            {
                                // Entries 0 and 1 of the loaded list are read, so LoadFileData
                                // must return at least two; each is narrowed to the region's
                                // chromosome.
                                geneReport.GetData(region, 
                                    genomeDataForAllChroms[0].GetGenomeDataForChromosome(region.Chr),
                                    genomeDataForAllChroms[1].GetGenomeDataForChromosome(region.Chr));
                                PostValues(region, files[fileIndex], ref values);
                                streamWriter.WriteLine(string.Join("\t", values));
                            }
                            catch (Exception)
                            {
                                
                                // Any exception from GetData, PostValues or the write becomes this
                                // message naming the full input path, and the method returns false
                                // instead of throwing; the exception itself is dropped.
                                errorMessage = string.Format("A problem was detected with exporting the file {0}", files[fileIndex]);
                                return false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    // Progress counts whole files: for example, 2 of 5 files done reports 0.4.
                    fileNumber++;

                    if (onProgressUpdated != null)
                        onProgressUpdated((double)fileNumber / (double)files.Length);
                }
                errorMessage = null;
                return true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (streamWriter != null)
                    streamWriter.Close();
            }

        }

        /// <summary>
        /// Order matches ReportColumnHeaders. First come file name, gene, chromosome, gene start
        /// and end, and boundary size, then CN State from SegmentsDataProperties[0] and five
        /// segment columns. After the header parameter values come LOH, [1] and [2] as Median Log2
        /// Ratio and Median BAF, and six TCID columns, for 21 fixed columns in all.
        /// </summary>
        private void PostValues(GenomeRegion geneRegion, string file, ref string[] values)
        {
            int index = 0;
            // We Need to emmpy all columns before putting in values to make sure we don't
            // leave over data when the list of columns for the table becomes shorter!
            for (index = 0; index < values.Length; index++)
                values[index] = "-";

            index = 0;
            values[index++] = Path.GetFileName(file);
            values[index++] = geneRegion.RegionDesc;
            values[index++] = ChomosomeParser.ConvertChromosomeToName(geneRegion.Chr);
            values[index++] = geneRegion.StartPosition.ToString();
            values[index++] = geneRegion.EndPosition.ToString();
            values[index++] = geneReport.GeneBoundarySize;
            // When a property is missing, index is only advanced, so the slot keeps the "-"
            // written by the reset loop and every later column stays aligned with its header.
            if (geneReport.SegmentsDataProperties.Count > 0)
                values[index++] = GetOutputValue(geneReport.SegmentsDataProperties[0], delimiter);
            else
                index++;
            values[index++] = GetOutputValue(geneReport.SegmentId, delimiter);
            values[index++] = GetOutputValue(geneReport.SegmentStartPosition, delimiter);
            values[index++] = GetOutputValue(geneReport.SegmentEndPosition, delimiter);
            values[index++] = GetOutputValue(geneReport.SegmentSize, delimiter);
            values[index++] = GetOutputValue(geneReport.PercentGeneOverlap, delimiter);

            for (int i = 0; i < exportParams.HeaderParamColumns.Count(); i++)
            {
                values[index++] = exportParams.HeaderParamColumns[i].HeaderValue;
            }
            // LOH goes through GetOutputValue here, whereas the gene report writes SegmentLOH
            // unformatted.
            values[index++] = GetOutputValue(geneReport.SegmentLOH, delimiter);
            if (geneReport.SegmentsDataProperties.Count > 1)
                values[index++] = SetPrecisionForFloat(geneReport.SegmentsDataProperties[1],3, delimiter);
            else
                index++;
            if (geneReport.SegmentsDataProperties.Count > 2)
                values[index++] = SetPrecisionForFloat(geneReport.SegmentsDataProperties[2],3, delimiter);
            else
                index++;
            // The six expression columns come from geneReport's TCID fields set by GetData. The
            // last write lands in slot values.Length - 1, since 21 counts exactly these fixed
            // columns.
            values[index++] = GetOutputValue(geneReport.TCID, delimiter);
            values[index++] = GetOutputValue(geneReport.FoldChange, delimiter);
            values[index++] = GetOutputValue(geneReport.TcStart, delimiter);
            values[index++] = GetOutputValue(geneReport.TcEnd, delimiter);
            values[index++] = GetOutputValue(geneReport.PValue, delimiter);
            values[index++] = GetOutputValue(geneReport.GeneSymbol, delimiter);
        }

        private string ReportColumnHeaders()
        {
            // Header parameter names go after Percent Gene Overlap, the same position PostValues
            // gives their values, between the segment columns and LOH.
            string headerValues = string.Empty;
            foreach (HeaderParamColumn headerParamColumn in exportParams.HeaderParamColumns)
            {
                headerValues = headerValues + "\t" + headerParamColumn.ColumnName;
            }
            // Each header column brings its own leading tab, so with none there is no empty column.
            return string.Join("\t", "Filename", "Gene", "Chromosome", "Gene Start Position", "Gene End Position", "Gene Boundary Size (bp)",
                 "CN State", "SegmentID", "Segment Start Position", "Segment End Position", "Segment Size (bp)", "Percent Gene Overlap"
                  + headerValues, "LOH", "Median Log2 Ratio", "Median BAF", "TCID", "Fold Change", "TCID Start Position", "TCID End Position",
                  "TCID P-Value", "TCID Gene Symbol");
        }
    }
}
