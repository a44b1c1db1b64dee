/*
 * Opens the deployment rule editor supplied by the current target store, for the current source
 * store. Without the rule engine licence, a message is shown instead, and the command still
 * returns true in that case.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common.Commands;
using Talnelio.Common.ServiceClientManager;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;

namespace Talnelio.DE2
{
	public class ShowRulesFormCommand : Command
	{
        public override string Description
        {
            get
            {
                return "Edit deployment rules";
            }
        }

		protected override bool ConcreteEnabled
		{
			get { return true; }
		}

		protected override bool ConcreteExecute()
		{
            if (!LicenseHelper.IsRuleEngineEnabled)
            {
                Talnelio.DE2.MessageBoxes.MessageBoxManager.Instance.Show(MainForm.Instance, "RuleEngine.NotInDemo");
                return true;
            }

			Command command;

            if (MainForm.Instance.CurrentTargetStore != null)
			{
				// The editing command comes from the target store itself, so each store type
				// supplies its own; if it supplies null, nothing runs.
				command = MainForm.Instance.CurrentTargetStore.GetEditDeploymentRuleCommand(MainForm.Instance.CurrentSourceStore);
			}
			else
			{
				// Fallback in case CurrentTargetStore is null
				InfoStore temp = (InfoStore)Activator.CreateInstance(typeof(SPS2007InfoStore));
				command = temp.GetEditDeploymentRuleCommand(temp);
			}

			if (command != null)
			{
				command.Execute();
			}
			return true;
		}
	}
}
