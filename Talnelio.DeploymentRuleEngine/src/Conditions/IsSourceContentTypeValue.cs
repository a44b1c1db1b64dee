/*
 * Tests the ContentType property in the first children property set of a container against
 * configured content type names. In RequireAll mode every configured name must be matched by an
 * entry in that property's ListValues; otherwise one match is enough. BeginEdit, CancelEdit and
 * EndEdit snapshot, restore or drop both Values and RequireAll.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
  [RuleEditor("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsSourceContentTypeValueEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
  [DataContract(Namespace = "DRE", Name = "SourceContentTypeValue")]
  public class IsSourceContentTypeValue : DeploymentCondition
  {
    #region private fields

    private Talnelio.DE2.SPS2003.DeploymentRuleEngine.ValuesList _values;
    private Data _data;
    private bool _inEdit;

    #endregion

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="IsSourceContentTypeValue"/> class.
    /// </summary>
    public IsSourceContentTypeValue(bool requireAll, params object[] values)
    {
      RequireAll = requireAll;
      // A null values array, as Default passes, yields an empty list, which IsComplete reports as
      // incomplete.
      if (values != null)
        _values = new Talnelio.DE2.SPS2003.DeploymentRuleEngine.ValuesList(values);
      else
        _values = new Talnelio.DE2.SPS2003.DeploymentRuleEngine.ValuesList(0);
    }
    #endregion

    #region public methods
    #region DeploymentRuleBase overloads
    /// <exclude/>
    protected override bool ConcreteEvaluate(Talnelio.DE2.SPS2003.DeployItemsOptions options, Talnelio.DE2.BusinessLogic.InfoItem item)
    {
      var compSourceItem = item as CompositeInfoItem;
      if (compSourceItem == null)
        return false;

      // Only ChildrenPropertySets[0] is inspected; a missing or empty collection, or a null first
      // set, fails the condition.
      if (compSourceItem.ChildrenPropertySets == null || compSourceItem.ChildrenPropertySets.Count < 1)
        return false;

      var ps = compSourceItem.ChildrenPropertySets[0];

      if (ps == null)
        return false;

      // No ContentType property means false in both modes.
      InfoItemProperty ctSourceProp = ps["ContentType"];
      if (ctSourceProp != null)
      {
        int count = 0;
        // The any-match branch uses List Contains, which needs exact string equality, and an empty
        // value list matches nothing.
        if (RequireAll)
        {
          // Fewer listed content types than required names cannot cover them all, so this exits
          // early.
          if (ctSourceProp.ListValues.Count < _values.Count)
            return false;

          // Counts ListValues entries equal to some required name under culture-sensitive,
          // case-sensitive string.Compare. Example: required {A, B} against listed {A, B, C}
          // counts 2, equal to _values.Count, so the result is true.
          count += ctSourceProp.ListValues.Count(contentTypeName => _values.Any(newContentType => string.Compare(contentTypeName, newContentType.ToString()) == 0));

          if (count == _values.Count)
            return true;
        }
        else
          return _values.Select(value => ctSourceProp.ListValues.Contains(value.ToString())).Any(ctValContains => ctValContains);
      }

      // Reached when the RequireAll count falls short of _values.Count.
      return false;
    }
    #endregion

    #endregion

    #region properties
    #region public properties
    /// <summary>
    /// Gets or sets the content type values.
    /// </summary>
    /// <value>The content type values.</value>
    [DataMember(Name = "Values")]
    public List<object> Values
    {
      get
      {
        return _values;
      }
      set
      {
        // Replaces _values with a new ValuesList built from the value, so an edit snapshot taken
        // earlier still holds the old list object.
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

    public static IsSourceContentTypeValue Default
    {
      get
      {
        return new IsSourceContentTypeValue(true, null);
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
        return 305d;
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
        // Keeps the list reference. The Values setter replaces _values rather than changing it, so
        // CancelEdit can put this list back.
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
