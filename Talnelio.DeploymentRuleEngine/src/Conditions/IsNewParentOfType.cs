/*
 * Tests whether the object the item will be deployed under is of a configured type or one of its
 * subclasses. ConcreteEvaluate uses the same choice as the parent-value condition: the existing
 * target when the parent has no options, otherwise the parent's planned TargetType. The type is
 * serialized as a display name through TypeName, and its usage attribute limits it to one
 * instance.
 */
using System;
using System.Runtime.Serialization;
using Talnelio.Common;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;


namespace Talnelio.DeploymentRuleEngine.Conditions
{
	[DataContract(Name = "IsNewParentOfType", Namespace = "DRE")]
	[RuleEditor(@"Talnelio.DeploymentRuleEngine.Gui.RulesEditors.IsNewParentOfTypeEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null")]
	[RulePartUsage(MaxInstances = 1)]
	public class IsNewParentOfType : DeploymentCondition
	{
		private Type _type;

		public IsNewParentOfType(Type type)
		{
			_type = type;
		}

		#region Serializable Members
		/// <summary>
		/// Serialized under the name "Type"; the Utils helpers turn the Type into a display name
		/// and back, and assigning the same resolved type is ignored.
		/// </summary>
		[DataMember(Name = "Type")]
		internal string TypeName
		{
			get { return DE2.SPS2003.DeploymentRuleEngine.Utils.GetTypeDisplayName(_type); }
			set
			{
				Type t = DE2.SPS2003.DeploymentRuleEngine.Utils.GetTypeFromDisplayName(value);
				if (t == _type)
					return;
				_type = t;
			}
		}
		#endregion

		protected override bool ConcreteEvaluate(DE2.SPS2003.DeployItemsOptions options, DE2.BusinessLogic.InfoItem item)
		{
			if (item.Parent == null || options[item.Parent] == null)
			{
				// Exact type or subclass of the configured type counts as a match for the existing
				// target.
				if (options.Target.GetType() == _type || options.Target.GetType().IsSubclassOf(_type))
					return true;

				// A configured list type also matches any target derived from the base list type,
				// even when it is not a subclass of the configured class.
				if (_type == typeof(DE2.SPS2003.SPS2003List) && options.Target is DE2.SPS2003.SPS2003BaseList)
					return true;
			}
			else
			{
				DE2.SPS2003.CompositeDeploymentOptions parentOptions = options[item.Parent];

				// A parent without a planned TargetType skips the subclass test and can only match
				// through the list check below.
				if (parentOptions.TargetType != null)
				{
					if (parentOptions.TargetType == _type || parentOptions.TargetType.IsSubclassOf(_type))
						return true;
				}

				// Mirrors the target branch: the list type matches whenever Utils classifies the
				// parent's planned type as a list.
				if (_type == typeof(DE2.SPS2003.SPS2003List) && DE2.SPS2003.DeploymentRuleEngine.Utils.IsListType(parentOptions.TargetType))
					return true;
			}

			return false;
		}

		public override bool IsComplete
		{
			// The only setting is the type, so a null type is the one incomplete state, as
			// produced by Default.
			get { return _type != null; }
		}

		public static IsNewParentOfType Default
		{
			get { return new IsNewParentOfType(null); }
		}

		public override double Priority
		{
			get { return 0; }
		}

		#region Edit-related definitions
		/// <summary>
		/// Data saved at start of edit to be able to rollback changes if the edit will fail.
		/// </summary>
		private struct Data
		{
			internal Type type;
		}

		private Data _data;
		private bool _inEdit;

		/// <summary>
		/// Initiates edit of current condition.
		/// </summary>
		public override void BeginEdit()
		{
			// The snapshot holds only the type; a second BeginEdit keeps the first snapshot.
			if (_inEdit)
				return;
			_data = new Data();
			_data.type = _type;
			_inEdit = true;
		}

		/// <summary>
		/// Persists changes made to the condition.
		/// </summary>
		public override void EndEdit()
		{
			if (!_inEdit)
				return;
			_data = new Data();
			_inEdit = false;
			RaiseConditionModified();
		}

		/// <summary>
		/// Rolls back changes made to the condition.
		/// </summary>
		public override void CancelEdit()
		{
			if (!_inEdit)
				return;
			// Restores the type saved by BeginEdit and raises the modified notification.
			_type = _data.type;
			_data = new Data();
			_inEdit = false;
			RaiseConditionModified();
		}
		#endregion
	}
}
