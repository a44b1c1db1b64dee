/*
 * Installs the program as an automatically started Windows service through the .NET installer
 * framework. Install first removes any existing registration, and BeforeInstall picks the service
 * account from installer context parameters, replacing the LocalService default set in
 * InitializeComponent. The service is stopped before uninstall and rollback and started after
 * commit. Every step reports to the console and to the event log under the service name, and stop,
 * start and removal errors are caught so they do not abort the installation.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Diagnostics;
using System.Windows.Forms;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// RunInstaller(true) marks this class for installer tools to pick up from the assembly.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private IContainer components;
        private ServiceInstaller serviceInstaller;
        private ServiceProcessInstaller serviceProcessInstaller;

        public ProjectInstaller ()
        {
            InitializeComponent ();
        }

        private void StopService ()
        {
            try {
                ServiceController service;
                // Each wait is capped at 30 seconds; WaitForStatus throws when the service doesn't
                // reach the state in time, which the catch logs.
                TimeSpan timeOut = new TimeSpan (0, 0, 30);

                service = new ServiceController (serviceInstaller.ServiceName);
                // A running or starting service is sent a stop command; one already stopping is
                // only waited for in the second check.
                if (service.Status == ServiceControllerStatus.Running ||
                    service.Status == ServiceControllerStatus.StartPending) {
                    service.Stop ();
                    service.WaitForStatus (ServiceControllerStatus.Stopped, timeOut);
                    WriteLog (EventLogEntryType.Information, Messages.MSG_SERVICE_STOPPED);
                }
                if ((service.Status.Equals (ServiceControllerStatus.StopPending))) {
                    service.WaitForStatus (ServiceControllerStatus.Stopped, timeOut);
                    WriteLog (EventLogEntryType.Information, Messages.MSG_SERVICE_STOPPED);
                }
            } catch (Exception ex) {
                // The error is logged rather than thrown, so uninstall or rollback continues even
                // when the service will not stop.
                WriteLog (EventLogEntryType.Error, Messages.MSG_SERVICE_STOP_FAIL, ex.ToString ());
            }
        }

        private void StartService ()
        {
            try {
                TimeSpan timeOut = new TimeSpan (0, 0, 30);

                ServiceController service = new ServiceController (serviceInstaller.ServiceName);
                // Runs from the Committed event, so the service starts only after the whole
                // installation has committed; a start failure is logged and does not undo the
                // install.
                service.Start ();
                service.WaitForStatus (ServiceControllerStatus.Running, timeOut);
                WriteLog (EventLogEntryType.Information, Messages.MSG_SERVICE_STARTED);
            } catch (Exception ex) {
                WriteLog (EventLogEntryType.Error, Messages.MSG_SERVICE_START_FAIL, ex.ToString ());
            }
        }

        private void RemoveService ()
        {
            try {
                // Any exception is swallowed so a first install, with nothing registered to
                // remove, proceeds normally.
                ServiceTools.ServiceInstaller.Uninstall (serviceInstaller.ServiceName);
            } catch (Exception) {
            }
        }

        private void WriteLog (EventLogEntryType severity, string message, params object[] args)
        {
            // The message is a composite format string filled from args.
            string formattedMessage = string.Format (message, args);

            // The console copy is written first so the message is still shown when writing to the
            // event log throws.
            Console.WriteLine (formattedMessage);

            try {
                EventLog.WriteEntry (serviceInstaller.ServiceName, formattedMessage, severity);
            } catch (Exception ex) {
                Console.WriteLine (ex.ToString ());
            }
        }
        private void serviceInstaller1_BeforeUninstall (object sender, InstallEventArgs e)
        {
            StopService ();
        }
        private void serviceInstaller1_Committed (object sender, InstallEventArgs e)
        {
            StartService ();
        }

        private void serviceInstaller1_BeforeRollback (object sender, InstallEventArgs e)
        {
            StopService ();
        }

        private void installer_BeforeInstall (object sender, InstallEventArgs e)
        {
            string user = null;
            string pass = null;

            try {
                // Context.Parameters holds the installer's command-line options, e.g. "/username=x
                // /password=y"; a missing password parameter gives null.
                if (Context.Parameters.ContainsKey ("username")) {
                    user = Context.Parameters["username"];
                    pass = Context.Parameters["password"];
                    serviceProcessInstaller.Account = ServiceAccount.User;
                    serviceProcessInstaller.Username = user;
                    serviceProcessInstaller.Password = pass;
                } else {
                    // Without a username the service runs as LocalSystem, and a warning is logged.
                    serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
                    WriteLog (EventLogEntryType.Warning, Messages.MSG_SERVICE_RUN_WARN);
                }
            } catch (Exception ex) {
                // If reading the parameters fails, LocalSystem is used so the install can still
                // proceed.
                serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
                WriteLog (EventLogEntryType.Error, ex.ToString ());
            }
        }
        private void serviceInstaller1_AfterUninstall (object sender, InstallEventArgs e)
        {
            // Do Nothing
        }
        private void serviceInstaller_AfterRollback (object sender, InstallEventArgs e)
        {
        }
        public override void Install (System.Collections.IDictionary stateSaver)
        {
            // Removing an existing registration first keeps base.Install from failing on a service
            // that is already registered.
            RemoveService ();
            base.Install (stateSaver);
        }

        protected override void Dispose (bool disposing)
        {
            if (disposing && (this.components != null)) {
                this.components.Dispose ();
            }
            base.Dispose (disposing);
        }
        private void InitializeComponent ()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller ();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller ();
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange (new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
            // Hooked on the process installer so the account is chosen before that installer
            // writes the service's account settings.
            this.serviceProcessInstaller.BeforeInstall += new
                        System.Configuration.Install.
                        InstallEventHandler (this.installer_BeforeInstall);
            this.serviceInstaller.ServiceName = Messages.RSH_SERVICE_NAME;
            this.serviceInstaller.BeforeUninstall += new
                        System.Configuration.Install.
                        InstallEventHandler (this.serviceInstaller1_BeforeUninstall);
            this.serviceInstaller.BeforeRollback += new
                        System.Configuration.Install.
                        InstallEventHandler (this.serviceInstaller1_BeforeRollback);
            this.serviceInstaller.AfterRollback += new
                        System.Configuration.Install.
                        InstallEventHandler (this.serviceInstaller_AfterRollback);

            this.serviceInstaller.DisplayName = Messages.RSH_SERVICE_NAME;

            this.serviceInstaller.ServiceName = Messages.RSH_SERVICE_NAME;
            this.serviceInstaller.Description = Messages.RSH_SERVICE_DESCRIPTION;
            this.serviceInstaller.AfterUninstall += new
                        System.Configuration.Install.
                        InstallEventHandler (this.serviceInstaller1_AfterUninstall);
            // Automatic start makes the service control manager start it at boot.
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;
            this.serviceInstaller.Committed += new
                        System.Configuration.Install.
                        InstallEventHandler (this.serviceInstaller1_Committed);

            this.serviceProcessInstaller.Username = null;
            // These defaults are replaced in installer_BeforeInstall by either User with the given
            // credentials or LocalSystem.
            this.serviceProcessInstaller.Account = ServiceAccount.LocalService;
            this.serviceProcessInstaller.Password = null;
        }

    }
}
