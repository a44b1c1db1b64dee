/*
 * Static helpers for mapping access-control entries from a source store to a target. They locate
 * the exporter executable and the ACL export file for the current source store type, and write the
 * store's embedded export specification to a temporary file. They also clean group names and turn
 * security data into ListViewItems whose Tag holds the entity or role. Source users, groups and
 * roles come from an exporter XML file; target users and groups come from a service call or an XML
 * file on a thread-pool task; target roles are a fixed list. Image index 0 marks users, 1 groups
 * and 2 roles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.ServiceClientManager;
using SecurityEntity = Talnelio.Common.EcmExporter.Mapping.MappingSecurityEntity;
using SecurityRole = Talnelio.Common.EcmExporter.Mapping.SecurityRole;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore.Forms
{
    public class GlobalAclExtension
    {

        /// <summary>
        /// Resolves to Exporters\&lt;source store type&gt;\TalnelioExporter.exe, made absolute
        /// against the application's base folder.
        /// </summary>
        internal static string GetExporterPath(InfoStoreVisualManager infoStoreVisualManager)
        {
            var dir = infoStoreVisualManager.GetSourceInfoStore().InfoStoreType.ToString();
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Exporters", dir, "TalnelioExporter.exe"));
        }

        /// <summary>
        /// Returns an empty string when the source store's AllItems is null or the root has no spec
        /// data; otherwise each call writes a new temp file, which is not deleted here.
        /// </summary>
        internal static string GetOrCreateSpecFilePath(InfoStoreVisualManager infoStoreVisualManager)
        {
            if (infoStoreVisualManager.GetSourceInfoStore().AllItems == null)
            {
                return string.Empty;
            }


            // Reads the spec from the manager's InfoStore, not the source store checked above; a
            // FirstRoot that is not an XmlRootFolder makes the cast throw.
            var infoStore = infoStoreVisualManager.InfoStore;
            var xmlRootArchive = (XmlRootFolder) infoStore.FirstRoot;
            var base64Encoded = xmlRootArchive.ExportSpecData;
            if (string.IsNullOrEmpty(base64Encoded))
            {
                return string.Empty;
            }

            // The stored spec is base64 of UTF-8 text; invalid base64 makes
            // Convert.FromBase64String throw FormatException, which propagates to the caller.
            var bytes = Convert.FromBase64String(base64Encoded);
            var fileContents = System.Text.Encoding.UTF8.GetString(bytes);

            // GetTempFileName creates an empty uniquely named file, which is then overwritten with
            // the decoded text.
            var specPath = Path.GetTempFileName();
            File.WriteAllText(specPath, fileContents);
            return specPath;
        }

        /// <summary>
        /// Null in gives null out. Each listed character becomes '_' before trimming, e.g.
        /// "Sales/EU:Team" becomes "Sales_EU_Team". The log entry is written only when the name
        /// changed.
        /// </summary>
        internal static string GetValidGroupName(string name)
        {
            var original = name;
            if (name == null)
            {
                return null;
            }

            // Aggregate folds over the characters of the literal, replacing each one in turn in
            // the running result.
            name = "/\\[]:|<>+=;,?*'@".Aggregate(name, (current, c) => current.Replace(c, '_'));
            name = Path.GetInvalidPathChars().Aggregate(name, (current, c) => current.Replace(c, '_'));
            // Also replaces the platform's path, directory and volume separators, so the result
            // holds none of them.
            name = name.Replace(Path.AltDirectorySeparatorChar, '_');
            name = name.Replace(Path.DirectorySeparatorChar, '_');
            name = name.Replace(Path.PathSeparator, '_');
            name = name.Replace(Path.VolumeSeparatorChar, '_');
            name = name.Trim(StringSplits.PeriodAndSpace);

            if (original != name)
            {
                Log.WriteLine("GlobalAclExtension", "Replaced invalid characters of group with _");
            }

            return name;
        }

        /// <summary>
        /// A missing file gives an empty list. Every user and group element anywhere in the
        /// document is read, and absent attributes become empty strings.
        /// </summary>
        internal static IList<ListViewItem> GetSourceUserAndGroups(string filename)
        {
            var items = new List<ListViewItem>();
            if (!File.Exists(filename))
            {
                return items;
            }

            var document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(filename);
            var usersNodes = document.GetElementsByTagName("user");
            foreach (XmlNode node in usersNodes)
            {
                var email = node.Attributes?["eMail"]?.Value ?? string.Empty;
                var uid = node.Attributes?["id"]?.Value ?? string.Empty;
                var loginName = node.Attributes?["loginName"]?.Value ?? string.Empty;
                var fullName = node.Attributes?["fullName"]?.Value ?? string.Empty;

                // Users without a fullName are shown under their loginName.
                if (string.IsNullOrEmpty(fullName))
                {
                    fullName = loginName;
                }
                var securityEntity = new SecurityEntity
                {
                    DisplayName = fullName,
                    Email = email,
                    IsGroup = false,
                    Name = loginName,
                    Sid = uid,
                    IsVisible = true
                };

                // Text has the form DisplayName (Name)  [Sid] with two spaces before the bracket,
                // e.g. "Admin (admin)  [7]", matching the format used for target users.
                var listViewItem = new ListViewItem(securityEntity.DisplayName + " (" + securityEntity.Name + ")  [" + securityEntity.Sid + "]", 0) {Tag = securityEntity};
                items.Add(listViewItem);
            }

            var groupsNodes = document.GetElementsByTagName("group");
            foreach (XmlNode node in groupsNodes)
            {
                var uid = node.Attributes?["id"]?.Value ?? string.Empty;
                var displayName = node.Attributes?["displayName"]?.Value ?? string.Empty;
                // Both DisplayName and Name take the displayName attribute; the id attribute
                // becomes the Sid.
                var name = node.Attributes?["displayName"]?.Value ?? string.Empty;
                var securityEntity = new SecurityEntity
                {
                    DisplayName = name,
                    Email = string.Empty,
                    IsGroup = true,
                    Name = displayName,
                    Sid = uid,
                    IsVisible = true
                };

                var listViewItem = new ListViewItem(securityEntity.FullName, 1) {Tag = securityEntity};
                items.Add(listViewItem);
            }

            // Users and groups are sorted together by their shown text with the default string
            // comparison.
            return items.OrderBy(x => x.Text).ToList();
        }

        /// <summary>
        /// A missing file gives an empty list; roles keep document order and are not sorted.
        /// </summary>
        internal static IList<ListViewItem> GetSourceRoles(string filename)
        {
            var roles = new List<ListViewItem>();
            if (!File.Exists(filename))
            {
                return roles;
            }

            var document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(filename);
            var nodes = document.GetElementsByTagName("role");
            foreach (XmlNode node in nodes)
            {
                var uid = node.Attributes?["id"]?.Value ?? string.Empty;
                var name = node.Attributes?["name"]?.Value ?? string.Empty;
                var description = node.Attributes?["description"]?.Value ?? string.Empty;
                var securityRole = new SecurityRole
                {
                    Id = uid,
                    Name = name,
                    Description = description
                };

                var listViewItem = new ListViewItem(securityRole.FullName, 2) {Tag = securityRole};
                roles.Add(listViewItem);
            }

            return roles;
        }

        /// <summary>
        /// Spaces and underscores are stripped from the store type's name, so "My_Store" gives
        /// "MyStore". The folder under common application data is created when absent, but the
        /// global_acl.xml file is not.
        /// </summary>
        internal static string GetGlobalAclExportPath(InfoStoreVisualManager infoStoreVisualManager)
        {
            var exporterName = infoStoreVisualManager.GetSourceInfoStore().InfoStoreType.ToString().Replace(" ", "").Replace("_", "");
            var tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.CompanyName, "GlobalAclExport", exporterName);
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            tempPath = Path.Combine(tempPath, "global_acl.xml");
            return tempPath;
        }

        /// <summary>
        /// The service call runs inside Task.Run so the caller's thread is not blocked; each result
        /// is copied into a visible SecurityEntity.
        /// </summary>
        internal static async Task<List<ListViewItem>> GetTargetUserAndGroupsFromService(string targetUrl)
        {
            return await Task.Run(() =>
            {
                var target = O365ADServiceClient.ReadFromService(x => x.GetEntities(targetUrl), true)
                    .Select(x => new SecurityEntity
                    {
                        DisplayName = x.DisplayName,
                        Email = x.Email,
                        IsGroup = x.IsGroup,
                        Name = x.Name,
                        Sid = x.Sid,
                        IsVisible = true
                    })
                    .Select(x => new ListViewItem(x.IsGroup ? x.FullName : x.DisplayName + " (" + x.Name + ")  [" + x.Sid + "]", x.IsGroup ? 1 : 0)
                    {
                        Tag = x,
                    }).ToList();

                // Count is logged before sorting; sorting does not change it.
                Log.DebugWrite("GlobalAclExtension", $"Total user and groups: {target.Count} from service.");
                return target.OrderBy(i => i.Text).ToList();
            });
        }

        /// <summary>
        /// A fixed list of ten roles in alphabetical order, with new instances on every call; the
        /// Ids are kept as strings.
        /// </summary>
        internal static IList<ListViewItem> GetTargetRoles()
        {
            return new List<ListViewItem>
            {
                new ListViewItem("Contribute", 2)
                {
                    Tag = new SecurityRole
                    {
                        Description = "Can view, add, update, and delete list items and documents.",
                        Id = "1073741827",
                        Name = "Contribute"
                    }
                },
                new ListViewItem("Design", 2)
                {
                    Tag = new SecurityRole
                    {
                        Description = "Can view, add, update, delete, approve, and customize.",
                        Id = "1073741828",
                        Name = "Design"
                    }
                },
                new ListViewItem("Edit", 2)
                {
                    Tag = new SecurityRole
                    {
                        Description = "Can add, edit and delete lists; can view, add, update and delete list items and documents.",
                        Id = "1073741830",
                        Name = "Edit"
                    }
                },
                new ListViewItem("Full Control", 2)
                {
                    Tag = new SecurityRole
                    {
                        Description = "Has full control.",
                        Id = "1073741829",
                        Name = "Full Control"
                    }
                },
                new ListViewItem("Limited Access", 2)
                {
                    Tag = new SecurityRole
                    {
                        Description = "Can view specific lists, document libraries, list items, folders, or documents when given permissions.",
                        Id = "1073741825",
                        Name = "Limited Access"
                    }
                },
                new ListViewItem("Read", 2)
                {
                    Tag = new SecurityRole
                    {
                        Description = "Can view pages and list items and download documents.",
                        Id = "1073741826",
                        Name = "Read"
                    }
                },
                new ListViewItem("Restricted View", 2)
                {
                    Tag = new SecurityRole
                    {
                        Description = "Can view pages, list items, and documents. Documents can be viewed in the browser but not downloaded.",
                        Id = "1073741832",
                        Name = "Restricted View"
                    }
                },
                new ListViewItem("System.LimitedEdit", 2)
                {
                    Tag = new SecurityRole
                    {
                        Description = "",
                        Id = "1073741926",
                        Name = "System.LimitedEdit"
                    }
                },
                new ListViewItem("System.LimitedView", 2)
                {
                    Tag = new SecurityRole
                    {
                        Description = "",
                        Id = "1073741925",
                        Name = "System.LimitedView"
                    }
                },
                new ListViewItem("Web-Only Limited Access", 2)
                {
                    Tag = new SecurityRole
                    {
                        Description = "Can only view the web when given permissions.",
                        Id = "1073741833",
                        Name = "Web-Only Limited Access"
                    }
                   
                }
            };
        }

        /// <summary>
        /// Runs on a thread-pool task. A missing file shows a message box and returns an empty
        /// list; otherwise every Entity element becomes a user or group item sorted by text.
        /// </summary>
        public static async Task<List<ListViewItem>> GetTargetUserAndGroupsFromXml(string filename)
        {
            return await Task.Run(() =>
            {
                var items = new List<ListViewItem>();
                if (!File.Exists(filename))
                {
                    MessageBox.Show("Unable to locate the file.", Branding.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return items;
                }

                var document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(filename);
                var usersNodes = document.GetElementsByTagName("Entity");
                foreach (XmlNode node in usersNodes)
                {
                    var email = node.Attributes["Email"]?.Value ?? string.Empty;
                    var uid = node.Attributes["Sid"]?.Value ?? string.Empty;
                    var name = node.Attributes["Name"]?.Value ?? string.Empty;
                    var displayName = node.Attributes["DisplayName"]?.Value ?? string.Empty;
                    // A missing IsGroup counts as a user; bool.Parse accepts "True" or "False" in
                    // any case and throws FormatException for other text, which surfaces when the
                    // task is awaited.
                    var isGroup = bool.Parse(node.Attributes["IsGroup"]?.Value ?? "False");

                    var securityEntity = new SecurityEntity
                    {
                        DisplayName = displayName,
                        Email = email,
                        IsGroup = isGroup,
                        Name = name,
                        Sid = uid,
                        IsVisible = true
                    };

                    var imageIndex = isGroup ? 1 : 0;
                    ListViewItem listViewItem;
                    if (!isGroup)
                    {
                        listViewItem = new ListViewItem($"{securityEntity.DisplayName} ({securityEntity.Name})  [{securityEntity.Sid}]", imageIndex) {Tag = securityEntity};
                    }
                    else
                    {
                        listViewItem = new ListViewItem(securityEntity.FullName, imageIndex) { Tag = securityEntity };
                    }
                    items.Add(listViewItem);
                }
                Log.DebugWrite("GlobalAclExtension", $"Total user and groups: {items.Count} in xml.");

                return items.OrderBy(i => i.Text).ToList();
            });
        }

        /// <summary>
        /// Returns null for null or empty input; otherwise returns the first entry in matches whose
        /// type is related to entityToMatch's type by IsSameType.
        /// </summary>
        internal static Talnelio.Common.Security.SecurityEntity GetBestMatch(Talnelio.Common.Security.SecurityEntity entityToMatch, IEnumerable<Talnelio.Common.Security.SecurityEntity> matches)
        {
            if (entityToMatch == null || matches == null || !matches.Any())
            {
                return null;
            }
            var entityToMatchType = entityToMatch.GetType();
            foreach (var match in matches)
            {
                var otherType = match.GetType();
                if (IsSameType(entityToMatchType, otherType))
                {
                    return match;
                }
            }

            // Applies the same test as the loop, so when the loop finds nothing this yields null.
            return matches.FirstOrDefault(match => IsSameType(entityToMatchType, match.GetType()));
        }

        /// <summary>
        /// True for identical types, for types sharing a direct base type, or when either type
        /// derives from the other; two types that both derive directly from object therefore also
        /// count as the same.
        /// </summary>
        private static bool IsSameType(Type type1, Type type2)
        {
            return type1.BaseType == type2.BaseType || type2.IsSubclassOf(type1) || type1.IsSubclassOf(type2);
        }

    }
}
