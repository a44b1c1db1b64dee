/*
 * Checks which properties the first children property set of a container defines, looking up each
 * configured value by display name. With RequireAll every name must be found; otherwise one is
 * enough. The IEditable methods snapshot, restore or drop both settings, raising ConditionModified
 * on commit or cancel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
  [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.SourcePropertySetContainsEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
  [DataContract(Namespace = "DRE", Name = "SourceChildrenPropertySetContains")]
  public class SourceChildrenPropertySetContains : DeploymentCondition
  {
    #region private fields

    private Talnelio.DE2.SPS2003.DeploymentRuleEngine.ValuesList _values;
    private Data _data;
    private bool _inEdit;
    
    #endregion

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="SourceChildrenPropertySetContains"/> class.
    /// </summary>
    public SourceChildrenPropertySetContains(bool requireAll, params object[] values)
    {
      RequireAll = requireAll;
      // Null values, as Default passes, give an empty list and so an incomplete rule part.
      if (values != null)
        _values = new Talnelio.DE2.SPS2003.DeploymentRuleEngine.ValuesList(values);
      else
        _values = new Talnelio.DE2.SPS2003.DeploymentRuleEngine.ValuesList(0);
    }
    #endregion

    #region public methods
    #region DeploymentRuleBase overloads
    /// <exclude/>
    protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
    {
      var compSourceItem = item as CompositeInfoItem;
      if (compSourceItem == null)
        return false;

      // Only ChildrenPropertySets[0] is examined; a missing collection, an empty one or a null
      // first set fails the condition.
      if (compSourceItem.ChildrenPropertySets == null || compSourceItem.ChildrenPropertySets.Count < 1)
        return false;

      var ps = compSourceItem.ChildrenPropertySets[0];

      if (ps == null)
        return false;

      foreach (object value in _values)
      {
        // Each value is matched by its ToString() text as a display name.
        var prop = ps.GetPropertyByDisplayName(value.ToString());

        // Example: with names {Title, Owner} and a set defining only Title, RequireAll returns
        // false on reaching Owner, while any-match mode returns true on Title.
        if (RequireAll)
        {
          if (prop == null)
            return false;
          else
            continue;
        }
        else
        {
          if (prop != null)
            return true;
          else
            continue;
        }
      }

      // After the loop, RequireAll has found every name and yields true, while any-match mode has
      // found none and yields false. With an empty list, RequireAll gives true and any-match gives
      // false.
      return RequireAll;
    }
    #endregion

    #endregion

    #region properties
    #region public properties
    /// <summary>
    /// Gets or sets the property display names.
    /// </summary>
    /// <value>The property display names.</value>
    [DataMember(Name = "Values")]
    public List<object> Values
    {
      get
      {
        return _values;
      }
      set
      {
        // Replaces _values with a new ValuesList built from the value, leaving any edit snapshot
        // on the old list object.
        _values = new Talnelio.DE2.SPS2003.DeploymentRuleEngine.ValuesList(value);
      }
    }

    [DataMember(Name = "RequireAll")]
    public bool RequireAll
    {
      get;
      set;
    }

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
        return _values != null && _values.Count > 0;
      }
    }

    public static SourceChildrenPropertySetContains Default
    {
      get
      {
        return new SourceChildrenPropertySetContains(true, null);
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
        return 301d;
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
        _data.requireAll = RequireAll;
        // Stores the list reference; because the Values setter installs a new list, CancelEdit can
        // return to this one.
        _data.values = _values;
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
        _values = _data.values;
        RequireAll = _data.requireAll;
        _data = new Data();
        _inEdit = false;
        RaiseConditionModified();
      }
    }
    #endregion

    struct Data
    {
      internal bool requireAll;
      internal Talnelio.DE2.SPS2003.DeploymentRuleEngine.ValuesList values;
    }
  }
}
