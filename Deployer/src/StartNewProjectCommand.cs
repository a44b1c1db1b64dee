/*
 * Creates a new project through a dialog that lists every source and target store type, each with
 * a flag for whether it is licensed. If a project is already open, the executable is started again
 * with /newproject and this instance returns false, leaving the open project as it is. Once the
 * dialog is accepted, CreateNewProjectCommand builds the project, Options records its target store
 * name and the loaded assemblies are logged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.Windows;
using Talnelio.DE2.Main;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2
{
	public class StartNewProjectCommand : Command
	{
		#region Commands Overrides

		public override string Description
		{
			get { return "Create a new project"; }
		}

		/// <summary>
		/// True only while no StartOpenProjectCommand or OpenProjectCommand is running.
		/// </summary>
		public static bool IsEnabled
		{
			get
			{
				return CommandManager.GetRunningCommands(typeof(StartOpenProjectCommand), typeof(OpenProjectCommand)).Length == 0;
			}
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				return IsEnabled;
			}
		}

		protected override bool ConcreteExecute()
		{
			if (MainForm.Instance.CurrentProject != null)
			{
				System.Diagnostics.Process.Start(
                    Assembly.GetExecutingAssembly().Location, "/newproject");
				return false;
			}

			List<Type> sourceTypes = DEProject.GetAllLicensedStoreTypes(InfoStoreLocation.Source);
			List<Type> targetTypes = DEProject.GetAllLicensedStoreTypes(InfoStoreLocation.Target);

			// Sort all the available store types for source and target.
			System.Collections.Specialized.ListDictionary sourceStoreTypes = new System.Collections.Specialized.ListDictionary();
			System.Collections.Specialized.ListDictionary targetStoreTypes = new System.Collections.Specialized.ListDictionary();

			foreach (Type st in DEProject.GetAllSourceStoreTypes())
			{
				// SPRemoteInfoStore is not checked against its own licence here; its flag follows
				// the SPS2010InfoStore licence, so if SPS2010InfoStore is a licensed source, the
				// SPRemoteInfoStore entry is true.
				if (st == typeof(SPRemoteInfoStore))
				{
					sourceStoreTypes.Add(st, sourceTypes.Contains(typeof(SPS2010InfoStore)));
				}
				else
				{
					// ListDictionary.Add throws ArgumentException if the same type is listed
					// twice.
					sourceStoreTypes.Add(st, sourceTypes.Contains(st));
				}
			}

			foreach (Type tt in DEProject.GetAllTargetStoreTypes())
			{
				if (tt == typeof(SPRemoteInfoStore))
				{
					targetStoreTypes.Add(tt, targetTypes.Contains(typeof(SPS2010InfoStore)));
				}
				else
				{
					targetStoreTypes.Add(tt, targetTypes.Contains(tt));
				}
			}

			using (NewProjectDialog dialog = new NewProjectDialog(sourceStoreTypes, targetStoreTypes))
			{
				// Cancelling the dialog returns false, and nothing is created.
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return false;
				}
				CreateNewProjectCommand createProject;

				try
				{
					createProject = new CreateNewProjectCommand(
                        dialog.ProjectFullName,
                        dialog.ProjectFullFolder,
                        dialog.ProjectSourceStoreTypes,
                        dialog.ProjectTargetStoreTypes, true);
					createProject.Execute();
                    Options.TargetInfostore = createProject.CurrentProject.GetTargetInfostoreName();
				}
				catch (SystemException e)
				{
					// Only this message prefix leads to the FileLocked box and a false result; any
					// other SystemException propagates.
					if (e.Message.StartsWith("The database file may be corrupted."))
					{
						MessageBoxes.MessageBoxManager.Instance.Show(MainForm.Instance, "FileLocked", new string[] { });
						return false;
					}
					//very strange scenario - could only be if the user tampered with the database
					throw;
				}
			}
            // Reached only after the project has been created without an exception.
            Talnelio.Common.Utils.LogAllAssemblies();
			return true;
		}

		#endregion
	} //end class StartNewProjectCommand
} //end namespace Talnelio.DE2
