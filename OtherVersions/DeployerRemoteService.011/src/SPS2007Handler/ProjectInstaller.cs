/*
 * Installs, starts, stops and removes the Windows service through installer events. Install first
 * removes any existing service of the same name, then lets the base installers register it. Before
 * install, the account comes from the UserName and Password context parameters, or is LocalSystem
 * when no user name is given. After commit the service is started, and before uninstall or
 * rollback it is stopped; each step catches its own errors and reports them to the console and the
 * event log without failing the install.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;

namespace Talnelio.Common.SPS2007Handler
{

    /// <summary>
    /// This class allows to install/uninstall the service
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        #region private Members
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Sets the account the service runs under; its defaults in InitializeComponent are
        /// replaced in ServiceInstallerBeforeInstall.
        /// </summary>
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;
        /// <summary>
        /// Its ServiceName is the name used to find, start, stop and uninstall the service, and the
        /// event log source.
        /// </summary>
        private System.ServiceProcess.ServiceInstaller serviceInstaller;
        #endregion


        #region Constructor
        public ProjectInstaller()
        {
            // This call is required by the Designer.
            InitializeComponent();
        }
        #endregion


        #region private methods
        /// <summary>
        /// Stops the service if possible
        /// </summary>
        private void StopService()
        {
            try
            {
                // Each wait allows 30 seconds; if the service has not stopped by then,
                // WaitForStatus throws and the error is only logged.
                TimeSpan timeOut = new TimeSpan(0, 0, 30);
                ServiceController ctl = new ServiceController(serviceInstaller.ServiceName);
                if (ctl.Status == ServiceControllerStatus.Running || ctl.Status == ServiceControllerStatus.StartPending)
                {
                    ctl.Stop();
                    ctl.WaitForStatus(ServiceControllerStatus.Stopped, timeOut);
                    this.WriteEventLogEntry(EventLogEntryType.Information, 
                        "The service has been stopped.");
                }

                // A service that is already stopping is waited on as well, with the same timeout.
                if (ctl.Status == ServiceControllerStatus.StopPending)
                {
                    ctl.WaitForStatus(ServiceControllerStatus.Stopped, timeOut);
                    this.WriteEventLogEntry(EventLogEntryType.Information, 
                        "The service has been stopped.");
                }
            }
            catch (Exception e)
            {
                WriteEventLogEntry(EventLogEntryType.Error, 
                    "Exception: Could not stop the service ({0}).", e.ToString());
            }
        }
        /// <summary>
        /// Starts the service if possible
        /// </summary>
        private void StartService()
        {
            try
            {
                // A start that fails or takes longer than 30 seconds is logged as an error, and
                // the commit still succeeds.
                TimeSpan timeOut = new TimeSpan(0, 0, 30);
                ServiceController ctl = new ServiceController(serviceInstaller.ServiceName);
                ctl.Start();
                ctl.WaitForStatus(ServiceControllerStatus.Running, timeOut);
                WriteEventLogEntry(EventLogEntryType.Information, 
                    "The service has been started.");
            }
            catch (Exception e)
            {
                WriteEventLogEntry(EventLogEntryType.Error, 
                    "Exception: Could not start the service ({0}).", e.ToString());
            }
        }
        /// <summary>
        /// Uninstall the service if previously installed
        /// </summary>
        private void UninstallService()
        {
            try
            {
                // Errors are ignored, so an install on a machine without the service goes ahead.
                ServiceTools.ServiceInstaller.Uninstall(serviceInstaller.ServiceName);
            }
            catch
            {
                //ignore
            }
        }
        /// <summary>
        /// Logs an information in the event log
        /// </summary>
        /// <param name="entryType">type of information</param>
        /// <param name="message">message</param>
        /// <param name="args">parameters to embeded in the message</param>
        private void WriteEventLogEntry(
            EventLogEntryType entryType, string message, params object[] args)
        {
            string finalMessage;
            // The message is formatted with args, then written to the console before the event
            // log, so it is still seen when the event log write fails.
            finalMessage = string.Format(message, args);
            Console.WriteLine(finalMessage);
            try
            {
                EventLog.WriteEntry(serviceInstaller.ServiceName, finalMessage, entryType);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        #endregion


        #region "Installer Events"
        /// <summary>
        /// Uninstall and rollback both stop a running service before it is removed.
        /// </summary>
        private void ServiceInstallerBeforeUninstall(object sender, InstallEventArgs e)
        {
            StopService();
        }
        /// <summary>
        /// Starts the service once the install is committed.
        /// </summary>
        private void ServiceInstallerCommitted(object sender, InstallEventArgs e)
        {
            this.StartService();
        }
        private void ServiceInstallerBeforeRollback(object sender, InstallEventArgs e)
        {
            StopService();
        }
        private void ServiceInstallerBeforeInstall(object sender, InstallEventArgs e)
        {
            try
            {
                // Context.Parameters is a string dictionary, so the key matches in any letter
                // case; Password is read without a check and is null when absent.
                if (this.Context.Parameters.ContainsKey("UserName"))
                {
                    this.serviceProcessInstaller.Account = ServiceAccount.User;
                    this.serviceProcessInstaller.Username = this.Context.Parameters["UserName"];
                    this.serviceProcessInstaller.Password = this.Context.Parameters["Password"];
                }
                else
                {
                    this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
                    WriteEventLogEntry(EventLogEntryType.Warning,
                        "No user name was specified; the service will run under the LocalSystem account.");
                }
            }
            catch (Exception ex)
            {
                // Any error while setting the account falls back to LocalSystem and is logged, so
                // the install goes ahead.
                this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
                WriteEventLogEntry(EventLogEntryType.Error, ex.ToString());
            }
        }
        private void ServiceInstallerAfterUninstall(object sender, InstallEventArgs e)
        {
            //nothings to do
        }
        private void ServiceInstallerAfterRollback(object sender, InstallEventArgs e)
        {
            //nothings to do
        }
        #endregion


        #region Overrides
        public override void Install(IDictionary stateSaver)
        {
            // An earlier installation under the same name is removed first so base.Install can
            // register the service again.
            UninstallService();
            base.Install(stateSaver);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion


        #region Initialize Component 
        /// <summary>
        /// Required method for Designer support.
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalService;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            this.serviceProcessInstaller.BeforeInstall += new System.Configuration.Install.InstallEventHandler(this.ServiceInstallerBeforeInstall);
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.Description = "A service that hosts a business logic";
            this.serviceInstaller.DisplayName = "Windows Service Host";
            this.serviceInstaller.ServiceName = "Windows Service Host";
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.serviceInstaller.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.ServiceInstallerBeforeUninstall);
            this.serviceInstaller.Committed += new System.Configuration.Install.InstallEventHandler(this.ServiceInstallerCommitted);
            this.serviceInstaller.BeforeRollback += new System.Configuration.Install.InstallEventHandler(this.ServiceInstallerBeforeRollback);
            this.serviceInstaller.AfterUninstall += new System.Configuration.Install.InstallEventHandler(this.ServiceInstallerAfterUninstall);
            this.serviceInstaller.AfterRollback += new System.Configuration.Install.InstallEventHandler(this.ServiceInstallerAfterRollback);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});

        }
        #endregion

    }
}
