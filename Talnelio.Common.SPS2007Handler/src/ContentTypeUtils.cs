/*
 * Converts content types between live SPContentType objects and SPContentTypeData records, and
 * rebuilds recorded types on a target web. The Create methods read a collection or a single type,
 * with its fields, into records. AddContentTypeToSite goes the other way: it creates a child of
 * the recorded parent, optionally renames columns through AddMigrateAsExtraValueToField, and
 * attaches each column with AddAndValidateContentTypeColumn. That method finds or creates the site
 * column, aligns its Hidden and Required flags with the record through UpdateSiteColumnFlags,
 * links it, and sets the changed flags back with UpdateSiteColumnFlagsSchema. The list-level
 * helpers filter columns, reorder field links and sync ReadOnly and Sealed. Most failures are
 * logged through LogHelper rather than thrown, so callers can get partial results.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common;
using System.Text.RegularExpressions;
using System.Resources;

namespace Talnelio.Common.SPS2007Handler
{
    public static class ContentTypeUtils
    {
        /// <summary>
        /// Builds one record per content type. A type whose conversion throws is logged and
        /// skipped, so the result can be shorter than the collection.
        /// </summary>
        public static List<SPContentTypeData> CreateSPContentTypeDatasFromSPContentTypes(SPContentTypeCollection contentTypes)
        {
            // Presized to the collection count, which is the most the loop can add.
            List<SPContentTypeData> spContentTypeDatas = new List<SPContentTypeData>(contentTypes.Count);

            foreach (SPContentType contentType in contentTypes)
            {
                try
                {
                    spContentTypeDatas.Add(ContentTypeUtils.CreateSPContentTypeDataFromSPContentType(contentType));
                }
                catch (Exception excp)
                {
                    LogHelper.LogMessage("Unable analyze Content Type {0}. {1}", new object[] { contentType.Name, excp });
                }
            }

            return spContentTypeDatas;
        }

        /// <summary>
        /// Returns content type names in the root folder's ordering. The list is empty when the
        /// root folder is null, when the ordering has no entries, or when both lookups fail.
        /// </summary>
        public static List<string> GetContentTypeOrder(SPList list)
        {
            List<string> contentTypeNames = new List<string>();

            try
            {
                // ContentTypeOrder is tried first. If reading it throws, control moves to the
                // catch, which tries UniqueContentTypeOrder instead.
                if (list.RootFolder != null && list.RootFolder.ContentTypeOrder.Count > 0)
                {
                    foreach (SPContentType spContentType in list.RootFolder.ContentTypeOrder)
                        contentTypeNames.Add(spContentType.Name);
                }
            }
            catch
            {
                // This fallback runs only when the first attempt threw. Its own failure is logged,
                // and whatever names were already gathered are returned.
                try
                {
                    if (list.RootFolder != null && list.RootFolder.UniqueContentTypeOrder.Count > 0)
                    {
                        foreach (SPContentType spContentType in list.RootFolder.UniqueContentTypeOrder)
                            contentTypeNames.Add(spContentType.Name);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogMessage("Unable to analyze Document Library {0}. {1}", new object[] { list.Title, ex });
                }
            }

            return contentTypeNames;
        }

        /// <summary>
        /// Copies the content type's scalar properties into a new record and then converts each of
        /// its fields. A field that fails to convert is logged and left out, so the record can hold
        /// fewer fields than the type.
        /// </summary>
        public static SPContentTypeData CreateSPContentTypeDataFromSPContentType(SPContentType contentType)
        {
            // A type with no parent gets an empty ParentContentTypeId, not null.
            SPContentTypeData spContentTypeData = new SPContentTypeData()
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
                ParentContentTypeId = contentType.Parent != null ? contentType.Parent.Id.ToString() : string.Empty,
                Name = contentType.Name,
                NewDocumentControl = contentType.NewDocumentControl,
                NewFormTemplateName = contentType.NewFormTemplateName,
                NewFormUrl = contentType.NewFormUrl,
                ReadOnly = contentType.ReadOnly,
                RequireClientRenderingOnNew = contentType.RequireClientRenderingOnNew,
                SchemaXml = contentType.SchemaXml,
                Scope = contentType.Scope,
                Sealed = contentType.Sealed,
                Version = contentType.Version
            };

            foreach (SPField field in contentType.Fields)
            {
                try
                {
                    spContentTypeData.Fields.Add(DataUtils.CreateSPFieldDataFromSPField(field));
                }
                catch (Exception excp)
                {
                    LogHelper.LogMessage("Unable analyze Site Column: {0} of Content Type: {1} {2}", new object[] { field.Title, spContentTypeData.Name, excp });
                }
            }

            return spContentTypeData;
        }

        /// <summary>
        /// Creates a content type named after the record, as a child of the recorded parent, adds
        /// it to the web, and attaches every recorded column. It returns the stored instance,
        /// looked up by name. Failures after the type is constructed are logged, not thrown.
        /// </summary>
        public static SPContentType AddContentTypeToSite(SPWeb web, SPContentTypeData contentTypeData, List<RenamedSiteCol> renamedColumns)
        {
            String strContentTypeID = "";
            SPFieldCollection rootWebFields;
            SPFieldLinkCollection rootWebFieldLinks;
            // The default id stays in use when the recorded parent id can't be parsed and holds no
            // usable "00" marker.
            SPContentTypeId contentTypeId = new SPContentTypeId();

            try
            {
                // Parsing fails when the recorded parent id isn't a valid content type id. The
                // catch below then retries with a shortened id.
                contentTypeId = new SPContentTypeId(contentTypeData.ParentContentTypeId);
            }
            catch
            {
                // Cuts the id at its last "00". For example, "0x0101AB00CD" has its last "00" at
                // index 8 and becomes "0x0101AB". An index of -1 (not found) or 0 leaves the id as
                // it was.
                int docOriginalIndex = contentTypeData.ParentContentTypeId.LastIndexOf("00");

                if (docOriginalIndex > 0)
                {
                    strContentTypeID = contentTypeData.ParentContentTypeId.Substring(0, docOriginalIndex);
                    contentTypeId = new SPContentTypeId(strContentTypeID);
                }
            }

            // The parent is resolved through AvailableContentTypes, so a parent defined on the web
            // or on one of its parent webs can be used.
            SPContentType spContentType = new SPContentType(web.AvailableContentTypes[contentTypeId], web.ContentTypes, contentTypeData.Name);

            try
            {
                spContentType.Group = contentTypeData.Group;
                spContentType.Description = contentTypeData.Description;
                web.ContentTypes.Add(spContentType);
                // Fields and field links are read from the instance stored in web.ContentTypes,
                // looked up by name. AddAndValidateContentTypeColumn edits these collections
                // directly.
                rootWebFields = (web.ContentTypes[spContentType.Name]).Fields;
                rootWebFieldLinks = (web.ContentTypes[spContentType.Name]).FieldLinks;

                if (renamedColumns != null)
                {
                    if (renamedColumns.Count > 0)
                    {
                        // Renaming happens before the loop, so the loop already sees the new
                        // internal names of matching columns.
                        contentTypeData = ContentTypeUtils.AddMigrateAsExtraValueToField(contentTypeData, renamedColumns);
                    }
                }

                foreach (SPFieldData fieldData in contentTypeData.Fields)
                {
                    string internalName = fieldData.InternalName;

                    try
                    {
                        // A false result means the column couldn't be found, created or linked
                        // under its recorded internal name. The catch below handles an exception
                        // thrown outside that method.
                        if (!AddAndValidateContentTypeColumn(internalName, fieldData, spContentType, rootWebFields, rootWebFieldLinks, web))
                        {
                            LogHelper.LogMessage("Manual Migration Required: Column {0} in Content Type {1}", new object[] { internalName, spContentType.Name });

                            // Rewrites each run of two or more underscores in the internal name:
                            // the run is upper-cased and one resource string is replaced with
                            // another inside it. The rewritten name is then tried once more. The
                            // result of that second attempt is not checked.
                            internalName = Regex.Replace(internalName, @"[_]{2,}", match => match.Groups[0].Value.ToUpper().Replace(ResourceStrings.wd(27416), ResourceStrings.wd(27419)));
                            AddAndValidateContentTypeColumn(internalName, fieldData, spContentType, rootWebFields, rootWebFieldLinks, web);
                        }
                    }
                    catch (Exception excp)
                    {
                        LogHelper.LogMessage("Unable to add the Site Column {0} to Content Type {1}. {2}", new object[] { fieldData.Title, spContentType.Name, excp });
                    }
                }

                // Saves the linked columns before ReadOnly and Sealed are applied. The type is
                // then fetched again so that those two flags are set on the stored instance.
                web.ContentTypes[spContentType.Name].Update();
                spContentType = web.ContentTypes[spContentType.Name];
                spContentType.ReadOnly = contentTypeData.ReadOnly;
                spContentType.Sealed = contentTypeData.Sealed;
                spContentType.Update();
            }
            catch (Exception excp)
            {
                LogHelper.LogMessage("Unable to add the Content Type {0}. {1}", new object[] { spContentType.Name, excp });
            }

            return web.ContentTypes[spContentType.Name];
        }

        /// <summary>
        /// Links one site column to the content type and returns true on success. It first looks
        /// for the column on this web and then on each parent web, and creates it on this web when
        /// none of them has it. Any exception is logged and gives false, so the caller can retry
        /// with another name.
        /// </summary>
        private static bool AddAndValidateContentTypeColumn(string fieldInternalName, SPFieldData fieldData, SPContentType contentType, SPFieldCollection rootWebFields, SPFieldLinkCollection rootWebFieldLinks, SPWeb web)
        {
            XmlDocument xmlDocument = null;

            try
            {
                // rootWeb ends up as the web where the column was found, or as this web when the
                // column was missing everywhere or had to be created.
                SPWeb rootWeb = web;
                SPField column;
                SPFieldLink spFieldLink;
                bool isPreRequireValue = false;
                bool isPreHiddenValue = false;

                try
                {
                    SPField field = null;

                    // Walks up the hierarchy through ParentWeb, stopping at the first web whose
                    // Fields contain the internal name. ParentWeb being null ends the search.
                    while (rootWeb != null)
                    {
                        if (rootWeb.Fields.ContainsField(fieldInternalName))
                        {
                            field = rootWeb.Fields.GetFieldByInternalName(fieldInternalName);
                            break;
                        }

                        rootWeb = rootWeb.ParentWeb;
                    }

                    if (field == null)
                    {
                        if (!web.Fields.ContainsField(fieldInternalName))
                        {
                            // The check always passes here because xmlDocument starts as null.
                            if (xmlDocument == null)
                                xmlDocument = new XmlDocument();

                            // With no resolver, LoadXml doesn't fetch external DTDs or entities
                            // named in the schema.
                            xmlDocument.XmlResolver = null;
                            xmlDocument.LoadXml(fieldData.SchemaXml);

                            if (xmlDocument.DocumentElement != null)
                            {
                                // A Hidden attribute is dropped before the column is created, so
                                // the new column takes the default visibility.
                                // UpdateSiteColumnFlags then compares that state with the recorded
                                // value.
                                if (!string.IsNullOrEmpty(xmlDocument.DocumentElement.GetAttribute("Hidden")))
                                    xmlDocument.DocumentElement.RemoveAttribute("Hidden");
                            }

                            web.Fields.AddFieldAsXml(xmlDocument.InnerXml);
                        }

                        rootWeb = web;
                    }

                    SPField fieldByInternalName = rootWeb.Fields.GetFieldByInternalName(fieldInternalName);
                    // Makes the column's Hidden and Required flags match the record. The out flags
                    // say which ones changed, so they can be set back after linking.
                    column = ContentTypeUtils.UpdateSiteColumnFlags(fieldByInternalName, fieldData, out isPreHiddenValue, out isPreRequireValue);
                }
                catch (Exception excp)
                {
                    LogHelper.LogMessage("Unable to add the Site Column {0}. {1}", new object[] { fieldInternalName, excp });
                    return false;
                }

                // A link already present for this column is deleted so it can be added again. The
                // link is found by internal name first, and otherwise by the id of the field whose
                // title matches the record.
                if (rootWebFields.ContainsField(fieldInternalName))
                {
                    if (rootWebFieldLinks[fieldInternalName] != null)
                        rootWebFieldLinks.Delete(fieldInternalName);
                    else if (rootWebFieldLinks[rootWebFields[fieldData.Title].Id] != null)
                        rootWebFieldLinks.Delete(rootWebFieldLinks[rootWebFields[fieldData.Title].Id].Name);
                }

                // No link is added if a link already exists under the internal name or under the
                // column's title.
                if (rootWebFieldLinks[fieldInternalName] == null && rootWebFieldLinks[column.Title] == null && contentType != null)
                {
                    spFieldLink = new SPFieldLink(column);

                    // An empty recorded title keeps the column's own display name on the link.
                    if (!fieldData.Title.Equals(string.Empty))
                        spFieldLink.DisplayName = fieldData.Title;

                    rootWebFieldLinks.Add(spFieldLink);
                }

                // Sets back only the flags that UpdateSiteColumnFlags changed, leaving the site
                // column as it was before linking.
                if (rootWeb.Fields.ContainsField(fieldInternalName) && (isPreHiddenValue || isPreRequireValue))
                    ContentTypeUtils.UpdateSiteColumnFlagsSchema(column, fieldData, isPreHiddenValue, isPreRequireValue);
            }
            catch (Exception excp)
            {
                LogHelper.LogMessage("Unable to add the Site Column {0} to the Content Type {1}. {2}", new object[] { fieldInternalName, contentType.Name, excp });
                return false;
            }

            LogHelper.LogMessage("Site Column {0} added to Content Type {1}.", new object[] { fieldInternalName, contentType.Name });
            return true;
        }

        /// <summary>
        /// Sets Hidden and Required on the field to the recorded values, both on the object and in
        /// its SchemaXml. Each out flag is true only when that value differed. On an exception the
        /// same field is returned, and the out flags keep whatever had been set before the failure.
        /// </summary>
        private static SPField UpdateSiteColumnFlags(SPField outHiddenFlag, SPFieldData fieldData, out bool isPreHiddenValue, out bool isPreRequireValue)
        {
            isPreHiddenValue = isPreRequireValue = false;
            SPField column;

            try
            {
                if (outHiddenFlag.Hidden != fieldData.Hidden)
                {
                    isPreHiddenValue = true;
                    outHiddenFlag.Hidden = fieldData.Hidden;
                    // Convert.ToString on a bool yields "True" or "False", which is written into
                    // the schema attribute.
                    outHiddenFlag.SchemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(outHiddenFlag.SchemaXml, "Hidden", Convert.ToString(fieldData.Hidden));
                }

                if (outHiddenFlag.Required != fieldData.Required)
                {
                    isPreRequireValue = true;
                    outHiddenFlag.Required = fieldData.Required;
                    outHiddenFlag.SchemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(outHiddenFlag.SchemaXml, "Required", Convert.ToString(fieldData.Required));
                }

                column = outHiddenFlag;
            }
            catch (Exception excp)
            {
                LogHelper.LogMessage("Unable to update the flags (Required/Hidden) of Site Column {0}. {1}", new object[] { fieldData.Title, excp });
                column = outHiddenFlag;
            }

            return column;
        }

        /// <summary>
        /// Writes the opposite of the recorded value, which is the value the column had before. For
        /// example, if the column had Hidden false and the record says true, UpdateSiteColumnFlags
        /// set it to true and reported a change, and this method sets it back to !true, which is
        /// false.
        /// </summary>
        private static void UpdateSiteColumnFlagsSchema(SPField column, SPFieldData fieldData, bool isPreHiddenValue, bool isPreRequireValue)
        {
            try
            {
                if (isPreHiddenValue)
                {
                    column.Hidden = !fieldData.Hidden;
                    column.SchemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(column.SchemaXml, "Hidden", Convert.ToString(!fieldData.Hidden));
                }

                if (isPreRequireValue)
                {
                    column.Required = !fieldData.Required;
                    column.SchemaXml = ContentTypeUtils.ReplaceXmlAttributeValue(column.SchemaXml, "Required", Convert.ToString(!fieldData.Required));
                }
            }
            catch (Exception excp)
            {
                LogHelper.LogMessage("Unable to analyze the flags (Required/Hidden) of Site Column {0}. {1}", new object[] { fieldData.Title, excp });
            }
        }

        /// <summary>
        /// For each field whose internal name and type match a renamed-column entry, writes the new
        /// name into the schema's MigrationName attribute, into StaticName and Name when they are
        /// present, and into InternalName. The same record is returned with those fields changed.
        /// </summary>
        private static SPContentTypeData AddMigrateAsExtraValueToField(SPContentTypeData spContentTypeData, ICollection<RenamedSiteCol> renamedColumns)
        {
            int index = -1;
            SPFieldData spFieldData = null;

            try
            {
                foreach (SPFieldData field in spContentTypeData.Fields)
                {
                    foreach (RenamedSiteCol renamedColumn in renamedColumns)
                    {
                        // Both the old name and the data type must match. A name match with a
                        // different type is skipped, and the search moves on to the next renamed
                        // entry.
                        if (renamedColumn.OldName.Equals(field.InternalName))
                        {
                            if (!renamedColumn.DataType.Equals(field.TypeAsString))
                                continue;

                            try
                            {
                                XmlDocument xmlDocument = new XmlDocument();
                                xmlDocument.XmlResolver = null;
                                // IndexOf finds this same field object, so the edits below change
                                // the list element in place. Only the element's properties change,
                                // never the list itself, so the foreach over Fields can keep
                                // going.
                                index = spContentTypeData.Fields.IndexOf(field);
                                spFieldData = spContentTypeData.Fields[index];
                                xmlDocument.LoadXml(spFieldData.SchemaXml);

                                if (xmlDocument.DocumentElement != null)
                                {
                                    xmlDocument.DocumentElement.Attributes["MigrationName"].Value = renamedColumn.NewName;

                                    if (xmlDocument.DocumentElement.Attributes["StaticName"] != null)
                                        xmlDocument.DocumentElement.Attributes["StaticName"].Value = renamedColumn.NewName;

                                    if (xmlDocument.DocumentElement.Attributes["Name"] != null)
                                        xmlDocument.DocumentElement.Attributes["Name"].Value = renamedColumn.NewName;
                                }

                                spFieldData.InternalName = renamedColumn.NewName;
                                spFieldData.SchemaXml = xmlDocument.InnerXml;
                                // Only the first matching renamed entry is applied to each field.
                                break;
                            }
                            catch (Exception excp)
                            {
                                LogHelper.LogMessage("Unable to analyze MigrateAs property of Site Column {0} of Content Type {1}. {2}", new object[] { field.Title, spContentTypeData.Name, excp });
                            }
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                LogHelper.LogMessage(ResourceStrings.wd(27626), new object[] { spContentTypeData.Name, excp });
            }

            return spContentTypeData;
        }

        /// <summary>
        /// Returns the fields whose internal names are not in the removal list, keeping their
        /// order. For example, fields A, B, C with removal list [B] give A, C. A null or empty
        /// removal list returns a copy of all fields. Names are compared with exact string
        /// equality.
        /// </summary>
        public static IEnumerable<SPFieldData> GetColumnsToUpdate(List<SPFieldData> contentTypeFields, List<string> fieldtoRemove)
        {
            List<SPFieldData> spFieldDatas = new List<SPFieldData>(contentTypeFields.Count);

            if (fieldtoRemove != null && fieldtoRemove.Count > 0)
            {
                foreach (SPFieldData contentTypeField in contentTypeFields)
                {
                    if (!fieldtoRemove.Contains(contentTypeField.InternalName))
                        spFieldDatas.Add(contentTypeField);
                }
            }
            else
                spFieldDatas.AddRange(contentTypeFields);

            return spFieldDatas;
        }

        /// <summary>
        /// Reorders the list content type's field links to follow listFields, by internal name.
        /// Nothing is done when the list or the type is missing, or when the type is read-only or
        /// sealed.
        /// </summary>
        public static void ArrangeContentTypeFieldsOrder(SPWeb spWeb, SPList spList, string contentTypeName, List<SPFieldData> listFields)
        {
            if (spList == null)
                return;

            List<string> listFieldOrdering = new List<string>(listFields.Count);
            SPContentType contentType = spList.ContentTypes[contentTypeName];

            if (contentType == null || contentType.ReadOnly || contentType.Sealed)
                return;

            try
            {
                foreach (SPFieldData field in listFields)
                {
                    // A field with no link in this type gives a null link. Such a field is still
                    // included in the ordering.
                    SPFieldLink spFieldLink = contentType.FieldLinks[field.Id];

                    // Only links that are both hidden and read-only are left out of the ordering.
                    if (spFieldLink != null && spFieldLink.Hidden && spFieldLink.ReadOnly)
                        continue;

                    listFieldOrdering.Add(field.InternalName);
                }

                contentType.FieldLinks.Reorder(listFieldOrdering.ToArray());
                contentType.Update();
            }
            catch (Exception excp)
            {
                LogHelper.LogMessage("Unable to set the Content Type's {0} fields ordering. {1}", new object[] { spList.Title, excp });
            }
        }

        /// <summary>
        /// Sets ReadOnly and Sealed on the list's content type and calls Update only when at least
        /// one value actually changed.
        /// </summary>
        public static void UpdateReadOnlyAndSealedPropertyofListContentType(SPList spList, string contentTypeName, bool isReadOnly, bool isSealed)
        {
            if (spList == null)
                return;

            try
            {
                bool isUpdateCollectionRequired = false;
                SPContentType contentType = spList.ContentTypes[contentTypeName];

                if (contentType == null)
                    return;

                if (contentType.ReadOnly != isReadOnly)
                {
                    contentType.ReadOnly = isReadOnly;
                    isUpdateCollectionRequired = true;
                }

                if (contentType.Sealed != isSealed)
                {
                    contentType.Sealed = isSealed;
                    isUpdateCollectionRequired = true;
                }

                if (isUpdateCollectionRequired)
                    contentType.Update();
            }
            catch (Exception excp)
            {
                LogHelper.LogMessage("Unable to update the read-only/sealed properties of the Content Type {1} in the list {0}. {2}", new object[] { spList.Title, contentTypeName, excp });
            }
        }

        /// <summary>
        /// Sets an attribute on the root element of a schema XML string, or appends the attribute
        /// when the root element doesn't have it. Null input returns an empty string. Input that
        /// fails to parse is logged and returned unchanged.
        /// </summary>
        public static string ReplaceXmlAttributeValue(string schemaXml, string attributeName, string attributeNewValue)
        {
            string updatedSchemaXml;
            try
            {
                if (schemaXml == null)
                    return string.Empty;

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(schemaXml);

                if (xmlDocument.DocumentElement != null)
                {
                    var node = xmlDocument.DocumentElement.Attributes;
                    if (node[attributeName] != null)
                    {
                        node[attributeName].Value = Convert.ToString(attributeNewValue);
                    }
                    else
                    {
                        // A missing attribute is created and appended as the root element's last
                        // attribute. For example, Hidden with "True" on a root element that has
                        // only Name produces a root element with Name followed by Hidden="True".
                        XmlAttribute attributeForMigration = xmlDocument.CreateAttribute(attributeName);
                        attributeForMigration.Value = Convert.ToString(attributeNewValue);
                        node.Append(attributeForMigration);
                    }
                }

                updatedSchemaXml = xmlDocument.InnerXml;
            }
            catch (Exception excp)
            {
                LogHelper.LogMessage("Unable to update the Schema property of Site Column {0}", new object[] { excp });
                updatedSchemaXml = schemaXml;
            }

            return updatedSchemaXml;
        }

    }
}
