using System;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
	/// <summary>
	/// XML data item simply represents a data item such as list item or version item
	/// </summary>
	public class XmlItem : InfoItem, IInfoItemExported, IHierarchalItem
	{
		private XmlItem _parentItem;
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlItem"/> class.
		/// </summary>
		/// <param name="folder">The folder.</param>
		/// <param name="url">The URL.</param>
		/// <param name="name">The name.</param>
		/// <param name="propertySet">The property set.</param>
		/// <param name="version">The version.</param>
		public XmlItem(XmlFolder folder, string url, string name, InfoItemPropertySet propertySet, string version)
			: this(folder, url, name, propertySet, version, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlItem"/> class.
		/// </summary>
		/// <param name="folder">The folder.</param>
		/// <param name="url">The URL.</param>
		/// <param name="name">The name.</param>
		/// <param name="propertySet">The property set.</param>
		/// <param name="version">The version.</param>
		/// <param name="parentItem">The parent item.</param>
		public XmlItem(XmlFolder folder, string url, string name, InfoItemPropertySet propertySet, string version, XmlItem parentItem)
			: base(folder.InfoStore, folder, url, name, null, propertySet, version, string.Empty, false, false)
		{
			// The parent item is a logical link between items, separate from the containing folder
			// in Parent.
			_parentItem = parentItem;

			// Raised from the constructor so the new item is reported as fully modified once it
			// exists.
			RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "All"));
		}

		/// <summary>
		/// Gets the info store.
		/// </summary>
		/// <value>The info store.</value>
		public new XmlInfoStore InfoStore
		{
			get
			{
				return (XmlInfoStore)base.InfoStore;
			}
		}

		/// <summary>
		/// Gets the item's parent.
		/// </summary>
		/// <value>The parent.</value>
		public new XmlFolder Parent
		{
			get
			{
				return (XmlFolder)base.Parent;
			}
		}

		protected override CalneNia.SourceXmlGenerator GetSourceXml()
		{
			return new CalneNia.XmlItemSourceXmlGenerator(InfoStore.InfoStoreType.ToString(), Url, UrlForOpenCommand);
		}

		public override string UrlForOpenCommand
		{
			get
			{
				string openPropertyName = InfoStore.UrlForOpenPropertyName;

				if (string.IsNullOrEmpty(openPropertyName))
				{
					return null;
				}

				// Unlike folders, items have no "href" fallback; an empty property name still
				// returns null.
				if (Properties[openPropertyName] != null)
				{
					return Properties[openPropertyName].ToString();
				}

				return base.UrlForOpenCommand;
			}
		}

		/// <summary>
		/// Strict function to get a proeprty value - returns string.empty if not found.
		/// </summary>
		/// <param name="subName">Name of the sub.</param>
		/// <returns></returns>
		protected string GetStringPropertyValueByName(string subName)
		{
			if (Properties[subName] != null)
			{
				return Properties[subName].ToString();
			}

			foreach (InfoItemProperty p in PropertySet)
			{
				// The "> 0" test ignores matches at position 0, so only names that contain subName
				// after their first character are matched.
				if (p.Name.IndexOf(subName, StringComparison.InvariantCultureIgnoreCase) > 0
					|| p.DisplayName.IndexOf(subName, StringComparison.InvariantCultureIgnoreCase) > 0
				)
				{
					object templateIdProperty = Properties[p.Name];
					if (templateIdProperty != null)
					{
						return templateIdProperty.ToString();
					}
				}

			}

			return string.Empty;
		}

		#region IHierarchalItem Members

		public InfoItem ParentItem
		{
			get
			{
				return _parentItem;
			}
			set 
			{
				if (_parentItem == value)
				{
					return;
				}

				// Any InfoItem other than XmlItem is rejected; null clears the link.
				if (value != null && !(value is XmlItem))
				{
					throw new InvalidOperationException("ParentItem must be of type XmlItem");
				}

				_parentItem = (XmlItem)value;
			}
		}

		#endregion
	}

	/// <summary>
	/// An XML item implementing IRecurrenceItem
	/// </summary>
	public class XmlRecurrenceItem : XmlItem, IRecurrenceItem
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlRecurrenceItem"/> class.
		/// </summary>
		/// <param name="folder">The folder.</param>
		/// <param name="url">The URL.</param>
		/// <param name="name">The name.</param>
		/// <param name="propertySet">The property set.</param>
		/// <param name="version">The version.</param>
		public XmlRecurrenceItem(XmlFolder folder, string url, string name, InfoItemPropertySet propertySet, string version)
			: this(folder, url, name, propertySet, version, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlRecurrenceItem"/> class.
		/// </summary>
		/// <param name="folder">The folder.</param>
		/// <param name="url">The URL.</param>
		/// <param name="name">The name.</param>
		/// <param name="propertySet">The property set.</param>
		/// <param name="version">The version.</param>
		/// <param name="parentItem">The parent item.</param>
		public XmlRecurrenceItem(XmlFolder folder, string url, string name, InfoItemPropertySet propertySet, string version, XmlItem parentItem)
			: base(folder, url, name, propertySet, version, parentItem)
		{
		}

		public bool IsRecurring
		{
			get;
			set;
		}

		public string RecurrenceData
		{
			get;
			set;
		}
	}

	


}
