/*
 * Opens a project interactively and chains its loading. ConcreteExecute works out the file name,
 * asking with a file dialog when none was given, and checks that the file exists. If a project is
 * already open, it hands the file to a new process; otherwise it starts an OpenProjectCommand
 * asynchronously. openProjectCommand_Executed moves itself onto the UI thread, reports any failure
 * in a message box, starts a LoadProjectCommand asynchronously and can schedule a commit. The
 * static LoadProjectCmdExecuted then refreshes the views, or closes the project if loading failed.
 * The _openProjectCommand and _loadProjectCommand fields connect these asynchronous steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;
using Talnelio.DE2.Main;
using Talnelio.DE2.MessageBoxes;
using Talnelio.DE2.SPS2003;

namespace Talnelio.DE2
{
    /// <summary>
    /// Interactive open: asks for a file when none is given, reports errors in message boxes, and
    /// can start a commit once loading ends.
    /// </summary>
    public class StartOpenProjectCommand : CommandWithProgressStatusIndicator
    {
        #region CTOR

        /// <summary>
        /// Kept so the completion handler can check which open finished, read its Succeeded and
        /// ExitMessage, and pass its CurrentProject on; StartCommitAfterLoad reads the project's
        /// stores from it too.
        /// </summary>
        OpenProjectCommand _openProjectCommand;
        /// <summary>
        /// Kept so StartCommitAfterLoad can tie the commit to the completion of this specific load.
        /// </summary>
        LoadProjectCommand _loadProjectCommand;
        /// <summary>
        /// Not readonly because ConcreteExecute fills it from the dialog when it is null, and
        /// ShowMessage later reads it.
        /// </summary>
        private string _filename;
        readonly bool _force;
        /// <summary>
        /// When true, the completion handler schedules a commit to the target store once loading
        /// finishes.
        /// </summary>
        readonly bool _startCommitStartupProject;
        public StartOpenProjectCommand()
            : this(null)
        {

        }

        public StartOpenProjectCommand(string filename)
            : this(filename, false)
        {   
        }

        /// <summary>
        /// The chained constructor passes null for the visual managers, so StartCommitAfterLoad
        /// cannot find a store's manager on this path.
        /// </summary>
        public StartOpenProjectCommand(string filename, bool force)
            : this(filename, force, false, null) 
        {
            // Stores the same values the chained constructor has already assigned.
            _filename = filename;
            _force = force;
        }

        protected override void UpdateProgressStatusIndicator(float valueToUpdate, string successMessage)
        {
            // Ignore any attempts to update the indicator
            base.UpdateProgressStatusIndicator(0f, "");
        }

        #endregion



        /// <summary>
        /// The four-argument constructor overwrites this initializer with its argument, which is
        /// null on the two-argument path.
        /// </summary>
        readonly Dictionary<InfoStore, InfoStoreVisualManager> _infoStoresVisualManagers = new Dictionary<InfoStore, InfoStoreVisualManager>();

        public StartOpenProjectCommand(string filename, bool force, bool startCommitStartupProject, Dictionary<InfoStore, InfoStoreVisualManager> infoStoresVisualManager )
        {
            _filename = filename;
            _force = force;
            _startCommitStartupProject = startCommitStartupProject;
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
                // Example: with one StartOpenProjectCommand running and no project open, the array
                // length is 1 and CurrentProject is null, so this is false.
                return CommandManager.GetRunningCommands(typeof (StartOpenProjectCommand), typeof (OpenProjectCommand)).Length <= 0 ||
                       MainForm.Instance.CurrentProject != null;
            }
        }

        protected override bool ConcreteEnabled
        {
            get
            {
                // With a file name given, enablement depends only on IsEnabled; with none, the
                // base rule applies.
                if (_filename != null)
                {
                    return IsEnabled;
                }

                return base.ConcreteEnabled;
            }
        }

        protected override bool ConcreteExecute()
        {
            if ( _filename == null )
            {
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    // The .tde filter comes first, so it is the one selected when the dialog
                    // opens.
                    dlg.Filter = MainForm.Instance.ProductName + " Project Files (*.tde)|*.tde|All files (*.*)|*.*";
                    // Starts in the folder that an earlier successful open saved under the same
                    // key.
                    dlg.InitialDirectory = Options.GetLastFileLocation("OpenProjectDialog");
                    if (dlg.ShowDialog() != DialogResult.OK)
                    {
                        // Cancelling the dialog ends the command silently with a false result.
                        return false;
                    }

                    _filename = dlg.FileName;
                }
            }

            if (!File.Exists(_filename))
            {
                // Shows the "FileNotFound" box with the file name as its argument, so the user
                // sees which path was missing.
                MessageBoxManager.Instance.Show( MainForm.Instance, "FileNotFound", _filename );
                return false;
            }

            // Only one project is open per window; another file opens in a new process with the
            // /openproject argument, and this command returns false.
            if (MainForm.Instance.CurrentProject != null)
            {
                // The path is wrapped in quotes so that a path with spaces reaches the new process
                // as a single argument.
                Process.Start( System.Reflection.Assembly.GetExecutingAssembly().Location, "/openproject \"" + _filename + "\"" );
                return false;
            }
            
            // Saved only after the existence and open-project checks pass, so a missing file or a
            // handed-off open leaves the remembered folder unchanged.
            Options.SetLastFileLocation("OpenProjectDialog", _filename);

            try
            {   
                _openProjectCommand = new OpenProjectCommand(_filename);
                try
                {
                    _openProjectCommand.Executed += openProjectCommand_Executed;
                    // Runs asynchronously; success here means only that opening started.
                    _openProjectCommand.ExecuteAsync();
                }
                catch (Exception exc)
                {
                    // Errors while subscribing or starting the open show the raw exception text.
                    MessageBoxManager.Instance.Show(MainForm.Instance, exc.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            catch ( Exception ex )
            {
                // Reached when constructing OpenProjectCommand throws; this uses the
                // "FailedOpenProject" box and passes the message as its argument.
                MessageBoxManager.Instance.Show( MainForm.Instance, "FailedOpenProject", ex.Message );
                return false;
            }

            return true;
        }



        /// <summary>
        /// Because ConcreteExecute has already returned true, the real outcome of the open is
        /// recorded here in _succeeded.
        /// </summary>
        private void openProjectCommand_Executed(object sender,
                                                 CommandExecutedEventArgs e)
        {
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

            // Invoke runs this same handler again on the UI thread and waits for it; that second
            // call passes the null checks and skips this branch.
            if (MainForm.Instance.InvokeRequired)
            {
                try
                {
                    MainForm.Instance.Invoke(new EventHandler<CommandExecutedEventArgs>(openProjectCommand_Executed),
                                             sender, e);
                }
                catch
                {
                    // If marshalling fails, a generic error naming the file is queued on the UI
                    // thread with BeginInvoke, which does not wait.
                    ShowMessageDelegate ShowMessageDel = ShowMessage;

                    MainForm.Instance.BeginInvoke( ShowMessageDel );
                }
                return;
            }

            try
            {   
                // Unsubscribing first makes the handler act only once per open.
                _openProjectCommand.Executed -= openProjectCommand_Executed;
                if (!_openProjectCommand.Succeeded)
                {
                    string exitMessage = _openProjectCommand.ExitMessage;
                    // A failed open with no exit message ends without any box.
                    if (exitMessage != null)
                    {
                        MessageBoxManager.Instance.Show( MainForm.Instance, exitMessage, MessageBoxButtons.OK,
                                                         MessageBoxIcon.Error );
                    }
                    _succeeded = false;
                    return;
                }
                
                // Loading uses the project object produced by the open; the load's completion is
                // handled by the static LoadProjectCmdExecuted.
                _loadProjectCommand = new LoadProjectCommand( _openProjectCommand.CurrentProject );
                _loadProjectCommand.Executed += LoadProjectCmdExecuted;
                
                _loadProjectCommand.ExecuteAsync();

                // The commit is only scheduled here; it runs on the main thread after the load
                // command finishes.
                if ( _startCommitStartupProject )
                {
                    StartCommitAfterLoad();
                }
            }
            catch ( Exception exc )
            {
                MessageBoxManager.Instance.Show( MainForm.Instance, exc.Message, MessageBoxButtons.OK,
                                                 MessageBoxIcon.Error );
                _succeeded = false;
                return;
            }

            // This means loading has started, not that it has finished; a failed load is handled
            // by closing the project in LoadProjectCmdExecuted.
            _succeeded = true;
        }

        /// <summary>
        /// Schedules a commit to the first target SPS2003 store only; the indexer throws if that
        /// store has no visual manager.
        /// </summary>
        void StartCommitAfterLoad()
        {
            // Stores are checked in project order, and the break stops after the first match, so
            // at most one commit is queued.
            foreach ( var infoStore in _openProjectCommand.CurrentProject.InfoStores )
            {
                if ( infoStore is SPS2003InfoStore && infoStore.Location == InfoStoreLocation.Target )
                {
                    var startCommitCommand = new StartCommitToSPS2003Command( _infoStoresVisualManagers[infoStore],
                                                                              null, false, true );
                    // Tied to _loadProjectCommand, so the commit runs on the main thread only
                    // after that load ends.
                    CommandManager.ExecuteOnMainThreadAfterCommand( _loadProjectCommand, startCommitCommand );
                    break;
                }
            }
        }

        /// <summary>
        /// Static so the handler keeps no link to this command; a failed load closes the project.
        /// </summary>
        public static void LoadProjectCmdExecuted( object sender, CommandExecutedEventArgs e )
        {
            // Unsubscribes through e.Command, which needs no instance field and so works from a
            // static method.
            e.Command.Executed -= LoadProjectCmdExecuted;
            if (e.Succeeded)
            {
                MainForm.Instance.RefreshAllVisualManagers();
            }
            else
            {
                MainForm.Instance.CloseProject();
            }
        }

        private delegate void ShowMessageDelegate();
        /// <summary>
        /// Queued with BeginInvoke when cross-thread invocation fails; it uses the file name as it
        /// stands at that moment.
        /// </summary>
        private void ShowMessage()
        {
            MessageBoxManager.Instance.Show( MainForm.Instance, string.Format("Error loading project: '{0}", _filename), MessageBoxButtons.OK,
                MessageBoxIcon.Error );
        }

    }
}
