/*
 * Pairs a Windows Forms dialog result with one settable boolean flag.
 */
namespace Talnelio.Common.MessageBoxes
{
    using System.Windows.Forms;

    public class MessageBoxResult
    {
        public DialogResult DialogResult { get; set; }

        public bool MigrateLaterChecked { get; set; }
    }
}
