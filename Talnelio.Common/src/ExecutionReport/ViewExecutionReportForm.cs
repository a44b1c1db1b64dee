/*
 * Shows a report in a dialog: the constructor builds the controls first, then hands the report to
 * the panel.
 */
namespace Talnelio.Common.ExecutionReport
{
    using System.Windows.Forms;

    public partial class ViewExecutionReportForm : Form
    {
        public ViewExecutionReportForm(IExecutionReport report)
        {
            InitializeComponent();
            this.reportViewPanel.Report = report;
        }
    }
}
