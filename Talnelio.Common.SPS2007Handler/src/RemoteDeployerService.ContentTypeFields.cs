/*
 * Provides service operations that change the field links, flags and columns of content types on a
 * SharePoint list. Each public operation opens a web from a site URL, finds the list by GUID,
 * works on a content type chosen by name, logs any failure through LogHelper instead of throwing,
 * and disposes the web in a finally block. Field descriptions arrive as SPFieldData entries, and
 * their SchemaXml is parsed to read the Name and SourceID attributes used to match list columns.
 * AddRemoveContentTypeFields runs in a set order: removals, then additions, one content type
 * Update, optional field reordering, and finally UpdateContentTypeFieldLinks.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SPS2007Handler
{
    public partial class RemoteDeployerService : IRemoteDeployer, IRedirectorServiceProxy, IDisposable {
        #region Public Methods and Operators

        /// <summary>
        /// Removes and then adds field links on one content type of a list whose GUID is passed as
        /// a string. Each field is handled in its own try block, so a failing field is logged and
        /// the loop goes on to the next one. Any outer failure is also logged, and the caller
        /// always gets an empty string back.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string AddRemoveContentTypeFields(string siteUrl,
                                                            string strListName,
                                                            string contentTypeName,
                                                            List<string> deleteFieldListName,
                                                            List<string> addFieldListName,
                                                            List<SPFieldData> listFields,
                                                            bool isDefaultContentType) {
            // Both documents are reused for every entry because LoadXml replaces their whole
            // content; spFieldDataXmlDoc serves the removal scan and the add scan, and fieldXmlDoc
            // serves the last fallback scan.
            var spFieldDataXmlDoc = new XmlDocument();
            var fieldXmlDoc = new XmlDocument();
            SPWeb webSite = null;

            try {
                webSite = SharePointHelper.OpenWeb(siteUrl);

                if (webSite == null) {
                    // This is caught by the outer catch below, so the caller sees only a log entry
                    // and the empty return value.
                    throw new InvalidOperationException(string.Format("Web doesn't exist on server:{0}", siteUrl));
                }

                // A strListName that is not a GUID makes the Guid constructor throw, and that also
                // ends in the outer catch.
                SPList spList = webSite.Lists.GetList(new Guid(strListName), false);
                SPContentType spContentType = spList.ContentTypes[contentTypeName];

                // ReadOnly is cleared so field links can be changed, and this method does not set
                // it back.
                if (spContentType.ReadOnly) {
                    spContentType.ReadOnly = false;
                }

                //REMOVAL SECTION

                foreach (string deleteFieldName in deleteFieldListName) {
                    try {
                        // A delete name whose matching SchemaXml entry has a taxonomy type is
                        // kept; only the first entry whose Name matches decides, because the scan
                        // breaks there.
                        bool isInBeingRemoved = false;

                        foreach (SPFieldData spFieldData in listFields) {
                            spFieldDataXmlDoc.LoadXml(spFieldData.SchemaXml);
                            if (spFieldDataXmlDoc.DocumentElement == null ||
                                !spFieldDataXmlDoc.DocumentElement.GetAttribute("Name").Equals(deleteFieldName)) continue;

                            isInBeingRemoved = spFieldData.TypeAsString.Equals("TaxonomyFieldTypeMulti") ||
                                               spFieldData.TypeAsString.Equals("TaxonomyFieldType");
                            break;
                        }

                        if (!isInBeingRemoved) {
                            if (spContentType.FieldLinks[deleteFieldName] != null) {
                                // The delete and Update go through a fresh lookup by name rather
                                // than through spContentType, which is why spContentType is
                                // fetched again before the add section.
                                spList.ContentTypes[contentTypeName].FieldLinks.Delete(deleteFieldName);
                                spList.ContentTypes[contentTypeName].Update();
                            }

                            // The list column is deleted only for the default content type, and
                            // only when no other content type on the list still links to it. For
                            // example, when "Owner" is removed from "Doc" while "Memo" still links
                            // "Owner", the column stays on the list.
                            if (isDefaultContentType && spList.Fields.GetFieldByInternalName(deleteFieldName) != null) {
                                var isSafe = true;

                                foreach (var tmpObject in spList.ContentTypes) {
                                    // The target content type is skipped by name, since its own
                                    // link has just been deleted.
                                    if ((tmpObject as SPContentType).Name.Equals(contentTypeName))
                                        continue;

                                    if ((tmpObject as SPContentType).FieldLinks[deleteFieldName] != null) {
                                        isSafe = false;
                                        break;
                                    }
                                }

                                if (isSafe) {
                                    spList.Fields.Delete(deleteFieldName);
                                    spList.Update();
                                }
                            }
                        }
                    }
                    catch (Exception  e) {
                        // A failure on one delete name is logged, and the loop moves on to the
                        // next name.
                        LogHelper.LogMessage(
                                "{0} Unable to remove xml field data in content type \"{1}\", list \"{2}\",error: {3}",
                                deleteFieldName,
                                spContentType.Name,
                                spList.Title, e);
                    }
                }

                // Re-read after the removals so the add section works on the content type as it is
                // now stored.
                spContentType = spList.ContentTypes[contentTypeName];

                //ADD SECTION
                foreach (string addFieldName in addFieldListName) {
                    try {
                        // New links are added only when none exists under this name; the else
                        // branch below deals with an existing link whose Hidden flag may need to
                        // change.
                        if (spContentType.FieldLinks[addFieldName] == null) {
                            SPField field = null;
                            // When the name exists in the site or list columns, the lookup tries
                            // the list by internal name, then the list indexer or the site by
                            // internal name, and finally the site indexer, moving on each time the
                            // one before it throws.
                            if (webSite.Fields.ContainsField(addFieldName) ||
                                spList.Fields.ContainsField(addFieldName)) {
                                try {
                                    field = spList.Fields.GetFieldByInternalName(addFieldName);
                                }
                                catch (Exception) {
                                    try {
                                        field = spList.Fields.ContainsField(addFieldName)
                                                    ? spList.Fields[addFieldName]
                                                    : webSite.Fields.GetFieldByInternalName(addFieldName);
                                    }
                                    catch (Exception) {
                                        field = webSite.Fields[addFieldName];
                                    }
                                }
                            }
                            else {
                                try {
                                    // Otherwise the field descriptions are scanned. An entry whose
                                    // schema Name equals addFieldName maps through its SourceID,
                                    // and an entry whose InternalName equals addFieldName maps
                                    // through its schema Name, either as it is or with its
                                    // angle-bracket segments rewritten. The scan stops at the
                                    // first list column it finds.
                                    foreach (var spFieldData in listFields) {
                                        spFieldDataXmlDoc.LoadXml(spFieldData.SchemaXml);

                                        if (spFieldDataXmlDoc.DocumentElement == null)
                                            continue;

                                        if (spFieldDataXmlDoc.DocumentElement.GetAttribute("Name").Equals(addFieldName)) {
                                            if (spList.Fields.ContainsField(
                                                spFieldDataXmlDoc.DocumentElement.GetAttribute("SourceID"))) {
                                                field = spList.Fields.GetFieldByInternalName(
                                                    spFieldDataXmlDoc.DocumentElement.GetAttribute("SourceID"));
                                                // An entry whose SourceID is not a list column does
                                                // not stop the scan, so a later entry can still
                                                // match.
                                                break;
                                            }
                                        }
                                        else {
                                            if (!spFieldData.InternalName.Equals(addFieldName))
                                                continue;

                                            var strFieldNameByTitle = spFieldDataXmlDoc.DocumentElement.GetAttribute("Name");

                                            if (spList.Fields.ContainsField(strFieldNameByTitle)) {
                                                field = spList.Fields.GetFieldByInternalName(strFieldNameByTitle);
                                                break;
                                            }
                                            else {
                                                // The pattern lazily matches each segment from "<"
                                                // to the next ">", and the shared evaluator rewrites
                                                // every match.
                                                var normalizedFieldInternalName = Regex.Replace(strFieldNameByTitle, @"<.*?>",
                                                        CallbackCache.Instance.GroupToLowerC);
                                                if (spList.Fields.ContainsField(normalizedFieldInternalName)) {
                                                    field = spList.Fields.GetFieldByInternalName(normalizedFieldInternalName);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (field == null) {
                                        // The parent-site helper is tried only when the scan found
                                        // no list column.
                                        field = GetSPFieldByInternalNameInParentSite(webSite, addFieldName);
                                    }
                                }
                                catch (Exception) {
                                    // Any exception in the scan, such as malformed SchemaXml,
                                    // falls back to the parent-site helper and then to the list's
                                    // own columns.
                                    field = GetSPFieldByInternalNameInParentSite(webSite, addFieldName);
                                    if (field == null && spList.Fields.ContainsField(addFieldName))
                                        field = spList.Fields.GetFieldByInternalName(addFieldName);
                                }
                            }

                            try {
                                //one more time field check when addFieldName is not InternalName of field
                                if (field == null) {
                                    if (spList.Fields.ContainsField(addFieldName))
                                        field = spList.Fields.GetFieldByInternalName(addFieldName);
                                    else {
                                        LogHelper.LogMessage(
                                            "field with internalName {1} not exist in list {0}", spList.Title, addFieldName
                                            );


                                        // The first entry that matches by schema Name or
                                        // InternalName is used. A list column with that entry's
                                        // Title is taken directly; otherwise the parent webs are
                                        // walked upward from the list's web. The outer break ends
                                        // the scan after that entry, whether or not a field was
                                        // found.
                                        foreach (SPFieldData spFieldData in listFields) {
                                            fieldXmlDoc.LoadXml(spFieldData.SchemaXml);

                                            if (fieldXmlDoc.DocumentElement == null) continue;
                                            if (fieldXmlDoc.DocumentElement.GetAttribute("Name").Equals(addFieldName)
                                                    || spFieldData.InternalName.Equals(addFieldName)) {
                                                if (spList.Fields.ContainsField(spFieldData.Title)) {
                                                    field = spList.Fields.GetField(spFieldData.Title);
                                                    break;
                                                }
                                                var web = spList.ParentWeb;
                                                var strSpFieldDataInternName = fieldXmlDoc.DocumentElement.GetAttribute("SourceID");
                                                var normalizedSpFieldDataInternName = Regex.Replace(strSpFieldDataInternName, @"<.*?>",
                                                        CallbackCache.Instance.GroupToUpperReplace);
                                                // The walk stops at the first web whose columns
                                                // contain the title, or when ParentWeb returns null
                                                // above the root web.
                                                while (web != null) {
                                                    if (web.Fields.ContainsField(spFieldData.Title)) {
                                                        field = web.Fields.GetFieldByInternalName(normalizedSpFieldDataInternName);
                                                        break;
                                                    }
                                                    web = web.ParentWeb;
                                                }
                                                break;
                                            }
                                        }

                                        if (field == null)
                                        {
                                            LogHelper.LogMessage("field with {0} not exist in ParentWebs field colection", addFieldName);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                LogHelper.LogMessage("Unable to get field {0}: {1}", addFieldName, e);
                                // A field that could not be resolved skips the read-only sync and
                                // the linking, but the content type is still updated after the
                                // loop.
                                continue;
                            }



                            try {
                                // The field's ReadOnlyField is copied from the entry whose
                                // SourceID equals the field's StaticName. The write and
                                // field.Update happen only when the values differ, and the loop
                                // stops after the first write; a matching entry with an equal
                                // value lets the scan go on.
                                if (field != null) {
                                    //Set the field read-only property to SPFieldData value
                                    foreach (SPFieldData fieldsDatum in listFields) {
                                        var xmlDocument = new XmlDocument();
                                        xmlDocument.LoadXml(fieldsDatum.SchemaXml);
                                        if (xmlDocument.DocumentElement != null) {
                                            if (xmlDocument.DocumentElement.GetAttribute("SourceID").Equals(field.StaticName)) {
                                                var fieldReadOnlyValue = fieldsDatum.ReadOnlyField;

                                                if (!fieldReadOnlyValue.Equals(field.ReadOnlyField)) {
                                                    field.ReadOnlyField = fieldsDatum.ReadOnlyField;
                                                    field.Update();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exc) {
                                // A failure here is only logged, and the field is still linked
                                // below.
                                LogHelper.LogMessage(
                                        "Unable to Set the field ReadOnly Property(Caml) With Sp Site Data in site {0}, list {1}: {2}",
                                        siteUrl, strListName, exc);
                            }


                            if (field != null) {
                                // The check uses the resolved InternalName, because addFieldName
                                // may be a title or other alias, and this keeps one column from
                                // being linked twice. The new link stays in memory until
                                // spContentType.Update after the loop.
                                if (spContentType.FieldLinks[field.InternalName] == null) {
                                    spContentType.FieldLinks.Add(new SPFieldLink(field));
                                }
                            }
                        }
                        else {
                            // An existing hidden link whose site column exists is passed on for
                            // reconciliation, which can only clear the Hidden flag.
                            if (spContentType.FieldLinks[addFieldName].Hidden &&
                                webSite.Fields.ContainsField(addFieldName)) {
                                CompareHiddenPropertyAndAdjustToContentTypeListFields(webSite, spList, addFieldName,
                                                                                      contentTypeName);
                            }
                        }
                    }
                    catch (Exception e) {
                        LogHelper.LogMessage(
                                "Unable to add field \"{0}\" to content type \"{1}\" in list \"{2}\" in site \"{3}\": {4}",
                                addFieldName, contentTypeName, strListName, siteUrl, e);

                    }
                }

                // This one Update saves all links added in the loop above.
                spContentType.Update();

                if (isDefaultContentType) {
                    // The field order is rearranged only for the default content type and only
                    // after the new links are saved.
                    ContentTypeUtils.ArrangeContentTypeFieldsOrder(webSite, spList, contentTypeName, listFields);
                }

                // This runs last, on the content type with both removals and additions saved, and
                // receives the columns that GetColumnsToUpdate picks from the field descriptions
                // and delete names.
                UpdateContentTypeFieldLinks(siteUrl,
                                              strListName,
                                              contentTypeName,
                                              ContentTypeUtils.GetColumnsToUpdate(listFields, deleteFieldListName));
            }
            catch (Exception e) {

                LogHelper.LogMessage("Unable to update list {1} in site {0} on Remote Deployer Side: {2}", siteUrl,
                                  strListName, e);
            }
            finally {
                // Runs on every path, including the early throw when OpenWeb returned null.
                SharePointHelper.DisposeWebAndSite(webSite);
            }
            return string.Empty;
        }

        /// <summary>
        /// Opens the web and the list by GUID and passes the flags to ContentTypeUtils. A missing
        /// web or list throws into this method's own catch, so nothing reaches the caller except a
        /// log entry.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UpdateReadOnlyAndSealedPropertyOfListContentType(string siteUrl,
                                                                                Guid listGuid,
                                                                                string contentTypeName,
                                                                                bool isReadOnly,
                                                                                bool isSealed) {
            SPWeb web = null;
            try {

                web = SharePointHelper.OpenWeb(siteUrl);

                if (web == null) {
                    throw new InvalidOperationException(string.Format("Web doesn't exist on server:{0}", siteUrl));
                }

                SPList sPlist = web.Lists.GetList(listGuid, false);

                if (sPlist == null) {
                    throw new InvalidOperationException(string.Format("List doesn't exist on server:{0}", listGuid));
                }

                ContentTypeUtils.UpdateReadOnlyAndSealedPropertyofListContentType(sPlist, contentTypeName, isReadOnly,
                                                                                  isSealed);
            }
            catch (Exception e) {
                LogHelper.LogMessage(
                    "Unable to update ReadOnly And Sealed Properties in List ContentType: {0} in site {1}:{2}",
                    contentTypeName, siteUrl, e);
            }
            finally {
                SharePointHelper.DisposeWebAndSite(web);
            }
        }

        /// <summary>
        /// Works on a web and list that are already open and does not dispose them. The site column
        /// is looked up first, and the list column is used when that lookup throws. The link's
        /// Hidden flag is only ever set to false, and only when the column itself is visible; if
        /// both lookups fail, the exception is logged.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void CompareHiddenPropertyAndAdjustToContentTypeListFields(SPWeb web,
                                                                                 SPList spList,
                                                                                 string strContentTypeField,
                                                                                 string contentTypeName) {
            try {
                SPField tmpSpField = null;

                try {
                    tmpSpField = web.Fields.GetFieldByInternalName(strContentTypeField);
                }
                catch (Exception) {
                    tmpSpField = spList.Fields.GetFieldByInternalName(strContentTypeField);
                }

                if (!tmpSpField.Hidden) {
                    var spContentType = spList.ContentTypes[contentTypeName];
                    spContentType.FieldLinks[strContentTypeField].Hidden = false;
                    spContentType.Update();
                }
            }
            catch (Exception e) {
                LogHelper.LogMessage(
                        "Unable to compare HiddenColumns with list ContentTypeFields SpField:{0} ContentType:{1}, error:{2} ",
                        strContentTypeField, contentTypeName, e);
            }
        }



        /// <summary>
        /// Deletes the links for the named fields from a content type, using the list's first
        /// content type when no name is given. Each name is matched to a list column as given, then
        /// XML-encoded and rewritten, then normalized. Failures on single fields are dropped
        /// silently, and the content type keeps its original ReadOnly value.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteExtraFieldsFromDefaultCT(string siteUrl,
                                                          string strListName,
                                                          string contentTypeName,
                                                          List<string> fieldsToBeRemoved) {
            SPList spList = default(SPList);

            //Replace illegal characters..
            var rx = new Regex(@"(^_ows_|[,\'\;\""\\\s]|_x[A-F0-9]{4,}_|_$)",
                     RegexOptions.Compiled | RegexOptions.IgnoreCase);

            SPWeb webSite = null;
            try {
                webSite = SharePointHelper.OpenWeb(siteUrl);
                spList = webSite.Lists.GetList(new Guid(strListName), false);

                // A list with no content types returns at once; the finally block still disposes
                // the web.
                if (spList.ContentTypes.Count <= 0) {
                    return;
                }

                if (string.IsNullOrEmpty(contentTypeName)) {
                    // Index 0 stands for the list's default content type.
                    contentTypeName = spList.ContentTypes[0].Name;
                }

                for (var index = 0; index < fieldsToBeRemoved.Count; index++) {
                    try {
                        var fieldName = fieldsToBeRemoved[index];

                        if (!spList.Fields.ContainsField(fieldName)) {
                            // EncodeName turns characters that are not valid in XML names into
                            // _xHHHH_ sequences; for example, "Due Date" becomes "Due_x0020_Date",
                            // and the regex then matches the "_x0020_" part.
                            var encodedFieldName = XmlConvert.EncodeName(fieldName);
                            encodedFieldName = rx.Replace(encodedFieldName, CallbackCache.Instance.MatchToLower);
                            if (!spList.Fields.ContainsField(encodedFieldName)) {
                                encodedFieldName = Normalize(encodedFieldName);
                                // A name that matches no column in any of the three forms is
                                // skipped.
                                if (!spList.Fields.ContainsField(encodedFieldName))
                                    continue;

                                fieldName = encodedFieldName;

                            }
                            else {
                                fieldName = encodedFieldName;
                            }
                        }

                        var spContentType = spList.ContentTypes[contentTypeName];
                        SPField spField;

                        try {
                            // The lookup tries the internal name first and falls back to the
                            // indexer, which also accepts display names.
                            spField = spContentType.Fields.GetFieldByInternalName(fieldName);
                        }
                        catch (Exception) {
                            spField = spContentType.Fields[fieldName];
                        }

                        if (spField == null) continue;

                        // The current ReadOnly value is kept so it can be restored after the
                        // delete, which costs a second Update when it was set.
                        var initialCTIsSealed = spContentType.ReadOnly;

                        if (initialCTIsSealed)
                            spContentType.ReadOnly = false;

                        // Deleting by Id works whichever form of the name matched above.
                        spContentType.FieldLinks.Delete(spField.Id);
                        spContentType.Update();

                        if (initialCTIsSealed) {
                            spContentType.ReadOnly = true;
                            spContentType.Update();
                        }
                    }
                    catch (Exception) {
                    }
                }
            }
            catch (Exception e) {
                LogHelper.LogMessage(
                        "An Exception has occured in DeleteExtraFieldsFromDefaultCT function, site:{0},list:{1}.Exc: {2}",
                        siteUrl, strListName, e);
            }
            finally {
                SharePointHelper.DisposeWebAndSite(webSite);
            }
        }

        /// <summary>
        /// Builds a name by URL-encoding each character on its own and checking the result against
        /// a few exact strings. Null or empty input returns null. A period encodes to itself, so
        /// "a.b" becomes "ab"; every character whose encoding is not one of the listed strings is
        /// copied unchanged, not in encoded form.
        /// </summary>
        string Normalize(string strInput)
        {
            if (string.IsNullOrEmpty(strInput))
                return null;
            StringBuilder result = new StringBuilder();

            for (var index = 0; index < strInput.Length; index++)
            {
                var currentChar = strInput[index];
                // Encoding one character at a time means each comparison below sees the encoding
                // of exactly that character.
                var encodedChar = HttpUtility.UrlEncodeUnicode(currentChar.ToString());

                if (encodedChar == "." || encodedChar == "")
                    result.Append("");
                else if (encodedChar == "%")
                    result.Append("a");
                else if (encodedChar == "%,")
                    result.Append("t");
                else result.Append(currentChar);
            }

            return result.ToString();
        }

        #endregion

    }
}
