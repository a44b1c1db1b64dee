/*
 * Checks whether an item's parent will be deployed as a site whose template name begins with
 * "MPS". When the parent has no destination mapping, it falls back to the deployment target
 * itself. It holds no settings, so its edit methods have nothing to snapshot and are empty.
 */
using System;
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
  [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsNewParentMeetingWorkspaceEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
  [DataContract(Namespace = "DRE", Name = "IsNewParentMeetingWorkspace")]
  [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.Site)]
  [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.Folder)]
  [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.Web)]
  [RulePartUsage(MaxInstances = 1)]
  public class IsNewParentMeetingWorkspace : DeploymentCondition
  {
    #region constructors
    public IsNewParentMeetingWorkspace() { }
    #endregion

    #region public methods
    #region DeploymentRuleBase overloads
    /// <exclude/>
    protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
    {
      // With no parent, or no destination recorded in options for it, the answer comes from the
      // overall target: true only for an SPS2003Site whose IsMeetingSite is set.
      if (item.Parent == null || options[item.Parent] == null)
        return (options.Target is SPS2003Site && ((SPS2003Site)options.Target).IsMeetingSite);

      // From here the parent has a destination. Its target type must be one Utils.IsSiteType
      // accepts, and its template must exist with a Name starting with "MPS", ignoring case.
      var parentDestination = options[item.Parent];

      // NOTE: for site deployments, even when its a subweb deployment, then target type should be set to site.
      return Utils.IsSiteType(parentDestination.TargetType) && parentDestination.Template != null && parentDestination.Template.Name.StartsWith("MPS", StringComparison.OrdinalIgnoreCase);
    }

    public override bool IsComplete
    {
      get
      {
        return true;
      }
    }

    public static IsNewParentMeetingWorkspace Default
    {
      get
      {
        return new IsNewParentMeetingWorkspace();
      }
    }
    #endregion

    #region ProcessingRuleBase overloads
    /// <exclude/>
    public override double Priority
    {
      get
      {
        return 200d;
      }
    }
    #endregion

    #region IEditable Members
    /// <exclude/>
    public override void BeginEdit()
    {
    }
    /// <exclude/>
    public override void EndEdit()
    {
    }
    /// <exclude/>
    public override void CancelEdit()
    {
    }
    #endregion
    #endregion
  }
}
