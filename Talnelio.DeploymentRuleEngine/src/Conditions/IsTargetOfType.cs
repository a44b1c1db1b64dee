using System;
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
  /// <summary>
  /// Condition on the target store's title, tested with spaces removed against the stored type
  /// name.
  /// </summary>
  [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsTargetOfTypeEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
  [DataContract(Namespace = "DRE", Name = "IsTargetOfType")]
  [RulePartUsage(MaxInstances = 1)]
  public class IsTargetOfType : DeploymentCondition
  {
    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="IsTargetOfType"/> class.
    /// </summary>
    /// <param name="type">The target type name.</param>
    public IsTargetOfType(string type)
    {
      // A null type leaves the condition incomplete; evaluation with null would throw in Contains.
      TypeName = type;
    }
    #endregion

    #region public properties
    /// <summary>
    /// Gets or sets the target type name.
    /// </summary>
    /// <value>The target type name.</value>
    [DataMember(Name = "Type")]
    internal string TypeName
    {
      get;
      set;
    }
    #endregion

    #region public methods
    #region DeploymentRuleBase overloads
    /// <exclude/>
    protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
    {
      // The test is a substring match: title "Team Site" becomes "TeamSite", which matches "Site"
      // and "TeamSite". The comparison is ordinal and case-sensitive.
      return options.Target.InfoStore.Title.Replace(" ", string.Empty).Contains(TypeName);
    }
    #endregion
    #endregion

    #region properties

    /// <summary>
    /// Gets a value indicating whether this rule part is complete.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is complete; otherwise, <c>false</c>.
    /// </value>
    public override bool IsComplete
    {
      get
      {
        // Both null and empty names count as incomplete, since an empty name would match every
        // title.
        return !string.IsNullOrEmpty(TypeName);
      }
    }
    #region public properties

    public static IsTargetOfType Default
    {
      get
      {
        return new IsTargetOfType(null);
      }
    }
    #endregion
    #region ProcessingRuleBase overloads

    /// <summary>
    /// Gets the priority.
    /// </summary>
    /// <value>The priority.</value>
    public override double Priority
    {
      get
      {
        return 0d;
      }
    }

    #endregion
    #endregion

    #region IEditable Members
    /// <exclude/>
    public override void BeginEdit()
    {
      if (!_inEdit)
      {
        // Nested BeginEdit calls keep the first snapshot, so cancel returns to the state before
        // the first call.
        _data.type = TypeName;
        _inEdit = true;
      }
    }

    /// <exclude/>
    public override void EndEdit()
    {
      if (_inEdit)
      {
        _data = new Data();
        _inEdit = false;
        RaiseConditionModified();
      }
    }

    /// <exclude/>
    public override void CancelEdit()
    {
      if (_inEdit)
      {
        // Restores the name taken when the edit began, then reports a change even though the value
        // may equal the current one.
        TypeName = _data.type;
        _data = new Data();
        _inEdit = false;
        RaiseConditionModified();
      }
    }
    #endregion

    #region private fields

    /// <exclude/>
    private Data _data;
    /// <exclude/>
    private bool _inEdit;
    #endregion

    struct Data
    {
      internal string type;
    }
  }
}
