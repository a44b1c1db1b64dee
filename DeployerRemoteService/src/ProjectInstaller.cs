/*
 * Installs the service through System.Configuration.Install: the RunInstaller attribute lets an
 * install tool find this class, and InitializeComponent adds a process installer and a service
 * installer with their event handlers. Install first calls DeleteService, then the base install
 * runs, BeforeInstall picks the account and Committed starts the service. Uninstall and rollback
 * stop the service first. Every message goes to the console and to the event log under the service
 * name.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;
namespace Talnelio.Common.SPS2007Handler
{
	[RunInstaller(true)]
	public class ProjectInstaller : Installer
	{
		private IContainer components;
		private ServiceProcessInstaller serviceProcessInstaller;
		private ServiceInstaller serviceInstaller;
		public ProjectInstaller()
		{
			this.InitializeComponent();
		}
		/// <summary>
		/// Waits up to 30 seconds for Stopped, both after sending Stop and when a stop is already
		/// pending. A timeout, or a name with no registered service, throws and is only logged, so
		/// uninstall or rollback goes on.
		/// </summary>
		private void StopService()
		{
			ServiceController serviceController = null;
			try
			{
				TimeSpan timeout = new TimeSpan(0, 0, 30);
				serviceController = new ServiceController(this.serviceInstaller.ServiceName);
				if (serviceController.Status == ServiceControllerStatus.Running || serviceController.Status == ServiceControllerStatus.StartPending)
				{
					serviceController.Stop();
					serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
					this.Log(EventLogEntryType.Information, ResourceManager.ServiceWasStopped, new object[0]);
				}
				if (serviceController.Status == ServiceControllerStatus.StopPending)
				{
					serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
					this.Log(EventLogEntryType.Information, ResourceManager.ServiceWasStopped, new object[0]);
				}
			}
			catch (Exception ex)
			{
				this.Log(EventLogEntryType.Error, ResourceManager.FailedToStop, new object[]
				{
					ex.ToString()
				});
			}
		}
		/// <summary>
		/// A start that fails or is not Running within 30 seconds is only logged as an error, and
		/// the exception does not leave the Committed handler.
		/// </summary>
		private void StartService()
		{
			try
			{
				TimeSpan timeout = new TimeSpan(0, 0, 30);
				ServiceController serviceController = new ServiceController(this.serviceInstaller.ServiceName);
				serviceController.Start();
				serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
				this.Log(EventLogEntryType.Information, ResourceManager.ServiceWasStarted, new object[0]);
			}
			catch (Exception ex)
			{
				this.Log(EventLogEntryType.Error, ResourceManager.FailedToStart, new object[]
				{
					ex.ToString()
				});
			}
		}
		private void DeleteService()
		{
			// Any exception is ignored, so Install always goes on to base.Install.
			try
			{
				ServiceTools.ServiceInstaller.Uninstall(this.serviceInstaller.ServiceName);
			}
			catch (Exception)
			{
			}
		}
		private void Log(EventLogEntryType t, string message, params object[] args)
		{
			string formattedMessage = string.Format(message, args);
			Console.WriteLine(formattedMessage);
			try
			{
				// The service name serves as the event source; a failed write is printed to the
				// console instead of thrown.
				EventLog.WriteEntry(this.serviceInstaller.ServiceName, formattedMessage, t);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}
		private void serviceInstaller_BeforeUninstall(object sender, InstallEventArgs e)
		{
			this.StopService();
		}
		private void serviceInstaller_BeforeRollback(object sender, InstallEventArgs e)
		{
			this.StopService();
		}
		private void serviceInstaller_Committed(object sender, InstallEventArgs e)
		{
			this.StartService();
		}
		private void serviceInstaller_BeforeInstall(object sender, InstallEventArgs e)
		{
			try
			{
				// With a Username parameter the service runs as that user with the given Password
				// parameter. Without one, or on any error here, it runs as LocalSystem, so the
				// LocalService default set in InitializeComponent is always replaced.
				if (base.Context.Parameters.ContainsKey(ResourceManager.Username))
				{
					this.serviceProcessInstaller.Account = ServiceAccount.User;
					string password = base.Context.Parameters[ResourceManager.Password];
					this.serviceProcessInstaller.Password = password;
					string serviceUserName = base.Context.Parameters[ResourceManager.Username];
					this.serviceProcessInstaller.Username = serviceUserName;
				}
				else
				{
					this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
					this.Log(EventLogEntryType.Warning, ResourceManager.Running_the_service_with_account_, new object[0]);
				}
			}
			catch (Exception ex)
			{
				this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
				this.Log(EventLogEntryType.Error, ex.ToString(), new object[0]);
			}
		}
		private void serviceInstaller_AfterUninstall(object sender, InstallEventArgs e)
		{
		}
		private void serviceInstaller_AfterRollback(object sender, InstallEventArgs e)
		{
		}
		public override void Install(System.Collections.IDictionary stateSaver)
		{
			this.DeleteService();
			base.Install(stateSaver);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.serviceProcessInstaller = new ServiceProcessInstaller();
			this.serviceInstaller = new ServiceInstaller();
			this.serviceProcessInstaller.Account = ServiceAccount.LocalService;
			this.serviceProcessInstaller.Password = null;
			this.serviceProcessInstaller.Username = null;
			this.serviceProcessInstaller.BeforeInstall += new InstallEventHandler(this.serviceInstaller_BeforeInstall);
			this.serviceInstaller.Description = ResourceManager.ServiceDescription;
			this.serviceInstaller.DisplayName = ResourceManager.ServiceDisplayName;
			this.serviceInstaller.ServiceName = ResourceManager.ServiceDisplayName;
			this.serviceInstaller.StartType = ServiceStartMode.Automatic;
			this.serviceInstaller.BeforeUninstall += new InstallEventHandler(this.serviceInstaller_BeforeUninstall);
			this.serviceInstaller.Committed += new InstallEventHandler(this.serviceInstaller_Committed);
			this.serviceInstaller.BeforeRollback += new InstallEventHandler(this.serviceInstaller_BeforeRollback);
			this.serviceInstaller.AfterUninstall += new InstallEventHandler(this.serviceInstaller_AfterUninstall);
			this.serviceInstaller.AfterRollback += new InstallEventHandler(this.serviceInstaller_AfterRollback);
			this.Installers.AddRange(new Installer[]
			{
				this.serviceProcessInstaller,
				this.serviceInstaller
			});
		}
	}
}
