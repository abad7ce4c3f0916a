/*
 * Builds a tab-separated gene report. ExportGeneReport loads the genome and region files into a
 * GeneReportBase, parses the report parameters into exportParams and checks them, then hands over
 * to GenerateReport. GenerateReport walks every input file and, within each file, every region
 * from the region file. For each region, GeneReportBase.GetData is fed the chromosome's slices of
 * the first two loaded genome data lists. PostValues then copies the region, header parameter and
 * computed values into one reused row array, which is written as a line. geneReportBase is shared
 * state, so GetData must run before PostValues for each region.
 */
using System;
using System.Xml.XPath;
using Utilities;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace Zensaro.AnalysisApplication.QCResults.OncoScanExport
{
    /// <summary>
    /// Writes one tab-separated row per region of the region file for each input file, with the
    /// file's QC threshold result as the "Threshold Test" column.
    /// </summary>
    public class GeneReport:TableExport
    {
        /// <summary>
        /// Created fresh on each ExportGeneReport call; it holds the region file reader and the
        /// per-region results that PostValues reads after GetData.
        /// </summary>
        private GeneReportBase geneReportBase;
        /// <summary>
        /// Passed to the base formatting helpers GetOutputValue and SetPrecisionForFloat with each
        /// computed value.
        /// </summary>
        private string delimiter = ",";
        public bool ExportGeneReport(string[] files, string outputFilePath, XPathNavigator reportParameter, 
            Action<double> onProgressUpdated, Dictionary<string, List<KeyValuePair<string, string>>> paramValues, out string errorMessage)
        {
            geneReportBase = new GeneReportBase();
            // On a load failure the loader's errorMessage is returned unchanged and no output file
            // is opened.
            if (!geneReportBase.LoadGenomeFiles(reportParameter.GetAttribute("genome-file", string.Empty), out errorMessage))
            {
                return false;
            }
            // Fills exportParams, which the checks below and all of GenerateReport read, so it
            // must run before them.
            ParseReportParameters(reportParameter, "segmentDataGroupName");

            if (string.IsNullOrWhiteSpace(exportParams.DataGroupNames[0]))
                throw new System.ArgumentException("A DataGroup name must be specified.");
            if (exportParams.StateColumns.Count <= 0)
                throw new Exception("There must be at least one valid state column");
            if (exportParams.TableColumns.Count <= 0)
                throw new Exception("There must be at least one valid table column");

            // paramValues must contain a "qc-threshold" entry; otherwise the dictionary indexer
            // throws KeyNotFoundException before any output is written.
            return GenerateReport(files, outputFilePath, out errorMessage, onProgressUpdated,
                paramValues["qc-threshold"]);
        }

        private bool GenerateReport(string[] files, string outputFilePath, out string errorMessage, Action<double> onProgressUpdated, List<KeyValuePair<string, string>> qcThresholds)
        {
            // PostValues writes ten fixed columns and one per header parameter.
            int numderOfColumns = exportParams.HeaderParamColumns.Count() + 10;

            // Declared outside the try so the finally block can close it on every exit, including
            // cancellation and a failed load, which leaves the lines written so far in the file.
            StreamWriter streamWriter = null;
            errorMessage = null;
            int fileNumber = 0;
            try
            {
                // Passing false overwrites any existing file at outputFilePath rather than
                // appending.
                streamWriter = new StreamWriter(outputFilePath, false);
                streamWriter.WriteLine(string.Format("# Region File Used: {0}", geneReportBase.RegionFileReader.FileName));
                streamWriter.WriteLine(ReportColumnHeaders());

                // One array serves every row; PostValues resets and refills it, so no row keeps
                // values from the previous one.
                string[] values = new string[numderOfColumns];

                for (int fileIndex = 0; fileIndex < files.Count(); fileIndex++)
                {
                    try
                    {
                        // Cancellation is polled before each file and again before each region,
                        // returning false with "Cancelled" rather than throwing.
                        if (IsCancelling)
                        {
                            errorMessage = "Cancelled";
                            return false;
                        }

                        HDF5GenomeData hDF5GenomeData = new HDF5GenomeData();

                        List<GenomeData> genomeDataForAllChroms = null;
                        // A file that fails to load stops the whole report with the loader's
                        // message; rows from earlier files stay in the output.
                        if (!hDF5GenomeData.LoadFileData(files[fileIndex], exportParams, out genomeDataForAllChroms, out errorMessage))
                        {
                            return false;
                        }
                        foreach (GenomeRegion region in geneReportBase.RegionFileReader.Data.GenomeList)
                        {
                            if (IsCancelling)
                            {
                                errorMessage = "Cancelled";
                                return false;
                            }

                            // Entries 0 and 1 of the loaded list are read, so LoadFileData has to
                            // return at least two; both are narrowed to the region's chromosome
                            // before GetData.
                            geneReportBase.GetData(region, genomeDataForAllChroms[0].GetGenomeDataForChromosome(region.Chr), genomeDataForAllChroms[1].GetGenomeDataForChromosome(region.Chr));
                            // Each file gets its own threshold result, keyed by its path.
                            PostValues(region, files[fileIndex], qcThresholds.FirstOrDefault(q => q.Key == files[fileIndex]).Value, ref values);
                            // If no qcThresholds entry has this file's path as key, FirstOrDefault
                            // yields a default pair whose Value is null, and string.Join writes
                            // that column as empty.
                            streamWriter.WriteLine(string.Join("\t", values));

                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    // Progress counts finished files: with 4 files the callback receives 0.25,
                    // 0.5, 0.75 and 1.0.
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
        /// Column order must match ReportColumnHeaders: six file and region columns, then the
        /// header parameter values, then SegmentsDataProperties[1] under Median Log2 Ratio, [2]
        /// under Median BAF, [0] under State, and SegmentLOH under LOH; a missing property is
        /// written as "-".
        /// </summary>
        private void PostValues(GenomeRegion geneRegion, string file, string qcThreshold, ref string[] values)
        {
            int index = 0;
            // We Need to emmpy all columns before putting in values to make sure we don't
            // leave over data when the list of columns for the table becomes shorter!
            for (index = 0; index < values.Length; index++)
                values[index] = "-";

            index = 0;
            values[index++] = Path.GetFileName(file);
            values[index++] = ChomosomeParser.ConvertChromosomeToName(geneRegion.Chr);
            values[index++] = geneRegion.StartPosition.ToString();
            values[index++] = geneRegion.EndPosition.ToString();
            values[index++] = geneRegion.RegionDesc;
            values[index++] = qcThreshold;

            for(int i= 0; i<exportParams.HeaderParamColumns.Count();i++)
            {
                values[index++] = exportParams.HeaderParamColumns[i].HeaderValue;
            }
           
            if (geneReportBase.SegmentsDataProperties.Count > 1)
                values[index++] = SetPrecisionForFloat(geneReportBase.SegmentsDataProperties[1],3, delimiter);
            else
                values[index++] = "-";
            if (geneReportBase.SegmentsDataProperties.Count > 2)
                values[index++] = SetPrecisionForFloat(geneReportBase.SegmentsDataProperties[2],3, delimiter);
            else
                values[index++] = "-";
            if (geneReportBase.SegmentsDataProperties.Count > 0)
                values[index++] = GetOutputValue(geneReportBase.SegmentsDataProperties[0], delimiter);
            else
                values[index++] = "-";
            // This lands in the last slot, values.Length - 1, because numderOfColumns counts
            // exactly the columns written above.
            values[index] = geneReportBase.SegmentLOH;
        }

        private string ReportColumnHeaders()
        {
            // Each header parameter name is appended with a leading tab onto the Threshold Test
            // label, so the names fall between Threshold Test and Median Log2 Ratio, the same
            // position PostValues gives their values.
            string headerValues = string.Empty;
            foreach (HeaderParamColumn headerParamColumn in exportParams.HeaderParamColumns)
            {
                headerValues = headerValues + "\t" + headerParamColumn.ColumnName;
            }
            return string.Join("\t", "Filename", "Chromosome", "Start Position", "End Position", "Genes", 
                "Threshold Test" + headerValues, "Median Log2 Ratio", "Median BAF", "State", "LOH");
        }
    }
}
