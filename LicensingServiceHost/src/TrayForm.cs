using System;
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.Common.SPS2007LicenseService;

/// <summary>
/// Hidden form of an interactive start: runs the licensing service in this process and shows a
/// tray icon whose menu opens the License Service Console or stops the service.
/// </summary>
class TrayForm : Form
{
    private readonly IContainer components = new Container();
    private readonly NotifyIcon _trayIcon;
    private LicensingServiceHost _host;

    public TrayForm()
    {
        var menu = new ContextMenuStrip(components);
        menu.Items.Add("License Service Console", null, (s, e) => new LicenseServiceConsoleForm().Show());
        menu.Items.Add("Exit", null, (s, e) => Close());

        _trayIcon = new NotifyIcon(components)
        {
            ContextMenuStrip = menu,
            Icon = Talnelio.Common.Branding.Branding.WindowsIcon,
            Text = Talnelio.Common.Branding.Branding.ProductName + " License Service",
            Visible = true
        };

        FormBorderStyle = FormBorderStyle.None;
        ShowInTaskbar = false;
        WindowState = FormWindowState.Minimized;
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        try
        {
            _host = new LicensingServiceHost();
            _host.StartService();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Failed to start the License Service\r\n" + ex.Message, "Error");
            Close();
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        try
        {
            if (_host != null)
                _host.StopService();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Error while stopping the License Service\r\n" + ex.Message, "Error");
        }
        base.OnFormClosing(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components.Dispose();
        base.Dispose(disposing);
    }
}
