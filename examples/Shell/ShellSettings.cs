// Stand-in for the host application's transmission and system configuration services: the example's folders
// and files, read from its settings file (shell.settings.xml, layout there). Relative paths are taken from the
// settings file's folder; the results and user settings folders are created. The user settings folder holds the
// user's QC settings, the last used QC setting per array type (QCSettings.xml) and the analysis configuration.
// The library path is changed by the window's "Library folder" menu, as the host's settings change it.
using System.IO;
using System.Xml.Linq;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Shell
{
    public class ShellSettings : IIxmelorTransmiss, ISystemConfigurationInfo
    {
        public ShellSettings(string settingsFile)
        {
            XElement root = XDocument.Load(settingsFile).Root;
            string folder = Path.GetDirectoryName(Path.GetFullPath(settingsFile));
            string FullPath(string name) => Path.GetFullPath(Path.Combine(folder, (string)root.Attribute(name)));
            LibraryPath = FullPath("library");
            OutputResultsPath = Directory.CreateDirectory(FullPath("results")).FullName;
            string userSettings = Directory.CreateDirectory(FullPath("userSettings")).FullName;
            SystemConfigurationFullName = FullPath("systemConfiguration");
            AWUserSettingFullName = Path.Combine(userSettings, "UserSettings.xml");
            QCSettingsFilePath = Path.Combine(userSettings, "QCSettings.xml");
            AWConfigurationFullName = Path.Combine(userSettings, "AnalysisConfiguration.xml");
        }

        public string AWConfigurationFullName { get; }

        public string AWUserSettingFullName { get; }

        public string LibraryPath { get; set; }

        public string QCSettingsFilePath { get; }

        public string SystemConfigurationFullName { get; }

        public string LibraryFilePath
        {
            get { return LibraryPath; }
        }

        public string OutputResultsPath { get; }
    }
}
