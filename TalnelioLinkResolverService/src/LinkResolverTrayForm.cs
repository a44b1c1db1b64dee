/*
 * Runs the link resolver service inside a hidden form whose tray icon is the only visible
 * interface. Load creates and starts the service, the tray menu's Exit closes the form, and
 * FormClosing stops the service.
 */
using System;
using System.Windows.Forms;

namespace Talnelio.Common.SPS2007LinkResolverService
{
    public partial class LinkResolverTrayForm : Form
    {
        private TalnelioLinkResolverService lrs;
        public LinkResolverTrayForm()
        {
            this.InitializeComponent();
            this.Hide();
            _trayIcon.Visible = true;
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void LinkResolverTrayForm_Load(object sender, EventArgs e)
        {
            try
            {
                this.lrs = new TalnelioLinkResolverService();
                // When splitting is enabled, StartService can return before the service host is
                // open.
                this.lrs.StartService();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Failed to start the Talnelio Link Resolver Service\r\n" + ex.Message, "Error");
                // Closing here still raises FormClosing, which calls StopService.
                this.Close();
            }
        }

        private void LinkResolverTrayForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                this.lrs.StopService();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Error while stopping the Talnelio Link Resolver Service\r\n" + ex.Message, "Error");
            }
        }
    }
}
