/*
 * Reads every item of a store through the given reader, which must already list at least one
 * virtual server.
 */
using System;
using Talnelio.DE2.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.Commands;
using Talnelio.Common.Sys;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;

namespace Talnelio.DE2.SPS2003
{
  public class ConnectToSPSCommand : Command
  {
    private readonly SPSReader _reader;

    public ConnectToSPSCommand(SPSReader reader)
    {
      if (reader == null)
      {
        throw new NullReferenceException("reader");
      }

      this._reader = reader;
    }

    public override bool CanExecuteAsync { get { return true; } }

    public override string Description
    {
      get { return "Reading " + this._reader.InfoStore.Title + " items"; }
    }

    protected override bool ConcreteExecute()
    {
      // A missing or empty virtual server list is raised as an error, not treated as an empty
      // read.
      if (_reader.VirtualServers == null || _reader.VirtualServers.Count == 0)
      {
        throw new DEUnexpectedException("virtualServers");
      }

      try
      {
        this._reader.ReadAll();
      }
      finally
      {
        // The converter cache is cleared even when ReadAll throws.
        SPS2003Converter.ClearCache();
      }
      return true;
    }

    public SPSReader Reader
    {
      get { return this._reader; }
    }
  }
}
