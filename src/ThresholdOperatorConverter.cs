/*
 * Turns ThresholdOperator values into text: short symbols or words for display, and hyphenated
 * lowercase keywords through ConvertToString.
 */
namespace Zensaro.AnalysisApplication.QCResults
{
    public class ThresholdOperatorConverter
    {

        /// <summary>
        /// Same result as the three-argument overload, with the invalid flag dropped.
        /// </summary>
        public static string ConvertToDisplayString(ThresholdOperator thresholdOperator, ThresholdType thresholdType)
        {
            bool invalid;
            return ConvertToDisplayString(thresholdOperator, thresholdType, out invalid);
        }

        public static bool OperatorIsValid(ThresholdOperator tresholdOperator)
        {
            return false;
        }

        /// <summary>
        /// Equals and NotEquals show as symbols only for numeric thresholds and as words for every
        /// other type; the ordering operators always use symbols. A value outside the listed cases
        /// sets invalid and returns the enum's own name.
        /// </summary>
        public static string ConvertToDisplayString(ThresholdOperator thresholdOperator, ThresholdType thresholdType, out bool invalid)
        {
            invalid = false;
            switch (thresholdOperator)
            {
                case ThresholdOperator.None:
                    return "None";
                case ThresholdOperator.Equals:
                    {
                        if (thresholdType != ThresholdType.Numeric)
                            return "Equals";
                        else
                            return "=";
                    }
                case ThresholdOperator.NotEquals:
                    {
                        if (thresholdType != ThresholdType.Numeric)
                            return "Not Equals";
                        else
                            return "≠";
                    }
                case ThresholdOperator.GreaterThan:
                    return ">";
                case ThresholdOperator.GreaterThanOrEqual:
                    return "≥";
                case ThresholdOperator.LessThan:
                    return "<";
                case ThresholdOperator.LessThanOrEqual:
                    return "≤";
                case ThresholdOperator.Contains:
                    return "Contains";
                default:
                    invalid = true;
                    return thresholdOperator.ToString();
            }
        }

        /// <summary>
        /// Listed operators map to fixed keywords, such as GreaterThanOrEqual to
        /// "greater-than-equals". None maps to an empty string, and any unlisted value to its enum
        /// name.
        /// </summary>
        public static string ConvertToString(ThresholdOperator thresholdOperator)
        {
            switch (thresholdOperator)
            {
                case ThresholdOperator.None:
                    return string.Empty;
                case ThresholdOperator.Equals:
                    return "equals";
                case ThresholdOperator.NotEquals:
                    return "not-equals";
                case ThresholdOperator.GreaterThan:
                    return "greater-than";
                case ThresholdOperator.GreaterThanOrEqual:
                    return "greater-than-equals";
                case ThresholdOperator.LessThan:
                    return "less-than";
                case ThresholdOperator.LessThanOrEqual:
                    return "less-than-equals";
                case ThresholdOperator.Contains:
                    return "contains";
                default:
                    return thresholdOperator.ToString();
            }
        }
    }
}
