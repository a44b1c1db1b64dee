/*
 * Tests whether a container's item count is less than, equal to or greater than a configured
 * number. It counts either direct children or all descendants, with or without sub-containers.
 * ConcreteEvaluate picks one of four counts on the CompositeInfoItem from two flags, then applies
 * the operator. BeginEdit snapshots the four settings into a Data struct, CancelEdit restores them
 * and EndEdit discards the snapshot. Both of the latter raise ConditionModified only while an edit
 * is open.
 */
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
  [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.CountNumberOfItemsEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
  [DataContract(Namespace = "DRE", Name = "CountNumberOfItems")]
  public class CountNumberOfItems : DeploymentCondition
  {
    #region private fields
    /// <exclude/>
    private bool _subFolders;
    /// <exclude/>
    private int _numberOfItems;
    /// <exclude/>
    private Talnelio.DE2.SPS2003.DeploymentRuleEngine.ComparerOperator _comparerOperator;
    /// <exclude/>
    private bool _countSubContainersAsChildren;
    /// <exclude/>
    private Data _data;
    /// <exclude/>
    private bool _inEdit;
    #endregion

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="CountNumberOfItems"/> class.
    /// </summary>
    /// <param name="compareOperator">The compare operator.</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="subFolders">if set to <c>true</c> [sub folders].</param>
    /// <param name="countSubContainersAsChildren">if set to <c>true</c> [count sub containers as children].</param>
    public CountNumberOfItems(Talnelio.DE2.SPS2003.DeploymentRuleEngine.ComparerOperator compareOperator, int numberOfItems, bool subFolders, bool countSubContainersAsChildren)
    {
      _comparerOperator = compareOperator;
      _numberOfItems = numberOfItems;
      _subFolders = subFolders;
      _countSubContainersAsChildren = countSubContainersAsChildren;
    }
    #endregion

    #region public methods
    #region DeploymentRuleBase overloads
    /// <exclude/>
    protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
    {
      // Only composite items have children to count; any other item, including null, fails the
      // condition.
      var containerInfoItem = item as CompositeInfoItem;
      if (containerInfoItem == null)
        return false;

      // Direct children only; the else branch counts every level below the container.
      if (!_subFolders)
      {
        int totalItems;

        // With the flag set, sub-containers count toward the total; otherwise only non-composite
        // entries do.
        if (_countSubContainersAsChildren)
          totalItems = containerInfoItem.ChildCountNoFiltered;
        else
          totalItems = containerInfoItem.NonCompositeChildrenCountNoFiltered;

        // Example: GreaterThan with NumberOfItems 5 and a total of 7 returns true; Equals with the
        // same numbers returns false.
        if (_comparerOperator == Talnelio.DE2.SPS2003.DeploymentRuleEngine.ComparerOperator.LessThan)
          return totalItems < _numberOfItems;
        else if (_comparerOperator == ComparerOperator.Equals)
          return totalItems == _numberOfItems;
        else if (_comparerOperator == ComparerOperator.GreaterThan)
          return totalItems > _numberOfItems;
      }
      else
      {
        int totalItems;

        if (_countSubContainersAsChildren)
          totalItems = containerInfoItem.AllDescendantsCountNoFiltered;
        else
          totalItems = containerInfoItem.AllNonCompositeDescendantsCountNoFiltered;

        if (_comparerOperator == ComparerOperator.LessThan)
          return totalItems < _numberOfItems;
        else if (_comparerOperator == ComparerOperator.Equals)
          return totalItems == _numberOfItems;
        else if (_comparerOperator == ComparerOperator.GreaterThan)
          return totalItems > _numberOfItems;
      }

      // Reached only when the operator is none of LessThan, Equals or GreaterThan, so such an
      // operator never matches.
      return false;
    }
    #endregion
    #endregion

    #region properties
    #region public properties
    /// <summary>
    /// Gets or sets a value indicating whether [sub folders].
    /// </summary>
    /// <value><c>true</c> if [sub folders]; otherwise, <c>false</c>.</value>
    [DataMember]
    public bool SubFolders
    {
      get
      {
        return _subFolders;
      }
      set
      {
        // Assigning the current value does nothing; the setter never raises ConditionModified,
        // which is left to EndEdit and CancelEdit.
        if (value == _subFolders)
          return;

        _subFolders = value;
      }
    }

    /// <summary>
    /// Gets or sets the number of items.
    /// </summary>
    /// <value>The number of items.</value>
    [DataMember]
    public int NumberOfItems
    {
      get
      {
        return _numberOfItems;
      }
      set
      {
        if (value == _numberOfItems)
          return;

        _numberOfItems = value;
      }
    }

    [DataMember]
    public Talnelio.DE2.SPS2003.DeploymentRuleEngine.ComparerOperator ComparerOperator
    {
      get
      {
        return _comparerOperator;
      }
      set
      {
        if (value == _comparerOperator)
          return;

        _comparerOperator = value;
      }
    }

    [DataMember]
    public bool CountSubContainersAsChildren
    {
      get
      {
        return _countSubContainersAsChildren;
      }
      set
      {
        if (value == _countSubContainersAsChildren)
          return;

        _countSubContainersAsChildren = value;
      }
    }

    /// <summary>
    /// -1 marks an unset count, so Default stays incomplete until a number is entered; any other
    /// value, including 0, counts as complete.
    /// </summary>
    public override bool IsComplete
    {
      get
      {
        return (_numberOfItems != -1);
      }
    }

    public static CountNumberOfItems Default
    {
      get
      {
        // GreaterThan, direct children only, sub-containers counted, and the -1 sentinel that
        // keeps IsComplete false.
        return new CountNumberOfItems(Talnelio.DE2.SPS2003.DeploymentRuleEngine.ComparerOperator.GreaterThan, -1, false, true);
      }
    }
    #endregion

    #region ProcessingRuleBase overloads
    /// <exclude/>
    public override double Priority
    {
      get
      {
        return 300d;
      }
    }
    #endregion
    #endregion

    #region IEditable Members
    /// <exclude/>
    public override void BeginEdit()
    {
      // A second BeginEdit before EndEdit or CancelEdit is ignored, so the snapshot keeps the
      // values from the first call.
      if (!_inEdit)
      {
        _data.subFolders = _subFolders;
        _data.numberOfItems = _numberOfItems;
        _data.comparerOperator = _comparerOperator;
        _data.countSubContainersAsChildren = _countSubContainersAsChildren;
        _inEdit = true;
      }
    }

    /// <exclude/>
    public override void EndEdit()
    {
      if (_inEdit)
      {
        // Committing keeps the current field values and resets the snapshot to defaults.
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
        // Restores all four settings captured by BeginEdit, undoing property changes made during
        // the edit.
        _subFolders = _data.subFolders;
        _comparerOperator = _data.comparerOperator;
        _numberOfItems = _data.numberOfItems;
        _countSubContainersAsChildren = _data.countSubContainersAsChildren;
        _data = new Data();
        _inEdit = false;
        RaiseConditionModified();
      }
    }
    #endregion

    /// <summary>
    /// Value-type snapshot: BeginEdit stores copies of the bool, int and enum settings in it, so
    /// later field changes leave it untouched.
    /// </summary>
    struct Data
    {
      internal bool subFolders;
      internal int numberOfItems;
      internal Talnelio.DE2.SPS2003.DeploymentRuleEngine.ComparerOperator comparerOperator;
      internal bool countSubContainersAsChildren;
    }
  }
}
