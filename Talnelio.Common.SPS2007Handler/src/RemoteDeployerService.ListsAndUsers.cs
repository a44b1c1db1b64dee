/*
 * Exposes SharePoint list, item, version, role, user and group operations as service calls. Most
 * operations open an SPWeb from a site URL, do their work on it, and release it in a finally
 * block. Failures are logged and rethrown as FaultException<ExceptionDetail>, so callers receive a
 * service fault rather than a raw exception. List, item and version calls return their results as
 * XML strings written with XmlDocument or XmlTextWriter. UpdateTermStore and GetTermsOfTermSet
 * hand their work to the IUtilities instance resolved through DataUtils.GetIOC, and open no web in
 * this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common.Threading;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region Members of IRemoteDeployer

        /// <summary>
        /// Returns the list's SchemaXml with extra attributes added to its field nodes and its List
        /// root. If a field cannot be found, the call fails with a fault. Any other error while
        /// building the extra attributes makes the call return the unmodified SchemaXml instead.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Lists_GetList(string siteUrl, string strListName)
        {
            SPWeb rootWeb = null;
            XmlDocument schemaXmlDoc = new XmlDocument();
            SPList spSourceList;
            string schemaXml;

            try
            {
                try
                {
                    // A failure to open the web or find the list has no schema to fall back on, so
                    // it is always turned into a fault.
                    rootWeb = SharePointHelper.OpenWeb(siteUrl);

                    //get source list object
                    spSourceList = FindList(rootWeb, strListName, true, false);
                }
                catch (FaultException)
                {
                    // Passes an existing fault through unchanged, so the generic catch below does
                    // not wrap it a second time.
                    throw;
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("[Lists_GetList] Can't get the list. site: {0}, list: {1}, Exception: {2}.", new object[] { siteUrl, strListName, ex });
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }

                try
                {
                    // Catalog lists get no extra attributes, and their raw schema is returned at
                    // once. The finally block still disposes the web on this early return.
                    if (spSourceList.BaseTemplate == SPListTemplateType.ListTemplateCatalog
                        || spSourceList.BaseTemplate == SPListTemplateType.WebPartCatalog
                        || spSourceList.BaseTemplate == SPListTemplateType.WebTemplateCatalog
                        || spSourceList.BaseTemplate == SPListTemplateType.MasterPageCatalog)
                    {
                        return spSourceList.SchemaXml;
                    }

                    schemaXmlDoc.LoadXml(spSourceList.SchemaXml);

                    // display format for DateTime
                    foreach (XmlNode xnodeField in schemaXmlDoc.DocumentElement.SelectNodes(Consts.kField_FieldInfo_Att))
                    {
                        // Field nodes without a name attribute are skipped and left as they are.
                        XmlAttribute xatt = xnodeField.Attributes[Consts.keyName];
                        if (xatt != null)
                        {
                            SPField fieldField;

                            // Looks the field up by internal name first. If that throws, the
                            // node's ID attribute is parsed as a Guid and used instead.
                            try
                            {
                                fieldField = spSourceList.Fields.GetFieldByInternalName(xatt.Value);
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    Guid fieldGuid = new Guid(xnodeField.Attributes[Consts.keyId].Value);
                                    fieldField = spSourceList.Fields[fieldGuid];
                                }
                                catch
                                {
                                    // Logs and wraps the first exception, from the lookup by name,
                                    // not the one from the Guid fallback. The resulting fault is
                                    // rethrown at the outer FaultException catch, so this case
                                    // does not fall back to the raw schema.
                                    LogHelper.LogMessage("[Lists_GetList] Can't get filed: {0} from the List:{1} at site: {2}. \nException: {3}",
                                                     new object[] { xatt.Value, strListName, siteUrl, ex });
                                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                                }
                            }

                            if (fieldField != null)
                            {
                                // DisplayFormat is written as the enum member's name.
                                // XmlAttributeCollection.Append replaces any attribute of the same
                                // name that already exists. A failure here is only logged, and the
                                // remaining fields are still processed.
                                if (fieldField.Type == SPFieldType.DateTime && fieldField is SPFieldDateTime)
                                {
                                    try
                                    {
                                        XmlAttribute xnodeFormat = schemaXmlDoc.CreateAttribute("DisplayFormat");

                                        xnodeFormat.Value = (fieldField as SPFieldDateTime).DisplayFormat.ToString();

                                        xnodeField.Attributes.Append(xnodeFormat);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.LogMessage("[Lists_GetList] when trying to add 'DisplayFormat' attribute for field: {0}, Exception: {1}", new object[] { fieldField.InternalName, ex });
                                    }
                                }

                                // For user fields, SelectionMode and SelectionGroup are added only
                                // when the schema does not already carry them, so existing values
                                // are kept.
                                if (fieldField.Type == SPFieldType.User)
                                {
                                    if (xnodeField.Attributes[Consts.kField_SelectionMode_Att] == null)
                                    {
                                        XmlAttribute xnodeTemp = schemaXmlDoc.CreateAttribute(Consts.kField_SelectionMode_Att);
                                        xnodeTemp.Value = ((SPFieldUser)fieldField).SelectionMode.ToString();
                                        xnodeField.Attributes.Append(xnodeTemp);
                                    }

                                    if (xnodeField.Attributes[Consts.kField_SelectionGroup_Att] == null)
                                    {
                                        XmlAttribute xnodeTemp = schemaXmlDoc.CreateAttribute(Consts.kField_SelectionGroup_Att);
                                        xnodeTemp.Value = (((SPFieldUser)fieldField).SelectionGroup).ToString();
                                        xnodeField.Attributes.Append(xnodeTemp);
                                    }
                                }

                                // The type names are compared case-insensitively. Both taxonomy
                                // variants are passed, with their XML node, to the IUtilities
                                // implementation, which edits the node in place.
                                if ((string.Compare(fieldField.TypeAsString, Consts.kFieldType_Taxonomy, true) == 0)
                                    || (string.Compare(fieldField.TypeAsString, Consts.kFieldType_TaxonomyMulti, true) == 0))
                                {
                                    DataUtils.GetIOC<IUtilities>().UpdateManagedMetadataField(xnodeField, fieldField);
                                }
                            }
                        }
                    }

                    // The path is relative to the document node, so it matches only a root element
                    // named List. If it does not match, list is null and the next line throws,
                    // which leads to the raw-schema fallback below.
                    XmlElement list = schemaXmlDoc.SelectSingleNode("List") as XmlElement;

                    // bool.ToString writes "True" or "False".
                    list.SetAttribute("OnQuickLaunch", spSourceList.OnQuickLaunch.ToString());

                    if (spSourceList.BaseType == SPBaseType.DocumentLibrary)
                    {
                        // The numeric value of DraftVersionVisibility is written, not its name,
                        // under the attribute MaxDraftVersions.
                        list.SetAttribute("MaxDraftVersions", ((int)spSourceList.DraftVersionVisibility).ToString());
                    }

                    schemaXml = schemaXmlDoc.OuterXml;
                }
                catch (FaultException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("[Lists_GetList] failed. site: {0}, list: {1}, Exception: {2}.", new object[] { siteUrl, strListName, ex });
                    // Any non-fault error while enriching the schema is logged, and the caller
                    // still gets the list's original schema.
                    schemaXml = spSourceList.SchemaXml;
                }
            }
            finally
            {
                // This runs on every path, including the early catalog return and rethrown faults.
                SharePointHelper.DisposeWebAndSite(rootWeb);
                schemaXmlDoc = null;
            }

            return schemaXml;
        }

        /// <summary>
        /// Passes straight to IUtilities with no logging or fault wrapping in this method.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
        {
            return DataUtils.GetIOC<IUtilities>().UpdateTermStore(listUrl, terms, listName, propName);

        }

        /// <summary>
        /// Passes straight to IUtilities with no logging or fault wrapping in this method.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> GetTermsOfTermSet(string siteUrl, string sspId, string termSetId, string anchorId)
        {
            return DataUtils.GetIOC<IUtilities>().GetTermsOfTermSet(siteUrl, sspId, termSetId, anchorId);
        }

        /// <summary>
        /// strListName must be the list's Guid, not its title, or the Guid constructor throws and
        /// the call faults. The returned XML is &lt;Response&gt;, holding the output of
        /// WriteListXml and then a List element copied from the updated schema.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string UpdateList(string siteUrl, string strListName, string strListPropXml, string strNewFieldsXml, string strUpdateFieldsXml, string strDeleteFieldsXml, string listVersion)
        {
            SPWeb rootWeb = null;
            try
            {
                rootWeb = SharePointHelper.OpenWeb(siteUrl);
                SPList targetList = rootWeb.Lists.GetList(new Guid(strListName), false);

                // Version check
                if (!string.IsNullOrEmpty(listVersion))
                {
                    // When given, the caller's version must match the target list's current
                    // version exactly. For example, "12" against a list at version 13 throws
                    // ArgumentException, which becomes a fault. A negative or non-numeric string
                    // throws in Convert.ToUInt32. A null or empty listVersion skips the check.
                    uint sourceListVersion = Convert.ToUInt32(listVersion);
                    if (targetList.Version != Convert.ToInt64(sourceListVersion))
                    {
                        throw new ArgumentException("List versions does not equal.");
                    }
                }

                StringBuilder sb = new StringBuilder();

                using (StringWriter sw = new StringWriter(sb))
                using (XmlTextWriter xtw = new XmlTextWriter(sw))
                {
                    xtw.WriteStartElement("Response");
                    {
                        // Field and view output is written before the list settings change, so it
                        // reflects the list as it was when this call began.
                        WriteListXml(targetList, targetList.Fields, targetList.Views, strNewFieldsXml, strUpdateFieldsXml, strDeleteFieldsXml, xtw);

                        //update properties of list obj
                        ThreadHelper thelper = new ThreadHelper(new WriteListXmlHandler(ApplyListSettings), new object[] { rootWeb, targetList, strListPropXml, xtw });
                        // ApplyListSettings runs on a separate ThreadHelper thread but shares xtw
                        // with this method. Waiting for that thread before writing anything
                        // further keeps the writer used by only one thread at a time.
                        thelper.Start();
                        thelper.WaitForThread();
                        thelper.ThrowException();

                        // Re-reads the list so the attributes copied below come from a fresh
                        // object, fetched after the settings were applied.
                        targetList = rootWeb.Lists.GetList(new Guid(strListName), false);

                        //Write the source lists properties
                        xtw.WriteStartElement("List");
                        // Copies the root attributes of the list's SchemaXml onto the List element
                        // being written.
                        RemoteServiceXmlUtils.CopyXmlElementAttributes2Writer(xtw, targetList.SchemaXml);
                        xtw.WriteEndElement();  //List
                    }
                    xtw.WriteEndElement();  //Response
                }

                // This return comes after the using blocks, so the writers have been disposed by
                // then and sb holds the complete XML.
                return sb.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("[UpdateList] failed. site: {0}, list: {1}, Exception: {2}. (Sort Lookup fields by latest ?.", new object[] { siteUrl, strListName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(rootWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string UpdateListItems(string siteUrl, string strListName, string strXmlData)
        {
            // Each step below is logged, so a failure can be located in the log.
            LogHelper.LogMessage("[UpdateListItems] Thread.started: {0}, {1}", new object[] { siteUrl, strListName });
            SPWeb rootWeb = null;

            try
            {
                string result = string.Empty;
                XmlElement xeRetour = null;
                rootWeb = SharePointHelper.OpenWeb(siteUrl);
                // As in UpdateList, strListName is parsed as the list's Guid.
                SPList targetList = rootWeb.Lists.GetList(new Guid(strListName), true);

                XmlDocument xdoc;
                xdoc = new XmlDocument();
                // With a null resolver, no external DTDs or entities are fetched while the payload
                // is parsed.
                xdoc.XmlResolver = null;
                xdoc.LoadXml(strXmlData);
                // The first ChangeLog element anywhere in the payload is used. If there is none,
                // the method returns an empty string.
                XmlNode targetNode = xdoc.DocumentElement.SelectSingleNode("//ChangeLog");

                // The whole incoming payload is written to the log.
                LogHelper.LogMessage("[UpdateListItems] target node: {0}", new object[] { xdoc.DocumentElement.OuterXml });

                if (targetNode != null)
                {
                    xeRetour = xdoc.CreateElement("Response");
                    XmlNode xnodeAdd = xdoc.CreateElement("Step5Add");
                    xeRetour.AppendChild(xnodeAdd);
                    XmlNode xnodeStatus = xdoc.CreateElement("Status");
                    xnodeStatus.InnerText = "Processed";
                    xnodeAdd.AppendChild(xnodeStatus);

                    LogHelper.LogMessage("[UpdateListItems] Reading change type", new object[0]);
                    string attName;
                    // A ChangeLog without a Change attribute throws NullReferenceException here,
                    // and the call faults.
                    attName = targetNode.Attributes["Change"].Value;
                    LogHelper.LogMessage("[UpdateListItems] Change type: {0}", new object[] { attName });

                    // The comparisons are exact and case-sensitive. Any other value leaves result
                    // empty, so the response holds only the Processed status.
                    if (attName == @"New")
                    {
                        LogHelper.LogMessage("[UpdateListItems] Add-New", new object[0]);
                        result = AddListEntry(targetList, targetNode);
                        LogHelper.LogMessage("[UpdateListItems] Add-New done", new object[0]);
                    }
                    else if (attName == @"Update")
                    {
                        LogHelper.LogMessage("[UpdateListItems] Update-ByID", new object[0]);
                        result = UpdateItemFromXml(targetList, targetNode);
                        LogHelper.LogMessage("[UpdateListItems] Update-ByID done", new object[0]);
                    }
                    else if (attName == @"Delete")
                    {
                        LogHelper.LogMessage("[UpdateListItems] Delete-ByID", new object[0]);
                        result = DeleteListEntry(targetList, targetNode);
                        LogHelper.LogMessage("[UpdateListItems] Delete-ByID done", new object[0]);
                    }

                    if (!string.IsNullOrEmpty(result))
                    {
                        // Reloading xdoc does not affect xeRetour: it was created by xdoc but
                        // never attached to it. Because the loaded root and xnodeAdd share the
                        // same owner document, AppendChild works without ImportNode. The final
                        // shape is <Response><Step5Add><Status>Processed</Status>{handler
                        // root}</Step5Add></Response>.
                        xdoc.LoadXml(result);
                        XmlNode xSubNode = xdoc.DocumentElement;
                        xnodeAdd.AppendChild(xSubNode);
                    }
                }

                // xeRetour stays null only when no ChangeLog node was found.
                if (xeRetour == null)
                {
                    result = string.Empty;
                }
                else
                {
                    result = xeRetour.OuterXml;
                }

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("[UpdateListItems] failed. site: {0}, list: {1}, Exception:{2}.", new object[] { siteUrl, strListName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(rootWeb);
            }
        }



        /// <summary>
        /// fileName is resolved against the opened web. The result is a &lt;Root&gt; element
        /// holding the file's list ID, the list's versioning flag, a link to the list settings
        /// page, and then the file's version entries.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetVersions(string siteUrl, string fileName)
        {
            LogHelper.LogMessage("[GetVersions] called: fileName:{0}", new object[] { fileName });

            SPWeb rootWeb = null;

            try
            {
                rootWeb = SharePointHelper.OpenWeb(siteUrl);
                SPFile spFile = GetFileFromUrl(rootWeb, fileName);
                if (spFile == null)
                {
                    LogHelper.LogMessage("[UploadDataEnd] fileSPFile is NULL. fileName:{0}", new object[] { fileName });

                    // A missing file is reported as a NullReferenceException carrying a formatted
                    // message, which is then wrapped as a fault.
                    throw new NullReferenceException(string.Format(Consts.kConstExceptionFileIsNotFound, fileName));
                }

                StringBuilder sb = new StringBuilder();

                using (StringWriter sw = new StringWriter(sb))
                using (XmlTextWriter xtw = new XmlTextWriter(sw))
                {
                    xtw.WriteStartElement("Root");
                    {
                        SPList spListOfFile = spFile.Item.ParentList;

                        if (spListOfFile == null)
                        {
                            LogHelper.LogMessage("[GetVersions] Parent list null on SPFile", new object[0]);
                            throw new NullReferenceException("Parent list null on SPFile");
                        }

                        xtw.WriteStartElement(Consts.kSPList_ListInfo_Att);
                        // The "B" format gives the Guid in braces, and ToUpper uppercases its hex
                        // digits. The same form is used in the settings URL below.
                        xtw.WriteAttributeString("ID", spListOfFile.ID.ToString("B").ToUpper());
                        xtw.WriteEndElement();

                        xtw.WriteStartElement("VersioningInfo");
                        // Written explicitly as "True" or "False".
                        xtw.WriteAttributeString("EnableVersioning", spListOfFile.EnableVersioning ? "True" : "False");
                        xtw.WriteEndElement();

                        xtw.WriteStartElement("ListSettings");
                        xtw.WriteAttributeString("Url", CombineWebUrl(rootWeb, "_layouts/listedit.aspx?List=" + spListOfFile.ID.ToString("B").ToUpper()));
                        xtw.WriteEndElement();

                        // Version entries come last, still inside Root.
                        WriteFileVersionsXml(spFile, xtw, rootWeb);
                    }
                    xtw.WriteEndElement();  //Root
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("[GetVersions] failed. siteUrl: {0}, fileName: {1}, Exception:{2}", new object[] { siteUrl, fileName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(rootWeb);
            }
        }

        /// <summary>
        /// Widens the int mask to ulong. This sign-extends a negative value: -1 becomes
        /// 0xFFFFFFFFFFFFFFFF, and the cast back to long in UpdateRoleDefInfo returns it to -1,
        /// with all permission bits set. Non-negative masks pass through unchanged.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateRoleInfo(string siteUrl, string strOldRoleName, string strRoleName, string strDescription, int permissionMask)
        {
            UpdateRoleDefInfo(siteUrl, strOldRoleName, strRoleName, strDescription, (ulong)permissionMask);
        }


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateRoleDefInfo(string siteUrl, string strOldRoleName, string strRoleName, string strDescription, ulong permissionMask)
        {
            SPWeb rootWeb = null;

            try
            {
                rootWeb = SharePointHelper.OpenWeb(siteUrl);

                // The role is found by its current name, and then renamed. Using the same name for
                // both just updates the description and permissions.
                SPRoleDefinition role = rootWeb.RoleDefinitions[strOldRoleName];
                role.Name = strRoleName;
                role.Description = strDescription;
                // The ulong-to-long cast keeps the bit pattern, so masks above long.MaxValue
                // become negative longs carrying the same flags.
                role.BasePermissions = (SPBasePermissions)(long)permissionMask;
                // Nothing is saved until Update is called. Any exception before this point leaves
                // the role unchanged.
                role.Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("[UpdateRoleInfo] failed. siteUrl:{0}, strOldRoleName:{1}, Exception:{2}", new object[] { siteUrl, strOldRoleName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(rootWeb);
            }

        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateUserInfo(string siteUrl, string strUserLoginName, string strUserName, string strUserEmail, string strUserNotes)
        {
            SPWeb rootWeb = null;

            try
            {
                rootWeb = SharePointHelper.OpenWeb(siteUrl);

                // The user is looked up by login name among the site users. Name, email and notes
                // are all overwritten, even with empty values.
                SPUser user = rootWeb.SiteUsers[strUserLoginName];
                user.Name = strUserName;
                user.Email = strUserEmail;
                user.Notes = strUserNotes;

                user.Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("[UpdateUserInfo] failed. siteUrl:{0}, strUserLoginName:{1}, Exception:{2}", new object[] { siteUrl, strUserLoginName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(rootWeb);
            }
        }

        #region IRemoteDeployer Members

        /// <summary>
        /// Removes the group.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strGroupName">Name of the STR group.</param>
        /// <param name="groupUid">ID of the group.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveGroup(string siteUrl, string strGroupName, string groupUid)
        {
            // Group removal uses groupUid only. strGroupName is checked and logged but is not used
            // to find the group.
            SPWeb rootWeb = null;

            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                {
                    // These checks sit inside the try, so empty arguments reach the caller as
                    // faults too.
                    throw new ArgumentOutOfRangeException("siteUrl is empty");
                }
                else if (string.IsNullOrEmpty(strGroupName))
                {
                    throw new ArgumentOutOfRangeException("strGroupName");
                }
                else
                {
                    LogHelper.LogMessage("[Remove Group]Group name {0}, L site: {1}", new object[] { strGroupName, siteUrl });
                    rootWeb = SharePointHelper.OpenWeb(siteUrl);
                    // A null groupUid converts to 0, and non-numeric text throws FormatException.
                    int intGroupUid = Convert.ToInt32(groupUid);
                    rootWeb.SiteGroups.RemoveByID(intGroupUid);

                    LogHelper.LogMessage("[Remove Group]Removed Group.", new object[0]);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogMessage("[RemoveGroup] failed. site: {0}, group name: {1}, Exception:{2}",
                new object[] { siteUrl, strGroupName, ex });

                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                SharePointHelper.DisposeWebAndSite(rootWeb);
            }
        }

        #endregion

        #endregion
    }
}
