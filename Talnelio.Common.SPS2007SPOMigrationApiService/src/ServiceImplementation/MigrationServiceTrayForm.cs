using System;
using System.Drawing;
using System.Windows.Forms;
using Talnelio.Common.SPS2007SPOMigrationApiService;

namespace Talnelio.Common.SPOMigration.ServiceImplementation
{
    /// <summary>
    /// Hidden form that runs the migration API service in a user session: it starts the service
    /// when it loads, shows a tray icon whose menu stops it, and stops it when it closes.
    /// </summary>
    public class MigrationServiceTrayForm : Form
    {
        private readonly TalnelioMigrationApiService _service = new TalnelioMigrationApiService();
        private readonly NotifyIcon _notifyIcon;

        public MigrationServiceTrayForm()
        {
            Text = "Migration API Service";
            ShowInTaskbar = false;
            WindowState = FormWindowState.Minimized;

            var menu = new ContextMenuStrip();
            menu.Items.Add("Exit", null, (s, e) => Close());
            _notifyIcon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = "Migration API Service",
                ContextMenuStrip = menu,
                Visible = true
            };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Visible = false;
            _service.StartService();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _service.StopService();
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            base.OnFormClosed(e);
            Application.Exit();
        }
    }
}
