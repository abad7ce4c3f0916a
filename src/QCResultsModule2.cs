/*
 * Prism module, loaded at startup, that registers the QC results services in the Unity container
 * and places the QC results view in the main region. Registration comes before the view model is
 * created, so anything the view model resolves from the container is already registered.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.AnalysisApplication.QCResults.CytoScanExport;
using Zensaro.AnalysisApplication.QCResults.OncoScanExport;
using Zensaro.WorkflowFramework;
using System.Windows;
using System.Data.SQLite;

namespace Zensaro.AnalysisApplication.QCResults
{
    [Module(ModuleName = "QCResultsModule2", OnDemand = false)]
    public class QCResultsModule2 : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;

        public QCResultsModule2(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            _container = container;
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
        }

        public void Initialize()
        {
            // Register the QC result files as a container controlled singleton
            _container.RegisterType<IResultsFiles, ResultsFiles>(new ContainerControlledLifetimeManager());
            // Report generators are resolved by the reportType of a report script.
            _container.RegisterType<IReportGenerator, CytoScanTableExporter>("CytoScanTableExporter");
            _container.RegisterType<IReportGenerator, OncoScanTableExporter>("OncoScanTableExporter");

            IRegion mainRegion = _regionManager.Regions["MainRegion"];
            // The view is added only when the region holds no view named QCResultsModule2 yet, so
            // repeated initialization does not add a duplicate; the new view is then activated so
            // it is shown.
            if (mainRegion.GetView("QCResultsModule2") == null) {
                QCResultsViewModel2 qcResultsVM = new QCResultsViewModel2(_container, _eventAggregator);
                mainRegion.Add(qcResultsVM.View, "QCResultsModule2");
                mainRegion.Activate(qcResultsVM.View);
            }
        }
    }
}
