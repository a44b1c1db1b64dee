/*
 * Installs the program as an automatically starting Windows service and manages the service's
 * state around installation events. Install first removes any existing registration with the same
 * service name, ignoring failures, then runs the base installers. BeforeInstall chooses the
 * account: LocalSystem unless a muser parameter is given, in which case muser and pass become the
 * credentials. After commit the service is started, and before uninstall or rollback it is
 * stopped; each wait is capped at 30 seconds, and outcomes go to the console and the event log.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;


namespace Talnelio.Common.SPS2007Handler
{
	/// <summary>
	/// RunInstaller(true) lets installation tools such as InstallUtil find this class.
	/// </summary>
	[RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		#region Fields (3) 

		private IContainer components;
		private ServiceProcessInstaller deployerRemoteServiceProcessInstaller;
		/// <summary>
		/// The service name used by every ServiceController and event log call here comes from this
		/// installer, where InitializeComponent sets it to Branding.ProductLabel.
		/// </summary>
		private ServiceInstaller deployerRemoteServiceServiceInstaller;

		#endregion Fields 

		#region Constructors (1) 

		public ProjectInstaller()
		{
			InitializeComponent();
		}

		#endregion Constructors 

		#region Methods (13) 

		/// <summary>
		/// Stops a running or starting service and waits up to 30 seconds for Stopped; a service
		/// that is already stopping is only waited on. A timeout throws and, like any other
		/// failure, is logged as an error and not passed on, so uninstall or rollback goes ahead.
		/// </summary>
		private void StopService()
		{
			ServiceController sc = null;
			
			try
			{
				TimeSpan snapWaitForSeviceTimeout = new TimeSpan(0, 0, 30);
				
				sc = new ServiceController(deployerRemoteServiceServiceInstaller.ServiceName);

				if (sc.Status == ServiceControllerStatus.Running || sc.Status == ServiceControllerStatus.StartPending)
				{
					sc.Stop();			
					sc.WaitForStatus(ServiceControllerStatus.Stopped, snapWaitForSeviceTimeout);

                    Logger(EventLogEntryType.Information, Branding.Branding.ServiceStopped);
				}

				if (sc.Status == ServiceControllerStatus.StopPending)
				{
					sc.WaitForStatus(ServiceControllerStatus.Stopped, snapWaitForSeviceTimeout);

                    Logger(EventLogEntryType.Information, Branding.Branding.ServiceStopped);
				}
			}
			catch (Exception showError)
			{
                Logger(EventLogEntryType.Error, Branding.Branding.ServiceCanNotBeStopped, showError.ToString());
			}
		}

		/// <summary>
		/// Starts the service after commit and waits up to 30 seconds for Running; a start failure
		/// or timeout is logged and not rethrown, so the installation stays committed.
		/// </summary>
		private void StartService()
		{
			try
			{
				TimeSpan snapWaitForSeviceTimeout = new TimeSpan(0, 0, 30);
				
				ServiceController sc = new ServiceController(deployerRemoteServiceServiceInstaller.ServiceName);
				
				sc.Start();
				
				sc.WaitForStatus(ServiceControllerStatus.Running, snapWaitForSeviceTimeout);

				Logger(EventLogEntryType.Information, Branding.Branding.ServiceStartAttempt);
            }
            catch (Exception showError)
            {
                Logger(EventLogEntryType.Error, Branding.Branding.ServiceCanNotBeStarted, showError.ToString());
            }
        }


        /// <summary>
        /// Removes an existing service with the same name so that Install can register it again;
        /// any failure, such as there being no such service, is ignored.
        /// </summary>
        private void Uninstall()
        {
            try
            {
                ServiceTools.ServiceInstaller.Uninstall(deployerRemoteServiceServiceInstaller.ServiceName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Message is a composite format string filled from args; the text goes to the console
        /// first, so it is shown even when the event log write fails.
        /// </summary>
        private void Logger(EventLogEntryType eventType, string Message, params object[] args)
        {
            string message = string.Format(Message, args);
            {
                Console.WriteLine(message);
            }
            try
            {
                // If the source name does not exist, it will be created within this call.
                EventLog.WriteEntry(deployerRemoteServiceServiceInstaller.ServiceName, message, eventType);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        private void deployerRemoteServiceServiceInstaller_BeforeUninstall(object sender, InstallEventArgs e)
        {
            StopService();
        }

        private void deployerRemoteServiceServiceInstaller_Committed(object sender, InstallEventArgs e)
        {
            StartService();
        }

        private void deployerRemoteServiceServiceInstaller_BeforeRollback(object sender, InstallEventArgs e)
        {
            StopService();
        }

        /// <summary>
        /// Every path sets Account, so the LocalService default from InitializeComponent is always
        /// replaced; the credentials come from the install context parameters muser and pass.
        /// </summary>
        private void deployerRemoteServiceProcessInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
            string user = null;
            string pass = null;
            try
            {
                bool setupAccount = Context.Parameters.ContainsKey("muser");
                if (!setupAccount)
                {
                    deployerRemoteServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
                    Logger(EventLogEntryType.Warning, "Sorry! Username and Password provided will not be used during this installation, as the current installer don't support it. Local System account will be choose instead. Please check your server configuration, after installation is completed.");
                    return;
                }

                deployerRemoteServiceProcessInstaller.Account = ServiceAccount.User;
                // A missing pass parameter reads as null from the parameter dictionary.
                pass = Context.Parameters["pass"];
                user = Context.Parameters["muser"];
                deployerRemoteServiceProcessInstaller.Password = pass;
                deployerRemoteServiceProcessInstaller.Username = user;
            }
            catch (Exception showError)
            {
                deployerRemoteServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
                Logger(EventLogEntryType.Error, showError.ToString());
            }

        }

        private void deployerRemoteServiceServiceInstaller_AfterUninstall(object sender, InstallEventArgs e)
        {
            
        }

        private void deployerRemoteServiceServiceInstaller_AfterRollback(object sender, InstallEventArgs e)
        {
            
        }

        public override void Install(IDictionary stateSaver)
        {
            // Removing the old registration first lets the base installers register the service
            // again instead of meeting an existing one.
            Uninstall();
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

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            deployerRemoteServiceProcessInstaller = new ServiceProcessInstaller();

            deployerRemoteServiceServiceInstaller = new ServiceInstaller();
            //
            // deployerRemoteServiceProcessInstaller
            //
            deployerRemoteServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalService;
            deployerRemoteServiceProcessInstaller.Password = null;
            deployerRemoteServiceProcessInstaller.Username = null;
            deployerRemoteServiceProcessInstaller.BeforeInstall += deployerRemoteServiceProcessInstaller_BeforeInstall;

            //
            // deployerRemoteServiceServiceInstaller
            //
            deployerRemoteServiceServiceInstaller.BeforeRollback += deployerRemoteServiceServiceInstaller_BeforeRollback;
            deployerRemoteServiceServiceInstaller.AfterUninstall += deployerRemoteServiceServiceInstaller_AfterUninstall;
            deployerRemoteServiceServiceInstaller.AfterRollback += deployerRemoteServiceServiceInstaller_AfterRollback;
            deployerRemoteServiceServiceInstaller.Committed += deployerRemoteServiceServiceInstaller_Committed;
            deployerRemoteServiceServiceInstaller.BeforeUninstall += deployerRemoteServiceServiceInstaller_BeforeUninstall;
            deployerRemoteServiceServiceInstaller.Description = Branding.Branding.ProductName;
            deployerRemoteServiceServiceInstaller.DisplayName = Branding.Branding.ProductLabel;

            deployerRemoteServiceServiceInstaller.ServiceName = Branding.Branding.ProductLabel;
            deployerRemoteServiceServiceInstaller.StartType = ServiceStartMode.Automatic;
            //
            // ProjectInstaller
            //
            this.Installers.AddRange(new Installer[] { deployerRemoteServiceProcessInstaller, deployerRemoteServiceServiceInstaller });

        }
        #endregion
        #endregion Methods 

	}
}
