/*
 * A DataGridView that ignores any exception thrown while handling a column width change.
 */
namespace Talnelio.Common.Windows
{
    using System.Windows.Forms;

    using df = dotfuscator.df;

    class ReflectedDataGridView : DataGridView
    {

        protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            try
            {
                // The base method also raises ColumnWidthChanged, so exceptions from its handlers
                // are swallowed too.
                base.OnColumnWidthChanged(e);
            }
            catch
            {
                // errors raised while resizing columns are ignored
            }
        }


    }
}
