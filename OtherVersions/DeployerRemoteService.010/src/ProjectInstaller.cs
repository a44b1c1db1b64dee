/*
 * Registers the deployment service host with the installer tool as an automatically started
 * Windows service. Install first tries to remove an existing service of the same name and then
 * runs the standard install. BeforeInstall takes the account from the ServiceAccount and
 * ServicePassword context parameters, or falls back to LocalSystem. The service is started after
 * commit and stopped before uninstall or rollback, and each outcome is written to the console and
 * to the event log under the service name.
 */
namespace Talnelio.Common.SPS2007Handler
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.ServiceProcess;

    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Disposed in Dispose when set; InitializeComponent leaves it null.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Process installer; BeforeInstall sets its account and credentials.
        /// </summary>
        private ServiceProcessInstaller Installer1;
        /// <summary>
        /// Service installer; its ServiceName is also used by the start, stop, event log and
        /// uninstall helpers.
        /// </summary>
        private ServiceInstaller Installer2;

        public ProjectInstaller()
        {
            this.InitializeComponent();
        }

        private void AfterRollback(object sender, InstallEventArgs e)
        {
        }

        private void AfterUninstall(object sender, InstallEventArgs e)
        {
        }

        /// <summary>
        /// Runs before the process installer installs, and every path overwrites the LocalService
        /// default. The parameters come from the install command line, and lookup in the parameter
        /// dictionary ignores case. If only ServiceAccount is given, the password is null.
        /// </summary>
        private void BeforeInstall(object sender, InstallEventArgs e)
        {
            try
            {
                if (this.Context.Parameters.ContainsKey("ServiceAccount"))
                {
                    this.Installer1.Account = ServiceAccount.User;
                    string str2 = this.Context.Parameters["ServicePassword"];
                    this.Installer1.Password = str2;
                    string str = this.Context.Parameters["ServiceAccount"];
                    this.Installer1.Username = str;
                    return;
                }
                this.Installer1.Account = ServiceAccount.LocalSystem;
                this.LogEvent(EventLogEntryType.Warning, "Install user was not specified - using default account instead (LocaSystem account).", new object[0]);
            }
            catch (Exception exception)
            {
                // Any error falls back to LocalSystem, so the install goes on.
                this.Installer1.Account = ServiceAccount.LocalSystem;
                this.LogEvent(EventLogEntryType.Error, exception.ToString(), new object[0]);
            }
        }

        /// <summary>
        /// Rollback and uninstall both stop a running instance before its registration is undone.
        /// </summary>
        private void BeforeRollback(object sender, InstallEventArgs e)
        {
            this.StopService();
        }

        private void BeforeUninstall(object sender, InstallEventArgs e)
        {
            this.StopService();
        }

        /// <summary>
        /// Committed fires only after the whole install transaction succeeds, so the service is
        /// started only then.
        /// </summary>
        private void ServiceCommitted(object sender, InstallEventArgs e)
        {
            this.StartService();
        }

        /// <summary>
        /// Removal of any service with the same name is attempted before base.Install registers the
        /// new one.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            this.UninstallExistingServiceIfAny();
            base.Install(stateSaver);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Configures both installers and wires the lifecycle handlers; both are added to
        /// Installers, the process installer first, so the base install runs them in that order.
        /// </summary>
        private void InitializeComponent()
        {
            this.Installer1 = new ServiceProcessInstaller();
            this.Installer2 = new ServiceInstaller();
            this.Installer1.Account = ServiceAccount.LocalService;
            this.Installer1.Password = null;
            this.Installer1.Username = null;
            this.Installer1.BeforeInstall += new InstallEventHandler(this.BeforeInstall);
            this.Installer2.Description = "DAMs handler migration to SharePoint 2013. http://www.vendor.example";
            this.Installer2.DisplayName = "TalnelioDeploymentHPServiceHost";
            this.Installer2.ServiceName = "TalnelioDeploymentHPServiceHost";
            this.Installer2.StartType = ServiceStartMode.Automatic;
            this.Installer2.BeforeUninstall += new InstallEventHandler(this.BeforeUninstall);
            this.Installer2.Committed += new InstallEventHandler(this.ServiceCommitted);
            this.Installer2.BeforeRollback += new InstallEventHandler(this.BeforeRollback);
            this.Installer2.AfterUninstall += new InstallEventHandler(this.AfterUninstall);
            this.Installer2.AfterRollback += new InstallEventHandler(this.AfterRollback);
            this.Installers.AddRange(new Installer[] { this.Installer1, this.Installer2 });
        }

        /// <summary>
        /// The console line comes first, so the message is shown even if the event log write fails;
        /// such a failure is printed instead of thrown.
        /// </summary>
        private void LogEvent(EventLogEntryType type, string message, params object[] arg)
        {
            string str = string.Format(message, arg);
            Console.WriteLine(str);
            try
            {
                EventLog.WriteEntry(this.Installer2.ServiceName, str, type);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// Waits up to 30 seconds for Running; a timeout or start error is logged rather than
        /// thrown, so the install is not undone.
        /// </summary>
        private void StartService()
        {
            try
            {
                TimeSpan timeout = new TimeSpan(0, 0, 30);
                using (ServiceController controller = new ServiceController(this.Installer2.ServiceName))
                {
                    controller.Start();
                    controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
                this.LogEvent(EventLogEntryType.Information, "Service started after install", new object[0]);
            }
            catch (Exception exception)
            {
                this.LogEvent(EventLogEntryType.Error, "Attempt to Start Services failed - {0}", new object[] { exception.ToString() });
            }
        }

        /// <summary>
        /// Stops the service only if it is Running or StartPending, then waits on any StopPending
        /// state, each for up to 30 seconds. A missing service makes the status read throw, which
        /// is logged.
        /// </summary>
        private void StopService()
        {
            try
            {
                TimeSpan timeout = new TimeSpan(0, 0, 30);
                using (ServiceController controller = new ServiceController(this.Installer2.ServiceName))
                {
                    if ((controller.Status == ServiceControllerStatus.Running) || (controller.Status == ServiceControllerStatus.StartPending))
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        this.LogEvent(EventLogEntryType.Information, "Attempted to stop existing service before install (ignore any prior error)", new object[0]);
                    }
                    if (controller.Status == ServiceControllerStatus.StopPending)
                    {
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        this.LogEvent(EventLogEntryType.Information, "Attempted to stop existing service before install (ignore any prior error)", new object[0]);
                    }
                }
            }
            catch (Exception exception)
            {
                this.LogEvent(EventLogEntryType.Error, "Attempt to stop existing service - {0}", new object[] { exception.ToString() });
            }
        }

        /// <summary>
        /// Any exception from the uninstall call is ignored, so Install continues whether or not a
        /// prior service existed.
        /// </summary>
        private void UninstallExistingServiceIfAny()
        {
            try
            {
                Talnelio.Common.SPS2007Handler.ServiceTools.ServiceInstaller.Uninstall(this.Installer2.ServiceName);
            }
            catch (Exception)
            {
            }
        }
    }
}
