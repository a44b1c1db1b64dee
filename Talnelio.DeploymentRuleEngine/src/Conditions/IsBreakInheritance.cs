using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
  /// <summary>
  /// Condition on whether the source item has its own permissions rather than inherited ones.
  /// </summary>
  [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsBreakInheritanceEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
  [DataContract(Namespace = "DRE", Name = "IsBreakInheritance")]
  [RulePartUsage(MaxInstances = 1)]
  public class IsBreakInheritance : DeploymentCondition
  {
    #region private fields
    /// <exclude/>
    private bool _useUniquePermissions = true;
    /// <exclude/>
    private Data _data;
    /// <exclude/>
    private bool _inEdit;
    #endregion

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="IsBreakInheritance"/> class.
    /// </summary>
    /// <param name="useUniquePermissions">if set to <c>true</c> - 'Uses unique permissions'.</param>
    public IsBreakInheritance(bool useUniquePermissions)
    {
      _useUniquePermissions = useUniquePermissions;
    }
    #endregion

    #region properties
    #region public properties

    /// <summary>
    /// Gets or sets the unique permissions flags.
    /// </summary>
    /// <value>The unique permissions flags.</value>
    [DataMember(Name = "UseUniquePermissions")]
    internal bool UseUniquePermissions
    {
      get
      {
        return _useUniquePermissions;
      }
      set
      {
        if (value == _useUniquePermissions)
          return;

        _useUniquePermissions = value;
      }
    }
    #endregion
    #region public methods
    #region DeploymentRuleBase overloads
    /// <exclude/>
    protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
    {
      // True when the item's HasACL flag equals the configured setting, so a false setting matches
      // items that inherit permissions.
      return item.HasACL == _useUniquePermissions;
    }
    #endregion
    #endregion

    #region properties

    /// <summary>
    /// Indicates if this is a complete rule part.
    /// </summary>
    public override bool IsComplete
    {
      get
      {
        // Both settings are meaningful, so the part is always complete.
        return true;
      }
    }


    /// <summary>
    /// Gets the default.
    /// </summary>
    /// <value>The default.</value>
    public static IsBreakInheritance Default
    {
      get
      {
        return new IsBreakInheritance(true);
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
        return 600d;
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
        // Only the first BeginEdit takes the snapshot; repeated calls leave it unchanged.
        _data.useUniquePermissions = _useUniquePermissions;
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
        // Restores the setting from the snapshot and then raises the modified event.
        _useUniquePermissions = _data.useUniquePermissions;
        _data = new Data();
        _inEdit = false;
        RaiseConditionModified();
      }
    }
    #endregion

    struct Data
    {
      internal bool useUniquePermissions;
    }
  }
}
