/*
 * Keeps the exporter's user-scoped settings and a pause gate for export threads. Options reads and
 * writes each setting through the ApplicationSettingsBase indexer under its property name, and
 * values are kept until Save is called. PauseAndResume lets one thread block workers on a shared
 * ManualResetEvent and release them later.
 */
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;
using System.Threading;

namespace Talnelio.Common.EcmExporter
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.5.0.0")]
    internal sealed class Options : global::System.Configuration.ApplicationSettingsBase
    {
		/// <summary>
		/// A single synchronized wrapper, so threads reading or writing settings share one store
		/// under a lock.
		/// </summary>
		private static Options defaultInstance = (Options)global::System.Configuration.SettingsBase.Synchronized(new Options());

		public static Options Default
		{
			get
			{
				return Options.defaultInstance;
			}
		}

		// The names the wizard's screens use for the same settings.
		public static Options Instance { get { return Default; } }
		public static Options Current { get { return Default; } }
		public static Options avd { get { return Default; } }

		/// <summary>Whether the export repeats an earlier one (the program options' flag).</summary>
		public static bool IsReExport
		{
			// This flag lives on Talnelio.Common.Options, not in this settings store, so Save does
			// not persist it.
			get { return Talnelio.Common.Options.IsReExport; }
			set { Talnelio.Common.Options.IsReExport = value; }
		}

		[global::System.Configuration.UserScopedSetting, global::System.Diagnostics.DebuggerNonUserCode, global::System.Configuration.DefaultSettingValue("")]
		public string ServerAddress
		{
			get
			{
				return (string)this["ServerAddress"];
			}
			set
			{
				this["ServerAddress"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting, global::System.Diagnostics.DebuggerNonUserCode, global::System.Configuration.DefaultSettingValue("")]
		public string UserName
		{
			get
			{
				return (string)this["UserName"];
			}
			set
			{
				this["UserName"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting, global::System.Diagnostics.DebuggerNonUserCode, global::System.Configuration.DefaultSettingValue("")]
		public string DestinationFolder
		{
			get
			{
				return (string)this["DestinationFolder"];
			}
			set
			{
				this["DestinationFolder"] = value;
			}
		}

		/// <summary>
		/// Defaults to True; the string settings default to empty strings and RememberPassword to
		/// False.
		/// </summary>
		[global::System.Configuration.UserScopedSetting, global::System.Diagnostics.DebuggerNonUserCode, global::System.Configuration.DefaultSettingValue("True")]
		public bool ExtractFiles
		{
			get
			{
				return (bool)this["ExtractFiles"];
			}
			set
			{
				this["ExtractFiles"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting, global::System.Diagnostics.DebuggerNonUserCode, global::System.Configuration.DefaultSettingValue("")]
		public string Password
		{
			get
			{
				return (string)this["Password"];
			}
			set
			{
				this["Password"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting, global::System.Diagnostics.DebuggerNonUserCode, global::System.Configuration.DefaultSettingValue("False")]
		public bool RememberPassword
		{
			get
			{
				return (bool)this["RememberPassword"];
			}
			set
			{
				this["RememberPassword"] = value;
			}
		}

		[global::System.Configuration.UserScopedSetting, global::System.Diagnostics.DebuggerNonUserCode, global::System.Configuration.DefaultSettingValue("")]
		public string PreviousExportLocation
		{
			get
			{
				return (string)this["PreviousExportLocation"];
			}
			set
			{
				this["PreviousExportLocation"] = value;
			}
		}
	}
    public abstract class PauseAndResume
    {
        //Handles thread Syncronization
        private ManualResetEvent mre = new ManualResetEvent(false);
        /// <summary>
        /// Replacing the event lets several objects share one gate, so pausing through one pauses
        /// all. Threads already blocked on the old event stay blocked on it.
        /// </summary>
        public void SetMRE(ManualResetEvent mre)
        {
            this.mre = mre;
        }
        /// <summary>
        /// Returns at once while the event is set; after PauseAll it blocks until ResumeAll.
        /// </summary>
        public void WaitOne()
        {
            mre.WaitOne();
        }

        public void PauseAll()
        {
            // Reset only affects later waits; work already past WaitOne keeps running.
            mre.Reset();
        }

        public void ResumeAll()
        {
            // Set releases every waiting thread and leaves the gate open.
            mre.Set();
        }
    }
}
