using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using System;

namespace Talnelio.DE2.Main
{
    /// <summary>
    /// Command for saving current project in a new location and using the new location henceforward.
    /// </summary>
    public class SaveAsCommand : Command
	{
		private readonly InfoProject _currProject;

		private readonly string _projectFullName;

		private readonly string _projectFullFolder;

		/// <summary>
		/// Command for saving current project in a new location and using the new location henceforward.
		/// It copies all project file items from old location to new and reloads the project.
		/// </summary>
        /// <param name="project">The project for which we execute the Save As command</param>
		/// <param name="projectFullName">New project path and name</param>
		/// <param name="projectFullFolder">New project folders path</param>
		public SaveAsCommand(InfoProject project, string projectFullName, string projectFullFolder) 
		{
			if (projectFullName == null)
			{
				throw new ArgumentNullException("projectFullName");
			}
			if (projectFullFolder == null)
			{
				throw new ArgumentNullException("projectFullFolder");
			}
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}
			_currProject = project;
			_projectFullName = projectFullName;
			_projectFullFolder = projectFullFolder;
		}

		public override bool CanExecuteAsync
		{
			get
			{
				return true;
			}
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				// Save As is enabled only when every store of the project is ready.
				return _currProject.InfoStores.All((InfoStore store) => store.IsReady);
			}
		}

		public override string Description
		{
			get
			{
                return "Saving project As";
			}
		}

		protected override bool ConcreteExecute()
		{
			SaveProjectAs(_projectFullName, _projectFullFolder);
			return _succeeded;
		}
        /// <summary>
        /// Save has been pressed with a different name or location. Save copies the .tde file and all that is specfic to the project
        /// to the new location and renames the tde file. The program then uses the copies of the files and projects.
        /// </summary>
        /// <param name="projectFullName"> Full path to new project file</param>
        /// <param name="projectFullFolder"> Full path to new project folder</param>
		protected void SaveProjectAs(string projectFullName, string projectFullFolder)
		{
			try
			{
				// A project at the new path that another instance holds open keeps its files: the
				// lock its open took is looked up before anything there is deleted, and, as Open
				// does, Save As refuses while it is held.
				if (System.IO.File.Exists(projectFullName))
				{
					bool createdNew;
					using (new Mutex(false, InfoProjectHelper.GetProjectMutexName(projectFullName), out createdNew))
					{
						if (!createdNew)
						{
							_succeeded = false;
							_exitMessage = "Project is already opened by another instance of the application.";
							return;
						}
					}
				}
				// An existing target folder is deleted entirely; if that fails the command stops
				// before anything is copied.
				if (System.IO.Directory.Exists(projectFullFolder))
				{
                    try
                    {
                        Utils.DeleteDir(projectFullFolder);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Info, this, "Failed deleting directory '{0}'", projectFullFolder, ex);
                        _succeeded = false;
                        _exitMessage = ex.Message;
                        return;
                    }
                    
				}
				System.IO.Directory.CreateDirectory(projectFullFolder);
				string logDir = System.IO.Directory.CreateDirectory(projectFullFolder + @"\Log").FullName;
				string reportsDir = System.IO.Directory.CreateDirectory(projectFullFolder + @"\Reports").FullName;
				// Each stylesheet copy ignores its own failure, so a missing file does not stop
				// the save.
				try
				{
					System.IO.File.Copy(Utils.GetExeFilePath() + @"\Log\logviewer.xsl", logDir + @"\logviewer.xsl");
				}
				catch
				{
				}
				try
				{
					System.IO.File.Copy(Utils.GetExeFilePath() + @"\Reports\reportViewer.xsl", reportsDir + @"\reportViewer.xsl");
				}
				catch
				{
				}
                try
                {
                    System.IO.File.Copy(Utils.GetExeFilePath() + @"\Reports\UserRolesReportViewer.xsl", reportsDir + @"\UserRolesReportViewer.xsl");
                }
                catch
                {
                }
                try
                {
                    System.IO.File.Copy(Utils.GetExeFilePath() + @"\Reports\MigrationReportViewer.xsl", reportsDir + @"\MigrationReportViewer.xsl");
                }
                catch
                {
                }
                try
                {
                    System.IO.File.Copy(Utils.GetExeFilePath() + @"\Reports\MigrationReportSummaryViewer.xsl", reportsDir + @"\MigrationReportSummaryViewer.xsl");
                }
                catch
                {
                }
                try
                {
                    System.IO.File.Copy(Utils.GetExeFilePath() + @"\Reports\sortingIcon.png", reportsDir + @"\sortingIcon.png");
                }
                catch
                {
                }
				try
				{
					System.IO.File.Copy(Utils.GetExeFilePath() + @"\Reports\DeploymentSummaryReportViewer.xsl", reportsDir + @"\DeploymentSummaryReportViewer.xsl");
				}
				catch
				{
				}
				try
				{
					System.IO.File.Copy(Utils.GetExeFilePath() + @"\Reports\SecurityDeployReport.css", reportsDir + @"\SecurityDeployReport.css");
				}
				catch
				{
				}
				try
				{
					System.IO.File.Copy(Utils.GetExeFilePath() + @"\Reports\deployReportViewer.xsl", reportsDir + @"\deployReportViewer.xsl");
                }
                catch
                {
                }
                try
                {
                    System.IO.File.Copy(Utils.GetExeFilePath() + @"\Reports\ReportsStyles.css", reportsDir + @"\ReportsStyles.css");
                }
                catch
                {
                }
                try
                {
                    System.IO.File.Copy(Utils.GetExeFilePath() + @"\Reports\UserPermissionsReportViewer.xsl", reportsDir + @"\UserPermissionsReportViewer.xsl");
                }
                catch
                {
                }
                string originalProjectFile = _currProject.ProjectFilePath;
				// Takes the file name after the last directory separator, e.g. "C:\p\New.tde" gives
				// "New.tde".
				string newProjectFileName = System.IO.Path.GetFileName(projectFullName);
				System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(_currProject.ProjectFolder);
				// Only the current project file among the top-level .tde files is copied, renamed
				// to the new name.
				foreach (System.IO.FileInfo fileInfo in dirInfo.EnumerateFiles("*.tde", System.IO.SearchOption.TopDirectoryOnly))
				{
					try
					{
						if (string.Compare(originalProjectFile, fileInfo.FullName, true) == 0)
						{
							string destinationPath = projectFullFolder + "\\" + newProjectFileName;
							fileInfo.CopyTo(destinationPath);
						}
					}
					catch (System.Exception exception)
					{
						// Any copy error counts as a failure and stops the command before the
						// project is pointed at the new location.
						_succeeded = false;
						_exitMessage = exception.Message;
						base.Exception = exception;
						return;
					}
				}
				// From here the project points at the new file, and logging and the database
				// switch to it.
				_currProject.ProjectFilePath = projectFullName;
				Log.InitializeLog(_currProject.LogFullPath);
				_currProject.RevertToDataBase(projectFullName);
                Mutex mutex = null;
                String mutexName = InfoProjectHelper.GetProjectMutexName(projectFullName);
                try
                {
                    bool success;
                    // The lock of the new copy is taken without checking success (its name follows
                    // the copy's creation time; the project that was at this path was checked
                    // above), and a failure to create it is ignored.
                    mutex = new Mutex(false, mutexName, out success);
                    _currProject.ProjectMutex = mutex;
                }
                catch (Exception)
                {
                    if (mutex != null)
                    {
                        mutex.Close();
                    }
                    
                }

                new SaveProjectCommand(_currProject).Execute();
				// A failed .tde copy has already returned above, so success is set here.
				_succeeded = true;
			}
			catch (System.Exception ex)
			{
				_exitMessage = ex.Message;
				_succeeded = false;
			}
		}

		/// <summary>
		/// Loading or saving must not run at the same time as Save As, since both touch the project
		/// files.
		/// </summary>
		protected override IList<Type> CommandsThatCannotExecuteSimultaniously
		{
			get
			{
				return new List<Type>
				{
					typeof(LoadProjectCommand),
					typeof(SaveProjectCommand)
				};
			}
		}
	}
}
