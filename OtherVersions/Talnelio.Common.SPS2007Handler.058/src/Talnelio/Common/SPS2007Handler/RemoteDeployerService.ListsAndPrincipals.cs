/*
 * Exposes SharePoint list, file-version and principal operations as service calls that return XML
 * strings or apply changes in place. Lists_GetList reads a list schema and adds Tz-prefixed
 * attributes. UpdateList and UpdateListItems apply changes sent as XML and report them in a
 * ModifyResult document. GetVersions describes a file's version history, and the role, user and
 * group methods edit site principals. Every method that opens an SPWeb through
 * DeployerHelpers.OpenWebByUrl hands it to DeployerHelpers.DisposeWeb in a finally block, and
 * errors are logged and rethrown as FaultException<ExceptionDetail>.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Diagnostics;
using Talnelio.Common.Net;
using Talnelio.Common.Net3;
using Talnelio.Common.Serialization;
using Talnelio.Common.SPS2019Handler;
using Talnelio.Common.Threading;
using Talnelio.Exceptions;
using CalneNia;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {

        /// <summary>
        /// Returns the list's SchemaXml with extra display attributes added. Catalog lists come
        /// back unchanged. Any non-fault error while adding attributes is logged and the plain
        /// schema is returned, so the caller still gets a usable schema.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public String Lists_GetList(String siteUrl, String strListName)
        {

            // Starts as null so that the finally block receives null when OpenWebByUrl throws
            // before assigning it.
            SPWeb oWeb = null;

            XmlDocument oXmlDoc = new XmlDocument();
            SPList oList;

            try
            {
                try
                {
                    oWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
                    oList = GetListForWeb(oWeb, strListName, true, false);
                }
                catch (FaultException)
                {
                    // Faults raised inside, such as one from GetListForWeb, pass through unchanged
                    // instead of being wrapped a second time by the handler below.
                    throw;
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("FATAL error(Exception) - Unable to open remote list by siteUrl: {0}, listName: {1}.", new object[] { siteUrl, strListName, ex });
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }

                try
                {
                    // These four catalog templates skip all decoration, so callers get the raw
                    // SchemaXml for them.
                    if (oList.BaseTemplate == SPListTemplateType.ListTemplateCatalog || oList.BaseTemplate == SPListTemplateType.WebPartCatalog || oList.BaseTemplate == SPListTemplateType.WebTemplateCatalog || oList.BaseTemplate == SPListTemplateType.MasterPageCatalog)
                    {
                        return oList.SchemaXml;
                    }

                    oXmlDoc.LoadXml(oList.SchemaXml);

                    // The XPath is absolute, so only Field elements directly under the root
                    // List/Fields are visited.
                    foreach (XmlNode oXmlNodeField in oXmlDoc.DocumentElement.SelectNodes("/List/Fields/Field"))
                    {
                        XmlAttribute strXmlAttrName = oXmlNodeField.Attributes["Name"];
                        // Field nodes without a Name attribute are left as they are.
                        if (strXmlAttrName != null)
                        {
                            SPField currField;

                            // try get the field using the internal name first
                            try
                            {
                                // If the internal-name lookup throws, the field is looked up by
                                // the GUID in its FieldRef attribute. If FieldRef is absent or not
                                // a GUID, the inner catch raises a fault carrying the first
                                // exception. That fault passes the FaultException handler below,
                                // so the whole call fails instead of returning the plain schema.
                                currField = oList.Fields.GetFieldByInternalName(strXmlAttrName.Value);
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    // try get the field by its guid
                                    Guid fieldGuid = new Guid(oXmlNodeField.Attributes["FieldRef"].Value);
                                    currField = oList.Fields[fieldGuid];
                                }
                                catch
                                {
                                    LogHelper.LogInfo("Cannot get the SPField '{0}' from the list '{1}' of Web '{2}'. Exception: {3}", new object[] { strXmlAttrName.Value, strListName, siteUrl, ex });
                                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                                }
                            }

                            if (currField != null)
                            {
                                // prepare display modifier attributes
                                if (currField.Type == SPFieldType.DateTime && currField is SPFieldDateTime)
                                {
                                    // A failure here is only logged. The field keeps its other
                                    // attributes and processing continues with the next field.
                                    try
                                    {
                                        XmlAttribute DateDisplayFormat = oXmlDoc.CreateAttribute("TzDisplayFormat");
                                        // Writes the enum name of the display format, for example
                                        // "DateOnly" or "DateTime".
                                        DateDisplayFormat.Value = ((SPFieldDateTime)currField).DisplayFormat.ToString();
                                        oXmlNodeField.Attributes.Append(DateDisplayFormat);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.LogInfo("FATAL error(Exception) - Cannot create the DateTime Field attributes - {0}.", new object[] { currField.InternalName, ex });
                                    }
                                }
                                // Both attributes are added only when absent, so values already
                                // present in the schema are kept. This block has no local try, so
                                // an exception here reaches the outer handler and the whole call
                                // returns the plain schema.
                                if (currField.Type == SPFieldType.User)
                                {
                                    if (oXmlNodeField.Attributes["TzSelectionMode"] == null)
                                    {
                                        XmlAttribute SelectionMode = oXmlDoc.CreateAttribute("TzSelectionMode");
                                        SelectionMode.Value = ((SPFieldUser)currField).SelectionMode.ToString();
                                        oXmlNodeField.Attributes.Append(SelectionMode);
                                    }

                                    if (oXmlNodeField.Attributes["TzSelectionGroup"] == null)
                                    {
                                        XmlAttribute SelectionGroup = oXmlDoc.CreateAttribute("TzSelectionGroup");
                                        // SelectionGroup is an integer group ID, written as its
                                        // decimal string.
                                        SelectionGroup.Value = ((SPFieldUser)currField).SelectionGroup.ToString();
                                        oXmlNodeField.Attributes.Append(SelectionGroup);
                                    }
                                }

                                // Both taxonomy type names are matched case-insensitively. The
                                // node is then updated by the IUtilities implementation resolved
                                // through DataUtils.GetIOC.
                                if ((String.Compare(currField.TypeAsString, "TaxonomyFieldType", true) == 0) || (String.Compare(currField.TypeAsString, "TaxonomyFieldTypeMulti", true) == 0))
                                {
                                    DataUtils.GetIOC<IUtilities>().UpdateManagedMetadataField(oXmlNodeField, currField);
                                }
                            }
                        }
                    }

                    // prepare display modifier attributes
                    XmlElement listElement = oXmlDoc.SelectSingleNode("/List") as XmlElement;
                    // Set on the root List element for every non-catalog list. A boolean's
                    // ToString gives "True" or "False".
                    listElement.SetAttribute("TzOnQuickLaunch", oList.OnQuickLaunch.ToString());
                    if (oList.BaseType == SPBaseType.DocumentLibrary)
                    {
                        // Only document libraries get this attribute. It is the numeric value of
                        // the DraftVisibilityType enum, not its name.
                        listElement.SetAttribute("TzDraftVisibility", ((int)oList.DraftVersionVisibility).ToString());
                    }

                    return oXmlDoc.OuterXml;
                }
                catch (FaultException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo("FATAL error(Exception) - Unable to update remote list by siteUrl: {0}, listName: {1}.", new object[] { siteUrl, strListName, ex });
                    // oList is always assigned here, because the first try block either set it or
                    // threw. Any decoration already applied to oXmlDoc is discarded.
                    return oList.SchemaXml;
                }
            }
            finally
            {
                DeployerHelpers.DisposeWeb(oWeb);
                oXmlDoc = null;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> UpdateTermStore(string listUrl, List<string> terms, string listName, string propName)
        {
            // Delegates unchanged to the IUtilities implementation resolved through
            // DataUtils.GetIOC.
            return DataUtils.GetIOC<IUtilities>().UpdateTermStore(listUrl, terms, listName, propName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> GetTermsOfTermSet(string siteUrl, String sspId, string termSetId, string anchorId)
        {
            // Delegates unchanged to the IUtilities implementation resolved through
            // DataUtils.GetIOC.
            return DataUtils.GetIOC<IUtilities>().GetTermsOfTermSet(siteUrl, sspId, termSetId, anchorId);
        }

        /// <summary>
        /// Applies field changes and list settings, then returns a ModifyResult document. The
        /// document holds what WriteFieldChanges writes, what UpdateListSettings writes and an
        /// Updated element with the attributes of the list's new schema root.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string UpdateList(String siteUrl, string strListName, string strListPropXml, string strNewFieldsXml, string strUpdateFieldsXml, string strDeleteFieldsXml, string listVersion)
        {
            SPWeb oWeb = null;

            try
            {
                oWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
                // strListName must be a GUID string, not a title. A malformed value throws
                // FormatException, which becomes a fault.
                SPList oList = oWeb.Lists.GetList(new Guid(strListName), false);

                // We don't want to lose changes have maybe been done by the user.
                // Only very specific changes are to be deployed...
                if (!String.IsNullOrEmpty(listVersion))
                {
                    // This is an optimistic concurrency check. A client that read version 5 while
                    // the list is now at 6 gets an ArgumentException, and no changes are applied.
                    // A null or empty listVersion skips the check, and non-numeric text makes
                    // Convert throw.
                    UInt32 version = Convert.ToUInt32(listVersion);
                    if (oList.Version != version)
                    {
                        throw new ArgumentException("List version mismatch");
                    }
                }

                StringBuilder inputStringBuilder = new StringBuilder();
                using (StringWriter inputStringWriter = new StringWriter(inputStringBuilder))
                {
                    using (XmlTextWriter inputXmlTextWriter = new XmlTextWriter(inputStringWriter))
                    {
                        inputXmlTextWriter.WriteStartElement("ModifyResult");
                        {
                            // Field additions, updates and deletions are written first, inside
                            // ModifyResult, before the list settings are touched.
                            WriteFieldChanges(oList, oList.Fields, oList.Views, strNewFieldsXml, strUpdateFieldsXml, strDeleteFieldsXml, inputXmlTextWriter);

                            // The argument array is passed to UpdateListSettings through the
                            // ListPropertyWorker delegate. The same XmlTextWriter is shared with
                            // this method.
                            ThreadHelper helper =
                                new ThreadHelper(
                                    new ListPropertyWorker(UpdateListSettings),
                                    new object[] { 
                                        oWeb, 
                                        oList, 
                                        strListPropXml,
                                        inputXmlTextWriter });
                            // Start, WaitForThread and ThrowException run in this order. The
                            // shared writer is not written here again until the worker is done,
                            // and an error the helper recorded can then reach the catch below.
                            helper.Start();
                            helper.WaitForThread();
                            helper.ThrowException();

                            // The list is fetched again so that the Updated element reflects the
                            // settings change rather than the state held by the earlier SPList
                            // object.
                            oList = oWeb.Lists.GetList(new Guid(strListName), false);

                            inputXmlTextWriter.WriteStartElement("Updated");
                            {
                                RemoteServiceXmlUtils.
                                    CopyXmlElementAttributes2Writer(inputXmlTextWriter, oList.SchemaXml);
                            }
                            inputXmlTextWriter.WriteEndElement();
                        }
                        inputXmlTextWriter.WriteEndElement();
                    }
                }
                // The return comes after both using blocks, so the writers have been disposed and
                // their output flushed into the StringBuilder.
                return inputStringBuilder.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("FATAL error(Exception) - Unable to Update List by siteUrl={0},strListName = {1}.", new object[] { siteUrl, strListName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(oWeb);
            }
        }

        /// <summary>
        /// Expects an UpdateResult/Updated element in strXmlData. Its Operation attribute selects
        /// the handler: "Update" calls AddOrUpdateListItem, "AttachmentDelete" calls UpdateListItem
        /// and "AttachmentAdd" calls DeleteFolderOrItem. Any other value produces no output.
        /// Without an Updated element the method returns an empty string.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string UpdateListItems(String siteUrl, string strListName, string strXmlData)
        {
            LogHelper.LogInfo("Updating items in list {0} of site {1}", new object[] { siteUrl, strListName });
            SPWeb oWeb = null;

            XmlNode xmlResult = null;

            try
            {
                string output = String.Empty;

                oWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
                // strListName is parsed as a GUID, as in UpdateList.
                SPList oList = oWeb.Lists.GetList(new Guid(strListName), true);

                XmlDocument oXmlDoc = new XmlDocument();
                oXmlDoc.LoadXml(strXmlData);
                XmlNode updatedElement = oXmlDoc.DocumentElement.SelectSingleNode("/UpdateResult/Updated");
                LogHelper.LogInfo("Update list items request: {0}", new object[] { oXmlDoc.DocumentElement.OuterXml });

                if (updatedElement != null)
                {
                    // The result has the shape ModifyResult > Updated > Original, and Original
                    // holds the text "None". The handler's output root is appended after Original.
                    xmlResult = oXmlDoc.CreateElement("ModifyResult");
                    XmlElement orgElement = oXmlDoc.CreateElement("Original");
                    XmlElement updElement = oXmlDoc.CreateElement("Updated");
                    xmlResult.AppendChild(updElement);
                    orgElement.InnerText = "None";
                    updElement.AppendChild(orgElement);
                    LogHelper.LogInfo("Reading update operation type", new object[0]);
                    // A missing Operation attribute throws NullReferenceException, which becomes a
                    // fault.
                    string operation = updatedElement.Attributes["Operation"].Value;
                    LogHelper.LogInfo("Update operation type is {0}", new object[] { operation });

                    if (operation == "Update")
                    {
                        LogHelper.LogInfo("Calling NoneUpdate", new object[0]);
                        output = AddOrUpdateListItem(oList, updatedElement);
                        LogHelper.LogInfo("Got result from NoneUpdate", new object[0]);
                    }
                    else if (operation == "AttachmentDelete")
                    {
                        LogHelper.LogInfo("Calling AttachmentDelete", new object[0]);
                        output = UpdateListItem(oList, updatedElement);
                        LogHelper.LogInfo("Got result from AttachmentDelete", new object[0]);
                    }
                    else if (operation == "AttachmentAdd")
                    {
                        LogHelper.LogInfo("Calling AttachmentAdd", new object[0]);
                        output = DeleteFolderOrItem(oList, updatedElement);
                        LogHelper.LogInfo("Got result from AttachmentAdd", new object[0]);
                    }
                    if (!String.IsNullOrEmpty(output))
                    {
                        // Updated
                        oXmlDoc.LoadXml(output);
                        XmlNode node = oXmlDoc.DocumentElement;
                        updElement.AppendChild(node);
                    }
                }

                if (xmlResult != null)
                {
                    return xmlResult.OuterXml;
                }
                return String.Empty;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("FATAL error(Exception) - Unable to Update List Items by siteUrl={0},strListName ={1}.", new object[] { siteUrl, strListName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(oWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetVersions(string siteUrl, string fileName)
        {
            // Builds a Versions document. It holds the list ID, whether versioning is enabled, the
            // list's version-history URL and then the per-version data from WriteFileVersionsXml.
            LogHelper.LogInfo("GetVersions {0}", new object[] { fileName });
            SPWeb web = null;
            try
            {
                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                SPFile currFile = GetFileByUrl(web, fileName);

                if (currFile == null)
                {
                    LogHelper.LogInfo("GetFileByUrl returned null for {0}", new object[] { fileName });
                    // A missing file is reported as a NullReferenceException with the file name.
                    // The catch below turns it into a fault with that message.
                    throw new NullReferenceException(String.Format("Could not find file by file name: {0}", fileName));
                }

                StringBuilder outputStringBuilder = new StringBuilder();
                using (StringWriter outputStringWriter = new StringWriter(outputStringBuilder))
                {
                    using (XmlTextWriter outputXmlTextWriter = new XmlTextWriter(outputStringWriter))
                    {
                        outputXmlTextWriter.WriteStartElement("Versions");

                        // The parent list is read from the file's item. A null list is treated as
                        // the file being unavailable.
                        SPList oList = currFile.Item.ParentList;
                        if (oList == null)
                        {
                            LogHelper.LogInfo("The file being requested is in the Document bin.\nAbout to throw nullreferenceexception", new object[0]);
                            throw new NullReferenceException("Cannot find the requested file");
                        }

                        outputXmlTextWriter.WriteStartElement("List");
                        {
                            // The "B" format with ToUpper gives the GUID in braces and upper case,
                            // and this same form is used in the history URL below.
                            outputXmlTextWriter.WriteAttributeString("ID", oList.ID.ToString("B").ToUpper());
                        }
                        outputXmlTextWriter.WriteEndElement();

                        // This second Versions element is nested inside the root Versions element.
                        // It only carries the EnableVersion flag as "TRUE" or "FALSE".
                        outputXmlTextWriter.WriteStartElement("Versions");
                        {
                            outputXmlTextWriter.WriteAttributeString("EnableVersion", oList.EnableVersioning ? "TRUE" : "FALSE");
                        }
                        outputXmlTextWriter.WriteEndElement();

                        outputXmlTextWriter.WriteStartElement("VersionHistory");
                        {
                            // The history URL is the web-relative path _vti_history/ followed by
                            // the braced list ID, made absolute by GetFullUrl.
                            outputXmlTextWriter.WriteAttributeString("Url", GetFullUrl(web, "_vti_history/" + oList.ID.ToString("B").ToUpper()));
                        }
                        outputXmlTextWriter.WriteEndElement();

                        WriteFileVersionsXml(currFile, outputXmlTextWriter, web);

                        outputXmlTextWriter.WriteEndElement();
                    }
                }
                string outString = outputStringBuilder.ToString();

                return outString;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("FATAL error(Exception) - Unable to get Versions by siteUrl={0},fileName ={1}.", new object[] { siteUrl, fileName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateRoleInfo(String siteUrl, string strOldRoleName, string strRoleName, string strDescription,
                                   int permissionMask)
        {
            // The int mask is cast without a range check, so a negative value sign-extends. For
            // example, -1 becomes a 64-bit mask with all bits set.
            UpdateRoleDefInfo(siteUrl, strOldRoleName, strRoleName, strDescription, (UInt64)permissionMask);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateRoleDefInfo(String siteUrl, string strOldRoleName, string strRoleName, string strDescription,
                                      UInt64 permissionMask)
        {
            SPWeb oWeb = null;

            try
            {
                oWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
                // The role is found by its current name. An unknown name makes the indexer throw,
                // which becomes a fault.
                SPRoleDefinition oRoleDef = oWeb.RoleDefinitions[strOldRoleName];

                oRoleDef.Name = strRoleName;
                oRoleDef.Description = strDescription;
                // BasePermissions is replaced as a whole, not merged, and Update persists the
                // name, description and mask together.
                oRoleDef.BasePermissions = (SPBasePermissions)permissionMask;

                oRoleDef.Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("FATAL error(Exception) - Unable to Update Role Info by siteUrl={0},strOldRoleName ={1}.", new object[] { siteUrl, strOldRoleName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(oWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateUserInfo(String siteUrl, string strUserLoginName, string strUserName, string strUserEmail,
                                   string strUserNotes)
        {
            SPWeb oWeb = null;

            try
            {
                oWeb = DeployerHelpers.OpenWebByUrl(siteUrl);
                // The user is found among the site collection's users by login name.
                SPUser oUser = oWeb.SiteUsers[strUserLoginName];

                // All three properties are overwritten, so an empty string clears the stored
                // value.
                oUser.Name = strUserName;
                oUser.Email = strUserEmail;
                oUser.Notes = strUserNotes;
                oUser.Update();
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("FATAL error(Exception) - Unable to update User Info by siteUrl: {0},strUserLoginName ={1}.", new object[] { siteUrl, strUserLoginName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(oWeb);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RemoveGroup(String siteUrl, string strGroupName, string groupUid)
        {
            SPWeb web = null;
            try
            {
                // Invalid arguments are thrown inside the try, so they also arrive at the caller
                // as faults.
                if (String.IsNullOrEmpty(siteUrl))
                    throw new ArgumentOutOfRangeException("siteUrl");

                if (String.IsNullOrEmpty(strGroupName))
                    throw new ArgumentOutOfRangeException("strGroupName");

                // strGroupName is only checked and logged. The group is removed by the numeric ID
                // in groupUid.
                LogHelper.LogInfo("RemoveGroup : {0} from {1}", new object[] { strGroupName, siteUrl });

                web = DeployerHelpers.OpenWebByUrl(siteUrl);
                // Convert.ToInt32 throws on non-numeric text and returns 0 for a null string.
                Int32 uid = Convert.ToInt32(groupUid);
                web.SiteGroups.RemoveByID(uid);
                LogHelper.LogInfo("Group removed", new object[0]);
                return;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("FATAL error(Exception) - Unable to remove Goup from Site by siteUrl={0},strGroupName ={1}.", new object[] { siteUrl, strGroupName, ex });
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
            finally
            {
                DeployerHelpers.DisposeWeb(web);
            }
        }
    }
}
