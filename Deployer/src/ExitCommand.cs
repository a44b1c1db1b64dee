/*
 * Exits the application, first closing any open project through StartCloseProjectCommand.
 */
using Talnelio.Common.Commands;

namespace Talnelio.DE2
{
	public class ExitCommand : Command
	{
		public ExitCommand()
			: base()
		{
		}

		public override string Description
		{
			get { return "Exit Deployer"; }
		}

		protected override bool ConcreteExecute()
		{
			if (MainForm.Instance.CurrentProject != null)
			{
				StartCloseProjectCommand closeCommand = new StartCloseProjectCommand(this);
				// If the close does not succeed, the exit is abandoned and the main form stays
				// open.
				if (!closeCommand.Execute())
				{
					return false;
				}
			}

			MainForm.Instance.Close();
			return true;
		}
	} //end class ExitCommand
} //end namespace Talnelio.DE2
