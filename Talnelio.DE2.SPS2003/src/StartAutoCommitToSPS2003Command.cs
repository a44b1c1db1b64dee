/*
 * Starts an unattended commit of an SPS2003-family store's executed commands. If there are unsaved
 * changes, it saves first and schedules a fresh instance to run after the save. Otherwise it
 * checks the license, the structure and the pending commands, and runs a post-migration
 * verification export. It then resets migration counters and shows the pending-commits form
 * modally, holding a commit command and a permission-check command.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.GUI;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.GUI;
using Options = Talnelio.Common.Options;

namespace Talnelio.DE2.SPS2003
{
  public class StartAutoCommitToSPS2003Command : StartCommitToSPS2003Command
  {
    private static InfoItemsMessageNavigationForm _navigationDlg;

    public StartAutoCommitToSPS2003Command()
      : base()
    {
    }

    /// <summary>
    /// Creates command that offers a dialog
    /// with all pending commit command and
    /// an incrementally updated list of
    /// pending commit commands. The commit commands
    /// that actually succeeded in the target are green
    /// and may be removed or clears by the user.
    /// </summary>
    /// <param name="manager">
    /// Visual manager or null when called indirectly as a result of other command execution.
    /// </param>
    /// <param name="activeItem">The item that is to be selected in the Project Explorer
    /// after the command has finished.</param>
    public StartAutoCommitToSPS2003Command(InfoStoreVisualManager manager, InfoItem activeItem)
      : base(manager, activeItem)
    {
    }

    public StartAutoCommitToSPS2003Command(InfoStoreVisualManager manager, InfoItem activeItem,
                                           bool showWarningMessage)
      : this(manager, activeItem, showWarningMessage, false)
    {
    }

    public StartAutoCommitToSPS2003Command(InfoStoreVisualManager manager, InfoItem activeItem,
                                           bool showWarningMessage,
                                           bool enableWhenNothingToCommit)
      : base(manager, activeItem, showWarningMessage, enableWhenNothingToCommit)
    {
    }

    protected override bool ConcreteExecute()
    {
      InfoStoreDbHandler storeHandler;
      // Unsaved changes stop this run, which returns true after starting the save. A new instance,
      // with warnings on and enabled even with nothing to commit, runs on the main thread once the
      // save ends.
      if (InfoStore.InfoProject.StoresDbHandlers.TryGetValue(InfoStore, out storeHandler) &&
          storeHandler.HasUnsavedModifications)
      {
        SaveProjectCommand saveProject = new SaveProjectCommand(InfoStore.InfoProject);
        if (!saveProject.Enabled)
        {
          return false;
        }
        CommandManager.ExecuteOnMainThreadAfterCommand(saveProject,
                                                       new StartAutoCommitToSPS2003Command(_manager, _infoItem, true,
                                                                                           true));
        saveProject.Execute();
        return true;
      }

      // A missing DSO file is only logged; execution continues.
      if (_manager.InfoStore.InfoStoreType == InfoStoreType.SPS2003)
      {
        if (!TzDSOFile.CheckDSOFile())
        {
          Log.WriteLine("Commands", "Ignored Missign DSO");
        }
      }
      var infoStore = (SPS2003InfoStore)InfoStore;


      // A missing license or an expiry date in the past rejects the commit with false.
      if (!LicenseHelper.IsLicenseAvailable)
      {
        Log.WriteLine("Commands", "Commit rejected: License not found");
        return false;
      }

      if (LicenseHelper.LicenseExpiryDate < System.DateTime.Now)
      {
        Log.WriteLine("Commands", "Commit rejected: License expired with Date");
        return false;
      }

      var missingItems = infoStore.CheckStructure(true);


      // Items whose commit command has Commit set to false are dropped from the missing-items map.
      foreach (Command command in infoStore.ExecutedCommands)
      {
        if (command is CommitCommand && !((CommitCommand)command).Commit)
        {
          InfoItem item = ((CommitCommand)command).CommitInfoItem;
          if (missingItems.ContainsKey(item))
          {
            missingItems.Remove(item);
          }
        }
      }

      // With no executed commands it returns true without showing the form.
      if (InfoStore.ExecutedCommandsCount == 0)
      {
        return true;
      }

      var command1 = new StartExportItemForPostMigrationVerificationCommand(infoStore);
      if (command1.Enabled) command1.Execute();

      // Counters are reset so the commit run starts counting from zero.
      Options.PropertiesCreatedCount = 0;
      Options.PropertiesUpdatedCount = 0;
      Options.UniquePermissionFileFolderCount = 0;

      IExecutionReport preMigrationVerificationExecutionReport = new ExecutionReport();

      // Both commands are parented to the current thread command. The method returns true whatever
      // happens in the dialog.
      CommitToSPS2003Command commit = new CommitToSPS2003Command(_manager.InfoStore) { Parent = CommandManager.ThreadCommand };
      var prereqs = new CheckPermissionCommand(_manager.InfoStore) { Parent = CommandManager.ThreadCommand };
      using (PendingCommitCommandsForm f = new PendingCommitCommandsForm(InfoStore, "Migrate",
        preMigrationVerificationExecutionReport, commit, prereqs, false))
      {
        f.Start();
        f.ShowDialog();
      }

      return true;
    }

  }
}
