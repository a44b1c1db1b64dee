/*
 * Exposes SharePoint list, item, version, role, user and group operations as WCF service calls
 * that run with impersonation allowed. Most operations open an SPWeb through
 * SharePointHelper.OpenWeb, do their work, and dispose it through
 * SharePointHelper.DisposeWebAndSite in a finally block, so the web and site are released on every
 * exit path. Failures are logged through LogHelper and surface to the client as
 * FaultException<ExceptionDetail> carrying the original message. Results travel as XML strings,
 * built either by editing a loaded XmlDocument or by streaming through an XmlTextWriter into a
 * StringBuilder. Term store work is handed to the IUtilities implementation that DataUtils.GetIOC
 * resolves.
 */
namespace Talnelio.Common.SPS2007Handler;

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Taxonomy;
using Newtonsoft.Json;
using Talnelio.Common.SPS2007.SDC;
using Talnelio.Common.Threading;
using Utilities = Talnelio.Common.Utilities;
using XmlElement = System.Xml.XmlElement;
using XmlNode = System.Xml.XmlNode;
using XmlNodeList = System.Xml.XmlNodeList;

public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
{
    /// <summary>
    /// Returns the list schema, enriched for non-catalog lists: each named Field element gets extra
    /// attributes read from the live SPField, and the LinkTitle field gets list-level flags.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public string Lists_GetList(string siteUrl, string strListName)
    {

        // Declared outside the try blocks so the outer catch and the finally block can still reach
        // them.
        SPWeb web = null;
        XmlDocument document = new XmlDocument();
        SPList list = null;
        try
        {
            // The inner try lets a FaultException from opening the web or list pass through
            // unchanged, while any other open failure is logged and wrapped with its own message.
            try
            {
                web = SharePointHelper.OpenWeb(siteUrl);

                list = GetListByName(web, strListName, true, false);
            }
            catch (FaultException)
            {
                throw;
            }
            catch (Exception openException)
            {
                LogHelper.LogInfo("Failed to open list \"{1}\" at site \"{0}\"\n{2}", new object[] { siteUrl, strListName, openException });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(openException), openException.Message);
            }

            // Schemas of the list template, web part, web template and master page catalogs are
            // returned exactly as SharePoint produces them, with no field enrichment.
            if (((list.BaseTemplate == SPListTemplateType.ListTemplateCatalog) || (list.BaseTemplate == SPListTemplateType.WebPartCatalog)) || ((list.BaseTemplate == SPListTemplateType.WebTemplateCatalog) || (list.BaseTemplate == SPListTemplateType.MasterPageCatalog)))
            {
                return list.SchemaXml;
            }
            document.LoadXml(list.SchemaXml);

            // The XPath matches Field elements at any depth whose Name attribute is present.
            foreach (XmlNode fieldElement in document.DocumentElement.SelectNodes("//Field[@Name]"))
            {
                XmlAttribute attribute = fieldElement.Attributes["Name"];
                if (attribute != null)
                {
                    SPField objectByID;
                    try
                    {
                        // The field is resolved by internal name first; if that throws, the ID
                        // attribute is parsed as a Guid instead. If the fallback also fails
                        // (missing ID, bad Guid or unknown field), the first exception is logged
                        // and faulted, and the outer catch rethrows it, so the whole call fails.
                        objectByID = list.Fields.GetFieldByInternalName(attribute.Value);
                    }
                    catch (Exception exception)
                    {
                        try
                        {
                            Guid guid = new Guid(fieldElement.Attributes["ID"].Value);
                            objectByID = list.Fields[guid];
                        }
                        catch
                        {
                            LogHelper.LogInfo("Unexpected error when getting list ({0},{1},{2} )\n{3}", new object[] { attribute.Value, strListName, siteUrl, exception });
                            throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
                        }
                    }
                    if (objectByID != null)
                    {
                        // DisplayFormat is added only for DateTime fields that really are
                        // SPFieldDateTime. A failure here is only logged, leaving that field
                        // without the attribute. XmlAttributeCollection.Append replaces an
                        // attribute of the same name, so the live value wins over one already in
                        // the schema.
                        if (objectByID.Type == SPFieldType.DateTime)
                        {
                            if (objectByID is SPFieldDateTime)
                            {
                                try
                                {
                                    XmlAttribute node = document.CreateAttribute("DisplayFormat");
                                    node.Value = ((SPFieldDateTime)objectByID).DisplayFormat.ToString();
                                    fieldElement.Attributes.Append(node);
                                }
                                catch (Exception exception2)
                                {
                                    LogHelper.LogInfo("Schema2XmlValues failed for field \"{0}\"\n{1}", new object[] { objectByID.InternalName, exception2 });
                                }
                            }
                        }
                        // For user fields, SelectionMode and SelectionGroup are added only when
                        // the schema lacks them, so existing values are kept. The continue
                        // statements skip the taxonomy check for these fields.
                        if (objectByID.Type == SPFieldType.User)
                        {
                            if (fieldElement.Attributes["SelectionMode"] == null)
                            {
                                XmlAttribute attribute3 = document.CreateAttribute("SelectionMode");
                                attribute3.Value = ((SPFieldUser)objectByID).SelectionMode.ToString();
                                fieldElement.Attributes.Append(attribute3);
                            }
                            if (fieldElement.Attributes["SelectionGroup"] != null)
                            {
                                continue;
                            }
                            XmlAttribute attribute2 = document.CreateAttribute("SelectionGroup");
                            attribute2.Value = ((SPFieldUser)objectByID).SelectionGroup.ToString();
                            fieldElement.Attributes.Append(attribute2);
                            continue;
                        }
                        // Both taxonomy type names are matched case-insensitively. The live XML
                        // element is passed along, so any change the helper makes lands in the
                        // returned document.
                        if ((string.Compare(objectByID.TypeAsString, "TaxonomyFieldType", true) == 0) || (string.Compare(objectByID.TypeAsString, "TaxonomyFieldTypeMulti", true) == 0))
                        {
                            DataUtils.GetIOC<IUtilities>().UpdateManagedMetadataField(fieldElement, objectByID);
                        }
                    }
                }
            }

            // If the schema has no LinkTitle field, element is null, and the resulting exception
            // reaches the outer catch, which returns the unmodified SchemaXml.
            XmlElement element = document.SelectSingleNode("//Field[@Name='LinkTitle']") as XmlElement;

            // SetAttribute overwrites any existing value. Hidden receives OnQuickLaunch as
            // bool.ToString() text, "True" or "False".
            element.SetAttribute("Hidden", list.OnQuickLaunch.ToString());
            if (list.BaseType == SPBaseType.DocumentLibrary)
            {
                // DraftVisibility is written as the integer value of the DraftVersionVisibility
                // enum, and only for document libraries.
                element.SetAttribute("DraftVisibility", ((int)list.DraftVersionVisibility).ToString());
            }
            return document.OuterXml;


        }
        catch (FaultException)
        {
            throw;
        }
        catch (Exception exception3)
        {
            LogHelper.LogInfo("Failed to get list \"{0}\" from site \"{1}\"\n{2}", new object[] { siteUrl, strListName, exception3 });
            return list.SchemaXml;
        }
        finally
        {
            // Runs on every path, including the early return for catalog lists.
            SharePointHelper.DisposeWebAndSite(web);
            document = null;
        }
    }

    /// <summary>
    /// Pure delegation: no web is opened here and exceptions are not wrapped, so whatever the
    /// IUtilities implementation throws reaches WCF as is.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
    {
        var result = DataUtils.GetIOC<IUtilities>().UpdateTermStore(listUrl, terms, listName, propName);
        return result;



    }
    /// <summary>
    /// Same delegation pattern as UpdateTermStore, passing the ids through untouched.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
    {

        var result = DataUtils.GetIOC<IUtilities>().GetTermsOfTermSet(siteUrl, sspId, termSetId, anchorId);
        return result;


    }

    /// <summary>
    /// Applies field additions, updates and deletions plus list settings, then answers with XML: a
    /// root element holding the field-change output, the settings output and a List element copied
    /// from the refreshed schema.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public string UpdateList(string siteUrl, string strListName, string strListPropXml, string strNewFieldsXml, string strUpdateFieldsXml, string strDeleteFieldsXml, string listVersion)
    {
        SPWeb web = null;
        try
        {
            web = SharePointHelper.OpenWeb(siteUrl);
            // Here strListName must be the list's Guid; a non-Guid string throws FormatException,
            // which the catch turns into a fault.
            SPList list = web.Lists.GetList(new Guid(strListName), false);

            // Optimistic concurrency check: when listVersion is given, it must equal the list's
            // current Version or the call fails with "List Was Updated". A null or empty value
            // skips the check, and a non-numeric one fails in Convert.ToUInt32; both failures end
            // up as faults.
            if (!string.IsNullOrEmpty(listVersion))
            {
                uint version = Convert.ToUInt32(listVersion);
                if (list.Version != version)
                {
                    throw new ArgumentException("List Was Updated");
                }
            }


            StringBuilder result = new StringBuilder();
            using (StringWriter output = new StringWriter(result))
            {
                using (XmlTextWriter tw = new XmlTextWriter(output))
                {
                    tw.WriteStartElement("root"); // add root element
                    {
                        // Field changes are written first, so their output precedes the settings
                        // output inside root.
                        WriteFieldChanges(list, list.Fields, list.Views, strNewFieldsXml, strUpdateFieldsXml, strDeleteFieldsXml, tw);

                        // ApplyListSettings runs through ThreadHelper on the same web, list and
                        // writer. Start, WaitForThread and ThrowException are called in that order
                        // before this method touches the writer again.
                        ThreadHelper threadHelper = new ThreadHelper(new ListXmlWriterHandler(ApplyListSettings), new object[] { web, list, strListPropXml, tw });
                        threadHelper.Start();
                        threadHelper.WaitForThread();
                        threadHelper.ThrowException();

                        // The list is read again so the List element reflects the schema after the
                        // field and settings changes, not the instance fetched before them.
                        list = web.Lists.GetList(new Guid(strListName), false); // update list
                        tw.WriteStartElement("List");
                        RemoteServiceXmlUtils.CopyXmlElementAttributes2Writer(tw, list.SchemaXml);
                        tw.WriteEndElement();
                    }
                    tw.WriteEndElement();
                }
            }
            // The StringBuilder is read only after both using blocks close, by which point the
            // XmlTextWriter has flushed into it.
            return result.ToString();
        }
        catch (Exception exception)
        {
            LogHelper.LogInfo("\"Failed to update list \"{0}\" at site \"{1}\"\n{2}", new object[] { siteUrl, strListName, exception });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
        }
        finally
        {
            SharePointHelper.DisposeWebAndSite(web);
        }
    }

    /// <summary>
    /// Dispatches on the name attribute of the first _data element in strXmlData: "Attachments"
    /// goes to CreateOrUpdateListItem, "ContentType" to UpdateListItemFromXml and "ParentItemID" to
    /// DeleteListEntry. Any other name produces no operation result. With no _data element the
    /// method returns an empty string.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public string UpdateListItems(string siteUrl, string strListName, string strXmlData)
    {
        XmlNode root = null;
        SPList list = null;
        XmlDocument xmlDoc = null;
        XmlNode _data = null, _methodRoot = null, _field = null;
        String fieldname = null;
        LogHelper.LogInfo(">>>>>> in UpdateListItems...... site:{0} list:{1}", new object[] { siteUrl, strListName });
        SPWeb web = null;
        try
        {
            string opResult = String.Empty;
            root = null;

            web = SharePointHelper.OpenWeb(siteUrl);
            list = web.Lists.GetList(new Guid(strListName), true);

            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strXmlData);

            // Although it is called on DocumentElement, an XPath starting with // searches the
            // whole document.
            _data = xmlDoc.DocumentElement.SelectSingleNode("//_data");

            LogHelper.LogInfo("Data doc element: {0}", new object[] { xmlDoc.DocumentElement.OuterXml });
            if (_data != null)
            {
                // Builds root/_methodRoot/_field("Result"); the handler's XML result is appended
                // under _methodRoot after _field.
                root = xmlDoc.CreateElement("root");
                _methodRoot = xmlDoc.CreateElement("_methodRoot");
                root.AppendChild(_methodRoot);

                _field = xmlDoc.CreateElement("_field");
                _field.InnerText = "Result";
                _methodRoot.AppendChild(_field);

                LogHelper.LogInfo("Sorting items.....", new object[0]);
                // A _data element without a name attribute throws NullReferenceException here,
                // which becomes a fault.
                fieldname = _data.Attributes["name"].Value;
                LogHelper.LogInfo("Field name: {0}", new object[] { fieldname });

                if (fieldname == "Attachments")
                {
                    LogHelper.LogInfo("[Attachments]: Sorting..", new object[0]);
                    opResult = CreateOrUpdateListItem(list, _data);
                    LogHelper.LogInfo("[Attachments]: Done", new object[0]);
                }
                else if (fieldname == "ContentType")
                {
                    LogHelper.LogInfo("[ContentType]: Sorting..", new object[0]);
                    opResult = UpdateListItemFromXml(list, _data);
                    LogHelper.LogInfo("[ContentType]: Done", new object[0]);
                }
                else if (fieldname == "ParentItemID")
                {
                    LogHelper.LogInfo("[ParentItemID]: Sorting..", new object[0]);
                    opResult = DeleteListEntry(list, _data);
                    LogHelper.LogInfo("[ParentItemID]: Done", new object[0]);
                }


                if (!string.IsNullOrEmpty(opResult))
                {
                    // Reusing xmlDoc matters: root and _methodRoot were created by this same
                    // XmlDocument, so the newly loaded document element can be appended without
                    // ImportNode. AppendChild moves it out of the reloaded document.
                    xmlDoc.LoadXml(opResult);
                    XmlNode xresult = xmlDoc.DocumentElement;
                    _methodRoot.AppendChild(xresult);
                }


            }
            // root is non-null only when _data was found.
            if (root != null)
            {
                string ress = root.OuterXml;
                return ress;
            }
            else
                return string.Empty;
        }
        catch (Exception exception)
        {
            LogHelper.LogInfo("Failed to UpdateListItems site \"{0}\" list \"{1}\"\n{2}", new object[] { siteUrl, strListName, exception });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
        }
        finally
        {
            SharePointHelper.DisposeWebAndSite(web);
        }


    }



    /// <summary>
    /// Writes an XML description of a file's versions: an Item element carrying the parent list's
    /// ID, a ListItemVersions element with the list's EnableVersioning flag, a Versions element
    /// with the versions page URL, then WriteFileVersions' output.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public string GetVersions(string siteUrl, string fileName)
    {
        LogHelper.LogInfo("+RemoteDeployerService.GetVersions(\"{0}\")", new object[] { fileName });
        SPWeb web = null;
        try
        {
            web = SharePointHelper.OpenWeb(siteUrl);
            SPFile file = GetFileByUrl(web, fileName);
            // A missing file is reported as a NullReferenceException on purpose, so the client
            // gets a fault whose message names the file.
            if (file == null)
            {
                LogHelper.LogInfo("Ghost file not found \"{0}\"", new object[] { fileName });
                throw new NullReferenceException(String.Format("File \"{0}\" not found, can't get its versions", fileName));
            }
            StringBuilder builder = new StringBuilder();
            using (StringWriter output = new StringWriter(builder))
            {
                using (XmlTextWriter tw = new XmlTextWriter(output))
                {
                    tw.WriteStartElement("root");
                    {
                        SPList list = file.Item.ParentList;
                        if (list == null)
                        {
                            LogHelper.LogInfo("Null List should not happen!", new object[0]);
                            throw new NullReferenceException("Source List is null");
                        }
                        tw.WriteStartElement("Item");
                        {
                            // The ID is the parent list's Guid in braced, upper-case "B" format,
                            // not the item's ID.
                            tw.WriteAttributeString("ID", list.ID.ToString("B").ToUpper());
                        }

                        tw.WriteEndElement();
                        tw.WriteStartElement("ListItemVersions");
                        tw.WriteAttributeString("EnableVersioning", list.EnableVersioning ? "true" : "false");
                        tw.WriteEndElement();
                        tw.WriteStartElement("Versions");
                        {
                            // The versions page URL carries the same braced, upper-case list Guid
                            // in its list query parameter.
                            tw.WriteAttributeString("UrlPath", CombineWebUrl(web, "_layouts/Versions.aspx?list=" + list.ID.ToString("B").ToUpper()));
                        }
                        tw.WriteEndElement();
                        // WriteFileVersions writes inside root, after the three header elements.
                        WriteFileVersions(file, tw, web);
                    }
                    tw.WriteEndElement();
                }
                return builder.ToString();
            }
        }
        catch (Exception exception)
        {
            LogHelper.LogInfo("Failed to GetVersions of file \"{0}\" in site \"{1}\"\n{2}", new object[] { siteUrl, fileName, exception });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
        }
        finally
        {
            SharePointHelper.DisposeWebAndSite(web);
        }
    }





    /// <summary>
    /// The int mask is widened to ulong with sign extension: -1 becomes 18446744073709551615, every
    /// bit set. The (long) cast in UpdateRoleDefInfo turns it back into -1, so the full bit pattern
    /// reaches SPBasePermissions, while 1 simply stays 1.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void UpdateRoleInfo(string siteUrl, string strOldRoleName, string strRoleName, string strDescription, int permissionMask)
    {
        this.UpdateRoleDefInfo(siteUrl, strOldRoleName, strRoleName, strDescription, (ulong)permissionMask);
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void UpdateRoleDefInfo(string siteUrl, string strOldRoleName, string strRoleName, string strDescription, ulong permissionMask)
    {
        SPWeb web = null;
        try
        {
            web = SharePointHelper.OpenWeb(siteUrl);
            // The role is found by its old name and renamed through Name. Description and
            // BasePermissions are replaced as well, and Update persists all three. Lookup or
            // update failures are logged and faulted.
            SPRoleDefinition roleDefinition = web.RoleDefinitions[strOldRoleName];
            roleDefinition.Name = strRoleName;
            roleDefinition.Description = strDescription;
            roleDefinition.BasePermissions = (SPBasePermissions)((long)permissionMask);
            roleDefinition.Update();
        }
        catch (Exception exception)
        {
            LogHelper.LogInfo("Failed to update web=\"{0}\" RoleDef=\"{1}\"\n{2}", new object[] { siteUrl, strOldRoleName, exception });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
        }
        finally
        {
            SharePointHelper.DisposeWebAndSite(web);
        }
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void UpdateUserInfo(string siteUrl, string strUserLoginName, string strUserName, string strUserEmail, string strUserNotes)
    {
        SPWeb web = null;
        try
        {
            web = SharePointHelper.OpenWeb(siteUrl);
            // The user is looked up among site users by login name. Name, Email and Notes are all
            // overwritten on each call, so callers must pass current values for any they do not
            // mean to change.
            SPUser user = web.SiteUsers[strUserLoginName];
            user.Name = strUserName;
            user.Email = strUserEmail;
            user.Notes = strUserNotes;
            user.Update();
        }
        catch (Exception exception)
        {
            LogHelper.LogInfo("Failed to update UserInfo \"{0}\" @ \"{1}\"\n{2}", new object[] { siteUrl, strUserLoginName, exception });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(exception), exception.Message);
        }
        finally
        {
            SharePointHelper.DisposeWebAndSite(web);
        }
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void RemoveGroup(string siteUrl, string strGroupName, string groupUid)
    {
        int _groupUid;
        SPWeb web = null;
        try
        {
            // Both checks run before the web is opened, and a failure becomes a fault through the
            // catch below.
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentOutOfRangeException("siteUrl");
            }
            if (string.IsNullOrEmpty(strGroupName))
            {
                throw new ArgumentOutOfRangeException("strGroupName");
            }
            LogHelper.LogInfo("Trying to remove group \"{0}\" from \"{1}\"", new object[] { strGroupName, siteUrl });
            web = SharePointHelper.OpenWeb(siteUrl);
            // Removal is by numeric group ID; strGroupName is used only for validation and
            // logging. Convert.ToInt32 turns a null groupUid into 0, and a non-numeric one throws
            // FormatException, which is faulted.
            _groupUid = Convert.ToInt32(groupUid);
            web.SiteGroups.RemoveByID(_groupUid);
            LogHelper.LogInfo("Got web object successfully for remove group", new object[0]);
            return;
        }
        catch (Exception ex)
        {
            LogHelper.LogInfo("Failed to Remove Group for url: {0} , group: {1} -{2}", new object[] { siteUrl, strGroupName, ex });
            throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
        }
        finally
        {
            // Also runs after the early validation failures, when web is still null.
            SharePointHelper.DisposeWebAndSite(web);
        }
    }
}
