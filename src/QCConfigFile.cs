/*
 * Parses QC threshold rules from an XML configuration file and writes them back. Each Expression
 * element becomes a QCThreshold. Its constructor maps the operator text and the last segment of
 * typeURI to enums, then compiles one predicate that Pass runs on a value string. QCConfigFile
 * reads the root attributes with defaults and collects thresholds whose operator text is not
 * recognised, turning those into pass-everything rules. For each ReverseSign threshold it also
 * records a mapping from the raw key to the prefixed key, in a dictionary shared with the caller.
 * Save rebuilds the same XML layout from a list of thresholds, restoring the raw key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

namespace Zensaro.AnalysisApplication.QCResults
{
    /// <summary>
    /// After construction, state changes only through SetInvalidThresholdToNoOp; Key, Name, Type
    /// and the predicate are all derived once in the constructor.
    /// </summary>
    public class QCThreshold 
    {
        /// <summary>
        /// Prepended to Key for ReverseSign thresholds so they get a key distinct from the plain
        /// one; Save removes it again when writing ixmelorTag.
        /// </summary>
        public const string awThresholdPrefix = "aw_";

        /// <summary>
        /// Built by the constructor and replaced only by SetInvalidThresholdToNoOp; Pass just
        /// invokes it.
        /// </summary>
        private Predicate<string> _predicate;

        public string Key { get; private set; }
        public string IxmelorKey { get; private set; }
        public ThresholdOperator Operator { get; private set; }
        public string OperatorString { get; private set; }
        public string Threshold { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Invalid also counts as having an operator; QCConfigFile resets Invalid operators to
        /// None.
        /// </summary>
        public bool HasOperator { get { return Operator != ThresholdOperator.None; } }
        public ThresholdType Type { get; private set; }

        public string ColumnName { get; private set; }
        public string PropertyURI { get; private set; }
        public string TypeURI { get; private set; }
        /// <summary>
        /// Represents the result(action) by accepting the function which represent the action to be applied when threshold is not met.
        /// e.g. If the threshold type is reverse sign then the output of some operation should be reversed ifthreshold is not met.
        /// Other type if threshold is "None.
        /// </summary>
        public ActionType Action { get; private set;}

        /// <summary>
        /// Throws ArgumentException for a null or whitespace key; every other argument may be null
        /// or empty. The steps run in order: action and key, operator, name, type, then the
        /// predicate, which comes last because an Unknown type clears the operator and threshold it
        /// is built from.
        /// </summary>
        public QCThreshold(string key, string propertyURI, string typeURI, string thresholdOperator, string threshold, string columnName, string action)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("key cannot be null or whitespace.");
            }

            // IxmelorKey always keeps the unprefixed key; Save writes it back as ixmelorTag.
            IxmelorKey = key;
            // The match is exact and case-sensitive. Key CallRate with action ReverseSign gives
            // Key aw_CallRate, while any other action, including reversesign, gives Key CallRate
            // and ActionType.None.
            if (action == "ReverseSign")
            {
                Action = ActionType.ReverseSign;
                Key = awThresholdPrefix + key;
            }
            else
            {
                Action = ActionType.None;
                Key = key;
            }

            // A null operator is treated as empty, so it maps to None below rather than throwing
            // on ToLower.
            if (thresholdOperator == null) thresholdOperator = string.Empty;
            OperatorString = thresholdOperator;

            // Matching ignores case and accepts singular and plural spellings, e.g.
            // "Greater-Than-Equals" gives GreaterThanOrEqual; any unlisted text gives Invalid,
            // which QCConfigFile detects.
            switch (thresholdOperator.ToLower())
            {
                case "equal":
                case "equals":
                    Operator = ThresholdOperator.Equals;
                    break;
                case "not-equal":
                case "not-equals":
                    Operator = ThresholdOperator.NotEquals;
                    break;
                case "contain":
                case "contains":
                    Operator = ThresholdOperator.Contains;
                    break;
                case "greater-than":
                    Operator = ThresholdOperator.GreaterThan;
                    break;
                case "greater-than-equal":
                case "greater-than-equals":
                    Operator = ThresholdOperator.GreaterThanOrEqual;
                    break;
                case "less-than":
                    Operator = ThresholdOperator.LessThan;
                    break;
                case "less-than-equal":
                case "less-than-equals":
                    Operator = ThresholdOperator.LessThanOrEqual;
                    break;
                case "":
                    Operator = ThresholdOperator.None;
                    break;
                default:
                    Operator = ThresholdOperator.Invalid;
                    break;
            }

            PropertyURI = propertyURI;
            TypeURI = typeURI;
            ColumnName = columnName;

            // A null threshold becomes empty, so Save and the numeric parse always receive text.
            Threshold = threshold ?? string.Empty;
            // Name comes from the column name, then the last segment of propertyURI, then the key
            // after its last "zensaro-chipsummary-". For "x/y/CallRate" this yields "CallRate".
            if (!string.IsNullOrWhiteSpace(columnName)) Name = columnName;
            else if (!string.IsNullOrWhiteSpace(propertyURI)) Name = propertyURI.Substring(propertyURI.LastIndexOf('/') + 1, (propertyURI.Length - propertyURI.LastIndexOf('/')) - 1);
            // If propertyURI has no '/', the whole URI became the name. If it ends with '/', the
            // taken segment is empty and this fallback on the key runs.
            if (string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(key))
            {
                // Without the marker the name is the whole key.
                int marker = key.LastIndexOf("zensaro-chipsummary-", StringComparison.OrdinalIgnoreCase);
                // The search ignores case, and a key ending right after the marker string leaves
                // Name empty.
                Name = marker < 0 ? key : key.Substring(marker + "zensaro-chipsummary-".Length);
            }

            Type = ThresholdType.Unknown;
            if (!string.IsNullOrWhiteSpace(typeURI))
            {
                // Takes the text after the last '/', e.g. ".../rational" gives Numeric and
                // ".../string" gives String; any other text, or no typeURI, leaves Unknown.
                var type = typeURI.Substring(typeURI.LastIndexOf('/') + 1, (typeURI.Length - typeURI.LastIndexOf('/')) - 1);
                switch (type.ToLower())
                {
                    case "rational":
                        Type = ThresholdType.Numeric;
                        break;
                    case "string":
                        Type = ThresholdType.String;
                        break;
                }
            }
            // An unknown type clears operator and threshold, so Pass accepts every value. This
            // also turns an unrecognised operator into None, so QCConfigFile lists invalid
            // operators only on thresholds with a known type.
            if (Type == ThresholdType.Unknown)
            {
                Operator = ThresholdOperator.None;
                Threshold = string.Empty;
            }

            // The predicate is built once; SetInvalidThresholdToNoOp replaces it with a no-op.
            _predicate = CreatePredicate(Operator, Threshold, Type, Action);
        }

        /// <summary>
        /// Clears the operator and threshold fields, and Pass then passes every value.
        /// </summary>
        public static void SetInvalidThresholdToNoOp(ref QCThreshold threshold)
        {
            // OperatorString is cleared too, so Save writes an empty operator and reloading the
            // file gives None instead of Invalid.
            threshold.OperatorString = string.Empty;
            threshold.Operator = ThresholdOperator.None;
            threshold.Threshold = string.Empty;
            // The predicate has to be replaced because the one built in the constructor for an
            // Invalid operator returns false for every value.
            threshold._predicate = value => true;
        }

        /// <summary>
        /// Operator None or type Unknown gives a predicate that accepts everything, including null.
        /// Otherwise the threshold text is parsed once here and compared against each value by
        /// Pass.
        /// </summary>
        private static Predicate<string> CreatePredicate(ThresholdOperator thresholdOperator, string threshold, ThresholdType type, ActionType action)
        {
            if (thresholdOperator == ThresholdOperator.None || type == ThresholdType.Unknown)
            {
                return value => true;
            }

#pragma warning disable 0219
            // The en-US culture with whitespace, signs, decimal point, thousands separators and
            // exponents allowed parses "1,000.5" as 1000.5 and "1e-3" as 0.001, regardless of the
            // machine's culture.
            NumberStyles numberStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;
            CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
            double doubleValue;
            Predicate<double> doublePredicate;
#pragma warning restore 0219

            switch (type)
            {
                case ThresholdType.Numeric:
#pragma warning disable 0219
                    numberStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;
                    culture = CultureInfo.CreateSpecificCulture("en-US");

#pragma warning restore 0219
                    // Values are parsed with the same style and culture, and a null, empty or
                    // unparsable value fails. For example, greater-than 0.95 passes "0.97" and
                    // fails "n/a".
                    if (double.TryParse(threshold, numberStyle, culture, out doubleValue))
                    {
                        doublePredicate = CreateDoublePredicate(thresholdOperator, doubleValue);
                        return value => !string.IsNullOrEmpty(value) && double.TryParse(value, numberStyle, culture, out doubleValue) && doublePredicate(doubleValue);
                    }
                    break;
                case ThresholdType.String:
                    // Null values fail before the string comparison runs.
                    Predicate<string> stringPredicate = CreateStringPredicate(thresholdOperator, threshold);
                    return value => value != null && stringPredicate(value);
            }

            // Reached when numeric threshold text does not parse, e.g. "abc"; every value then
            // fails.
            return value => false;
        }

        /// <summary>
        /// Comparisons ignore case using ordinal rules. Ordering operators such as GreaterThan have
        /// no string form and fall to the always-false predicate, as does Contains with an empty
        /// threshold.
        /// </summary>
        private static Predicate<string> CreateStringPredicate(ThresholdOperator thresholdOperator, string threshold)
        {



            switch (thresholdOperator)
            {
                case ThresholdOperator.Equals:
                    return (value) =>
                    {
                        return value.Equals(threshold, StringComparison.OrdinalIgnoreCase);
                    };
                case ThresholdOperator.NotEquals:
                    return (value) =>
                    {
                        return !value.Equals(threshold, StringComparison.OrdinalIgnoreCase);
                    };
                case ThresholdOperator.Contains:
                    if (!string.IsNullOrEmpty(threshold))
                    {
                        return (value) =>
                        {
                            return value.IndexOf(threshold, StringComparison.OrdinalIgnoreCase) >= 0;
                        };
                    }
                    break;
            }
            return (value) =>
            {
                return false;
            };
        }

        /// <summary>
        /// Uses exact double comparison, so less-than-equal 2 passes 2.0 and fails 2.01. Contains
        /// has no numeric form and falls to the always-false predicate.
        /// </summary>
        private static Predicate<double> CreateDoublePredicate(ThresholdOperator thresholdOperator, double threshold)
        {


            switch (thresholdOperator)
            {
                case ThresholdOperator.Equals:
                    return (value) =>
                    {
                        return value == threshold;
                    };
                case ThresholdOperator.NotEquals:
                    return (value) =>
                    {
                        return value != threshold;
                    };
                case ThresholdOperator.GreaterThan:
                    return (value) =>
                    {
                        return value > threshold;
                    };
                case ThresholdOperator.GreaterThanOrEqual:
                    return (value) =>
                    {
                        return value >= threshold;
                    };
                case ThresholdOperator.LessThan:
                    return (value) =>
                    {
                        return value < threshold;
                    };
                case ThresholdOperator.LessThanOrEqual:
                    return (value) =>
                    {
                        return value <= threshold;
                    };
            }

            return (value) =>
            {
                return false;
            };
        }

        /// <summary>
        /// Returns the stored predicate's result for this value; the operator, type and threshold
        /// are not read again.
        /// </summary>
        public bool Pass(string value)
        {
            return _predicate(value);
        }
    }

    /// <summary>
    /// Loaded once per configuration file; properties are set only by the constructor, except
    /// InvalidOperatorsMessageShown, which callers set.
    /// </summary>
    public class QCConfigFile
    {
        public string FilePath { get; private set; }
        public string FileName { get; private set; }
        public string ArrayType { get; private set; }
        public string Extension { get; private set; }
        public string FileFormat { get; private set; }
        public string ContentVersion { get; private set; }
        public string SchemaVersion { get; private set; }
        public bool Default { get; private set; }
        public bool Editable { get; private set; }
        /// <summary>
        /// Dictionary of action names and action types
        /// </summary>
        public Dictionary<string, ActionType> Actions = new Dictionary<string, ActionType>();
        public IEnumerable<QCThreshold> Thresholds { get; private set; }
        /// <summary>
        /// Holds one entry per threshold whose operator text was not recognised, formatted as name,
        /// colon, operator text and threshold, e.g. "CallRate: above 0.9".
        /// </summary>
        public List<string> InvalidOperators { get; private set; }
        public bool InvalidOperatorsMessageShown { get; set; }

        /// <summary>
        /// thresholdActions is shared with the caller and may already hold entries from other
        /// files; this constructor only adds keys not yet present.
        /// </summary>
        public QCConfigFile(string filePath, ref Dictionary<string, KeyValuePair<string, ActionType>> thresholdActions)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("filePath cannot be null or whitespace.", "filePath");
            }

            // A missing file throws FileNotFoundException before any XML is read.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The QC Metric file does not exist.", filePath);
            }

            FilePath = filePath;
            FileName = Path.GetFileNameWithoutExtension(filePath);

            XPathDocument document = new XPathDocument(FilePath);
            XPathNavigator navigator = document.CreateNavigator();
            // The root element must be QCConfiguration; otherwise configNavigator is null and
            // reading its attributes throws.
            XPathNavigator configNavigator = navigator.SelectSingleNode("QCConfiguration");

            ArrayType = configNavigator.GetAttribute("arrayType", string.Empty);
            if (string.IsNullOrWhiteSpace(ArrayType))
            {
                throw new Exception(string.Format("Cannot be determine the array type from \"{0}\"", filePath));
            }

            ContentVersion = configNavigator.GetAttribute("contentVersion", string.Empty);
            SchemaVersion = configNavigator.GetAttribute("schemaVersion", string.Empty);
            Extension = configNavigator.GetAttribute("extension", string.Empty);
            FileFormat = configNavigator.GetAttribute("fileFormat", string.Empty);

            string defaultValue = configNavigator.GetAttribute("default", string.Empty);
            // Only the text true, in any case, sets this flag or Editable below; a missing
            // attribute or values such as yes or 1 give false.
            Default = (!string.IsNullOrWhiteSpace(defaultValue) && defaultValue.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase));

            string editableValue = configNavigator.GetAttribute("editable", string.Empty);
            Editable = (!string.IsNullOrWhiteSpace(editableValue) && editableValue.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase));

            // A missing extension falls back to cychp, and a missing format falls back to calvin.
            if (string.IsNullOrWhiteSpace(Extension))
                Extension = "cychp";

            if (string.IsNullOrWhiteSpace(FileFormat))
                FileFormat = "calvin";


            InvalidOperators = new List<string>();
            List<QCThreshold> thresholds = new List<QCThreshold>();
            string key = string.Empty;
            // Expressions are read in document order from the thresholds element under the root,
            // and Thresholds keeps that order.
            foreach (XPathNavigator thresholdNavigator in configNavigator.Select("thresholds/Expression"))
            {
                // An empty ixmelorTag makes the QCThreshold constructor throw, which stops the
                // whole load.
                key = thresholdNavigator.GetAttribute("ixmelorTag", "");
                QCThreshold threshold = new QCThreshold(key,
                    thresholdNavigator.GetAttribute("propertyURI", ""),
                    thresholdNavigator.GetAttribute("typeURI", ""),
                    thresholdNavigator.GetAttribute("operator", ""),
                    thresholdNavigator.GetAttribute("value", ""),
                    thresholdNavigator.GetAttribute("column_name", ""),
                    thresholdNavigator.GetAttribute("action", ""));

                // An unrecognised operator is recorded for the caller and the threshold is made to
                // pass every value, but it is still kept in Thresholds.
                if (threshold.Operator == ThresholdOperator.Invalid)
                {
                    InvalidOperators.Add(threshold.Name + ": " + threshold.OperatorString + " " + threshold.Threshold);
                    QCThreshold.SetInvalidThresholdToNoOp(ref threshold);
                }

                // Key differs from the raw tag only for ReverseSign thresholds, e.g. tag CallRate
                // maps to (aw_CallRate, ReverseSign). ContainsKey avoids the ArgumentException
                // that Dictionary.Add throws on a duplicate, so the first file or expression to
                // use a tag wins.
                if (threshold.Key != key && !thresholdActions.ContainsKey(key))
                    // make sure to add normal threshold before putting in the aw version of it
                    thresholdActions.Add(key, new KeyValuePair<string, ActionType>(threshold.Key, threshold.Action));

                thresholds.Add(threshold);
            }

            // Exposed as an IEnumerable over the list built here.
            Thresholds = thresholds;
        }

        /// <summary>
        /// Writes the same layout the constructor reads; FileMode.Create replaces any existing
        /// file, and FileShare.None locks it while writing.
        /// </summary>
        public static void Save(string filePath, string contentVersion, string schemaVersion,
            string arrayType, string extension, string fileFormat, bool isDefault, bool editable,
            IEnumerable<QCThreshold> thresholds)
        {
            CultureInfo invariantCulture = CultureInfo.CreateSpecificCulture("en-US");
            Stream stream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
            try
            {
                // A null encoding makes XmlTextWriter write UTF-8; disposing the writer also
                // closes the stream.
                using (XmlTextWriter xmlWriter = new XmlTextWriter(stream, null))
                {
                    xmlWriter.Formatting = Formatting.Indented;

                    xmlWriter.WriteStartDocument();

                    xmlWriter.WriteStartElement("QCConfiguration");
                    {
                        xmlWriter.WriteAttributeString("contentVersion", contentVersion);
                        xmlWriter.WriteAttributeString("schemaVersion", schemaVersion);
                        xmlWriter.WriteAttributeString("arrayType", arrayType);
                        xmlWriter.WriteAttributeString("extension", extension);
                        xmlWriter.WriteAttributeString("fileFormat", fileFormat);
                        // Booleans are written in lower case; the constructor reads true
                        // case-insensitively, so both flags survive a reload.
                        xmlWriter.WriteAttributeString("default", isDefault.ToString().ToLower());
                        xmlWriter.WriteAttributeString("editable", editable.ToString().ToLower());
                        xmlWriter.WriteStartElement("thresholds");
                        {
                            foreach (QCThreshold threshold in thresholds)
                            {
                                xmlWriter.WriteStartElement("Expression");
                                xmlWriter.WriteAttributeString("column_name", threshold.ColumnName);
                                xmlWriter.WriteAttributeString("propertyURI", threshold.PropertyURI);
                                xmlWriter.WriteAttributeString("typeURI", threshold.TypeURI);
                                xmlWriter.WriteAttributeString("operator", threshold.OperatorString);
                                xmlWriter.WriteAttributeString("value", threshold.Threshold);
                                // Prefixed keys have aw_ removed, so a ReverseSign threshold is
                                // saved under its raw tag, and reloading it with its action
                                // rebuilds the same Key.
                                if (!threshold.Key.StartsWith(QCThreshold.awThresholdPrefix))
                                    xmlWriter.WriteAttributeString("ixmelorTag", threshold.IxmelorKey);
                                else
                                    xmlWriter.WriteAttributeString("ixmelorTag", threshold.Key.Substring(QCThreshold.awThresholdPrefix.Length));
                                // The action is written as the enum name, ReverseSign, which is
                                // the exact text the constructor matches; None writes no
                                // attribute.
                                if(threshold.Action != ActionType.None)
                                    xmlWriter.WriteAttributeString("action", threshold.Action.ToString());
                                xmlWriter.WriteEndElement();
                            }
                        }
                        // WriteFullEndElement writes an explicit closing tag, so an empty
                        // threshold list still gets separate open and close tags.
                        xmlWriter.WriteFullEndElement();
                    }
                    xmlWriter.WriteFullEndElement();
                }

            }
            catch (Exception)
            {
                // Closes the stream on failure before rethrowing; on success the XmlTextWriter
                // disposal closes it.
                try { stream.Close(); }
                catch { }
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }
    }
}
