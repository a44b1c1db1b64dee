/*
 * Runs the inherited IsSourcePropertyValue check against an item's parent rather than the item
 * itself; everything except evaluation and Default is inherited.
 */
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
  [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsSourceParentPropertyValueEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
  [DataContract(Namespace = "DRE", Name = "SourceParentPropertyValue")]
  public class IsSourceParentPropertyValue : IsSourcePropertyValue
  {
    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="IsSourceParentPropertyValue"/> class.
    /// </summary>
    /// <param name="propertyDisplayName">Display name of the property.</param>
    /// <param name="values">The values.</param>
    public IsSourceParentPropertyValue(string propertyDisplayName, params object[] values) : base(propertyDisplayName, values) { }
    #endregion

    #region public methods
    #region DeploymentRuleBase overloads
    /// <exclude/>
    protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
    {
      // An item without a parent fails the condition.
      if (item.Parent == null)
        return false;

      // Only the immediate parent is checked; grandparents are not searched.
      return base.ConcreteEvaluate(options, item.Parent);
    }
    #endregion
    #endregion

    #region properties
    #region public properties

    public static IsSourceParentPropertyValue Default
    {
      get
      {
        // A lone null argument binds to propertyDisplayName, and the params array is left empty.
        return new IsSourceParentPropertyValue(null);
      }
    }
    #endregion
    #endregion
  }
}
