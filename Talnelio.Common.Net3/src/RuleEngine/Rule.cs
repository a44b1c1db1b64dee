using System;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.AccessControl;

namespace Talnelio.Common.RuleEngine
{
    /// <summary>
    /// Represents rule, which consists of conditions and actions.
    /// </summary>
    /// 
    [DebuggerDisplay("{Title}")]
    [DataContract(Name = "Rule", Namespace = "DRE")]
    public class Rule : IEditableObject, ICloneable
    {
        #region Nested Classes

        /// <summary>
        /// This is the snapshot taken by BeginEdit and restored by CancelEdit.
        /// </summary>
        private struct RuleData
        {
            public string title;
            public string description;
            public bool isEnabled;
            public RuleConditions conditions;
            public RuleActions actions;
        }

        #endregion

        #region Fields
        /// <summary>
        /// A new id is generated for each instance, including clones. Deserialization can overwrite
        /// it through the Id setter.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private string _title;
        private string _description;
        private Boolean _enabled;
        private RuleConditions _conditions;
        private RuleActions _actions;
        private RulesSet _rulesSet;

        /// <summary>
        /// _ruleModified and _modificationAccepted are not restored when an instance is read back
        /// from storage, so subscribers must attach again.
        /// </summary>
        [NonSerialized]
        private EventHandler _ruleModified;
        [NonSerialized]
        private EventHandler _modificationAccepted;

        private RuleData _ruleData;
        private bool _inEdit;
        private Boolean _modified;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Rule"/> class with empty 
        /// title and description.
        /// </summary>
        public Rule()
            : this(String.Empty, String.Empty, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Rule"/> class with
        /// given <paramref name="title"/> and empty description.
        /// </summary>
        /// <param name="title">Title.</param>
        public Rule(string title)
            : this(title, String.Empty, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Rule"/> class with the given 
        /// <paramref name="title"/> and <paramref name="description"/>.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="description">Description.</param>
        public Rule(string title, string description)
            : this(title, description, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Rule"/> class with given 
        /// <paramref name="title"/>, <paramref name="description"/> and an indicator 
        /// of whether the rule <paramref name="isEnabled"/>.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="description">Description.</param>
        /// <param name="isEnabled">
        /// <c>true</c> if rule is enabled; otherwise, <c>false</c>.
        /// </param>
        public Rule(string title, string description, bool isEnabled)
        {
            this._title = title;
            this._description = description;
            this._enabled = isEnabled;
            this._conditions = new RuleConditions(this);
            this._actions = new RuleActions(this);

            _conditions.ConditionAdded += cndtns_ConditionModified;
            _conditions.ConditionModified += cndtns_ConditionModified;
            _conditions.ConditionRemoved += cndtns_ConditionModified;

            _actions.ActionAdded += actns_ActionModified;
            _actions.ActionModified += actns_ActionModified;
            _actions.ActionRemoved += actns_ActionModified;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        [DataMember(Order = 0)]
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title == value)
                    return;

                _title = value;

                if (_inEdit)
                    _modified = true;
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [DataMember(Order = 1)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description == value)
                    return;

                _description = value;

                if (_inEdit)
                    _modified = true;
            }
        }

        /// <summary>
        /// Gets or sets the conditions.
        /// </summary>
        /// <value>The conditions.</value>
        [DataMember(Order = 2)]
        public RuleConditions Conditions
        {
            get
            {
                return _conditions;
            }
            private set
            {
                if (null != _conditions)
                {
                    _conditions.ConditionModified -= cndtns_ConditionModified;
                    _conditions.ConditionAdded -= cndtns_ConditionModified;
                    _conditions.ConditionRemoved -= cndtns_ConditionModified;
                }

                // The incoming collection is never kept. Its items are copied into a new
                // collection owned by this rule, and the handlers are moved from the old
                // collection to the new one so that events are not raised twice. If value is null,
                // the foreach throws, and it does so after the old handlers have already been
                // detached.
                _conditions = new RuleConditions(this);

                foreach (var cond in value)
                    _conditions.Add(cond);

                _conditions.ConditionModified += cndtns_ConditionModified; ;
                _conditions.ConditionAdded += cndtns_ConditionModified;
                _conditions.ConditionRemoved += cndtns_ConditionModified;

                if (_inEdit)
                    _modified = true;
            }
        }

        /// <summary>
        /// Gets or sets the rule actions.
        /// </summary>
        /// <value>The actions.</value>
        [DataMember(Order = 3)]
        public RuleActions Actions
        {
            get
            {
                return _actions;
            }
            private set
            {
                if (null != _actions)
                {
                    _actions.ActionModified -= actns_ActionModified;
                    _actions.ActionAdded -= actns_ActionModified;
                    _actions.ActionRemoved -= actns_ActionModified;
                }

                // This has the same copy-and-rewire rule as the Conditions setter: the old
                // handlers are detached first, the items are copied into a new RuleActions owned
                // by this rule, and the handlers are then attached to it.
                _actions = new RuleActions(this);

                foreach (var act in value)
                {
                    _actions.Add(act);
                }

                _actions.ActionModified += actns_ActionModified;
                _actions.ActionAdded += actns_ActionModified;
                _actions.ActionRemoved += actns_ActionModified;

                if (_inEdit)
                    _modified = true;
            }
        }

        /// <summary>
        /// Every add, change or remove of a condition marks the rule as modified during an edit. It
        /// also raises RuleModified straight away, even inside an edit, whereas property edits only
        /// raise it at EndEdit.
        /// </summary>
        private void cndtns_ConditionModified(object sender, RuleConditionEventArgs e)
        {
            if (_inEdit)
                _modified = true;

            if (_ruleModified != null)
                _ruleModified(this, EventArgs.Empty);
        }

        private void actns_ActionModified(object sender, RuleActionEventArgs e)
        {
            if (_inEdit)
                _modified = true;

            if (_ruleModified != null)
                _ruleModified(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets a value indicating whether rule is enabled.
        /// </summary>
        /// <value><c>true</c> if rule is enabled; otherwise, <c>false</c>.</value>
        [DataMember(Order = 4, IsRequired = false)]
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled == value)
                    return;

                _enabled = value;

                if (_inEdit)
                    _modified = true;
            }
        }

