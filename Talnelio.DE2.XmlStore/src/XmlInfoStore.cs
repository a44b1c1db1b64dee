using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Talnelio.Common;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.EcmExporter;
using Talnelio.DE2.BusinessLogic.Security;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;

namespace Talnelio.DE2.XmlStore
{
	/// <summary>
	/// XML InfoStore represents data sources that contains only metadata
	/// </summary>
	public abstract class XmlInfoStore : InfoStore
	{
		/// <summary>
		/// The source address property.
		/// </summary>
		public static readonly InfoItemProperty hRefProperty = new InfoItemProperty("href", "Source Address", "Address in Source System", PropertyType.ShortText, false, false, false, false, null, false, true, true, true);

		/// <summary>
		/// If the exporter is not created due to fault in the environment, this message is holding
		/// information about the fault.
		/// </summary>
		protected string _getExporterError = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlInfoStore"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		protected XmlInfoStore(InfoStoreType type)
			: base(type)
		{
			// XML stores keep versions, and names and URLs come from the definitions file rather
			// than being derived from each other.
			_supportsVersions = true;
			_autoCalcNameUrl = false;
		}

		/// <summary>
		/// Creates the info store security.
		/// </summary>
		/// <returns></returns>
		protected override InfoStoreSecurity CreateInfoStoreSecurity()
		{
			return new Security.XmlInfoStoreSecurity(this);
		}

		protected override void CreatePropertySets()
		{
		}

		public override bool AllowsModifications
		{
			get { return false; }
		}

		public IExecutionReport ReadDefinitionsFile(string rootName, string fileUrl, bool analyze)
		{
			return ReadDefinitionsFile(rootName, fileUrl, analyze, null);
		}

		public IExecutionReport ReadDefinitionsFile(string rootName, string fileUrl, bool analyze, IProgressStatusIndicator psi)
		{
			if (fileUrl == null)
			{
				throw new ArgumentNullException("fileUrl");
			}

			// Whitespace-only paths are rejected as well as empty ones.
			if (fileUrl.Trim().Length == 0)
			{
				throw new ArgumentException("fileUrl");
			}

			if (psi != null)
			{
				psi.Update(0, "Initializing");
			}

			// The analyze argument is not passed to the reader; it is always created with false.
			IReader reader = CreateReader(rootName, fileUrl, false);
			reader.ReadAll();

			return reader.ExecutionReport;
		}

		#region Remove and Related Items

		/// <summary>
		/// Determines which InfoItems from the collection specified are removable (deletable).
		/// </summary>
		/// <param name="items">The items.</param>
		/// <returns>Collection of items that can be removed</returns>
		public override InfoItemCollection RemovableItems(InfoItemCollection items)
		{
			InfoItemCollection removableList = new InfoItemCollection();

			// Only root folders with no deployed descendants are returned; every other item type
			// is left out.
			foreach (InfoItem item in (items))
			{
				if (item is XmlRootFolder)
				{
					if (((XmlRootFolder)item).NumDeployedDescendants > 0)
					{
						continue;
					}

					removableList.Add(item);
				}
			}

			return removableList;
		}

