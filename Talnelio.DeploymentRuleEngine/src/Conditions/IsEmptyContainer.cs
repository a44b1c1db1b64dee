using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
  /// <summary>
  /// Condition on whether a composite item has no children, or has some, depending on the flag.
  /// </summary>
  [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsEmptyContainerEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
  [DataContract(Namespace = "DRE", Name = "IsEmptyContainer")]
  public class IsEmptyContainer : DeploymentCondition
  {
    #region private fields
    /// <summary>
    /// Defaults to matching empty containers.
    /// </summary>
    private bool _emptyContainer = true;
    /// <exclude/>
    private Data _data;
    /// <exclude/>
    private bool _inEdit;
    #endregion

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="IsEmptyContainer"/> class.
    /// </summary>
    /// <param name="emptyContainer">if set to <c>true</c> [empty container].</param>
    public IsEmptyContainer(bool emptyContainer)
    {
      _emptyContainer = emptyContainer;
    }
    #endregion

    #region public methods
    #region DeploymentRuleBase overloads
    /// <exclude/>
    protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
    {
      // A non-composite item fails in both modes, so a false flag does not mean "anything that is
      // not empty".
      var compItem = item as CompositeInfoItem;
      if (compItem == null)
        return false;

      // Parses as (ChildCount == 0) == _emptyContainer. With the flag true it matches zero
      // children; with it false it matches one or more.
      return compItem.ChildCount == 0 == _emptyContainer;
    }
    #endregion
    #endregion

    #region properties
    #region public properties
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="IsEmptyContainer"/> is empty container.
    /// </summary>
    /// <value><c>true</c> if empty container; otherwise, <c>false</c>.</value>
    [DataMember(Name = "IsEmptyContainer")]
    internal bool EmptyContainer
    {
      get
      {
        return _emptyContainer;
      }
      set
      {
        // Setting the same value is a no-op; nothing here raises a change notice, which happens
        // only on EndEdit or CancelEdit.
        if (value == _emptyContainer)
          return;
        _emptyContainer = value;
      }
    }

    public override double Priority
    {
      get
      {
        return 300d;
      }
    }

    /// <summary>
    /// Indicates if this is a complete rule part.
    /// </summary>
    public override bool IsComplete
    {
      get
      {
        // Both flag values are meaningful, so this part is always complete.
        return true;
      }
    }


    /// <summary>
    /// Gets the default.
    /// </summary>
    /// <value>The default.</value>
    public static IsEmptyContainer Default
    {
      get
      {
        return new IsEmptyContainer(true);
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
        _data.emptyContainer = _emptyContainer;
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
        // Puts back the flag held when the edit began.
        _emptyContainer = _data.emptyContainer;
        _data = new Data();
        _inEdit = false;
        RaiseConditionModified();
      }
    }
    #endregion

    struct Data
    {
      internal bool emptyContainer;
    }
  }
}
