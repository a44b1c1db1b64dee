/*
 * Shows the splash form as a modal about box owned by the main form, and disposes it once it is
 * closed.
 */
using Talnelio.Common.Commands;
using System.Windows.Forms;

namespace Talnelio.DE2
{
	public class ShowAboutBoxCommand : Command
	{
		#region Commands Overrides

        protected override bool ConcreteEnabled
        {
            get 
            {
                return true;
            }
        }

		protected override bool ConcreteExecute()
		{
			using (SplashForm sf = new SplashForm(true))
			{
				sf.ShowDialog(MainForm.Instance);
			}
			return true;
		}

        public override string Description
        {
            // Example: a product name of Deployer gives "About Deployer".
            get { return "About " + MainForm.Instance.ProductName; }
        }

		#endregion
	} //end class ShowAboutBoxCommand
} //end namespace Talnelio.DE2
