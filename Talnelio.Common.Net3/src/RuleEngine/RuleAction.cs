using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace Talnelio.Common.RuleEngine
{
        /// <summary>
        /// Represents the part of a rule that gets executed if the rule evaluates to true.
        /// </summary>
        [DataContract(Namespace = "DRE", Name = "AbstractAction")]
        public abstract class RuleAction : RulePart
        {
            /// <summary>
            /// Creates a new instance of <b>RuleAction</b>.
            /// </summary>
            protected RuleAction()
                : base(RulePartType.Action)
            {
            }

            /// <summary>
            /// Executes the rule action behavior.
            /// </summary> 
            /// <param name="args">List of arguments which will be used by the action's concrete implementation.</param>
            /// <remarks>The <b>Execute</b> method is called from within Rule.Execute() method. </remarks>
            public void Execute(params object[] args)
            {
                // Incomplete actions never reach ConcreteExecute, so subclasses can assume every
                // required setting is present when they run.
                if(!this.IsComplete)
                {
                    throw new InvalidOperationException(ErrorMessages.RuleActionIsIncomplete);
                }            
                // The args array is handed on unchanged, so ConcreteExecute must cope with an
                // empty array when Execute is called with no arguments.
                ConcreteExecute(args);
            }

            /// <summary>
            /// Implements the rule action behavior.
            /// </summary> 
            /// <param name="args">List of arguments which will be used by the action's concrete implementation.</param>
            protected abstract void ConcreteExecute(params object[] args);


            #region Events

            private event EventHandler<RuleActionEventArgs> _ActionModified;
            /// <summary>
            /// Raised when some property in this instance has been modified.
            /// </summary>            
            public event EventHandler<RuleActionEventArgs> ActionModified
            {
                add
                {
                    // Lock-free subscribe: combine with the snapshot and publish it only if the
                    // field still holds that snapshot, otherwise retry with the newer value. This
                    // keeps concurrent adds from losing a handler.
                    EventHandler<RuleActionEventArgs> initial;
                    EventHandler<RuleActionEventArgs> comparand = this._ActionModified;
                    do
                    {
                        initial = comparand;
                        comparand = Interlocked.CompareExchange<EventHandler<RuleActionEventArgs>>(ref this._ActionModified, (EventHandler<RuleActionEventArgs>)System.Delegate.Combine(initial, value), comparand);
                    }
                    while (comparand != initial);
                }
                remove
                {
                    // Same compare-and-retry loop as add. Removing a handler that was never added
                    // leaves the field unchanged and ends after one pass.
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
            /// Call this method from within the object to Raise the ActionModified event. 
            /// This would notify any handlers of this event.
            /// </summary>
            protected void RaiseActionModified()
            {
                // The field is read twice here, so a concurrent unsubscribe between the check and
                // the call could leave it null at invocation.
                if (null != this._ActionModified)
                {
                    this._ActionModified(this, new RuleActionEventArgs(this));
                }
            }

            #endregion

            #region Clone

            /// <summary>
            /// Overriden to clone custom properties
            /// </summary>            
            public override object Clone()
            {
                // MemberwiseClone copies the event field too. Clearing it keeps handlers
                // subscribed to the original from firing for changes made to the copy.
                // Reference-typed fields stay shared with the original.
                RuleAction clone = (RuleAction)this.MemberwiseClone();
                //clone changed event
                clone._ActionModified = null;
                return clone;
            }
            
            #endregion

            #region ReplaceProjectIDs

            /// <summary>
            /// Replace IDs from the Dictionary parameter instead of the first and second Guids 
            /// (The ID Guids\ Parmeters contain old projects IDs "Guid" ang we supply a new IDs)
            /// </summary>            
            public virtual void ReplaceProjectIDs(Dictionary<Guid, Guid> oldProjectIdToNewProjectId)
            {   
            }
            #endregion


        }
}
