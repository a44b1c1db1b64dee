/*
 * Implements a deployment rule condition that counts how many levels lie between an item and the
 * nearest ancestor of a configured type. The condition holds when that count is at least the
 * configured depth. ConcreteEvaluate first climbs through the deployment options of the item's
 * ancestors, checking each one's target type. When no match is found there, it climbs the Parent
 * chain of options.Target. The two IsOfCorrectType overloads decide what counts as a match. The
 * depth and type are serialized through Depth and ParentTypeName, and BeginEdit, EndEdit and
 * CancelEdit keep a snapshot so an edit can be rolled back.
 */
using System;
using System.Runtime.Serialization;

using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.Common;
using Talnelio.DE2.SPS2003;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
    #region Conditions

    [DataContract(Name = "AtDepthLevelFromParent", Namespace = "DRE")]
    [RulePartUsageAttribute(MaxInstances = 1)]
    [RuleEditorAttribute("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.AtDepthLevelFromParentEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    public class AtDepthLevelFromParent : DeploymentCondition
    {
        /// <summary>
        /// Minimum number of levels required between the evaluated item and the matching ancestor;
        /// a value of 0 or less makes IsComplete false.
        /// </summary>
        int _depth;
        /// <summary>
        /// Ancestor type to look for; subclasses also match, and SPS2003List additionally matches
        /// any item that is an SPS2003BaseList.
        /// </summary>
        Type _parentType;

        /// <summary>
        /// Snapshot of _depth and _parentType taken by BeginEdit and restored by CancelEdit; it is
        /// meaningful only while _inEdit is true.
        /// </summary>
        Data _data;
        bool _inEdit;

        public AtDepthLevelFromParent(int depth, Type parentType)
        {
            _depth = depth;
            _parentType = parentType;
        }

        [DataMember(Name = "ParentType")]
        internal string ParentTypeName
        {
            // The data contract carries the type's display name as a string rather than a Type,
            // and Utils converts in both directions.
            get { return DE2.SPS2003.DeploymentRuleEngine.Utils.GetTypeDisplayName(_parentType); }
            set
            {
                Type newType = DE2.SPS2003.DeploymentRuleEngine.Utils.GetTypeFromDisplayName(value);
                if (newType == _parentType)
                {
                    return;
                }

                _parentType = newType;
            }
        }

        [DataMember(Name = "Depth")]
        internal int Depth
        {
            get { return _depth; }
            set
            {
                if (value == _depth)
                {
                    return;
                }

                _depth = value;
            }
        }

        /// <summary>
        /// Depth starts at 1, so a match on the immediate parent counts as one level. Example: with
        /// _depth 2, if the parent's options target the configured type, the loop stops at depth 1
        /// and the result is false; if the first match is the grandparent's options, depth is 2 and
        /// the result is true.
        /// </summary>
        protected override bool ConcreteEvaluate(DE2.SPS2003.DeployItemsOptions options, InfoItem item)
        {
            int depth = 1;

			// With no parent, or no deployment options recorded for the parent, there is nothing
			// to walk on the options side, so counting starts at options.Target and climbs its
			// Parent chain.
			if (item.Parent == null || options[item.Parent] == null)
            {
                for (InfoItem currentItem = options.Target; currentItem != null; currentItem = currentItem.Parent)
                {
                    if (IsOfCorrectType(currentItem))
                    {
                        break;
                    }
                    depth++;
                }
            }
            else
            {
                CompositeInfoItem parent = item.Parent;
                CompositeDeploymentOptions parentOptions = options[parent];
                // Each ancestor whose options do not match adds one and moves up a level; the loop
                // ends on a match or at an ancestor without options.
                while (parentOptions != null)
                {
                    if (IsOfCorrectType(parentOptions.TargetType))
                    {
                        break;
                    }
                    depth++;
                    parent = parent.Parent;
                    parentOptions = options[parent];
                }

				// No matching options were found among the ancestors, so counting continues from
				// options.Target upward, adding to the levels already counted instead of
				// restarting at 1.
				if (parentOptions == null)
				{
					for (InfoItem currentItem = options.Target; currentItem != null; currentItem = currentItem.Parent)
					{
						if (IsOfCorrectType(currentItem))
						{
							break;
						}
						depth++;
					}
				}

            }

            // When nothing matches anywhere, depth ends one above the number of items walked, so a
            // small configured depth can still succeed.
            if (_depth > depth)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the runtime type first; the extra rule lets a condition configured for
        /// SPS2003List also accept any SPS2003BaseList item.
        /// </summary>
        private bool IsOfCorrectType(InfoItem item)
        {
            Type type = item.GetType();

            if (IsOfCorrectType(type))
            {
                return true;
            }

            if (_parentType == typeof(DE2.SPS2003.SPS2003List) )
            {
                if ( item is DE2.SPS2003.SPS2003BaseList)
                {
                    return true;                
                }
            }

            return false;
        }
        /// <summary>
        /// Accepts the exact type or any subclass; _parentType must be non-null here, because
        /// Type.IsSubclassOf throws ArgumentNullException for a null argument, and IsComplete
        /// reports false in that state.
        /// </summary>
        private bool  IsOfCorrectType(Type type)
        {
            if (type == _parentType || type.IsSubclassOf(_parentType))
            {
                return true;
            }

            return false;
        }

        #region Overriden public Properties (3)

        public override bool IsComplete
        {
			get { return _parentType != null && _depth > 0; }
        }

        /// <summary>
        /// Returns a new instance on each call, with depth 0 and no type, so it is incomplete until
        /// both are set.
        /// </summary>
        public static new AtDepthLevelFromParent Default
        {
            get { return new AtDepthLevelFromParent(0, null); }
        }

        public override double Priority
        {
            get { return 0; }
        }

        #endregion

        #region Overriden public Methods [implementing ISupportEditting] (3)

        /// <summary>
        /// Repeated BeginEdit calls while an edit is open keep the first snapshot.
        /// </summary>
        public override void BeginEdit()
        {
            if (!_inEdit)
            {
                _data = default(Data);
                _data.depth = _depth;
                _data.parentType = _parentType;
                _inEdit = true;
            }
        }

        /// <summary>
        /// Commits by discarding the snapshot; listeners are notified only when an edit was open.
        /// </summary>
        public override void EndEdit()
        {
            if (_inEdit)
            {
                _data = default(Data);
                _inEdit = false;
                RaiseConditionModified();
            }
        }

        /// <summary>
        /// Restores both fields from the snapshot before notifying, so listeners see the pre-edit
        /// values.
        /// </summary>
        public override void CancelEdit()
        {
            if (_inEdit)
            {
                _depth = _data.depth;
                _parentType = _data.parentType;

                _data = default(Data);
                _inEdit = false;
                RaiseConditionModified();
            }
        }

        #endregion
        struct Data
        {
            internal Type parentType;
            internal int depth;
        }
    }

    #endregion
}
