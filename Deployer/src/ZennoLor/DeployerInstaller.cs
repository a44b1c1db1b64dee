/*
 * Registers the native Talnelio.DocAnalyzing.dll COM server after the product is installed, and
 * unregisters it before uninstall. Both handlers first load the DLL by full path from the
 * installed assembly's folder, so that the later DllImport calls bind to that loaded copy. They
 * then call its exported registration entry point. Failures are caught and written to the Windows
 * event log.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Configuration.Install;
using System.Runtime.InteropServices;
using Talnelio.Common.Branding;

namespace ZennoLor
{
	/// <summary>
	/// RunInstaller(true) lets installer tools such as InstallUtil discover this class.
	/// </summary>
	[RunInstaller(true)]
	public class DeployerInstaller : System.Configuration.Install.Installer
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Used only by PreloadDll, to load the DLL from an explicit path.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		private static extern IntPtr LoadLibrary(string lpFileName);
		[DllImport("Talnelio.DocAnalyzing.dll", EntryPoint = "DllRegisterServer")]
		private static extern int RegisterDocAnalyzingDLL();
		[DllImport("Talnelio.DocAnalyzing.dll", EntryPoint = "DllUnregisterServer")]
		private static extern int UnRegisterDocAnalyzingDLL();
	

		public DeployerInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();

			// Both handlers are attached in the constructor, after InitializeComponent has created
			// the components container that Dispose releases.
			AfterInstall += new InstallEventHandler(DeployerInstaller_AfterInstall);
			BeforeUninstall += new InstallEventHandler(DeployerInstaller_BeforeUninstall);
		}

		/// <summary>
		/// Returns false when sender is not an installer with context parameters, or when loading
		/// throws. It returns true without loading anything if no assemblypath parameter is
		/// present. Both callers go on to the registration call whatever the result.
		/// </summary>
		private bool PreloadDll(Object sender)
		{
			try
			{
			
				DeployerInstaller de = sender as DeployerInstaller;
				if (de != null && de.Context != null && de.Context.Parameters!=null)
				{
					if (de.Context.Parameters.ContainsKey("assemblypath"))
					{
						FileInfo fi = new FileInfo(de.Context.Parameters["assemblypath"]);
						LoadLibrary(Path.Combine(fi.DirectoryName, "Talnelio.DocAnalyzing.dll"));
					}
				}
				else
				{
					return false;
				}

				return true;
			}
			catch (Exception exc)
			{
				EventLog.WriteEntry(Branding.ProductName + " Installation", String.Format("Pre-loading DLL failed {0}", exc.ToString()), EventLogEntryType.Error);
				return false;
			}
		}
		private void DeployerInstaller_AfterInstall(object sender, InstallEventArgs e)
		{
			try
			{
				PreloadDll(sender);
				// A failing registration return code is logged, as are exceptions.
				int hr = RegisterDocAnalyzingDLL();
				// A negative HRESULT means failure and is logged as eight hex digits; for example,
				// -1 is written as 0xFFFFFFFF.
				if (hr < 0)
				{
					EventLog.WriteEntry(Branding.ProductName + " Installation", String.Format("Failed to Register Talnelio.DocAnalyzing.dll \r\nHRESULT 0x{0:X8}", hr), EventLogEntryType.Error);
				}
				
			}
			catch (Exception exc)
			{
				EventLog.WriteEntry(Branding.ProductName + " Installation", String.Format("Failed to Register Talnelio.DocAnalyzing.dll \r\n{0}", exc.Message), EventLogEntryType.Error);
			}
		}

		private void DeployerInstaller_BeforeUninstall(object sender, InstallEventArgs e)
		{
			try
			{
				PreloadDll(sender);

				UnRegisterDocAnalyzingDLL();

			}
			catch (Exception exc)
			{
				EventLog.WriteEntry(Branding.ProductName + " Installation", String.Format("Failed to Unregister Talnelio.DocAnalyzing.dll \r\n{0}", exc.Message), EventLogEntryType.Error);
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
        }
		#endregion
	}
}
