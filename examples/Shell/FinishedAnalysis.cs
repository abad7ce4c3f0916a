// Stand-in for the host application's record of a finished analysis, the payload its dashboard publishes in
// QCResultChangedEvent: what the QC screen reads of it, the array type and the submit date (no workflow input
// parameters, so the submit date of the module info counts). Read from the analysis configuration file (layout at
// the top of stubs/Infrastructure/ChASQCMetrics.cs), where an Analysis also names its array type in arrayType.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Shell
{
    public class FinishedAnalysis : IAnalysisInfo, IAnalysisModuleInfo
    {
        public FinishedAnalysis(string arrayType, DateTime submitDate)
        {
            ArrayType = arrayType;
            SubmitDate = submitDate;
        }

        public IAnalysisModuleInfo ModuleInfo
        {
            get { return this; }
        }

        public string ArrayType { get; }

        public DateTime SubmitDate { get; }

        public IWorkflowInputParameters WorkflowInputParameters
        {
            get { return null; }
        }

        // The analysis with the latest submitDate (parsed as ChASQCMetrics does), or null when the file holds none.
        public static FinishedAnalysis Newest(string analysisConfigurationFile)
        {
            if (!File.Exists(analysisConfigurationFile))
            {
                return null;
            }
            return XDocument.Load(analysisConfigurationFile).Root.Elements("Analysis")
                .Select(a => new FinishedAnalysis((string)a.Attribute("arrayType"),
                    DateTime.Parse((string)a.Attribute("submitDate"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)))
                .OrderByDescending(a => a.SubmitDate)
                .FirstOrDefault();
        }
    }
}
