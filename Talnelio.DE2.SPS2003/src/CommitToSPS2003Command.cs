/*
 * Commits the pending commands of an info store to SharePoint, saves the project, and retries once
 * when only a small share is left over. It then parses the HTML commit report written by the store
 * into dashboard details and registers them with the link resolver service. Finally it counts file
 * creation commands by outcome and writes the totals to the transactions log. Progress messages go
 * to this command's report, which callers read through ExecutionReport.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using HtmlAgilityPack;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPS2007LinkResolver;
using Talnelio.Common.Sys;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Commands;

namespace Talnelio.DE2.SPS2003
{
  public class CommitToSPS2003Command : ConcreteCommitCommand
  {
    private string _commitReportFilename;
    private readonly InfoStore _infoStore;
    private readonly IExecutionReport _report = new ExecutionReport();

    public CommitToSPS2003Command(InfoStore infoStore)
    {
      _infoStore = infoStore;
    }

    public override string Description
    {
      get
      {
        return "Migrate to SharePoint";
      }
    }

    public override bool CanExecuteAsync
    {
      get { return true; }
    }

    protected override bool ConcreteExecute()
    {
      // Counted before the commit, so the log line below can compare it with the file commands
      // that ended without a failure message.
      int totalCommands = _infoStore.ExecutedCommands.OfType<CreateSPS2003FileCommand>().Count();
      int commandsToCommit = _infoStore.CommandsToCommitCount;
      _report?.ERDebug("Starting to migrate {0} commands...", commandsToCommit);
      DashboardDetailsInfo commitReportDetails = null;

      _infoStore.Commit(_report);

      _report?.ERDebug("Finished migrating commands, saving project...");

      Stoppers.DumpStatisticsToLog();
      _infoStore.InfoProject.Save();
      // Commands still waiting after the commit are counted as failed.
      var commandsFailed = _infoStore.CommandsToCommitCount;



      // A second pass runs only when some commands are left, a progress indicator is in use and
      // not stopped, and the leftovers are at most a tenth of the initial count. With 200 to
      // commit, 20 leftovers are retried and 21 are not.
      if (commandsFailed > 0 &&
          RequiresProgressStatusIndicator &&
          !CurrentSubIndicator.StopSignaled &&
          (double)commandsFailed / (double)commandsToCommit <= 0.1)
      {
        _report?.ERDebug("Retrying to migrate {0} commands...", commandsFailed);
        _infoStore.Commit(_report, false);

        Stoppers.DumpStatisticsToLog();
        _report?.ERDebug("Finished migrating commands, saving project...");//If this thing crashes here we better log this before the save command
        // Saved again so that the retry's results are also persisted.
        _infoStore.InfoProject.Save();
      }

      commitReportDetails = GetCommitReportDetails(_infoStore.CommitReportFilename);

      if (commitReportDetails != null)
      {
        // A start time equal to default DateTime means no file name or no StartDateTime cell, so
        // nothing is registered. Registration errors are logged and do not fail the command.
        if (commitReportDetails.StartAt > new DateTime())
        {
          try
          {
            Log.WriteLine(LogLevel.Debug, "TransactionsLog", "Registering commit migration details");

            LinkResolverServiceClient.RegisterCommitDetails(commitReportDetails, true);

            Log.WriteLine(LogLevel.Debug, "TransactionsLog", "Commit migration details successfully registered");
          }
          catch (Exception ex)
          {
            Log.WriteLine(LogLevel.Debug, "TransactionsLog", "Fail to register commit migration details");
          }
        }
      }
      _commitReportFilename = _infoStore.CommitReportFilename;

      var createdFiles = 0;
      var failedCommits = 0;
      // Only CreateSPS2003FileCommand instances count. A null FailureMessage counts as created and
      // any other value counts as failed.
      foreach (Command command in _infoStore.ExecutedCommands)
      {
        if (command is CreateSPS2003FileCommand)
        {
          if (((CommitCommand)command).FailureMessage == null)
          {
            createdFiles++;
          }
          else
          {
            failedCommits++;
          }
        }
      }

      var loggerMsg = String.Concat(_infoStore.InfoStoreType.ToString(),
                                    "\t", "Committed files", "\t\t\t", "{0}");

      // Logs the count taken before the commit minus the created files. For example, 50 before and
      // 47 created logs 3.
      Log.WriteLine(LogLevel.Error, "TransactionsLog", loggerMsg, (totalCommands - createdFiles));

      var loggerMsg1 = String.Concat(_infoStore.InfoStoreType.ToString(),
                                    "\t", "Failure in commit files", "\t\t\t", "-{0}");


      // The failure line is written only when at least one file command failed.
      if (failedCommits > 0) Log.WriteLine(LogLevel.Error, "TransactionsLog", loggerMsg1, failedCommits);

      return true;
    }

    /// <summary>
    /// Reads td cells by their id attribute from the HTML report at reportname. A null or empty
    /// name yields an object holding only defaults. Any exception, such as text that does not parse
    /// as a date or number, is logged and null is returned.
    /// </summary>
    private DashboardDetailsInfo GetCommitReportDetails(string reportname)
    {
      var clientDetails = new DashboardDetailsInfo();
      try
      {
      if (!String.IsNullOrEmpty(reportname))
      {
        var doc = new HtmlDocument();
        doc.Load(reportname);
        var node1 = doc.DocumentNode.SelectSingleNode("//td[@id='StartDateTime']");
        var node2 = doc.DocumentNode.SelectSingleNode("//td[@id='EndDateTimeNode']");
        var node3 = doc.DocumentNode.SelectSingleNode("//td[@id='TotalCommitSize']");
        var node4 = doc.DocumentNode.SelectSingleNode("//td[@id='TotalFileNumber']");
        var node5 = doc.DocumentNode.SelectSingleNode("//td[@id='TotalFailedFileNumber']");
        var node6 = doc.DocumentNode.SelectSingleNode("//td[@id='TotalFolderNumber']");
        var node7 = doc.DocumentNode.SelectSingleNode("//td[@id='TotalFailedFolderNumber']");
        var node8 = doc.DocumentNode.SelectSingleNode("//td[@id='itemWithUniquePermission']");
        var node9 = doc.DocumentNode.SelectSingleNode("//td[@id='itemWithInheritedPermsion']");
        var node10 = doc.DocumentNode.SelectSingleNode("//td[@id='numberOfPropertySetsCreated']");
        var node11 = doc.DocumentNode.SelectSingleNode("//td[@id='numberOfPropertySetsUpdated']");

        var dll = Assembly.GetEntryAssembly();
        var ver = Utils.GetAssemblyVersion(dll.GetName(), dll);

        var srcSet = _infoStore.InfoProject.InfoStores
          .Where(x => x.Location == InfoStoreLocation.Source)
          .Select(x => x.InfoStoreType.ToString());

        clientDetails.SourceECM = string.Join(",", srcSet);
        clientDetails.TargetECM = _infoStore.InfoStoreType.ToString();
        clientDetails.ProjectName = _infoStore.InfoProject.ProjectFilePath;
        clientDetails.ToolUsed = ver;
        clientDetails.CommitedUser = _infoStore.GetConnectingUser();
        clientDetails.AverageMetadata = GetFullPCName();
        clientDetails.StartAt = node1 != null ? Convert.ToDateTime(node1.InnerText) : default(DateTime);
        clientDetails.EndAt = node2 != null ? Convert.ToDateTime(node2.InnerText) : default(DateTime);
        // Missing count cells default to "0" and the size defaults to empty, so missing cells
        // still parse. For example, ItemCount 120 and FailedItemCount 7 give SuccessItem 113.
        clientDetails.Size = node3 == null ? string.Empty : node3.InnerText;
        clientDetails.FailedItemCount = node5 == null ? 0.ToString() : node5.InnerText;
        clientDetails.ItemCount = node4 == null ? 0.ToString() : node4.InnerText;
        clientDetails.SuccessItem = ((Convert.ToInt64(clientDetails.ItemCount) - Convert.ToInt64(clientDetails.FailedItemCount)).ToString());
        clientDetails.FolderCount = node6 == null ? 0.ToString() : node6.InnerText;
        clientDetails.FailedFolderCount = node7 == null ? 0.ToString() : node7.InnerText;
        clientDetails.ItemCountWithUniquePermission = node8 == null ? 0.ToString() : node8.InnerText;
        clientDetails.ItemCountWithInheritedPermission = node9 == null ? 0.ToString() : node9.InnerText;
        clientDetails.CreatedPropertyCount = node10 == null ? 0.ToString() : node10.InnerText;
        clientDetails.UpdatedPropertyCount = node11 == null ? 0.ToString() : node11.InnerText;
      }
        return clientDetails;
      }
      catch (Exception ex)
      {
        Log.WriteLine(LogLevel.Error, this, "Failed Getting Commit Report Details.", ex);
        return null;
      }
      
    }

    /// <summary>
    /// Resolves the machine name through DNS and returns the host name from the lookup.
    /// </summary>
    public string GetFullPCName()
    {
      return Dns.GetHostEntry(Environment.MachineName).HostName;
    }

    public override IExecutionReport ExecutionReport
    {
      get { return this._report; }
    }

    public InfoStoreType TargetType
    {
      get { return _infoStore.InfoStoreType; }
    }

    public override string CommitReportFilename
    {
      // Null until ConcreteExecute has run.
      get { return _commitReportFilename; }
    }
  }
}
