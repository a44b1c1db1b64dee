/*
 * Closes the current project after deleting old log history. Unless forced, it first asks whether
 * to save unsaved changes. Cancelling that prompt, or declining to continue after a failed save,
 * leaves the project open and returns false; otherwise the close command runs and the result is
 * true.
 */
using System;
using System.Windows.Forms;
using Ookii.Dialogs.WinForms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI.Commands;
using Talnelio.DE2.Main;
using Talnelio.DE2.MessageBoxes;
using Talnelio.DE2.XmlStore.Commands;

namespace Talnelio.DE2
{
    public class StartCloseProjectCommand : Command
    {
        /// <summary>
        /// When true, a modified project is closed without the save prompt.
        /// </summary>
        readonly bool _force;

        public StartCloseProjectCommand()
            : this(false)
        {
        }

        public StartCloseProjectCommand(bool force)
        {
            this._force = force;
        }

        public StartCloseProjectCommand(bool force, Command parent)
        {
            this._force = force;
            this.Parent = parent;
        }

        /// <summary>
        /// This constructor leaves _force false.
        /// </summary>
        public StartCloseProjectCommand(Command parent)
        {
            this.Parent = parent;
        }

        public override string Description
        {
            get { return "Closing Project"; }
        }

        protected override bool ConcreteEnabled
        {
            get { return MainForm.Instance.CurrentProject != null; }
        }

        protected override bool ConcreteExecute()
        {
            // Log history is pruned on every execution, even when no project is open.
            Log.DeleteLogsHistory(Options.OptionDaysToKeepLogs);
            

            if (MainForm.Instance.CurrentProject == null)
            {
                // Having nothing to close counts as success.
                return true;
            }

            InfoProject infoProject = MainForm.Instance.CurrentProject;

            if (infoProject.Modified && !this._force)
            {
                DialogResult dialogResult = MessageBoxManager.Instance.Show(MainForm.Instance,
                                                                            "SaveBeforeExiting");
                // Any answer other than Cancel or Yes, such as No, goes straight to closing
                // without saving.
                if (dialogResult == DialogResult.Cancel)
                {
                    return false;
                }
                else if (dialogResult == DialogResult.Yes)
                {
                    try
                    {
                        SaveProjectCommand saveProjectCommand = new SaveProjectCommand(infoProject);
                        // Only an exception from the save leads to the failure prompt below.
                        saveProjectCommand.Execute();
                    }
                    catch (Exception)
                    {
                        DialogResult dialogResultError = MessageBoxManager.Instance.Show(MainForm.Instance,
                                                                                         "FailedSaveContinue");
                        // Any answer other than No continues to close the unsaved project.
                        if (dialogResultError == DialogResult.No)
                        {
                            return false;
                        }
                    }
                }
            }

            CloseProjectCommand closeProjectCommand = new CloseProjectCommand(infoProject);
            closeProjectCommand.Execute();
            
            

            return true;
        }
    }
}
