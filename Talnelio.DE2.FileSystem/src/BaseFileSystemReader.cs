/*
 * Declares the abstract base for file system readers: a reading hook for subclasses and a helper
 * that merges incoming properties into a property set. The helper indexes the set's existing
 * properties by name, then gives each incoming property a name, renaming it on a type clash. It
 * creates a new property only when no same-typed one already has that name, and appends all new
 * ones to the set at the end.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.FileSystem
{
	public abstract class BaseFileSystemReader : BaseReader
	{
		#region Members

		protected List<string> _failedFiles;
		protected string _url;
		protected string _rootName;
		protected bool _analyze;
        protected DateTime _modificationFilter;
        protected DateTime _creationFilter;
        protected DateTime _accessFilter;
		protected FileSystemRootFolder _root;
		#endregion

		#region Methods

		protected BaseFileSystemReader(InfoStore store)
			: base(store)
		{
		}

		/// <summary>
		/// Subclasses read the folder at url, filtered by the three dates, and return the changed
		/// items and failed paths through the out parameters.
		/// </summary>
		protected abstract FileSystemFolder ReadFileSystem(FileSystemFolder existingFolder, string url, out List<string> failedItems,
			out InfoItemCollection newItems, out InfoItemCollection itemsToDelete, DateTime modificationFilter, DateTime creationFilter, DateTime accessFilter);

		protected static void AddAllMissingPropertiesToPropertySet(InfoItemPropertySet propertySet, List<InfoItemProperty> properties)
		{
			// Passing null means renamed properties are not reported.
			AddAllMissingPropertiesToPropertySet(propertySet, properties, null);
		}

		protected static void AddAllMissingPropertiesToPropertySet(InfoItemPropertySet propertySet, List<InfoItemProperty> properties, Dictionary<InfoItemProperty, string> duplicatePropertyNames)
		{
			if (properties == null)
				return;

			List<InfoItemProperty> newProperties = new List<InfoItemProperty>(properties.Count);
			Dictionary<string, InfoItemProperty> propertiesByDisplayName = new Dictionary<string, InfoItemProperty>(propertySet.Count);
			Dictionary<string, InfoItemProperty> propertiesByName = new Dictionary<string, InfoItemProperty>(propertySet.Count);
			
			foreach (InfoItemProperty item in propertySet)
			{
				InfoItemProperty newItem = item.Clone();
				propertiesByDisplayName[item.DisplayName] = newItem;
				// Add throws ArgumentException if the set holds two properties with the same Name.
				propertiesByName.Add(item.Name, newItem);
			}

            foreach (InfoItemProperty item in properties)
			{
				string itemName = item.Name;
				//if a same type exists don't add it anyway...
				InfoItemProperty existingProperty;
				PropertyType type = item.PropertyType;
				//handle builtin properties "Name", "Url", and "Version"
				string itemDisplayName = item.DisplayName;
				// A property whose display name matches a built-in one gets its own name plus " 1"
				// instead; for example, Name "Title" becomes display name "Title 1".
				if (itemDisplayName == InfoItemProperty.NamePropertyDisplayName || itemDisplayName == InfoItemProperty.UrlPropertyDisplayName ||
                    itemDisplayName == InfoItemProperty.VersionPropertyDisplayName || itemDisplayName == InfoItemProperty.UrlForOpenCommandPropertyDisplayName)
					itemDisplayName = itemName + " 1";
				int uniqueIndex = 1;
				// While the name is taken by a property of another type that is not a built-in,
				// try numbered names: "Size" becomes "Size1", then "Size2". A clashing built-in
				// stops the loop and keeps the name.
				while(propertiesByName.ContainsKey(itemName) && propertiesByName[itemName].PropertyType != type &&
                    propertiesByName[itemName].DisplayName != InfoItemProperty.NamePropertyDisplayName && propertiesByName[itemName].DisplayName != InfoItemProperty.UrlPropertyDisplayName &&
                    propertiesByName[itemName].DisplayName != InfoItemProperty.VersionPropertyDisplayName && propertiesByName[itemName].DisplayName != InfoItemProperty.UrlForOpenCommandPropertyDisplayName)
				{
					itemName = item.Name + (uniqueIndex++).ToString();
				}
				// Only renamed properties are recorded, keyed by the incoming item.
				if (duplicatePropertyNames != null && itemName != item.Name)
					duplicatePropertyNames.Add(item, itemName);
				if (propertiesByName.ContainsKey(itemName))
				{
					existingProperty = propertiesByName[itemName];
					if (existingProperty.PropertyType != type)
					{
						existingProperty = null;
					}
				}
				else
				{
					existingProperty = null;
				}
				if (existingProperty == null)
				{
					existingProperty = new InfoItemProperty(itemName, itemDisplayName, string.Empty, type, item.CanBeDeleted,
						item.CanBeModified, item.CanChangeValue, item.IsList, item.ListValues, item.CanAddValues, item.CanBeEmpty,
						item.BuiltInProperty, item.IsHidden, item.DefaultValue);
					newProperties.Add(existingProperty);
					propertiesByDisplayName[existingProperty.DisplayName] = existingProperty;
					// Registering the new property lets a later incoming property with the same
					// name and type reuse it.
					propertiesByName[existingProperty.Name] = existingProperty;
				}
			}
			// New properties are added in input order.
			foreach (InfoItemProperty newProperty in newProperties)
			{
				propertySet.Add(newProperty);
			}
		}
		#endregion
	}
}
