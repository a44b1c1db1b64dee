/*
 * Converts SharePoint content types into SPContentTypeData records, and rebuilds content types and
 * their columns on a target web from such records. AddContentTypeToSite resolves the parent id,
 * creates and adds the content type, and can first rewrite renamed columns through
 * UpdateSPFieldSchemaName. It then links each column through AddFieldToContentType and retries
 * once with a normalized internal name when that returns false. AddFieldToContentType finds or
 * creates the site column, applies the record's hidden and required values with
 * ApplyFieldDataProperties, handles the field link, and then has RestoreFieldProperties revert
 * those values. Most failures are logged through LogHelper and swallowed rather than thrown.
 */
using Microsoft.SharePoint;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using System.Xml;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler
{
    public static class ContentTypeUtils
    {
        /// <summary>
        /// Each content type is converted on its own, and one that throws is logged with its name
        /// and skipped. The result can therefore hold fewer entries than contentTypes.Count, which
        /// only presets the list capacity.
        /// </summary>
        public static List<SPContentTypeData> CreateSPContentTypeDatasFromSPContentTypes(SPContentTypeCollection contentTypes)
        {
            List<SPContentTypeData> contentTypeDatas = new List<SPContentTypeData>(contentTypes.Count);

            foreach (SPContentType binding in contentTypes)
            {
                try
                {
                    contentTypeDatas.Add(CreateSPContentTypeDataFromSPContentType(binding));
                }
                catch (Exception exc)
                {
                    // log
                    LogHelper.LogInfo(Logs.InfoSvcContentTypes_CreateFromSPContentTypes_FAILED, new object[] { binding.Name, exc });
                }
            }

            return contentTypeDatas;
        }
        /// <summary>
        /// Returns the names in the list root folder's content type order. The list is empty when
        /// there is no root folder, no order entries or no collection could be read. If reading
        /// ContentTypeOrder throws, UniqueContentTypeOrder is read instead, and a failure there is
        /// logged with the list title.
        /// </summary>
        public static List<string> GetContentTypeOrder(SPList list)
        {
            List<string> ctOrder = new List<string>();

            try
            {
                if (list.RootFolder != null)
                {
                    if (list.RootFolder.ContentTypeOrder.Count > 0)
                    {
                        foreach (SPContentType item in list.RootFolder.ContentTypeOrder)
                        {
                            ctOrder.Add(item.Name);
                        }
                    }
                }
            }
            catch
            {
                //try using unique content type order collection
                try
                {
                    if (list.RootFolder != null)
                    {
                        if (list.RootFolder.UniqueContentTypeOrder.Count > 0)
                        {
                            foreach (SPContentType item in list.RootFolder.UniqueContentTypeOrder)
                            {
                                ctOrder.Add(item.Name);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogHelper.LogInfo(Logs.InfoSvcContentTypes_GetContentTypeOrder_FAILED, new object[] { list.Title, exc });
                }
            }

            return ctOrder;
        }

        /// <summary>
        /// Copies the scalar properties of a content type into a new record, storing ids as
        /// strings. A type without a parent gets an empty ParentContentTypeId.
        /// </summary>
        public static SPContentTypeData CreateSPContentTypeDataFromSPContentType(SPContentType contentType)
        {
            // get base attributes
            SPContentTypeData contentTypeData = new SPContentTypeData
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

            // create field refs
            foreach (SPField field in contentType.Fields)
            {
                // A field that fails to convert is logged with the field and content type names
                // and left out, while the remaining fields are still copied.
                try
                {
                    contentTypeData.Fields.Add(DataUtils.CreateSPFieldDataFromSPField(field));
                }
                catch (Exception exc)
                {
                    // log
                    LogHelper.LogInfo(Logs.InfoSvcContentTypes_CreateFieldDataFromSPField_FAILED, new object[] { field.Title, contentTypeData.Name, exc });
                }
            }

            // done
            return contentTypeData;
        }
        /// <summary>
        /// Recreates a content type on web from its record and returns the copy that
        /// web.ContentTypes holds under the record's name. When renamed columns are given, they
        /// rewrite the record's fields before any field is linked.
        /// </summary>
        public static SPContentType AddContentTypeToSite(SPWeb web, SPContentTypeData contentTypeData, List<RenamedSiteCol> renamedColumns)
        {
            SPContentTypeId parentContentTypeId = default(SPContentTypeId);

            try
            {
                parentContentTypeId = new SPContentTypeId(
                    contentTypeData.ParentContentTypeId);
            }
            catch
            {
                // When the stored parent id does not parse, it is cut back to the text before its
                // last "00" and parsed again. For example "0x010100AB12" has its last "00" at
                // index 6, which gives the parent "0x0101". When "00" is absent or only at index
                // 0, parentContentTypeId keeps its default value.
                int index = contentTypeData.ParentContentTypeId.LastIndexOf(@"00");

                if (index > 0)
                {
                    string parentContentTypeIdString = contentTypeData.ParentContentTypeId.Substring(0, index);
                    parentContentTypeId = new SPContentTypeId(parentContentTypeIdString);
                }
            }

            // The parent is looked up among the web's available content types, which include those
            // of parent webs. The new type joins web.ContentTypes only through the Add call below.
            SPContentType contentType = new SPContentType(web.AvailableContentTypes[parentContentTypeId], web.ContentTypes, contentTypeData.Name);

            try
            {
                contentType.Group = contentTypeData.Group;
                contentType.Description = contentTypeData.Description;
                web.ContentTypes.Add(contentType);

                if (renamedColumns != null)
                {
                    if (renamedColumns.Count > 0)
                    {
                        contentTypeData = UpdateSPFieldSchemaName(contentTypeData, renamedColumns);
                    }
                }

                // The field links and fields come from the copy just stored in web.ContentTypes,
                // looked up by name. These same two collections are passed to every
                // AddFieldToContentType call.
                SPFieldLinkCollection webCTToPublishFieldLinks = web.ContentTypes[contentType.Name].FieldLinks;
                SPFieldCollection ctCollection = web.ContentTypes[contentType.Name].Fields;

                foreach (SPFieldData fieldData in contentTypeData.Fields)
                {
                    string internalName = fieldData.InternalName;

                    try
                    {
                        // False means the column could not be found, created, adjusted or linked
                        // under its internal name. The name is then normalized and tried once
                        // more, and the result of that second try is not checked.
                        if (AddFieldToContentType(internalName, fieldData, contentType, ctCollection, webCTToPublishFieldLinks, web) == false)
                        {
                            LogHelper.LogInfo(Logs.InfoSvcContentTypes_ReplaceContentName_SEARCH_REGEX, new object[] { internalName, contentType.Name });
                            // Each run of word characters (letters, digits, underscores),
                            // optionally followed by ";#", is upper-cased, and every "_X003B_" in
                            // it becomes "x003B". For example "my_x003b_col" becomes
                            // "MY_X003B_COL" and then "MYx003BCOL".
                            internalName = Regex.Replace(internalName, @"(\w+\;#)|(\w+\b)", match => match.Groups[0].Value.ToUpper().Replace(@"_X003B_", "x003B"));
                            AddFieldToContentType(internalName, fieldData, contentType, ctCollection, webCTToPublishFieldLinks, web);
                        }
                    }
                    catch (Exception exc)
                    {
                        // An exception for one column is logged with its title and content type
                        // name, and the loop moves on to the next column.
                        LogHelper.LogInfo(Logs.InfoSvcContentTypes_AddContentTypeToSite_ADD_COLUMNS_FAILED, new object[] { fieldData.Title, contentType.Name, exc });
                    }
                }

                // The link changes are saved first. The type is then fetched again, so ReadOnly
                // and Sealed are set on the stored copy only after all columns are in place, and a
                // second Update saves them.
                web.ContentTypes[contentType.Name].Update();
                contentType = web.ContentTypes[contentType.Name];
                contentType.ReadOnly = contentTypeData.ReadOnly;
                contentType.Sealed = contentTypeData.Sealed;

                contentType.Update();
            }
            catch (Exception exc)
            {
                // Any failure in this block is logged, and the method still returns whatever
                // web.ContentTypes holds under the name.
                LogHelper.LogInfo(Logs.InfoSvcContentTypes_AddContentTypeToSite_FAILED, new object[] { contentType.Name, exc });
            }

            return web.ContentTypes[contentType.Name];
        }

    /// <summary>
    /// Adds a column to the content type, creating the site column first when it does not exist.
    /// </summary>
    /// <param name="internalName">
    /// The internal name of the column.
    /// </param>
    /// <param name="spFieldData">
    /// The column data.
    /// </param>
    /// <param name="spContentType">
    /// The content type.
    /// </param>
    /// <param name="spContentTypeFields">
    /// The fields of the content type.
    /// </param>
    /// <param name="spFieldLinkCollection">
    /// The field links of the content type.
    /// </param>
    /// <param name="spWeb">
    /// The web.
    /// </param>
    /// <returns>true if the column was added; otherwise false.</returns>
    private static bool AddFieldToContentType(string internalName, SPFieldData spFieldData, SPContentType spContentType, SPFieldCollection spContentTypeFields, SPFieldLinkCollection spFieldLinkCollection, SPWeb spWeb)
    {
        SPFieldLink fieldLink = null;
        bool hiddenChanged;
        bool requiredChanged;

      try
      {
          SPWeb currentWeb = spWeb;
          SPField field = null;

          try
          {
              // Walks from spWeb up through ParentWeb until it finds a web whose Fields contain
              // the internal name. currentWeb then points at the web that owns the site column.
              while (currentWeb != null)
              {
                  if (currentWeb.Fields.ContainsField(internalName))
                  {
                      field = currentWeb.Fields.GetFieldByInternalName(internalName);
                      break;
                  }

                  currentWeb = currentWeb.ParentWeb;
              }

              // When no web in the chain has the column, the loop has left currentWeb null. The
              // column is then created on spWeb from the record's schema, and currentWeb is reset
              // to spWeb for the lookups below.
              if (field == null)
              {
                  if (!spWeb.Fields.ContainsField(internalName))
                  {
                      XmlDocument document = new XmlDocument { XmlResolver = null };
                      document.LoadXml(spFieldData.SchemaXml);

                      if (document.DocumentElement != null)
                      {
                          // A non-empty Hidden attribute is removed, so the site column is created
                          // without it. The record's hidden value is applied afterwards by
                          // ApplyFieldDataProperties.
                          if (!string.IsNullOrEmpty(document.DocumentElement.GetAttribute("Hidden")))
                          {
                              document.DocumentElement.RemoveAttribute("Hidden");
                          }
                      }

                      spWeb.Fields.AddFieldAsXml(document.InnerXml);
                  }

                  currentWeb = spWeb;
              }

              // The site column is read again from its owning web and given the record's Hidden
              // and Required values. The out flags record which of the two differed so they can be
              // set back later.
              field = ApplyFieldDataProperties(currentWeb.Fields.GetFieldByInternalName(internalName), spFieldData, out hiddenChanged, out requiredChanged);
          }
          catch (Exception exception)
          {
              // A failure to find, create or adjust the site column returns false, which makes
              // AddContentTypeToSite retry with a normalized name.
              LogHelper.LogInfo(Logs.InfoSvcContentTypes_AddContentTypeToSite_ADD_COLUMN_FAILED, new object[] { internalName, exception });
              return false;
          }

          // When the content type already has this column, its existing link is deleted so a fresh
          // one can be added below. That link is found either by internal name or through the id
          // of the content type field whose title matches the record's title.
          if (spContentTypeFields.ContainsField(internalName))
          {
              if (spFieldLinkCollection[internalName] != null)
              {
                  spFieldLinkCollection.Delete(internalName);
              }
              else if (spFieldLinkCollection[spContentTypeFields[spFieldData.Title].Id] != null)
              {
                  spFieldLinkCollection.Delete(spFieldLinkCollection[spContentTypeFields[spFieldData.Title].Id].Name);
              }
          }
          // A link is added only when none exists under the internal name or under the site
          // column's title. Its display name takes the record's title unless that title is empty.
          if (spFieldLinkCollection[internalName] == null)
          {
              if (spFieldLinkCollection[field.Title] == null)
              {
                  if (spContentType != null)
                  {
                      fieldLink = new SPFieldLink(field);

                      if (!spFieldData.Title.Equals(string.Empty))
                      {
                          fieldLink.DisplayName = spFieldData.Title;
                      }
                      spFieldLinkCollection.Add(fieldLink);
                  }
              }
          }
          // The Hidden or Required values that ApplyFieldDataProperties changed on the site column
          // are set back once the link is handled, so the change lasts only while the link is
          // added.
          if (currentWeb.Fields.ContainsField(internalName))
          {
              if (hiddenChanged || requiredChanged)
              {
                  RestoreFieldProperties(field, spFieldData, hiddenChanged, requiredChanged);
              }
          }
      }
      catch (Exception exc)
      {
          // Any other failure, including one in link handling, is logged with the content type
          // name and also returns false.
          LogHelper.LogInfo(Logs.InfoSvcContentTypes_AddFieldToContentType_FAILED, new object[] { internalName, spContentType.Name, exc });
          return false;
      }

      LogHelper.LogInfo(Logs.InfoSvcContentTypes_AddContentTypeToSite_ADD_COLUMN, new object[] { internalName, spContentType.Name });
      return true;
    }

        /// <summary>
        /// Applies the hidden and required settings of the column data to the field.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="fieldData">The column data.</param>
        /// <param name="hiddenChanged">Set when the hidden setting was changed.</param>
        /// <param name="requiredChanged">Set when the required setting was changed.</param>
        /// <returns>The field.</returns>
        private static SPField ApplyFieldDataProperties(SPField field, SPFieldData fieldData, out bool hiddenChanged, out bool requiredChanged)
        {
            // Both flags start false and stay false when nothing differs or when the comparison
            // throws, so the caller always gets assigned values.
            bool changed = false;
            requiredChanged = false;
            hiddenChanged = changed;

            try
            {
                // Each differing value is set both on the property and as an attribute in
                // SchemaXml via ReplaceXmlAttributeValue, written as "True" or "False" by
                // Convert.ToString.
                if ((field.Hidden != fieldData.Hidden) || (field.Required != fieldData.Required))
                {
                    if (field.Hidden != fieldData.Hidden)
                    {
                        hiddenChanged = true;
                        field.Hidden = fieldData.Hidden;
                        field.SchemaXml = ReplaceXmlAttributeValue(field.SchemaXml, "Hidden", Convert.ToString(fieldData.Hidden));
                    }
                    if (field.Required != fieldData.Required)
                    {
                        requiredChanged = true;
                        field.Required = fieldData.Required;
                        field.SchemaXml = ReplaceXmlAttributeValue(field.SchemaXml, "Required", Convert.ToString(fieldData.Required));
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception is logged with the record's title, and the field is still returned.
                // The flags then show only the changes made before the failure.
                LogHelper.LogInfo(Logs.InfoSvcContentTypes_UpdateSPField_ASSING_PROPS, new object[] { fieldData.Title, exception });
            }
            return field;
        }

        /// <summary>
        /// Sets the changed hidden and required settings of the field back to the opposite of the column data.
        /// </summary>
        /// <param name="field">
        /// The field.
        /// </param>
        /// <param name="fieldData">
        /// The column data.
        /// </param>
        /// <param name="hiddenChanged">
        /// Whether the hidden setting was changed.
        /// </param>
        /// <param name="requiredChanged">
        /// Whether the required setting was changed.
        /// </param>
        private static void RestoreFieldProperties(SPField field, SPFieldData fieldData, bool hiddenChanged, bool requiredChanged)
        {
            try
            {
                // A set flag means the field's value differed from the record's before
                // ApplyFieldDataProperties ran, so the negation of the record's value is the
                // field's earlier value. For example, a record with Hidden true and a field that
                // was not hidden sets Hidden back to false. Both the property and the SchemaXml
                // attribute are written.
                if (hiddenChanged)
                {
                    field.Hidden = !fieldData.Hidden;
                    field.SchemaXml = ReplaceXmlAttributeValue(field.SchemaXml, "Hidden", Convert.ToString(!fieldData.Hidden));
                }
                if (requiredChanged)
                {
                    field.Required = !fieldData.Required;
                    field.SchemaXml = ReplaceXmlAttributeValue(field.SchemaXml, "Required", Convert.ToString(!fieldData.Required));
                }
            }
            catch (Exception exception)
            {
                // A failure is logged with the record's title and not rethrown.
                LogHelper.LogInfo(Logs.InfoSvcContentTypes_UpdateSPField_CLASS_PROPS, new object[] { fieldData.Title, exception });
            }
        }
    /// <summary>
    /// Rewrites in place each field of the record whose internal name matches a renamed column's
    /// OldName and whose TypeAsString matches its DataType. It then returns the same record
    /// instance.
    /// </summary>
    private static SPContentTypeData UpdateSPFieldSchemaName(SPContentTypeData contentTypeData, ICollection<RenamedSiteCol> renamedColumns)
    {
        SPFieldData columnInError;
        int columnErrorIndex;

      try
      {
        foreach (SPFieldData errorColumn in contentTypeData.Fields)
        {
            using (IEnumerator<RenamedSiteCol> enumerator = renamedColumns.GetEnumerator())
            {
                while (true)
                {
                    // The enumerator is advanced by hand. The loop ends when the renamed columns
                    // run out, or right after the first match rewrites the field.
                    if (!enumerator.MoveNext())
                    {
                        break;
                    }
                    RenamedSiteCol renamedColumn = enumerator.Current;
                    if (renamedColumn.OldName.Equals(errorColumn.InternalName))
                    {
                        if (renamedColumn.DataType.Equals(errorColumn.TypeAsString))
                        {
                            try
                            {
                                XmlDocument document = new XmlDocument { XmlResolver = null };
                                columnErrorIndex = contentTypeData.Fields.IndexOf(errorColumn);
                                columnInError = contentTypeData.Fields[columnErrorIndex];
                                document.LoadXml(columnInError.SchemaXml);
                                if (document.DocumentElement != null)
                                {
                                    // SourceID is always overwritten, while SourceId and List are
                                    // rewritten only when present, and all three take the new
                                    // name. The field's internal name and schema are then replaced
                                    // to match.
                                    document.DocumentElement.Attributes["SourceID"].Value = renamedColumn.NewName;
                                    if (document.DocumentElement.Attributes["SourceId"] != null)
                                    {
                                        document.DocumentElement.Attributes["SourceId"].Value = renamedColumn.NewName;
                                    }
                                    if (document.DocumentElement.Attributes["List"] != null)
                                    {
                                        document.DocumentElement.Attributes["List"].Value = renamedColumn.NewName;
                                    }
                                }
                                columnInError.InternalName = renamedColumn.NewName;
                                columnInError.SchemaXml = document.InnerXml;
                                break;
                            }
                            catch (Exception exception)
                            {
                                // A failure for one match is logged, and the search goes on with
                                // the remaining renamed columns for the same field.
                                LogHelper.LogInfo(Logs.InfoSvcContentTypes_UpdateSchemaInfoForRenamedColumns, new object[] { errorColumn.Title, contentTypeData.Name, exception });
                            }
                        }
                    }
                }
            }
        }
      }
      catch (Exception exc)
      {
          // A failure outside that inner block is logged, and the record is returned with whatever
          // fields were already rewritten.
          LogHelper.LogInfo(Logs.InfoSvcContentTypes_UpdateSchemaInfoForRenamedColumns, new object[] { contentTypeData.Name, exc });
      }
      return contentTypeData;
    }

    /// <summary>
    /// Returns a new list of the fields minus those whose internal name appears in fieldtoRemove,
    /// using exact, case-sensitive string equality. A null or empty removal list yields a copy of
    /// all fields in their original order.
    /// </summary>
    public static IEnumerable<SPFieldData> GetColumnsToUpdate(List<SPFieldData> contentTypeFields, List<string> fieldtoRemove)
    {
        List<SPFieldData> ctColumnToUpdate = new List<SPFieldData>(contentTypeFields.Count);

        if ((fieldtoRemove != null) && (fieldtoRemove.Count > 0))
        {
            foreach (SPFieldData fielddata in contentTypeFields)
            {
                if (!fieldtoRemove.Contains(fielddata.InternalName))
                {
                    ctColumnToUpdate.Add(fielddata);
                }
            }
        }
        else
        {
            ctColumnToUpdate.AddRange(contentTypeFields);
        }

        return ctColumnToUpdate;
    }

    /// <summary>
    /// Reorders a list content type's field links to follow listFields by internal name. Nothing
    /// happens when the list or content type is missing, or when the type is read-only or sealed.
    /// </summary>
    public static void ArrangeContentTypeFieldsOrder(SPWeb spWeb, SPList spList, string contentTypeName, List<SPFieldData> listFields)
    {
        if (spList == null)
            return;

        List<string> ctToPublishColumnsInternalName = new List<string>(listFields.Count);
        SPContentType contentType = spList.ContentTypes[contentTypeName];
        if (contentType == null || contentType.ReadOnly || contentType.Sealed)
            return;

        try
        {
            foreach (SPFieldData fieldData in listFields)
            {
                SPFieldLink fieldLink = contentType.FieldLinks[fieldData.Id];
                // A field whose existing link is both hidden and read-only is left out of the
                // order. Fields without any link are still included by internal name.
                if (fieldLink != null && fieldLink.Hidden && fieldLink.ReadOnly)
                    continue;

                ctToPublishColumnsInternalName.Add(fieldData.InternalName);
            }

            // Reorder receives the names in listFields order and Update saves them; a failure is
            // logged with the list title.
            contentType.FieldLinks.Reorder(ctToPublishColumnsInternalName.ToArray());
            contentType.Update();
        }
        catch (Exception exc)
        {
            LogHelper.LogInfo(Logs.InfoSvcContentTypes_ReorderContentTypeFields_FAILED, new object[] { spList.Title, exc });
        }
    }

    /// <summary>
    /// Sets ReadOnly and Sealed on a list content type found by name. Update is called only when at
    /// least one of the two actually changes, and a failure is logged with the list title and type
    /// name.
    /// </summary>
    public static void UpdateReadOnlyAndSealedPropertyofListContentType(SPList spList, string contentTypeName, bool isReadOnly, bool isSealed)
    {
        if (spList == null)
            return;

        try
        {
            bool update = false;
            SPContentType contentType = spList.ContentTypes[contentTypeName];
            if (contentType == null)
                return;

            if (contentType.ReadOnly != isReadOnly)
            {
                contentType.ReadOnly = isReadOnly;
                update = true;
            }

            if (contentType.Sealed != isSealed)
            {
                contentType.Sealed = isSealed;
                update = true;
            }

            if (update)
            {
                contentType.Update();
            }
        }
        catch (Exception exc)
        {
            LogHelper.LogInfo(Logs.InfoSvcContentTypes_UpdateReadOnlySealProp_FAILED, new object[] { spList.Title, contentTypeName, exc });
        }
    }
    /// <summary>
    /// Sets or adds an attribute on the root element of a schema XML string and returns the new
    /// XML. For example "&lt;Field Required=\"FALSE\" /&gt;" with Required and "True" yields
    /// "&lt;Field Required=\"True\" /&gt;". A null schema yields an empty string, and XML that
    /// fails to parse is logged and returned unchanged.
    /// </summary>
    public static string ReplaceXmlAttributeValue(string schemaXml, string attributeName, string attributeNewValue)
    {
        XmlDocument xmlDocument;

        try
        {
            if (schemaXml != null)
            {
                xmlDocument = new XmlDocument { XmlResolver = null };
                xmlDocument.LoadXml(schemaXml);

                if (xmlDocument.DocumentElement != null)
                {
                    XmlAttributeCollection xmlAttributes = xmlDocument.DocumentElement.Attributes;

                    if (xmlAttributes[attributeName] != null)
                    {
                        xmlAttributes[attributeName].Value = Convert.ToString(attributeNewValue);
                    }
                    else
                    {
                        // A missing attribute is created and appended after the root's existing
                        // attributes.
                        XmlAttribute xmlAttribute = xmlDocument.CreateAttribute(attributeName);
                        xmlAttribute.Value = Convert.ToString(attributeNewValue);
                        xmlAttributes.Append(xmlAttribute);
                    }
                }

                return xmlDocument.InnerXml;
            }
        }
        catch (Exception exc)
        {
            LogHelper.LogInfo(
                Logs.InfoSvcContentTypes_ReplaceXmlAttributeValue_FAILED,
                new object[] { exc });
            return schemaXml;
        }

        return string.Empty;
    }
    }
}
