/*
 * Builds an XML permissions report together with side text files that list group members. A caller
 * first calls CreateGlobalEntityNode for each ACL entity of an item, then CreatePermissionNode for
 * each permission, and then AddItemUserPermissions to hang one E element per entity under that
 * Perm node. The output holds a Permissions list with one Permission element per distinct
 * permission name, and an Items list with one Item element per item; each Item holds its Perm
 * elements and an Entities element. Four dictionaries cache the nodes already created, so repeated
 * calls for the same item or permission reuse one element. Save writes the document into the
 * reports folder, which is created on first need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic.Reports;
using Group = Talnelio.Common.Security.Group;

namespace Talnelio.DE2.BusinessLogic.Security
{
    /// <summary>
    /// Uses the document _report, the element _infoNode, CloseReport, XmlReport and Xml from the
    /// base Report; this class only adds elements to the document and writes files.
    /// </summary>
    internal class ItemPermissionReport : Report
    {
        #region Private Fields

        private readonly XmlNode _itemsNode;
        private readonly XmlNode _permissionsNode;

        /// <summary>
        /// Item element per item, filled only by GetOrCreateItemNode; lookups use InfoItem's own
        /// equality.
        /// </summary>
        private readonly Dictionary<InfoItem, XmlNode> _itemToItemNodes = new Dictionary<InfoItem, XmlNode>();
        /// <summary>
        /// Entities child of each Item element, created lazily the first time an entity is added
        /// for that item.
        /// </summary>
        private readonly Dictionary<InfoItem, XmlNode> _itemToEntitiesNode = new Dictionary<InfoItem, XmlNode>();
        /// <summary>
        /// Global Permission elements keyed by permission Name only, so a later permission with the
        /// same Name but a different DisplayName reuses the first element.
        /// </summary>
        private readonly Dictionary<string, XmlNode> _handledPermissions = new Dictionary<string, XmlNode>();
        /// <summary>
        /// Per-item Perm elements keyed by item Url plus "#" plus permission Name; for example, Url
        /// "/Docs" and permission "Read" give the key "/Docs#Read".
        /// </summary>
        private readonly Dictionary<string, XmlNode> _handledPermissionsForItem = new Dictionary<string, XmlNode>();
        /// <summary>
        /// Target folder for both the group member files and the saved XML; it may not exist until
        /// MakeSureReportsFolderExists creates it.
        /// </summary>
        private readonly string _permissionsReportsFolder = string.Empty;
        
        #endregion

        #region Private Methods

        public ItemPermissionReport(string permissionsReportsFolder)
        {
            // Prepended so the stylesheet instruction sits before the document element; the
            // referenced xsl is one of the two files MakeSureReportsFolderExists copies into the
            // folder.
            XmlProcessingInstruction stylesheetNode = _report.CreateProcessingInstruction("xml-stylesheet", "type='text/xsl' href='UserPermissionsReportViewer.xsl'");
            _report.PrependChild(stylesheetNode);

            // Permissions is appended before Items, which fixes their order under the info
            // element.
            _permissionsNode = _report.CreateNode(XmlNodeType.Element, "Permissions", "");
            _infoNode.AppendChild(_permissionsNode);

            _itemsNode = _report.CreateNode(XmlNodeType.Element, "Items", "");
            _infoNode.AppendChild(_itemsNode);


            _permissionsReportsFolder = permissionsReportsFolder;

        }

        /// <summary>
        /// Throws ArgumentNullException for a null item or entity. The new E element carries only
        /// the CP flag; in StartItemPermissionReportCommand the E elements under each Perm are
        /// appended in the same ACL order as the entity E elements under Entities.
        /// </summary>
        public void AddItemUserPermissions(InfoItem item, SecurityEntity entity, SecurityPermissionCollection permissions, XmlNode permissionNode, SecurityPermission permission)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (entity == null) throw new ArgumentNullException("entity");

            XmlNode entityPermissionNode = _report.CreateElement("E");

            XmlAttribute currentPermissionAttribute = _report.CreateAttribute("CP");
            // The flag is the text of a bool, "True" or "False".
            currentPermissionAttribute.Value = EntityHasCurrentPermission(permissions, permission);
            entityPermissionNode.Attributes.Append(currentPermissionAttribute);

            permissionNode.AppendChild(entityPermissionNode);
        }

        /// <summary>
        /// Makes sure the Item and Entities elements exist, then appends a new E element with DN
        /// (display name) and T ("Group" or "User"). Each call adds another E element, even for an
        /// entity that was already added, and the new element is returned.
        /// </summary>
        public XmlNode CreateGlobalEntityNode(InfoItem item, SecurityEntity entity)
        {

            GetOrCreateItemNode(item);
            XmlNode entitiesNode = GetOrCreateItemEntitiesNode(item);

            XmlNode entityNode = _report.CreateElement("E");

            XmlAttribute uidAttribute = _report.CreateAttribute("DN");
            uidAttribute.Value = entity.DisplayName;
            entityNode.Attributes.Append(uidAttribute);

            XmlAttribute entityTypeAttribute = _report.CreateAttribute("T");
            // Any entity that is not a Group, as aliased at the top of the file, is labelled
            // "User".
            entityTypeAttribute.Value = (entity is Group) ? "Group" : "User";
            entityNode.Attributes.Append(entityTypeAttribute);

            if (entity is Group)
            {
                var group = (Group) entity;
                // A group without members gets no side file and no Members attribute.
                if (group.Members.Count > 0)
                {
                    SaveGroupMembers(group, entityNode);
                }
            }

            entitiesNode.AppendChild(entityNode);

            return entityNode;
        }

        /// <summary>
        /// Writes a text file that starts with a blank line, followed by one "DisplayName: …, Name:
        /// …" line per member. The file is named from the group Id; for example, Id "DOM\Admins"
        /// gives "Group-'DOM_Admins' members.txt". The file name, without its folder, is then
        /// stored in the group element's Members attribute.
        /// </summary>
        private void SaveGroupMembers(Group group, XmlNode groupNode)
        {
            var membersTxt = new StringBuilder();
            membersTxt.AppendLine();
            foreach (var member in group.Members)
            {
                membersTxt.AppendLine("DisplayName: " + member.DisplayName + " , Name: " + member.Name);
            }
            string groupMembersFileName = string.Format("Group-'{0}' members.txt", group.Id);
            groupMembersFileName = groupMembersFileName.Replace(@"\", "_");
            // Every remaining character that is invalid in a file name, such as ':' or '"',
            // becomes '_'.
            groupMembersFileName = SanitizeFilename(groupMembersFileName);
            string groupMembersFilePath = _permissionsReportsFolder + "\\" + groupMembersFileName;
            // When the folder cannot be created, nothing is written and the Members attribute is
            // not added.
            if (!MakeSureReportsFolderExists()) return;
            // File.CreateText replaces any existing file of that name, so a group reported again
            // for another item rewrites the same file.
            using (StreamWriter outfile = File.CreateText(groupMembersFilePath))
            {
                outfile.Write(membersTxt.ToString());
                outfile.Flush();
                outfile.Close();
            }
            XmlAttribute membersFileAttribute = _report.CreateAttribute("Members");
            membersFileAttribute.Value = groupMembersFileName;
            groupNode.Attributes.Append(membersFileAttribute);
        }

        /// <summary>
        /// Replaces each character from Path.GetInvalidFileNameChars with '_' and leaves all other
        /// characters unchanged.
        /// </summary>
        private static string SanitizeFilename(string fileName)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            return fileName;
        }

        /// <summary>
        /// Returns the cached Entities element, or creates it once per item and appends it after
        /// whatever children the Item element already has.
        /// </summary>
        private XmlNode GetOrCreateItemEntitiesNode(InfoItem item)
        {
            if (_itemToEntitiesNode.ContainsKey(item))
            {
                return _itemToEntitiesNode[item];
            }

            XmlNode itemNode = GetOrCreateItemNode(item);
            XmlNode entitiesNode = _report.CreateElement("Entities");
            itemNode.AppendChild(entitiesNode);
            _itemToEntitiesNode[item] = entitiesNode;

            return entitiesNode;
        }

        /// <summary>
        /// Linear scan that compares with the == operator and stops at the first match; an empty
        /// collection gives "False".
        /// </summary>
        private static string EntityHasCurrentPermission(SecurityPermissionCollection permissions, SecurityPermission permission)
        {
            bool entityHasPermission = false;
            for (int i = 0; i < permissions.Count; i++)
            {
                if (permissions[i] == permission)
                {
                    entityHasPermission = true;
                    break;
                }
            }
            return entityHasPermission.ToString();
        }

        /// <summary>
        /// Adds the global Permission element the first time a permission Name is seen. It then
        /// returns the cached Perm element for the item Url and Name, or builds a new one with DN,
        /// Name and V (the first element of permission.Value) under the Item element. The global
        /// step runs outside the try block, so its exceptions reach the caller.
        /// </summary>
        public XmlNode CreatePermissionNode(InfoItem item, SecurityPermission permission)
        {
            if (_handledPermissions.ContainsKey(permission.Name) == false)
            {
                CreateGlobalPermissionNode(permission);
            }

            try
            {
                if (_handledPermissionsForItem.ContainsKey(item.Url + "#" + permission.Name))
                {
                    return _handledPermissionsForItem[item.Url + "#" + permission.Name];
                }

                XmlNode permissionNode = _report.CreateNode(XmlNodeType.Element, "Perm", "");

                XmlAttribute displayNameAttribute = _report.CreateAttribute("DN");
                displayNameAttribute.Value = permission.DisplayName;
                permissionNode.Attributes.Append(displayNameAttribute);

                XmlAttribute nameAttribute = _report.CreateAttribute("Name");
                nameAttribute.Value = permission.Name;
                permissionNode.Attributes.Append(nameAttribute);

                XmlAttribute valueAttribute = _report.CreateAttribute("V");
                valueAttribute.Value = permission.Value[0].ToString();
                permissionNode.Attributes.Append(valueAttribute);

                XmlNode itemPermissionNode = GetOrCreateItemNode(item);
                itemPermissionNode.AppendChild(permissionNode);

                _handledPermissionsForItem[item.Url + "#" + permission.Name] = permissionNode;

                return permissionNode;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the report-wide Permission element with the long attribute names DisplayName,
        /// Name and Value, and registers it by Name so that CreatePermissionNode creates it only
        /// once.
        /// </summary>
        private void CreateGlobalPermissionNode(SecurityPermission permission)
        {
            XmlNode permissionNode = _report.CreateNode(XmlNodeType.Element, "Permission", "");

            XmlAttribute displayNameAttribute = _report.CreateAttribute("DisplayName");
            displayNameAttribute.Value = permission.DisplayName;
            permissionNode.Attributes.Append(displayNameAttribute);

            XmlAttribute nameAttribute = _report.CreateAttribute("Name");
            nameAttribute.Value = permission.Name;
            permissionNode.Attributes.Append(nameAttribute);

            XmlAttribute valueAttribute = _report.CreateAttribute("Value");
            valueAttribute.Value = permission.Value[0].ToString();
            permissionNode.Attributes.Append(valueAttribute);

            _permissionsNode.AppendChild(permissionNode);

            _handledPermissions[permission.Name] = permissionNode;
        }

        /// <summary>
        /// Returns the cached Item element or creates one with DisplayName, Url and Type, the
        /// runtime class name of the item. The element is appended under Items and registered, so
        /// the Add below cannot meet a duplicate key.
        /// </summary>
        private XmlNode GetOrCreateItemNode(InfoItem item)
        {
            if (_itemToItemNodes.ContainsKey(item))
            {
                return _itemToItemNodes[item];
            }

            XmlNode itemNode = _report.CreateNode(XmlNodeType.Element, "Item", "");

            XmlAttribute displayNameAttribute = _report.CreateAttribute("DisplayName");
            displayNameAttribute.Value = item.DisplayName;
            itemNode.Attributes.Append(displayNameAttribute);

            XmlAttribute urlAttribute = _report.CreateAttribute("Url");
            // Uses UrlForReports only when it is a well-formed absolute URI; otherwise, and
            // whenever reading it throws, item.Url is used.
            try
            {
                if (Uri.IsWellFormedUriString(item.UrlForReports, UriKind.Absolute))
                {
                    urlAttribute.Value = item.UrlForReports;
                }
                else
                {
                    urlAttribute.Value = item.Url;
                }
            }
            catch
            {
                urlAttribute.Value = item.Url;
            }
            itemNode.Attributes.Append(urlAttribute);

            XmlAttribute itemTypeAttribute = _report.CreateAttribute("Type");
            itemTypeAttribute.Value = item.GetType().Name;
            itemNode.Attributes.Append(itemTypeAttribute);

            _itemsNode.AppendChild(itemNode);

            _itemToItemNodes.Add(item, itemNode);

            return itemNode;
        }

        /// <summary>
        /// Returns string.Empty when the folder cannot be created, otherwise the full path of the
        /// written XML. The file name embeds the current local time, with ':' and '/' replaced by
        /// '_' because neither may appear in a file name.
        /// </summary>
        public string Save()
        {
            if (!MakeSureReportsFolderExists()) return string.Empty;
            string fullFileName = _permissionsReportsFolder + "\\Security Users Permissions Report " + DateTime.Now.ToString().Replace(':', '_').Replace('/', '_') + ".xml";
            CloseReport();
            XmlReport.Save(fullFileName);
            
            return fullFileName;
        }

        /// <summary>
        /// Returns true when the folder already exists. Otherwise it creates the folder and copies
        /// UserPermissionsReportViewer.xsl and ReportsStyles.css, matched by name without regard to
        /// case, from the parent directory; this copy happens only when the folder is created. Any
        /// exception is logged and gives false.
        /// </summary>
        private bool MakeSureReportsFolderExists()
        {
            if (!Directory.Exists(_permissionsReportsFolder))
            {
                try
                {
                    Directory.CreateDirectory(_permissionsReportsFolder);
                    foreach (FileInfo fficss in Directory.GetParent(_permissionsReportsFolder).EnumerateFiles())
                    {
                        if (string.Compare(fficss.Name, "UserPermissionsReportViewer.xsl", true) == 0 || string.Compare(fficss.Name, "ReportsStyles.css", true) == 0)
                            fficss.CopyTo(_permissionsReportsFolder + "\\" + fficss.Name);
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Error, this, "Failed creating Reports subdirectory", ex);
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
