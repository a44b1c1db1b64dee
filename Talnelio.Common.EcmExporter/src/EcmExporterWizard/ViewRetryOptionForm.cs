using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmExporterWizard
{
    /// <summary>
    /// Lists the items whose download or security failed during an export and offers to retry them.
    /// </summary>
    public class ViewRetryOptionForm : Form
    {
        public event EventHandler RetryPressed;

        public ViewRetryOptionForm(List<Item> downloadFailedItems, List<Item> permissionFailedItems)
        {
            Text = "Failed Items";
            Width = 480;
            Height = 360;
            var list = new ListBox { Dock = DockStyle.Fill };
            list.Items.AddRange((downloadFailedItems ?? new List<Item>()).Select(i => (object)("Download: " + i.Path))
                .Concat((permissionFailedItems ?? new List<Item>()).Select(i => (object)("Security: " + i.Path))).ToArray());
            var retry = new Button { Text = "Retry", Dock = DockStyle.Bottom };
            retry.Click += delegate { RaiseRetryPressed(); Close(); };
            var close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { list, retry, close });
            CancelButton = close;
        }

        public void RaiseRetryPressed()
        {
            RetryPressed?.Invoke(this, EventArgs.Empty);
        }
    }
}
