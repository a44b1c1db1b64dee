/*
 * Stops a running SharePoint connect or item reload. Both ConcreteEnabled and ConcreteExecute look
 * only at the first running ConnectToSPSCommand or RefreshSPS2003ItemCommand. A connect is stopped
 * after confirmation: every progress indicator is signalled, and a DisconnectFromSharePointCommand
 * runs asynchronously. When that command finishes, the handler adds its resulting store back to
 * the visual container at the location captured in ConcreteExecute. A reload is stopped by
 * signalling the indicators and running a StopReloadingItemCommand.
 */
using System.Windows.Forms;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003
{
    public class StopConnectToSPS2003Command : InfoStoreVisualManagerCommandBase
    {
        #region member variables

        /// <summary>
        /// Captured when ConcreteExecute starts, because the disconnect finishes later and its
        /// handler needs the location the store had before.
        /// </summary>
        private InfoStoreLocation _location;
        private readonly IInfoStoreVisualContainer _visualContainer;

        #endregion

        #region constructors

        public StopConnectToSPS2003Command(InfoStoreVisualManager manager, InfoItem infoItem)
            : base(manager, infoItem)
        {
            // Read once from the manager in the constructor. Both the confirmation boxes and the
            // completion handler use this container.
            _visualContainer = _manager.VisualContainer;
        }

        #endregion

        #region public properties

        public override string Description
        {
            get
            {
                return "Stop loading SharePoint";
            }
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
                bool enabled = true;

                // A stop, disconnect or stop-reload that is already running disables the command,
                // so stop requests cannot pile up.
                if (CommandManager.GetRunningCommands(typeof(StopConnectToSPS2003Command),
                                                      typeof(DisconnectFromSharePointCommand),
                                                      typeof(StopReloadingItemCommand)).Length != 0)
                {
                    return false;
                }

                Command[] commands = CommandManager.GetRunningCommands(typeof(ConnectToSPSCommand),
                                                                       typeof(RefreshSPS2003ItemCommand));
                // For a running reload, stopping is offered only when the reloaded item is a
                // virtual server, a site or a list. A null item disables it.
                if (commands.Length != 0 && commands[0] is RefreshSPS2003ItemCommand) 
                {
                    CompositeInfoItem reloadedItem = ((RefreshSPS2003ItemCommand) commands[0]).ReloadedItem;

                    if (reloadedItem == null)
                    {
                        enabled = false;
                    }
                    else
                    {
                        enabled = reloadedItem is SPS2003VirtualServer || reloadedItem is SPS2003Site ||
                            reloadedItem is SPS2003BaseList;
                    }
                }

                // The store must also be reading and not loading, and a connect or reload must be
                // running. With no such command, enabled stays true but the last condition fails.
                return enabled &&
                    InfoStore.IsReading &&
                    !InfoStore.IsLoading &&
                     commands.Length != 0;
            }
        }

        #endregion

        #region protected methods

        protected override bool ConcreteExecute()
        {
            _location = _manager.InfoStore.Location;
            Command[] commands = CommandManager.GetRunningCommands(typeof(ConnectToSPSCommand),
                                                                   typeof(RefreshSPS2003ItemCommand));

            if (commands.Length > 0)
            {
                if (commands[0] is ConnectToSPSCommand)
                {
                    // The message key depends on the store: personal storage uses "StopReading"
                    // plus the store title, and other stores use "StopReadingSharePoint". The
                    // location is passed as the argument.
                    if (SPS2003.MessageBoxes.MessageBoxManager.Instance.Show(
                        _visualContainer.CurrentForm, 
                        _manager.InfoStore.IsPersonalStorage ? ("StopReading" + _manager.InfoStore.Title) : "StopReadingSharePoint", _location.ToString()
                        ) == DialogResult.Yes)
                    {
                        foreach (Command command in commands)
                        {
                            // Only commands that use a progress indicator are signalled.
                            if (command.RequiresProgressStatusIndicator)
                            {
                                command.GetProgressStatusIndicator().SignalStop();
                            }
                        }

                        DisconnectFromSharePointCommand c = new DisconnectFromSharePointCommand(_manager); ;
                        // The handler is attached before the asynchronous start, so it receives
                        // the completion.
                        c.Executed += OnDisconnectFromSharePointCommandExecuted;
                        c.ExecuteAsync();
                        return true;
                    }
                    // Declining the confirmation leaves the connect running and returns false.
                    return false;
                }
                else if (commands[0] is RefreshSPS2003ItemCommand)
                {
                    InfoItem item = ((RefreshSPS2003ItemCommand)commands[0]).ReloadedItem;

                    // When the reloaded item is null, no confirmation is asked and the stop goes
                    // ahead.
                    if (item != null && SPS2003.MessageBoxes.MessageBoxManager.Instance.Show(
                            _visualContainer.CurrentForm, "StopReloading", item.Url) != DialogResult.Yes) 
                    {
                        return false;
                    }

                    foreach (Command command in commands)
                    {
                        if (command.RequiresProgressStatusIndicator)
                        {
                            command.GetProgressStatusIndicator().SignalStop();
                        }
                    }

                    // If the reload has already finished by now, no stop-reload command is started
                    // and the result is false.
                    if (!commands[0].IsRunning)
                    {
                        return false;
                    }

                    StopReloadingItemCommand c = new StopReloadingItemCommand(item);

                    c.ExecuteAsync();
                }
            }

            return true;
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Unsubscribes first and then adds the store produced by the disconnect back to the
        /// container at the location captured before the stop.
        /// </summary>
        public void OnDisconnectFromSharePointCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            //!!!Important
            //The following code changes the collection of SPS2003RootWeb instances
            //and therefore should run on the GUI thread
            //!!!

            e.Command.Executed -= OnDisconnectFromSharePointCommandExecuted;

            // The as-cast gives null for a command of another type, and the next line would then
            // throw NullReferenceException.
            DisconnectFromSharePointCommand command = e.Command as DisconnectFromSharePointCommand;

            _visualContainer.AddStore(command.AddedInfoStore, _location, true);
        }
        #endregion
    }
}