		/// <summary>
		/// Determines whether this info store item can be removed.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns></returns>
		public override bool CanRemoveItem(InfoItem item)
		{
			// Only whole roots can be removed, and only while nothing beneath them has been
			// deployed.
			if (!(item is XmlRootFolder))
			{
				return false;
			}
			if (((XmlRootFolder)item).NumDeployedDescendants > 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determines whether the info store items specified in the collection can all be removed
		/// also checks whether the items in the list are not included in that list.
		/// </summary>
		/// <param name="items">The items.</param>
		/// <returns></returns>
		public override bool CanRemoveItems(InfoItemCollection items)
		{
			// One item that cannot be removed makes the whole collection non-removable; an empty
			// collection returns true.
			foreach (InfoItem item in items)
			{
				if (!(item is XmlRootFolder))
				{
					return false;
				}
				if (((XmlRootFolder)item).NumDeployedDescendants > 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Remove the info store item as a root (thus deleting it) and removes it from the composite (Parent.Roots).
		/// </summary>
		/// <param name="item">The item</param>
		public override void RemoveItem(InfoItem item)
		{
			if (item is XmlRootFolder)
			{
				RemoveRoot((XmlRootFolder)item);
			}
		}

		/// <summary>
		/// Remove the info store items as a root (thus deleting them) and removes them from the composite (Parent.Roots).
		/// This function will ignore items in the collection that are not removable.
		/// </summary>
		/// <param name="items">The items</param>
		public override void RemoveItem(InfoItemCollection items)
		{
			// Items that are not roots are skipped without error; deployed descendants are not
			// checked here.
			foreach (InfoItem item in items)
			{
				if (item is XmlRootFolder)
				{
					RemoveRoot((XmlRootFolder)item);
				}
			}
		}

		/// <summary>
		/// This function will not remove related items.
		/// </summary>
		/// <param name="item">The item</param>
		protected override void ConcreteRemoveItem(InfoItem item)
		{
			if (item is XmlRootFolder)
			{
				RemoveRoot((XmlRootFolder)item);
			}
		}

		/// <summary>
		/// This function will not remove related items.
		/// </summary>
		/// <param name="item">The item</param>
		/// <param name="handledItems">A list of handled items</param>
		protected override void ConcreteRemoveItem(InfoItem item, List<InfoItem> handledItems)
		{
			if (item is XmlRootFolder)
			{
				RemoveRoot((XmlRootFolder)item);
			}
		}

		protected override void RemoveRoot(IRootCompositeInfoItem root)
		{
			// The descendant count is logged before the hierarchy is torn down, because it is zero
			// afterwards.
			Log.WriteLine(LogLevel.Error, "TransactionsLog", Title + "\tRemove root {0}\t-{1}"
				, ((InfoItem)root).Url
				, ((CompositeInfoItem)((InfoItem)root)).NumDescendants
				);
			// Children are detached first so removal events fire for every composite before the
			// root leaves the store.
			RemoveItemHierarchy((InfoItem)root);

			base.RemoveRoot(root);
			// Runs after the root is gone so property sets used only by that root can be released.
			RemovePropertySets();
		}

		/// <summary>
		/// Remove all property sets that are not being used by any InfoItem
		/// </summary>
		private void RemovePropertySets()
		{
			// Iterates over a copy because RemovePropertySet changes PropertySets during the loop.
			List<InfoItemPropertySet> removedPropertySetList = new List<InfoItemPropertySet>(PropertySets);
			foreach (InfoItemPropertySet removedPropertySet in removedPropertySetList)
			{
				RemovePropertySet(removedPropertySet);
			}
		}

		/// <summary>
		/// Removes the item hierarchy
		/// </summary>
		/// <param name="item">The item.</param>
		private void RemoveItemHierarchy(InfoItem item)
		{
			if (item is CompositeInfoItem)
			{
				this.RaiseCompositeItemRemoved(this, new InfoItemModifiedEventArgs(item, ""));

				// Always removes child 0 because each recursive call takes that child out of this
				// composite; stepping through an index would skip items.
				while (((CompositeInfoItem)item).ChildCount > 0)
				{
					RemoveItemHierarchy(((CompositeInfoItem)item)[0]);
				}
			}

			if (item.Parent != null)
			{
				InfoStore.RemoveItemFromComposite(item.Parent, item);
			}
		}

		#endregion

		#region Exporter methods

		/// <summary>
		/// Gets the exporter could be SPS2001 or ECMXML
		/// </summary>
		/// <returns></returns>
		public virtual string GetExporterTool()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the exporter.
		/// </summary>
		/// <returns></returns>
		public virtual IEcmXmlStoreExporter GetExporter()
		{
			throw new NotSupportedException();
		}

		protected IEcmXmlStoreExporter GetExporter(string assemblyFileName, string typeName)
		{
			try
			{
				// The exporter assembly is looked up next to the executable, never on the general
				// probing path.
				string assemblyFilePath = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), assemblyFileName);

				if (!File.Exists(assemblyFilePath))
				{
					// A missing component is reported through GetExporterError and a null return
					// instead of an exception.
					_getExporterError = String.Format("{0} Exporter DLLs are missing.{1}Please make sure you have installed the {0} Exporter component correctly and try again."
						, Title
						, "\n");
					return null;
				}

				Assembly exporterAssembly = Assembly.LoadFrom(assemblyFilePath);
				// CreateInstance returns null for an unknown type name; the cast then gives null
				// without throwing.
				Object exporterObject = exporterAssembly.CreateInstance(typeName);

				return (IEcmXmlStoreExporter)exporterObject;
			}
			catch (Exception exc)
			{
				Log.WriteLine(LogLevel.Error, this, "Could not create {0} exporter", typeName, exc);
				// Reflection errors usually wrap the real cause, so the inner message is preferred
				// for the user.
				if (exc.InnerException != null)
				{
					_getExporterError = exc.InnerException.Message;
				}
				else
				{
					_getExporterError = exc.Message;
				}

				return null;
			}
		}

		#endregion

		/// <summary>
		/// Creates a reader for this info store, either of type that reads from the real source
		/// or of a type that reads from a source file.
		/// </summary>
		/// <returns></returns>
		public override IReader CreateReader()
		{
			return CreateReader(string.Empty, string.Empty, false);
		}

		private IReader CreateReader(string rootName, string fileUrl, bool analyze)
		{
			return new TDXReader(this, rootName, fileUrl, analyze);
		}

		#region InfoStore overrides and properties

		/// <summary>
		/// Dependent items are items that don't make sense without their parents,
		/// for example Document Type items will often carry Document Type children information in a property set.
		/// In that case the Document Type item will be a dependent item, while Documents Library Item, will
		/// not be a dependent item.
		/// </summary>
		/// <param name="infoItem">The info item.</param>
		/// <returns></returns>
		protected override bool ItemHasChildrenPropertySets(InfoItem infoItem)
		{
			// Root folders never carry children property sets; every other composite does.
			return infoItem is CompositeInfoItem && !(infoItem is XmlRootFolder);
		}

		/// <summary>
		/// Determines whether this info store may deploy views that exist in the provided source.
		/// </summary>
		/// <param name="sourceItem">The source item.</param>
		/// <returns></returns>
		public override bool CanDeployViewsFromSource(InfoItem sourceItem)
		{
			// For the purpose of easy implementation, only cases where the source and destination
			// are Lotus Notes are allowed for now.
			if (this.InfoStoreType != InfoStoreType.LotusNotes)
			{
				return false;
			}

			return sourceItem is XmlFolder;
		}

		/// <summary>
		/// Gets the display text for any info item type (used for display in status bar for example)
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns></returns>
		public override string GetItemTypeText(InfoItem item)
		{
			// A non-empty icon-selecting property overrides the type-based text; the default empty
			// name is expected to find no value.
			object iconFileName = item.Properties[IconSelectingPropertyName];
			if (iconFileName != null)
			{
				return iconFileName.ToString();
			}
			else if (item is XmlFile)
			{
				return "File";
			}
			else if (item is XmlItem)
			{
				return "Item";
			}
			else if (item is XmlFolder)
			{
				return "Folder";
			}
			return "Item";
		}

		/// <summary>
		/// Name of the property within the property set that represents the description
		/// </summary>
		/// <value>The name of the description property.</value>
		public string DescriptionPropertyName
		{
			get
			{
				return "description";
			}
		}

		/// <summary>
		/// Name of the property within the property set that represents the version comments length ANSI string, and is greater than 255
		/// </summary>
		/// <value>The name of the description property.</value>
		public string VersionCommentsHTMLPropName
		{
			get
			{
				return "versionCommentHTML";
			}
		}

		/// <summary>
		/// Name of the property within the property set that represents the version comments
		/// </summary>
		/// <value>The name of the version comments property.</value>
		public string VersionCommentsPropName
		{
			get
			{
				return "versionComment";
			}
		}

		/// <summary>
		/// Name of the property within the property set that represents the item identifier.
		/// </summary>
		/// <value>The name of the item identifier property.</value>
		public override string ItemIdPropertyName
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Name of the property within the property set that selects the icon of the info item
		/// </summary>
		/// <value>The name of the icon selecting property.</value>
		public virtual string IconSelectingPropertyName
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Name of the property that indicates the template Url of an InfoItem in the source info store
		/// </summary>
		/// <value>The name of the info path template property.</value>
		public virtual string InfoPathTemplatePropertyName
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Name of the property that indicates the URL used to open this item from within DE.
		/// </summary>
		/// <value>The name of the URL for open property.</value>
		public virtual string UrlForOpenPropertyName
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Creates the visual manager.
		/// </summary>
		/// <returns></returns>
		public override InfoStoreVisualManager CreateVisualManager()
		{
			return new XmlInfoStoreVisualManager(this);
		}

		/// <summary>
		/// Creates the database handler.
		/// </summary>
		/// <returns></returns>
		public override DataAccess.InfoStoreDbHandler CreateDbHandler()
		{
			return new XmlDbHandler(this);
		}

		/// <summary>
		/// Creates the source handler.
		/// </summary>
		/// <returns></returns>
		public override InfoStoreSourceHandler CreateSourceHandler()
		{
			return new XmlInfoStoreSourceHandler(this);
		}

		#endregion

		#region Url related (overridden) members

		/// <summary>
		/// Member that represents the character that is used to separate nodes in the URL that is representing
		/// this store items.
		/// </summary>
		/// <value></value>
		public override char UrlSeparator
		{
			get
			{
				// URLs are backslash separated, for example "Root\Sub\Item".
				return '\\';
			}
		}

		/// <summary>
		/// Gets the info item that is identified by this URL in this info store (or when item is specified as URL itself, the object will return itself).
		/// </summary>
		/// <value></value>
		public override InfoItem this[string url]
		{
			get
			{
				InfoItem retVal = null;
				// Searches one level at a time, going into the single composite whose URL prefixes
				// the target, so the cost follows depth rather than total item count.
				IEnumerable subEnum = this._roots;
				do
				{
					IEnumerable newSubEnum = null;
					foreach (InfoItem ii in subEnum)
					{
						if (string.Equals(ii.Url, url, StringComparison.InvariantCultureIgnoreCase))
						{
							retVal = ii;
							break;
						}
						// The trailing separator stops "Root\A" from matching a target such as
						// "Root\AB\x".
						string iiUrl = ii.Url + this.UrlSeparator.ToString();
						if (ii is CompositeInfoItem)
						{
							Guid theUrlAsGuid;
							// A GUID target cannot be matched by prefix, so every composite
							// qualifies; only the last one seen at a level is then searched
							// further.
							if (Guid.TryParse(url, out theUrlAsGuid) || (url.Length > ii.Url.Length
								&& string.Compare(url.Substring(0, iiUrl.Length), iiUrl, StringComparison.InvariantCultureIgnoreCase) == 0)
								)
							{
								newSubEnum = (CompositeInfoItem)ii;
							}
						}
					}
					subEnum = newSubEnum;
				}
				while (retVal == null && subEnum != null);

				return retVal;
			}
		}

		#endregion

		#region Start command types

		/// <summary>
		/// Gets the type of the start delete item command.
		/// </summary>
		/// <value>The type of the start delete item command.</value>
		public override Type StartDeleteItemCommandType
		{
			get
			{
				return typeof(StartRemoveXmlRootFolderCommand);
			}
		}

		/// <summary>
		/// Gets the type of the start rename item command.
		/// </summary>
		/// <value>The type of the start rename item command.</value>
		public override Type StartRenameItemCommandType
		{
			get
			{
				// Cannot rename XML info items.
				return typeof(StartInfoStoreVisualManagerCommandNeverEnabled);
			}
		}

		#endregion

		/// <summary>
		/// Gets the start export command for non-cloud stores.
		/// </summary>
		/// <value>The start export command type</value>
		public abstract System.Type ExportStartCommand
		{
			get;
		}

		/// <summary>
		/// Gets the start export command for cloud cloud training type stores.
		/// </summary>
		/// <value>The start cloud training export command type</value>
		public System.Type ExportStartCommandCloud
		{
			get
			{
				return typeof(ConfluenceCloudStartExportCommand);
			}
		}

		/// <summary>
		/// If the exporter is not created due to fault in the environment, this message is holding
		/// information about the fault.
		/// </summary>
		public string GetExporterError
		{
			get
			{
				return _getExporterError;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the exporter supports asynchronous download retry of failed items.
		/// This will allow the process to download all items, except for those that the DLL failed to download. Downloading
		/// will proceed and will try to download the "failed" items in ths same session, while keeping the import process alive.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [exporter supports async download and retry]; otherwise, <c>false</c>.
		/// </value>
		public virtual bool ExporterSupportsAsyncDownload
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the exporter supports version comments with unique information (currently HTML)
		/// </summary>
		public abstract bool ExporterSupportsUniqueVersionComments
		{
			get;
		}

	}
}
