// Stand-in for the parts of SharePoint Server's object model that the SIS solution's application pages
// and web part user controls call: site data queries over the document libraries of a site collection
// (CAML Where with one comparison or two joined by And/Or), item permissions, field creation by type
// name, URL joining. Everything runs over the in-memory sites.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>A query over the lists of several webs (Lists, Webs and ViewFields are CAML fragments).</summary>
    public class SPSiteDataQuery
    {
        public string Lists { get; set; }
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public string Webs { get; set; }
    }

    public partial class SPWeb
    {
        /// <summary>The items of the queried lists as rows: ListId, WebId, ID and the view fields. Webs
        /// with Scope SiteCollection covers every web of the site collection, else this web only; Lists'
        /// ServerTemplate limits the list template.</summary>
        public DataTable GetSiteData(SPSiteDataQuery query)
        {
            XElement lists = XElement.Parse(string.IsNullOrEmpty(query.Lists) ? "<Lists />" : query.Lists);
            string template = (string)lists.Attribute("ServerTemplate");
            string scope = string.IsNullOrEmpty(query.Webs) ? null : (string)XElement.Parse(query.Webs).Attribute("Scope");
            XElement where = string.IsNullOrEmpty(query.Query) ? null : XElement.Parse("<Query>" + query.Query + "</Query>").Element("Where");
            List<string> viewFields = XElement.Parse("<ViewFields>" + query.ViewFields + "</ViewFields>").Elements("FieldRef")
                .Select(f => (string)f.Attribute("Name")).Where(n => n != "ID").Distinct().ToList();

            var table = new DataTable();
            table.Columns.Add("ListId");
            table.Columns.Add("WebId");
            table.Columns.Add("ID");
            foreach (string name in viewFields)
                table.Columns.Add(name);

            IEnumerable<SPWeb> webs = scope == "SiteCollection" ? Site.AllWebs : (IEnumerable<SPWeb>)new[] { this };
            foreach (SPWeb web in webs)
                foreach (SPList list in web.Lists.Where(l => template == null || ((int)l.BaseTemplate).ToString(CultureInfo.InvariantCulture) == template))
                    foreach (SPListItem item in list.Items.Cast<SPListItem>().Where(i => where == null || !where.Elements().Any() || SiteDataCaml.Test(where.Elements().First(), i)))
                    {
                        DataRow row = table.NewRow();
                        row["ListId"] = list.ID.ToString("B").ToUpperInvariant();
                        row["WebId"] = web.ID.ToString("B").ToUpperInvariant();
                        row["ID"] = item.ID;
                        foreach (string name in viewFields)
                            row[name] = SiteDataCaml.Text(SiteDataCaml.Value(item, name));
                        table.Rows.Add(row);
                    }
            return table;
        }

        /// <summary>Adds a value to the web's property bag (AllProperties).</summary>
        public void AddProperty(object key, object value) { AllProperties.Add(key, value); }
    }

    /// <summary>Evaluates a site data query's Where clause on one item.</summary>
    internal static class SiteDataCaml
    {
        internal static object Value(SPListItem item, string name)
        {
            if (name == "ContentType")
                return item.ContentType == null ? null : item.ContentType.Name;
            return item[name];
        }

        /// <summary>A value as CAML compares it: booleans as 1/0, dates sortable, "id;#text" and
        /// managed metadata "label|guid" by their text.</summary>
        internal static string Text(object value)
        {
            if (value == null) return null;
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is DateTime) return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
            var lookup = value as SPFieldLookupValue;
            if (lookup != null) return lookup.LookupValue;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            int hash = text.IndexOf(";#", StringComparison.Ordinal);
            if (hash >= 0) text = text.Substring(hash + 2);
            int bar = text.LastIndexOf('|');
            Guid guid;
            if (bar >= 0 && Guid.TryParse(text.Substring(bar + 1), out guid)) text = text.Substring(0, bar);
            return text;
        }

        internal static bool Test(XElement node, SPListItem item)
        {
            string op = node.Name.LocalName;
            if (op == "And") return node.Elements().All(e => Test(e, item));
            if (op == "Or") return node.Elements().Any(e => Test(e, item));
            string actual = Text(Value(item, (string)node.Element("FieldRef").Attribute("Name")));
            XElement valueNode = node.Element("Value");
            string expected = valueNode.Value;
            XElement today = valueNode.Element("Today");
            if (today != null)
                expected = DateTime.Today.AddDays((int?)today.Attribute("OffsetDays") ?? 0).ToString("s", CultureInfo.InvariantCulture);
            if (string.Equals((string)valueNode.Attribute("Type"), "boolean", StringComparison.OrdinalIgnoreCase))
                expected = expected == "1" || string.Equals(expected, "true", StringComparison.OrdinalIgnoreCase) ? "1" : "0";
            if (actual == null) return op == "Neq";
            int c = string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase);
            switch (op)
            {
                case "Eq": return c == 0;
                case "Neq": return c != 0;
                case "BeginsWith": return actual.StartsWith(expected, StringComparison.OrdinalIgnoreCase);
                case "EndsWith": return actual.EndsWith(expected, StringComparison.OrdinalIgnoreCase);
                case "Contains": return actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0;
                case "Gt": return c > 0;
                case "Lt": return c < 0;
                case "Geq": return c >= 0;
                case "Leq": return c <= 0;
                default: throw new SPException("Unknown CAML comparison " + op + ".");
            }
        }
    }

    public partial class SPListItem
    {
        /// <summary>True when the user is a site administrator or holds every asked permission on the
        /// item through a role assignment (its own or inherited).</summary>
        public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissionMask)
        {
            if (user.IsSiteAdmin)
                return true;
            ulong held = 0;
            foreach (SPRoleAssignment a in RoleAssignments)
                if (a.Member == user || (a.Member is SPGroup && ((SPGroup)a.Member).Users.Find(user.LoginName) != null))
                    foreach (SPRoleDefinition r in a.RoleDefinitionBindings)
                        held |= (ulong)r.BasePermissions;
            return (held & (ulong)permissionMask) == (ulong)permissionMask;
        }
    }

    public partial class SPField
    {
        /// <summary>The default value as the field's value type.</summary>
        public object DefaultValueTyped { get { return string.IsNullOrEmpty(DefaultValue) ? null : GetFieldValue(DefaultValue); } }
    }

    public partial class SPFieldCollection
    {
        /// <summary>The classes of the field types that other assemblies add (their fldtypes files).</summary>
        private static readonly Dictionary<string, string> FieldTypeClasses = new Dictionary<string, string>
        {
            { "TaxonomyFieldType", "Microsoft.SharePoint.Taxonomy.TaxonomyField, Microsoft.SharePoint.Taxonomy" }
        };

        public bool ContainsFieldWithStaticName(string staticName) { return TryGetFieldByStaticName(staticName) != null; }

        /// <summary>A new field of the named type, not yet added to the collection.</summary>
        public SPField CreateNewField(string typeName, string displayName)
        {
            string className;
            if (FieldTypeClasses.TryGetValue(typeName, out className))
                return (SPField)Activator.CreateInstance(Type.GetType(className, true), this, displayName);
            return new SPField(this, typeName, displayName);
        }
    }

    public partial class SPContentType
    {
        public void Update(bool updateChildren, bool throwOnSealedOrReadOnly) { Update(updateChildren); }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPUtility
    {
        /// <summary>Joins two URL parts with one slash.</summary>
        public static string ConcatUrls(string firstPart, string secondPart)
        {
            return firstPart.TrimEnd('/') + "/" + secondPart.TrimStart('/');
        }
    }
}