        /// <summary>
        /// Gets or sets the rule id.
        /// </summary>
        /// <value>The id.</value>
        [DataMember(Order = 5, IsRequired = false)]
        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id == value)
                    return;

                // An empty Guid is never stored. It is replaced with a fresh one, so a rule always
                // has a non-empty Id.
                if (Guid.Empty.Equals(value))
                    _id = Guid.NewGuid();
                else
                    _id = value;

                if (_inEdit)
                    _modified = true;
            }
        }

        /// <summary>
        /// Gets or sets the set to which the rule is bound.
        /// </summary>
        /// <value>The set to which rule is bound.</value>
        public RulesSet RulesSet
        {
            get
            {
                return _rulesSet;
            }
            set
            {
                if (_rulesSet == value)
                    return;

                _rulesSet = value;

                if (_inEdit)
                    _modified = true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether rule is complete, that is rule has at
        /// least one action, each condition in the rule is complete, and each action
        /// in the rule is complete.
        /// </summary>
        /// <value><c>true</c> if rule is complete; otherwise, <c>false</c>.</value>
        public bool IsComplete
        {
            get
            {
                // A rule with no actions is never complete. A rule with no conditions can still be
                // complete, and in that case Execute runs its actions.
                if (_actions.Count == 0)
                    return false;

                foreach (RuleCondition cond in _conditions)
                    if (!cond.IsComplete)
                        return false;

                foreach (RuleAction act in _actions)
                    if (!act.IsComplete)
                        return false;

                return true;
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Occurs when rule is modified (changed).
        /// </summary>
        public event EventHandler RuleModified
        {
            add
            {
                // подписка на событие в потокобезопасном стиле
                for (;;)
                {
                    // The lock-free subscribe works like this. The handler is read, the combined
                    // delegate is built, and it is swapped in only if the field has not changed
                    // since the read. Otherwise the loop retries, so a concurrent add or remove is
                    // never lost.
                    EventHandler oldHandler = _ruleModified;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                    if (Interlocked.CompareExchange(ref _ruleModified, newHandler, oldHandler) == oldHandler)
                        break;
                }
            }
            remove
            {
                // отписка от события в потокобезопасном стиле
                for (;;)
                {
                    EventHandler oldHandler = _ruleModified;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                    if (Interlocked.CompareExchange(ref _ruleModified, newHandler, oldHandler) == oldHandler)
                        break;
                }
            }
        }

        /// <summary>
        /// Occurs when rule's modification is accepted.
        /// </summary>
        public event EventHandler RuleModificationAccepted
        {
            add
            {
                // подписка на событие в потокобезопасном стиле
                for (;;)
                {
                    EventHandler oldHandler = _modificationAccepted;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                    if (Interlocked.CompareExchange(ref _modificationAccepted, newHandler, oldHandler) == oldHandler)
                        break;
                }
            }
            remove
            {
                // отписка от события в потокобезопасном стиле
                for (;;)
                {
                    EventHandler oldHandler = _modificationAccepted;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
                    if (Interlocked.CompareExchange(ref _modificationAccepted, newHandler, oldHandler) == oldHandler)
                        break;
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="RuleModified"/> event.
        /// </summary>
        protected void RaiseModified()
        {
            // The delegate is copied into a local so that an unsubscribe on another thread between
            // the null check and the call cannot cause a null invocation.
            EventHandler handler = _ruleModified;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="RuleModificationAccepted"/> event.
        /// </summary>
        protected void RaiseModificationAccepted()
        {
            EventHandler handler = _modificationAccepted;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Executes the rule by checking each condition of the rule for correctness
        /// and executing the actions if and only if all conditions are correct 
        /// (checked).
        /// </summary>
        /// <param name="args">Arguments.</param>
        /// <returns>
        /// <c>true</c> if all conditions are correct (checked); otherwise, <c>false</c>.
        /// </returns>
        public bool Execute(params object[] args)
        {
            // Conditions are evaluated against the same args that are then handed to the actions.
            // Actions run only when EvaluateAll reports true, and the return value reports that
            // outcome and not whether the actions succeeded.
            if (_conditions.EvaluateAll(args))
            {
                _actions.Execute(args);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts the changes made to the rule.
        /// </summary>
        public void EditingAccepted()
        {
            // This only raises the event while an edit is still open. Calling it after EndEdit or
            // CancelEdit does nothing, because both of them clear _inEdit.
            if (_inEdit && _modified)
                RaiseModificationAccepted();
        }

        #region IEditableObject Members
        /// <summary>
        /// Begins an edit on an object.
        /// </summary>
        public void BeginEdit()
        {
            if (!_inEdit)
            {
                // The snapshot is taken only on the first BeginEdit. Nested calls keep the
                // original snapshot, so a later CancelEdit restores the state from before the
                // outermost edit.
                _ruleData = new RuleData();
                _ruleData.title = _title;
                _ruleData.description = _description;
                // The lists are cloned so that edits made to the live collections during the edit
                // cannot reach the snapshot that CancelEdit restores from.
                _ruleData.conditions = (RuleConditions)_conditions.Clone();
                _ruleData.actions = (RuleActions)_actions.Clone();
                _ruleData.isEnabled = _enabled;

                // Reset on every new edit, so _modified only reflects changes made since this
                // BeginEdit.
                _modified = false;

                _inEdit = true;
            }
        }

        /// <summary>
        /// Discards changes since the last <c>BeginEdit</c> call.
        /// </summary>
        public void CancelEdit()
        {
            // Calling this outside an edit, or calling it twice, does nothing. The Id and RulesSet
            // are not part of the snapshot, so changes to them made during the edit stay in place.
            if (_inEdit)
            {
                _title = _ruleData.title;
                _description = _ruleData.description;
                // This goes through the private setters so that the snapshot lists are copied into
                // fresh collections and the change handlers are re-attached to them. Assigning the
                // fields directly would leave the rule without modification notifications. _inEdit
                // is still true here, so the setters set _modified, and it is reset further down.
                Conditions = _ruleData.conditions;
                Actions = _ruleData.actions;
                _enabled = _ruleData.isEnabled;

                _inEdit = false;

                // This must come after the Conditions and Actions assignments, because those
                // setters mark the rule as modified while the edit is still open.
                _modified = false;
            }
        }

        /// <summary>
        /// Pushes changes since the last <c>BeginEdit</c> or <c>IBindingList.AddNew</c> 
        /// call into the underlying object.
        /// </summary>
        public void EndEdit()
        {
            if (_inEdit)
            {
                // The snapshot lists are released, and RuleModified is raised once, after _inEdit
                // is cleared, and only if something changed during the edit.
                _ruleData.conditions = null;
                _ruleData.actions = null;
                _ruleData = new RuleData();
                _inEdit = false;

                if (_modified)
                    RaiseModified();
            }
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // The clone gets a new Id, no RulesSet, and no subscribers. Actions and conditions are
            // cloned one by one, so the copy shares no items with this rule.
            Rule newRule = new Rule(_title, _description, _enabled);

            foreach (RuleAction act in _actions)
                newRule.Actions.Add((RuleAction)act.Clone());

            foreach (RuleCondition cond in _conditions)
                newRule.Conditions.Add((RuleCondition)cond.Clone());

            return newRule;
        }

        #endregion

        /// <summary>
        /// Заменяет идентификаторы проектов всех задач правил.
        /// </summary>
        /// <param name="idsMap">Старый идентификатор проекта - связанный с ним новый идентификатор проекта.</param>
        internal void ReplaceProjectIds(Dictionary<Guid, Guid> idsMap)
        {
            // Only actions are affected. Conditions are not passed the map.
            foreach (var action in Actions)
            {
                action.ReplaceProjectIDs(idsMap);
            }
        }

        #endregion
    }
}
