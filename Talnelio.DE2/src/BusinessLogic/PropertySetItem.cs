using System;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Used for grouping properties within the mapping structure. 
	/// <remarks>ONLY one level of these are permitted, and only properties can be added</remarks>
	/// </summary>
	public class PropertySetItem : CompositeInfoItem, IRootCompositeInfoItem
	{
		private readonly InfoItemPropertySet _propertySet;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertySetItem"/> class.
		/// </summary>
		/// <param name="infoStore">The info store.</param>
		/// <param name="propertySet">The property set.</param>
		public PropertySetItem(PropertiesInfoStore infoStore, InfoItemPropertySet propertySet)
			: 
			base(infoStore, null, propertySet.Name)
		{
			if (propertySet == null)
			{
				// The exception's parameter name comes from PropertySetModifiedIndication rather
				// than the literal "propertySet".
				throw new ArgumentNullException(PropertySetModifiedIndication);
			}
			_propertySet = propertySet;

			SetUrl(propertySet.Name);
		}

		/// <summary>
		/// Determines whether this instance can add the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can add the specified item; otherwise, <c>false</c>.
		/// </returns>
		protected override bool CanAdd(InfoItem item)
		{
			// Only items from this set's own info store can be added, which keeps children in the
			// same store.
			return base.CanAdd(item) && (item.InfoStore == InfoStore);
		}

		/// <summary>
		/// Determines whether the type is a valid for these children
		/// </summary>
		/// <param name="type"></param>
		/// <returns>Result</returns>
		protected override bool IsValidChildItemTypes(Type type)
		{
			// Only PropertyItem children are accepted, which keeps the set one level deep.
			return type == typeof(PropertyItem);
		}

		#region Url/Name calculations

		/// <summary>
		/// Calculates the internal name based on the Url
		/// </summary>
		protected override void CalcNameByUrl()
		{
			// Name and url are kept identical for sets, and each is copied from the other.
			_name = _url;
		}

		/// <summary>
		/// Calculates the Url based on the internal name.
		/// </summary>
		protected override void CalcUrlByName()
		{
			_url = _name;
		}

		#endregion

		#region Item public methods

		/// <summary>
		/// Gets the info item property set.
		/// </summary>
		/// <value>The info item property set.</value>
		public InfoItemPropertySet BaseInfoItemPropertySet
		{
			get { return _propertySet; }
		}

		/// <summary>
		/// Gets the <see cref="Talnelio.DE2.BusinessLogic.PropertyItem"/> with the specified info item property.
		/// </summary>
		/// <value></value>
		public PropertyItem this[InfoItemProperty property]
		{
			get
			{
				// A property from another set returns null without searching; a lookup in this set
				// also returns null when no child matches.
				if (property.InfoItemPropertySet == BaseInfoItemPropertySet)
				{
					foreach (PropertyItem pi in this)
					{
						if (pi.InfoItemProperty == property)
						{
							return pi;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Defaults the changed.
		/// </summary>
		public void DefaultChanged()
		{
			RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "defaultPropertySet"));
		}

		/// <summary>
		/// Gets a reference to the parent InfoStore (properties info store parent) 
		/// </summary>
		public InfoStore BaseInfoStore
		{
			get { return ((PropertiesInfoStore)_infoStore).BaseInfoStore; }
		}

		/// <summary>
		/// Determines whether this instance can accept copy of item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can accept copy of item; otherwise, <c>false</c>.
		/// </returns>
		public override bool CanAcceptCopyOfItem(InfoItem item)
		{
			// A copy is refused when the store allows no modifications, when the item is not a
			// PropertyItem, or when the set is read-only.
			return _infoStore.AllowsModifications && item is PropertyItem && !_propertySet.ReadOnly;
		}

		#endregion
	}
}
