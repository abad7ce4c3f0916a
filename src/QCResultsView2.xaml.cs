namespace Zensaro.AnalysisApplication.QCResults
{
    /// <summary>
    /// Interaction logic for QCResultsView2.xaml
    /// </summary>
    public partial class QCResultsView2
    {
        /// <summary>
        /// Only loads the XAML; the view model is created and bound by the module.
        /// </summary>
        public QCResultsView2()
        {
            InitializeComponent();
        }
    }
}
