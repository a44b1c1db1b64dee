/*
 * Shows the options and settings form as a modal dialog, disposes it afterwards and always returns
 * true.
 */
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2
{
	public class ShowOptionsFormCommand : Command
	{
		#region Overrides

		public override string Description
		{
			get {
                return "Edit application options";
            }
		}

		protected override bool ConcreteExecute()
		{
            using (OptionsAndSettingsForm optionsForm = new OptionsAndSettingsForm())
			{
				// The dialog result is not read, so closing the form in any way ends the command.
				optionsForm.ShowDialog();

			}
			return true;
        }

		#endregion
	} //end class ShowOptionsFormCommand
} //end namespace Talnelio.DE2
