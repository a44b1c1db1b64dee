// Stand-in for SharePoint Online's client object model: CamlQuery, and a small reader of the CAML
// the project's code sends (folder, Scope, Where with Eq/Neq/Contains/BeginsWith/Lt/Gt/Leq/Geq/In/
// IsNull/IsNotNull joined by And/Or, OrderBy on one field, RowLimit), run over the in-memory items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    public class CamlQuery : ClientValueObject
    {
        public string ViewXml { get; set; }
        public string FolderServerRelativeUrl { get; set; }
        public bool DatesInUtc { get; set; }
        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }

        public static CamlQuery CreateAllItemsQuery() { return new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><Query></Query></View>" }; }
        public static CamlQuery CreateAllItemsQuery(int rowLimit, params string[] viewFields)
        {
            return new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><Query></Query><RowLimit>" + rowLimit + "</RowLimit></View>" };
        }
        public static CamlQuery CreateAllFoldersQuery() { return new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\"><Query><Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">1</Value></Eq></Where></Query></View>" }; }
    }

    internal static class CamlEvaluator
    {
        internal static IEnumerable<ListItem> Select(List list, CamlQuery query)
        {
            XElement view = null;
            if (!string.IsNullOrEmpty(query.ViewXml))
            {
                var root = XElement.Parse(query.ViewXml);
                view = root.Name.LocalName == "View" ? root : new XElement("View", root);
            }
            var scope = view == null ? null : (string)view.Attribute("Scope");
            var folder = string.IsNullOrEmpty(query.FolderServerRelativeUrl) ? list.RootFolder.ServerRelativeUrl : Uri.UnescapeDataString(query.FolderServerRelativeUrl).TrimEnd('/');
            var recursive = scope != null && scope.StartsWith("Recursive", StringComparison.OrdinalIgnoreCase);
            var items = list.AllItems.Where(i => recursive
                ? i.Dir == folder || i.Dir.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase)
                : string.Equals(i.Dir, folder, StringComparison.OrdinalIgnoreCase));
            if (string.Equals(scope, "Recursive", StringComparison.OrdinalIgnoreCase) || string.Equals(scope, "FilesOnly", StringComparison.OrdinalIgnoreCase))
                items = items.Where(i => i.FileSystemObjectType != FileSystemObjectType.Folder);
            var where = view == null ? null : view.Descendants().FirstOrDefault(e => e.Name.LocalName == "Where");
            if (where != null && where.Elements().Any()) items = items.Where(i => Test(where.Elements().First(), i));
            var orderBy = view == null ? null : view.Descendants().FirstOrDefault(e => e.Name.LocalName == "OrderBy");
            var orderField = orderBy == null ? null : orderBy.Elements().FirstOrDefault();
            if (orderField != null)
            {
                var name = (string)orderField.Attribute("Name");
                var asc = !string.Equals((string)orderField.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                items = asc ? items.OrderBy(i => Sortable(i[name])) : items.OrderByDescending(i => Sortable(i[name]));
            }
            else items = items.OrderBy(i => i.Id);
            var skip = 0;
            if (query.ListItemCollectionPosition != null && !string.IsNullOrEmpty(query.ListItemCollectionPosition.PagingInfo))
                int.TryParse(query.ListItemCollectionPosition.PagingInfo.Replace("Paged=TRUE&p_ID=", string.Empty), out skip);
            var result = items.Where(i => skip == 0 || i.Id > skip).ToList();
            var rowLimit = view == null ? null : view.Descendants().FirstOrDefault(e => e.Name.LocalName == "RowLimit");
            int limit;
            if (rowLimit != null && int.TryParse(rowLimit.Value, out limit) && limit > 0 && result.Count > limit)
            {
                result = result.Take(limit).ToList();
                query.ListItemCollectionPosition = new ListItemCollectionPosition { PagingInfo = "Paged=TRUE&p_ID=" + result.Last().Id };
            }
            return result;
        }

        private static string Sortable(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToString("o");
            if (value is int) return ((int)value).ToString("D10");
            return Text(value);
        }

        private static string Text(object value)
        {
            if (value == null) return null;
            var lookup = value as FieldLookupValue;
            if (lookup != null) return lookup.LookupValue;
            var url = value as FieldUrlValue;
            if (url != null) return url.Url;
            var ct = value as ContentTypeId;
            if (ct != null) return ct.StringValue;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static bool Test(XElement node, ListItem item)
        {
            var op = node.Name.LocalName;
            if (op == "And") return node.Elements().All(e => Test(e, item));
            if (op == "Or") return node.Elements().Any(e => Test(e, item));
            var fieldRef = node.Elements().FirstOrDefault(e => e.Name.LocalName == "FieldRef");
            if (fieldRef == null) return true;
            var name = (string)fieldRef.Attribute("Name");
            var lookupId = string.Equals((string)fieldRef.Attribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            var raw = item[name];
            var actual = lookupId && raw is FieldLookupValue ? ((FieldLookupValue)raw).LookupId.ToString(CultureInfo.InvariantCulture) : Text(raw);
            var valueNode = node.Elements().FirstOrDefault(e => e.Name.LocalName == "Value");
            var expected = valueNode == null ? null : valueNode.Value;
            switch (op)
            {
                case "IsNull": return string.IsNullOrEmpty(actual);
                case "IsNotNull": return !string.IsNullOrEmpty(actual);
                case "Eq": return string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
                case "Neq": return !string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
                case "Contains": return actual != null && expected != null && actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith": return actual != null && expected != null && actual.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
                case "In":
                    var values = node.Descendants().Where(e => e.Name.LocalName == "Value").Select(e => e.Value);
                    return values.Any(v => string.Equals(actual, v, StringComparison.OrdinalIgnoreCase));
                case "Lt": case "Gt": case "Leq": case "Geq":
                    var c = Compare(raw, actual, expected);
                    return op == "Lt" ? c < 0 : op == "Gt" ? c > 0 : op == "Leq" ? c <= 0 : c >= 0;
                default: return true;
            }
        }

        private static int Compare(object raw, string actual, string expected)
        {
            double a, b;
            DateTime da, db;
            if (raw is DateTime && DateTime.TryParse(expected, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out db)) return ((DateTime)raw).CompareTo(db);
            if (double.TryParse(actual, NumberStyles.Any, CultureInfo.InvariantCulture, out a) && double.TryParse(expected, NumberStyles.Any, CultureInfo.InvariantCulture, out b)) return a.CompareTo(b);
            if (DateTime.TryParse(actual, out da) && DateTime.TryParse(expected, out db)) return da.CompareTo(db);
            return string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase);
        }
    }
}
