using System;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Utils = Talnelio.DE2.SPS2003.DeploymentRuleEngine.Utils;

namespace Talnelio.DeploymentRuleEngine
{
    /// <summary>
    /// Replaces the macros of <see cref="Macros"/> in the text a rule sets on an item
    /// (for example "{#ITEM:Title}" or "{#PARENT:URL}") with the property values of the item, its
    /// parent, its nearest list, its nearest site or its topmost site. "URL" and "ID" give the
    /// item's Url and Id; any other name is looked up by property display name, then by name.
    /// A macro whose item or property is missing is left as it is.
    /// </summary>
    public static class MacrosResolver
    {
        public static string ResolveMacros(string val, InfoItem item)
        {
            string result = ResolveMacro(val, Macros.MACRO_ITEM, item);
            result = ResolveMacro(result, Macros.MACRO_PARENT, item.Parent);
            result = ResolveMacro(result, Macros.MACRO_LIST, FindAncestor(item, false, Utils.IsListType));
            result = ResolveMacro(result, Macros.MACRO_SITE, FindAncestor(item, false, Utils.IsSiteType));
            return ResolveMacro(result, Macros.MACRO_ROOTSITE, FindAncestor(item, true, Utils.IsSiteType));
        }

        /// <summary>
        /// The item itself or its nearest (or, with topmost, its farthest) ancestor whose type
        /// matches.
        /// </summary>
        private static InfoItem FindAncestor(InfoItem item, bool topmost, Func<Type, bool> match)
        {
            InfoItem found = null;
            for (InfoItem current = item; current != null; current = current.Parent)
            {
                if (!match(current.GetType()))
                    continue;
                found = current;
                if (!topmost)
                    break;
            }
            return found;
        }

        private static string ResolveMacro(string val, string prefix, InfoItem item)
        {
            if (item == null || string.IsNullOrEmpty(val))
                return val;
            string text = val;
            int start = text.IndexOf(prefix, StringComparison.OrdinalIgnoreCase);
            while (start >= 0)
            {
                int end = text.IndexOf(Macros.MACRO_END, start + prefix.Length, StringComparison.Ordinal);
                if (end < 0)
                    break;
                string propertyName = text.Substring(start + prefix.Length, end - start - prefix.Length);
                object value = GetValue(item, propertyName);
                if (value == null)
                {
                    start = text.IndexOf(prefix, end, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                string replacement = value.ToString();
                text = text.Substring(0, start) + replacement + text.Substring(end + Macros.MACRO_END.Length);
                start = text.IndexOf(prefix, start + replacement.Length, StringComparison.OrdinalIgnoreCase);
            }
            return text;
        }

        private static object GetValue(InfoItem item, string propertyName)
        {
            if (string.Compare(propertyName, "URL", StringComparison.OrdinalIgnoreCase) == 0)
                return item.Url;
            if (string.Compare(propertyName, "ID", StringComparison.OrdinalIgnoreCase) == 0)
                return item.Id;
            return item.Properties.GetPropertyValueByDisplayName(propertyName)
                   ?? item.Properties.GetPropertyValueByName(propertyName);
        }
    }
}
