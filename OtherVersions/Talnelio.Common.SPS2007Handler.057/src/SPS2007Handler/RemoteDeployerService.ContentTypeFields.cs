/*
 * Adds and removes field links on a list content type and keeps related list columns and content
 * type flags in step, for a remote deployment service. AddRemoveContentTypeFields opens the web,
 * unlinks each requested field (and may delete the list column), then resolves each field to add
 * through a chain of name lookups against the list, the web and its parent webs, using the
 * SchemaXml of the supplied field data to map between names. Errors for a single field are logged
 * and that field is skipped, so the remaining fields are still processed.
 * DeleteExtraFieldsFromDefaultCT unlinks fields whose stored names may be XML-encoded or
 * character-escaped, falling back to EncodeFieldName. Each entry point that takes a URL opens its
 * own SPWeb and disposes it together with its site in finally.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using System.Web;
using System.Xml;
using System.ServiceModel;
using Microsoft.SharePoint.Taxonomy;
using System.Text.RegularExpressions;
using Talnelio.Common.SPS2007Handler.SiteDeploy;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Provides the Remote Deployer service.
    /// </summary>
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable
    {
        #region [NEW] ContentTypes

        /// <summary>
        /// Unlinks the fields in deleteFieldListName from the named list content type, then links
        /// the fields in addFieldListName, resolving each one through several lookups. It then
        /// saves the content type, reorders its fields when it is not the default content type, and
        /// passes the remaining columns to UpdateContentTypeFieldLinks. Every exception is caught
        /// and logged, so callers get String.Empty whether or not the work succeeded.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string AddRemoveContentTypeFields(string siteUrl , string strListName , string contentTypeName , List<string> deleteFieldListName , List<string> addFieldListName ,List<ContentTypes.SPFieldData> listFields, bool isDefaultContentType){
            // Declared outside the try so that the finally block can dispose it even if opening or
            // a later step fails.
            SPWeb web = null;

            try
            {
                web = SharePointUtils.OpenWebByUrl(siteUrl);
                if (web == null)
                    throw new InvalidOperationException(string.Format(Resources.RemoteDeployerService_CannotGetSPSiteForURL, siteUrl));

                // strListName must hold the list's GUID; a value that does not parse throws, and
                // the outer catch logs it.
                SPList spList = web.Lists.GetList(new Guid(strListName), false);
                SPContentType spContentType = spList.ContentTypes[contentTypeName];

                // The ReadOnly flag is cleared so that the field link deletions and additions
                // below can be saved.
                if (spContentType.ReadOnly)
                    spContentType.ReadOnly = false;

                //remover campos
                for (int i = 0; i < deleteFieldListName.Count;i++ )
                {
                    try
                    {
                        // Fields whose supplied data has type Guid or Computed count as default
                        // fields and are never unlinked. The match is made on the Name attribute
                        // of each field's SchemaXml.
                        bool isDefaultField = false;
                        var deleteField = deleteFieldListName[i];
                        foreach (ContentTypes.SPFieldData field in listFields)
                        {
                            // LoadXml throws on malformed schema; the per-field catch below logs
                            // it and moves on to the next name.
                            XmlDocument xDoc = new XmlDocument();
                            xDoc.LoadXml(field.SchemaXml);
                            if (xDoc.DocumentElement == null)
                                continue;
                            if (xDoc.DocumentElement.GetAttribute("Name").Equals(deleteField))
                            {
                                if (field.TypeAsString.Equals("Guid") || field.TypeAsString.Equals("Computed"))
                                    isDefaultField = true;
                                break;
                            }
                        }
                        if (!isDefaultField)
                        {
                            // The FieldLinks indexer gives null when the content type has no link
                            // to this field, so the deletion is skipped.
                            if (spContentType.FieldLinks[deleteField] != null)
                            {
                                // The link is deleted through a fresh lookup of the content type,
                                // so the local spContentType is stale afterwards and is reloaded
                                // before the add loop.
                                spList.ContentTypes[contentTypeName].FieldLinks.Delete(deleteField);
                                spList.ContentTypes[contentTypeName].Update();
                            }
                            // For the default content type the list column itself is always kept;
                            // only its link was removed.
                            if (!isDefaultContentType)
                            {
                                //checking other content types using this column
                                if (spList.Fields.GetFieldByInternalName(deleteField) != null)
                                {
                                    // The list column is deleted only when no other content type
                                    // on the list still links to it; the content type being edited
                                    // is skipped in this check.
                                    bool boolDeleteField = true;
                                    foreach (var objContentType in spList.ContentTypes)
                                    {
                                        if ((objContentType as SPContentType).Name.Equals(contentTypeName))
                                            continue;
                                        if ((objContentType as SPContentType).FieldLinks[deleteField] != null)
                                        {
                                            boolDeleteField = false;
                                            break;
                                        }
                                    }
                                    if (boolDeleteField)
                                    {
                                        // Deleting the column from the list removes it for every
                                        // content type, hence the check above.
                                        spList.Fields.Delete(deleteField);
                                        spList.Update();
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception exLocal)
                    {
                        // The failure is logged and the loop continues with the next field to
                        // remove.
                        LogHelper.LogInfo("Error removing field '{0}' from content type '{1}' in list '{2}'. Details: {3}",
                            deleteFieldListName[i],
                            spContentType.Name,
                            spList.Title,
                            exLocal);
                    }
                }

                //Reload the content type, because we just changed it
                spContentType = spList.ContentTypes[contentTypeName];
                // The count is read once; every add attempt below runs inside its own try so one
                // failure does not stop the loop.
                int iAddFieldCount = addFieldListName.Count;
                
                for (int j = 0; j < iAddFieldCount; j++)
                {
                    try
                    {
                        string addField = addFieldListName[j];
                        SPFieldCollection siteFields = web.Fields;
                        SPFieldCollection listFieldsCollection = spList.Fields;
                        // Only fields not yet linked are resolved and added; a field that is
                        // already linked but hidden goes to the branch that compares hidden flags.
                        if (spContentType.FieldLinks[addField] == null)
                        {
                            SPField fieldCt = null;
                            // The field exists under this name in the web or the list. Lookups are
                            // tried in order: list by internal name, then list by indexer or web
                            // by internal name, then the web's indexer.
                            if (siteFields.ContainsField(addField) || listFieldsCollection.ContainsField(addField))
                            {
                                try
                                {
                                    fieldCt = listFieldsCollection.GetFieldByInternalName(addField);
                                }
                                catch
                                {
                                    try
                                    {
                                        if (listFieldsCollection.ContainsField(addField))
                                            fieldCt = listFieldsCollection[addField];
                                        else
                                            fieldCt = siteFields.GetFieldByInternalName(addField);
                                    }
                                    catch
                                    {
                                        fieldCt = siteFields[addField];
                                    }
                                }
                            }
                            else
                            {
                                // The name is not found directly, so the supplied field data is
                                // scanned. If a field's Name attribute equals addField, the list
                                // is searched by its StaticName; if its InternalName equals
                                // addField, the list is searched by its Name attribute, first as
                                // written and then with escapes decoded.
                                try
                                {
                                    foreach (ContentTypes.SPFieldData field in listFields)
                                    {
                                        XmlDocument xDoc = new XmlDocument();
                                        xDoc.LoadXml(field.SchemaXml);
                                        if (xDoc.DocumentElement == null)
                                            continue;
                                        if (xDoc.DocumentElement.GetAttribute("Name").Equals(addField))
                                        {
                                            if (listFieldsCollection.ContainsField(xDoc.DocumentElement.GetAttribute("StaticName")))
                                            {
                                                fieldCt = listFieldsCollection.GetFieldByInternalName(xDoc.DocumentElement.GetAttribute("StaticName"));
                                                break;
                                            }
                                        }
                                        else if (field.InternalName.Equals(addField))
                                        {
                                            string strStaticName = xDoc.DocumentElement.GetAttribute("Name");
                                            if (listFieldsCollection.ContainsField(strStaticName))
                                            {
                                                fieldCt = listFieldsCollection.GetFieldByInternalName(strStaticName);
                                                break;
                                            }
                                            // Decodes escapes made of _x and four decimal digits
                                            // by parsing those digits as hex, e.g.
                                            // "Due_x0020_Date" becomes "Due Date" because 0x20 is
                                            // the space character.
                                            strStaticName = Regex.Replace(strStaticName, @"_x([0-9])([0-9])([0-9])([0-9])_", delegate(Match match1){
                                                return ((char)Convert.ToInt32(match1.ToString().Replace(@"_x", string.Empty).Replace(@"_", string.Empty), 16)).ToString();
                                            });
                                            if (listFieldsCollection.ContainsField(strStaticName))
                                            {
                                                fieldCt = listFieldsCollection.GetFieldByInternalName(strStaticName);
                                                break;
                                            }
                                        }
                                    }
                                    // When the scan found nothing, resolution falls back to
                                    // GetSPFieldByInternalNameInParentSite.
                                    if (fieldCt == null) fieldCt = GetSPFieldByInternalNameInParentSite(web, addField);
                                }
                                catch (Exception e)
                                {
                                    // If the scan threw, the same helper is tried first and the
                                    // list is used only when the helper returns null.
                                    var l_fieldCt = GetSPFieldByInternalNameInParentSite(web, addField);
                                    if (l_fieldCt == null && listFieldsCollection.ContainsField(addField))
                                        fieldCt = listFieldsCollection.GetFieldByInternalName(addField);
                                    else
                                        fieldCt = l_fieldCt;
                                }
                            }

                            try
                            {
                                // Last attempt when every lookup above returned null: the list by
                                // the raw name, then a search keyed on the supplied field's Title.
                                if (fieldCt == null)
                                {
                                    if (listFieldsCollection.ContainsField(addField))
                                        fieldCt = listFieldsCollection.GetFieldByInternalName(addField);
                                    else
                                    {
                                        // Logged as information before the slower search by title
                                        // and parent webs.
                                        LogHelper.LogInfo("List '{0}': couldn't verify InternalName='{1}'. Want to reload it.", spList.Title, addField);
                                        
                                        //Try to reload field by InternalName
                                        foreach (ContentTypes.SPFieldData field in listFields)
                                        {
                                            XmlDocument xDoc = new XmlDocument();
                                            xDoc.LoadXml(field.SchemaXml);
                                            if (xDoc.DocumentElement == null)
                                                continue;
                                            if (xDoc.DocumentElement.GetAttribute("Name").Equals(addField) || field.InternalName.Equals(addField))
                                            {
                                                // A list column found by the supplied Title is used
                                                // directly and ends the search.
                                                if (listFieldsCollection.ContainsField(field.Title))
                                                {
                                                    fieldCt = listFieldsCollection.GetField(field.Title);
                                                    break;
                                                }
                                                // Walks from the list's own web up through each
                                                // ParentWeb until null. The first web that holds a
                                                // field with this Title is asked for the field by
                                                // its decoded StaticName.
                                                SPWeb searchWeb = spList.ParentWeb;
                                                string fieldInternalName = Regex.Replace(xDoc.DocumentElement.GetAttribute("StaticName"), @"_x([0-9])([0-9])([0-9])([0-9])_", delegate(Match match1){
                                                        return ((char)Convert.ToInt32(match1.ToString().Replace(@"_x", string.Empty).Replace(@"_", string.Empty), 16)).ToString();
                                                    });
                                                while (searchWeb != null)
                                                {
                                                    if (searchWeb.Fields.ContainsField(field.Title))
                                                    {
                                                        fieldCt = searchWeb.Fields.GetFieldByInternalName(fieldInternalName);
                                                        break;
                                                    }
                                                    searchWeb = searchWeb.ParentWeb;
                                                }
                                                // The search ends after the first matching field
                                                // data, whether or not a field was found for it.
                                                break;
                                            }
                                        }

                                        if (fieldCt == null)
                                            LogHelper.LogInfo("Fail to create field {0} because the field doesn't exists.", addField);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Skips linking this field; nothing is added to the content type
                                // for it.
                                LogHelper.LogInfo("Exception trying to load field {0}. Error: {1}.", addField, e);
                                continue;
                            }

                            if (fieldCt != null)
                            {
                                try
                                {
                                    //set ReadOnlyField property
                                    foreach (ContentTypes.SPFieldData field in listFields)
                                    {
                                        XmlDocument xDoc = new XmlDocument();
                                        xDoc.LoadXml(field.SchemaXml);
                                        // Field data is matched to the resolved field by
                                        // StaticName, and the field's ReadOnlyField flag is made
                                        // to match the supplied value. The loop stops only once a
                                        // change has been saved.
                                        if (xDoc.DocumentElement != null && xDoc.DocumentElement.GetAttribute("StaticName").Equals(fieldCt.StaticName))
                                        {
                                            bool isReadOnly = field.ReadOnlyField;
                                            if (!isReadOnly.Equals(fieldCt.ReadOnlyField))
                                            {
                                                fieldCt.ReadOnlyField = field.ReadOnlyField;
                                                fieldCt.Update();
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch (Exception exFix)
                                {
                                    // A failure to sync ReadOnlyField is logged but does not stop
                                    // the field from being linked.
                                    LogHelper.LogInfo("Error to name field in list. Site: '{0}', List '{1}'. Details: {2}", siteUrl, strListName, exFix);
                                }

                                // Checked again by the resolved internal name, because addField
                                // may have been a display or encoded name that differs from it.
                                if (spContentType.FieldLinks[fieldCt.InternalName] == null)
                                {
                                    // Links are added to the reloaded content type in memory and
                                    // are saved all together by the single Update after the loop.
                                    spContentType.FieldLinks.Add(new SPFieldLink(fieldCt));
                                }
                            }
                        }
                        else if (spContentType.FieldLinks[addField].Hidden)
                        {
                            // A hidden link is only reconsidered when the web itself holds a field
                            // with this name.
                            if (siteFields.ContainsField(addField))
                            {
                                CompareHiddenPropertyAndAdjustToContentTypeListFields(web, spList, addField, contentTypeName);
                            }
                        }
                    }
                    catch (Exception localE)
                    {
                        LogHelper.LogInfo("Error when trying add field `{0}` in content type {1} of list '{2}' and site '{3}'. Details: {4}",
                            addFieldListName[j],
                            contentTypeName,
                            strListName,
                            siteUrl,
                            localE);
                    }
                }

                // Saves every link added in the loop; without this call the additions are lost.
                spContentType.Update();

                // Field order is rearranged only for non-default content types, matching the
                // column deletion rule above.
                if (!isDefaultContentType)
                    ContentTypeUtils.ArrangeContentTypeFieldsOrder(web, spList, contentTypeName, listFields);

                // Runs after this method's own changes are saved; UpdateContentTypeFieldLinks is
                // given the site URL and opens the list again itself.
                UpdateContentTypeFieldLinks(siteUrl, strListName, contentTypeName, ContentTypeUtils.GetColumnsToUpdate(listFields, deleteFieldListName));
            }
            catch (Exception ex)
            {
                // Any failure, including a bad list GUID or a missing content type, ends here and
                // is only logged.
                LogHelper.LogInfo("Error when executing AddRemoveContentTypeField() in site '{0}', list '{1}'. Details: {2}", 
                    siteUrl, 
                    strListName, 
                    ex);
            }
            finally
            {
                // Runs on every path, including the early throw when the web cannot be opened.
                SharePointUtils.DisposeWebAndSite(web);
            }
            return String.Empty;
        }

        /// <summary>
        /// Opens the web, finds the list by GUID, and hands the flag changes to ContentTypeUtils;
        /// every failure is logged rather than thrown.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateReadOnlyAndSealedPropertyOfListContentType(string siteUrl, Guid listGuid, string contentTypeName, bool isReadOnly, bool isSealed)
        {
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointUtils.OpenWebByUrl(siteUrl);
                if (spWeb == null)
                    throw new InvalidOperationException(String.Format(Resources.RemoteDeployerService_CannotGetSPSiteForURL, siteUrl));

                SPList sPList = spWeb.Lists.GetList(listGuid, false);

                // An explicit null check, so that a missing list is reported with its GUID in the
                // log.
                if (sPList == null)
                    throw new InvalidOperationException(String.Format("Fail to get list with guid {0}", listGuid));

                ContentTypeUtils.UpdateReadOnlyAndSealedPropertyofListContentType(sPList, contentTypeName, isReadOnly, isSealed);
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error updating ReadOnly and Sealed properties of list content typ '{0}' in site '{1}'. Details: {2}", 
                    contentTypeName, 
                    siteUrl, 
                    ex);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }

        /// <summary>
        /// Makes a hidden field link visible when the field itself is not hidden; a link to a
        /// hidden field is left as it is. The caller owns web and spList and must dispose them.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void CompareHiddenPropertyAndAdjustToContentTypeListFields(SPWeb web, SPList spList, string strContentTypeField, string contentTypeName)
        {
            try
            {
                SPField spField;
                try
                {
                    // The web's field collection is tried first; if that lookup throws, the list's
                    // collection is used.
                    spField = web.Fields.GetFieldByInternalName(strContentTypeField);
                }
                catch
                {
                    spField = spList.Fields.GetFieldByInternalName(strContentTypeField);
                }
                // Only ever clears Hidden on the link, never sets it; the change is saved by the
                // Update on the same content type instance.
                if (!spField.Hidden)
                {
                    SPContentType contentType = spList.ContentTypes[contentTypeName];
                    contentType.FieldLinks[strContentTypeField].Hidden = false;
                    contentType.Update();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error trying update field {0} from content type {1}. Hidden column from list not found. Details: {2}",
                    strContentTypeField, contentTypeName, ex);
            }
        }
        
        /// <summary>
        /// Deletes the extra fields from default content type.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="strListName">Name of the list.</param>
        /// <param name="contentTypeName">Name of the content type.</param>
        /// <param name="fieldsToBeRemoved">The fields to be removed.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteExtraFieldsFromDefaultCT(string siteUrl, string strListName, string contentTypeName, List<string> fieldsToBeRemoved)
        {
            // Unlinks each named field from a list content type, trying encoded forms of the name
            // when the plain name is not a list column. Names that match nothing, and per-field
            // errors, are skipped silently.
            SPList spList;
            // Matches every single character that is not an ASCII letter or digit; each match is
            // passed to the lookup table below.
            Regex regex = new Regex("[^a-zA-Z0-9]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            SPWeb spWeb = null;
            try
            {
                spWeb = SharePointUtils.OpenWebByUrl(siteUrl);
                // spWeb is not null-checked here; a failure to open ends in the outer catch and is
                // logged.
                spList = spWeb.Lists.GetList(new Guid(strListName), false);
                // With no content type name given, the list's first content type is used; a list
                // with no content types is left unchanged.
                if (String.IsNullOrEmpty(contentTypeName))
                {
                    if (spList.ContentTypes.Count > 0)
                    {
                        contentTypeName = spList.ContentTypes[0].Name;
                    }
                    else
                    {
                        return;
                    }
                }
                for (int i = 0; i < fieldsToBeRemoved.Count; i++)
                {
                    
                    //Trying remove field, because the remove of removeFieldsList should be removed always
                    try
                    {
                        // Each field is handled inside its own try with an empty catch, so a
                        // failure on one name moves on to the next without logging.
                        string internalField = fieldsToBeRemoved[i];
                        if (!spList.Fields.ContainsField(internalField))
                        {
                            //Try remove the field internalIdName, because the field name can't contains especials char
                            string internalIdName = System.Xml.XmlConvert.EncodeName(internalField);
                            // Each remaining non-alphanumeric character is swapped for its escape
                            // from the table, e.g. "Número" becomes "N_x00fa_mero". Underscores
                            // from EncodeName are matched too, but since they are not in the table
                            // they stay as they are.
                            internalIdName = regex.Replace(internalIdName, delegate(Match match)
                            {
                                // The table is rebuilt for each regex match.
                                var characterDict = new Dictionary<string, string>();
                                characterDict.Add("\\", "_x005c_");
                                characterDict.Add("!", "_x0021_");
                                characterDict.Add("©", "_x00a9_");
                                characterDict.Add("À", "_x00c0_");
                                characterDict.Add("Á", "_x00c1_");
                                characterDict.Add("Â", "_x00c2_");
                                characterDict.Add("Ã", "_x00c3_");
                                characterDict.Add("Ä", "_x00c4_");
                                characterDict.Add("Å", "_x00c5_");
                                characterDict.Add("Æ", "_x00c6_");
                                characterDict.Add("Ç", "_x00c7_");
                                characterDict.Add("È", "_x00c8_");
                                characterDict.Add("É", "_x00c9_");
                                characterDict.Add("Ê", "_x00ca_");
                                characterDict.Add("Ë", "_x00cb_");
                                characterDict.Add("Ì", "_x00cc_");
                                characterDict.Add("Í", "_x00cd_");
                                characterDict.Add("Î", "_x00ce_");
                                characterDict.Add("Ï", "_x00cf_");
                                characterDict.Add("Đ", "_x00d0_");
                                characterDict.Add("Ñ", "_x00d1_");
                                characterDict.Add("Ò", "_x00d2_");
                                characterDict.Add("Ó", "_x00d3_");
                                characterDict.Add("Ô", "_x00d4_");
                                characterDict.Add("Õ", "_x00d5_");
                                characterDict.Add("Ö", "_x00d6_");
                                characterDict.Add("Ø", "_x00d8_");
                                characterDict.Add("Ù", "_x00d9_");
                                characterDict.Add("Ú", "_x00da_");
                                characterDict.Add("Û", "_x00db_");
                                characterDict.Add("Ü", "_x00dc_");
                                characterDict.Add("Þ", "_x00de_");
                                characterDict.Add("ß", "_x00df_");
                                characterDict.Add("à", "_x00e0_");
                                characterDict.Add("á", "_x00e1_");
                                characterDict.Add("·", "_x0020__x0e4f_:");
                                characterDict.Add("â", "_x00e2_");
                                characterDict.Add("ã", "_x00e3_");
                                characterDict.Add("ä", "_x00e4_");
                                characterDict.Add("å", "_x00e5_");
                                characterDict.Add("æ", "_x00e6_");
                                characterDict.Add("ç", "_x00e7_");
                                characterDict.Add("è", "_x00e8_");
                                characterDict.Add("é", "_x00e9_");
                                characterDict.Add("ê", "_x00ea_");
                                characterDict.Add("ë", "_x00eb_");
                                characterDict.Add("÷", "_x00f7_");
                                characterDict.Add("ø", "_x00f8_");
                                characterDict.Add("ù", "_x00f9_");
                                characterDict.Add("ú", "_x00fa_");
                                characterDict.Add("û", "_x00fb_");
                                characterDict.Add("ü", "_x00fc_");
                                characterDict.Add("þ", "_x00fe_");
                                characterDict.Add("ý", "_x00fd_");
                                characterDict.Add("ì", "_x00ec_");
                                characterDict.Add("í", "_x00ed_");
                                characterDict.Add("î", "_x00ee_");
                                characterDict.Add("ï", "_x00ef_");
                                characterDict.Add("ð", "_x00f0_");
                                characterDict.Add("ñ", "_x00f1_");
                                characterDict.Add("ò", "_x00f2_");
                                characterDict.Add("ó", "_x00f3_");
                                characterDict.Add("ô", "_x00f4_");
                                characterDict.Add("õ", "_x00f5_");
                                characterDict.Add("ö", "_x00f6_");
                                characterDict.Add("≠", "_x2260_");
                                characterDict.Add("±", "_x00b1_");
                                characterDict.Add("≥", "_x2265_");
                                characterDict.Add("≤", "_x2264_");
                                characterDict.Add("µ", "_x00b5_");
                                characterDict.Add("∂", "_x2202_");
                                characterDict.Add("∑", "_x2211_");
                                characterDict.Add("∏", "_x220f_");
                                characterDict.Add("∫", "_x222b_");
                                characterDict.Add("√", "_x221a_");
                                characterDict.Add("∞", "_x221e_");
                                characterDict.Add(@"ªçº³côlga2", @"ãçco_x0020__x0020_ngelhas2");
                                characterDict.Add(@"0030__x006e_1__x0020__x0030_", @"_x0030__x2009_026_x0020__x0030_");
                                characterDict.Add(@"1__x0020__x0030_", @"_x0030__x2009_026_x0020__x0030_");
                                // Characters with no table entry are returned unchanged.
                                return characterDict.ContainsKey(match.Value) ? characterDict[match.Value] : match.Value;
                            });

                            // If the escaped name still matches no column, EncodeFieldName gives
                            // one more candidate; a name that matches in neither form is skipped.
                            if (!spList.Fields.ContainsField(internalIdName))
                            {
                                internalIdName = EncodeFieldName(internalIdName);

                                if (!spList.Fields.ContainsField(internalIdName))
                                {
                                    // Skips this name; nothing is unlinked for it.
                                    continue;
                                }
                                else
                                {
                                    internalField = internalIdName;
                                }
                            }
                            else
                            {
                                internalField = internalIdName;
                            }
                        }

                        // Looked up by name on each pass, so each deletion sees the content type
                        // as last saved.
                        SPContentType deleteFieldContentType = spList.ContentTypes[contentTypeName];
                        SPField spField;
                        try
                        {
                            // Looked up by internal name first and by the collection indexer if
                            // that throws; a null result skips the deletion.
                            spField = deleteFieldContentType.Fields.GetFieldByInternalName(internalField);
                        }
                        catch
                        {
                            spField = deleteFieldContentType.Fields[internalField];
                        }

                        if (spField != null)
                        {
                            // The original ReadOnly flag is kept so it can be put back after the
                            // link is removed.
                            bool deleteFieldContentTypeReadOnly = deleteFieldContentType.ReadOnly;
                            if (deleteFieldContentTypeReadOnly)
                                deleteFieldContentType.ReadOnly = false;

                            // The link is deleted by field Id, so it does not matter which name
                            // form resolved the field.
                            deleteFieldContentType.FieldLinks.Delete(spField.Id);
                            deleteFieldContentType.Update();

                            // The second Update is needed to save the restored ReadOnly flag.
                            if (deleteFieldContentTypeReadOnly)
                            {
                                deleteFieldContentType.ReadOnly = true;
                                deleteFieldContentType.Update();
                            }
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-field loop, such as opening the web or list, reach
                // this log.
                LogHelper.LogInfo("Error deleting fields from default content type. Site: {0}, List: {1}, Details: {2}",
                    siteUrl, strListName, ex);
            }
            finally
            {
                SharePointUtils.DisposeWebAndSite(spWeb);
            }
        }
        #endregion

        #region Misc helpers

        /// <summary>
        /// Builds a candidate field name character by character: each character is URL-encoded with
        /// UrlEncodeUnicode and compared with entries from StringTable. A matching character is
        /// replaced by the paired table entry, and any other character is appended as the original
        /// character rather than its encoded form. Null or empty input returns null.
        /// </summary>
        private string EncodeFieldName(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
                return null;

            StringBuilder stringBuilder = new StringBuilder();
            string text = fieldName;
            for (int i = 0; i < text.Length; i++)
            {
                char character = text[i];
                string encoded = HttpUtility.UrlEncodeUnicode(character.ToString());
                if (encoded == StringTable.Get(47886) || encoded == StringTable.Get(32397))
                {
                    stringBuilder.Append(StringTable.Get(32395));
                }
                else if (encoded == StringTable.Get(24339))
                {
                    stringBuilder.Append(StringTable.Get(47884));
                }
                else if (encoded == StringTable.Get(47988))
                {
                    stringBuilder.Append(StringTable.Get(47984));
                }
                else
                {
                    stringBuilder.Append(character);
                }
            }
            return stringBuilder.ToString();
        }
        #endregion
    }
}
