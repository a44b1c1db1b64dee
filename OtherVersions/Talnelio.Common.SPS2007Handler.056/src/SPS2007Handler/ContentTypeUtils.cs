/*
 * Copies SharePoint content types between sites. The reading side turns each source content type
 * into an SPContentTypeData with its field data, skipping and logging any item that fails to
 * convert. The writing side, AddContentTypeToSite, parses the parent ID and creates the content
 * type in the target web. It can first rename fields through
 * GetContentTypeColumnsThatAreRenamedFrom2003, then runs AddOrUpdateField for each field and
 * applies ReadOnly and Sealed last. AddOrUpdateField finds or creates the site column, relinks it,
 * and uses the two hidden/required correction helpers around the link creation. Most failures are
 * logged through LogHelper and swallowed rather than thrown, so callers can receive partial
 * results.
 */
using Microsoft.Office.DocumentManagement.DocumentSets;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing.Fields;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Stateless helpers; every member is static and works only on the SharePoint objects and data
    /// passed in.
    /// </summary>
    public static class ContentTypeUtils
    {
        public static List<SPContentTypeData> CreateSPContentTypeDatasFromSPContentTypes(SPContentTypeCollection contentTypes)
        {
            // Capacity matches the source count, but the result can be shorter because a content
            // type whose conversion throws is logged and left out.
            List<SPContentTypeData> retval = new List<SPContentTypeData>(contentTypes.Count);

            foreach (SPContentType contentType in contentTypes)
            {
                try
                {
                    retval.Add(CreateSPContentTypeDataFromSPContentType(contentType));
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(Strings.SkippedContentType, contentType.Name, ex);
                }
            }

            return retval;
        }

        /// <summary>
        /// Returns content type names in the root folder's display order, or an empty list when the
        /// list has no root folder or no order is set.
        /// </summary>
        public static List<string> GetContentTypeOrder(SPList list)
        {
            List<string> retval = new List<string>();

            try
            {
                // RootFolder is checked for null before ContentTypeOrder is read, because that
                // order hangs off the root folder.
                if (list.RootFolder != null
                    && list.RootFolder.ContentTypeOrder.Count > 0)
                {
                    // Using list folder content type order
                    foreach (SPContentType ct in list.RootFolder.ContentTypeOrder)
                    {
                        retval.Add(ct.Name);
                    }
                }
            }
            catch
            {
                // Second attempt after the first read throws: the names are read from
                // UniqueContentTypeOrder.
                try
                {
                    // If the first loop threw partway, names it already added stay in the result
                    // and this attempt appends after them; if this also throws, the error is
                    // logged and the collected names are still returned.
                    if (list.RootFolder != null
                        && list.RootFolder.UniqueContentTypeOrder.Count > 0)
                    {
                        foreach (SPContentType ct in list.RootFolder.UniqueContentTypeOrder)
                        {
                            retval.Add(ct.Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(Strings.ContentTypeOrderRetrievalErrorMessage, list.Title, ex);
                }
            }

            return retval;
        }

        /// <summary>
        /// Builds a data copy of a content type: scalar properties are copied directly, IDs are
        /// kept as strings, and each field is converted through DataUtils.
        /// </summary>
        public static SPContentTypeData CreateSPContentTypeDataFromSPContentType(SPContentType contentType)
        {
            SPContentTypeData retval = new SPContentTypeData
            {
                Description = contentType.Description
                ,DisplayFormTemplateName = contentType.DisplayFormTemplateName
                ,DisplayFormUrl = contentType.DisplayFormUrl
                ,DocumentTemplate = contentType.DocumentTemplate
                ,DocumentTemplateUrl = contentType.DocumentTemplateUrl
                ,EditFormTemplateName = contentType.EditFormTemplateName
                ,EditFormUrl = contentType.EditFormUrl
                ,Group = contentType.Group
                ,Id = contentType.Id.ToString()
                ,ParentContentTypeId = contentType.Parent != null ? contentType.Parent.Id.ToString() : string.Empty
				,Name = contentType.Name 
                ,NewDocumentControl = contentType.NewDocumentControl
                ,NewFormTemplateName = contentType.NewFormTemplateName
                ,NewFormUrl = contentType.NewFormUrl
				,ReadOnly = contentType.ReadOnly
                ,RequireClientRenderingOnNew = contentType.RequireClientRenderingOnNew
                ,SchemaXml = contentType.SchemaXml
                ,Scope = contentType.Scope
                ,Sealed = contentType.Sealed
                ,Version = contentType.Version
            };

            // Fields are converted one by one so that a single failing field is logged and skipped
            // instead of losing the whole content type.
            foreach (SPField field in contentType.Fields)
            {
                try
                {
                    retval.Fields.Add(DataUtils.CreateSPFieldDataFromSPField(field));
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(Strings.SkippedFieldlFromContentType, field.Title, retval.Name, ex);
                }
            }

            return retval;
        }

        /// <summary>
        /// Creates the content type described by contentTypeData in web, adds its fields, then
        /// applies ReadOnly and Sealed, and returns the stored copy looked up by name.
        /// </summary>
        public static SPContentType AddContentTypeToSite(SPWeb web, SPContentTypeData contentTypeData, List<RenamedSiteCol> renamedColumns)
        {
            #region Renaming parent id for content type from SPS 2003

            // Stays at the default ID when neither the full string nor its truncated form can be
            // parsed.
            SPContentTypeId parentContentTypeId = default(SPContentTypeId);

            //parsing ParentContentTypeId from string value
            try
            {
                // The SPContentTypeId constructor throws on a malformed ID string, which sends the
                // code into the fallback below.
                parentContentTypeId = new SPContentTypeId(contentTypeData.ParentContentTypeId);
            }
            catch
            {
                string newParentContentTypeId;
                // Fallback for parent IDs carrying an extra suffix: only the part before the last
                // separator is kept. When the separator is missing (index -1) or at the very start
                // (index 0), nothing is parsed.
                int index = contentTypeData.ParentContentTypeId.LastIndexOf(Strings.SPS2003IncomingContentTypeIdInternalSeperator);
                if (index > 0)
                {
                    newParentContentTypeId = contentTypeData.ParentContentTypeId.Substring(0, index);
                    parentContentTypeId = new SPContentTypeId(newParentContentTypeId);
                }
            }

            #endregion 

            // The parent is resolved through AvailableContentTypes, so it may come from this web
            // or from an ancestor web.
            SPContentType newContentType = new SPContentType(web.AvailableContentTypes[parentContentTypeId],
                web.ContentTypes, contentTypeData.Name);

            try
            {
                newContentType.Group = contentTypeData.Group;
                newContentType.Description = contentTypeData.Description;

                // The content type must be added to the web before its field collections are read
                // back by name on the next lines.
                web.ContentTypes.Add(newContentType);

                // Fields and links are taken from the content type as stored in the web;
                // AddOrUpdateField edits these collections, and the stored content type is updated
                // after the loop.
                SPFieldCollection existingFields = web.ContentTypes[newContentType.Name].Fields;
                SPFieldLinkCollection fieldLinks = web.ContentTypes[newContentType.Name].FieldLinks;

                // update the data if required due to 2003->2007 renaming columns:
                if (renamedColumns != null && renamedColumns.Count > 0)
                {
                    // Renaming runs before the field loop so that lookups below use the new
                    // internal names and schema IDs.
                    contentTypeData = GetContentTypeColumnsThatAreRenamedFrom2003(contentTypeData, renamedColumns);
                }
                                
                foreach (SPFieldData fieldData in contentTypeData.Fields)                
                {
                    string fieldInternalName = fieldData.InternalName;
                    try
                    {
                        // A false result means the field could not be found, created or linked
                        // under this name, so one retry is made with a rewritten internal name.
                        if (!AddOrUpdateField(fieldInternalName, fieldData, newContentType, existingFields, fieldLinks, web))
                        {
                            LogHelper.LogInfo(Strings.FieldNotAddedTryingName, fieldInternalName,
                                newContentType.Name);
                            // Each regex match is upper-cased and has one configured character
                            // swapped for another; the rest of the name is left as it is.
                            fieldInternalName = Regex.Replace(fieldInternalName, Strings.FieldInternalNamePattern,
                                match => match.Groups[0].Value.ToUpper().Replace(Strings.FieldInternalNameOldChar, Strings.FieldInternalNameNewChar));

                            AddOrUpdateField(fieldInternalName, fieldData, newContentType, existingFields, fieldLinks, web);
                        }
                    }
                    catch (Exception uex)
                    {
                        // A failure on one field is logged and the loop carries on with the next
                        // field.
                        LogHelper.LogInfo(Strings.ProblemAddingFieldToContentType, fieldData.Title, newContentType.Name, uex);
                    }
                }

                // Field link changes are saved before the content type is fetched again for the
                // ReadOnly and Sealed change.
                web.ContentTypes[newContentType.Name].Update();

                newContentType = web.ContentTypes[newContentType.Name];
                // ReadOnly and Sealed are applied only after all field edits, since a read-only or
                // sealed content type would block those edits.
                newContentType.ReadOnly = contentTypeData.ReadOnly;
                newContentType.Sealed = contentTypeData.Sealed;
                newContentType.Update(); 
            }

            catch (Exception ex)
            {
                // A failure after the Add call is only logged; the method still returns whatever
                // the web holds under this name.
                LogHelper.LogInfo(Strings.ProblemFullyAddingContentType, newContentType.Name, ex);
            }

            return web.ContentTypes[newContentType.Name];
        }

        /// <summary>
        /// Returns true when the site column was found or created and linked to the content type,
        /// false when lookup or linking threw. Hidden and Required on the site column are aligned
        /// with fieldData for the link and then set back.
        /// </summary>
        private static bool AddOrUpdateField(string fieldInternalName, SPFieldData fieldData, SPContentType contentType, SPFieldCollection existingFieldsInTarget, SPFieldLinkCollection fieldLinksOfContentType, SPWeb web)
        {
            bool fieldHidden;
            bool fieldRequired;

            try
            {
                // Starts at the target web and walks up through ParentWeb until a web that defines
                // a field with this internal name is found.
                SPWeb parentWeb = web;

                SPField fieldToAdd = null;
                try
                {
                    do
                    {
                        if (parentWeb.Fields.ContainsField(fieldInternalName))
                        {
                            fieldToAdd = parentWeb.Fields.GetFieldByInternalName(fieldInternalName);
                        }
                        else
                        {
                            // The search stops at the root web; fieldToAdd is then still null and
                            // the field is created below.
                            if (parentWeb.ParentWeb == null)
                                break;

                            else
                                parentWeb = parentWeb.ParentWeb;

                            // In a do-while, continue jumps to the while test, which stays true
                            // because fieldToAdd is still null, so the next ancestor is searched.
                            continue;
                        }

                    } while (fieldToAdd == null);

                    if (fieldToAdd == null)
                    {
                        if (!web.Fields.ContainsField(fieldInternalName))
                        {
                            XmlDocument doc = new XmlDocument();
                            // A null resolver keeps LoadXml from fetching external resources
                            // referenced in the schema.
                            doc.XmlResolver = null;
                            doc.LoadXml(fieldData.SchemaXml);

                            if (doc.DocumentElement != null)
                            {
                                // The Hidden attribute is removed so the new site column is not
                                // created hidden; the hidden value is applied afterwards by
                                // CorrectHiddenAndRequiredProperty.
                                if (!string.IsNullOrEmpty(doc.DocumentElement.GetAttribute(Strings.ColAttribHidden)))
                                {
                                    doc.DocumentElement.RemoveAttribute(Strings.ColAttribHidden);
                                }
                            }

                            web.Fields.AddFieldAsXml(doc.InnerXml);
                        }

                        // The column now lives in the target web, so the lookups below must use
                        // that web and not the last ancestor searched.
                        parentWeb = web;
                    }

                    // The out flags record which of Hidden and Required had to be changed, so they
                    // can be set back after the link is created.
                    fieldToAdd = CorrectHiddenAndRequiredProperty(
                        parentWeb.Fields.GetFieldByInternalName(fieldInternalName), fieldData, out fieldHidden, out fieldRequired);
                }
                catch (Exception ex)
                {
                    LogHelper.LogInfo(Strings.ProblemGettingFieldForContentType, fieldInternalName, ex);
                    return false;
                }

                // When the target already has this field, its existing link is deleted so that a
                // fresh link with the data's display name is added below. When no link matches the
                // internal name, the link is found through the field with the same title.
                if (existingFieldsInTarget.ContainsField(fieldInternalName))
                {
                    if (fieldLinksOfContentType[fieldInternalName] == null)
                    {
                        // The indexer by title throws when no field has that title; the outer
                        // catch then logs and returns false.
                        if (fieldLinksOfContentType[existingFieldsInTarget[fieldData.Title].Id] != null)
                        {
                            fieldLinksOfContentType.Delete(fieldLinksOfContentType[existingFieldsInTarget[fieldData.Title].Id].Name);
                        }
                    }
                    else
                    {
                        fieldLinksOfContentType.Delete(fieldInternalName);
                    }
                }

                // A link is added only when none exists under either the internal name or the
                // field's title, which avoids adding the field twice.
                if (fieldLinksOfContentType[fieldInternalName] == null)
                {
                    if (fieldLinksOfContentType[fieldToAdd.Title] == null)
                    {
                        if (contentType != null)
                        {
                            SPFieldLink afl = new SPFieldLink(fieldToAdd);
                            // An empty title keeps the display name taken from the site column; a
                            // null title throws here and makes the method return false.
                            if (!fieldData.Title.Equals(string.Empty))
                                afl.DisplayName = fieldData.Title;
                            fieldLinksOfContentType.Add(afl);
                        }
                    }
                }

                if (parentWeb.Fields.ContainsField(fieldInternalName) && (fieldHidden || fieldRequired))
                {
                    // The site column's flags are set back after the link exists; the temporary
                    // values set by CorrectHiddenAndRequiredProperty were in effect while the link
                    // was created.
                    CorrectHiddenAndRequiredPropertyForContentTypeFields(fieldToAdd, fieldData, fieldHidden, fieldRequired);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(Strings.ProblemAddingFieldToContentTypeInTarget, fieldInternalName, contentType.Name, ex);
                return false;
            }

            LogHelper.LogInfo(Strings.AddedFieldToContentType, fieldInternalName, contentType.Name);
            return true;
        }

        //Corrects the required and Hidden property of field d before adding it to web
        private static SPField CorrectHiddenAndRequiredProperty(SPField f, SPFieldData d, out bool hiddenWasDifferent, out bool requiredwasDifferent)
        {
            // Both flags start false, so a caller still gets defined values if reading the field
            // throws.
            hiddenWasDifferent = false;
            requiredwasDifferent = false;
            try
            {
                if (f.Hidden != d.Hidden)
                {
                    hiddenWasDifferent = true;
                    //Setting actual hidden value from field data. 
                    f.Hidden = d.Hidden;
                    // The property and the SchemaXml attribute are both set; Convert.ToString on a
                    // bool gives "True" or "False".
                    f.SchemaXml = ReplaceXmlAttributeValue(f.SchemaXml, Strings.ColAttribHidden, Convert.ToString(d.Hidden));
                }
                if (f.Required != d.Required)
                {
                    requiredwasDifferent = true;
                    //Setting actual Required value from field data. 
                    f.Required = d.Required;
                    f.SchemaXml = ReplaceXmlAttributeValue(f.SchemaXml, Strings.ColAttribAttribRequired, Convert.ToString(d.Required));
                }
                return f;
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(Strings.ProblemUpdatingHiddenRequiredForField, d.Title, ex);
                // On failure the field is returned with any changes already made, and a flag set
                // before the failure stays true.
                return f;
            }
        }

        //Corrects the required and hidden property of field w.r.t field added to web and it's correspnding field in content type
        private static void CorrectHiddenAndRequiredPropertyForContentTypeFields(SPField f, SPFieldData d, bool hiddenWasDifferent, bool requiredwasDifferent)
        {
            try
            {
                if (hiddenWasDifferent)
                {
                    // hiddenWasDifferent is true only when the field's value differed from
                    // d.Hidden, so !d.Hidden is the value the field had before the first
                    // correction. Example: column false and data true gives true for the link,
                    // then false again here.
                    f.Hidden = !d.Hidden;
                    f.SchemaXml = ReplaceXmlAttributeValue(f.SchemaXml, Strings.ColAttribHidden, Convert.ToString(!d.Hidden));
                }
                if (requiredwasDifferent)
                {
                    f.Required = !d.Required;
                    // Same reasoning as for Hidden: !d.Required is the field's original Required
                    // value.
                    f.SchemaXml = ReplaceXmlAttributeValue(f.SchemaXml, Strings.ColAttribAttribRequired, Convert.ToString(!d.Required));
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(Strings.ProblemCorrectingHiddenRequiredPropForContentType, d.Title, ex);
            }
        }

        //TRICK TO UPDATE CONTENT TYPE FIELD COLUMNS NAMES IF THEY HAVE BEEN RENAMED!!!!!!!!!!!!!!!!!!!!!!!
        private static SPContentTypeData GetContentTypeColumnsThatAreRenamedFrom2003(SPContentTypeData contentTypeData, ICollection<RenamedSiteCol> renamedColumns)
        {
            try
            {
                int i;

                #region Iterate through each content type top and rename columns

                foreach (SPFieldData fieldData in contentTypeData.Fields)
                {
                    foreach (RenamedSiteCol col in renamedColumns)
                    {
                        // Both the old internal name and the type string must match exactly with
                        // case-sensitive Equals; a column that only shares its name is left alone.
                        if (!col.OldName.Equals(fieldData.InternalName)) continue;
                        if (!col.DataType.Equals(fieldData.TypeAsString)) continue;


                        #region column name and datatype matched

                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            SPFieldData fd;

                            // IndexOf returns fieldData's own position, so fd is the same item the
                            // outer loop is on; only item properties change, never the list
                            // itself.
                            i = contentTypeData.Fields.IndexOf(fieldData);
                            fd = contentTypeData.Fields[i];

                            doc.LoadXml(fd.SchemaXml);

                            if (doc.DocumentElement != null)
                            {
                                // A schema without the ID attribute makes this line throw; the
                                // inner catch logs it and the next renamed column is tried.
                                doc.DocumentElement.Attributes[Strings.ColAttribId].Value = col.NewName;
                                if (doc.DocumentElement.Attributes[Strings.ColAttribSourceId] != null)
                                {
                                    doc.DocumentElement.Attributes[Strings.ColAttribSourceId].Value = col.NewName;
                                }
                                if (doc.DocumentElement.Attributes[Strings.ColAttribAttribSourceID] != null)
                                {
                                    doc.DocumentElement.Attributes[Strings.ColAttribAttribSourceID].Value = col.NewName;
                                }
                            }

                            fd.InternalName = col.NewName;
                            fd.SchemaXml = doc.InnerXml;
                            // Stops after the first renamed column that matches and is applied, so
                            // a field is renamed at most once.
                            break;
                        }
                        catch (Exception ixml)
                        {
                            LogHelper.LogInfo(
                                Strings.CantUpdateInternalName,
                                fieldData.Title, contentTypeData.Name, ixml);
                        }

                        #endregion
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // A failure outside the per-column try ends the scan; fields renamed so far keep
                // their new values.
                LogHelper.LogInfo(Strings.ContentTypeScanFail, contentTypeData.Name, ex);
            }

            return contentTypeData;
        }

        /// <summary>
        /// Returns the fields in their original order, minus those whose InternalName is in
        /// fieldtoRemove. The name match is case-sensitive, and a null or empty removal list yields
        /// a copy of every field.
        /// </summary>
        public static IEnumerable<SPFieldData> GetColumnsToUpdate(List<SPFieldData> contentTypeFields, List<string> fieldtoRemove)
        {
            List<SPFieldData> spFields = new List<SPFieldData>(contentTypeFields.Count);
            if (fieldtoRemove != null && fieldtoRemove.Count > 0)
            {
                foreach(SPFieldData field in contentTypeFields)
                {
                    if (fieldtoRemove.Contains(field.InternalName) == false)
                        spFields.Add(field);
                }
            }
            else
                spFields.AddRange(contentTypeFields);
            
            return spFields;
        }

        /// <summary>
        /// Reorders the list content type's field links to follow listFields. Nothing is done for a
        /// null list or for a missing, read-only or sealed content type, since such a content type
        /// cannot be updated.
        /// </summary>
        public static void ArrangeContentTypeFieldsOrder(SPWeb spWeb, SPList spList, string contentTypeName, List<SPFieldData> listFields)
        {
            if (spList == null)
                return;

            List<string> fieldOrder = new List<string>(listFields.Count);
            SPContentType contentType = spList.ContentTypes[contentTypeName];

            if (contentType == null 
                || contentType.ReadOnly 
                || contentType.Sealed)
                return;

            try
            {
                foreach (SPFieldData fieldData in listFields)
                {
                    SPFieldLink detectlink = contentType.FieldLinks[fieldData.Id];

                    // Links that are both hidden and read-only are left out of the new order; all
                    // other fields are ordered by internal name.
                    if (detectlink != null && detectlink.Hidden && detectlink.ReadOnly)
                        continue;

                    fieldOrder.Add(fieldData.InternalName);
                }

                contentType.FieldLinks.Reorder(fieldOrder.ToArray());
                contentType.Update();
            }
            catch (Exception ex)
            {
                // Any failure in Reorder or Update is logged and leaves the previous order in
                // place.
                LogHelper.LogInfo(Strings.ProblemArrangingContentFieldOrders, spList.Title, ex);
            }
        }

        /// <summary>
        /// Sets ReadOnly and Sealed on the list's content type and saves it only when at least one
        /// value changed. A null list or an unknown content type name makes it return silently.
        /// </summary>
        public static void UpdateReadOnlyAndSealedPropertyofListContentType(SPList spList, string contentTypeName, bool isReadOnly, bool isSealed){
            
            if (spList == null) return; 
            
            try
            {                
                bool flag = false; 
                
                SPContentType contType = spList.ContentTypes[contentTypeName]; 
                
                if(contType == null) return; 

                if (contType.ReadOnly != isReadOnly)
                {
                    contType.ReadOnly = isReadOnly; 
                    flag = true; 
                }
                
                if(contType.Sealed != isSealed) {
                    contType.Sealed = isSealed; 
                    flag = true; 
                }

                // Skipping Update when nothing changed avoids a needless save of the content type.
                if (flag == true) contType.Update(); 
            }
			catch (Exception ex)
            {
                LogHelper.LogInfo(Strings.UnableToDisableReadOnlyandSealedProperties , spList.Title, contentTypeName, ex);
            }            
        }

        /// <summary>
        /// Sets an attribute on the root element of an XML string, adding it when missing. Example:
        /// "&lt;Field Hidden=\"FALSE\" /&gt;" with Hidden and "True" becomes "&lt;Field
        /// Hidden=\"True\" /&gt;".
        /// </summary>
        public static string ReplaceXmlAttributeValue(string schemaXml,string attributeName, string attributeNewValue)
        {
            XmlDocument doc;

            try
            {
                // Null input returns an empty string rather than null.
                if (schemaXml == null)
                    return string.Empty;

                doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.LoadXml(schemaXml);

                // XML without a root element is returned as parsed, with no attribute added.
                if (doc.DocumentElement == null)
                    return doc.InnerXml;

                XmlAttributeCollection attributes = doc.DocumentElement.Attributes;

                // The attribute name match is case-sensitive, so a differently cased existing
                // attribute is kept and a new attribute is appended.
                if (attributes[attributeName] != null)
                {
                    attributes[attributeName].Value = Convert.ToString(attributeNewValue);
                    return doc.InnerXml;
                }

                XmlAttribute newAttribute = doc.CreateAttribute(attributeName);
                newAttribute.Value = Convert.ToString(attributeNewValue);

                attributes.Append(newAttribute);
                
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo(Strings.ProblemReplacingXmlAttributeValue, ex);
                // Unparseable XML is returned unchanged after logging, so callers always receive
                // usable text.
                return schemaXml;
            }
            return doc.InnerXml;
        }
    }
}
