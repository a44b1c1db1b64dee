/*
 * Applies the inherited IsSourceOfType test to an item's parent instead of the item, so rules can
 * match items by the type of their containing source. Everything except evaluation and Default is
 * inherited.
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
  [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsSourceParentOfTypeEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
  [DataContract(Namespace = "DRE", Name = "IsSourceParentOfType")]
  [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.Site)]
  [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.Folder)]
  [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.Web)]
  [RulePartUsage(MaxInstances = 1)]
  public class IsSourceParentOfType : IsSourceOfType
  {
    #region constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="IsSourceParentOfType"/> class.
    /// </summary>
    /// <param name="type">The ancestor type.</param>
    public IsSourceParentOfType(Type type) : base(type) { }
    #endregion

    #region public methods
    #region DeploymentRuleBase overloads
    /// <exclude/>
    protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
    {
      // Top-level items have no parent and never match.
      if (item.Parent == null)
        return false;

      // Only the immediate parent is tested, not further ancestors.
      return base.ConcreteEvaluate(options, item.Parent);
    }
    #endregion
    #endregion

    #region properties

    public static IsSourceParentOfType Default
    {
      get
      {
        // The base constructor receives null here, so Default has no type chosen yet.
        return new IsSourceParentOfType(null);
      }
    }
    #endregion

  }
}
