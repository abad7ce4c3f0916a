// The example host: does the host application's part for QCResultsModule2 and no more. It fills the Unity
// container and DIContainer with the host's services (stand-ins), creates the region manager with "MainRegion"
// and the event aggregator, initializes the module and shows the main region's view in a window.
using System;
using System.IO;
using System.Windows;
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
                new QCResultsModule2(container, regionManager, new EventAggregator()).Initialize();
                window.Content = regionManager.Regions["MainRegion"].ActiveView;
                window.Show();
            };
            app.Run();
        }
    }
}
