/*
 * Helpers for the remote deployer service. They decide which list fields get deployed, normalize
 * field XML, and build the "Result" XML fragments returned to callers, including error codes. They
 * also write file version history as XML, add and remove users in roles and site groups, and read
 * list templates from site-definition and schema XML into RSListTemplate objects. The navigation
 * helpers read and set a publishing web's InheritCurrentNavigation; each get and set pair is
 * wrapped twice so that no exception reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Web.Security;
using System.Xml;
using HtmlAgilityPack;
using Talnelio.Common;
using WebControls = System.Web.UI.WebControls;
using Talnelio.Common.LinkResolver;
using Talnelio.Common.Net3;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Publishing;

using Microsoft.SharePoint.Workflow;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        /// <summary>
        /// Returns false for any field that should be left out of deployment; every other field is
        /// included.
        /// </summary>
        private static bool ShouldIncludeField(SPField field)
        {
            SPFieldLookup lookupField = field as SPFieldLookup;
            // A lookup field with CountRelated set is exempt from the reorderable and read-only
            // exclusions below.
            bool isSupportedForMmdDeployment = lookupField != null && lookupField.CountRelated;
            // Excluded fields are: the listed types; non-reorderable fields, unless they are
            // count-related lookups or read-only user fields; fields hidden from list settings;
            // and read-only fields that have no XPath or are hidden, unless they are count-related
            // lookups, user fields or calculated fields.
            if (field.Type == SPFieldType.Computed ||
                field.Type == SPFieldType.File ||
                field.Type == SPFieldType.Recurrence ||
                field.Type == SPFieldType.Integer ||
                field.Type == SPFieldType.CrossProjectLink ||
                field.Type == SPFieldType.AllDayEvent ||
                (!field.Reorderable && !isSupportedForMmdDeployment && !(field.ReadOnlyField && field.Type == SPFieldType.User)) ||
                field.ShowInListSettings == false ||
                (field.ReadOnlyField && !isSupportedForMmdDeployment && field.Type != SPFieldType.User && field.Type != SPFieldType.Calculated && (field.XPath == null || field.Hidden)))
                return false;
            return true;
        }
        /// <summary>
        /// Null or empty input is logged and returned unchanged; anything else must be well-formed
        /// XML, or LoadXml throws.
        /// </summary>
        private static string NormalizeXml(string fieldXml)
        {
            LogHelper.LogMessage("PrepareFieldXmlForCreateUpdateField, Input fieldXml is [{0}]", new object[] { fieldXml });
            if (!string.IsNullOrEmpty(fieldXml))
            {
                XmlDocument fieldDoc = new XmlDocument();
                XmlNode fieldNode;
                fieldDoc.LoadXml(fieldXml);
                fieldNode = fieldDoc.DocumentElement;
                // If the root element has a namespace, its xmlns attribute is removed so the
                // serialized field does not carry that declaration.
                if (!string.IsNullOrEmpty(fieldNode.NamespaceURI))
                {
                    LogHelper.LogMessage("PrepareFieldXmlForCreateUpdateField, Field node does have a namespace URI [{0}], removing it", new object[] { fieldNode.NamespaceURI });
                    fieldDoc.DocumentElement.RemoveAttribute("xmlns");
                }
                fieldXml = fieldDoc.DocumentElement.OuterXml;
                // Any ` xmlns=""` text still present after serialization is stripped by plain
                // string replacement, wherever it appears in the string.
                if (fieldXml.IndexOf(" xmlns=\"\"") != -1)
                {
                    fieldXml = fieldXml.Replace(" xmlns=\"\"", string.Empty);
                }
            }
            LogHelper.LogMessage("PrepareFieldXmlForCreateUpdateField, output fieldXml is [{0}]", new object[] { fieldXml });
            return fieldXml;
        }
        /// <summary>
        /// Puts a "Result" element holding "success" in front of the payload; the output is sibling
        /// fragments, not a single-rooted document.
        /// </summary>
        private static string WrapInResultElement(string xml)
        {
            return RemoteServiceXmlUtils.CreateElementVal("Result", "success") + xml;
        }
        /// <summary>
        /// Exceptions other than COMException get a generic "error" result and the default error
        /// string. COM exceptions report their HRESULT in hex after the error-code prefix.
        /// </summary>
        private static string BuildExceptionXml(Exception ex)
        {
            COMException comException = ex as COMException;
            if (comException == null)
            {
                return RemoteServiceXmlUtils.CreateElementVal("Result", "error") + RemoteServiceXmlUtils.CreateElementVal(RemoteServiceXmlUtils.ErrorStringAttrName, RemoteServiceXmlUtils.DefaultErrorString);
            }
            // ToString("X") gives the two's-complement form of a negative int, so an ErrorCode of
            // -2147024891 becomes "80070005".
            return RemoteServiceXmlUtils.CreateElementVal("Result", RemoteServiceXmlUtils.ErrorCodeAttrPrefix + comException.ErrorCode.ToString("X")) + RemoteServiceXmlUtils.CreateElementVal(RemoteServiceXmlUtils.ErrorStringAttrName, comException.Message);
        }
        /// <summary>
        /// Same shape as the COM branch above, but the code and text come from an
        /// ErrorCodeAndString value.
        /// </summary>
        private static string BuildErrorCodeXml(ErrorCodeAndString val)
        {
            return RemoteServiceXmlUtils.CreateElementVal("Result", RemoteServiceXmlUtils.ErrorCodeAttrPrefix + val.ErrorCode.ToString("X")) + RemoteServiceXmlUtils.CreateElementVal(RemoteServiceXmlUtils.ErrorStringAttrName, val.ErrorString);
        }
        /// <summary>
        /// Joins the web's absolute URL and a web-relative path with the helper's path separator;
        /// it does not remove duplicate separators.
        /// </summary>
        private static string CombineWebUrl(SPWeb web, string listName)
        {
            return web.Url + RemoteHelpers.UrlPathSeparatorString + listName;
        }
        /// <summary>
        /// Writes one "Versions" element for the current file, then one element for each history
        /// entry in file.Versions.
        /// </summary>
        private static void WriteFileVersionsXml(SPFile file, XmlWriter xw, SPWeb web)
        {
            DateTime createdTime;
            // With no earlier versions, the creation time is reported; otherwise the last-modified
            // time is used. Either way it is converted to the web's regional time zone.
            if (file.Versions.Count == 0)
                createdTime = SPDateTimeUtils.ConvertToSPDateTime(file.TimeCreated, web.RegionalSettings.TimeZone);
            else
                createdTime = SPDateTimeUtils.ConvertToSPDateTime(file.TimeLastModified, web.RegionalSettings.TimeZone);
            // Falls back to ModifiedBy when Author is null; if both are null, the Author attribute
            // is empty.
            SPUser author = file.Author;
            if (author == null)
                author = file.ModifiedBy;
            xw.WriteStartElement("Versions");
            // The current version label is built as "major.minor", so MajorVersion 2 and
            // MinorVersion 1 give "2.1".
            xw.WriteAttributeString("command", "" + file.MajorVersion.ToString() + "." + file.MinorVersion.ToString());
            xw.WriteAttributeString("href", CombineWebUrl(web, file.Url));
            xw.WriteAttributeString("Date", createdTime.ToString());
            xw.WriteAttributeString("Author", author != null ? author.LoginName : string.Empty);
            xw.WriteAttributeString("size", file.Length.ToString());
            xw.WriteAttributeString("comment", file.CheckInComment);
            xw.WriteEndElement();
            // History versions use their own label, URL, creator, size and check-in comment.
            foreach (SPFileVersion version in file.Versions)
            {
                createdTime = SPDateTimeUtils.ConvertToSPDateTime(version.Created, web.RegionalSettings.TimeZone);
                xw.WriteStartElement("Versions");
                xw.WriteAttributeString("command", version.VersionLabel);
                xw.WriteAttributeString("href", CombineWebUrl(web, version.Url));
                xw.WriteAttributeString("Date", createdTime.ToString());
                xw.WriteAttributeString("Author", version.CreatedBy != null ? version.CreatedBy.LoginName : string.Empty);
                xw.WriteAttributeString("size", version.Size.ToString());
                xw.WriteAttributeString("comment", version.CheckInComment);
                xw.WriteEndElement();
            }
        }
        /// <summary>
        /// Accepts either a web-relative URL or one containing the "_url_/" marker, and passes the
        /// result to SPWeb.GetFile.
        /// </summary>
        private static SPFile GetFileFromUrl(SPWeb web, string url)
        {
            const string webUrlPrefix = "_url_/";
            string relUrl;
            int prefixIndex = url.IndexOf(webUrlPrefix);
            if (prefixIndex != -1)
            {
                // Takes everything after the first '/' found 13 characters past where the marker
                // starts. If no such slash exists, IndexOf gives -1, i becomes 0, and the whole
                // URL is kept.
                int i = url.IndexOf('/', prefixIndex + 13) + 1;
                relUrl = url.Substring(i);
            }
            else
            {
                relUrl = url;
            }
            return web.GetFile(relUrl);
        }
        private static void RemoveUserFromRole(SPWeb web, string roleName, string principalLoginName)
        {
            // Update must follow the removal for the change to persist; the role is looked up by
            // name each time.
            web.Roles[roleName].Users.Remove(principalLoginName);
            web.Roles[roleName].Update();
        }
        /// <summary>
        /// Throws NullReferenceException with the group and web in its message when no site group
        /// has the given name.
        /// </summary>
        private static void AddUserToSiteGroup(SPWeb web, string roleName, string principalDspName, string principalLoginName, string principalEmail, string principalNotes)
        {
            SPGroup group = web.SiteGroups[roleName];

            if (group == null)
            {
                throw new NullReferenceException(string.Format("Can't find group principal '{0}' in web {1}", roleName, web.Url));
            }
            // Tries to add the user through EnsureAndAddUser first. If that throws for any reason,
            // it logs a warning and falls back to the public Users.Add. Exceptions from the
            // fallback reach the caller.
            try
            {
                EnsureAndAddUser(web, group.Users, principalLoginName, principalEmail, principalDspName, principalNotes);
                group.Update();
            }
            catch
            {
                LogHelper.LogMessage("[WARNING] Error while adding user to group: '{0}'\r\n", new object[]
                {
                    group.Name
                });
                group.Users.Add(principalLoginName, principalEmail, principalDspName, principalNotes);
                group.Update();
            }
            LogHelper.LogMessage("ok 1", new object[0]);
        }
        /// <summary>
        /// Ensures the login exists in the web, sets its e-mail, display name and notes, then adds
        /// it through SPUserCollection's non-public AddUsersInternal method, found by reflection.
        /// </summary>
        private static void EnsureAndAddUser(SPWeb web, SPUserCollection uc, string loginName, string email, string displayName, string notes)
        {
            try
            {
                // A fake HTTP context is set up for the web before the call; the finally block
                // clears it on both success and failure.
                SharePointHelper.InitializeHttpContext(web);
                MethodInfo m = typeof(SPUserCollection).GetMethod("AddUsersInternal", BindingFlags.Instance | BindingFlags.NonPublic);
                var rsUIs = Collection.EmptyArray<SPUserInfo>.Instance;
                SPUser[] rss = new SPUser[1];
                // The login is first passed through ResolveMappedUrl, so EnsureUser receives the
                // mapped value.
                loginName = SharePointHelper.ResolveMappedUrl(loginName);
                rss[0] = web.EnsureUser(loginName);
                rss[0].Email = email;
                rss[0].Name = displayName;
                rss[0].Notes = notes;
                // The property changes on the ensured user are not saved with Update here; they
                // travel only in the array passed to the invoked method.
                m.Invoke(uc, new object[] { rsUIs, rss });
            }
            finally
            {
                SharePointHelper.ClearHttpContext();
            }
        }
        private static void RemoveUserFromSiteGroup(SPWeb web, string roleName, string principalLoginName)
        {
            // Unlike RemoveUserFromRole, this throws a descriptive NullReferenceException when no
            // site group has the given name.
            SPGroup group = web.SiteGroups[roleName];
            if (group == null)
            {
                throw new NullReferenceException(string.Format("Can't find group principal '{0}' in web {1}", roleName, web.Url));
            }
            group.Users.Remove(principalLoginName);
            group.Update();
        }
        /// <summary>
        /// Builds an RSListTemplate from the site-definition node and, when given, the schema node.
        /// Missing integer attributes default to -1, and missing booleans default as listed.
        /// </summary>
        private static RSListTemplate ParseListTemplate(Guid templateFeatureId, XmlNode templateNodeFromSiteDef, XmlNode templateNodeFromSchema, uint language)
        {
            var rslt = new RSListTemplate
            {
                Name = XmlConvert.DecodeName(XmlUtils.GetNodeAttrStr(templateNodeFromSiteDef, "Name")),
                DisplayName = XmlUtils.GetNodeAttrStr(templateNodeFromSiteDef, "DisplayName"),
                ServerTemplate = XmlUtils.GetNodeAttrInt(templateNodeFromSiteDef, "Type", -1),
                BaseType = XmlUtils.GetNodeAttrInt(templateNodeFromSiteDef, "BaseType", -1),
                IsHidden = XmlUtils.GetNodeAttrBool(templateNodeFromSiteDef, "Hidden", false),
                IsHiddenList = XmlUtils.GetNodeAttrBool(templateNodeFromSiteDef, "Hidden", false),
                IsUnique = XmlUtils.GetNodeAttrBool(templateNodeFromSiteDef, "Unique", false),
                RootWebOnly = XmlUtils.GetNodeAttrBool(templateNodeFromSiteDef, "RootWebOnly", false),
                AllowFolderCreation = XmlUtils.GetNodeAttrBool(templateNodeFromSiteDef, "FolderCreation", true),
                IsCatalog = XmlUtils.GetNodeAttrBool(templateNodeFromSiteDef, "CatalogType", false),
                EnableQuickLaunch = XmlUtils.GetNodeAttrBool(templateNodeFromSiteDef, "OnQuickLaunch", false),
                FeatureId = templateFeatureId,
                Language = (int)language
            };
            // DraftVersionVisibility is copied only when present; -1 marks it as missing, and the
            // property then keeps its default.
            int draftVisibilityType = XmlUtils.GetNodeAttrInt(templateNodeFromSiteDef, "DraftVersionVisibility", -1);
            if (draftVisibilityType != -1)
            {
                rslt.DraftVisibilityType = draftVisibilityType;
            }
            // Without a schema node, only the site-definition values and the feature id and
            // language are filled in.
            if (templateNodeFromSchema == null)
            {
                return rslt;
            }
            List<string> contentTypeIds = new List<string>();
            // Only the first matching ContentTypes node is read, and only child nodes that have an
            // ID attribute contribute IDs.
            XmlNodeList ctIdsNodes = templateNodeFromSchema.SelectNodes("SchemaXml/ListTemplate/ContentTypes");
            if (ctIdsNodes != null && ctIdsNodes.Count > 0)
            {
                foreach (XmlNode ctNode in ctIdsNodes[0].ChildNodes)
                {
                    if (ctNode.Attributes != null)
                    {
                        if (ctNode.Attributes["ID"] != null)
                            contentTypeIds.Add(ctNode.Attributes["ID"].Value);
                    }
                }
            }
            rslt.ContentTypesId = contentTypeIds;
            rslt.Title = XmlUtils.GetNodeAttrStr(templateNodeFromSchema, "Title");
            string listUrl = XmlUtils.GetNodeAttrStr(templateNodeFromSchema, "Url");
            // Document libraries use the schema Title as their URL; every other base type uses the
            // Url attribute.
            rslt.Url = rslt.BaseType == (int)SPBaseType.DocumentLibrary ? rslt.Title : listUrl;

            // RequireCheckOut is read from the OverwriteOnLink attribute.
            rslt.RequireCheckOut = XmlUtils.GetNodeAttrBool(templateNodeFromSchema, "OverwriteOnLink", false);
            rslt.EnableVersioning = XmlUtils.GetNodeAttrBool(templateNodeFromSchema, "Versioning", false);
            rslt.EnableContentTypes = XmlUtils.GetNodeAttrBool(templateNodeFromSchema, "ContentTypesEnabled", false);
            bool enableModeration = XmlUtils.GetNodeAttrBool(templateNodeFromSchema, "Moderation", false);
            bool enableMinorVersions = XmlUtils.GetNodeAttrBool(templateNodeFromSchema, "MinorVersions", false);
            // Moderation is switched on when either Moderation or MinorVersions is true. Otherwise
            // EnableModeration is left at its default, not set to false.
            if (enableModeration || enableMinorVersions)
                rslt.EnableModeration = true;

            XmlNode attachmentsNode = templateNodeFromSchema.SelectSingleNode("AttachmentsDisabled");
            bool attachmentDisabled;
            // An AttachmentsDisabled element that parses as a boolean wins. Otherwise attachments
            // are disabled by default for document libraries and surveys only.
            if (attachmentsNode != null && Boolean.TryParse(attachmentsNode.InnerText, out attachmentDisabled))
                rslt.DisableAttachments = attachmentDisabled;
            else
                rslt.DisableAttachments = rslt.BaseType == (int)SPBaseType.DocumentLibrary || rslt.BaseType == (int)SPBaseType.Survey;

            // FolderCreation is set only when the site definition allows folder creation. If the
            // element's text does not parse as a boolean, the property is left untouched.
            if (rslt.AllowFolderCreation)
            {
                var folderCreation = templateNodeFromSchema.SelectSingleNode("FolderCreation");
                if (folderCreation != null && !string.IsNullOrEmpty(folderCreation.InnerText))
                {
                    bool folderCreationVal;
                    if (Boolean.TryParse(folderCreation.InnerText, out folderCreationVal))
                    {
                        rslt.FolderCreation = folderCreationVal;
                    }
                } else
                {
                    //default value is true, in case "folderCreation" node is not specified or has no value
                    rslt.FolderCreation = true;
                }
            }
            // Fields come from an AllFieldsXml child if there is one. Otherwise a z:List/z:Fields
            // path in the SharePoint namespace is used; it starts with '/', so it is evaluated
            // from the document root, not from the node.
            XmlNode colsNode = templateNodeFromSchema.SelectSingleNode("AllFieldsXml");
            if (colsNode == null)
            {
                XmlNamespaceManager nms = new XmlNamespaceManager(new NameTable());
                nms.AddNamespace("z", "http://schemas.microsoft.com/sharepoint/");
                colsNode = templateNodeFromSchema.SelectSingleNode("/z:List/z:Fields", nms);
            }
            
            if (colsNode != null)
                rslt.FieldsXml = colsNode.OuterXml;
            return rslt;
        }
        /// <summary>
        /// Returns false when the web is not a publishing web or when anything throws. The
        /// publishing web wrapper is closed in every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool GetInheritNavigation(SPWeb web)
        {
            PublishingWeb pubWeb = null;
            try
            {
                pubWeb = PublishingWeb.GetPublishingWeb(web);
                if (pubWeb != null)
                {
                    return pubWeb.InheritCurrentNavigation;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.WriteLine(string.Empty, "Exception has occured during GetForceInheritPublishNav: [{0}]", new object[]
                {
                    ex
                });
                return false;
            }
            finally
            {
                if (pubWeb != null)
                {
                    pubWeb.Close();
                }
            }
        }
        /// <summary>
        /// Updates only when a publishing web wrapper is obtained. Failures are logged and
        /// swallowed, so the caller cannot tell whether the value changed.
        /// </summary>
        private static void SetInheritNavigation(SPWeb web, bool newValue)
        {
            PublishingWeb pubWeb = null;
            try
            {
                pubWeb = PublishingWeb.GetPublishingWeb(web);
                if (pubWeb != null)
                {
                    pubWeb.InheritCurrentNavigation = newValue;
                    pubWeb.Update();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(string.Empty, "Exception has occured during SetForceInheritPublishNav: [{0}]", new object[]
                {
                    ex
                });
            }
            finally
            {
                if (pubWeb != null)
                {
                    pubWeb.Close();
                }
            }
        }
        /// <summary>
        /// GetInheritNavigation is marked NoInlining, so any exception thrown while it is being
        /// prepared to run is raised at this call and caught here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryGetInheritNavigation(SPWeb web)
        {
            try
            {
                return GetInheritNavigation(web);
            }
            catch (Exception ex)
            {
                Log.WriteLine(string.Empty, "Exception has occured during GetForceInheritPublishNav: [{0}]", new object[]
                {
                    ex
                });
                return false;
            }
        }
        /// <summary>
        /// Same double guard as TryGetInheritNavigation, for the setter; nothing is returned to
        /// report success or failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TrySetInheritNavigation(SPWeb web, bool newValue)
        {
            try
            {
                SetInheritNavigation(web, newValue);
            }
            catch (Exception ex)
            {
                Log.WriteLine(string.Empty, "Exception has occured during SetForceInheritPublishNav: [{0}]", new object[]
                {
                    ex
                });
            }
        }
    }
}
