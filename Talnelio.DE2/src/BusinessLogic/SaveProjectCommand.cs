/*
 * Saves a project as a command that may run asynchronously; it is enabled only when every info
 * store of the project reports ready, and it returns whatever Save returns.
 */
using System;
using Talnelio.Common.Commands;
using System.Linq;

namespace Talnelio.DE2.BusinessLogic
{
	public class SaveProjectCommand : Command
	{
		private readonly InfoProject _project;

		public SaveProjectCommand(InfoProject project)
		{
			if (project == null)
				throw new ArgumentNullException("project");

			_project = project;
		}

        public override bool CanExecuteAsync
        {
            get { return true; }
        }

		protected override bool ConcreteEnabled
		{
			// All returns true for an empty list, so a project with no info stores counts as
			// enabled.
			get { return _project.InfoStores.All(infoStore => infoStore.IsReady); }
		}

		public override string Description
		{
			get { return "Saving project"; }
		}

		protected override bool ConcreteExecute()
		{
		    return _project.Save();
		}
	}
}
