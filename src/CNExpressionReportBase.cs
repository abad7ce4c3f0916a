/*
 * Builds the per-gene text fields of a copy-number and expression report. LoadGenomeFiles picks a
 * reader for the region file, opens it and the AED file, and records where the fold-change,
 * p-value and gene-symbol properties sit. It has to succeed before GetData, which reads AEDReader
 * and those indices. For one gene, GetData hands the copy-number and LOH regions to an
 * EvaluateRegions instance that backs the Segment* properties. It then joins data from each AED
 * probe set that IncludeRegion accepts for that gene into "//"-separated strings, writing "-" for
 * missing values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Utilities;

namespace Zensaro.AnalysisApplication.QCResults
{
    public class CNExpressionReportBase
    {
        private const string ArrayTypeHeader = "zensaro-array-type";
        private const string CalvinHGVersion = "zensaro-algorithm-param-genome-version";
        private const string HDF5HGVersion = "zensaro-CNReferenceHeader-algorithm-param-genome-version";
        private const string AEDFoldChangeTag = "tac:foldChange(aed:Rational)";
        private const string AEDPValueTag = "tac:pValue(aed:Rational)";
        private const string AEDGeneSymbolTag = "tac:geneSymbol(aed:String)";

        /// <summary>
        /// These strings are filled by GetData, each entry followed by "//", and Clear empties them
        /// before every gene.
        /// </summary>
        public string TCID { get; private set; }
        public string FoldChange { get; private set; }
        public string TcStart { get; private set; }
        public string TcEnd { get; private set; }
        public string PValue { get; private set; }
        public string GeneSymbol { get; private set; }
        
        /// <summary>
        /// Inclusive length of the last gene passed to GetData, as text: start 100 and end 199 give
        /// "100".
        /// </summary>
        public string GeneBoundarySize { get; private set; }
        public AEDFileReader AEDReader { get; private set; }
        public IGenomeFileReader RegionFileReader { get; private set; }

        /// <summary>
        /// The Segment* properties read from the EvaluateRegions built by the latest GetData call;
        /// before any call they read from the empty instance created with the field.
        /// </summary>
        public string SegmentId
        {
            get { return _evaluateRegions.Id; }
        }

        public string SegmentStartPosition
        {
            get { return _evaluateRegions.StartPosition; }
        }

        public string SegmentEndPosition
        {
            get { return _evaluateRegions.EndPosition; }
        }

        public List<string> SegmentsDataProperties
        {
            get { return _evaluateRegions.DataProperties; }
        }

        public string SegmentSize
        {
            get { return _evaluateRegions.Size; }
        }

        /// <summary>
        /// Computed on every read, so it always follows the latest GetData without being stored.
        /// </summary>
        public string PercentGeneOverlap
        {
            get { return GetPercentOverlap(); }
        }

        public string SegmentLOH
        {
            get { return _evaluateRegions.LOH; }
        }
        
        /// <summary>
        /// Separator between entries in every accumulated field; GetPercentOverlap also splits
        /// segment sizes on it.
        /// </summary>
        string delimiter = "//";
        /// <summary>
        /// Column positions in the AED property list, set by AEDFileIsValid; -1 marks an optional
        /// column the file lacks.
        /// </summary>
        int _foldChangeIndex = -1;
        int _pValueIndex = -1;
        int _geneSymbolIndex = -1;
        /// <summary>
        /// Text written in place of a missing or unreadable value.
        /// </summary>
        string noData = "-";
        private EvaluateRegions _evaluateRegions = new EvaluateRegions();

        public CNExpressionReportBase()
        {
            Clear();
        }

        /// <summary>
        /// For each "//"-separated segment size, gives the gene boundary size as a percentage of
        /// it, rounded to two decimals and followed by "//". Example: boundary 500 and sizes
        /// "2000//1000//" give "25//50//". Any parse failure, or an empty size on either side,
        /// yields a single "-" instead of a partial list.
        /// </summary>
        private string GetPercentOverlap()
        {
            try
            {
                if (string.IsNullOrEmpty(_evaluateRegions.Size) || string.IsNullOrEmpty(this.GeneBoundarySize))
                {
                    return noData;
                }

                string percentVal = string.Empty;
                double boundarySize = Convert.ToDouble(this.GeneBoundarySize);
                double regionSize = 0;
                // Both array items are the same delimiter; with RemoveEmptyEntries the trailing
                // "//" produces no empty value.
                var separator = new string[] { delimiter, delimiter };

                string[] values = _evaluateRegions.Size.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                foreach (var val in values)
                {
                    regionSize = Convert.ToDouble(val);
                    percentVal = percentVal + Math.Round(((boundarySize / regionSize) * 100), 2).ToString() + delimiter;
                }
                if (string.IsNullOrEmpty(percentVal))
                {
                    return noData;
                }
                return percentVal;
            }
            catch
            {
                return noData;
            }
        }

        /// <summary>
        /// A ".bed" extension in any case selects the BED reader and anything else is read as AED;
        /// AEDFile itself is always read with an AED reader.
        /// </summary>
        public bool LoadGenomeFiles(string regionFile, string AEDFile, out string errorMessage)
        {
            errorMessage = null;
            if (System.IO.Path.GetExtension(regionFile).ToLower() == ".bed")
            {
                RegionFileReader = new BedFileReader();
            }
            else
            {
                RegionFileReader = new AEDFileReader();
            }
            
            AEDReader = new AEDFileReader();
            
            try
            {
                // Because of &&, AEDFile is not opened when the region file fails. A false from
                // either Open returns false with errorMessage still null, while a thrown exception
                // becomes a message.
                if (RegionFileReader.Open(regionFile) && AEDReader.Open(AEDFile))
                {
                    return(AEDFileIsValid(AEDFile, out errorMessage));
                }
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = "The report cannot be generated because the following error was detected: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The fold-change lookup has no ContainsKey guard, so when it throws, the catch reports
        /// which columns are required and which optional; p-value and gene symbol just fall back to
        /// -1.
        /// </summary>
        private bool AEDFileIsValid(string aedFileName, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                _foldChangeIndex = AEDReader.Data.propertyDetail[AEDFoldChangeTag].Index;
                if (AEDReader.Data.propertyDetail.ContainsKey(AEDPValueTag))
                {
                    _pValueIndex = AEDReader.Data.propertyDetail[AEDPValueTag].Index;
                }
                else
                {
                    _pValueIndex = -1;
                }
                if (AEDReader.Data.propertyDetail.ContainsKey(AEDGeneSymbolTag))
                {
                    _geneSymbolIndex = AEDReader.Data.propertyDetail[AEDGeneSymbolTag].Index;
                }
                else
                {
                    _geneSymbolIndex = -1;
                }
                return true;
            }
            catch
            {
                errorMessage = string.Format("One or more of the required columns could not be found in the AED file {0}.", aedFileName);
                errorMessage = errorMessage + string.Format(" In addition to the columns bio:sequence(aed:String), bio:start(aed:Integer), bio:end(aed:Integer) and aed:name(aed:String), a columnm for the {0} must be in the file.", AEDFoldChangeTag);
                errorMessage = errorMessage + string.Format(" The columns {0} and {1} are optional.", AEDGeneSymbolTag, AEDPValueTag);
                return false;
            }
        }

        /// <summary>
        /// Order matters: EvaluateRegions is rebuilt first so the Segment* properties match this
        /// gene, Clear then drops the previous gene's strings, and only afterwards are probe sets
        /// on the gene's chromosome tested and appended.
        /// </summary>
        public void GetData(GenomeRegion geneRegion, List<GenomeRegion> copyNumberRegions, List<GenomeRegion> LOHRegions)
        {
            GeneBoundarySize = (geneRegion.EndPosition - geneRegion.StartPosition + 1).ToString();
            _evaluateRegions = new EvaluateRegions();
            _evaluateRegions.EvaluateResultsFileData(geneRegion, copyNumberRegions, LOHRegions, delimiter, noData);
            List<GenomeRegion> probeSetRegions = AEDReader.Data.GetGenomeDataForChromosome(geneRegion.Chr);
            Clear();
            foreach (GenomeRegion aedRegion in probeSetRegions)
            {
                if (_evaluateRegions.IncludeRegion(geneRegion, Convert.ToInt32(aedRegion.StartPosition), Convert.ToInt32(aedRegion.EndPosition)))
                {
                    TCID = TCID + aedRegion.RegionDesc + delimiter;
                    // A probe set without properties adds nothing to FoldChange, so FoldChange can
                    // hold fewer entries than TCID; TcStart and TcEnd get one per accepted probe
                    // set.
                    if (aedRegion.Properties != null && aedRegion.Properties.Count > 0)
                    {
                        FoldChange = FoldChange + aedRegion.Properties[_foldChangeIndex] + delimiter;
                    }
                    TcStart = TcStart + aedRegion.StartPosition + delimiter;
                    TcEnd = TcEnd + aedRegion.EndPosition + delimiter;
                    PValue = GetPropertyValue(aedRegion, _pValueIndex, PValue);
                    GeneSymbol = GetPropertyValue(aedRegion, _geneSymbolIndex, GeneSymbol);
                }
            }
        }

        /// <summary>
        /// Appends the property at index, or "-" when it is empty, then "//": p-values "0.01" then
        /// "" give "0.01//-//". With index -1 the whole result is replaced by a single "-", however
        /// many probe sets matched.
        /// </summary>
        private string GetPropertyValue(GenomeRegion aedRegion, int index, string currentValue)
        {
            string value = currentValue;
            if (index > -1)
            {
                if (String.IsNullOrEmpty(aedRegion.Properties[index]))
                {
                    value = value + noData;
                }
                else
                {
                    value = value + aedRegion.Properties[index];
                }
                value = value + delimiter;
            }
            else
            {
                value = noData;
            }
            return (value);
        }

        /// <summary>
        /// Resets only the accumulated probe-set strings; GeneBoundarySize and the segment data are
        /// left as they are.
        /// </summary>
        public void Clear()
        {
            TCID = String.Empty;
            FoldChange = String.Empty;
            TcStart = String.Empty;
            TcEnd = String.Empty;
            PValue = String.Empty;
            GeneSymbol = String.Empty;
        }
    }
}
