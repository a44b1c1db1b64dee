/*
 * Shows the properties window for the item focused in the main form. The command is enabled only
 * when a ready project is open and the focused visual manager has a current item.
 */
using Talnelio.Common.Commands;

namespace Talnelio.DE2
{
    public class ViewPropertiesWindowCommand : Command
    {
        public override string Description
        {
            get { return "Show Properties Window"; }
        }

        /// <summary>
        /// Static so the same condition can be tested without an instance; the null checks
        /// short-circuit before CurrentItem is read.
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                return (MainForm.Instance.CurrentProject != null && MainForm.Instance.CurrentProject.IsReady && MainForm.Instance.FocusedVisualManager != null &&
                        MainForm.Instance.FocusedVisualManager.CurrentItem != null);
            }
        }

        protected override bool ConcreteEnabled
        {
            get { return IsEnabled; }
        }

        protected override bool ConcreteExecute()
        {
            MainForm.Instance.ShowProperties();
            return true;
        }
    }
}
