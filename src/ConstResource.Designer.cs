namespace Zensaro.AnalysisApplication.QCResults {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class ConstResource {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal ConstResource() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zensaro.AnalysisApplication.QCResults.ConstResource", typeof(ConstResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        public static string AddFilesIsRunning {
            get {
                return ResourceManager.GetString("AddFilesIsRunning", resourceCulture);
            }
        }
        public static string AtLeaseOneFile {
            get {
                return ResourceManager.GetString("AtLeaseOneFile", resourceCulture);
            }
        }
        public static string CouldNotFindFile {
            get {
                return ResourceManager.GetString("CouldNotFindFile", resourceCulture);
            }
        }
        public static string ExpectingOnOutputFilePath {
            get {
                return ResourceManager.GetString("ExpectingOnOutputFilePath", resourceCulture);
            }
        }
        public static string FileExists {
            get {
                return ResourceManager.GetString("FileExists", resourceCulture);
            }
        }
        public static string FileFormatNoSupport {
            get {
                return ResourceManager.GetString("FileFormatNoSupport", resourceCulture);
            }
        }
        public static string FileNotExists {
            get {
                return ResourceManager.GetString("FileNotExists", resourceCulture);
            }
        }
        public static string FileNotSelect {
            get {
                return ResourceManager.GetString("FileNotSelect", resourceCulture);
            }
        }
        public static string FileOverwrite {
            get {
                return ResourceManager.GetString("FileOverwrite", resourceCulture);
            }
        }
        public static string Files {
            get {
                return ResourceManager.GetString("Files", resourceCulture);
            }
        }
        public static string HighlightedErrors {
            get {
                return ResourceManager.GetString("HighlightedErrors", resourceCulture);
            }
        }
        public static string IllegalFilename {
            get {
                return ResourceManager.GetString("IllegalFilename", resourceCulture);
            }
        }
        public static string InvalidThresholds {
            get {
                return ResourceManager.GetString("InvalidThresholds", resourceCulture);
            }
        }
        public static string OneThreshold {
            get {
                return ResourceManager.GetString("OneThreshold", resourceCulture);
            }
        }
        public static string OutputFilePaths {
            get {
                return ResourceManager.GetString("OutputFilePaths", resourceCulture);
            }
        }
        public static string QCConfigIsChanging {
            get {
                return ResourceManager.GetString("QCConfigIsChanging", resourceCulture);
            }
        }
        public static string ResultsNotFound {
            get {
                return ResourceManager.GetString("ResultsNotFound", resourceCulture);
            }
        }
        public static string SelectThreshold {
            get {
                return ResourceManager.GetString("SelectThreshold", resourceCulture);
            }
        }
        public static string SetNewQCFileName {
            get {
                return ResourceManager.GetString("SetNewQCFileName", resourceCulture);
            }
        }
        public static string SpecifyNumber {
            get {
                return ResourceManager.GetString("SpecifyNumber", resourceCulture);
            }
        }
        public static string TheSubReportTypeNotSupported {
            get {
                return ResourceManager.GetString("TheSubReportTypeNotSupported", resourceCulture);
            }
        }
        public static string ThresholdMissing {
            get {
                return ResourceManager.GetString("ThresholdMissing", resourceCulture);
            }
        }
        public static string VerifyThreshold {
            get {
                return ResourceManager.GetString("VerifyThreshold", resourceCulture);
            }
        }
        public static string WorkflowCannotBeClosed {
            get {
                return ResourceManager.GetString("WorkflowCannotBeClosed", resourceCulture);
            }
        }
    }
}
