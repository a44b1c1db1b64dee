/*
 * A ListView whose DoubleBuffered flag is set before InitializeComponent, which adds nothing
 * further.
 */
namespace Talnelio.Common.Windows
{
    using System.Windows.Forms;

    using df = dotfuscator.df;

    /// <summary>
    /// Summary description for ListViewDoubleBuffered.
    /// </summary>
    public partial class ListViewDoubleBuffered : ListView
    {
        public ListViewDoubleBuffered()
        : base()
        {
            this.DoubleBuffered = true;
            InitializeComponent();
        }
    }
}
