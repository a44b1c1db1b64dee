/*
 * Starts an asynchronous save of the open project. Its enabled state is taken from a fresh
 * SaveProjectCommand for the current project, and execution returns true as soon as the save has
 * been started.
 */
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2
{
	public class StartSaveProjectCommand : Command
	{
		public override string Description
		{
			get { return "Saving Project"; }
		}

		protected override bool ConcreteEnabled
		{
			get
            {
				if (MainForm.Instance.CurrentProject == null)
					return false;

			    return new SaveProjectCommand(MainForm.Instance.CurrentProject).Enabled;
			}
		}

		/// <summary>
		/// Gets whether this command can be executed asynchronously.
		/// </summary>
		public override bool CanExecuteAsync
		{
			get { return true; }
		}

		protected override bool ConcreteExecute()
		{
			if (MainForm.Instance.CurrentProject == null)
				return false;

		    // The save's outcome is not awaited here, so success reflects only that a project
		    // existed and the save was launched.
		    new SaveProjectCommand(MainForm.Instance.CurrentProject).ExecuteAsync();

			return true;
		}
	}
}
