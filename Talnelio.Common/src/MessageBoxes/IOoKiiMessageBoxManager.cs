/*
 * Contract for one message box call that takes the usual WinForms buttons and icon plus a file
 * path, and returns a MessageBoxResult.
 */
using System.Windows.Forms;

namespace Talnelio.Common.MessageBoxes
{
    public interface IOoKiiMessageBoxManager
    {
        MessageBoxResult HyperLinkMessageBoxShow(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon messageBoxIcon, string filePath);
    }
}
