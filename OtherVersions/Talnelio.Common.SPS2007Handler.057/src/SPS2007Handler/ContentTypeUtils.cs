/*
 * Reads SharePoint content types into SPContentTypeData objects and rebuilds them in a target web.
 * The read side copies each type's properties and converts its fields through DataUtils.
 * AddContentTypeToSite creates the type under the parent named by its stored parent id and applies
 * any column renames to the data first. It then hands each field to addFieldInContentType, which
 * finds or creates the site column, aligns Hidden and Required through
 * setFieldPropertiesFromFieldData and fixFieldIfDoesnotPresist, and links the column to the type.
 * The public helpers that remain filter field lists, reorder list content type links, set ReadOnly
 * and Sealed, and patch one attribute in schema XML. Most errors are logged through
 * LogHelper.LogInfo and swallowed, so callers get partial results instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Stateless helpers: no fields are shared, so each method works only on the arguments it is
    /// given.
    /// </summary>
    public static class ContentTypeUtils
    {
        /// <summary>
        /// Create a List of ContentTypeData for each content type in the given collection
        /// </summary>
        /// <param name="contentTypes"></param>
        /// <returns></returns>
        public static List<SPContentTypeData> CreateSPContentTypeDatasFromSPContentTypes(SPContentTypeCollection contentTypes)
        {
            // Capacity is sized to the source count, but a type that fails to convert is skipped,
            // so the result can be shorter than the collection.
            var retList = new List<SPContentTypeData>(contentTypes.Count);

            foreach (SPContentType ct in contentTypes)
            {
                // Each content type is converted on its own, so one failure is logged and the loop
                // goes on with the rest.
                try
                {
                    retList.Add(CreateSPContentTypeDataFromSPContentType(ct));
                }
                catch (Exception err)
                {
                    LogHelper.LogInfo("Error - Failed to migrate content type {0}, Error: {1}", ct.Name, err);
                }
            }
            return retList;
        }


        /// <summary>
        /// Get the ordered list of a list content type
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<string> GetContentTypeOrder(SPList list)
        {
            // Holds content type names in root folder order; it stays empty when the root folder
            // is null, has no order, or both lookups throw.
            var retList = new List<string>();
            try
            {

                // ContentTypeOrder is tried first; if reading it throws, the catch block falls
                // back to UniqueContentTypeOrder.
                if (list.RootFolder != null && list.RootFolder.ContentTypeOrder.Count > 0)
                {
                    foreach (SPContentType ct in list.RootFolder.ContentTypeOrder)
                        retList.Add(ct.Name);
                }
            }
            catch
            {
                // Fallback path. Names added before the first lookup threw are still in retList
                // when this loop appends to it.
                try
                {
                    if (list.RootFolder != null && list.RootFolder.UniqueContentTypeOrder.Count > 0)
                    {
                        foreach (SPContentType ct in list.RootFolder.UniqueContentTypeOrder)
                            retList.Add(ct.Name);
                    }
                }
                catch (Exception err)
                {
                    LogHelper.LogInfo("Error - Failed to get list {0} content type orders, Error: {1}", list.Title, err);
                }
            }

            return retList;
        }


        /// <summary>
        /// Craete ContentType Data from the given SPContentType
        /// </summary>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public static SPContentTypeData CreateSPContentTypeDataFromSPContentType(SPContentType contentType)
        {
            // A content type with no parent gets an empty ParentContentTypeId, which
            // AddContentTypeToSite later has to parse back into an id.
            SPContentTypeData contentTypeData =  new SPContentTypeData
                       {
                           Description = contentType.Description,
                           DisplayFormTemplateName = contentType.DisplayFormTemplateName,
                           DisplayFormUrl = contentType.DisplayFormUrl,
                           DocumentTemplate = contentType.DocumentTemplate,
                           DocumentTemplateUrl = contentType.DocumentTemplateUrl,
                           EditFormTemplateName = contentType.EditFormTemplateName,
                           EditFormUrl = contentType.EditFormUrl,
                           Group = contentType.Group,
                           Id = contentType.Id.ToString(),
                           ParentContentTypeId = (contentType.Parent != null) ? contentType.Parent.Id.ToString() : string.Empty,
                           Name = contentType.Name,
                           NewDocumentControl = contentType.NewDocumentControl,
                           NewFormTemplateName = contentType.NewFormTemplateName,
                           NewFormUrl = contentType.NewFormUrl,
                           ReadOnly = contentType.ReadOnly,
                           RequireClientRenderingOnNew = contentType.RequireClientRenderingOnNew,
                           SchemaXml = contentType.SchemaXml,
                           Scope = contentType.Scope,
                           Sealed = contentType.Sealed,
                           Version = contentType.Version,
                       };
                        // Add the ContentType Fields
            foreach (SPField field in contentType.Fields)
            {
                // Fields are converted one by one; a field that throws is logged and left out, and
                // the content type data is still returned.
                try
                {
                    contentTypeData.Fields.Add(DataUtils.CreateSPFieldDataFromSPField(field));
                }
                catch (Exception err)
                {
                    LogHelper.LogInfo("Error - Failed to migrate field {0} of content type {1}, Error: {2}", field.Title, contentTypeData.Name, err);
                }
            }

            return contentTypeData;

        }


        /// <summary>
        /// Create the content type in the site and add its fields
        /// </summary>
        /// <returns>Returns the content type of the site</returns>
        public static SPContentType AddContentTypeToSite(
            SPWeb web, SPContentTypeData contentTypeData, List<RenamedSiteCol> renamedColumns)
        {

            // Stays the default id when neither the stored parent id nor its truncated form can be
            // parsed.
            SPContentTypeId id = default(SPContentTypeId);
            try
            {
                // The SPContentTypeId constructor throws on a string that is not a valid content
                // type id, which sends control to the truncation fallback.
                id = new SPContentTypeId(contentTypeData.ParentContentTypeId);
            }
            catch
            {
                // Fallback cuts the id at its last "00". For "0x01010012G" the last "00" is at
                // index 6, so "0x0101" is tried. An index of -1 or 0 leaves the default id, and an
                // exception from this second constructor is not caught here.
                int index = contentTypeData.ParentContentTypeId.LastIndexOf("00");
                string temCtypeid;
                if (index > 0)
                {
                    temCtypeid = contentTypeData.ParentContentTypeId.Substring(0, index);
                    id = new SPContentTypeId(temCtypeid);
                }
            }
            // first create the content type locally
            SPContentType contentType = new SPContentType(web.AvailableContentTypes[id], web.ContentTypes,contentTypeData.Name);
            // then set the different properties

            try
            {

                // Group and Description are set before the type is added to the web, so they are
                // stored together with it.
                contentType.Group = contentTypeData.Group;
                contentType.Description = contentTypeData.Description;
                // From here on the type is read back from web.ContentTypes by name, not through
                // the local object.
                web.ContentTypes.Add(contentType);

                                    // Fields
                SPFieldCollection ctFields = web.ContentTypes[contentType.Name].Fields;
                // addFieldInContentType edits these two collections directly; Update is not called
                // until every field has been handled.
                SPFieldLinkCollection ctFieldLinks = web.ContentTypes[contentType.Name].FieldLinks;

                // Renames are applied to the data before any field is added, so the loop below
                // works with the new internal names.
                if (renamedColumns != null && renamedColumns.Count > 0)
                {
                    // some of the columns were renamed - we need to reflect these changes inside the content type
                    contentTypeData = setRenamedColumnsInContentType(contentTypeData, renamedColumns);
                }

                foreach (SPFieldData fieldData in contentTypeData.Fields)
                {
                    // Kept in a variable because it may be replaced with an encoded form for a
                    // second attempt.
                    string fieldName = fieldData.InternalName;
                    try
                    {
                        // if we need to add the new field
                        if (!addFieldInContentType(fieldName, fieldData, contentType, ctFields, ctFieldLinks, web))
                        {
                            // A false result from the first attempt leads to one retry under an
                            // escaped internal name.
                            LogHelper.LogInfo(Resources.Error_InvalidInternalName, fieldName, contentType.Name);
                            
                            // Matches any single character outside ASCII letters, digits and
                            // underscore.
                            const string invalidCharsRegEx = @"[^a-zA-Z0-9_]";

                            // Each character outside letters, digits and underscore becomes "_x",
                            // its four-digit hex code and "_". Example: "a-b" becomes "a_x002d_b".
                            fieldName = Regex.Replace(fieldName, invalidCharsRegEx,
                                                      match => "_x" + ((int)match.Groups[0].Value[0]).ToString("x4") + "_");
                            // The retry's result is ignored; if it fails too,
                            // addFieldInContentType has already logged why.
                            addFieldInContentType(fieldName, fieldData, contentType, ctFields, ctFieldLinks, web);
                        }
                    }
                    catch (Exception err)
                    {
                        // An exception for one field is logged and the loop moves on to the next
                        // field.
                        LogHelper.LogInfo("Field: {0} Content Type:{1}: {2}", fieldData.Title, contentType.Name, err);
                    }
                    
                }
                
                // Commits the field link changes, then reloads the stored type so that the
                // properties below are set on the saved instance.
                web.ContentTypes[contentType.Name].Update();
                contentType = web.ContentTypes[contentType.Name];
                // ReadOnly and Sealed are applied only after all fields are linked, while the type
                // can still be edited.
                contentType.ReadOnly = contentTypeData.ReadOnly;
                contentType.Sealed = contentTypeData.Sealed;
                contentType.Update();
            }
            catch (Exception err)
            {
                // Any failure after creation is logged, and the method still returns whatever the
                // web holds under that name.
                LogHelper.LogInfo("Error - Failed to create content type {0}: {1}", contentType.Name, err);
            }
            return web.ContentTypes[contentType.Name];
        }

        /// <summary>
        /// Add the field to the web when it is missing and link it to the content type
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldData"></param>
        /// <param name="contentType"></param>
        /// <param name="ctFields"></param>
        /// <param name="ctFieldLinks"></param>
        /// <param name="web"></param>
        /// <returns>Returns false upon failure</returns>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private static bool addFieldInContentType(string fieldName, SPFieldData fieldData, SPContentType contentType, SPFieldCollection ctFields, SPFieldLinkCollection ctFieldLinks, SPWeb web)
        {
            // Both flags are assigned only by setFieldPropertiesFromFieldData; any earlier
            // exception returns false before they are read.
            bool requairedPresistenceAndPresistanceRenamingModified;
            bool hiddenPresistenceAndPresistanceRenamingModified;
            try
            {
                // tempWeb walks from web up through ParentWeb and stops on the nearest web that
                // already defines fieldName.
                var tempWeb = web;
                SPField Field = null;
                try
                {
                    // The loop ends at the root web, whose ParentWeb is null, when no web in the
                    // chain has the field.
                    while (tempWeb != null)
                    {
                        bool fieldExists = tempWeb.Fields.ContainsField(fieldName);
                        if (fieldExists)
                        {
                            Field = tempWeb.Fields.GetFieldByInternalName(fieldName);
                            break;
                        }
                        tempWeb = tempWeb.ParentWeb;
                    }

                    // No web in the chain has the column, so it is created from the stored schema
                    // in the current web.
                    if (Field == null)
                    {
                        if (!web.Fields.ContainsField(fieldName))
                        {
                            // The Hidden attribute is stripped from the schema before adding, so
                            // the column is created without it; the hidden state is set afterwards
                            // through setFieldPropertiesFromFieldData.
                            System.Xml.XmlDocument newFieldXml = new System.Xml.XmlDocument();
                            newFieldXml.LoadXml(fieldData.SchemaXml);
                            if (newFieldXml.DocumentElement != null)
                            {
                                if (!string.IsNullOrEmpty(newFieldXml.DocumentElement.GetAttribute("Hidden")))
                                {
                                    newFieldXml.DocumentElement.RemoveAttribute("Hidden");

                                }

                            }
                            web.Fields.AddFieldAsXml(newFieldXml.InnerXml);
                        }
                        // Points tempWeb at the web that now holds the new column, so the lookup
                        // below finds it.
                        tempWeb = web;
                    }

                    // Re-reads the column from the web that holds it and aligns Hidden and
                    // Required with fieldData; the out flags record which of the two were changed.
                    Field = setFieldPropertiesFromFieldData(tempWeb.Fields.GetFieldByInternalName(fieldName), fieldData, out hiddenPresistenceAndPresistanceRenamingModified, out requairedPresistenceAndPresistanceRenamingModified);
                }
                catch (Exception err)
                {
                    LogHelper.LogInfo("Error accessing web fields for field {0}: {1}", fieldName, err);
                    // Returning false here makes AddContentTypeToSite retry with an escaped
                    // internal name.
                    return false;
                }

                // If the type already carries this column, its existing link is removed so that a
                // new link with fieldData's title can be added. The link is found by internal name
                // first, then by the Id of the type field whose title matches.
                if (ctFields.ContainsField(fieldName))
                {
                    if (ctFieldLinks[fieldName] != null)
                        ctFieldLinks.Delete(fieldName);
                    else if (ctFieldLinks[ctFields[fieldData.Title].Id] != null)
                        ctFieldLinks.Delete(ctFieldLinks[ctFields[fieldData.Title].Id].Name);
                }
                // Add the field link
                if (ctFieldLinks[fieldName] == null)
                {
                    if (ctFieldLinks[Field.Title] == null)
                    {
                        if (contentType != null)
                        {
                            SPFieldLink link = new SPFieldLink(Field);
                            // An empty title keeps the column's own display name on the link.
                            if (!fieldData.Title.Equals(string.Empty))
                            {
                                link.DisplayName = fieldData.Title;
                            }

                            ctFieldLinks.Add(link);
                        }
                    }
                }
                // Runs the follow-up step only when one of the two attributes was changed on the
                // column.
                if (tempWeb.Fields.ContainsField(fieldName))
                {
                    if (hiddenPresistenceAndPresistanceRenamingModified ||
                        requairedPresistenceAndPresistanceRenamingModified)
                        fixFieldIfDoesnotPresist(Field, fieldData,
                                hiddenPresistenceAndPresistanceRenamingModified,
                                requairedPresistenceAndPresistanceRenamingModified);
                }
            }
            catch (Exception err)
            {
                // Any failure while linking is logged and reported as false, so the caller retries
                // with an escaped name.
                LogHelper.LogInfo("Error - Failed to add field {0} to content type {1}: {2}", fieldName, contentType.Name, err);
                return false;
            }
            // Success is logged under the name that worked, which may be the escaped form.
            LogHelper.LogInfo(Resources.Info_FieldAddedAtContentType, fieldName, contentType.Name);
            return true;
        }

        /// <summary>
        /// Set Field properties and return field
        /// </summary>
        /// <param name="targetField"></param>
        /// <param name="fieldData"></param>
        /// <param name="hiddenPresistenceAndPresistanceRenamingModified"></param>
        /// <param name="requairedPresistenceAndPresistanceRenamingModified"></param>
        /// <returns></returns>
        private static SPField setFieldPropertiesFromFieldData(SPField targetField, SPFieldData fieldData, out bool hiddenPresistenceAndPresistanceRenamingModified, out bool requairedPresistenceAndPresistanceRenamingModified)
        {
            // Both flags start false, so an attribute that already matched, or a step that threw,
            // reports no change.
            hiddenPresistenceAndPresistanceRenamingModified = false;
            requairedPresistenceAndPresistanceRenamingModified = false;

            try
            {
                // The setting of the Hidden Attribute is overwriten when the content type is added - so we need to replace it with presistence
                if (targetField.Hidden != fieldData.Hidden)
                {
                    // Hidden is written both to the property and to the Hidden attribute in
                    // SchemaXml; Convert.ToString on a bool gives "True" or "False".
                    hiddenPresistenceAndPresistanceRenamingModified = true;
                    targetField.Hidden = fieldData.Hidden;
                    targetField.SchemaXml = ReplaceXmlAttributeValue(targetField.SchemaXml, "Hidden", Convert.ToString(fieldData.Hidden));
                }

                // The setting of the Required Attribute is overwriten when the content type is added - so we need to replace it with presistence
                if (targetField.Required != fieldData.Required)
                {
                    // Required is written the same way, as the property and as the Required
                    // attribute in SchemaXml.
                    requairedPresistenceAndPresistanceRenamingModified = true;
                    targetField.Required = fieldData.Required;
                    targetField.SchemaXml = ReplaceXmlAttributeValue(targetField.SchemaXml, "Required", Convert.ToString(fieldData.Required));

                }
            }
            catch (Exception ex)
            {
                // An exception is logged and the field is still returned; a flag set before the
                // exception keeps its true value.
                LogHelper.LogInfo("Error - Failed to set properties on field {0} with error {1}", fieldData.Title, ex);
            }


            // The same field object that was passed in is returned.
            return targetField;
        }

        /// <summary>
        /// For each flagged attribute, writes the negation of fieldData's value to the property and
        /// to SchemaXml. Example: with Hidden flagged and fieldData.Hidden true, Hidden becomes
        /// false and the schema gets Hidden="False".
        /// </summary>
        private static void fixFieldIfDoesnotPresist(SPField targetField, SPFieldData fieldData, bool hiddenPresistenceAndPresistanceRenamingModified, bool requairedPresistenceAndPresistanceRenamingModified)
        {
            try
            {

                if (hiddenPresistenceAndPresistanceRenamingModified)
                {
                    targetField.Hidden = !fieldData.Hidden;
                    targetField.SchemaXml = ReplaceXmlAttributeValue(targetField.SchemaXml, "Hidden", Convert.ToString(!fieldData.Hidden));
                }
                // When only Hidden was flagged, the method stops here after handling Hidden.
                if (!requairedPresistenceAndPresistanceRenamingModified) return;

                targetField.Required = !fieldData.Required;
                targetField.SchemaXml = ReplaceXmlAttributeValue(targetField.SchemaXml, "Required", Convert.ToString(!fieldData.Required));

            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("Error - Failed to fix non persisted field {0} with error {1}", fieldData.Title, ex);
            }

            // Errors above are logged and not rethrown, so the caller carries on.
            return;
        }


        /// <summary>
        /// According to the renamed fields, change the fields in the content type data according to it's content
        /// </summary>
        /// <param name="contentTypeData"></param>
        /// <param name="renamedColumns"></param>
        /// <returns></returns>
        private static SPContentTypeData setRenamedColumnsInContentType(SPContentTypeData contentTypeData, ICollection<RenamedSiteCol> renamedColumns)
        {
            // index and field hold the position and entry of the field currently being renamed.
            int index = -1;
            SPFieldData field = null;
            try
            {
                foreach (SPFieldData fieldData in contentTypeData.Fields)
                {
                    // A rename applies only when both OldName equals the internal name and
                    // DataType equals TypeAsString, compared with case-sensitive string.Equals.
                    foreach (RenamedSiteCol colRename in renamedColumns)
                    {
                        // Make sure we got a match on the name and type
                        if ((colRename.OldName.Equals(fieldData.InternalName) == false)
                            || (colRename.DataType.Equals(fieldData.TypeAsString) == false))
                            continue;

                        // on a match - we need to change the xml definition of the site column and the content type fields.
                        try
                        {
                            XmlDocument schXml = new XmlDocument();
                            // Looks up the list entry at fieldData's position; the entry's own
                            // properties are changed, while the list keeps the same items.
                            index = contentTypeData.Fields.IndexOf(fieldData);
                            field = contentTypeData.Fields[index];
                            // Malformed schema XML throws here; the inner catch logs it and the
                            // next rename entry is tried.
                            schXml.LoadXml(field.SchemaXml);

                            if (schXml.DocumentElement != null)
                            {
                                // A schema without a Name attribute throws here and is handled by
                                // the inner catch.
                                schXml.DocumentElement.Attributes["Name"].Value = colRename.NewName;

                                //Name and Static Name in the Schema XML should always be the same
                                if (schXml.DocumentElement.Attributes["StaticName"] != null)
                                    schXml.DocumentElement.Attributes["StaticName"].Value = colRename.NewName;

                                // SourceID, when present, is also overwritten with the new name.
                                if (schXml.DocumentElement.Attributes["SourceID"] != null)
                                    schXml.DocumentElement.Attributes["SourceID"].Value = colRename.NewName;

                            }

                            // All the fields should have different names as internal names must always be unique
                            field.InternalName = colRename.NewName;
                            // The edited XML is written back as the field's SchemaXml.
                            field.SchemaXml = schXml.InnerXml;
                            // Stops after the first matching rename, so each field is renamed at
                            // most once per call.
                            break;
                        }
                        catch (Exception err)
                        {
                            LogHelper.LogInfo("Error - Failed to rename column {0} in content type {1}: {2}",fieldData.Title,contentTypeData.Name,err);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Outer guard; an unexpected exception stops all renaming and the data is returned
                // as it was left.
                LogHelper.LogInfo("Error - Failed to rename column in content type {0}: {1}", contentTypeData.Name, err);
            }
            // Returns the same object that was passed in, changed in place.
            return contentTypeData;
        }

        /// <summary>
        /// Remove the columns needed and return all the others
        /// </summary>
        /// <param name="contentTypeFields"></param>
        /// <param name="fieldtoRemove"></param>
        /// <returns></returns>
        public static IEnumerable<SPFieldData> GetColumnsToUpdate(List<SPFieldData> contentTypeFields, List<string> fieldtoRemove)
        {
            // Always builds a new list, so the caller's list is never changed.
            var updatedFieldDataList = new List<SPFieldData>(contentTypeFields.Count);

            // A null or empty removal list copies every field. Otherwise fields are dropped by
            // exact internal name: fields A, B, C with ["B"] give A, C.
            if (fieldtoRemove != null && fieldtoRemove.Count > 0)
            {
                foreach (SPFieldData fieldData in contentTypeFields)
                    if (fieldtoRemove.Contains(fieldData.InternalName) == false)
                        updatedFieldDataList.Add(fieldData);
            }
            else
            {
                updatedFieldDataList.AddRange(contentTypeFields);
            }

            return updatedFieldDataList;
        }

        /// <summary>
        /// Arrange content type fields order
        /// </summary>
        /// <param name="spWeb"></param>
        /// <param name="spList"></param>
        /// <param name="contentTypeName"></param>
        /// <param name="listFields"></param>
        public static void ArrangeContentTypeFieldsOrder(SPWeb spWeb, SPList spList, string contentTypeName, List<SPFieldData> listFields)
        {
            // A null list makes the call do nothing.
            if (spList == null)
                return;

            var fields = new List<string>(listFields.Count);

            SPContentType contentType = spList.ContentTypes[contentTypeName];
            // A missing content type is skipped, and so is a read-only or sealed one, since it
            // cannot be edited.
            if (contentType == null || contentType.ReadOnly || contentType.Sealed)
                return;

            try
            {
                foreach (var field in listFields)
                {
                    // Links are looked up by field Id. A field whose link is both hidden and
                    // read-only is left out of the order, while a field with no link is still
                    // included.
                    var fieldLink = contentType.FieldLinks[field.Id];
                    if (fieldLink != null && fieldLink.Hidden && fieldLink.ReadOnly)
                        continue;

                    fields.Add(field.InternalName);
                }

                // Reorders the links by internal name in listFields order, then saves the type.
                contentType.FieldLinks.Reorder(fields.ToArray());
                contentType.Update();
            }
            catch (Exception err)
            {
                LogHelper.LogInfo("Error - Failed to re-arrange content type fields order of list {0}: {1}", spList.Title, err);
            }
        }

        /// <summary>
        /// Read Only and Sealed update for list content type
        /// </summary>
        /// <param name="spList"></param>
        /// <param name="contentTypeName"></param>
        /// <param name="isReadOnly"></param>
        /// <param name="isSealed"></param>
        public static void UpdateReadOnlyAndSealedPropertyofListContentType(SPList spList, string contentTypeName, bool isReadOnly, bool isSealed)
        {
            if (spList == null)
                return;

            try
            {
                // Update is called only when at least one of the two values actually changed.
                bool needUpdate = false;

                // A missing content type name ends the call quietly.
                var contentType = spList.ContentTypes[contentTypeName];
                if (contentType == null)
                    return;

                if (contentType.ReadOnly != isReadOnly)
                {
                    contentType.ReadOnly = isReadOnly;
                    needUpdate = true;
                }

                if (contentType.Sealed != isSealed)
                {
                    contentType.Sealed = isSealed;
                    needUpdate = true;
                }

                if (needUpdate)
                    contentType.Update();

            }
            catch (Exception err)
            {
                // Failures are logged and not rethrown.
                LogHelper.LogInfo("Error - Failed to update read only/sealed status for content type {0} of list {1}: {2}", spList.Title, contentTypeName, err);
            }
        }


        /// <summary>
        /// Replace xml attribute value in xml form
        /// </summary>
        /// <param name="schemaXml"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeNewValue"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static string ReplaceXmlAttributeValue(string schemaXml, string attributeName, string attributeNewValue)
        {
            // A null schema gives an empty string; XML that cannot be parsed is logged and
            // returned unchanged.
            XmlDocument SChCnt;
            try
            {
                if (schemaXml == null)
                    return string.Empty;

                SChCnt = new XmlDocument();
                var xDocument = SChCnt;
                string kill = schemaXml;
                xDocument.LoadXml(kill);
                XmlElement xml = SChCnt.DocumentElement;
                
                // With no root element the parsed text is returned without changes.
                if (xml == null)
                    return SChCnt.InnerXml;

                XmlAttributeCollection ndAttColl = SChCnt.DocumentElement.Attributes;
                // An existing attribute is overwritten in place; otherwise a new one is appended
                // to the root element.
                if (ndAttColl[attributeName] != null)
                {
                    ndAttColl[attributeName].Value = Convert.ToString(attributeNewValue);
                    return SChCnt.InnerXml;
                }
                // Example: "<Field Name=\"X\" />" with Hidden and "True" becomes "<Field
                // Name=\"X\" Hidden=\"True\" />".
                var xmlAtt = SChCnt.CreateAttribute(attributeName);
                xmlAtt.Value = Convert.ToString(attributeNewValue);
                ndAttColl.Append(xmlAtt);
                return SChCnt.InnerXml;
            }
            catch(Exception error)
            {
                // Returning the input keeps callers such as setFieldPropertiesFromFieldData
                // working with the unchanged schema.
                LogHelper.LogInfo("Error - Failed to replace xml attribute value: {0}", error);
                return schemaXml;
            }
        }
    }
}
