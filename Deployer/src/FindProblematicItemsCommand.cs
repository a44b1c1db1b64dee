/*
 * Checks the current target store's structure and, if it finds problems, lists them in a window
 * from which each item can be reached. The store is kept in a field, so the window's refresh
 * callback rechecks that same store later even if the main form's current target changes.
 */
using System;
using System.Collections.Generic;

using Talnelio.Common.Windows;
using Talnelio.Common.Commands;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.MessageBoxes;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common;

namespace Talnelio.DE2
{
	public class FindProblematicItemsCommand : Command
	{
		#region Private Members

		private InfoStore _targetStore;

		#endregion

		#region Command Overrides

		

		public override string Description
		{
			get { return "Find Item"; }
		}

        protected override bool ConcreteEnabled
        {
			get
			{
				// Enabled only for an open, ready project whose current target store is an
				// SPS2003InfoStore.
				return MainForm.Instance.CurrentProject != null && MainForm.Instance.CurrentTargetStore != null && MainForm.Instance.CurrentTargetStore is SPS2003InfoStore && MainForm.Instance.CurrentProject.IsReady;
			}
        }

		protected override bool ConcreteExecute()
		{
			this._targetStore = MainForm.Instance.CurrentTargetStore;

			IDictionary<InfoItem, string> problems = _targetStore.CheckStructure(true);

			// An empty result only shows the Find.NoProblems message, and no window is opened.
			if (problems.Count == 0)
			{
				MessageBoxManager.Instance.Show(MainForm.Instance, "Find.NoProblems");
				return true;
			}

		    var verifyWindow = MainForm.Instance.ShowProblematicItems(problems, _targetStore, "Problematic items",
		        "Below is a list of all the problematic items that are about to be committed." +
		        " Select an item and press the \"Go To\" button (or double-click it) in order to navigate to" +
		        " that item and fix the problem.");

		    // The callback rejects a null item; otherwise it returns the problems found by
		    // rechecking just that item.
		    verifyWindow.RefreshMessages = item =>
		    {
		        if (item == null)
		        {
		            throw new ArgumentNullException("item");
		        }

		        return this.RefreshProblems(item);
		    };
		    verifyWindow.Show();

			return true;
		}

		#endregion

		#region Private Methods

        private IDictionary<InfoItem, string> RefreshProblems(InfoItem item)
        {
            return this._targetStore.CheckStructure(item);
        }

		#endregion
	} //end class FindProblematicItemsCommand
} //end namespace Talnelio.DE2
