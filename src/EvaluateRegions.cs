using System.Collections.Generic;
using Utilities;

namespace Zensaro.AnalysisApplication.QCResults
{
    /// <summary>
    /// Builds delimiter-joined strings describing the copy-number segments and LOH calls that
    /// overlap one gene region, for one row of a gene report.
    /// </summary>
    public class EvaluateRegions
    {
        public string Id { get; private set; }
        public string Size { get; private set; }
        public string StartPosition { get; private set; }
        public string EndPosition { get; private set; }
        public string LOH { get; private set; }
        public List<string> DataProperties { get; private set; }

        /// <summary>
        /// Both region lists must be sorted by start position on the gene's chromosome, because
        /// each loop stops at the first region starting past the gene's end. Every output string
        /// ends with a trailing delimiter, e.g. two segments with ',' give Id "a,b,".
        /// </summary>
        public void EvaluateResultsFileData(GenomeRegion geneRegion, List<GenomeRegion> copyNumberRegions, List<GenomeRegion> LOHRegions, string delimiter, string noData)
        {
            ClearData();

            foreach (GenomeRegion region in copyNumberRegions)
            {
                // The blank slots are sized from the first region's property count, so every
                // region is assumed to carry the same number of properties, or indexing below
                // overflows or leaves slots short.
                if (DataProperties.Count == 0)
                {
                    //create the same number of blank spaces as properties
                    DataProperties = new List<string>(region.Properties.Count);
                    for (int index = 0; index < region.Properties.Count; index++)
                        DataProperties.Add(string.Empty);
                }

                // Regions ending before the gene are skipped rather than breaking, since later
                // regions in the sorted list may still overlap.
                if (region.EndPosition < geneRegion.StartPosition)
                    continue;

                //Since we are reading many copynumber regions for this segment data
                //once we read past the region then break out of the loop
                if (region.StartPosition > geneRegion.EndPosition)
                    break;

                if (!IncludeRegion(geneRegion, region.StartPosition, region.EndPosition))
                    continue;

                Id = Id + region.RegionDesc + delimiter;
                // Size counts both ends inclusively, e.g. 100 to 199 gives 100.
                Size = Size + (region.EndPosition - region.StartPosition + 1) + delimiter;
                StartPosition = StartPosition + region.StartPosition + delimiter;
                EndPosition = EndPosition + region.EndPosition + delimiter;

                for (int index = 0; index < region.Properties.Count; index++)
                    DataProperties[index] = DataProperties[index] + region.Properties[index] + delimiter;
            }

            // LOH stays at the noData marker unless an overlapping LOH region flags loss; when
            // nothing overlaps the result is noData, not empty.
            LOH = noData;
            foreach (GenomeRegion region in LOHRegions)
            {
                if (region.EndPosition < geneRegion.StartPosition)
                    continue;

                //Since we are reading many LOH regions for this segment data
                //once we read past the region then break out of the loop
                if (region.StartPosition > geneRegion.EndPosition)
                    break;

                if (!IncludeRegion(geneRegion, region.StartPosition, region.EndPosition))
                    continue;

                // The flag may be written as an integer or a two-decimal number, so both text
                // forms are matched; any other spelling of one is not recognised.
                if (region.Properties[0] == "1" || region.Properties[0] == "1.00")
                {
                    LOH = "LOH";
                    break;
                }
            }
        }

        /// <summary>
        /// Resets every output to empty and gives DataProperties a fresh empty list, which the
        /// copy-number loop relies on to size the property slots again.
        /// </summary>
        public void ClearData()
        {
            Id = string.Empty;
            Size = string.Empty;
            StartPosition = string.Empty;
            EndPosition = string.Empty;
            LOH = string.Empty;

            DataProperties = new List<string>();
        }

        /// <summary>
        /// Returns true when the two closed intervals overlap: either end of the other interval
        /// inside the gene region, or the other interval strictly enclosing it. Touching at one
        /// base counts as overlap.
        /// </summary>
        public bool IncludeRegion(IGenomeRegion region, int startPosition, int endPosition)
        {
            //does the start of the rgion lie inside the gene region
            if (startPosition >= region.StartPosition && startPosition <= region.EndPosition)
                return true;

            //does the end of the region lie inside the gene region
            if (endPosition >= region.StartPosition && endPosition <= region.EndPosition)
                return true;

            //is the gene region wholey contained withing the region
            if (startPosition < region.StartPosition && endPosition > region.EndPosition)
                return true;

            return false;
        }
    }
}
