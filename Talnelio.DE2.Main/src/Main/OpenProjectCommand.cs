/*
 * Opens a project file under a named lock that keeps two instances from opening the same project.
 * It first checks the length of the log folder path, then creates the mutex named by
 * InfoProjectHelper from the file. Only after that lock succeeds is logging pointed at the
 * project's Log folder and the InfoProject built, unless one was passed in. The project then goes
 * to DEContext with the mutex stored in ProjectMutex. Later failures close the mutex and run
 * CloseProjectCommand on the partly opened project.
 */
using System.Threading;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using System;

namespace Talnelio.DE2.Main
{
    /// <summary>
    /// Command for opening a project.
    /// </summary>
	public class OpenProjectCommand : Command
	{
		private InfoProject _currentProject;

		private readonly string _fileName;

        private const string MsgPathIsTooLong = "The project path is too long.\r\nPlease create the project in a folder with a shorter path.";

		private const string MsgProjectAlreadyOpened = "Project is already opened by another instance of the application.";

		public OpenProjectCommand(string fileName)
		{
			if (fileName == null)
			{
				throw new NullReferenceException("fileName");
			}
			_fileName = fileName;
		}

		/// <summary>
		/// The project's file path becomes _fileName, and keeping the project object lets
		/// ConcreteExecute skip building a new one.
		/// </summary>
		public OpenProjectCommand(InfoProject project) : this(project.ProjectFilePath)
		{
			_currentProject = project;
		}

		public override bool CanExecuteAsync
		{
			get
			{
				return true;
			}
		}

		public override string Description
		{
			get
			{
				return "Open a project";
			}
		}

        /// <summary>
        /// Execute the command
        /// </summary>
		protected override bool ConcreteExecute()
		{
			// A trailing separator is trimmed so a root folder does not double it, e.g. "C:\a.tde"
			// gives "C:\Log" and "C:\p\a.tde" gives "C:\p\Log".
			string logDir = new System.IO.FileInfo(_fileName).Directory.FullName.TrimEnd(StringSplits.BackSlash) + @"\Log";
            // This limit throws instead of returning false, so the caller sees an exception before
            // any lock is taken.
            if (logDir.Length >= 230)
            {
                throw new TalnelioException(MsgPathIsTooLong);
            }
            // Starts as null so the catch can tell whether a handle exists to close.
            Mutex mutex = null;
            try
            {
                String mutexName = InfoProjectHelper.GetProjectMutexName(_fileName);
                bool success;
                mutex = new Mutex(false, mutexName, out success);
                // Not owned: the open runs on a pool thread, and an owned mutex would outlive
                // File > Close under Mono. success is false while another instance holds it open,
                // so this instance releases its handle and refuses.
                if (!success)
                {
                    mutex.Close();
                    throw new TalnelioException(MsgProjectAlreadyOpened);

                }                
            }
            catch (Exception ex)
            {
                if (mutex != null)
                {
                    mutex.Close();
                }
                Log.WriteLine(LogLevel.Error, this, @"Failed opening project {0}", _fileName, ex);
                _exitMessage = "Cannot open project:\r\n" + ex.Message;
                return false;
            }

			// Logging moves to the project folder only after the lock succeeds, so a refused open
			// leaves the current log directory unchanged.
			Log.DefaultDir = logDir;
			Utils.LogAllAssemblies();
            Utils.LogInstalledDotNetFrameworks();

            
			try
			{
                if (_currentProject == null)
                {
                    _currentProject = DEProject.CreateProject(_fileName);
                }
                _currentProject.ProjectMutex = mutex;
                DEContext.OpenProject(_currentProject);
                if (!Utils.AnalyzeDriveSpace())
                {
                    Log.WriteLine(LogLevel.Warning, "Low disk space");

                }
            }
			catch (Exception ex)
			{
                mutex.Close();
				if (_currentProject != null)
				{
					// Runs synchronously so the partly opened project is closed before this
					// command reports failure.
					new CloseProjectCommand(_currentProject).Execute();
				}
				_exitMessage = ex.Message;
				return false;
			}
			return true;
		}

		public InfoProject CurrentProject
		{
			get
			{
				return _currentProject;
			}
		}
	}
}
