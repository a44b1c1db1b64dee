/*
 * Builds a migration package for one target list by writing eight parts into streams that a
 * derived class supplies: export settings, lookup map, requirements, view-forms list, root object
 * map, manifest, users and groups, and system data. CreatePackage is the single entry point and
 * writes the parts in a fixed order. The manifest pass walks every item, emitting SPObject entries
 * and resolving each author, editor and member through GetUserIndex or GetGroupIndex against the
 * shared spoUsers, spoGroups and _userGroupUsedIndex. The users/groups file then enumerates those
 * same dictionaries, so it has to be written after the manifest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using Talnelio.SPOMigrationPackage.Models;
using Talnelio.SPOMigrationPackage.Targets;
using Directory = Pri.LongPath.Directory;
using Encoding = System.Text.Encoding;
using File = Pri.LongPath.File;
using FileMode = System.IO.FileMode;

namespace Talnelio.SPOMigrationPackage.Serializer
{
    /// <summary>
    /// Derived classes decide where each part goes by returning a stream from the abstract
    /// Create*Stream methods. Each writer here wraps the returned stream in a StreamWriter inside a
    /// using, so disposing the writer also disposes the stream, and the stream belongs to this
    /// class once it is returned.
    /// </summary>
    public abstract class PackageSerializer
    {
        /// <summary>
        /// Renames property keys after any OWS prefix is removed and before the reserved-name check
        /// and the field lookup. For example, a key "Version" is treated as "_UIVersionString" in
        /// both the FieldValues and Properties output.
        /// </summary>
        private readonly Dictionary<string, string> _visibleFieldsMapper = new Dictionary<string, string>
        {
            { "Version", "_UIVersionString" }
        };

        /// <summary>
        /// Property names that are never written as FieldValue or Property entries. Names are
        /// compared with StringComparer.InvariantCultureIgnoreCase after prefix stripping and
        /// mapping, so "_level" is skipped just like "_Level".
        /// </summary>
        private readonly string[] _reservedFields = new string[]
        {
            "DocConcurrencyNumber",
            "_ModerationStatus",
            "ExtendedFilterDimension1",
            "ExtendedFilterDimension2",
            "ExtendedFilterDimension3",
            "_dlc_DocId",
            "_dlc_DocIdPersistId",
            "SharedWithDetails",
            "Ordering",
            "ApprovalStatus",
            "_IsCurrentVersion",
            "_CopySource",
            "InstanceID",
            "_UIVersion",
            "ItemChildCount",
            "FolderChildCount",
            "_SharedFileIndex",
            "FileLeafRef",
            "MetaInfo",
            "PermMask",
            "_Level"
        };

        private const string SpManifestXHeader = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n";

        /// <summary>
        /// Forwarded unchanged to every GetPropertyValue call. Nothing in this class assigns it, so
        /// it keeps its default false unless a derived class sets it.
        /// </summary>
        protected bool isDataItem;

        /// <summary>
        /// Incremented once per item in CreateManifest, after that item's tags are written, so
        /// every element written for one item carries the same RenderingOrder. The first item gets
        /// 0 and the second gets 1. CreatePackage does not reset it, so a second package from the
        /// same instance continues the numbering.
        /// </summary>
        private int renderingOrderCounter;

        /// <summary>
        /// Passed to every user and group index lookup and cleared at the end of CreatePackage.
        /// spoUsers and spoGroups are not cleared there.
        /// </summary>
        public List<string> _userGroupUsedIndex = new List<string>();

        /// <summary>
        /// Maps each user to the index string that is written as the User Id in the users/groups
        /// file and as Author, ModifiedBy or member Index in the manifest. Lookups rely on
        /// SpoUser's own equality, since it is the dictionary key.
        /// </summary>
        private readonly Dictionary<SpoUser, string> spoUsers = new Dictionary<SpoUser, string>();
        private readonly Dictionary<SpoGroup, string> spoGroups = new Dictionary<SpoGroup, string>();

        /// <summary>
        /// Each stream factory is called exactly once per CreatePackage call, by the writer method
        /// for that part.
        /// </summary>
        protected abstract Stream CreateExportSettingsStream();

        protected abstract Stream CreateLookupListMapStream();

        protected abstract Stream CreateRequirementsStream();

        protected abstract Stream CreateViewFormsListStream();

        protected abstract Stream CreateRootObjectMapStream();

        protected abstract Stream CreateUserGroupStream();

        protected abstract Stream CreateManifestStream();

        protected abstract Stream CreateSystemDataStream();

        /// <summary>
        /// The order matters. The manifest must come before CreateUsersGroupsFile because the
        /// users/groups file lists whatever spoUsers and spoGroups hold after the manifest's index
        /// lookups. roleAssignments is enumerated here by Any() and again in CreateManifest, so the
        /// sequence must support being enumerated more than once.
        /// </summary>
        public void CreatePackage(SpTarget spTarget, List<SpoItem> items, IEnumerable<RoleAssignment> roleAssignments)
        {
            // Writes "Use Native Property : 1" when at least one role assignment is supplied,
            // otherwise 0.
            CreateExportSettings(roleAssignments.Any());

            CreateLookupMapFile();
            CreateRequirementsFile();
            CreateViewFormsListFile();
            CreateRootObjectMap(spTarget);
            CreateManifest(spTarget, items, roleAssignments);
            CreateUsersGroupsFile();
            CreateSystemData(spTarget);

            // Resets only the used-index list. The user and group dictionaries and
            // renderingOrderCounter keep their contents for the next call.
            _userGroupUsedIndex.Clear();
        }

        /// <summary>
        /// Dispatches on runtime type. An SpoUser goes to GetUserIndex, and anything else is
        /// treated as an SpoGroup through an as-cast. The index string that comes back is parsed
        /// with int.Parse, so it must be plain integer text, otherwise a FormatException is thrown.
        /// </summary>
        public int GetUserGroupXmlIndex(object entity)
        {
            return int.Parse(entity is SpoUser spoUser ? spoUser.GetUserIndex(spoUsers,_userGroupUsedIndex) : (entity as SpoGroup).GetGroupIndex(spoGroups,_userGroupUsedIndex));
        }


        /// <summary>
        /// Writes a fixed three-part text block. Because it is a verbatim interpolated string, its
        /// line breaks are emitted exactly as they appear in the source. Only the native-property
        /// flag varies.
        /// </summary>
        private void CreateExportSettings(bool roleAssignmentsExported)
        {
            using var writer = new StreamWriter(CreateExportSettingsStream());
            writer.WriteLine($@"Use Native Property : {(roleAssignmentsExported ? "1" : "0")}
Schedule Item : 0
File Exclude Status:
WebUrl,PACKAGEFILENAME");
        }

        /// <summary>
        /// Writes only the CSV header row. No lookup mappings are ever added.
        /// </summary>
        private void CreateLookupMapFile()
        {
            using var writer = new StreamWriter(CreateLookupListMapStream());
            writer.WriteLine("Source Content Type Id, Target Content Type Id, Source Field Name, Target Field Name, ListId, Source Lookup Field Name, Target Lookup Field Name, IsTwoWayRelationship");
        }

        /// <summary>
        /// Writes fixed requirements text listing SPManifest.xml and LookupListsMap.csv as file
        /// dependencies. The manifest name matches the ManifestFile entry written by
        /// CreateSystemData.
        /// </summary>
        private void CreateRequirementsFile()
        {
            using var writer = new StreamWriter(CreateRequirementsStream());
            writer.WriteLine($@"FileDependencies:
SPManifest.xml 80,1,0,0
LookupListsMap.csv 213,1,0,0
-
WebTemplateDependency: 
ClientPackagerVersion: 16,0.0,0,0");
        }

        /// <summary>
        /// Writes only the CSV header row, with no view rows.
        /// </summary>
        private void CreateViewFormsListFile()
        {
            using var writer = new StreamWriter(CreateViewFormsListStream());
            writer.WriteLine("View Type, Managed List Url, Managed Item Url, Lookup List Url");
        }

        /// <summary>
        /// Writes a single RootObjectIdentifier that names the target list as the root. Its
        /// ParentId is the web id, and its Url is the list root folder URL.
        /// </summary>
        private void CreateRootObjectMap(SpTarget spTarget)
        {
            using StreamWriter textWriter = new StreamWriter(CreateRootObjectMapStream());
            using var writer = XmlWriter.Create(textWriter, new XmlWriterSettings
            {
                Indent = true
            });
            writer.WriteStartDocument();
            // The document element carries the urn:root-object-map namespace. Child elements
            // written without an explicit namespace inherit it.
            writer.WriteStartElement("RootObject", "urn:root-object-map");

            writer.WriteStartElement("RootObjectIdentifier");
            writer.WriteAttributeString("Id", spTarget.ListId);
            writer.WriteAttributeString("Type", "List");
            writer.WriteAttributeString("ParentId", spTarget.WebId);
            writer.WriteAttributeString("WebUrl", spTarget.WebUrl);
            writer.WriteAttributeString("Url", spTarget.RootFolderUrl);
            writer.WriteAttributeString("ServerRelativeUrl", "ServerRelative");
            writer.WriteEndElement();//RootObjectIdentifier

            writer.WriteEndElement();//RootObject
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Writes every collected user, then every collected group, in dictionary enumeration
        /// order. The Id of each element is the dictionary value, which is the same index string
        /// the manifest used for that principal.
        /// </summary>
        private void CreateUsersGroupsFile()
        {
            using var textWriter = new StreamWriter(CreateUserGroupStream());
            using var writer = XmlWriter.Create(textWriter, new XmlWriterSettings { Indent = true });
            writer.WriteStartDocument();
            writer.WriteStartElement($"Site", "1.3.0.0");
            writer.WriteStartElement("Users");

            foreach (var user in spoUsers)
            {
                writer.WriteStartElement("User");
                writer.WriteAttributeString("Id", user.Value);
                writer.WriteAttributeString("Name", user.Key.Title);
                writer.WriteAttributeString("LoginName", user.Key.LoginName);
                writer.WriteAttributeString("Description", string.Empty);
                // bool.ToString gives "True" or "False"; ToLower turns these into the "true" or
                // "false" form written here and in the other flags below.
                writer.WriteAttributeString("IsDomainGroup", user.Key.IsDomainGroup.ToString().ToLower());
                writer.WriteAttributeString("SiteAdmin", user.Key.IsSiteAdmin.ToString().ToLower());
                writer.WriteAttributeString("SystemId", user.Key.SystemId.ToString());
                writer.WriteAttributeString("IsDeleted", user.Key.IsDeleted.ToString().ToLower());
                writer.WriteAttributeString("IsPropagatedQualified", "true");
                writer.WriteEndElement();//User
            }

            writer.WriteEndElement();//Users
            writer.WriteStartElement("Groups");

            foreach (var group in spoGroups)
            {
                writer.WriteStartElement("Group");
                writer.WriteAttributeString("Id", group.Value);
                writer.WriteAttributeString("Name", group.Key.Name);
                writer.WriteAttributeString("Description", group.Key.Description);
                writer.WriteAttributeString("OwnerId", group.Key.OwnerId);
                writer.WriteAttributeString("IsOwnerUser", group.Key.IsOwnerUser.ToString().ToLower());
                // A group with no members is written with no child elements. Otherwise each member
                // is written as a User element holding only its index, resolved through the same
                // lookup as the manifest.
                if (group.Key.Members.Any())
                {
                    foreach (SpoUser user in group.Key.Members)
                    {
                        writer.WriteStartElement("User");
                        writer.WriteAttributeString("Index", user.GetUserIndex(spoUsers, _userGroupUsedIndex));
                        writer.WriteEndElement();//User
                    }
                }
                writer.WriteEndElement();//Group
            }

            writer.WriteEndElement();//Groups
            writer.WriteEndElement();//Site
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Writes SPManifest content as UTF-8 through an indented XmlTextWriter. All item SPObjects
        /// are written first, then optionally the role definitions and role assignments, all under
        /// a single SPObjects element.
        /// </summary>
        private void CreateManifest(SpTarget spTarget, IEnumerable<SpoItem> items, IEnumerable<RoleAssignment> roleAssignments)
        {
            using var fileStream = CreateManifestStream();
            using var textWriter = new StreamWriter(fileStream, Encoding.UTF8);
            using var writer = new XmlTextWriter(textWriter)
            {
                Formatting = Formatting.Indented
            };
            writer.WriteStartDocument();
            // Root element in the urn:deployment-manifest-schema namespace, which the nested
            // elements inherit.
            writer.WriteStartElement("SPObjects", "urn:deployment-manifest-schema");

            foreach (var e in items)
            {
                // Type patterns are tested top to bottom and the first match wins, so the case
                // order decides which writer handles an item that matches more than one pattern.
                // An item matching none of them stops the manifest with an exception.
                switch (e)
                {
                    case SpoFile spoFile:
                        WriteFileTag(writer, spoFile, spTarget);
                        renderingOrderCounter++;
                        break;
                    case SpoFolder spoFolder:
                        WriteFolderTag(writer, spoFolder, spTarget);
                        renderingOrderCounter++;
                        break;
                    case SpoDataItem spoDataItem:
                        WriteDataItemTag(writer, spoDataItem, spTarget);
                        renderingOrderCounter++;
                        break;
                    default:
                        throw new Exception($@"Unsupported Type: {typeof(SpoItem)}");
                }
            }

            // Role sections are written only when SpoDeploymentRoles is present, holds at least
            // one role, and at least one role assignment was supplied. If any of these fails, no
            // role data appears in the manifest.
            if (spTarget.SpoDeploymentRoles != null)
            {
                if (spTarget.SpoDeploymentRoles.Roles.Any())
                {
                    if (roleAssignments.Any())
                    {
                        // Definitions are written before assignments, so each RoleId referenced by
                        // an assignment appears earlier in the document.
                        WriteRoleTags(writer, spTarget);
                        WriteRoleAssignment(writer, spTarget, roleAssignments);
                    }
                }
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
        /// <summary>
        /// Wraps all role definitions in one RoleDefinitions SPObject whose Id comes from the
        /// deployment roles. Both ParentId and WebId are the target web id.
        /// </summary>
        private void WriteRoleTags(XmlWriter writer, SpTarget spTarget)
        {
            writer.WriteStartElement("SPObject");
            writer.WriteAttributeString("Id", spTarget.SpoDeploymentRoles.Id);
            writer.WriteAttributeString("ObjectType", "RoleDefinitions");
            writer.WriteAttributeString("ParentId", spTarget.WebId);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("WebUrl", spTarget.WebUrl);
            writer.WriteStartElement("SPRoleDefinitions");

            foreach (var role in spTarget.SpoDeploymentRoles.Roles)
            {
                writer.WriteStartElement("SPRoleDefinition");
                writer.WriteAttributeString("RoleId", role.RoleId.ToString());
                writer.WriteAttributeString("Title", role.Title);
                writer.WriteAttributeString("Description", role.Description);
                writer.WriteAttributeString("PermMask", role.PermMask.ToString());
                writer.WriteAttributeString("Hidden", role.Hidden.ToString().ToLower());
                writer.WriteAttributeString("Order", role.RoleOrder.ToString());
                writer.WriteAttributeString("Type", role.Type.ToString());
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// The fixed id is used both as the SPObject Id and as each assignment's ScopeName, which
        /// ties every SPRoleAssignment to this one container.
        /// </summary>
        private void WriteRoleAssignment(XmlWriter writer, SpTarget spTarget, IEnumerable<RoleAssignment> roleAssignments)
        {
            var roleAssignmentsId = "Site-RoleAssignments";

            writer.WriteStartElement("SPObject");
            writer.WriteAttributeString("Id", roleAssignmentsId);
            writer.WriteAttributeString("ObjectType", "RoleAssignments");
            writer.WriteAttributeString("ParentId", spTarget.WebId);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("WebUrl", spTarget.WebUrl);
            writer.WriteStartElement("SPRoleAssignments");

            foreach (var roleAssignment in roleAssignments)
            {
                writer.WriteStartElement("SPRoleAssignment");
                writer.WriteAttributeString("ScopeName", roleAssignmentsId);
                writer.WriteAttributeString("WebId", spTarget.WebId);
                // TrimStart('/') removes every leading slash, so "/sites/a" becomes "sites/a". The
                // container's WebUrl above keeps the slash.
                writer.WriteAttributeString("WebUrl", spTarget.WebUrl.TrimStart('/'));
                writer.WriteAttributeString("ObjectId", roleAssignment.ObjectId);
                writer.WriteAttributeString("ObjectType", $"{roleAssignment.ObjectType}");
                writer.WriteAttributeString("ObjectUrl", roleAssignment.ObjectUrl.TrimStart('/'));
                writer.WriteAttributeString("OwnerType", "true");
                // Each role assignment lists its role/principal pairs as Assignment children.
                // RoleId and PrincipalId are written through string interpolation, so their
                // default text form is used.
                foreach (var assignment in roleAssignment.Assignments)
                {
                    writer.WriteStartElement("Assignment");
                    writer.WriteAttributeString("RoleId", $"{assignment.RoleId}");
                    writer.WriteAttributeString("PrincipalId", $"{assignment.PrincipalId}");
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes two SPObjects per file: an SPFile carrying content and file-level properties,
        /// then an SPListItem carrying field values. The list item gets a fresh GUID as its Id and
        /// points back to the file through StableId set to the file Id.
        /// </summary>
        private void WriteFileTag(XmlWriter writer, SpoFile spoFile, SpTarget spTarget)
        {
            writer.WriteStartElement("SPObject");
            writer.WriteAttributeString("Id", spoFile.Id);
            writer.WriteAttributeString("ObjectType", "SPFile");
            writer.WriteAttributeString("ParentId", spoFile.ParentFolderId);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("WebUrl", spTarget.WebUrl);
            writer.WriteAttributeString("Url", spoFile.Url);

            writer.WriteStartElement("File");

            // Computes the web-relative path. Each '#' is first replaced by Uri.HexEscape('+'),
            // which is "%2B", and UrlDecode then turns that into '+'. For example, Url
            // "/sites/a/Docs/x#1.txt" with WebUrl "/sites/a" (length 8) becomes
            // "/sites/a/Docs/x+1.txt" and is cut at index 9 to give "Docs/x+1.txt". The file URL
            // must be longer than the decoded web URL, or Substring throws
            // ArgumentOutOfRangeException.
            var webUrl = HttpUtility.UrlDecode(spoFile.Url.Replace("#", Uri.HexEscape('+')))
                .Substring(HttpUtility.UrlDecode(spTarget.WebUrl).Length + 1);

            writer.WriteAttributeString("Url", webUrl);
            writer.WriteAttributeString("Id", spoFile.Id);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("WebUrl", spTarget.WebUrl);
            writer.WriteAttributeString("Name", spoFile.Name);
            writer.WriteAttributeString("RenderingOrder", renderingOrderCounter.ToString());
            writer.WriteAttributeString("ListId", spTarget.ListId);
            writer.WriteAttributeString("ParentId", spoFile.ParentFolderId);

            if (!string.IsNullOrEmpty(spoFile.CheckinComment)) writer.WriteAttributeString("CheckinComment", spoFile.CheckinComment);
            writer.WriteAttributeString("TimeCreated", spoFile.TimeCreated);
            writer.WriteAttributeString("TimeLastModified", spoFile.TimeLastModified);
            writer.WriteAttributeString("Version", spoFile.Version);

            // Without versions, the content stream, author, editor and properties go directly on
            // the File element. With versions, the outer File has none of these and each version
            // is written as a nested File inside Versions.
            if (!spoFile.HasVersions)
            {
                writer.WriteAttributeString("FileValue", spoFile.FileValue);

                if (spoFile.Author != null)
                {
                    writer.WriteAttributeString("Author", spoFile.Author.GetUserIndex(spoUsers, _userGroupUsedIndex));
                }

                if (spoFile.ModifiedBy != null)
                {
                    writer.WriteAttributeString("ModifiedBy", spoFile.ModifiedBy.GetUserIndex(spoUsers, _userGroupUsedIndex));
                }

                if (spoFile.Properties != null && spoFile.Properties.Count > 0)
                {
                    WriteFileFolderProperties(writer, spoFile);
                }
            }
            else
            {
                writer.WriteStartElement("Versions");
                foreach (var version in spoFile.Versions)
                {
                    // Each version must be an SpoFile, or the cast throws InvalidCastException.
                    // Versions reuse the parent's Id and relative Url and differ only in their own
                    // metadata and content.
                    var versionSpoFile = (SpoFile)version;
                    writer.WriteStartElement("File");
                    writer.WriteAttributeString("Url", webUrl);
                    writer.WriteAttributeString("Id", spoFile.Id);
                    writer.WriteAttributeString("WebId", spTarget.WebId);
                    writer.WriteAttributeString("Name", versionSpoFile.Name);
                    writer.WriteAttributeString("TimeCreated", versionSpoFile.TimeCreated);
                    if (!string.IsNullOrEmpty(versionSpoFile.CheckinComment))
                    {
                        writer.WriteAttributeString("CheckinComment", versionSpoFile.CheckinComment);
                    }
                    writer.WriteAttributeString("TimeLastModified", versionSpoFile.TimeLastModified);
                    writer.WriteAttributeString("Version", versionSpoFile.Version);
                    writer.WriteAttributeString("FileValue", versionSpoFile.FileValue);

                    if (versionSpoFile.Author != null)
                    {
                        writer.WriteAttributeString("Author", versionSpoFile.Author.GetUserIndex(spoUsers, _userGroupUsedIndex));
                    }

                    if (versionSpoFile.ModifiedBy != null)
                    {
                        writer.WriteAttributeString("ModifiedBy", versionSpoFile.ModifiedBy.GetUserIndex(spoUsers, _userGroupUsedIndex));
                    }


                    if (versionSpoFile.Properties != null && versionSpoFile.Properties.Count > 0)
                    {
                        WriteFileFolderProperties(writer, versionSpoFile);
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

            // Generated anew on every call, so the list item's Id differs from run to run.
            // StableId is what links the item to its file.
            var uniqueId = Guid.NewGuid().ToString();

            writer.WriteStartElement("SPObject");
            writer.WriteAttributeString("Id", uniqueId);
            writer.WriteAttributeString("ObjectType", "SPListItem");
            writer.WriteAttributeString("ParentId", spTarget.ListId);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("WebUrl", spTarget.WebUrl);
            writer.WriteAttributeString("Url", spoFile.Url);

            writer.WriteStartElement("ListItem");
            writer.WriteAttributeString("Path", webUrl);
            writer.WriteAttributeString("FileSystemObjectType", "File");
            writer.WriteAttributeString("ParentFolderId", spoFile.ParentFolderId);
            writer.WriteAttributeString("DocumentType", "Document");
            writer.WriteAttributeString("Id", uniqueId);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("ListId", spTarget.ListId);
            writer.WriteAttributeString("Name", spoFile.Name);
            // The directory path is the constant "Documents" here, unlike folders and data items,
            // which derive it from the URL.
            writer.WriteAttributeString("DirectoryPath", "Documents");
            writer.WriteAttributeString("RenderingOrder", renderingOrderCounter.ToString());
            writer.WriteAttributeString("StableId", spoFile.Id);
            writer.WriteAttributeString("Version", spoFile.Version);
            writer.WriteAttributeString("ContentTypeId", spoFile.ContentTypeId);

            if (spoFile.Author != null)
            {
                writer.WriteAttributeString("Author", spoFile.Author.GetUserIndex(spoUsers, _userGroupUsedIndex));
            }

            if (spoFile.ModifiedBy != null)
            {
                writer.WriteAttributeString("ModifiedBy", spoFile.ModifiedBy.GetUserIndex(spoUsers, _userGroupUsedIndex));
            }

            writer.WriteAttributeString("TimeCreated", spoFile.TimeCreated);
            writer.WriteAttributeString("TimeLastModified", spoFile.TimeLastModified);
            writer.WriteAttributeString("ModerationStatus", spoFile.ModerationStatus);
            // Field values of the current file go on the top-level ListItem. Each version below
            // gets its own FieldValues computed from that version's properties.
            WriteListItemFieldValues(writer, spoFile, spTarget);

            if (spoFile.HasVersions)
            {
                writer.WriteStartElement("Versions");

                foreach (var version in spoFile.Versions)
                {
                    var versionSpoFile = (SpoFile)version;
                    writer.WriteStartElement("ListItem");
                    writer.WriteAttributeString("Id", spoFile.Id);
                    writer.WriteAttributeString("WebId", spTarget.WebId);
                    writer.WriteAttributeString("ListId", spTarget.ListId);
                    writer.WriteAttributeString("Name", versionSpoFile.Name);
                    writer.WriteAttributeString("DirectoryPath", "Documents");
                    writer.WriteAttributeString("RenderingOrder", renderingOrderCounter.ToString());
                    writer.WriteAttributeString("Version", versionSpoFile.Version);

                    if (versionSpoFile.Author != null)
                    {
                        writer.WriteAttributeString("Author", versionSpoFile.Author.GetUserIndex(spoUsers, _userGroupUsedIndex));
                    }

                    if (versionSpoFile.ModifiedBy != null)
                    {
                        writer.WriteAttributeString("ModifiedBy", versionSpoFile.ModifiedBy.GetUserIndex(spoUsers, _userGroupUsedIndex));
                    }

                    writer.WriteAttributeString("TimeLastModified", versionSpoFile.TimeLastModified);
                    writer.WriteAttributeString("TimeCreated", versionSpoFile.TimeCreated);
                    writer.WriteAttributeString("ModerationStatus", versionSpoFile.ModerationStatus);
                    WriteListItemFieldValues(writer, versionSpoFile, spTarget);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Like WriteFileTag, this writes an SPFolder object followed by an SPListItem linked by
        /// StableId. spoFolder.Url is the parent location, and the folder's own URL is built by
        /// combining it with Name.
        /// </summary>
        private void WriteFolderTag(XmlWriter writer, SpoFolder spoFolder, SpTarget spTarget)
        {
            writer.WriteStartElement("SPObject");
            writer.WriteAttributeString("Id", spoFolder.Id);
            writer.WriteAttributeString("ObjectType", "SPFolder");
            writer.WriteAttributeString("ParentId", spoFolder.ParentFolderId);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("WebUrl", spTarget.WebUrl);

            var folderUrl = Utils.CombineUrl(spoFolder.Url, spoFolder.Name);
            writer.WriteAttributeString("Url", folderUrl);

            writer.WriteStartElement("Folder");

            // Relative path of the parent under the web. GetUrlSegment returns an empty string if
            // slicing fails, in which case the path written is just the combination with Name.
            var folderDirectoryPath = GetUrlSegment(spTarget.WebUrl, spoFolder.Url);
            folderDirectoryPath = Utils.CombineUrl(folderDirectoryPath, spoFolder.Name);

            writer.WriteAttributeString("Url", folderDirectoryPath);
            writer.WriteAttributeString("Id", spoFolder.Id);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("WebUrl", spTarget.WebUrl);
            writer.WriteAttributeString("Name", spoFolder.Name);
            writer.WriteAttributeString("RenderingOrder", renderingOrderCounter.ToString());
            writer.WriteAttributeString("ListId", spTarget.ListId);
            writer.WriteAttributeString("ParentFolderId", spoFolder.ParentFolderId);
            writer.WriteAttributeString("TimeCreated", spoFolder.TimeCreated);
            writer.WriteAttributeString("TimeLastModified", spoFolder.TimeLastModified);
            writer.WriteAttributeString("FolderType", "Default");

            if (spoFolder.Author != null) writer.WriteAttributeString("Author", spoFolder.Author.GetUserIndex(spoUsers, _userGroupUsedIndex));
            if (spoFolder.ModifiedBy != null) writer.WriteAttributeString("ModifiedBy", spoFolder.ModifiedBy.GetUserIndex(spoUsers, _userGroupUsedIndex));
            if (spoFolder.Properties != null && spoFolder.Properties.Count > 0)
            {
                WriteFileFolderProperties(writer, spoFolder);
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

            var uniqueId = Guid.NewGuid().ToString();

            writer.WriteStartElement("SPObject");
            writer.WriteAttributeString("Id", uniqueId);
            writer.WriteAttributeString("ObjectType", "SPListItem");
            writer.WriteAttributeString("ParentId", spTarget.ListId);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("WebUrl", spTarget.WebUrl);
            writer.WriteAttributeString("Url", spoFolder.Url);

            writer.WriteStartElement("ListItem");
            writer.WriteAttributeString("Path", folderDirectoryPath);
            writer.WriteAttributeString("FileSystemObjectType", "Folder");
            writer.WriteAttributeString("ParentFolderId", spoFolder.ParentFolderId);
            writer.WriteAttributeString("Id", uniqueId);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("ListId", spTarget.ListId);
            writer.WriteAttributeString("Name", spoFolder.Name);
            // Substring(1) drops the first character, so a Url of "/sites/a/Docs" becomes
            // "sites/a/Docs". An empty Url throws ArgumentOutOfRangeException.
            writer.WriteAttributeString("DirectoryPath", spoFolder.Url.Substring(1));
            writer.WriteAttributeString("DocumentType", "Directory");
            writer.WriteAttributeString("RenderingOrder", renderingOrderCounter.ToString());
            writer.WriteAttributeString("StableId", spoFolder.Id);
            writer.WriteAttributeString("Version", spoFolder.Version);
            writer.WriteAttributeString("ContentTypeId", spoFolder.ContentTypeId);

            if (spoFolder.Author != null) writer.WriteAttributeString("Author", spoFolder.Author.GetUserIndex(spoUsers, _userGroupUsedIndex));
            if (spoFolder.ModifiedBy != null) writer.WriteAttributeString("ModifiedBy", spoFolder.ModifiedBy.GetUserIndex(spoUsers, _userGroupUsedIndex));

            writer.WriteAttributeString("TimeLastModified", spoFolder.TimeLastModified);
            writer.WriteAttributeString("TimeCreated", spoFolder.TimeCreated);
            writer.WriteAttributeString("ModerationStatus", spoFolder.ModerationStatus);
            WriteListItemFieldValues(writer, spoFolder, spTarget);

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a single SPListItem for a list item, with no SPFile object. When versions exist,
        /// metadata comes from the newest approved version, and the full version history and any
        /// attachments are nested inside.
        /// </summary>
        private void WriteDataItemTag(XmlWriter writer, SpoDataItem spoDataItem, SpTarget spTarget)
        {
            var path = HttpUtility.UrlDecode(spoDataItem.Url);
            // Takes the text between the first character and the last slash. For
            // "/sites/a/Lists/T/1_.000", the last '/' is at index 16, so Substring(1, 15) gives
            // "sites/a/Lists/T". A path with no slash gives LastIndexOf -1, and Substring then
            // throws.
            var directoryPath = path.Substring(1, path.LastIndexOf("/", StringComparison.Ordinal) - 1);
            // Web-relative path. With web URL "/sites/a" (length 8), the same path is cut at index
            // 9 to give "Lists/T/1_.000".
            var itemFileDirectoryPath = path.Substring(HttpUtility.UrlDecode(spTarget.WebUrl).Length + 1);
            var uniqueId = Guid.NewGuid().ToString();

            SpoDataItem latestVersion = spoDataItem;

            if (spoDataItem.HasVersions)
            {
                // Picks, among versions whose ModerationStatus is "0", the one ordered first by
                // descending Version. If none qualify, the item itself is used. Elements must be
                // SpoDataItem for the cast.
                var spoDIOrkVersion = (SpoDataItem)spoDataItem.Versions.Where(item => item.ModerationStatus == "0").OrderByDescending(item => item.Version).FirstOrDefault();
                if (spoDIOrkVersion != null) latestVersion = spoDIOrkVersion;
            }

            writer.WriteStartElement("SPObject");
            writer.WriteAttributeString("Id", uniqueId);
            writer.WriteAttributeString("ObjectType", "SPListItem");
            writer.WriteAttributeString("ParentId", spTarget.ListId);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("WebUrl", spTarget.WebUrl);
            writer.WriteAttributeString("Url", path);

            writer.WriteStartElement("ListItem");
            writer.WriteAttributeString("Path", itemFileDirectoryPath);
            writer.WriteAttributeString("FileSystemObjectType", "File");
            writer.WriteAttributeString("ParentFolderId", spoDataItem.ParentFolderId);
            writer.WriteAttributeString("DocumentType", "Document");
            writer.WriteAttributeString("Id", uniqueId);
            writer.WriteAttributeString("WebId", spTarget.WebId);
            writer.WriteAttributeString("ListId", spTarget.ListId);
            writer.WriteAttributeString("Name", spoDataItem.Name);
            writer.WriteAttributeString("DirectoryPath", directoryPath);
            writer.WriteAttributeString("RenderingOrder", renderingOrderCounter.ToString());
            writer.WriteAttributeString("StableId", spoDataItem.Id);
            writer.WriteAttributeString("ContentTypeId", spoDataItem.ContentTypeId);

            // Author is taken from the item itself. ModifiedBy, Version, times, moderation status
            // and field values all come from the selected version.
            if (spoDataItem.Author != null)
            {
                writer.WriteAttributeString("Author", spoDataItem.Author.GetUserIndex(spoUsers, _userGroupUsedIndex));
            }

            if (latestVersion.ModifiedBy != null)
            {
                writer.WriteAttributeString("ModifiedBy", latestVersion.ModifiedBy.GetUserIndex(spoUsers, _userGroupUsedIndex));
            }

            writer.WriteAttributeString("Version", latestVersion.Version);
            writer.WriteAttributeString("TimeCreated", latestVersion.TimeCreated);
            writer.WriteAttributeString("TimeLastModified", latestVersion.TimeLastModified);
            writer.WriteAttributeString("ModerationStatus", latestVersion.ModerationStatus);
            WriteListItemFieldValues(writer, latestVersion, spTarget);

            if (spoDataItem.HasVersions)
            {
                writer.WriteStartElement("Versions");

                // Declaring the loop variable as SpoDataItem casts each version, so any other
                // element type throws InvalidCastException. Every version reuses the item's Id and
                // directory path.
                foreach (SpoDataItem version in spoDataItem.Versions)
                {
                    writer.WriteStartElement("ListItem");
                    writer.WriteAttributeString("Id", spoDataItem.Id);
                    writer.WriteAttributeString("WebId", spTarget.WebId);
                    writer.WriteAttributeString("ListId", spTarget.ListId);
                    writer.WriteAttributeString("Name", version.Name);
                    writer.WriteAttributeString("DirectoryPath", directoryPath);
                    writer.WriteAttributeString("RenderingOrder", renderingOrderCounter.ToString());
                    writer.WriteAttributeString("Version", version.Version);
                    writer.WriteAttributeString("ContentTypeId", version.ContentTypeId);

                    if (version.Author != null)
                    {
                        writer.WriteAttributeString("Author", version.Author.GetUserIndex(spoUsers, _userGroupUsedIndex));
                    }

                    if (version.ModifiedBy != null)
                    {
                        writer.WriteAttributeString("ModifiedBy", version.ModifiedBy.GetUserIndex(spoUsers, _userGroupUsedIndex));
                    }

                    writer.WriteAttributeString("TimeLastModified", version.TimeLastModified);
                    writer.WriteAttributeString("TimeCreated", version.TimeCreated);
                    writer.WriteAttributeString("ModerationStatus", version.ModerationStatus);
                    WriteListItemFieldValues(writer, version, spTarget);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            // Attachments are written inside the ListItem, after Versions, and only when the item
            // reports having attachments.
            if (spoDataItem.HasAttachments) WriteAttachments(writer, spoDataItem, spTarget);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// For each property key: any OWS prefix is removed (Replace strips every occurrence, not
        /// only the leading one), the name is mapped, reserved names are skipped, and the resulting
        /// name must exist in ColumnNameToFieldId. The value is fetched with the original key and
        /// written only when it is non-empty.
        /// </summary>
        private void WriteListItemFieldValues(XmlWriter writer, SpoItem spoItem, SpTarget spTarget)
        {
            writer.WriteStartElement("FieldValues");
            foreach (var prKey in spoItem.Properties.Keys)
            {
                var propName = prKey;
                if (prKey.StartsWith(SpPackagesConsts.OWSPrefix))
                {
                    propName = prKey.Replace(SpPackagesConsts.OWSPrefix, string.Empty);
                }

                if (_visibleFieldsMapper.ContainsKey(propName))
                {
                    propName = _visibleFieldsMapper[propName];
                }

                // A key such as "Version" is first mapped to "_UIVersionString". It survives here
                // only because that name is not reserved, and it is then emitted only if the
                // target has a column by that name.
                if (!_reservedFields.Contains(propName, StringComparer.InvariantCultureIgnoreCase))
                {
                    if (spTarget.ColumnNameToFieldId.TryGetValue(propName, out var fieldId))
                    {
                        var value = spoItem.GetPropertyValue(prKey, spoUsers, spoGroups, out var propertyType,isDataItem);
                        if (!string.IsNullOrEmpty(value))
                        {
                            writer.WriteStartElement("FieldValue");
                            writer.WriteAttributeString("Name", Utils.GetEncodedName(propName));
                            writer.WriteAttributeString("Value", value);
                            writer.WriteAttributeString("FieldId", fieldId);
                            writer.WriteEndElement();
                        }
                    }
                }
            }

            writer.WriteEndElement();

        }

        /// <summary>
        /// Writes one Attachment per attachment. Its Url is built as RootFolderUrl/Attachments/item
        /// Name/attachment Name. Times, Author and ModifiedBy are taken from the parent item, so
        /// both principals must be non-null here. Each attachment gets an empty Properties element.
        /// </summary>
        private void WriteAttachments(XmlWriter writer, SpoDataItem spoDataItem, SpTarget spTarget)
        {
            writer.WriteStartElement("Attachments");
            foreach (var spoAttachment in spoDataItem.Attachments)
            {
                writer.WriteStartElement("Attachment");
                writer.WriteAttributeString("Url", $"{spTarget.RootFolderUrl}/Attachments/{spoDataItem.Name}/{spoAttachment.Name}");
                writer.WriteAttributeString("Id", spoAttachment.Id);
                writer.WriteAttributeString("WebId", spTarget.WebId);
                writer.WriteAttributeString("Name", spoAttachment.Name);
                writer.WriteAttributeString("TimeCreated", spoDataItem.TimeCreated);
                writer.WriteAttributeString("TimeLastModified", spoDataItem.TimeLastModified);
                writer.WriteAttributeString("FileValue", spoAttachment.FileValue);
                writer.WriteAttributeString("Author", spoDataItem.Author.GetUserIndex(spoUsers, _userGroupUsedIndex));
                writer.WriteAttributeString("ModifiedBy", spoDataItem.ModifiedBy.GetUserIndex(spoUsers, _userGroupUsedIndex));
                writer.WriteStartElement("Properties");
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

        }

        /// <summary>
        /// Uses the same prefix stripping, mapping and reserved filtering as
        /// WriteListItemFieldValues, but does not require a matching target column. It also writes
        /// the property type that GetPropertyValue reports through its out parameter.
        /// </summary>
        private void WriteFileFolderProperties(XmlWriter writer, SpoItem spoItem)
        {
            writer.WriteStartElement("Properties");
            foreach (var prKey in spoItem.Properties.Keys)
            {
                string propValue, propertyType;
                string key = prKey;
                if (prKey.StartsWith(SpPackagesConsts.OWSPrefix))
                {
                    key = prKey.Replace(SpPackagesConsts.OWSPrefix, string.Empty);
                }

                if (_visibleFieldsMapper.ContainsKey(key))
                {
                    key = _visibleFieldsMapper[key];
                }

                if (!_reservedFields.Contains(key, StringComparer.InvariantCultureIgnoreCase))
                {
                    propValue = spoItem.GetPropertyValue(prKey, spoUsers, spoGroups, out propertyType, isDataItem);
                    if (!string.IsNullOrEmpty(propValue))
                    {
                        writer.WriteStartElement("Property");
                        writer.WriteAttributeString("Name", Utils.GetEncodedPropertyName(key));
                        writer.WriteAttributeString("Access", "ReadWrite");
                        writer.WriteAttributeString("Value", propValue);
                        writer.WriteAttributeString("Type", propertyType);
                        writer.WriteEndElement();
                    }
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns url relative to rootUrl, without the separating character. It slices the
        /// UrlPathEncode forms only when url is unchanged by encoding (compared case-insensitively)
        /// while rootUrl changes; otherwise it slices the raw strings. For root "/sites/a" and url
        /// "/sites/a/Docs/F", the raw branch gives "Docs/F".
        /// </summary>
        private string GetUrlSegment(string rootUrl, string url)
        {
            var folderSegment = string.Empty;
            try
            {
                var rootUrlEncoded = HttpUtility.UrlPathEncode(rootUrl);
                var urlEncoded = HttpUtility.UrlPathEncode(url);
                if (string.Compare(url, urlEncoded, true, CultureInfo.InvariantCulture) == 0
                    && string.Compare(rootUrl, rootUrlEncoded, true, CultureInfo.InvariantCulture) != 0)
                {
                    folderSegment = urlEncoded.Substring(rootUrlEncoded.Length + 1);
                }
                else
                {
                    folderSegment = url.Substring(rootUrl.Length + 1);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return folderSegment;
        }

        /// <summary>
        /// Writes fixed schema version values, lists SPManifest.xml as the only manifest file, and
        /// registers the target web and the list root folder as system objects. RootWebOnlyLists is
        /// written as an empty element.
        /// </summary>
        private void CreateSystemData(SpTarget spTarget)
        {
            using var fileStream = CreateSystemDataStream();
            using var textWriter = new StreamWriter(fileStream);
            using var writer = XmlWriter.Create(textWriter, new XmlWriterSettings { Indent = true });
            writer.WriteStartDocument();
            writer.WriteStartElement("SystemData", "urn:system-data");

            writer.WriteStartElement("SchemaVersion");
            writer.WriteAttributeString("Version", "1.0.0.0");
            writer.WriteAttributeString("Build", "1.0");
            writer.WriteAttributeString("DatabaseVersion", "1");
            writer.WriteAttributeString("SiteVersion", "15");
            writer.WriteAttributeString("MinorVersion", "0");
            writer.WriteEndElement();

            writer.WriteStartElement("ManifestFiles");
            writer.WriteStartElement("ManifestFile");
            writer.WriteAttributeString("Name", "SPManifest.xml");
            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteStartElement("SystemObjects");

            writer.WriteStartElement("SystemObject");
            writer.WriteAttributeString("Id", spTarget.WebId);
            writer.WriteAttributeString("Type", "SPWeb");
            writer.WriteAttributeString("Url", spTarget.WebUrl);
            writer.WriteEndElement();

            writer.WriteStartElement("SystemObject");
            writer.WriteAttributeString("Id", spTarget.RootFolderId);
            writer.WriteAttributeString("Type", "Folder");
            writer.WriteAttributeString("Url", spTarget.RootFolderUrl);
            writer.WriteEndElement();

            writer.WriteEndElement();

            writer.WriteStartElement("RootWebOnlyLists");
            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
    }
}
