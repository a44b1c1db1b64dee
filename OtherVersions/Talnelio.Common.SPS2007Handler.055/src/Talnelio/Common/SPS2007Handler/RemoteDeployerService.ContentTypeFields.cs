/*
 * Reconciles the field links of one content type on a SharePoint list, identified by web URL, list
 * GUID and content type name. AddRemoveContentTypeFields first removes unwanted links, and list
 * columns no other content type uses, then resolves each requested field through several fallback
 * searches before linking it. For content types other than the default, it also reorders fields,
 * and it finishes with UpdateFieldLinksFromData. When it finds an existing hidden link, it calls
 * CompareHiddenPropertyAndAdjustToContentTypeListFields. DeleteExtraFieldsFromDefaultCT removes
 * links, trying encoded name variants that EncodeFieldName helps build. Each method that takes a
 * site URL opens its own SPWeb, disposes it in finally, and logs failures instead of rethrowing
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web;
using Microsoft.SharePoint.Utilities;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Microsoft.SharePoint.Taxonomy;
using Talnelio.Common.SPS2007Handler.ListItemsAndFiles;
using Talnelio.Common.SPS2007Handler.Pages;
using Talnelio.Common.Exceptions;
using Microsoft.SharePoint.Publishing;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using System.Text.RegularExpressions;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer
    {
        /// <summary>
        /// Returns String.Empty on every path, because the outer catch logs every exception. The
        /// caller cannot tell success from failure by the return value. strListName holds the
        /// list's GUID as text, and the two name lists hold field IDs or internal names. listFields
        /// carries schema XML for the fields the list should end up with.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string AddRemoveContentTypeFields(string siteUrl, string strListName, string contentTypeName, List<string> deleteFieldListName, List<string> addFieldListName, List<SPFieldData> listFields, bool isDefaultContentType)
        {
            // Starts as null so that the finally block can call DisposeWeb even when OpenWeb
            // throws.
            SPWeb site = null;

            try
            {
                site = SharePointUtils.OpenWeb(siteUrl);
                if (site == null)
                    throw new InvalidOperationException(String.Format(DiagnosticsHelperResourceAnyWhere.SiteNotFoundErrorMessage, siteUrl));

                // new Guid throws FormatException when strListName is not a GUID string, and the
                // outer catch then logs it as a deployment exception.
                SPList curDesLst = site.Lists.GetList(new Guid(strListName), false);
                SPContentType desListCT = curDesLst.ContentTypes[contentTypeName];

                // check the read-only attributes of content type
                bool ctIsReadOnly = desListCT.ReadOnly;
                // The read-only flag is cleared on this instance so that the FieldLinks edits and
                // Update calls that follow are allowed.
                if (ctIsReadOnly)
                    desListCT.ReadOnly = false;

                // Each deletion runs in its own try block, so one failing field is logged and the
                // loop moves on to the next name.
                for (int i = 0; i < deleteFieldListName.Count; i++)
                {
                    try
                    {
                        bool fieldIsDefined = false;
                        string deleteField = deleteFieldListName[i];

                        // Finds the first listFields entry whose schema ID equals the name being
                        // deleted. If that entry is a Calculated or Geolocation field, the whole
                        // deletion is skipped for it, both from the content type and from the
                        // list.
                        foreach (var currSpField in listFields)
                        {
                            XmlDocument xdocListSchema = new XmlDocument();
                            xdocListSchema.LoadXml(currSpField.SchemaXml);

                            if (xdocListSchema.DocumentElement != null
                                && xdocListSchema.DocumentElement.GetAttribute("ID").Equals(deleteField))
                            {
                                if (currSpField.TypeAsString.Equals("Calculated") || currSpField.TypeAsString.Equals("Geolocation"))
                                {
                                    fieldIsDefined = true;
                                }

                                break;
                            }

                        }

                        if (!fieldIsDefined)
                        {
                            // delete it from content type
                            if (desListCT.FieldLinks[deleteField] != null)
                            {
                                // The link is deleted and saved through the list's content type
                                // collection, looked up again by name, rather than through
                                // desListCT.
                                curDesLst.ContentTypes[contentTypeName].FieldLinks.Delete(deleteField);
                                curDesLst.ContentTypes[contentTypeName].Update();
                            }

                            // Only for content types other than the default, the column is also
                            // removed from the list itself. This happens only when no other
                            // content type on the list still links to it.
                            if (!isDefaultContentType)
                            {
                                //delete it from list
                                if (curDesLst.Fields.GetFieldByInternalName(deleteField) != null)
                                {
                                    // check whether the field is refered by other content type
                                    bool isRef = true;
                                    // isRef starts as true and becomes false as soon as any other
                                    // content type holds a link with this name. Fields.Delete runs
                                    // only while it stays true.
                                    foreach (var ct in curDesLst.ContentTypes)
                                    {
                                        // to check whether the field is refered by other content types, exclude the current CT
                                        if ((ct as SPContentType).Name.Equals(contentTypeName))
                                            continue;
                                        if ((ct as SPContentType).FieldLinks[deleteField] != null)
                                        {
                                            isRef = false;
                                            break;
                                        }
                                    }
                                    if (isRef)
                                    {
                                        curDesLst.Fields.Delete(deleteField);
                                        curDesLst.Update();
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    { // ontinue with the process even occur deployment exception
                        // The log entry names the field, the content type and the list, then
                        // processing carries on with the next deletion.
                        LogHelper.WriteInfoLog("RemoteDeployerService: Get deployment exception when delete field {0} from defalut content type {1} in site {2} - {3}", new object[] { deleteFieldListName[i], desListCT.Name, curDesLst.Title, ex });
                    }
                }

                // Reads the content type again after the deletions, so that the add loop works on
                // its current state.
                desListCT = curDesLst.ContentTypes[contentTypeName];
                // Only fields that are not yet linked go through resolution and linking. A field
                // that is already linked but hidden may instead be unhidden.
                for (int i = 0; i < addFieldListName.Count; i++)//adding the extra parameters in the content types schema.
                {
                    string addFieldName = addFieldListName[i];
                    // listCollection holds the web's fields and subwebcollection holds the list's
                    // fields. Every lookup below switches between these two, despite their names.
                    SPFieldCollection listCollection = site.Fields;
                    SPFieldCollection subwebcollection = curDesLst.Fields;

                    try
                    {
                        if (desListCT.FieldLinks[addFieldName] == null)
                        {
                            #region get the field in the source list

                            SPField curSpField = null;

                            #region search in the web and list
                            // Stage one tries the list by internal name, then the list indexer,
                            // then the web by internal name, and finally the web indexer. The
                            // catch blocks are needed because GetFieldByInternalName throws when
                            // the name is absent.
                            if (listCollection.ContainsField(addFieldName) || subwebcollection.ContainsField(addFieldName))
                            {
                                try
                                {
                                    curSpField = subwebcollection.GetFieldByInternalName(addFieldName);
                                }
                                catch
                                {
                                    try
                                    {
                                        if (subwebcollection.ContainsField(addFieldName))
                                            curSpField = subwebcollection[addFieldName];
                                        else
                                            curSpField = listCollection.GetFieldByInternalName(addFieldName);
                                    }
                                    catch
                                    {
                                        curSpField = listCollection[addFieldName];
                                    }
                                }
                            }
                            #endregion

                            #region search field in the collection, and the displayname has been changed
                            try
                            {
                                // Stage two matches addFieldName against each entry's schema ID
                                // and then looks up that entry's StaticName in the list. The
                                // continue skips the InternalName check for an entry whose ID
                                // matched but whose StaticName is not in the list.
                                if (curSpField == null)
                                {
                                    foreach (var spField in listFields)
                                    {
                                        XmlDocument xd = new XmlDocument();
                                        xd.LoadXml(spField.SchemaXml);

                                        // get the internalname from target list fields
                                        if (xd.DocumentElement != null)
                                        {
                                            if (xd.DocumentElement.GetAttribute("ID").Equals(addFieldName))
                                            {
                                                if (subwebcollection.ContainsField(xd.DocumentElement.GetAttribute("StaticName")))
                                                {
                                                    curSpField = subwebcollection.GetFieldByInternalName(xd.DocumentElement.GetAttribute("StaticName"));
                                                    break;
                                                }
                                                continue;
                                            }

                                            #region remove "_0x0020_"
                                            // field name is the same but the internal name is changed
                                            if (spField.InternalName.Equals(addFieldName))
                                            {
                                                // get the internalname from target list fields
                                                string searchInternalName = xd.DocumentElement.GetAttribute("ID");
                                                if (subwebcollection.ContainsField(searchInternalName))
                                                {
                                                    curSpField = subwebcollection.GetFieldByInternalName(searchInternalName);
                                                    break;
                                                }

                                                // remove "_0x0020_"
                                                searchInternalName = Regex.Replace(searchInternalName, @"\_x\d{4}\_", (mt) => System.Web.HttpUtility.UrlDecode(mt.Value));
                                                if (subwebcollection.ContainsField(searchInternalName))
                                                {
                                                    curSpField = subwebcollection.GetFieldByInternalName(searchInternalName);
                                                    break;
                                                }
                                            }

                                            #endregion
                                        }
                                    }
                                }

                                // search the field in parent sites
                                if (curSpField == null)
                                {
                                    // When nothing in the list matched, the search falls back to
                                    // GetSPFieldByInternalNameInParentSite with the web and the
                                    // raw name.
                                    curSpField = GetSPFieldByInternalNameInParentSite(site, addFieldName);
                                }
                            }
                            catch
                            {
                                // Any exception in stage two, such as schema XML that will not
                                // load or a throwing lookup, leads to the same parent-site helper.
                                // After that, a last check is made in the list by internal name.
                                curSpField = GetSPFieldByInternalNameInParentSite(site, addFieldName);
                                if (curSpField == null)
                                {
                                    if (subwebcollection.ContainsField(addFieldName))
                                        curSpField = subwebcollection.GetFieldByInternalName(addFieldName);
                                }
                            }
                            #endregion

                            #region search field in _catalogs

                            // Stage three runs only if the field is still unresolved. It logs that
                            // the field is missing from the schema, then matches listFields
                            // entries by schema ID or internal name.
                            try
                            {
                                if (curSpField == null)
                                {
                                    if (subwebcollection.ContainsField(addFieldName))
                                    {
                                        curSpField = subwebcollection.GetFieldByInternalName(addFieldName);
                                    }
                                    else
                                    {
                                        LogHelper.WriteInfoLog(LogHelperResourceAnyWhere.MandatoryFieldNotDefinedInSchema, new object[] { curDesLst.Title, addFieldName });

                                        foreach (var spField in listFields)
                                        {
                                            XmlDocument xd = new XmlDocument();
                                            xd.LoadXml(spField.SchemaXml);
                                            if (xd.DocumentElement.GetAttribute("ID").Equals(addFieldName) || spField.InternalName.Equals(addFieldName))
                                            {
                                                // A list field whose title matches the source
                                                // entry's Title is taken through GetField, which
                                                // resolves by title or internal name.
                                                if (subwebcollection.ContainsField(spField.Title))
                                                {
                                                    curSpField = subwebcollection.GetField(spField.Title);
                                                    break;
                                                }
                                                else
                                                {
                                                    SPWeb currentParentWeb = curDesLst.ParentWeb;
                                                    string strCurField = xd.DocumentElement.GetAttribute("StaticName");
                                                    // Before the search of parent webs, the StaticName
                                                    // is rewritten. Each "_x005f_" that comes directly
                                                    // before an underscore, x, three digits and an
                                                    // underscore is replaced by its UrlDecode result.
                                                    strCurField = Regex.Replace(strCurField, @"\_x005f\_{1}(?=\_x\d{3}\_)", (mt) => System.Web.HttpUtility.UrlDecode(mt.Value));
                                                    // Walks up from the list's parent web. At the first
                                                    // web whose fields contain the entry's Title, it
                                                    // looks up the rewritten StaticName, which may
                                                    // throw, and stops there.
                                                    while (currentParentWeb != null)
                                                    {
                                                        if (currentParentWeb.Fields.ContainsField(spField.Title))
                                                        {
                                                            curSpField = currentParentWeb.Fields.GetFieldByInternalName(strCurField);
                                                            break;
                                                        }
                                                        currentParentWeb = currentParentWeb.ParentWeb;
                                                    }
                                                    // Leaves the listFields loop after the first
                                                    // matching entry, whether or not the search of
                                                    // parent webs found a field.
                                                    break;
                                                }//else
                                            }
                                        } // foreach (var spField in listFields)
                                    }
                                    // An unresolved field is only logged here. The add step that
                                    // follows simply skips it, because every use there is guarded
                                    // by a null check.
                                    if (curSpField == null)
                                    {
                                        LogHelper.WriteInfoLog("Field {0} does not defined in Fields file", new object[] { addFieldName });
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteInfoLog("Can not find Field {0}, the exception {1}", new object[] { addFieldName, ex });
                                // A lookup that threw in stage three skips the ReadOnly sync and
                                // the linking for this field, and moves on to the next name.
                                continue;
                            }
                            #endregion

                            #region add field
                            // add it in the target list
                            try
                            {
                                // Copies ReadOnlyField from the first listFields entry whose
                                // schema StaticName equals the resolved field's StaticName and
                                // whose value differs. It then calls Update and stops. Entries
                                // that already agree are passed over. A failure here is logged,
                                // and the link is still added.
                                if (curSpField != null)
                                {
                                    //// adjust the ReadOnly attribute of column when the settings in source list are different from target list
                                    foreach (var field in listFields)
                                    {
                                        XmlDocument xd = new XmlDocument();
                                        xd.LoadXml(field.SchemaXml);
                                        if (xd.DocumentElement != null && xd.DocumentElement.GetAttribute("StaticName").Equals(curSpField.StaticName))
                                        {
                                            bool readOnlyField = field.ReadOnlyField;
                                            if (!readOnlyField.Equals(curSpField.ReadOnlyField))
                                            {
                                                curSpField.ReadOnlyField = field.ReadOnlyField;
                                                curSpField.Update();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteInfoLog("RemoteDeployerService: Get exception to set ReadOnly attribute in list {1} of site {0} - {2}", new object[] { siteUrl, strListName, ex });
                            }
                            // add the field
                            if (curSpField != null)
                            {
                                // The check uses the resolved field's InternalName, which can
                                // differ from addFieldName. This keeps a name that resolved to an
                                // already linked field from being added twice.
                                if (desListCT.FieldLinks[curSpField.InternalName] == null)
                                {
                                    desListCT.FieldLinks.Add(new SPFieldLink(curSpField));
                                }
                            }
                            #endregion

                            #endregion
                        }
                        else if (desListCT.FieldLinks[addFieldName].Hidden)
                        {
                            // An existing link that is hidden is adjusted only when addFieldName
                            // is a web column. A field that is only on the list leaves the link as
                            // it is.
                            if (listCollection.ContainsField(addFieldName))// the field is the site column
                            {
                                // This call works on its own copy of the content type taken from
                                // the list, and it calls Update on that copy.
                                CompareHiddenPropertyAndAdjustToContentTypeListFields(site, curDesLst, addFieldName, contentTypeName);
                            }
                        }


                    }
                    catch (Exception ex)
                    // ontinue with the process even occur deployment exception
                    {
                        LogHelper.WriteInfoLog("RemoteDeployerService: Get exception when add field {0} into CT {1} of list {2} in site {3} - {4}", new object[] { addFieldName, contentTypeName, strListName, siteUrl, ex });
                    }
                }
                // One Update commits every FieldLinks.Add made in the loop. Without it, the new
                // links are not saved to the content type.
                desListCT.Update();

                if (!isDefaultContentType)
                {
                    // adjust field's display order
                    ContentTypeUtils.ArrangeContentTypeFieldsOrder(site, curDesLst, contentTypeName, listFields);
                }

                // Runs for default and other content types alike, after the Update above. It
                // passes the URL and list id as text, not the objects already open.
                UpdateFieldLinksFromData(siteUrl, strListName, contentTypeName, ContentTypeUtils.GetColumnsToUpdate(listFields, deleteFieldListName));
            }
            catch (Exception ex)
            {
                // Covers failures outside the per-field try blocks, such as a missing site, a bad
                // list GUID, an unknown content type name or the final Update.
                LogHelper.WriteInfoLog("RemoteDeployerService: Get deployment exception when adjust fields in content type. siteUrl - {0}, listGuid - {1}, Exception - {2}", new object[] { siteUrl, strListName, ex });
            }
            finally
            {
                SharePointUtils.DisposeWeb(site);
            }

            return String.Empty;
        }

        /// <summary>
        /// Checks explicitly for a null site and a null list, so either case becomes a logged
        /// InvalidOperationException. All other work is left to ContentTypeUtils, and errors are
        /// logged, never rethrown.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateReadOnlyAndSealedPropertyOfListContentType(string siteUrl, Guid listGuid, string contentTypeName, bool isReadOnly, bool isSealed)
        {
            SPWeb site = null;
            try
            {
                site = SharePointUtils.OpenWeb(siteUrl);
                if (site == null)
                    throw new InvalidOperationException(String.Format(DiagnosticsHelperResourceAnyWhere.SiteNotFoundErrorMessage, siteUrl));


                SPList curDesLst = site.Lists.GetList(listGuid, false);
                if (curDesLst == null)
                    throw new InvalidOperationException(String.Format(DiagnosticsHelperResourceAnyWhere.ListNotFoundErrorMessage, listGuid));

                ContentTypeUtils.UpdateReadOnlyAndSealedPropertyofListContentType(curDesLst, contentTypeName, isReadOnly, isSealed);
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("RemoteDeployerService: Get deployment exception when update ContentType \"{0}\" ReadOnly and Sealed property in site {1} - {2}", new object[] { contentTypeName, siteUrl, ex });
            }
            finally
            {
                SharePointUtils.DisposeWeb(site);
            }
        }

        /// <summary>
        /// Works on a web and list the caller has already opened, and disposes neither. It looks
        /// the field up in the web first and falls back to the list when that throws. If the column
        /// is visible, it clears Hidden on the content type's link and calls Update. A hidden
        /// column changes nothing. A missing field or link is logged.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void CompareHiddenPropertyAndAdjustToContentTypeListFields(SPWeb web, SPList spList, string strContentTypeField, string contentTypeName)
        {
            try
            {
                SPField curField;
                try
                {
                    curField = web.Fields.GetFieldByInternalName(strContentTypeField);
                }
                catch
                {
                    curField = spList.Fields.GetFieldByInternalName(strContentTypeField);
                }

                if (!curField.Hidden)
                {
                    SPContentType desContetType = spList.ContentTypes[contentTypeName];
                    desContetType.FieldLinks[strContentTypeField].Hidden = false;
                    desContetType.Update();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("RemoteDeployerService: Get deployment exception when compare Hidden property with list field \"{0}\" of content type \"{1}\" - {2}", new object[] { strContentTypeField, contentTypeName, ex });
            }

        }

        /// <summary>
        /// Removes links from one content type and never deletes list columns. A null or empty
        /// contentTypeName means the list's first content type. Failures for single fields are
        /// swallowed silently, while setup failures are logged.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteExtraFieldsFromDefaultCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeRemoved)
        {
            SPList spList;
            // Matches "_0x" followed by four hex digits at the start of a name, in any case. The
            // matched prefix is passed through HttpUtility.UrlDecode.
            Regex regFixIssue = new Regex("^_0x[0-9A-Fa-f]{4}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            SPWeb site = null;
            try
            {
                // There is no null check on the opened web. A null site leads to an exception at
                // the list lookup, which the outer catch logs.
                site = SharePointUtils.OpenWeb(siteUrl);
                spList = site.Lists.GetList(new Guid(strListName), false);

                // If the list has no content types, the name stays empty and each field fails at
                // the content type lookup inside the loop.
                if (String.IsNullOrEmpty(contentTypeName) && spList.ContentTypes.Count > 0)
                    contentTypeName = spList.ContentTypes[0].Name;

                for (int index = 0; index < fieldsToBeRemoved.Count; index++)
                {
                    try
                    {
                        string removingField = fieldsToBeRemoved[index];
                        // When the given name is not a list field, the code tries two variants in
                        // turn and skips the field when neither matches. The first is
                        // XmlConvert.EncodeName with the regex fix applied, and the second is that
                        // result run through EncodeFieldName.
                        if (!spList.Fields.ContainsField(removingField))
                        {
                            string encodedName = System.Xml.XmlConvert.EncodeName(removingField);
                            encodedName = regFixIssue.Replace(encodedName, (mt) => System.Web.HttpUtility.UrlDecode(mt.Value));

                            if (!spList.Fields.ContainsField(encodedName))
                            {
                                encodedName = EncodeFieldName(encodedName);

                                if (!spList.Fields.ContainsField(encodedName))
                                    continue;
                                else
                                    removingField = encodedName;
                            }
                            else
                            {
                                removingField = encodedName;
                            }
                        }

                        SPContentType ct = spList.ContentTypes[contentTypeName];
                        SPField removingSPField;
                        // The lookup uses the content type's fields, so a column that is on the
                        // list but not linked to this content type is not removed. When the lookup
                        // by internal name throws, the indexer is tried instead.
                        try
                        {
                            removingSPField = ct.Fields.GetFieldByInternalName(removingField);
                        }
                        catch
                        {
                            removingSPField = ct.Fields[removingField];
                        }

                        if (removingSPField == null)
                            continue;
                        // delete field from content type        
                        bool ctIsReadOnly = ct.ReadOnly;
                        // The read-only flag is lifted for the delete and then set back with a
                        // second Update. This leaves the content type's lock as it was.
                        if (ctIsReadOnly)
                            ct.ReadOnly = false;
                        // Deletes the link by the field's Id, not by the name resolved above.
                        ct.FieldLinks.Delete(removingSPField.Id);
                        ct.Update();
                        if (ctIsReadOnly)
                        {
                            ct.ReadOnly = true;
                            ct.Update();
                        }
                    }
                    catch
                    {
                        // do continue
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("RemoteDeployerService: Get deployment exception when delete field from list \"{1}\" of site {0} - {2}", new object[] { siteUrl, strListName, ex });
            }
            finally
            {
                SharePointUtils.DisposeWeb(site);
            }

        }

        /// <summary>
        /// Returns null for null or empty input. Otherwise each character is URL-encoded alone and
        /// compared with strings from StringResolver. Two of those strings map to one replacement,
        /// two others map to their own replacements, and every other character is appended in its
        /// original, unencoded form.
        /// </summary>
        private string EncodeFieldName(string strName)
        {
            if (string.IsNullOrEmpty(strName))
                return null;

            StringBuilder strNameFixed = new StringBuilder();
            for (int index = 0; index < strName.Length; index++)
            {
                char currentChar = strName[index];
                // The encoded form only selects a replacement and is never appended itself.
                string encodedChar = HttpUtility.UrlEncodeUnicode(currentChar.ToString());

                if (encodedChar == StringResolver.GetString(40433) || encodedChar == StringResolver.GetString(11098))
                    strNameFixed.Append(StringResolver.GetString(11096));
                else if (encodedChar == StringResolver.GetString(391))
                    strNameFixed.Append(StringResolver.GetString(40447));
                else if (encodedChar == StringResolver.GetString(40391))
                    strNameFixed.Append(StringResolver.GetString(40387));
                else
                    strNameFixed.Append(currentChar);
            }
            return strNameFixed.ToString();
        }


    }
}
