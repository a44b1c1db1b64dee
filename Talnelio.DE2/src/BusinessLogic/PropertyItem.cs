using System;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Represents an info item property in a column mapping.
	/// </summary>
	public class PropertyItem : InfoItem
	{
		private readonly InfoItemProperty _property;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyItem"/> class.
		/// </summary>
		/// <param name="property">The property.</param>
		/// <param name="propertySetItem">The property set item.</param>
		public PropertyItem(InfoItemProperty property, PropertySetItem propertySetItem)
			: 
			base(propertySetItem, propertySetItem.BaseInfoItemPropertySet.Name + "/" + property.Name, property.Name, false)
		{
			// This check runs after the base call, which has already read property.Name, so a null
			// property fails there before reaching this line.
			if (property == null)
			{
				throw new ArgumentNullException("property");
			}

			_property = property;
			InitializeProperties();
			// The item subscribes to Modified so that its displayed properties are rebuilt
			// whenever the property changes.
			_property.Modified += OnPropertyModified;

			// use url based on property set item name
			SetUrl(propertySetItem.Name + "/" + property.Name);
		}

		/// <summary>
		/// Gets the info item property.
		/// </summary>
		/// <value>The info item property.</value>
		public InfoItemProperty InfoItemProperty
		{
			get { return _property; }
		}

		/// <summary>
		/// Gets the info item property set.
		/// </summary>
		/// <value>The info item property set.</value>
		public InfoItemPropertySet InfoItemPropertySet
		{
			get { return _property.InfoItemPropertySet; }
		}

		/// <summary>
		/// Gets the property set item.
		/// </summary>
		/// <value>The property set item.</value>
		public PropertySetItem PropertySetItem
		{
			// This assumes the item belongs to a PropertiesInfoStore; any other store makes the
			// cast throw InvalidCastException.
			get { return ((PropertiesInfoStore)_infoStore)[InfoItemPropertySet]; }
		}

		/// <summary>
		/// Gets a reference to the parent InfoStore (properties info store parent) 
		/// </summary>
		public InfoStore BaseInfoStore
		{
			get { return ((PropertiesInfoStore)_infoStore).BaseInfoStore; }
		}

		#region InfoItem overrides

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public override string DisplayName
		{
			get
			{
				try
				{
					// _property is readonly and assigned in the constructor, so it is null here
					// only when DisplayName is called by base-class code during construction.
					if (_property == null)
					{
						System.Threading.Thread.Sleep(10);
						if (_property == null)
						{
							throw new InvalidOperationException("DisplayName");
						}
					}
					return _property.DisplayName;
				}
				catch (Exception error)
				{
					throw error;
				}
			}
		}

		#endregion

		#region Privates

		/// <summary>
		/// Called to initialize the properties.
		/// </summary>
		private void InitializeProperties()
		{
			// These keys must match names defined in the PropertySet; they are rewritten in full
			// on every change.
			Properties[PropertySet["Type"]] = _property.PropertyType;
			Properties[PropertySet["Description"]] = _property.Description;
			Properties[PropertySet["Default Value"]] = _property.DefaultValue;
			Properties[PropertySet["Allow Empty"]] = _property.CanBeEmpty;

			// Choices
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Choices are joined with "; ", for example ["A","B"] gives "A; B", and a null or
            // empty list gives "".
            if (_property.ListValues != null)
			{
                foreach (string choice in _property.ListValues)
				{
					if (sb.Length > 0)
					{
						sb.Append("; ");
					}
					sb.Append(choice);
				}
			}
			Properties[PropertySet["Choices"]] = sb.ToString();
			
            // Allow Fill
            if (_property.PropertyType == PropertyType.Choice ||
                _property.PropertyType == PropertyType.MultipleChoice)
			{
				Properties[PropertySet["Allow Fill-in"]] = _property.CanAddValues;
			}
		}

		/// <summary>
		/// Called when [property modified].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Talnelio.DE2.BusinessLogic.InfoItemPropertyEventArgs"/> instance containing the event data.</param>
		private void OnPropertyModified(object sender, InfoItemPropertyEventArgs e)
		{
			InitializeProperties();
		}

		#endregion
	}
}
