using System;
using System.Collections.Generic;
using System.Linq;

namespace Zensaro.AnalysisApplication.QCResults
{
    /// <summary>
    /// Unpacks up to three 10-bit allele peak sub-values from one long. Sub-value i sits in bits
    /// 10*i to 10*i+9.
    /// </summary>
    public  class AllelePeaksValue
    {
        // bit count per sub-value
        public static int BIT_COUNT_PER_SUBVALUE = 10;
        // sub-value count per value
        public static int SUBVALUE_COUNT_PER_VALUE = 3;
        private long longValue;
 
        /// <summary>
        /// Constructor.
        /// </summary>
        public AllelePeaksValue(long longValue)
        {
            this.longValue = longValue;
        }

        /// <summary>
        /// Gets sub-value count per value.
        /// </summary>
        public static int getCompositeValueCount()
        {
            return SUBVALUE_COUNT_PER_VALUE;
        }

        /// <summary>
        /// Gets sub-value from a number at the specific index.
        /// </summary>
        public float getSubvalue(int index)
        {
            long subvalue = getSubvalue(longValue, BIT_COUNT_PER_SUBVALUE, index);
 
            // A code of 0 means the peak is absent. Other codes map to (code-1)/170 - 3; for
            // example, 511 gives 0.0 and 1 gives -3.0.
            if (subvalue == 0)
                return float.NaN;
            else
                return (float)((subvalue - 1) / 170.0 - 3.0);
        }

        /// <summary>
        /// Gets sub-value from a number at the specific index.
        /// </summary>
        private long getSubvalue(long value, int bitsPerSubvalue, int subvalueIndex)
        {
            int shift = bitsPerSubvalue * subvalueIndex;
            // The mask is 0x3FF for 10 bits. For example, index 1 reads bits 10 to 19.
            return (value >> shift) & ((1 << bitsPerSubvalue) - 1);
        }

        public string GetFormattedAllelePeakValues()
        {
            IList<float> allelePeaks = GetAllelePeakValues();
            return GetFormattedAllelePeakValues(allelePeaks);
        }
        public string GetFormattedAllelePeakValues(System.Collections.Generic.IList<float> allelePeaks)
        {
            string ret = string.Empty;
            foreach (float val in allelePeaks)
            {
                // The invariant culture keeps the decimal separator a point, apart from the list
                // separator.
                ret += val.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
            }
            return ret.TrimEnd(',');
        }

        public System.Collections.Generic.IList<float> GetAllelePeakValues()
        {
            List<float> allelePeaks = new List<float>();
            for (int i = 0; i < AllelePeaksValue.getCompositeValueCount(); i++)
            {
                 float subvalue = this.getSubvalue(i);
                // Stops at the first absent peak, so any peaks after a gap are dropped. For
                // example, codes 511, 0, 681 give only "0".
                if (float.IsNaN(subvalue))
                {
                    break;
                }
                allelePeaks.Add(subvalue);
            }

            return allelePeaks;
        }
    }
}
