/*
 * Runs a permission check through a reader created by the info store and forwards the reader's
 * report messages into this command's own report while the check runs.
 */
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Commands;
namespace Talnelio.DE2.SPS2003
{
  public class CheckPermissionCommand : Command, IExecutionReportSupplier
  {
    private readonly SPS2003InfoStore _infoStore;
    private readonly IExecutionReport _report = new ExecutionReport();

    public CheckPermissionCommand() {}

    public CheckPermissionCommand(InfoStore infoStore)
    {
      // The store must be an SPS2003InfoStore, or the cast throws.
      this._infoStore = (SPS2003InfoStore)infoStore;
    }

    public override bool CanExecuteAsync
    {
      get { return true; }
    }

    public override string Description
    {
      get { return "Check permissions"; }
    }

    protected override bool ConcreteEnabled
    {
      // Enabled only once the store reports ready.
      get { return _infoStore.IsReady; }
    }

    protected override bool ConcreteExecute()
    {
      bool success;
      // The reader is registered with the report only around the check and is disposed when the
      // using block ends.
      using (var reader = _infoStore.CreateReader() as SPSReader)
      {
        _report.RegisterToReport(reader.ExecutionReport);
        success = reader.CheckPermissions(false);
        _report.UnregisterFromReport(reader.ExecutionReport);
      }

      return success;
    }

    public IExecutionReport ExecutionReport
    {
      get { return this._report; }
    }
  }
}
