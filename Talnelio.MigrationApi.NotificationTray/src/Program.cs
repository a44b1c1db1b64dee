/*
 * Runs the notification tray as a single instance. Only the process that creates the named mutex
 * builds the tray icon and runs a message loop with no main form.
 */
namespace Talnelio.MigrationApi.NotificationTray
{
    using System;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows.Forms;

    public static class Program
    {
        [ STAThread ]
        private static void Main()
        {
            bool createdNew;

            WindowsPrincipal wp = new WindowsPrincipal( WindowsIdentity.GetCurrent() );
                            bool hasAdministrativeRight = wp.IsInRole( WindowsBuiltInRole.Administrator );

            // A second start finds the mutex already created and exits at once, while the using
            // block holds it until the loop ends.
            using( new Mutex( true, "AlraRa", out createdNew ) )
            {
                if( createdNew )
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault( false );
                    using( TrayIcon icon = new TrayIcon() )
                    {
                        icon.Display();
                        Application.Run();
                    }
                }
            }

        }
    }
}
