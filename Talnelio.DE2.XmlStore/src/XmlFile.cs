using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore
{
	/// <summary>
	/// XML designated item.
	/// </summary>
	public class XmlFile : XmlItem, IPhysicalFile
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlFile"/> class.
		/// The physical path of the equivalent physical file of which the file represents.
		/// This physical file may have been saved into the physical item cache.
		/// </summary>
		/// <param name="folder">The folder.</param>
		/// <param name="url">The URL.</param>
		/// <param name="name">The name.</param>
		/// <param name="physicalPath">The absolute path of the physical file.</param>
		/// <param name="propertySet">The property set.</param>
		/// <param name="version">The version.</param>
		public XmlFile(XmlFolder folder, string url, string name, string physicalPath, InfoItemPropertySet propertySet, string version)
			: base(folder, url, name, propertySet, version)
		{
			PhysicalPath = physicalPath;
		}

		/// <summary>
		/// Gets the property string for the property specified.
		/// </summary>
		/// <param name="property">The property.</param>
		/// <returns>The property value as string</returns>
		public override string GetPropertyString(InfoItemProperty property)
		{
			// Size properties are stored as a byte count and shown as a formatted size string;
			// every other property type falls through to the base formatting.
			if (property.PropertyType == PropertyType.Size)
			{
				// A missing size stays null rather than being shown as zero bytes.
				if (base.Properties[property] == null)
				{
					return null;
				}
				else
				{
					// long.Parse throws if the stored value is not an integer byte count, so the
					// size property must hold whole bytes.
					return Talnelio.Common.Utils.GetFileSizeString(long.Parse(base.Properties[property].ToString()));
				}
			}
			return base.GetPropertyString(property);
		}

		#region PhysicalFile Members

		/// <summary>
		/// Gets or sets the physical path of the equivalent physical file of which the file represents.
		/// </summary>
		/// <value>The physical path.</value>
		public string PhysicalPath
		{
			get;
			set;
		}

		#endregion

		#region InfoItem Members

		/// <summary>
		/// Gets URL for opening the InfoItem.
		/// </summary>
		/// <value></value>
		public override string UrlForOpenCommand
		{
			get
			{
				// A downloaded or cached local copy takes precedence; the source address is used
				// only while no physical path is known.
				if (!string.IsNullOrEmpty(PhysicalPath))
				{
					return PhysicalPath;
				}

				return base.UrlForOpenCommand;
			}
		}

		/// <summary>
		/// Gets the URL for the "goto in browser" command, which opens the report in the default browser.
		/// </summary>
		/// <value></value>
		public override string UrlForReports
		{
			get
			{
				// Reports always point at the source address, never at the local physical copy, so
				// this bypasses the override above.
				return base.UrlForOpenCommand;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this item is a data item.
		/// </summary>
		/// <value></value>
		public override bool IsDataItem
		{
			get
			{
				// Files are not data items even though they derive from XmlItem.
				return false;
			}
		}

		#endregion

		#region Source Xml Writeing

		protected override CalneNia.SourceXmlGenerator GetSourceXml()
		{
			return new CalneNia.XmlFileSourceXmlGenerator(InfoStore.InfoStoreType.ToString(), Url, UrlForOpenCommand);
		}

		#endregion
	}

}
