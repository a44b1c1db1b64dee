/*
 * A list of rule actions that keeps each member's ParentRule equal to the list's own, forwards
 * every member's ActionModified event as its own, and raises ActionAdded and ActionRemoved from
 * Add, Remove and RemoveAt. Execute runs the actions in list order through RuleAction.Execute,
 * which throws InvalidOperationException for an incomplete action and stops the loop there.
 * BeginEdit snapshots the membership and puts every action in edit mode, EndEdit drops the
 * snapshot, and CancelEdit restores membership from it before cancelling each action's edit. Add
 * and Remove hide rather than override the List methods, so calls through a List<RuleAction>
 * reference skip this wiring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Threading;

namespace Talnelio.Common.RuleEngine
{
        /// <summary>
        /// A collection class for RuleAction objects
        /// </summary>
        [CollectionDataContract(Namespace = "DRE", Name = "Actions")]
        public class RuleActions : List<RuleAction>, IEditableObject, ICloneable
        {
            /// <summary>
            /// Creates new instance of <b>RuleActions</b>.
            /// </summary> 
            public RuleActions()
                : this(null)
            {
            }

            /// <summary>
            /// Creates new instance of <b>RuleActions</b>.
            /// </summary> 
            public RuleActions(Rule rule)
            {
                // May be null, as with the parameterless constructor, and every action added then
                // gets a null ParentRule too.
                ParentRule = rule;
            }


            #region Methods

            /// <summary>
            /// Adds a rule action to the list.
            /// </summary>
            public void Add(RuleAction ruleAction)
            {
                // The parent is set before the event fires, so ActionAdded handlers already see
                // the action attached to this list's rule.
                ruleAction.ParentRule = this.ParentRule;
                base.Add(ruleAction);
                // List allows the same action twice; each Add subscribes again, so its
                // modifications would then be forwarded once per copy.
                ruleAction.ActionModified += new EventHandler<RuleActionEventArgs>(RuleAction_ActionModified);
                if (null != _ActionAdded)
                {
                    _ActionAdded(this, new RuleActionEventArgs(ruleAction));
                }
            }

            /// <summary>
            /// Removes the specified rule action from the list.
            /// </summary>
            public void Remove(RuleAction ruleAction)
            {
                // Removing an action that is not in the list does nothing and raises no event.
                if (Contains(ruleAction))
                {
                    ruleAction.ParentRule = null;
                    base.Remove(ruleAction);
                    // A freshly built delegate still unsubscribes, because delegates compare equal
                    // when target and method match.
                    ruleAction.ActionModified -= new EventHandler<RuleActionEventArgs>(RuleAction_ActionModified);
                    if (null != _ActionRemoved)
                    {
                        _ActionRemoved(this, new RuleActionEventArgs(ruleAction));
                    }
                }
            }

            /// <summary>
            /// Removes the rule action at the specified index from the list.
            /// </summary>
            public new void RemoveAt(int index)
            {
                // Valid indexes run from 0 to Count - 1; with Count 3, index 3 throws, and on an
                // empty list every index throws, before anything is changed.
                if (index < 0 || index > this.Count - 1)
                {
                    throw new IndexOutOfRangeException();
                }
                // Read before removal because the event and the unsubscription below still need
                // the instance.
                RuleAction ruleAction = this[index];
                ruleAction.ParentRule = null;
                base.RemoveAt(index);
                ruleAction.ActionModified -= new EventHandler<RuleActionEventArgs>(RuleAction_ActionModified);
                if (null != _ActionRemoved)
                {
                    _ActionRemoved(this, new RuleActionEventArgs(ruleAction));
                }
            }

            /// <summary>
            /// Executes the logic represented by each action. 
            /// </summary>            
            /// <param name="args">
            /// List of arguments which will be used in the logic implementation of the action.
            /// </param>
            /// <remarks>The <b>Execute</b> method is called from within Rule.Execute() method. </remarks>
            public void Execute(params object[] args)
            {
                // Each action gets the same args array; adding or removing actions from inside an
                // action makes the List enumerator throw InvalidOperationException.
                foreach (RuleAction action in this)
                {
                    action.Execute(args);
                }
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets the parent rule using these rule actions.
            /// </summary>
            protected Rule ParentRule { get; set; }

            #endregion

            #region Events

            /// <summary>
            /// Forwards the ActionModified event of any action in this list
            /// to the handlers of this list's ActionModified event.
            /// </summary>
            private void RuleAction_ActionModified(object sender, RuleActionEventArgs e)
            {
                // The sender becomes this list, but the original event args are passed on, so
                // e.RuleAction still names the action that changed.
                if (null != _ActionModified)
                {
                    _ActionModified(this, e);
                }
            }

            private event EventHandler<RuleActionEventArgs> _ActionModified;
            public event EventHandler<RuleActionEventArgs> ActionModified
            {
                // Lock-free subscribe: combine with the delegate just read and store it only if
                // the field still holds that value; if another thread changed it meanwhile,
                // CompareExchange returns the newer value and the loop retries with it.
                add
                {
                    EventHandler<RuleActionEventArgs> initial;
                    EventHandler<RuleActionEventArgs> comparand = this._ActionModified;
                    do
                    {
                        initial = comparand;
                        comparand = Interlocked.CompareExchange<EventHandler<RuleActionEventArgs>>(ref this._ActionModified, (EventHandler<RuleActionEventArgs>)System.Delegate.Combine(initial, value), comparand);
                    }
                    while (comparand != initial);
                }
                // Same retry loop with Delegate.Remove; removing a handler that was never added
                // leaves the delegate as it was and the loop ends after one pass.
                remove
                {
                    EventHandler<RuleActionEventArgs> initial;
                    EventHandler<RuleActionEventArgs> comparand = this._ActionModified;
                    do
                    {
                        initial = comparand;
                        comparand = Interlocked.CompareExchange<EventHandler<RuleActionEventArgs>>(ref this._ActionModified, (EventHandler<RuleActionEventArgs>)System.Delegate.Remove(initial, value), comparand);
                    }
                    while (comparand != initial);
                }
            }

            /// <summary>
            /// Raised only by Add, not by CancelEdit restoring actions or by Clone filling a new
            /// list.
            /// </summary>
            private event EventHandler<RuleActionEventArgs> _ActionAdded;
            public event EventHandler<RuleActionEventArgs> ActionAdded
            {
                add
                {
                    EventHandler<RuleActionEventArgs> initial;
                    EventHandler<RuleActionEventArgs> comparand = this._ActionAdded;
                    do
                    {
                        initial = comparand;
                        comparand = Interlocked.CompareExchange<EventHandler<RuleActionEventArgs>>(ref this._ActionAdded, (EventHandler<RuleActionEventArgs>)System.Delegate.Combine(initial, value), comparand);
                    }
                    while (comparand != initial);
                }
                remove
                {
                    EventHandler<RuleActionEventArgs> initial;
                    EventHandler<RuleActionEventArgs> comparand = this._ActionAdded;
                    do
                    {
                        initial = comparand;
                        comparand = Interlocked.CompareExchange<EventHandler<RuleActionEventArgs>>(ref this._ActionAdded, (EventHandler<RuleActionEventArgs>)System.Delegate.Remove(initial, value), comparand);
                    }
                    while (comparand != initial);
                }
            }


            /// <summary>
            /// Raised by Remove and RemoveAt; CancelEdit and the base Clear remove actions without
            /// raising it.
            /// </summary>
            private event EventHandler<RuleActionEventArgs> _ActionRemoved;
            public event EventHandler<RuleActionEventArgs> ActionRemoved
            {
                add
                {
                    EventHandler<RuleActionEventArgs> initial;
                    EventHandler<RuleActionEventArgs> comparand = this._ActionRemoved;
                    do
                    {
                        initial = comparand;
                        comparand = Interlocked.CompareExchange<EventHandler<RuleActionEventArgs>>(ref this._ActionRemoved, (EventHandler<RuleActionEventArgs>)System.Delegate.Combine(initial, value), comparand);
                    }
                    while (comparand != initial);
                }
                remove
                {
                    EventHandler<RuleActionEventArgs> initial;
                    EventHandler<RuleActionEventArgs> comparand = this._ActionRemoved;
                    do
                    {
                        initial = comparand;
                        comparand = Interlocked.CompareExchange<EventHandler<RuleActionEventArgs>>(ref this._ActionRemoved, (EventHandler<RuleActionEventArgs>)System.Delegate.Remove(initial, value), comparand);
                    }
                    while (comparand != initial);
                }
            }
            #endregion

            #region IEditableObject implementation
            /// <summary>
            /// Snapshot of which actions were in the list, and in what order, when editing began;
            /// null outside edit mode.
            /// </summary>
            private List<RuleAction> _ruleActionsData;
            /// <summary>
            /// Makes repeated BeginEdit, EndEdit or CancelEdit calls no-ops when already in, or not
            /// in, edit mode.
            /// </summary>
            private bool _inEdit = false;

            /// <summary>
            /// Implementation of IEditableObject.BeginEdit().
            /// Enables edit mode for this list and all of its content.
            /// </summary>
            public void BeginEdit()
            {
                if (this._inEdit == false)
                {
                    // Copies references only; each action's own state is saved by its own
                    // BeginEdit below.
                    this._ruleActionsData = new List<RuleAction>(this);

                    foreach (RuleAction action in (this))
                    {
                        action.BeginEdit();
                    }
                    this._inEdit = true;
                }
            }

            /// <summary>
            /// Implementation of IEditableObject.EndEdit()
            /// Commits the changes to the ruleset and disables edit mode.
            /// </summary>
            public void EndEdit()
            {
                if (this._inEdit == true)
                {
                    // Clearing only drops the saved references; the actions themselves stay in the
                    // list unchanged.
                    this._ruleActionsData.Clear();
                    this._ruleActionsData = null;

                    foreach (RuleAction ra in this)
                    {
                        ra.EndEdit();
                    }
                    this._inEdit = false;
                }
            }

            /// <summary>
            /// Implementation of IEditableObject.CancelEdit()
            /// Discards all changes made to this ruleset and disables edit mode.
            /// </summary>
            public void CancelEdit()
            {
                if (this._inEdit == true)
                {
                    // Clear and AddRange are the base list methods, not this class's Add/Remove.
                    // Restoring the list this way fires no ActionAdded or ActionRemoved; parent
                    // rules and ActionModified subscriptions are reset by hand around it.
                    foreach (RuleAction ra in this)
                    {
                        ra.ParentRule = null;
                        ra.ActionModified -= new EventHandler<RuleActionEventArgs>(RuleAction_ActionModified);
                    }
                    this.Clear();
                    // Brings back the snapshot order: actions added during the edit are dropped
                    // with ParentRule cleared, and actions removed during it return.
                    this.AddRange(this._ruleActionsData);
                    foreach (RuleAction ra in this)
                    {
                        ra.ParentRule = this.ParentRule;
                        ra.ActionModified += new EventHandler<RuleActionEventArgs>(RuleAction_ActionModified);
                    }
                    this._ruleActionsData.Clear();
                    this._ruleActionsData = null;

                    foreach (RuleAction ra in this)
                    {
                        // Runs after membership is restored, so actions that were removed during
                        // the edit get their state rolled back, while actions added during it are
                        // simply dropped without CancelEdit.
                        ra.CancelEdit();
                    }
                    this._inEdit = false;
                }
            }
            #endregion

            #region Clone

            /// <summary>
            /// Overriden to clone custom properties
            /// </summary>            
            public object Clone()
            {
                // The copy keeps the same ParentRule; RuleAction.Clone returns each action with no
                // ActionModified handlers, and clone.Add then hooks it to the new list, whose own
                // events start with no subscribers.
                RuleActions clone = new RuleActions(this.ParentRule);
                foreach (RuleAction action in (this))
                {
                    clone.Add((RuleAction)action.Clone());
                }
                return clone;
            }

            #endregion
        }

        /// <summary>
        /// Carries the action an event concerns; when a member's change is forwarded, this same
        /// instance reaches the list's subscribers.
        /// </summary>
        public class RuleActionEventArgs : EventArgs
        {
            public RuleAction RuleAction;
        
            public RuleActionEventArgs(RuleAction ruleAction)
            {
                RuleAction = ruleAction;
            }
        }
}
