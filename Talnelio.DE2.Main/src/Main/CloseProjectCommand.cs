/*
 * Closes the current project by closing the context, stopping or terminating other running
 * commands, releasing the project's mutex and disposing the project, then points logging back to
 * the executable's Log folder. ConcreteExecute runs these steps in that order and reports failure
 * by returning false rather than throwing.
 */
using System;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;
using Talnelio.Common.Commands;
using Talnelio.Common;

namespace Talnelio.DE2.Main
{
    /// <summary>
    /// Destroy the entire project
    /// </summary>
    public class CloseProjectCommand : Command
    {
        #region Private Fields

        private readonly InfoProject _currentProject;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseProjectCommand"/> class.
        /// </summary>
        /// <param name="currentProject">The project to close.</param>
        public CloseProjectCommand(InfoProject currentProject)
        {
            // A null argument is rejected here, so ConcreteEnabled is true for every instance that
            // gets constructed.
            if (currentProject == null)
            {
                throw new NullReferenceException("currentProject");
            }
            _currentProject = currentProject;
        }

        #endregion

        #region Overrides
        protected override bool ConcreteEnabled
        {
            get { return _currentProject != null; }
        }

        public override string Description
        {
            get
            {
                return "Closing Project...";
            }
        }

        protected override bool ConcreteExecute()
        {
            try
            {
                // Low disk space is only logged; closing continues.
                if (!Utils.AnalyzeDriveSpace())
                {
                    Log.WriteLine(LogLevel.Trace, "Low disk space");
                }

                DEContext.CloseProject();
                // Other commands are stopped before the project is disposed, so none of them is
                // left running against a disposed project.
                CloseAllRunningCommands();
                _currentProject.ProjectMutex = null;
                _currentProject.Dispose();  //Dispose-Close the infoproject
                Log.DefaultDir = Utils.GetExeFilePath() + @"\Log";
                return true;
            }
            catch
            {
                // Any exception skips the remaining steps and reports failure.
                return false;
            }
        }
        #endregion

        #region Private Methods
        private void CloseAllRunningCommands()
        {
            foreach (Command command in CommandManager.RunningCommands)
            {
                try
                {
                    CommandManager.SendMessage(command, CommandMessage.Stop);
                }
                catch
                {
                }
            }
            // Polls at most five times, 100 ms apart (about half a second in all), for commands to
            // stop on their own.
            for(int i = 0; i < 5; i++)
            {
                if (CommandManager.RunningCommands.Count == 0)
                {
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }                        
            // Terminates the remaining commands from a copy of the list, so changes to
            // RunningCommands during termination do not disturb the loop; this command's Parent is
            // left running.
            foreach (Command command in new System.Collections.Generic.List<Command>(CommandManager.RunningCommands))
            {
                if (command != this.Parent)
                {
                    CommandManager.TerminateCommand(command);
                }
            }
        }
        #endregion
    }
}
