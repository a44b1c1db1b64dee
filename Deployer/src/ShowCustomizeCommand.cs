/*
 * Shows the customize form modally, disposes it when it closes and always reports success.
 */
using System.Windows.Forms;
using Talnelio.Common.Commands;

namespace Talnelio.DE2
{
	public class ShowCustomizeCommand : Command
	{
		#region Commands Overrides

		public override string Description
		{
            get
            {
                return "Edit application options";
            }
		}

		protected override bool ConcreteExecute()
		{
			// The using block disposes the form once ShowDialog returns, whichever way the form
			// was closed.
			using (CustomizeForm customizeForm = new CustomizeForm())
			{
				customizeForm.ShowDialog();
			}
			return true;
		}

		#endregion
	} //end class ShowCustomizeCommand
} //end namespace Talnelio.DE2
