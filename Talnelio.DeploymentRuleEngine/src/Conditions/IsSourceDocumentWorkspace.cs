/*
 * Matches source items of the Wss type whose site-template-name property equals the fixed name
 * "STS#2". The condition has no settings, so it is always complete and its edit methods do
 * nothing. Its attributes restrict it to three info store types and to one instance.
 */
using System.Runtime.Serialization;
using Talnelio.Common;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;


namespace Talnelio.DeploymentRuleEngine.Conditions
{
	[DataContract(Name = "IsSourceDocumentWorkspace", Namespace = "DRE")]
	[RuleEditor(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsSourceDocumentWorkspaceEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
	[RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.WssRestore)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.WssUpgrade)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.SpsMigrateSite2007)]
	[RulePartUsage(MaxInstances = 1)]
	public class IsSourceDocumentWorkspace : DeploymentCondition
	{
		protected override bool ConcreteEvaluate(DE2.SPS2003.DeployItemsOptions options, DE2.BusinessLogic.InfoItem item)
		{
			SPS2003Wss site = item as SPS2003Wss;

			// The comparison is case-sensitive, since no ignore-case flag is passed. A null
			// property value compares unequal, so such an item does not match. The property value
			// is cast to string, so a non-string value would throw InvalidCastException.
			if (site != null && string.Compare((string)item.Properties[SPS2003InfoStore.SiteTemplateNameProperty.Name], "STS#2") == 0)
				return true;

			return false;
		}

		public override bool IsComplete
		{
			get { return true; }
		}

		public static IsSourceDocumentWorkspace Default
		{
			get { return new IsSourceDocumentWorkspace(); }
		}

		public override double Priority
		{
			get { return 200; }
		}

		#region Edit-related definitions
		/// <summary>
		/// With no state to snapshot, the edit methods are empty and raise no modified
		/// notification.
		/// </summary>
		public override void BeginEdit()
		{
		}

		public override void EndEdit()
		{
		}

		public override void CancelEdit()
		{
		}
		#endregion
	}
}
