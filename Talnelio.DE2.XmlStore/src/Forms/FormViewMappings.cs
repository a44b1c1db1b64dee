/*
 * Displays a mapping DataTable in a grid, titled with its file name; the browser's View action
 * passes a copy, so edits here leave stored data unchanged.
 */
using System.Data;
using System.Windows.Forms;
using Talnelio.Common.Branding;

namespace Talnelio.DE2.XmlStore.Forms
{
    public partial class FormViewMappings : Form
    {
        public FormViewMappings()
        {
            InitializeComponent();

            Icon = Branding.WindowsIcon;
        }

        public FormViewMappings(DataTable table, string filename)
            : this()
        {
            Text = "View Mappings - " + filename;

            dgvMappings.Columns.Clear();

            dgvMappings.DataSource = table;
        }
    }
}
