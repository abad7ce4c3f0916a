using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using Utilities;

namespace Zensaro.AnalysisApplication.QCResults.CytoScanExport
{
    /// <summary>
    /// Writes one row for each file and gene region, carrying the CN state and LOH, along with the
    /// user-supplied QC threshold.
    /// </summary>
    public class CytoGeneReport : TableExport
    {
        private GeneReportBase geneReportBase;
        /// <summary>
        /// Multi-valued segment fields are comma-joined, and trailing commas are removed on output.
        /// </summary>
        private string delimiter = ",";

        /// <summary>
        /// Exports the gene report.
        /// </summary>
        /// <param name="files">An array of file names</param>
        /// <param name="outputFilePath">A path to the output file</param>
        /// <param name="reportParameter">A parameter navigator</param>
        /// <param name="onProgressUpdated">An action that will be called when the percentage completed changes.</param>
        /// <param name="paramValues"> holds a list values specified by the user. Expected key=value pair. In the current instance only "qc-threshold" is expected.
        /// It should contain the value/values specified using -param qc-threshold = x 1.x 2
        /// "x" is mandatory and should be the first value and there are no restrictions on the number of optional values.
        /// For example if "-param qc-threshold= 1.5 2 3 4" is called then this dictionary should contain "1.5 2 3 4"</param>
        /// <returns></returns>
        public bool ExportGeneReport(String[] files, String outputFilePath, XPathNavigator reportParameter, Action<double> onProgressUpdated, Dictionary<String, List<KeyValuePair<String, String>>> paramValues, out string errorMessage)
        {
            errorMessage = string.Empty;
            geneReportBase = new GeneReportBase();
            if (!geneReportBase.LoadGenomeFiles(reportParameter.GetAttribute("genome-file", string.Empty), out errorMessage))
            {
                return false;
            }

            ParseReportParameters(reportParameter);

            #region Check parameters
            if (string.IsNullOrWhiteSpace(exportParams.DataGroupNames[0]))
            {
                throw new ArgumentException("A data group name must be specified.");
            }

            if (exportParams.TableColumns.Count <= 0)
            {
                throw new Exception("There must be at least one valid table column");
            }

            // paramValues must not be null. The "qc-threshold" list holds one (file path, result)
            // entry per result file.
            if (!paramValues.ContainsKey("qc-threshold"))
                throw new Exception("The qc threshold value was not provided");
            #endregion

            return GenerateReport(files, outputFilePath, out errorMessage, onProgressUpdated, paramValues["qc-threshold"]);
        }

        private bool GenerateReport(String[] files, String outputFilePath, out string errorMessage, Action<double> onProgressUpdated, List<KeyValuePair<string, string>> qcThresholds)
        {
            StreamWriter resultsWriter = null;
            errorMessage = null;
            // 8 fixed cells: filename, chromosome, start, end, genes, threshold test, state and LOH
            int totalOutputFields = exportParams.HeaderParamColumns.Count() + 8;
            int currentFileCount = 0;
            
            try
            {
                resultsWriter = new StreamWriter(outputFilePath, false);

                resultsWriter.WriteLine(string.Format("# Region File Used: {0}", geneReportBase.RegionFileReader.FileName));
                resultsWriter.WriteLine(ReportColumnHeaders());

                string[] values = new string[totalOutputFields];

                for (int i = 0; i < files.Count(); i++)
                {
                    try
                    {

                        if (IsCancelling)
                        {
                            errorMessage = "Cancelled";
                            return false;
                        }

                        List<GenomeData> genomeCnData = null;  // generics are scary now.

                        // Get the data needed for all regions in the results file.
                        CalvinGenomeData genomeData = new CalvinGenomeData();
                        if (!genomeData.GetGenomeData(files[i], exportParams, out genomeCnData, out errorMessage))
                        {
                            return false;
                        }

                        foreach (GenomeRegion geneRegion in geneReportBase.RegionFileReader.Data.GenomeList)
                        {
                            if (IsCancelling)
                            {
                                errorMessage = "Cancelled";
                                return false;
                            }

                            geneReportBase.GetData(geneRegion, genomeCnData[0].GetGenomeDataForChromosome(geneRegion.Chr),
                                genomeCnData[1].GetGenomeDataForChromosome(geneRegion.Chr));
                            // Every row carries the threshold result of its own file.
                            PostValues(geneRegion, files[i], qcThresholds.FirstOrDefault(q => q.Key == files[i]).Value, ref values);
                            resultsWriter.WriteLine(String.Join("\t", values));

                        }//end.  foreach( geneRegion... ) 
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    currentFileCount++;

                    if (onProgressUpdated != null)
                    {
                        onProgressUpdated((double)currentFileCount / files.Length);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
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
        }

        private void PostValues(GenomeRegion geneRegion, string file, string qcThreshold, ref string[] values)
        {
            int index = 0;
            for (index = 0; index < values.Length; index++)
            {
                values[index] = noData;
            }


            index = 0;
            values[index++] = Path.GetFileName(file);
            values[index++] = ChomosomeParser.ConvertChromosomeToName(geneRegion.Chr);
            values[index++] = geneRegion.StartPosition.ToString();
            values[index++] = geneRegion.EndPosition.ToString();
            values[index++] = geneRegion.RegionDesc;
            values[index++] = qcThreshold;
            for (int j = 0; j < exportParams.HeaderParamColumns.Count(); j++)
            {
                values[index++] = exportParams.HeaderParamColumns[j].HeaderValue;
            }


            if (geneReportBase.SegmentsDataProperties.Count > 0)
            {
                values[index++] = GetOutputValue(geneReportBase.SegmentsDataProperties[0], delimiter);
            }
            else
            {
                // With no segment data, the State cell keeps its "-" and the index moves on, so
                // LOH still lands in its own column.
                index++;
            }

            // SegmentLOH is written without GetOutputValue, so a null or empty value is not
            // replaced with "-".
            values[index] = geneReportBase.SegmentLOH;
        }

        private string ReportColumnHeaders()
        {
            string headerParams = string.Empty;
            foreach (HeaderParamColumn item in exportParams.HeaderParamColumns)
            {
                headerParams += "\t" + item.ColumnName;
            }
            // Each name is led by a tab, so no header columns add no column.

            return String.Join("\t", new string[] { 
                "Filename" 
                , "Chromosome"
                , "Start Position"
                , "End Position"
                , "Genes"
                , "Threshold Test" + headerParams
                , "State"  //Unlike others, it's a state now.
                , "LOH"
           });
        }
    }
}
