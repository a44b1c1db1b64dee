/*
 * Holds the ordered conditions of one parent rule, evaluates them together so that all must pass,
 * and re-raises each member's ConditionModified event with the collection as sender. Add and
 * Remove stamp or clear each condition's ParentRule and subscribe or unsubscribe that event.
 * BeginEdit snapshots membership and forwards to every condition. CancelEdit restores the snapshot
 * and cancels each condition, while EndEdit drops the snapshot. These Add and Remove methods hide
 * List's rather than override them, so a call through a List<RuleCondition> reference, or AddRange
 * or Insert, skips this wiring.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ComponentModel = System.ComponentModel;

namespace Talnelio.Common.RuleEngine {
  [CollectionDataContract(Name = "Conditions", Namespace = "DRE")]
  public class RuleConditions : List<RuleCondition>, ComponentModel.IEditableObject, ICloneable {
    public event EventHandler Modified;
    public event EventHandler<RuleConditionEventArgs> ConditionModified;
    public event EventHandler<RuleConditionEventArgs> ConditionAdded;
    public event EventHandler<RuleConditionEventArgs> ConditionRemoved;

    List<RuleCondition> _ruleConditionsData;
    bool _inEdit;

    public RuleConditions(): this(null) { }

    public RuleConditions(Rule rule) {
      ParentRule = rule;
    }

    /// <summary>
    /// Stops at the first condition that returns false; an empty collection yields true.
    /// </summary>
    public bool EvaluateAll(params object[] args) {
      foreach (var condition in this) {
        if (!condition.Evaluate(args)) return false;
      }
      return true;
    }

    public void Add(RuleCondition ruleCondition) {
      // ParentRule is set before insertion, so the condition already has its parent when
      // ConditionAdded handlers see it.
      ruleCondition.ParentRule = ParentRule;
      base.Add(ruleCondition);
      ruleCondition.ConditionModified += ConditionModifyHandler;
      if (ConditionAdded != null)
        ConditionAdded(this, new RuleConditionEventArgs(ruleCondition));
    }

    void ConditionModifyHandler(object sender, RuleConditionEventArgs e) {
      if (ConditionModified != null)
        ConditionModified(this, e);
    }

    public void Remove(RuleCondition ruleCondition) {
      // A condition that is not a member is ignored and raises no event.
      if (!Contains(ruleCondition)) return;
      
      ruleCondition.ParentRule = null;
      base.Remove(ruleCondition);
      ruleCondition.ConditionModified -= ConditionModifyHandler;
      
      if (ConditionRemoved != null)
        ConditionRemoved(this, new RuleConditionEventArgs(ruleCondition));
    }

    public void RemoveAt(int index) {
      // Throws IndexOutOfRangeException, not List's ArgumentOutOfRangeException; with Count 3,
      // only indices 0 to 2 pass.
      if (index > Count - 1 || index < 0) throw new IndexOutOfRangeException();

      var ruleCondition = this[index];
      
      ruleCondition.ParentRule = null;
      base.RemoveAt(index);
      ruleCondition.ConditionModified -= ConditionModifyHandler;

      if (ConditionRemoved != null)
        ConditionRemoved(this, new RuleConditionEventArgs(ruleCondition));
    }

    protected Rule ParentRule { get; set; }

    protected void RaiseModified() {
      if (Modified != null)
        Modified(this, EventArgs.Empty);
    }

    public void BeginEdit() {
      // A nested BeginEdit does nothing, so CancelEdit restores the membership from the first
      // call.
      if (!_inEdit) {
        // The snapshot copies references only; each condition's own state is restored by its own
        // CancelEdit.
        _ruleConditionsData = new List<RuleCondition>(this);
        foreach ( var condition in this ) {
          condition.BeginEdit();
        }
        _inEdit = true;
      }
    }

    public void EndEdit() {
      if (_inEdit) {
        _ruleConditionsData.Clear();
        _ruleConditionsData = null;
        foreach (var condition in this) {
          condition.EndEdit();
        }
        _inEdit = false;
      }
    }

    public void CancelEdit() {
      if (_inEdit) {
        // Restores membership through List.Clear and AddRange, so no Added or Removed events fire;
        // ParentRule and subscriptions are reset to match the restored membership.
        foreach (var condition in this) {
          condition.ConditionModified -= ConditionModifyHandler;
          condition.ParentRule = null;
        }
        Clear();
        AddRange(_ruleConditionsData);
        foreach (var condition in this) {
          condition.ParentRule = ParentRule;
          condition.ConditionModified += ConditionModifyHandler;
        }
        _ruleConditionsData.Clear();
        _ruleConditionsData = null;
        // This runs after membership is restored, so conditions added during the edit are not
        // cancelled, but restored removed ones are.
        using(var enumerator = GetEnumerator()) {
          while(enumerator.MoveNext()) {
            enumerator.Current.CancelEdit();
          }
        }
        _inEdit = false;
      }
    }

    public object Clone() {
      // The copy shares ParentRule and holds each condition's Clone result, wired to the new
      // collection; event subscribers are not carried over.
      var rc = new RuleConditions(ParentRule);
      foreach ( RuleCondition c in this ) {
        rc.Add((RuleCondition) c.Clone());
      }
      return rc;
    }
  }
}
