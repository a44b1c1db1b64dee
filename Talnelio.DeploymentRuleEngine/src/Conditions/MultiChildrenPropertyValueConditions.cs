/*
 * Defines two rule conditions, evaluated on a container item, that gather the values one named
 * property takes across its children and compare them with a configured list of allowed values.
 * AllChildrenPropertyValue succeeds only when every distinct collected value equals some allowed
 * value, and AnyChildrenPropertyValue succeeds when at least one does. Each collects values with a
 * breadth-first walk over a queue that skips broken and filtered items and can descend into
 * sub-containers. The walk caches the last resolved property, so the lookup by display name runs
 * only on a miss. Matching converts each child value to the allowed value's type with
 * Convert.ChangeType before calling Equals, and each class keeps an edit snapshot in a private
 * Data struct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Talnelio.DE2.BusinessLogic;
using System.Globalization;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.SPS2003;

namespace Talnelio.DeploymentRuleEngine.Conditions
{
	[DataContract(Name = "AllChildrenPropertyValue", Namespace = "DRE")]
	[RuleEditorAttribute("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.AllChildrenPropertyValueEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
	public class AllChildrenPropertyValue : DeploymentCondition
	{
		#region Fields (4)

		/// <summary>
		/// Allowed values; this is never null after construction, because a null values array
		/// yields an empty list.
		/// </summary>
		ValuesList _values;
		string _propertyDisplayName;

		/// <summary>
		/// Snapshot of values, property name and flags, held from BeginEdit until EndEdit or
		/// CancelEdit.
		/// </summary>
		Data _data;
		bool _inEdit;

		#endregion Fields

		#region Constructors (1)

		public AllChildrenPropertyValue(string propertyDisplayName, AllChildrenPropertyValueFlags flags, params object[] values)
		{
			_propertyDisplayName = propertyDisplayName;
			// Flags is set through its auto-property, so the bool properties below read these same
			// bits.
			Flags = flags;
			if (values != null)
			{
				_values = new ValuesList(values);
			}
			else
			{
				_values = new ValuesList(0);
			}
		}

		#endregion Constructors

		#region Methods (3)

		// Protected Methods (1) 

		protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
		{
			// Only composite items can be evaluated; any other item throws
			// InvalidOperationException instead of returning false.
			var container = item as CompositeInfoItem;
			if (container == null)
			{
				throw new InvalidOperationException("Cannot evaluate condition: Item is a non-composite item.");
			}

			// An item with no children at all is decided by AcceptEmptyContainers alone, before
			// any property is read.
			if (container.Children.Count == 0)
			{
				return AcceptEmptyContainers;
			}

			var childrenPropertyValues = GetListOfValues(container.Children);

			// Children can exist yet yield no values: they may all be broken, filtered, deployed
			// while IgnoreDeployedItems is set, folders without ConsiderFolders, or lacking the
			// property.
			if (!childrenPropertyValues.Any() && _values.Count > 0)
			{
				// У папки нет файлов, удовлетворяющих условию.
				return false;
			}
			else if (childrenPropertyValues.Count() > _values.Count)
			{
				// Collected values are distinct, so having more of them than allowed values is
				// rejected before any conversion. Example: allowed {A, B} and children carrying A,
				// B and C give 3 > 2, so the result is false.
				return false;
			}

			return AllValuesInList(childrenPropertyValues);
		}

		// Private Methods (2) 

		private bool AllValuesInList(IEnumerable<object> childrenValues)
		{
			// Every collected value must match at least one allowed value, and the first unmatched
			// value ends the check with false; an empty sequence returns true.
			foreach (object childValue in childrenValues)
			{
				bool containValue = false;
				foreach (object val in _values)
				{
					// The child value is converted to the allowed value's type under the current
					// culture, so a child string "5" equals an allowed int 5. A value that cannot
					// be converted makes ChangeType throw out of the evaluation.
					if (Convert.ChangeType(childValue, val.GetType(), CultureInfo.CurrentCulture).Equals(val))
					{
						containValue = true;
						break;
					}
				}

				if (!containValue)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Works breadth-first: the queue starts with the direct children, and sub-containers'
		/// children are appended when Recursive is set. The result is a HashSet, so a repeated
		/// value counts once.
		/// </summary>
		private IEnumerable<object> GetListOfValues(IEnumerable<InfoItem> items)
		{
			var values = new HashSet<object>();

			Queue<InfoItem> queueOfItems = new Queue<InfoItem>(items);
			// Property resolved for an earlier item and reused for the next, so items sharing a
			// property set skip the lookup by display name.
			InfoItemProperty property = null;
			while (queueOfItems.Count > 0)
			{
				InfoItem curItem = queueOfItems.Dequeue();
				
				object curValue = null;

				// Broken and filtered items contribute nothing, and because they are skipped
				// before the composite check, their children are never visited.
				if (curItem.IsBroken || curItem.IsFiltered)
				{
					continue;
				}

				// An item with at least one deploy target counts as deployed and is left out when
				// IgnoreDeployedItems is set.
				if (IgnoreDeployedItems &&
					curItem.DeployTargets != null &&
					curItem.DeployTargets.Count > 0)
				{
					continue;
				}

				if (curItem is CompositeInfoItem)
				{
					if (Recursive)
					{
						foreach (InfoItem child in (CompositeInfoItem)curItem)
						{
							// Nested children are screened here too, deleted ones included, before
							// they reach the queue.
							if (child.IsDeleted || child.IsBroken || child.IsFiltered)
							{
								continue;
							}

							if (IgnoreDeployedItems &&
								child.DeployTargets != null &&
								child.DeployTargets.Count > 0)
							{
								continue;
							}

							queueOfItems.Enqueue(child);
						}
					}

					// Without ConsiderFolders a subfolder contributes no value of its own.
					if (!ConsiderFolders)
					{
						continue;
					}
				}

				// Tries the cached property first; an exception while reading is swallowed and
				// treated as no value.
				if (property != null)
				{
					try
					{
						curValue = curItem.Properties[property];
					}
					catch
					{
					}
				}

				// On a miss the property is looked up again in this item's own property set and
				// replaces the cache, possibly with null when the item has no such property.
				if (curValue == null)
				{
					property = curItem.PropertySet.GetPropertyByDisplayName(_propertyDisplayName);

					try
					{
						if (property != null)
						{
							curValue = curItem.Properties[property];
						}
					}
					catch
					{
					}
				}

				if (curValue != null && !values.Contains(curValue))
				{
					values.Add(curValue);
				}
			}

			return values;
		}

		#endregion Methods

		// Public Properties (7)

		/// <summary>
		/// Получает или задает параметры условия.
		/// </summary>
		/// <value>
		/// Свойство <see cref="Flags"/> определяет параметры.
		/// </value>
		[DataMember(Name = "Flags")]
		public AllChildrenPropertyValueFlags Flags { get; set; }

		/// <summary>
		/// Получает или задает параметры условия.
		/// </summary>
		/// <value>
		/// @AcceptEmptyContainers.
		/// </value>
		[DataMember(Name="AcceptEmptyContainers", IsRequired=false)]
		public bool AcceptEmptyContainers
		{
			// AcceptEmptyContainers, IgnoreDeployedItems, Recursive and ConsiderFolders each
			// expose one bit of Flags: the getter tests the bit, and the setter sets or clears it
			// without touching the others.
			get { return (Flags & AllChildrenPropertyValueFlags.AcceptEmptyContainers) == AllChildrenPropertyValueFlags.AcceptEmptyContainers; }

			set
			{
				if (value)
				{
					Flags |= AllChildrenPropertyValueFlags.AcceptEmptyContainers;
				}
				else
				{
					Flags &= ~AllChildrenPropertyValueFlags.AcceptEmptyContainers;
				}
			}
		}

		/// <summary>
		/// Получает или задает параметры условия.
		/// </summary>
		/// <value>
		/// @IgnoreDeployedItems.
		/// </value>
		[DataMember(Name = "IgnoreDeployedItems", IsRequired = false)]
		public bool IgnoreDeployedItems
		{
			get { return (Flags & AllChildrenPropertyValueFlags.IgnoreDeployedItems) == AllChildrenPropertyValueFlags.IgnoreDeployedItems; }

			set
			{
				if (value)
				{
					Flags |= AllChildrenPropertyValueFlags.IgnoreDeployedItems;
				}
				else
				{
					Flags &= ~AllChildrenPropertyValueFlags.IgnoreDeployedItems;
				}
			}
		}

		/// <summary>
		/// Получает или задает параметры условия.
		/// </summary>
		/// <value>
		/// @Recursive.
		/// </value>
		[DataMember(Name = "Recursive", IsRequired = false)]
		public bool Recursive
		{
			get { return (Flags & AllChildrenPropertyValueFlags.LookRecursive) == AllChildrenPropertyValueFlags.LookRecursive; }

			set
			{
				if (value)
				{
					Flags |= AllChildrenPropertyValueFlags.LookRecursive;
				}
				else
				{
					Flags &= ~AllChildrenPropertyValueFlags.LookRecursive;
				}
			}
		}

		/// <summary>
		/// Получает или задает параметры условия.
		/// </summary>
		/// <value>
		/// @ConsiderFolders.
		/// </value>
		[DataMember(Name = "ConsiderFolders", IsRequired = false)]
		public bool ConsiderFolders
		{
			get { return (Flags & AllChildrenPropertyValueFlags.ConsiderFolders) == AllChildrenPropertyValueFlags.ConsiderFolders; }

			set
			{
				if (value)
				{
					Flags |= AllChildrenPropertyValueFlags.ConsiderFolders;
				}
				else
				{
					Flags &= ~AllChildrenPropertyValueFlags.ConsiderFolders;
				}
			}
		}

		/// <summary>
		/// The getter hands out the live list, so changes made through it alter the condition; the
		/// setter wraps the given list in a new ValuesList.
		/// </summary>
		[DataMember(Name = "Values")]
		public List<object> Values
		{
			get { return _values; }
			set { _values = new ValuesList(value); }
		}

		/// <summary>
		/// PropertyDisplayName.
		/// </summary>
		[DataMember]
		public string PropertyDisplayName
		{
			get { return _propertyDisplayName; }
			set { _propertyDisplayName = value; }
		}

		// Public Properties [Override] (3)

		public override bool IsComplete
		{
			// Complete only with a property name and at least one allowed value.
			get { return _propertyDisplayName != null && _values != null && _values.Count > 0; }
		}

		/// <summary>
		/// Default has no property name, no flags and an empty value list, so it starts incomplete.
		/// </summary>
		public static new AllChildrenPropertyValue Default
		{
			get { return new AllChildrenPropertyValue(null, default(AllChildrenPropertyValueFlags), null); }
		}

		public override double Priority
		{
			get { return 1500; }
		}

		// Public Methods [Implements ISupportEditting] (3)

		public override void BeginEdit()
		{
			// Only the first BeginEdit of an open edit takes a snapshot, storing a new ValuesList
			// built from the current values.
			if (!_inEdit)
			{
				_data = new Data()
				{
					values = new ValuesList(_values),
					propertyDisplayName = _propertyDisplayName,
					flags = this.Flags
				};
				_inEdit = true;
			}
		}

		/// <summary>
		/// Commits by clearing and dropping the snapshot list, then notifies listeners.
		/// </summary>
		public override void EndEdit()
		{
			if (_inEdit)
			{
				if (_data.values != null)
				{
					_data.values.Clear();
				}
				_data.values = null;
				_data = default(Data);
				_inEdit = false;
				RaiseConditionModified();
			}
		}

		public override void CancelEdit()
		{
			if (_inEdit)
			{
				// Restores name, values and flags from the snapshot, rebuilding the values list,
				// then releases the snapshot and notifies.
				_propertyDisplayName = _data.propertyDisplayName;
				_values = new ValuesList(_data.values);
				Flags = _data.flags;

				_data.values.Clear();
				_data.values = null;
				_data = default(Data);
				_inEdit = false;
				RaiseConditionModified();
			}
		}

		#region Classes (1)

		struct Data
		{
			internal ValuesList values;
			internal string propertyDisplayName;
			internal AllChildrenPropertyValueFlags flags;
		}

		#endregion
	}

	/// <summary>
	/// Succeeds when at least one collected child value equals an allowed value. It has no flags:
	/// an empty container always succeeds, deployed items are not excluded, and sub-containers
	/// always contribute their own property value.
	/// </summary>
	[DataContract(Name = "AnyChildrenPropertyValue", Namespace = "DRE")]
	[RuleEditorAttribute("Talnelio.DeploymentRuleEngine.Gui.RulesEditors.AnyChildrenPropertyValueEditor, Talnelio.DeploymentRuleEngine, Culture=neutral, PublicKeyToken=null", "")]
	public class AnyChildrenPropertyValue : DeploymentCondition
	{
		/// <summary>
		/// Whether nested containers are searched; serialized as Recursive.
		/// </summary>
		bool _lookRecursive;
		ValuesList _values;
		string _propertyDisplayName;

		Data _data;
		bool _inEdit;

		public AnyChildrenPropertyValue(string propertyDisplayName, bool lookRecursive, params object[] values)
		{
			_propertyDisplayName = propertyDisplayName;
			if (values != null)
			{
				_values = new ValuesList(values);
			}
			else
			{
				_values = new ValuesList(0);
			}
			_lookRecursive = lookRecursive;
		}

		protected override bool ConcreteEvaluate(DeployItemsOptions options, InfoItem item)
		{
			var container = item as CompositeInfoItem;
			if (container == null)
			{
				throw new InvalidOperationException("Cannot evaluate condition: Item is a non-composite item.");
			}

			// Empty containers succeed unconditionally here.
			if (container.Children.Count == 0)
			{
				return true;
			}

			var childrenPropertyValues = GetListOfValues(container.Children, _propertyDisplayName, _lookRecursive);

			if (childrenPropertyValues.Count == 0 && _values.Count > 0)
			{
				// У папки нет файлов, удовлетворяющих условию.
				return false;
			}

			return AnyValuesInList(childrenPropertyValues);
		}
		
		/// <summary>
		/// Returns true at the first collected value that converts to and equals some allowed
		/// value; an empty sequence or an empty allowed list gives false.
		/// </summary>
		private bool AnyValuesInList(IEnumerable<object> childrenValues)
		{
			foreach (object childValue in childrenValues)
			{
				bool containValue = false;
				foreach (object val in _values)
				{
					if (Convert.ChangeType(childValue, val.GetType(), CultureInfo.CurrentCulture).Equals(val))
					{
						containValue = true;
						break;
					}
				}

				if (containValue)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Static variant that takes the name and recursion flag as arguments; each item's own
		/// value is read before its children are queued.
		/// </summary>
		private static HashSet<object> GetListOfValues(IEnumerable<InfoItem> items, string propertyName, bool recursive)
		{
			var values = new HashSet<object>();

			Queue<InfoItem> queueOfItems = new Queue<InfoItem>(items);
			InfoItemProperty property = null;
			while (queueOfItems.Count > 0)
			{
				InfoItem curItem = queueOfItems.Dequeue();
				object curValue = null;

				if (curItem.IsBroken || curItem.IsFiltered)
				{
					continue;
				}

				// Uses the same lookup as AllChildrenPropertyValue: the cached property first,
				// then a fresh lookup by display name on a miss.
				if (property != null)
				{
					try
					{
						curValue = curItem.Properties[property];
					}
					catch
					{
					}
				}

				if (curValue == null)
				{
					property = curItem.PropertySet.GetPropertyByDisplayName(propertyName);

					try
					{
						if (property != null)
						{
							curValue = curItem.Properties[property];
						}
					}
					catch
					{ 
					}
				}
				
				if (curValue != null)
				{
					values.Add(curValue);
				}

				// Only non-deleted, non-broken, non-filtered children are queued; deployment state
				// plays no part here.
				if (recursive && curItem is CompositeInfoItem)
				{
					foreach (InfoItem child in (CompositeInfoItem)curItem)
					{
						if (child.IsDeleted || child.IsBroken  || child.IsFiltered)
						{
							continue;
						}

						queueOfItems.Enqueue(child);
					}
				}
			}

			return values;
		}
		[DataMember(Name = "Recursive")]
		public bool Recursive
		{
			get { return _lookRecursive; }
			set { _lookRecursive = value; }
		}

		[DataMember(Name = "Values")]
		public List<object> Values
		{
			get { return _values; }
			set { _values = new ValuesList(value); }
		}

		[DataMember]
		public string PropertyDisplayName
		{
			get { return _propertyDisplayName; }
			set { _propertyDisplayName = value; }
		}

		#region Overriden public Properties (3)

		public override bool IsComplete
		{
			get { return _propertyDisplayName != null && _values != null && _values.Count > 0; }
		}

		public static new AnyChildrenPropertyValue Default
		{
			get  { return new AnyChildrenPropertyValue(null, false, null); }
		}

		public override double Priority
		{
			get { return 1500; }
		}

		#endregion

		#region Overriden public Methods [implementing ISupportEditting] (3)

		/// <summary>
		/// A snapshot is taken once per open edit. EndEdit discards it, and CancelEdit restores
		/// name, values and recursion flag from it; each then calls RaiseConditionModified.
		/// </summary>
		public override void BeginEdit()
		{
			if (!_inEdit)
			{
				_data = new Data();
				_data.values = new ValuesList(_values);
				_data.propertyDisplayName = _propertyDisplayName;
				_data.lookRecursive = _lookRecursive;
				_inEdit = true;
			}
		}

		public override void EndEdit()
		{
			if (_inEdit)
			{
				if (_data.values != null)
				{
					_data.values.Clear();
				}
				_data.values = null;
				_data = default(Data);
				_inEdit = false;
				RaiseConditionModified();
			}
		}

		public override void CancelEdit()
		{
			if (_inEdit)
			{
				_propertyDisplayName = _data.propertyDisplayName;
				_values = new ValuesList(_data.values);
				_lookRecursive = _data.lookRecursive;

				_data.values.Clear();
				_data.values = null;
				_data = default(Data);
				_inEdit = false;
				RaiseConditionModified();
			}
		}
		#endregion

		struct Data
		{
			internal ValuesList values;
			internal string propertyDisplayName;
			internal bool lookRecursive;
		}
	}
}
