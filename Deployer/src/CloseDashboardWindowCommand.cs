/*
 * Removes the dashboard panel from the main form. The command is enabled only while a project is
 * open and a dashboard exists, and it reports success once the removal call returns.
 */
using Talnelio.Common.Commands;

namespace Talnelio.DE2
{
	public class CloseDashboardWindowCommand : Command
	{
		public override string Description
		{
			get { return "Show Dashboard Window"; }
		}

        /// <summary>
        /// Static so menu or toolbar code can test the same condition without an instance;
        /// ConcreteEnabled forwards to it.
        /// </summary>
        public static bool IsEnabled
        {
            get 
            {
                return (MainForm.Instance.CurrentProject != null && MainForm.Instance.Dashboard != null);
            }
        }

        protected override bool ConcreteEnabled
        {
            get { return IsEnabled; }
        }

		protected override bool ConcreteExecute()
		{
            MainForm.Instance.RemoveDashBoardPanel();
			return true;
		}
	}
}
