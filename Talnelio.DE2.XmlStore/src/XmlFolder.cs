using System;
using System.Collections.Generic;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
	/// <summary>
	/// XML data folder represents application, site or folder
	/// </summary>
	public class XmlFolder : CompositeInfoItem
	{
		public List<XmlView> Views = new List<XmlView>(0);
		public List<XmlTemplate> Templates = new List<XmlTemplate>(0);
		private TimeSpan? _utcOffset = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlFolder"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="name">The name.</param>
		/// <param name="url">The URL.</param>
		public XmlFolder(XmlFolder parent, string name, string url)
			: this(parent, name, url, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlFolder"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="name">The name.</param>
		/// <param name="url">The URL.</param>
		/// <param name="childrenPropertySet">The children property set.</param>
		public XmlFolder(XmlFolder parent, string name, string url, InfoItemPropertySet childrenPropertySet)
			: this(parent.InfoStore, parent, name, url, childrenPropertySet)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlFolder"/> class.
		/// </summary>
		/// <param name="infoStore">The info store.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="name">The name.</param>
		/// <param name="url">The URL.</param>
		/// <param name="childrenPropertySet">The children property set.</param>
		public XmlFolder(InfoStore infoStore, XmlFolder parent, string name, string url, InfoItemPropertySet childrenPropertySet)
			: this(infoStore, parent, name, url, childrenPropertySet, infoStore.DefaultCompositePropertySet)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlFolder"/> class.
		/// </summary>
		/// <param name="infoStore">The info store.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="name">The name.</param>
		/// <param name="url">The URL.</param>
		/// <param name="childrenPropertySet">The children property set.</param>
		/// <param name="propertySet">The property set.</param>
		public XmlFolder(InfoStore infoStore, XmlFolder parent, string name, string url, InfoItemPropertySet childrenPropertySet, InfoItemPropertySet propertySet)
			: base(infoStore, parent, url, name, propertySet)
		{
			// A null children property set yields an empty collection, so _childrenPropertySets is
			// never null after construction.
			if (childrenPropertySet == null)
			{
				_childrenPropertySets = new InfoItemPropertySetCollection();
			}
			else
			{
				_childrenPropertySets = new InfoItemPropertySetCollection(childrenPropertySet);
			}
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
		/// Gets the parent folder of this object
		/// </summary>
		/// <value>The parent.</value>
		public new XmlFolder Parent
		{
			get
			{
				return (XmlFolder)base.Parent;
			}
		}

		/// <summary>
		/// Determines whether [is valid child item types] [the specified type].
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns>
		/// 	<c>true</c> if [is valid child item types] [the specified type]; otherwise, <c>false</c>.
		/// </returns>
		protected override bool IsValidChildItemTypes(Type type)
		{
			if (type == typeof(XmlItem) || type == typeof(XmlRecurrenceItem) || type == typeof(XmlFile) || type == typeof(XmlFolder))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Call this one from the derived SetChildrenPropertySets method
		/// if a successful value check was done and the arguments are okay.
		/// </summary>
		/// <param name="childrenPropertySets">The children property sets.</param>
		/// <param name="retainValues">if set to <c>true</c> [retain values].</param>
		protected override void ConcreteSetChildrenPropertySets(InfoItemPropertySetCollection childrenPropertySets, bool retainValues)
		{
			// Null or empty input leaves the current children property sets unchanged rather than
			// clearing them.
			if (childrenPropertySets == null)
			{
				return;
			}

			if (childrenPropertySets.Count == 0)
			{
				return;
			}

			// XmlStore only support the default InfoStore property sets, derived stores may implement their own property sets.
			if (childrenPropertySets[0].InfoStore != InfoStore)
			{
				throw new ArgumentException("childrenPropertySet");
			}

			// Equal counts with every new set already present counts as unchanged, so the existing
			// collection instance is kept and not replaced.
			if (childrenPropertySets.Count == _childrenPropertySets.Count)
			{
				bool equal = true;

				foreach (InfoItemPropertySet propertySet in childrenPropertySets)
				{
					if (!_childrenPropertySets.Contains(propertySet))
					{
						equal = false;
						break;
					}
				}

				if (equal)
				{
					return;
				}
			}

			_childrenPropertySets = childrenPropertySets;
		}

		#region InfoItem overrides and properties

		
		public override string UrlForOpenCommand
		{
			get
			{
				// Lookup order is the store's open-URL property, then "href", then the base URL;
				// an empty property name disables all three and returns null.
				string urlForOpenPropertyName = InfoStore.UrlForOpenPropertyName;

				if (string.IsNullOrEmpty(urlForOpenPropertyName))
				{
					return null;
				}

				object urlValue = Properties[urlForOpenPropertyName];

				if (urlValue != null && !string.IsNullOrEmpty(urlValue.ToString()))
				{
					return urlValue.ToString();
				}

				urlValue = Properties["href"];

				if (urlValue != null && !string.IsNullOrEmpty(urlValue.ToString()))
				{
					return urlValue.ToString();
				}

				return base.UrlForOpenCommand;
			}
		}

		#endregion

		#region Folder "properties"

		/// <summary>
		/// Gets or sets the folder description.
		/// </summary>
		/// <value></value>
		public override string Description
		{
			get
			{
				// Folders whose property set lacks the description property report an empty string
				// instead of throwing.
				if (!PropertySet.ContainsKey(InfoStore.DescriptionPropertyName))
				{
					return "";
				}

				return (string)Properties[InfoStore.DescriptionPropertyName];
			}
			set
			{
				// Null is stored as an empty string, so a description read back is never null when
				// the property exists.
				if (value == null)
				{
					value = "";
				}

				// Setting a description on a folder without that property is silently ignored.
				if (!PropertySet.ContainsKey(InfoStore.DescriptionPropertyName))
				{
					return;
				}

				object oldValue = Properties[InfoStore.DescriptionPropertyName];

				// The write is skipped when the value is unchanged, so no modification is raised
				// for a no-op assignment.
				if ((oldValue == null) || ((string)oldValue != value))
				{
					SetPropertyValue(InfoStore.DescriptionPropertyName, value);
				}
			}
		}

		#endregion

		protected override CalneNia.SourceXmlGenerator GetSourceXml()
		{
			return new CalneNia.XmlFolderSourceXmlGenerator(InfoStore.InfoStoreType.ToString(), Url, UrlForOpenCommand);
		}

		public override bool SupportsAssignFolderMetadata
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// application/sites/folders needs their own time zone
		/// </summary>
		/// <value>The UTC offset.</value>
		public TimeSpan? UtcOffset
		{
			get
			{
				// An unset offset is inherited from the nearest ancestor that has one; a root with
				// none gives zero, so the getter never returns null.
				if (_utcOffset == null)
				{
					if (Parent != null)
					{
						return Parent.UtcOffset;
					}
					else
					{
						return TimeSpan.Zero;
					}
				}
				else
				{
					return _utcOffset;
				}
			}
			set
			{
				// Assigning null restores inheritance from the parent.
				_utcOffset = value;
			}
		}

	}
}
