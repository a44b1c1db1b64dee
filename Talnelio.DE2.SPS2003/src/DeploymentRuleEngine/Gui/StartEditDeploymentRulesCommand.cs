using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2.SPS2003.DeploymentRuleEngine.Gui
{
	/// <summary>
	/// Extending the InfoStoreVisualManagerCommandBase type to allow passing an additional InfoStoreVisualManager type object to the method ConcreteExecute()
	/// So now we don't have to close and destroy the sourceManager, and open another window to reload it when editing the deployment rules. This allows us to directly
	/// start editing the deployment rules using the already loaded sourceManager.
	/// </summary>
	public class StartEditDeploymentRulesCommand : InfoStoreVisualManagerCommandBase
	{
		private InfoStoreVisualManager _sourceManager;

		public StartEditDeploymentRulesCommand(InfoStoreVisualManager manager, InfoStoreVisualManager sourceManager) : base(manager, (InfoItem)null)
		{
			_sourceManager = sourceManager;
		}

		/// <summary>
		/// The editor works on the already loaded source manager; once it closes, both managers are
		/// disposed and cleared, so this command can run only once.
		/// </summary>
		protected override bool ConcreteExecute()
		{			
			using (RulesSetEditorForm rulesSetEditorForm = new RulesSetEditorForm(_manager, _sourceManager))
			{
				rulesSetEditorForm.ShowDialog();
			}

			_sourceManager.Dispose();
			_sourceManager = null;
			_manager.Dispose();
			_manager = null;
			return true;
		}
	}

}
