/*
 * Picks a region file reader by extension and opens it, then passes one gene region at a time to
 * an EvaluateRegions instance. The Segment properties read back that instance's results, so they
 * reflect only the latest GetData call.
 */
using System.Collections.Generic;
using System.IO;
using Utilities;

namespace Zensaro.AnalysisApplication.QCResults
{
    public class GeneReportBase : TableExport
    {
        public IGenomeFileReader RegionFileReader { get; private set; }

        public string SegmentId
        {
            get {return _evaluateRegions.Id;}
        }
        public string SegmentStartPosition
        {
            get {return _evaluateRegions.StartPosition;}
        }
        public string SegmentEndPosition
        {
            get {return _evaluateRegions.EndPosition;}
        }
        public List<string> SegmentsDataProperties
        {
            get {return _evaluateRegions.DataProperties;}
        }
        public string SegmentSize
        {
            get {return _evaluateRegions.Size;}
        }
        public string SegmentLOH
        {
            get {return _evaluateRegions.LOH;}
        }

        public EvaluateRegions _evaluateRegions = new EvaluateRegions();
     
  
        public bool LoadGenomeFiles(string regionFile, out string errorMessage)
        {
            errorMessage = null;
            // Only a ".bed" extension, in any letter case, selects the BED reader; every other
            // extension, including none, falls back to the AED reader.
            if (Path.GetExtension(regionFile).ToLower() == ".bed")
                RegionFileReader = new BedFileReader();
            else
                RegionFileReader = new AEDFileReader();
            
            try
            {
                // Open's own result is returned as is; an exception instead becomes errorMessage
                // and the method returns false.
                return RegionFileReader.Open(regionFile);
            }
            catch (System.Exception ex)
            {
                errorMessage = "The report cannot be generated because the following error was detected: " + ex.Message;
            }

            return false;
        }

        public void GetData(GenomeRegion geneRegion,
                            List<GenomeRegion> copyNumberRegions, List<GenomeRegion> LOHRegions)
        {
            // Values from each overlapping segment are joined with commas, and LOH stays "-"
            // unless an overlapping region marks it.
            _evaluateRegions.EvaluateResultsFileData(geneRegion, copyNumberRegions, LOHRegions, ",", "-");
        }
    } //end of class
}
