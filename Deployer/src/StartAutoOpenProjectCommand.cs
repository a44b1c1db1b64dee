/*
 * Opens a project file without user interaction and can then start a follow-up migration.
 * Execution checks the file, stores its path as the open dialog's last location, and starts an
 * open command asynchronously. That command's completion handler runs on the main form's thread
 * and starts an asynchronous load of the opened project. The load handler refreshes the visual
 * managers, or closes the project if the load failed, and then may start either a delta migration
 * on the source store or an auto migration on the target store. Flags given at construction choose
 * which, and both search the store-to-manager map passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.Main;
using Talnelio.DE2.MessageBoxes;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.XmlStore.Commands;

namespace Talnelio.DE2
{
    public class StartAutoOpenProjectCommand : CommandWithProgressStatusIndicator
    {
        #region CTOR

        /// <summary>
        /// Kept so the completion handler can read the open result and the opened project; the
        /// handler returns early while this is unset.
        /// </summary>
        OpenProjectCommand _openProjectCommand;
        LoadProjectCommand _loadProjectCommand;
        private string _filename;
        readonly bool _force;
        /// <summary>
        /// When both flags are set, only the delta migration runs, because the load handler returns
        /// right after starting it.
        /// </summary>
        readonly bool _startdeltacommit;
        readonly bool _startautomigration;
        public StartAutoOpenProjectCommand()
            : this(null)
        {
        }

        public StartAutoOpenProjectCommand(string filename)
            : this(filename, false)
        {   
        }

        /// <summary>
        /// Chains to the full constructor with both migration flags off and no store map, then
        /// assigns filename and force again.
        /// </summary>
        public StartAutoOpenProjectCommand(string filename, bool force) : this(filename, force, false, false, null)
        {
 
            this._filename = filename;
            this._force = force;
        } 

        /// <summary>
        /// Whatever value and message the caller passes, the base always receives zero progress and
        /// an empty message.
        /// </summary>
        protected override void UpdateProgressStatusIndicator(float valueToUpdate, string successMessage)
        {
            // Ignore any attempts to update the indicator
            base.UpdateProgressStatusIndicator(0f, "");
        }

        #endregion

        /// <summary>
        /// Keyed by info store; the follow-up migrations take the first entry whose store location
        /// matches. The full constructor replaces this initial empty dictionary with its argument.
        /// </summary>
        readonly Dictionary<InfoStore, InfoStoreVisualManager> _infoStoresVisualManagers = new Dictionary<InfoStore, InfoStoreVisualManager>();

        public StartAutoOpenProjectCommand(string filename, bool force, bool startdeltaCommit, bool startautomigration,  Dictionary<InfoStore, InfoStoreVisualManager> infoStoresVisualManager)
        {
            _filename = filename;
            _force = force;
            _startdeltacommit = startdeltaCommit;
            _startautomigration = startautomigration;
            _infoStoresVisualManagers = infoStoresVisualManager;
        }


        public override string Description
        {
            get { return "Open existing project"; }
        }

        public static bool IsEnabled
        {
            get
            {
                // True when no StartOpenProjectCommand or OpenProjectCommand is running, or when a
                // project is already open. For example, with an open command running and no
                // current project, the result is false.
                return CommandManager.GetRunningCommands(typeof (StartOpenProjectCommand), typeof (OpenProjectCommand)).Length <=
                       0 || MainForm.Instance.CurrentProject != null;
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                // Only a command built with a filename uses the running-command check; without
                // one, the base rule decides.
                if (_filename != null)
                {
                    return IsEnabled;
                }

                return base.ConcreteEnabled;
            }
        }

        /// <summary>
        /// Returns true as soon as the open has been started. The real outcome arrives later
        /// through the Executed handlers and _succeeded.
        /// </summary>
        protected override bool ConcreteExecute()
        {
            if (_filename == null)
            {
                Log.WriteLine(LogLevel.Error, "StartAutoOpenProjectCommand","Fail to open project, Filename is null");
                return false;
            }

            if (!File.Exists( _filename ))
            {
                Log.WriteLine(LogLevel.Error, "StartAutoOpenProjectCommand","Fail to open project, File does ntot exist" );
                return false;
            }

            // Stored before the open is attempted, so the dialog keeps the path even if the open
            // fails.
            Options.SetLastFileLocation( "OpenProjectDialog", _filename );

            try
            {
                _openProjectCommand = new OpenProjectCommand( _filename );
                try
                {
                    // Subscribing before starting the command means a completion that arrives
                    // quickly still reaches the handler.
                    _openProjectCommand.Executed += openProjectCommand_Executed;
                    _openProjectCommand.ExecuteAsync();
                }
                catch(Exception exc)
                {
                    Log.WriteLine(LogLevel.Error, "StartAutoOpenProjectCommand","Fail to execute open project command", exc);
                    return false;
                }
            }
            catch ( Exception ex )
            {
                Log.WriteLine( LogLevel.Error, "StartAutoOpenProjectCommand", "Fail to create open project comman", ex );
                return false;
            }

            return true;
        }



        private void openProjectCommand_Executed(object sender,
                                                 CommandExecutedEventArgs e)
        {
            // Without the stored command, a sender or event args there is nothing to act on, so
            // the handler exits quietly.
            if (_openProjectCommand == null)
            {
                return;
            }

            if (sender == null)
            {
                return;
            }

            if (e == null)
            {
                return;
            }

            // The open may finish on a worker thread. The handler then re-invokes itself on the
            // main form's thread with the same arguments, and that second call does the work.
            if (MainForm.Instance.InvokeRequired)
            {
                try
                {
                    MainForm.Instance.Invoke(new EventHandler<CommandExecutedEventArgs>(openProjectCommand_Executed),
                                             sender, e);
                }
                catch (Exception exc)
                {
                    Log.WriteLine(LogLevel.Error, "StartAutoOpenProjectCommand", "Cross thread issue : Fail to execute open project command executed", exc);
                }
                return;
            }

            try
            {   
                // Unsubscribing first means the rest of the handler runs once for this command.
                _openProjectCommand.Executed -= openProjectCommand_Executed;
                // A failed open ends the chain here with _succeeded false, and no load is started.
                if (!_openProjectCommand.Succeeded)
                {
                    string exitMessage = _openProjectCommand.ExitMessage;
                    _succeeded = false;
                    return;
                }



                // The load also runs asynchronously and LoadProjectCmdExecuted takes over when it
                // finishes. So _succeeded being set below means only that the load was launched.
                _loadProjectCommand = new LoadProjectCommand( _openProjectCommand.CurrentProject );
                _loadProjectCommand.Executed += LoadProjectCmdExecuted;
                
                _loadProjectCommand.ExecuteAsync();
 
            }
            catch ( Exception exc )
            {
                Log.WriteLine(LogLevel.Error, "StartAutoOpenProjectCommand", "Fail to execute open project command executed", exc);
                _succeeded = false;
                return;
            }



            _succeeded = true;
        }



        void StartDeltaCommitAfterLoad()
        {
            // On a dictionary, FirstOrDefault yields a pair with a null key and null value when no
            // store is a source. The null checks below cover that case, and both error lines are
            // then logged.
            var sourceInfoStore = _infoStoresVisualManagers.FirstOrDefault( x => x.Key.Location == InfoStoreLocation.Source );
            var sourceManager = sourceInfoStore.Value;


            IRootCompositeInfoItem firstItem = sourceInfoStore.Key != null ? sourceInfoStore.Key.FirstRoot : null;

            if (sourceManager != null && firstItem != null)
            {
                // The delta migration is queued for the main thread rather than run here.
                CommandManager.AddMainThreadPendingCommands( new StartDeltaMigrationCommand( sourceManager, firstItem as InfoItem, true ));
            }

            else
            {
                if ( sourceManager == null) Log.WriteLine( LogLevel.Error, "StartAutoOpenProjectCommand", "Fail to start delta migration command : Source Infostore visual manager is null" );
                if (firstItem == null) Log.WriteLine( LogLevel.Error, "StartAutoOpenProjectCommand", "Fail to start delta migration command : Source Root item is null" );
            }

        }


        void StartAutoMigrationAfterLoad()
        {
            // Picks the first target store; the variable names say source but it holds the
            // target.
            var sourceInfoStore = _infoStoresVisualManagers.FirstOrDefault( x => x.Key.Location == InfoStoreLocation.Target );
            var sourceManager = sourceInfoStore.Value;


            // The plan is read from the configured plan file before the target manager is checked.
            var readPlanCommand = new ReadMigrationPlanCommand(Options.MigrationPlanFile);


            // Because && short-circuits, a failed plan read starts nothing. The else branch logs
            // only when the manager is missing, so a failed plan read with a manager present logs
            // nothing here.
            if ( readPlanCommand.Execute() && sourceManager != null)
            {
              
                   var automigration = new AutoMigrationCommand(sourceManager, readPlanCommand.MigrationPlan);
                
                    automigration.Execute();
            }
            else
            {
                if ( sourceManager == null)Log.WriteLine( LogLevel.Error, "StartAutoOpenProjectCommand", "Fail to start auto migration command : Target Infostore visual manager is null" );

            }

        }


        /// <summary>
        /// Runs after loading; the follow-up migrations run only when the load succeeded.
        /// </summary>
        public void LoadProjectCmdExecuted( object sender, CommandExecutedEventArgs e )
        {
            // Unsubscribing through e.Command stops this handler from firing again for the same
            // load command.
            e.Command.Executed -= LoadProjectCmdExecuted;
            if (e.Succeeded)
            {
                Log.WriteLine( LogLevel.Info, "StartAutoOpenProjectCommand", "Successfully loaded project" );
                MainForm.Instance.RefreshAllVisualManagers();
            }
            else
            {
                Log.WriteLine( LogLevel.Error, "StartAutoOpenProjectCommand", "Fail to load project, closing project" );
                // A failed load closes the project and skips both migrations.
                MainForm.Instance.CloseProject();
                return;
            }

            // Delta migration takes precedence: the return below means auto migration never starts
            // when both flags are set.
            if (_startdeltacommit)
            {
                Log.WriteLine( LogLevel.Error, "StartAutoOpenProjectCommand", "Ready to start Delta migration" );
                StartDeltaCommitAfterLoad();
                return;
            }

            if (_startautomigration)
            {
                Log.WriteLine( LogLevel.Warning, "StartAutoOpenProjectCommand", "Ready to start auto migration" );
                StartAutoMigrationAfterLoad();
            }
        }

        private delegate void ShowMessageDelegate();
    }

    }
