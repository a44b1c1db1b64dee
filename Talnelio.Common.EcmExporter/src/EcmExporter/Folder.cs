using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Talnelio.Common.Collection;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmExporter
{
    public class Folder : Item
	{
        /* *************************************************** */
		/* ************** Members and Constructors *********** */

		/// <summary>
		/// The ID of the folder (from ActiveData when relevant)
		/// </summary>
		private string _id;

        /// <summary>
        /// Time difference between local time and UTC time
        /// </summary>
        private TimeSpan? _utcOffset;

		/// <summary>
		/// Indicates that the content is stored in a seperate file
		/// </summary>
		private bool _seperateFile;

		/// <summary>
		/// Indicates if the subdirectories are to be scanned recursively
		/// </summary>
		private bool _recursive;

		/// <summary>
		/// Indicates if the items in the directory are to be exported
		/// </summary>
		private bool _exportItems;

		/// <summary>
		/// Indicates if the directory has been already exported
		/// </summary>
		private bool _exported;

		/// <summary>
		/// List of folders within this folder
		/// </summary>
		private List<Folder> _childFolders;

		/// <summary>
		/// List of items within this folder
		/// </summary>
		private List<Item> _childItems;

		/// <summary>
		/// List of properties set within this folder
		/// </summary>
		private List<PropertySet> _childrenPropertySets;

		/// <summary>
		/// Contains the URL (href) to the xml file that contains the full item content
		/// </summary>
		private string _seperateFileRef;

		/// <summary>
		/// Contains the a list of SharePoint views
		/// </summary>
		private List<string> _views;

		/// <summary>
		/// Contains the a list of SharePoint templates
		/// </summary>
		private List<string> _templates;

		/// <summary>
        /// internal counter for names with incremental suffix
        /// </summary>
        private readonly OneToListMap<string, Item> _childrenMap = new OneToListMap<string, Item>(StringComparer.InvariantCultureIgnoreCase);
        private readonly OneToListMap<string, Item> _subFoldersMap = new OneToListMap<string, Item>(StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">Pointer to the parent folder</param>
		/// <param name="name">Display name</param>
		/// <param name="href">URL of the item</param>
		/// <param name="propertySet">Propertyies set of the item</param>
		public Folder(Folder parent, string name, string href, PropertySet propertySet) : this(parent, name, href, propertySet, null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">Pointer to the parent folder</param>
		/// <param name="name">Display name</param>
		/// <param name="href">URL of the item</param>
		/// <param name="propertySet">Propertyies set of the item</param>
		/// <param name="acl">Access control set of the item</param>
		public Folder(Folder parent, string name, string href, PropertySet propertySet, AccessControlList acl) : base(parent, name, href, propertySet, acl)
		{
            Id = string.Empty;
		}
		/* *************************************************** */
		/* **************** Properties and Getters/Setters *** */

		/// <summary>
		/// The ID of the folder
		/// </summary>
		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}



	    /// <summary>
	    /// Returns a variation of 'name' that is not yet used as name of
	    /// a child of this folder
	    /// </summary>
	    /// <param name="name"></param>
	    /// <returns></returns>
	    public string GetUnusedName(string name)
	    {
	        return GetUnusedName(name, name + "_({0})");
	    }

        /// <summary>
        /// Returns a variation of 'name' that is not yet used as name of
        /// a child of this folder
        /// </summary>
        /// <param name="name"></param>
        /// <param name="nameWithSuffixFormat"></param>
        /// <returns></returns>
        public string GetUnusedName(string name, string nameWithSuffixFormat)
        {
            return GetUnusedName(name, nameWithSuffixFormat, false);
        }

        public string GetUnusedName(string name, string nameWithSuffixFormat, string addrear)
        {
	        return GetUnusedName(name, nameWithSuffixFormat, false,addrear);
        }
        /// <summary>
        /// Returns a variation of 'name' that is not yet used as name of
        /// a child of this folder
        /// </summary>
        /// <param name="name"></param>
        /// <param name="nameWithSuffixFormat"></param>
        /// <param name="isFolder"></param>
        /// <returns></returns>
        public string GetUnusedName(string name, string nameWithSuffixFormat, bool isFolder)
        {
            const int defaultCounter = 1;
            // A null, empty or whitespace-only name is treated as "untitled" before any lookup.
            string unusedName = (name == null || name.Trim() == string.Empty) ? "untitled" : name;
            // Folders and non-folder items are tracked in separate maps. A file and a subfolder
            // may share a name without either being renamed.
            OneToListMap<string, Item> childrenMap = (isFolder) ? _subFoldersMap : _childrenMap;
            // A name that is not yet taken is returned unchanged, with no suffix.
            if (childrenMap.ContainsKey(unusedName))
            {
                int counter = defaultCounter;

                if (string.IsNullOrEmpty(nameWithSuffixFormat) || nameWithSuffixFormat.Trim() == @"{0}")
                {
                    // This is the default when no usable format is given. A file keeps its
                    // extension after the counter, so "report.pdf" becomes "report_(1).pdf". A
                    // folder takes the counter at the end of its whole name, so "Docs" becomes
                    // "Docs_(1)".
                    nameWithSuffixFormat = (isFolder ? unusedName + "_({0})" : System.IO.Path.GetFileNameWithoutExtension(unusedName) + "_({0})" + System.IO.Path.GetExtension(unusedName));
                }

                while (childrenMap.ContainsKey(unusedName))
                {
                    // The suffix format is rewritten on every pass before it is used with
                    // string.Format: the braces of the name are escaped (after undoing an earlier
                    // pass's escaping) and only the {0} counter placeholder is kept.
                    nameWithSuffixFormat = nameWithSuffixFormat
                            .Replace(@"{{", "{").Replace(@"}}", "}")
                            .Replace(@"{0}", "/{0/}")
                            .Replace(@"{", "{{").Replace(@"}", "}}")
                            .Replace(@"/{{0/}}", @"{0}");
                    // The counter starts at 1 and goes up until a free name is found. Both maps
                    // compare case-insensitively, so "Report" and "report" count as the same name.
                    unusedName = string.Format(nameWithSuffixFormat, counter++);
                }
            }
            return unusedName;
        }

        public string GetUnusedName(string name, string nameWithSuffixFormat, bool isFolder,string addrear)
        {
            const int defaultCounter = 1;
            // Unlike the overload above, only null becomes "untitled". An empty or whitespace name
            // is looked up as it is.
            string unusedName = (name ?? "untitled");
            OneToListMap<string, Item> childrenMap = (isFolder) ? _subFoldersMap : _childrenMap;
            if (childrenMap.ContainsKey(unusedName))
            {
                int counter = defaultCounter;


                while (childrenMap.ContainsKey(unusedName))
                {
                    // Here the suffix is appended rather than formatted: nameWithSuffixFormat +
                    // "_" + counter + addrear. For example, nameWithSuffixFormat "a" with addrear
                    // ".txt" gives "a_1.txt", then "a_2.txt".
                    unusedName = (string.IsNullOrEmpty(addrear))? nameWithSuffixFormat + "_" + counter++.ToString() : nameWithSuffixFormat + "_" + counter++.ToString() + addrear;
                }
            }
            return unusedName;
        }

        /// <summary>
        /// Returns a variation of 'name' that is not yet used as name of
        /// a child or is a subfolder of this folder
        /// </summary>
        /// <param name="name">folder name or filename with extension</param>
        /// <returns></returns>
        public string GetNameUnusedAtAll(string name)
        {
            // The name is escaped so that braces in it are not read as format placeholders when
            // the counter is inserted.
            return GetNameUnusedAtAll(name, TextUtils.EscapeCurlyBraces(name) + "_({0})");
        }

        /// <summary>
        /// Returns a variation of 'name' that is not yet used as name of
        /// a child or is a subfolder of this folder
        /// </summary>
        /// <param name="name">folder name or file name without extension</param>
        /// <param name="nameWithSuffixFormat">folder or file name with extension</param>
        /// <returns></returns>
        public string GetNameUnusedAtAll(string name, string nameWithSuffixFormat)
        {

            string unusedName = (name ?? "untitled");

            int counter = 1;

            // The name must be free in both maps, so the result clashes with neither a file nor a
            // subfolder. The counter starts at 1.
            while (_subFoldersMap.ContainsKey(unusedName) || _childrenMap.ContainsKey(unusedName))
            {
                // The format is used as given, so it must contain exactly one placeholder, {0}. If
                // it does not, string.Format throws, or the loop repeats the same name.
                unusedName = string.Format(nameWithSuffixFormat, counter++);
            }

            return unusedName;
        }

	    /// <summary>
	    /// Time difference between local time and UTC time
	    /// </summary>
	    public TimeSpan? UtcOffset
	    {
	        get { return _utcOffset; }
	        set { _utcOffset = value; }
	    }

	    /// <summary>
		/// Indicates that the content is stored in a seperate file
		/// </summary>
		public bool SeperateFile
		{
			get { return _seperateFile; }
			set { _seperateFile = value; }
		}

		/// <summary>
		/// Indicates if the subdirectories are to be scanned recursively
		/// </summary>
		public bool Recursive
		{
			get { return _recursive; }
			set { _recursive = value; }
		}

		/// <summary>
		/// Indicates if the items in the directory are to be exported
		/// </summary>
		public bool ExportItems
		{
			get { return _exportItems; }
			set { _exportItems = value; }
		}

		/// <summary>
		/// Indicates if the directory has been already exported
		/// </summary>
		public bool Exported
		{
			get { return _exported; }
			set { _exported = value; }
		}

		/// <summary>
		/// List of folders within this folder
		/// </summary>
		public List<Folder> ChildFolders
		{
			// The list is created lazily on first access. Reading the property therefore never
			// returns null.
			get { return (_childFolders = _childFolders ?? new List<Folder>(0)); }
		}

        /// <summary>
        /// Not empty ChildFolders
        /// </summary>
        public bool HasChildFolders
        {
            // This reads the field directly, so checking for children does not create an empty
            // list.
            get { return _childFolders != null && _childFolders.Count > 0; }
        }
	    
		/// <summary>
		/// List of items within this folder
		/// </summary>
		public List<Item> ChildItems
		{
			get { return (_childItems = _childItems ?? new List<Item>(0)); }
		}

		/// <summary>
		/// List of properties set within this folder
		/// </summary>
        public List<PropertySet> ChildrenPropertySets
        {
            get { return (_childrenPropertySets = _childrenPropertySets ?? new List<PropertySet>(0)); }
        }

		/// <summary>
		/// Contains the URL (href) to the xml file that contains the full item content
		/// </summary>
		public string SeperateFileRef
		{
			get { return _seperateFileRef; }
			set { _seperateFileRef = value; }
		}

		/// <summary>
		/// Contains the a list of SharePoint views
		/// </summary>
		public List<string> Views
		{
			get { return (_views = _views ?? new List<string>(0)); }
		}

		/// <summary>
		/// Contains the a list of SharePoint templates
		/// </summary>
		public List<string> Templates
		{
			get { return (_templates = _templates ?? new List<string>(0)); }
		}

		/// <summary>
		/// Indicates if the directory has been marked to exported or not
		/// </summary>
		public bool CheckedToExport
		{
			get { return _checkedToExport; }
			set { _checkedToExport = value; }
		}

		/// <summary>
		/// Indicates if the directory has been marked to exported or not
		/// </summary>
		private bool _checkedToExport;


		/// <summary>
		/// Write the content of this folder into a xml file
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="report">The execution report</param>
        public override void WriteXml(XmlTextWriter writer, IExecutionReport report)
        {
			// A folder that is not marked Exported writes nothing, and neither do any of its child
			// folders.
			if (!this.Exported)
				return;

			writer.WriteStartElement("folder");
			writer.WriteAttributeString("name", Utils.UrlEncode(this.Name));
			writer.WriteAttributeString("href", Utils.UrlEncode(this.Href));
			writer.WriteAttributeString("propertySet", this.PropertySet.Id);
		    // The offset is written only when it is set. A null value means no utcOffset
		    // attribute.
		    TimeSpan? dirUtcOffset = this.UtcOffset;
		    if (dirUtcOffset != null) writer.WriteAttributeString("UtcOffset", dirUtcOffset.ToString());

			// sref is written only for folders whose content is stored in a separate file.
			if (this.SeperateFile)
				writer.WriteAttributeString("sref", this.SeperateFileRef);

			writer.WriteAttributeString("inheritSecurity", this.InheritSecurity.ToString());
			if(this.ACL != null)
				this.ACL.WriteXml(writer);

			// Child elements are written in a fixed order: property sets, properties, child
			// folders, views, then templates. Anything reading the XML may depend on this order.
			this.ChildrenPropertySetsXml(writer);
            this.WritePropertiesXml(writer, report);
			this.ChildFoldersXml(writer);
			this.ViewsXml(writer);
			this.TemplatesXml(writer);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Write all the child folders of this folder into an xml file
		/// </summary>
		/// <param name="writer"></param>
		private void ChildFoldersXml(XmlTextWriter writer)
		{
			// An empty or missing list writes no folders element at all, rather than an empty
			// one.
			if (_childFolders == null || _childFolders.Count <= 0)
				return;

			writer.WriteStartElement("folders");

			foreach (Folder child in _childFolders)
				child.WriteXml(writer);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Write all the views of the folder into an xml file
		/// </summary>
		/// <param name="writer"></param>
		private void ViewsXml(XmlWriter writer)
		{
			// No views element is written when there are no views. The check uses the field, so it
			// does not create the list.
			if (_views == null || _views.Count <= 0)
				return;

			writer.WriteStartElement("views");

			foreach( string view in this.Views)
			{
				writer.WriteStartElement("view");
                writer.WriteAttributeString("href", view);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Write all the templates of the folder into an xml file
		/// </summary>
		/// <param name="writer"></param>
		private void TemplatesXml(XmlWriter writer)
		{
			if (_templates == null || _templates.Count <= 0)
				return;

			writer.WriteStartElement("templates");

			foreach (string template in this.Templates)
			{
				writer.WriteStartElement("template");
				writer.WriteAttributeString("href", template);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
			// Flushes after the last element of the folder so that the buffered output reaches the
			// underlying stream.
			writer.Flush();
		}

		/// <summary>
		/// Write all the child properties set of the folder into an xml file
		/// </summary>
		/// <param name="writer"></param>
		private void ChildrenPropertySetsXml(XmlWriter writer)
		{
			if (_childrenPropertySets == null || _childrenPropertySets.Count <= 0)
				return;

			writer.WriteStartElement("propertySets");

			foreach (PropertySet propertySet in this.ChildrenPropertySets)
			{
				writer.WriteStartElement("propertySet");
				writer.WriteAttributeString("ref", propertySet.Id);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.Flush();
		}


        public void SetPropertySet(PropertySet propSet)
        {
            // A property set with the same Id as the current one is ignored.
            if (propSet.EqualsById(this.PropertySet))
            {
                return;
            }
            else if (this.PropertySet.SameOrigin(propSet) == false)
            {
                return;
            }
            this.PropertySet = propSet;
        }

		/// <summary>
		/// Add a child item to this folder
		/// </summary>
		/// <param name="child">Child to add</param>
		internal void Add(Item child)
        {
            // Duplicate checks run only against children of the same kind and the same name,
            // compared case-insensitively.
            OneToListMap<string, Item> containerMap = (child is Folder) ? _subFoldersMap : _childrenMap;
            foreach (var item in containerMap.GetValuesCollection(child.Name))
            {
                if ((item is Folder) && (child is Folder))
                {
                    // Two subfolders with the same name are always rejected.
                    throw new ArgumentException("Attempt to add a child while expecting folder", "child");
                }
                if ((item is Document) && (child is Document))
                {
                    // Documents may share a name as long as their Version differs. This is why
                    // each map key holds a list rather than a single item.
                    if (((Document)item).Version == ((Document)child).Version)
                    {
                        throw new ArgumentException("Attempt to add a child which already exist", "child");
                    }
                }
            }

            // Folders go to ChildFolders and everything else goes to ChildItems. The lookup map is
            // updated only after the list add succeeds.
            if (child is Folder)
            {
                ChildFolders.Add((Folder)child);
            }
            else
            {
                ChildItems.Add(child);
            }

            containerMap.AddValue(child.Name, child);
        }


        /// <summary>
        /// Clear list of child items.
        /// </summary>
        public void ResetChildItems()
        {
            // Nothing to clear when the list was never created. Clearing it does not create it.
            if (_childItems == null) return;

            // Each item is removed from the map that Add put it in, so the removed names become
            // free again for GetUnusedName. ChildFolders and its map are left as they are.
            foreach (var item in _childItems)
            {
                if (item is Folder == false)
                {
                    _childrenMap.RemoveValue(item.Name, item);
                    continue;
                }
                _subFoldersMap.RemoveValue(item.Name, item);
            }

            _childItems.Clear();
            // The list is set to null so that the getter creates a fresh one on next use.
            _childItems = null;
        }


        /// <param name="name">Folder name</param>
        /// <returns>Match 'name' to existent subfolder Name (case insensitively), NULL if failed to match</returns>
        public Folder GetSubfolderByName(string name)
		{
			// This looks only in the subfolder map, so a file with the same name is never
			// returned. If several match, the first one stored is returned.
			foreach (var item in this._subFoldersMap.GetValuesCollection(name))
			{
				Folder folder = item as Folder;
				if (folder != null)
				{
					return folder;
				}
			}
			return null;
		}

		/// <summary>
		/// This is a linear scan over every subfolder. Comparison is exact and case-sensitive, and
		/// the first match wins.
		/// </summary>
		public Folder GetSubfolderBySourceItemUrl(string itemUrl)
		{
            foreach (IList<Item> items in this._subFoldersMap.ValuesCollections)
            {
                foreach (Item item in items)
                {
                    Folder folder = item as Folder;
                    if (folder == null)
                    {
                        continue;
                    }
                    if (folder.SourceItemURL == itemUrl)
                    {
                        return folder;
                    }
                }
            }
		    return null;
		}


		/// <summary>
		/// Search the child folders for a match of the 'href' of the specified folder
		/// </summary>
		/// <param name="href"></param>
		/// <returns></returns>
		public Folder GetSubfolderByHref(string href)
		{
			// A null, empty or whitespace href throws, rather than returning null.
			if(href == null || href.Trim().Length == 0)
				throw new ArgumentNullException("href");

			if(_childFolders == null || _childFolders.Count == 0)
				return null;

			foreach(Folder folder in _childFolders)
			{
				// The href comparison is exact and case-sensitive, and the first match is
				// returned.
				if(folder.Href == href)
					return folder;
			}

			return null;
		}

		/// <summary>
		/// Search the child items for a match of the 'href' of the specified item
		/// </summary>
		/// <param name="href"></param>
		/// <returns></returns>
		public Item GetChildItemByHref(string href)
		{
			if(href == null || href.Trim().Length == 0)
				throw new ArgumentNullException("href");

			if(_childItems == null || _childItems.Count == 0)
				return null;

			foreach(Item item in _childItems)
			{
				// Only ChildItems is searched. Subfolders are not in this list, so a folder is not
				// found here.
				if(item.Href == href)
					return item;
			}

			return null;
		}
	}
}
