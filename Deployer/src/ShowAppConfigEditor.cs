/*
 * Shows the advanced application settings editor as a modal dialog, available at all times.
 */
using System;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.DE2.MessageBoxes;
using Talnelio.Common.Windows;

namespace Talnelio.DE2
{
	public class ShowAppConfigEditor : Command
	{
		#region Overrides

		public override string Description
		{
            get
            {
                return "Advanced application settings";
            }
		}

        protected override bool ConcreteEnabled
        {
            get
            {
                return true;
            }
        }

		protected override bool ConcreteExecute()
		{
			try
			{
				using (AppConfigEditor frm = new AppConfigEditor())
				{
					frm.ShowDialog();
				}
			}
			catch (Exception exc)
			{
                // Any failure is only logged as a warning under Commands; the exception is
                // swallowed and the command still returns true.
                Log.WriteLine(LogLevel.Warning, "Commands", "An error occurred in AppConfigEditor", exc);
			}

			return true;
		}

		#endregion
	} //end class ShowAppConfigEditor
} //end namespace Talnelio.DE2
