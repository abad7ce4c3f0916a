/*
 * Describes one column of the QC results grid: its kind, its position, the QC threshold it shows
 * and the header text. The constructor builds the header from the column type. For a QC metric
 * with an operator, the header joins the metric name, the operator's display string and the
 * threshold. If the converter reports the operator as invalid, the header foreground turns dark
 * red, and the setters raise change notifications for the view.
 */
using System.Windows.Media;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Zensaro.AnalysisApplication.QCResults
{
    internal class ColumnViewModel : ViewModelBase
    {
        private bool _invalidOperator = false;
        public ColumnType Type { get; private set; }
        public int ColumnIndex { get; set; }
        public QCThreshold QC { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Starts black and becomes dark red only in the constructor when the operator is invalid.
        /// </summary>
        private SolidColorBrush _foreground = new SolidColorBrush(Colors.Black);
        public SolidColorBrush Foreground
        {
            get
            {
                return _foreground;
            }
            set
            {
                // Compares by reference, so assigning a new brush of the same colour still raises
                // a change notification.
                if (!ReferenceEquals(_foreground, value))
                {
                    _foreground = value;
                    OnPropertyChanged("Foreground");
                }
            }
        }

        public bool InvalidOperator
        {
            get
            {
                return _invalidOperator;
            }
            set
            {
                if (_invalidOperator != value)
                {
                    _invalidOperator = value;
                    OnPropertyChanged("InvalidOperator");
                }
            }
        }
        public ColumnViewModel(ColumnType columnType, int columnIndex, QCThreshold qc)
        {
            Type = columnType;
            ColumnIndex = columnIndex;
            QC = qc;

            switch (Type)
            {
                case ColumnType.FileName:
                    Name = "Filename";
                    break;
                case ColumnType.ThresholdTest:
                    Name = "Threshold Test";
                    break;
                case ColumnType.QCMetric:
                    // For a metric named X with operator greater-than and threshold 5, the header
                    // reads "X", the operator's display string and "5", separated by spaces.
                    // ConvertToDisplayString writes _invalidOperator through its out parameter and
                    // bypasses the property setter, so no InvalidOperator notification is raised
                    // here.
                    Name = QC.Operator != ThresholdOperator.None ? string.Format("{0} {1} {2}", QC.Name, 
                        ThresholdOperatorConverter.ConvertToDisplayString(QC.Operator, QC.Type, out _invalidOperator), 
                        QC.Threshold) : QC.Name;
                    if (_invalidOperator)
                    {
                        Foreground = new SolidColorBrush(Colors.DarkRed);
                    }
                    break;
            }
        }
    }
}
