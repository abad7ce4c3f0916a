// The example host: does the host application's part for QCResultsModule2 and no more. It fills the Unity
// container and DIContainer with the host's services (stand-ins), creates the region manager with "MainRegion"
// and the event aggregator, initializes the module and shows the main region's view in a window, under a menu
// that publishes the events the host's dashboard and settings publish.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.AnalysisApplication.IxmelorAnalysisDialogLib;
using Zensaro.AnalysisApplication.QCResults;
using Zensaro.Core.Common;

namespace Shell
{
    public static class App
    {
        [STAThread]
        public static void Main()
        {
            Application app = new Application();
            // Startup runs inside the dispatcher loop, so the module's workers and events find the UI thread.
            app.Startup += (sender, e) =>
            {
                Window window = new Window { Title = "QC Results", Width = 1100, Height = 700 };
                ShellSettings settings = new ShellSettings(Path.Combine(AppContext.BaseDirectory, "shell.settings.xml"));
                IUnityContainer container = new UnityContainer();
                container.RegisterInstance<IIxmelorTransmiss>(settings);
                container.RegisterInstance<ISystemConfigurationInfo>(settings);
                container.RegisterInstance<IMessageBoxService>(new MessageBoxService());
                container.RegisterInstance<IIxmelorAnalysisOpenFileServiceAddSourceDialog>(new OpenFileDialogService());
                container.RegisterInstance<IIxmelorSaveFileDialogService>(new SaveFileDialogService());
                container.RegisterInstance<IIxmelorAnalysisSelectLocationService>(new SelectLocationService());
                container.RegisterInstance<ILogger>(IxmelorResource.TextLoggerKey,
                    new TextLogger(Path.Combine(Path.GetDirectoryName(settings.AWUserSettingFullName), "shell.log")));
                container.RegisterInstance<IProgressBarManager>(IxmelorResource.ProgressView, new ProgressBarManager());
                DIContainer.Container = container;

                RegionManager regionManager = new RegionManager("MainRegion");
                EventAggregator events = new EventAggregator();
                new QCResultsModule2(container, regionManager, events).Initialize();

                // The dashboard's part: the newest analysis of the analysis configuration file has finished.
                MenuItem analysisFinished = new MenuItem { Header = "Analysis finished" };
                analysisFinished.Click += (menuSender, args) =>
                {
                    FinishedAnalysis analysis = FinishedAnalysis.Newest(settings.AWConfigurationFullName);
                    if (analysis != null)
                    {
                        events.GetEvent<QCResultChangedEvent>().Publish(analysis);
                    }
                };
                // The settings' part: the QC settings were changed, and the library folder is changed.
                MenuItem qcSettingsChanged = new MenuItem { Header = "QC settings changed" };
                qcSettingsChanged.Click += (menuSender, args) => events.GetEvent<QCConfigurationFileChangeEvent>()
                    .Publish(new TransferEventArgs { TransType = TransferType.ConfigurationsWereChanged });
                MenuItem libraryFolder = new MenuItem { Header = "Library folder…" };
                libraryFolder.Click += (menuSender, args) =>
                {
                    IIxmelorAnalysisSelectLocationService folderDialog = container.Resolve<IIxmelorAnalysisSelectLocationService>().New();
                    folderDialog.InitialDirectory = settings.LibraryPath;
                    folderDialog.SpecialFolders = new List<string> { settings.LibraryPath };
                    folderDialog.WindowTitle = "Select the Library Folder";
                    folderDialog.ShowModalDialog(null);
                    if (!string.IsNullOrEmpty(folderDialog.FileName))
                    {
                        settings.LibraryPath = folderDialog.FileName;
                        events.GetEvent<LibraryPathChangedEvent>().Publish(settings.LibraryPath);
                    }
                };
                Menu menu = new Menu();
                menu.Items.Add(analysisFinished);
                menu.Items.Add(qcSettingsChanged);
                menu.Items.Add(libraryFolder);
                DockPanel.SetDock(menu, Dock.Top);
                DockPanel panel = new DockPanel();
                panel.Children.Add(menu);
                panel.Children.Add((UIElement)regionManager.Regions["MainRegion"].ActiveView);
                window.Content = panel;
                window.Show();
            };
            app.Run();
        }
    }
}
