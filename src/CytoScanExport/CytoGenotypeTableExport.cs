/*
 * Holds per-probeset genotype values: an annotation record that stores null strings as empty and
 * reads a strand marker, and a table row wrapper whose GetCallValue turns call codes given as
 * strings into genotype labels.
 */
using System;

using Zensaro.Data.Calvin;
using System.Xml.XPath;
using Zensaro.AnalysisApplication.QCResults.Properties;

namespace Zensaro.AnalysisApplication.QCResults.CytoScanExport
{
    internal class GenotypeAnnotationData
    {
        public string DBSnpRSID { get; private set; }
        public bool ReverseStrand { get; private set; }
        public string AlleleA { get; private set; }
        public string AlleleB { get; private set; }

        public GenotypeAnnotationData()
        {
        }

        public GenotypeAnnotationData(string dbSnpId, string strand, string alleleA, string alleleB)
        {
            // Null arguments are stored as empty strings here. The parameterless constructor
            // leaves every property null.
            this.DBSnpRSID = dbSnpId == null ? string.Empty : dbSnpId;
            // ReverseStrand is true only when strand is exactly "-"; null, "+" or any other text
            // gives false.
            if (strand != null) ReverseStrand = strand == "-";
            else ReverseStrand = false;
            AlleleA = alleleA == null ? string.Empty : alleleA;
            AlleleB = alleleB == null ? string.Empty : alleleB;
        }
    }

    internal class GenotypeTableData
    {
        // Simply a wrapper for the necessary data
        public int Index { get; private set; }
        public int Call { get; private set; }
        public string Confidence { get; private set; }
        public string SignalA { get; private set; }
        public string SignalB { get; private set; }
        public string Chr { get; private set; }

        public GenotypeTableData(int index, int call, string confidence, string signalA, string signalB, string chr)
        {
            Index = index;
            Call = call;
            Confidence = confidence;
            SignalA = signalA;
            SignalB = signalB;
            Chr = chr;
        }

        /// <summary>
        /// Reads only its argument, not Call. "6" gives "AA", "7" gives "BB", "8" gives "AB", and
        /// anything else, including null, gives "NoCall".
        /// </summary>
        public string GetCallValue(string call)
        {
            switch (call)
            {
                case "6":
                    return "AA";
                case "7":
                    return "BB";
                case "8":
                    return "AB";
            }

            return "NoCall";
        }
    }
}
