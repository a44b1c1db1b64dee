/*
 * Opens the execution report of a running SharePoint reload. It finds the running connect or
 * refresh command, takes that command's reader and description, and shows the reader's execution
 * report. The command runs synchronously. It is enabled only while a refresh is running and no
 * connect is running.
 */
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    public class StartViewExecutionReportCommand : InfoStoreVisualManagerCommandBase
    {
        #region member variables
        /// <summary>
        /// Null until ConcreteExecute copies it from the running command, so Description returns
        /// null before that.
        /// </summary>
        private string _description;
        private SPSReader _reader;
        #endregion

        #region constructors
        public StartViewExecutionReportCommand()
        {
        }
        public StartViewExecutionReportCommand(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
        }
        #endregion

        #region public properties
        
        public override bool CanExecuteAsync
        {
            get
            {
                return false;
            }
        }

        public override string Description
        {
            get
            {
                return _description;
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                if (!base.ConcreteEnabled)
                {
                    return false;
                }

                // A running connect disables this command, even though ConcreteExecute can also
                // handle a connect command.
                if (CommandManager.GetRunningCommands(typeof(ConnectToSPSCommand)).Length != 0)
                {
                    return false;
                }

                // At least one running refresh command is required.
                if (CommandManager.GetRunningCommands(typeof(RefreshSPS2003ItemCommand)).Length == 0)
                {
                    return false;
                }

                if (_manager == null || _manager.InfoStore == null)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Any selection, including none, is accepted.
        /// </summary>
        protected override bool CommandSupportsExecutionForTheNumberOfItemsSelected()
        {
            return true;
        }

        #endregion

        #region protected methods

        protected override bool ConcreteExecute()
        {
            // Both types are queried, and only the first returned command is used.
            Command[] commands = CommandManager.GetRunningCommands(typeof(ConnectToSPSCommand),
                                                                    typeof(RefreshSPS2003ItemCommand));

            if (commands.Length == 0) return true;

            // For a command of any other type, _reader keeps its previous value.
            Command command = commands[0];

            if (command is ConnectToSPSCommand)
            {
                _reader = ((ConnectToSPSCommand) command).Reader;
            }
            else if (command is RefreshSPS2003ItemCommand)
            {
                _reader = ((RefreshSPS2003ItemCommand)command).Reader;
            }

            _description = command.Description;

            ShowExecutionReportFormCommand cmd = new ShowExecutionReportFormCommand(
                        _manager.VisualContainer.CurrentForm,
                        _reader.ExecutionReport,
                        "Loading " + this.InfoStore.Title,
                        "", 
                        _manager.VisualContainer.CurrentForm.Icon,
                        true);

            // The report form is shown only if the command is still running at this point. The
            // reader and description are captured either way.
            if (command.IsRunning) 
                cmd.Execute();

            return true;
        }

        #endregion
    }
}
