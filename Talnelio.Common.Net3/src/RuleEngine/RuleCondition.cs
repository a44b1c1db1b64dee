using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace Talnelio.Common.RuleEngine
{
        /// <summary>
        /// Represents the part of a rule having a value of true or false (Boolean).
        /// </summary>
        [DataContract(Namespace = "DRE", Name = "AbstractCondition")]
        public abstract class RuleCondition : RulePart
        {
            /// <summary>
            /// Creates a new instance of <b>RuleCondition</b>.
            /// </summary>
            protected RuleCondition()
                : base(RulePartType.Condition)
            {
            }

            /// <summary>
            /// Evaluates the intend of this instance as a Condition. 
            /// </summary>
            /// <param name="args">
            /// List of arguments to be evaluated against this condition.
            /// </param>            
            /// <returns>
            /// true if the <b>args</b> evaluate to true otherwise false
            /// </returns>
            public bool Evaluate(params object[] args)
            {
                // Incomplete conditions throw rather than return false, so callers can tell a
                // misconfigured condition from one that does not match.
                if(!this.IsComplete)
                {
                    throw new InvalidOperationException(ErrorMessages.RuleConditionIsIncomplete);
                }
                // The args array is passed through unchanged, so ConcreteEvaluate must cope with
                // an empty array.
                return ConcreteEvaluate(args);
            }

            /// <summary>
            /// Evaluates the intend of this instance as a Condition. 
            /// </summary>
            /// <param name="args">
            /// List of arguments to be evaluated against this condition.
            /// </param>
            /// <returns>
            /// true if the <b>args</b> evaluate to true otherwise false
            /// </returns>
            protected abstract bool ConcreteEvaluate(params object[] args);


            #region Events

            private event EventHandler<RuleConditionEventArgs> _ConditionModified;
            /// <summary>
            /// Raised when some property in this instance has been modified.
            /// </summary>            
            public event EventHandler<RuleConditionEventArgs> ConditionModified
            {
                add
                {
                    EventHandler<RuleConditionEventArgs> initial;
                    EventHandler<RuleConditionEventArgs> comparand = this._ConditionModified;
                    do
                    {
                        initial = comparand;
                        // Lock-free subscribe: retry until the combined delegate replaces exactly
                        // the snapshot that was read, so concurrent adds are never lost.
                        comparand = Interlocked.CompareExchange<EventHandler<RuleConditionEventArgs>>(ref this._ConditionModified, (EventHandler<RuleConditionEventArgs>)System.Delegate.Combine(initial, value), comparand);
                    }
                    while (comparand != initial);
                }
                remove
                {
                    EventHandler<RuleConditionEventArgs> initial;
                    EventHandler<RuleConditionEventArgs> comparand = this._ConditionModified;
                    do
                    {
                        initial = comparand;
                        // Same retry loop as add. Removing an absent handler leaves the delegate
                        // unchanged.
                        comparand = Interlocked.CompareExchange<EventHandler<RuleConditionEventArgs>>(ref this._ConditionModified, (EventHandler<RuleConditionEventArgs>)System.Delegate.Remove(initial, value), comparand);
                    }
                    while (comparand != initial);
                }
            }

            /// <summary>
            /// Call this method from within the object to Raise the ConditionModified event. 
            /// This would notify any handlers of this event. 
            /// </summary>
            protected void RaiseConditionModified()
            {
                // The field is read twice, so a concurrent unsubscribe between the check and the
                // call could leave it null.
                if (null != this._ConditionModified)
                {
                    this._ConditionModified(this, new RuleConditionEventArgs(this));
                }
            }

            #endregion

            #region Clone

            /// <summary>
            /// Overriden to clone custom properties
            /// </summary>            
            public override object Clone()
            {
                // MemberwiseClone copies the event field. Clearing it stops the original's
                // subscribers from hearing about changes to the copy. Reference-typed fields
                // remain shared.
                RuleCondition clone = (RuleCondition)this.MemberwiseClone();
                //clone changed event
                clone._ConditionModified = null;
                return clone;
            }

            #endregion
        }
}
