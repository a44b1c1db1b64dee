/*
 * Expands {#ECM...:Name} macros in a string with property values taken from an item, its parent
 * and its nearest enclosing folder.
 */
using System;

namespace Talnelio.Common.EcmExporter
{
    public class MacrosResolver
    {
        public static string ResolveMacros(string val, Item item)
        {
			// Runs three passes in order: ITEM tokens from the item, PARENT tokens from
			// item.Parent, then FOLDER tokens from the first Folder found walking up from the item
			// itself. For example, "{#ECMITEM:Title} in {#ECMFOLDER:Name}" becomes "Report in
			// Docs". The item must not be null, since its Parent is read first.
			return MacrosResolver.ResolveMacro<Folder>(MacrosResolver.ResolveMacro(MacrosResolver.ResolveMacro(val, "ITEM", item), "PARENT", item.Parent), item);
        }
		private static string ResolveMacro<T>(string val, Item i)
		{
			string result = val;
			Item item = i;
			while (item != null)
			{
				// Only the closest matching ancestor is used; if none matches, the text comes back
				// unchanged.
				if (!(item is T))
				{
					item = item.Parent;
					continue;
				}
				string itemType = MacrosResolver.GetItemType(typeof(T));
				if (string.IsNullOrEmpty(itemType))
				{
					break;
				}
				return MacrosResolver.ResolveMacro(result, itemType, item);
			}
			return result;
		}
        private static string GetItemType(Type t)
        {
            if (t == typeof(Folder))
            {
                return "FOLDER";
            }
            if (t.IsSubclassOf(typeof(Folder)))
	        {
		        return "FOLDER";
	        }
			if (t == typeof(Item) || t.IsSubclassOf(typeof(Item)))
			{
				return "ITEM";
			}
	        return string.Empty;
        }
		private static string ResolveMacro(string val, string name, Item item)
		{
			if (item == null)
			{
				return val;
			}
			string prefix = name;
			string suffix = "}";
			// A bare name such as "ITEM" is wrapped into the "{#ECMITEM:" prefix.
			if (!prefix.StartsWith("{#ECM"))
			{
				prefix = "{#ECM" + prefix + ":";
			}
			string text = val;
			for (int start = text.IndexOf(prefix); start >= 0; start = text.IndexOf(prefix, start + 1))
			{
				// The property name runs up to the next closing brace; a prefix with no brace
				// after it makes Substring throw.
				int end = text.IndexOf(suffix, start);
				string propertyName = text.Substring(start + prefix.Length, end - start - prefix.Length);
				Property[] properties = item.PropertySet.Properties;
				int index = 0;
				while (index < properties.Length)
				{
					Property property = properties[index];
					// Titles match ignoring case, and the replacement targets the token as
					// written, so every copy of "{#ECMITEM:title}" is replaced. A null value
					// leaves the token in place.
					if (string.Compare(property.Title, propertyName, true) == 0)
					{
						object propertyValue = item.GetPropertyValue(property);
						if (propertyValue != null)
						{
							text = text.Replace(prefix + propertyName + suffix, propertyValue.ToString());
						}
					}
					index++;
				}
			}
			return text;
		}
    }
    public class Macros
    {
        public const string MACRO_START = "{#";
        public const string MACRO_END = "}";
        /// <summary>
        /// These prefixes equal the strings ResolveMacro builds from ITEM, PARENT and FOLDER.
        /// </summary>
        public const string MACRO_ITEM = "{#ECMITEM:";
        public const string MACRO_PARENT = "{#ECMPARENT:";
        public const string MACRO_FOLDER = "{#ECMFOLDER:";


        public const string ITEM_URL = "{#ECMITEM:URL}";
        public const string ITEM_ID = "{#ECMITEM:ID}";
        public const string FOLDER_URL = "{#ECMFOLDER:URL}";

    }
}
