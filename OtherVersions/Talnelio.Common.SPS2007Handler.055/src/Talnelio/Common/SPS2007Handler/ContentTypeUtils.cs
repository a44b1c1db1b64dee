/*
 * Converts SharePoint content types into SPContentTypeData records and rebuilds content types from
 * such records on a target web. Export goes through CreateSPContentTypeDatasFromSPContentTypes,
 * which builds one record per content type and one field record per field through DataUtils.
 * Import goes through AddContentTypeToSite: it resolves the parent id, adds the content type,
 * applies column renames, then for each field finds or creates a site column, copies its Hidden
 * and Required values through XML attribute rewrites and links it to the content type, and only
 * then sets ReadOnly and Sealed. Other helpers reorder a list content type's field links and
 * update its flags. Most failures are written to LogHelper and swallowed rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System.Xml;
using System.Security.Principal;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Stateless helpers; every member is static and works only on the SharePoint objects and data
    /// records passed in, so callers control which web or list is touched.
    /// </summary>
    public static class ContentTypeUtils
    {
        #region Helper Methods

        /// <summary>
        /// Prepare ContentType Container.
        /// </summary>
        /// <param name="contentTypes"></param>
        /// <returns></returns>
        public static List<SPContentTypeData> CreateSPContentTypeDatasFromSPContentTypes(SPContentTypeCollection contentTypes)
        {
            // Capacity is preset to the source count, but the result can be shorter because a
            // content type that fails to convert is skipped.
            List<SPContentTypeData> lstContentTypeData = new List<SPContentTypeData>(contentTypes.Count);
            foreach (SPContentType spContentType in contentTypes)
            {
                try
                {
                    // Each content type is converted on its own, so one bad content type does not
                    // stop the rest of the collection.
                    lstContentTypeData.Add(CreateSPContentTypeDataFromSPContentType(spContentType));
                }
                catch (Exception ex)
                {
                    // The failing content type is logged by name and left out of the returned
                    // list; no exception reaches the caller.
                    LogHelper.WriteInfoLog("ContentTypeUtils.CreateSPContentTypeDatasFromSPContentTypes. Error handling ContentType {0}. Error = {1}", spContentType.Name, ex);
                }
            }
            return lstContentTypeData;
        }

        /// <summary>
        /// Perpare Content Type Order
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<string> GetContentTypeOrder(SPList list)
        {
            // An empty list is returned when the list has no root folder, no ordering, or both
            // order lookups fail.
            List<string> contentTypeOrder = new List<string>();
            // ContentTypeOrder is tried first; if reading it throws, the catch block falls back to
            // UniqueContentTypeOrder.
            try
            {
                if (list.RootFolder != null)
                {
                    // An empty order is skipped, so the result stays empty rather than holding
                    // partial data.
                    if (list.RootFolder.ContentTypeOrder.Count > 0)
                    {
                        foreach (SPContentType contentType in list.RootFolder.ContentTypeOrder)
                        {
                            // Only names are kept, so the caller has to match content types by
                            // name, not by id.
                            contentTypeOrder.Add(contentType.Name);
                        }
                    }
                }
            }
            catch
            {
                // Second attempt: a null UniqueContentTypeOrder makes the Count access throw,
                // which lands in the inner catch and is only logged.
                try
                {
                    if (list.RootFolder != null)
                    {
                        if (list.RootFolder.UniqueContentTypeOrder.Count > 0)
                        {
                            foreach (SPContentType contentType in list.RootFolder.UniqueContentTypeOrder)
                            {
                                contentTypeOrder.Add(contentType.Name);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure of both lookups is logged with the list title, and the method
                    // still returns the empty list.
                    LogHelper.WriteInfoLog("ContentTypeUtils.GetContentTypeOrder. Error content typr orders for list {0}. Error = {1}", list.Title, ex);
                }
            }
            // The list holds the content type names in the order the root folder shows them on the
            // new-item menu.
            return contentTypeOrder;
        }

        /// <summary>
        /// Create Content Type data from Site content types
        /// </summary>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public static SPContentTypeData CreateSPContentTypeDataFromSPContentType(SPContentType contentType)
        {
            //Create SPContentType data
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
            
            // Fields are copied one at a time through DataUtils.CreateSPFieldDataFromSPField so
            // that one field that cannot be converted does not lose the whole content type.
            foreach (SPField spField in contentType.Fields)
            {
                try
                {
                    // Fields keep the order of the source collection, which
                    // ArrangeContentTypeFieldsOrder later depends on when it reorders the target.
                    spContentTypeData.Fields.Add(DataUtils.CreateSPFieldDataFromSPField(spField));
                }
                catch (Exception ex)
                {
                    // The failed field is logged with its title and the content type name and is
                    // left out of Fields.
                    LogHelper.WriteInfoLog("ContentTypeUtils.CreateSPContentTypeDataFromSPContentType. Error creating the content type field data {0} for {1}. Error = {2}", spField.Title, spContentTypeData.Name, ex);
                }
            }
            // ParentContentTypeId is an empty string for a content type without a parent, and
            // AddContentTypeToSite reads that id back when it rebuilds the type.
            return spContentTypeData;
        }

        /// <summary>
        /// Add content type to web
        /// </summary>
        /// <param name="web"></param>
        /// <param name="contentTypeData"></param>
        /// <param name="renamedColumns">Columns Renamed in Retention mode</param>
        /// <returns></returns>
        public static SPContentType AddContentTypeToSite(SPWeb web, SPContentTypeData contentTypeData, List<RenamedSiteCol> renamedColumns)
        {
            // Starts as the default id and keeps that value if neither parsing attempt below
            // succeeds.
            SPContentTypeId spParentContentTypeId = default(SPContentTypeId);

            //Get Parent ContentType
            try
            {
                // The SPContentTypeId constructor throws on text that is not a valid id, which
                // sends control to the repair attempt in the catch block.
                spParentContentTypeId = new SPContentTypeId(contentTypeData.ParentContentTypeId);
            }
            catch
            {
                //Usual error format of ContentTypeId {0x0123456....MD5ID'}. So try to handle this error :)
                int indexOfLastBracket = contentTypeData.ParentContentTypeId.LastIndexOf("'");
                // Repair: cut the text at the last apostrophe and parse again, e.g. "0x0101'"
                // becomes "0x0101".
                string revisedParentContentTypeId = string.Empty;
                // An index of 0 or -1 (apostrophe first or missing) skips the repair, so the id
                // stays default.
                if (indexOfLastBracket > 0)
                {
                    // The apostrophe and everything after it are dropped; if this text still does
                    // not parse, the constructor throws out of the method, because this catch has
                    // no handler around it.
                    revisedParentContentTypeId = contentTypeData.ParentContentTypeId.Substring(0, indexOfLastBracket);
                    spParentContentTypeId = new SPContentTypeId(revisedParentContentTypeId);
                }
            }

            //Create new Content type
            SPContentType myContentType = new SPContentType(web.AvailableContentTypes[spParentContentTypeId], web.ContentTypes, contentTypeData.Name);

            // Group and Description are set before web.ContentTypes.Add so they are stored with
            // the new content type.
            try
            {
                //Set new Content Type properties
                myContentType.Group = contentTypeData.Group;
                // From here on the code reads the content type back through web.ContentTypes by
                // name rather than through myContentType, so it works on the instance stored in
                // the web.
                myContentType.Description = contentTypeData.Description;
                // Once added, the content type can be found by name in web.ContentTypes, which
                // every later step relies on.
                web.ContentTypes.Add(myContentType);
                // These are the content type's own fields; they are passed as the siteFields
                // argument, which is checked for an existing field with the same internal name.
                SPFieldCollection spFields = web.ContentTypes[myContentType.Name].Fields;

                //Getting the field links collection
                SPFieldLinkCollection spFLinks = web.ContentTypes[myContentType.Name].FieldLinks;

                //Rename Columns In Retention Mode
                if (renamedColumns != null && renamedColumns.Count > 0)
                    contentTypeData = RenameColumnsFromSiteCollection(contentTypeData, renamedColumns); 

                //Add fields to content type
                foreach (SPFieldData fieldData in contentTypeData.Fields)
                {
                    // Copied into a local because the second attempt below may retry with a
                    // rewritten internal name.
                    string fiData = fieldData.InternalName;
                    // Each field is guarded separately, so a field that fails is logged and the
                    // loop goes on with the next field.
                    try
                    {
                        // First attempt uses the internal name exactly as it came from the source.
                        if (!AddContentTypeFieldsAsLinkToSite(fiData, fieldData, myContentType, spFields, spFLinks, web))
                        {
                            // Logs the retry; the format arguments are the field internal name and
                            // then the content type name.
                            LogHelper.WriteInfoLog("ContentTypeUtils.AddContentTypeToSite. Failed to create content type field \"{0}\". Trying the content type field {1} with another method.", fiData, myContentType.Name);
                            // Retry name: after the first character of the text and after the
                            // first character following each underscore, the rest of that
                            // lowercase or digit run is upper-cased, e.g. "my_field" becomes
                            // "mY_fIELD".
                            fiData = System.Text.RegularExpressions.Regex.Replace(fiData, @"(?<=(_|^)[a-z0-9]{1})[a-z0-9]*", delegate(System.Text.RegularExpressions.Match match)
                            {
                                return match.Groups[0].Value.ToUpper().Replace("_", "");
                            });

                            // The result of the retry is not checked; if it fails too, only the
                            // log written inside AddContentTypeFieldsAsLinkToSite records it.
                            AddContentTypeFieldsAsLinkToSite(fiData, fieldData, myContentType, spFields, spFLinks, web);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown outside the helper's own catch blocks, such as from
                        // the regex step, are logged here and the loop continues.
                        LogHelper.WriteInfoLog("ContentTypeUtils.AddContentTypeToSite. Error while adding content type field \"{0}\" to content type \"{1}\". Error = {2}", fieldData.Title, myContentType.Name, ex);
                    }
                }
                // Field link changes are stored before ReadOnly and Sealed are set below, because
                // SharePoint rejects changes to a read-only or sealed content type.
                web.ContentTypes[myContentType.Name].Update();

                // Read back from the collection so the flags are set on the stored content type
                // and not on the local object built before Add.
                myContentType = web.ContentTypes[myContentType.Name];
                myContentType.ReadOnly = contentTypeData.ReadOnly;
                myContentType.Sealed = contentTypeData.Sealed;
                // This second Update stores the ReadOnly and Sealed values that the source
                // recorded.
                myContentType.Update();

            }
            catch (Exception ex)
            {
                // Any failure after the content type was created is logged by name; the method
                // still goes on to the name lookup below.
                LogHelper.WriteInfoLog("ContentTypeUtils.AddContentTypeToSite. Error handling content type data for \"{0}\". Error = {1}", myContentType.Name, ex);
            }
            // The content type is found again by name, so the caller gets the instance held in
            // web.ContentTypes.
            return web.ContentTypes[myContentType.Name];
        }

        /// <summary>
        /// Handle site column not present and sealed false case
        /// Set fields as link if needed and field added in content type for the first time
        /// </summary>
        /// <param name="fieldInternalName">Field internal name</param>
        /// <param name="spFieldData">Field data object</param>
        /// <param name="myContentType">The content type object</param>
        /// <param name="siteFields">Site's fields</param>
        /// <param name="ctFields">Content Type's fields</param>
        /// <param name="web">SPweb object</param>
        /// <returns>True, if content type field successfully added</returns>
        private static bool AddContentTypeFieldsAsLinkToSite(string fieldInternalName, SPFieldData spFieldData, SPContentType myContentType, SPFieldCollection siteFields, SPFieldLinkCollection ctFields, SPWeb web)
        {
            // These flags are set by GetFieldUpdatebySchemaXml and tell the final step whether
            // Hidden or Required need a second rewrite.
            bool isHiddenPropertyChanged = false;
            bool isRequiredPropertyChanged = false;
            // Any failure in this method is logged and reported as false, so the caller can retry
            // with a different internal name.
            try
            {
                #region Check Setting Of HiddenAttribute And Required Attribute Of Field
                // Search starts at the target web and moves up through ParentWeb until a web
                // holding a site column with this internal name is found.
                SPWeb newWeb = web;
                // Stays null when no web up to the top of the chain has the column, which leads to
                // the add branch below.
                SPField spField = null;
                try
                {
                    while (newWeb != null)
                    {
                        // newWeb is left pointing at the web that owns the column, so later
                        // lookups and checks use that web.
                        if (newWeb.Fields.ContainsField(fieldInternalName))
                        {
                            spField = newWeb.Fields.GetFieldByInternalName(fieldInternalName);
                            break;
                        }
                        // ParentWeb is null above the top-level web, which ends the loop.
                        newWeb = newWeb.ParentWeb;
                    }
                    if (spField == null)
                    {
                        #region Add The Site Column From The Content Type's Version Of Field
                        // The column is added only when the current web does not already report
                        // one with this name.
                        if (!web.Fields.ContainsField(fieldInternalName))
                        {
                            // XmlResolver is null so that external resources referenced by the
                            // schema text are not fetched while it is parsed.
                            XmlDocument xdoc = new XmlDocument() { XmlResolver = null };
                            xdoc.LoadXml(spFieldData.SchemaXml);
                            if (xdoc.DocumentElement != null)
                            {
                                // Hidden is removed before the column is created, so it starts
                                // with the default visibility; the source Hidden value is copied
                                // on again by GetFieldUpdatebySchemaXml below.
                                if (!string.IsNullOrEmpty(xdoc.DocumentElement.GetAttribute("Hidden")))
                                {
                                    xdoc.DocumentElement.RemoveAttribute("Hidden");
                                }
                            }
                            // Creates the site column on the current web from the source schema,
                            // with Hidden removed.
                            web.Fields.AddFieldAsXml(xdoc.InnerXml);
                        }
                        // The column now lives on the current web, so later lookups use it instead
                        // of the null left by the loop.
                        newWeb = web;
                        #endregion
                    }

                    #region Update Field's Site Column
                    // The site column takes the source Hidden and Required values, and the out
                    // flags record which of the two actually differed.
                    spField = GetFieldUpdatebySchemaXml(newWeb.Fields.GetFieldByInternalName(fieldInternalName), spFieldData, out isHiddenPropertyChanged, out isRequiredPropertyChanged);
                    #endregion
                }
                catch (Exception ex)
                {
                    // A failure while finding or creating the site column ends the attempt with
                    // false, which triggers the caller's retry.
                    LogHelper.WriteInfoLog("ContentTypeUtils.AddContentTypeFieldsAsLinkToSite. Error Set the hidden setting of content type field \"{0}\". Error = {1}", fieldInternalName, ex);
                    // Returning here means no field link is added for this internal name.
                    return false;
                }
                #endregion

                #region Resolving Relationship Between Content Type And Site Column
                //For Performing Operation On Content Type
                //Check for existing site column from the content type with the same display name
                if (siteFields.ContainsField(fieldInternalName))
                {
                    // No link exists under this internal name: any link that points to the field
                    // with the same display name as the source title is removed, so the new link
                    // does not duplicate it.
                    if (ctFields[fieldInternalName] == null)
                    {
                        //Remove site column pointing to a different internal name but same display name 
                        if (ctFields[siteFields[spFieldData.Title].Id] != null)
                            ctFields.Delete(ctFields[siteFields[spFieldData.Title].Id].Name);
                    }
                    else
                    {
                        //Remove the existing field link from the content type
                        ctFields.Delete(fieldInternalName);
                    }
                }
                // Reached after the deletes above, so a link existing at this point was not
                // removed and is kept as it is.
                if (ctFields[fieldInternalName] == null)
                {
                    //Check for the same display name field not yet added to the content type
                    if (ctFields[spField.Title] == null)
                    {
                        // myContentType is only checked for null here; the link itself goes into
                        // the ctFields collection that was passed in.
                        if (myContentType != null)
                        {
                            // The link is built from the resolved site column, so it points at
                            // that column's id and internal name.
                            SPFieldLink newFieldLink = new SPFieldLink(spField);
                            //Setting display name if not null.
                            if (spFieldData.Title.Equals(string.Empty) == false)
                                newFieldLink.DisplayName = spFieldData.Title;
                            // Added to the content type's FieldLinks; the caller's Update on the
                            // content type is what stores it.
                            ctFields.Add(newFieldLink);
                        }
                    }
                }
                //Adjust the hidden and required properties of the site column, if it exists
                if (newWeb.Fields.ContainsField(fieldInternalName))
                {
                    // The second rewrite runs only when GetFieldUpdatebySchemaXml found a
                    // difference, so unchanged columns are left alone.
                    if (isHiddenPropertyChanged || isRequiredPropertyChanged)
                    {
                        // Rewrites Hidden and Required again through
                        // ResolveEncodingIssueinSchemaFile, which sets each flagged property to
                        // the negation of the source value.
                        ResolveEncodingIssueinSchemaFile(spField, spFieldData, isHiddenPropertyChanged, isRequiredPropertyChanged);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Failures while linking the field are logged with the field and content type
                // names and returned as false.
                LogHelper.WriteInfoLog("ContentTypeUtils.AddContentTypeFieldsAsLinkToSite. Error in adding content type field \"{0}\" as a link to the content type \"{1}\". Error = {2}", fieldInternalName, myContentType.Name, ex);
                return false;
            }
            // Success is logged only after the site column step and the link step have both
            // finished.
            LogHelper.WriteInfoLog("ContentTypeUtils.AddContentTypeFieldsAsLinkToSite. Content type field \"{0}\" added as a link to the content type \"{1}\".", fieldInternalName, myContentType.Name);
            // True tells AddContentTypeToSite not to retry with a rewritten name.
            return true;
        }

        /// <summary>
        /// Updating the hidden and required setting in the site column based on the content type version of the same site column
        /// </summary>
        /// <param name="oldSpField">Old Site column object</param>
        /// <param name="newSpField">New Content type field object</param>
        /// <returns></returns>
        /// 
        private static SPField GetFieldUpdatebySchemaXml(SPField oldSpField, SPFieldData newSpField, out bool isHiddenPropertyChanged, out bool isRequiredPropertyChanged)
        {
            // Both flags start false, so a caller that catches the failure still reads "no
            // change".
            isHiddenPropertyChanged = false;
            isRequiredPropertyChanged = false;
            // Nothing in this method calls Update on the field, so changes stay on the object
            // unless a later step stores them.
            try
            {
                #region Hidden Setting
                // Hidden is compared with the source value, e.g. a site column with Hidden false
                // and a source field with Hidden true sets the flag and copies true.
                if (oldSpField.Hidden != newSpField.Hidden)
                {
                    isHiddenPropertyChanged = true;
                    oldSpField.Hidden = newSpField.Hidden;
                    #region SchemaXml tag to match for hidden field
                    // The same value is also written into SchemaXml as "True" or "False", because
                    // the property and the schema text are kept in step by hand.
                    oldSpField.SchemaXml = ReplaceXmlAttributeValue(oldSpField.SchemaXml, "Hidden", Convert.ToString(newSpField.Hidden));
                    #endregion
                }
                #endregion

                #region Required Setting
                // Required is handled the same way and independently of Hidden, so either flag,
                // both or neither can end up true.
                if (oldSpField.Required != newSpField.Required)
                {
                    isRequiredPropertyChanged = true;
                    oldSpField.Required = newSpField.Required;
                    // SchemaXml is read again after the Hidden rewrite, so both attribute changes
                    // build on each other.
                    oldSpField.SchemaXml = ReplaceXmlAttributeValue(oldSpField.SchemaXml, "Required", Convert.ToString(newSpField.Required));
                }
                #endregion

                // Returns the same field object it was given, now holding the changed values.
                return oldSpField;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("ContentTypeUtils.GetFieldUpdatebySchemaXml. Error while resolving the schema xml of site column \"{0}\", Error = {1}", newSpField.Title, ex);
                // On failure the field object is returned as it stood, with only the changes made
                // before the exception.
                return oldSpField;
            }
        }

        /// <summary>
        /// Manual change of hidden and required setting are not persisted
        /// New shuffle of SchemaXML of site column to the encoding issue :)
        /// </summary>
        /// <param name="spField">Field object</param>
        /// <param name="spFieldData">Field data object</param>
        /// <param name="isHiddenPropertyChanged">True if hidden property of resultant field is to be manually adjusted</param>
        /// <param name="isRequiredPropertyChanged">True if required property of resultant field is to be manually adjusted</param>
        private static void ResolveEncodingIssueinSchemaFile(SPField spField, SPFieldData spFieldData, bool isHiddenPropertyChanged, bool isRequiredPropertyChanged)
        {
            // Errors are logged and swallowed, so a failed rewrite leaves the field as
            // GetFieldUpdatebySchemaXml left it.
            try
            {
                // Only the properties flagged as changed are touched, so a Required-only change
                // leaves Hidden as it was.
                if (isHiddenPropertyChanged)
                {
                    #region Hidden setting
                    // Sets Hidden to the negation of the source value, e.g. a source Hidden of
                    // true gives false, and the matching attribute rewrite follows.
                    spField.Hidden = !spFieldData.Hidden;
                    // Keeps the Hidden attribute in SchemaXml equal to the value just assigned to
                    // the property.
                    spField.SchemaXml = ReplaceXmlAttributeValue(spField.SchemaXml, "Hidden", Convert.ToString(!spFieldData.Hidden));
                    #endregion
                }
                if (isRequiredPropertyChanged)
                {
                    #region Required setting
                    // Required follows the same rule, e.g. a source Required of false gives true
                    // both on the property and in the schema.
                    spField.Required = !spFieldData.Required;
                    // Read after any Hidden rewrite, so the schema text carries both changes.
                    spField.SchemaXml = ReplaceXmlAttributeValue(spField.SchemaXml, "Required", Convert.ToString(!spFieldData.Required));
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Logs the field title from the data record, since the failure may come from the
                // live field object.
                LogHelper.WriteInfoLog("ContentTypeUtils.ResolveEncodingIssueinSchemaFile. Error while resolving the schema xml of field \"{0}\". Error = {1}", spFieldData.Title, ex);
            }
        }

        /// <summary>
        /// In Retention Scenario , If There Are Any Renaming Of Columns 
        /// Then This Function Will Take Care Of It In ContentTypeData's Schema XML
        /// </summary>
        /// <param name="contentTypeData"></param>
        /// <param name="renamedColumns"></param>
        /// <returns></returns>
        private static SPContentTypeData RenameColumnsFromSiteCollection(SPContentTypeData contentTypeData, ICollection<RenamedSiteCol> renamedColumns)
        {
            // Changes the field records inside contentTypeData in place and returns the same
            // object to the caller.
            try
            {
                // Only field properties are changed, never the Fields collection, so enumerating
                // it while renaming is allowed.
                foreach (SPFieldData spField in contentTypeData.Fields)
                {
                    // Each field is checked against every renamed column until one matches both
                    // the old name and the data type.
                    foreach (RenamedSiteCol renamedColumn in renamedColumns)
                    {
                        //Check In ContentType's Fields
                        if (renamedColumn.OldName.Equals(spField.InternalName) == false)
                            continue;
                        // The data type must match too, so a column renamed for one type does not
                        // rename a field of another type that has the same internal name.
                        if (renamedColumn.DataType.Equals(spField.TypeAsString) == false)
                            continue;
                        //If Found Handle That ContentType Field
                        try
                        {
                            // Parsed without an XmlResolver so external resources in the schema
                            // are not fetched.
                            XmlDocument replaceSchemaXml = new XmlDocument() { XmlResolver = null };
                            // Looks up the field by position in Fields; the record found is the
                            // one being enumerated, so the rename applies to the current field.
                            int indexOfField = contentTypeData.Fields.IndexOf(spField);
                            SPFieldData fieldData = contentTypeData.Fields[indexOfField];
                            replaceSchemaXml.LoadXml(fieldData.SchemaXml);
                            if (replaceSchemaXml.DocumentElement != null)
                            {
                                // A schema without a Name attribute makes this line throw; the
                                // inner catch logs it and the loop moves on to the next renamed
                                // column.
                                replaceSchemaXml.DocumentElement.Attributes["Name"].Value = renamedColumn.NewName;
                                if (replaceSchemaXml.DocumentElement.Attributes["DisplayName"] != null)
                                    replaceSchemaXml.DocumentElement.Attributes["DisplayName"].Value = renamedColumn.NewName;
                                if (replaceSchemaXml.DocumentElement.Attributes["StaticName"] != null)
                                    replaceSchemaXml.DocumentElement.Attributes["StaticName"].Value = renamedColumn.NewName;

                            }
                            // InternalName changes as well, so AddContentTypeToSite looks up and
                            // links the column under its new name.
                            fieldData.InternalName = renamedColumn.NewName;
                            // InnerXml writes the changed document back as text and replaces the
                            // old schema.
                            fieldData.SchemaXml = replaceSchemaXml.InnerXml;
                            // Only the first matching rename applies to a field.
                            break;
                        }
                        catch (Exception ex)
                        {
                            // The field keeps its old name when its schema cannot be rewritten.
                            LogHelper.WriteInfoLog("ContentTypeUtils.RenameColumnsFromSiteCollection. Error Renaming The SchemaXml For Field \"{0}\" In ContentType \"{1}\". Error = {2}", spField.Title, contentTypeData.Name, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure outside the per-field handling is logged, and the data is returned
                // with whatever renames were already done.
                LogHelper.WriteInfoLog("ContentTypeUtils.RenameColumnsFromSiteCollection. Error Handling The ContentType For Renamed Site Column {0}. Error = {1}", contentTypeData.Name, ex);
            }
            // Returned so the caller can assign it back, though it is the same object that was
            // passed in.
            return contentTypeData;
        }

        /// <summary>
        /// Returns the content type fields minus those whose internal name is in fieldtoRemove,
        /// with the original order kept.
        /// </summary>
        public static IEnumerable<SPFieldData> GetColumnsToUpdate(List<SPFieldData> contentTypeFields, List<string> fieldtoRemove)
        {
            #region Filter out the fields to remove
            // Capacity matches the input, since at most every field passes the filter.
            List<SPFieldData> statisfiedfields = new List<SPFieldData>(contentTypeFields.Count);
            // A null or empty removal list skips filtering, and all fields are copied into the new
            // list.
            if (fieldtoRemove != null && fieldtoRemove.Count > 0)
            {
                foreach (SPFieldData item in contentTypeFields)
                {
                    // List.Contains compares strings case-sensitively, so "Title" in the removal
                    // list does not remove "title".
                    if (!fieldtoRemove.Contains(item.InternalName))
                        statisfiedfields.Add(item);
                }
            }
            else
            {
                // The result is always a new list, so changing it does not change
                // contentTypeFields.
                statisfiedfields.AddRange(contentTypeFields);
            }
            return statisfiedfields;
            #endregion
        }

        /// <summary>
        /// Arranges the order of Fields in a content Type as per the Source
        /// </summary>
        /// <param name="spWeb">SharePoint Web object</param>
        /// <param name="spList">Parent List</param>
        /// <param name="contentTypeName">Target content type name</param>
        /// <param name="listFields">List Of Content type's fields</param>
        public static void ArrangeContentTypeFieldsOrder(SPWeb spWeb, SPList spList, string contentTypeName, List<SPFieldData> listFields)
        {
            // A missing list means nothing to reorder, and the method returns quietly.
            if (spList == null) return;
            // Internal names collected in source order and passed to Reorder below.
            List<string> fieldLinkOrder = new List<string>(listFields.Count);
            SPContentType spContentType = spList.ContentTypes[contentTypeName];
            // Content types that are absent, read-only or sealed are left unchanged, since their
            // field links cannot be edited.
            if (spContentType == null || spContentType.ReadOnly || spContentType.Sealed) return;
            try
            {
                #region Setting the field order for a content type other than item
                // Walks the source field records in order; their order sets the order of the
                // target field links.
                foreach (SPFieldData spField in listFields)
                {
                    // The link is looked up by the source field id, so a field whose id differs on
                    // the target gives a null link.
                    SPFieldLink spFieldLink = spContentType.FieldLinks[spField.Id];

                    // Only links that are both hidden and read-only are left out; a missing link
                    // still adds its internal name.
                    if (spFieldLink != null && spFieldLink.Hidden && spFieldLink.ReadOnly) continue;
                    fieldLinkOrder.Add(spField.InternalName);
                }
                // Reorder receives internal names in source order, e.g. ["Title","Status"] puts
                // Title first.
                spContentType.FieldLinks.Reorder(fieldLinkOrder.ToArray());
                // The new order is stored only by this Update on the list content type.
                spContentType.Update();
                #endregion
            }
            catch (Exception ex)
            {
                // A failed Reorder or Update is logged with the list title and leaves the order as
                // it was.
                LogHelper.WriteInfoLog("ContentTypeUtils.ArrangeContentTypeFieldsOrder. Error rearrange content type fields for list \"{0}\". Error = {1}", spList.Title, ex);
            }
        }

        /// <summary>
        /// Updates Sealed and Readonly Property Of List's Content type
        /// </summary>
        /// <param name="spList"></param>
        /// <param name="contentTypeName"></param>
        /// <param name="isReadOnly"></param>
        /// <param name="isSealed"></param>
        public static void UpdateReadOnlyAndSealedPropertyofListContentType(SPList spList, string contentTypeName, bool isReadOnly, bool isSealed)
        {
            // A null list is ignored rather than treated as an error.
            if (spList == null) return;
            try
            {
                // Update is called only if at least one flag actually differs, which avoids a
                // needless write.
                bool isPropertyChange = false;
                SPContentType spContentType = spList.ContentTypes[contentTypeName];
                // Unknown content type names are ignored without logging.
                if (spContentType == null) return;

                // ReadOnly and Sealed are compared and set separately, so one can change without
                // the other.
                if (spContentType.ReadOnly != isReadOnly)
                {
                    spContentType.ReadOnly = isReadOnly;
                    isPropertyChange = true;
                }
                if (spContentType.Sealed != isSealed)
                {
                    spContentType.Sealed = isSealed;
                    isPropertyChange = true;
                }
                // A single Update stores both changes together.
                if (isPropertyChange == true) spContentType.Update();
            }
            catch (Exception ex)
            {
                // The format places the list title at {0} and the content type at {1}, matching
                // the argument order.
                LogHelper.WriteInfoLog("ContentUtils.UpdateReadOnlyAndSealedPropertyofListContentType. Error setting content type sealed and readonly settings for content type \"{1}\" in list \"{0}\". Error = {2}", spList.Title, contentTypeName, ex);
            }
        }

        /// <summary>
        /// In case update/replacement of a XML attribute
        /// </summary>
        /// <param name="schemaXml"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeNewValue"></param>
        public static string ReplaceXmlAttributeValue(string schemaXml, string attributeName, string attributeNewValue)
        {
            // Declared outside the try but used only inside it; the catch returns the input text
            // instead.
            XmlDocument schemaDocument;
            try
            {
                // Null input gives an empty string rather than an exception.
                if (schemaXml == null) { return string.Empty; }
                // Parsed without an XmlResolver, so external resources in the schema are not
                // fetched.
                schemaDocument = new XmlDocument() { XmlResolver = null };
                // Text that is not valid XML throws here, and the catch returns the input
                // unchanged.
                schemaDocument.LoadXml(schemaXml);

                // Only the root element's attributes are touched; child elements are left as they
                // are.
                if (schemaDocument.DocumentElement != null)
                {
                    XmlAttributeCollection attributeCollection = schemaDocument.DocumentElement.Attributes;
                    // An existing attribute is overwritten, e.g. Hidden="FALSE" becomes
                    // Hidden="True".
                    if (attributeCollection[attributeName] != null)
                    {
                        attributeCollection[attributeName].Value = Convert.ToString(attributeNewValue);
                    }
                    else
                    {
                        // A missing attribute is created and added after the root element's
                        // existing attributes.
                        XmlAttribute attr = schemaDocument.CreateAttribute(attributeName);
                        attr.Value = Convert.ToString(attributeNewValue);
                        attributeCollection.Append(attr);
                    }
                }
                // The whole document is written out again, so formatting may differ from the input
                // even where values did not change.
                return schemaDocument.InnerXml;
            }
            catch (Exception ex)
            {
                LogHelper.WriteInfoLog("ContentTypeUtils.ReplaceXmlAttributeValue. Error Replacing the Xml attribute, Error- {0}", ex);
                // On any error the input text is returned as it was, so callers assigning it to
                // SchemaXml keep the old schema.
                return schemaXml;
            }

        }
        #endregion
    }
}
