using System;
using System.Windows.Forms;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Hidden form of an interactive start: runs the service in this process while it is open,
    /// with a tray icon whose menu closes it.
    /// </summary>
    public class TrayForm : Form
    {
        private readonly DeployerRemoteService _service = new DeployerRemoteService();
        private readonly NotifyIcon _notifyIcon;

        public TrayForm()
        {
            ShowInTaskbar = false;
            WindowState = FormWindowState.Minimized;
            var menu = new ContextMenu();
            menu.MenuItems.Add("Exit", (s, e) => Close());
            _notifyIcon = new NotifyIcon { Text = ResourceManager.SPCrawlerCom, ContextMenu = menu, Icon = System.Drawing.SystemIcons.Application, Visible = true };
        }

        protected override void SetVisibleCore(bool value)
        {
            // The form stays hidden; the first call creates its handle and starts the service.
            if (!IsHandleCreated)
            {
                CreateHandle();
                _service.StartService();
            }
            base.SetVisibleCore(false);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            _service.StopService();
            base.OnFormClosed(e);
        }
    }
}
