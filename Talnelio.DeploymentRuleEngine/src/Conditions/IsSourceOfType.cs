/*
 * A deployment rule condition that matches a composite item whose runtime type equals the
 * configured Type or derives from it. When the configured type is SPS2003List, it also accepts the
 * types that Utils.IsListType reports. The Type itself is not serialized; the string member
 * TypeName is written in its place. BeginEdit records the type so that CancelEdit can restore it,
 * and EndEdit drops the record. Both EndEdit and CancelEdit raise ConditionModified.
 */
using System;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine;

using T = Talnelio.DE2.SPS2003.DeploymentRuleEngine.Utils;
namespace Talnelio.DeploymentRuleEngine.Conditions
{
    [RuleEditorAttribute(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsSourceOfTypeEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
    [DataContract(Name = "IsSourceOfType", Namespace = "DRE")]
    [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.Site)]
    [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.List)]
    [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.Item)]
    [RulePartUsage(MaxInstances = 1)]
    public class IsSourceOfType : DeploymentCondition
    {
        /// <summary>
        /// Null only when constructed that way, as Default does; IsComplete then reports the
        /// condition as incomplete.
        /// </summary>
        private Type _type;

        private Data _data;
        private bool _inEdit;

        public
            IsSourceOfType(Type type)
        {
            _type = type;
        }

        /// <summary>
        /// DataMember lets the data contract serializer write this internal property, standing in
        /// for the non-serializable _type.
        /// </summary>
        [DataMember(Name = "Type")]
        internal string TypeName
        {
            get { return T.GetTypeDisplayName(_type); }
            set {
                // Leaves _type untouched when the string resolves to the type already held.
                if (T.GetTypeFromDisplayName(value) == _type)
                    return;
                _type = T.GetTypeFromDisplayName(value);
            }
        }

        protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
        {
            // A null or non-composite item yields null here and does not match.
            CompositeInfoItem cItem = item as CompositeInfoItem;
            if (cItem == null) return false;
            // Requires _type to be set, as IsComplete demands, because IsSubclassOf rejects a null
            // argument. For example, with _type SPS2003Folder, a folder instance or an instance of
            // any of its subclasses matches.
            if (cItem.GetType() == _type || cItem.GetType().IsSubclassOf(_type))
                return true;

            // An extra path for lists: list types accepted by Utils.IsListType count as
            // SPS2003List even when they do not derive from it.
            if ((_type == typeof(SPS2003List)) && (Utils.IsListType(cItem.GetType())))
            {
                return true;
            }
            
            return false;
        }

        #region IComparisonRulePart Members

        /// <summary>
        /// Defines if the rule is complete
        /// </summary>
        public override bool IsComplete
        {
            get
            {
                return _type != null;
            }
        }

        /// <summary>
        /// Gets a default instance
        /// </summary>
        public static IsSourceOfType Default
        {
            get { return new IsSourceOfType(null); }
        }
        #endregion

        #region ISimpleRulePart Members

        public override double Priority
        {
            get
            {
                return 100;
            }
        }

        #endregion

        #region IRulePart Members

        public override void BeginEdit()
        {
            if (!_inEdit)
            {
                _data = new Data();
                // A Type reference is enough here; CancelEdit only reassigns it.
                _data.type = _type;

                _inEdit = true;
            }
        }

        public override void EndEdit()
        {
            if (_inEdit)
            {
                _data = new Data();
                _inEdit = false;

                RaiseConditionModified();
            }
        }

        public override void CancelEdit()
        {
            if (_inEdit)
            {
                _type = _data.type;
                _data = new Data();
                _inEdit = false;

                RaiseConditionModified();
            }
        }

        #endregion

        #region Nested Classes
        private struct Data
        {
            internal Type type;
        }
        #endregion
    }
}
