/*
 * Command that deploys the option's items into a SharePoint target. The constructor builds an
 * SPS2003SourceHandler for the target's store. ConcreteExecute passes it the items, target and
 * options, then copies out the failed-file list and the deployment report. FailedFiles and
 * DeployReport stay null until execution has run.
 */
using System;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Reports;
using Talnelio.DE2.SPS2003;


namespace Talnelio.DE2.SPS2003
{
	public class DeployToSPSCommand : InfoItemCommand,IDeployCommand
	{
		private SPS2003SourceHandler _sourceHandler;
		readonly private DeployItemsOptions _options;
		private System.Collections.Generic.List<string> _failedFiles;
		private DeploymentReport _deployReport;
		public DeployToSPSCommand(DeployItemsOptions options)
			: base(options.Target)
		{
			_options = options;
			// The cast throws InvalidCastException when the target's store is not an
			// SPS2003InfoStore.
			_sourceHandler = new SPS2003SourceHandler((SPS2003InfoStore)_options.Target.InfoStore);
		}
		public override bool CanExecuteAsync
		{
			get
			{
				return true;
			}
		}

		protected override System.Collections.Generic.IList<Type> CommandsThatCannotExecuteSimultaniously
		{
			// Names DeleteItemCommand as a type that must not run at the same time; each read
			// builds a new list.
			get { return new System.Collections.Generic.List<Type>(new[] { typeof(DeleteItemCommand) }); }
		}


		public override string Description
		{
			get
			{
				return "Deploying items into SharePoint";
			}
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				return InfoStore.IsReady;
			}
		}

		protected override bool ConcreteExecute()
		{
			if(_sourceHandler == null)
				_sourceHandler = new SPS2003SourceHandler((SPS2003InfoStore)_options.Target.InfoStore);
			_sourceHandler.Deploy(_options.Items, _options.Target, _options);
			_failedFiles = _sourceHandler.FailedFiles;
			_deployReport = _sourceHandler.DeployReport;
			// The report is closed before return, so DeployReport exposes it already closed.
			_deployReport.CloseReport();
			return true;
		}

		public override System.Collections.ArrayList GetParameters()
		{
			
			System.Collections.ArrayList parameters = new System.Collections.ArrayList();
			// Parameters come in order: the store's type name, the store location and this
			// command's item URL when FirstItem is set, then the URL of every option item.
			if (this.FirstItem != null)
			{
				parameters.Add(this.FirstItem.InfoStore.GetType().ToString());
				parameters.Add(this.FirstItem.InfoStore.Location.ToString());
				parameters.Add(_infoItem.Url);
			}
			if (_options != null && _options.Items != null)
			{
				foreach (InfoItem item in _options.Items)
				{
					parameters.Add(item.Url);
				}
			}
			return parameters;
		}

		public SPS2003SourceHandler SourceHandler
		{
			get { return _sourceHandler; }
		}

		public System.Collections.Generic.List<string> FailedFiles
		{
			get { return _failedFiles; }
		}

		public DeploymentReport DeployReport
		{
			get { return _deployReport; }
		}
	}
}
