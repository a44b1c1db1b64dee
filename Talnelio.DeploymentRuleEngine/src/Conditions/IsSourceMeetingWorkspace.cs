/*
 * Matches source items of the Wss type whose IsMeetingSite flag is set. The condition has no
 * settings, so it is always complete and its edit methods are empty. Its attributes limit it to
 * three info store types and one instance.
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
	[DataContract(Name = "IsSourceMeetingWorkspace", Namespace = "DRE")]
	[RuleEditor(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsSourceMeetingWorkspaceEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
	[RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.WssRestore)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.WssUpgrade)]
	[RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.SpsMigrateSite2007)]
	[RulePartUsage(MaxInstances = 1)]
	public class IsSourceMeetingWorkspace : DeploymentCondition
	{
		protected override bool ConcreteEvaluate(DE2.SPS2003.DeployItemsOptions options, DE2.BusinessLogic.InfoItem item)
		{
			SPS2003Wss site = item as SPS2003Wss;
			// Items of any other type fail the cast and never match, whatever their properties.
			if(site != null && site.IsMeetingSite)
				return true;

			return false;
		}

		public override bool IsComplete
		{
			get { return true; }
		}

		public static IsSourceMeetingWorkspace Default
		{
			get { return new IsSourceMeetingWorkspace(); }
		}

		public override double Priority
		{
			// Shares priority 200 with the document-workspace condition.
			get { return 200; }
		}

		#region Edit-related definitions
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
