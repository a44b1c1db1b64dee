/*
 * Brings the dashboard panel to the front of the main form. Its enabled check allows this whenever
 * no dashboard is currently open.
 */
using Talnelio.Common.Commands;

namespace Talnelio.DE2
{
	public class ViewDashboardWindowCommand : Command
	{
		public override string Description
		{
			get { return "Show Dashboard Window"; }
		}

        public static bool IsEnabled
        {
            get 
            {
                // Both branches require Dashboard to be null and the second needs nothing else, so
                // the result is true whenever no dashboard exists, with or without a project.
                return ((MainForm.Instance.CurrentProject != null && MainForm.Instance.CurrentProject.IsReady && MainForm.Instance.Dashboard == null) ||
                        (MainForm.Instance.Dashboard == null));
            }
        }

        protected override bool ConcreteEnabled
        {
            get { return IsEnabled; }
        }
		protected override bool ConcreteExecute()
		{
            MainForm.Instance.ShowDashBoardPanelOnTop();
			return true;
		}
	}
}
