/*
 * Converts CSOM content types and fields into SPContentTypeData and SPFieldData snapshots, and
 * rebuilds such snapshots as content types on a target web. On the read side, content types are
 * turned into data objects with their fields converted in parallel, and CopySPProperties fills
 * extra attribute-marked properties by reflection. On the write side, AddContentTypeToSite creates
 * the type under its parent and applies column renames. It then calls CreateContentTypeFields once
 * per field, which finds or creates the site column up the web chain, links it and adjusts Hidden
 * and Required. All requests share the caller's ClientContext and go through
 * ExecuteQueryWithIncrementalRetry, and most failures are logged rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using Talnelio.Common.SPS2003Handler;
using Talnelio.SP2013Online.Utils;
using System.Web;
using System.Xml;
using System.Threading.Tasks;
using RestSharp;
using Task = System.Threading.Tasks.Task;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using ContentType = Microsoft.SharePoint.Client.ContentType;
using Field = Microsoft.SharePoint.Client.Field;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Content type copying, Deploying, based on CSOM
    /// </summary>
    public class SPSContentTypeUtils
    {
        #region Copy Content Types From SharePoint

        /// <summary>
        /// Converts a collection of SP2013 (CSOM) Content Types to SPContentTypeData list
        /// </summary>
        public static List<SPContentTypeData> CreateSPContentTypeDatasFromSPContentTypes(ClientContext ctx, ContentTypeCollection availableContentTypes)
        {
            // availableContentTypes must already be loaded by the caller, since Count and
            // enumeration of a CSOM collection read client-side data; only Parent and Fields are
            // fetched per item further down.
            var cts = new List<SPContentTypeData>(availableContentTypes.Count);
            var inheritedSiteContTypes = availableContentTypes.ToList();
            // Content types are converted one at a time in collection order; one that throws is
            // logged and left out, so the result can hold fewer entries than the input.
            foreach (var contentType in inheritedSiteContTypes)
            {
                try
                {
                    cts.Add(CreateSPContentTypeDataFromSPContentType(ctx, contentType));
                }
                catch (Exception ex)
                {
                    Logging.LogWriteLine("Failed to create handler Content Type from SP Content Type '{0}'", contentType.Name, ex);
                }
            }
            return cts;
        }

        /// <summary>
        /// Converts SPRMS (CSOM) Content Type to SPContentTypeData
        /// </summary>
        public static SPContentTypeData CreateSPContentTypeDataFromSPContentType(ClientContext ctx, ContentType contentType)
        {
            try
            {
                string parentObjectStrId = string.Empty;
                // Parent and Fields are fetched together in one round trip when either is missing,
                // so a content type already loaded with both costs no extra request.
                if (!contentType.IsObjectPropertyInstantiated("Fields") || !contentType.IsObjectPropertyInstantiated("Parent"))
                {
                    ctx.Load(contentType, ct => ct.Parent);
                    ctx.Load(contentType, ct => ct.Fields);
                    ctx.ExecuteQueryWithIncrementalRetry();
                }
                // Without a loaded parent the data keeps an empty ParentContentTypeId;
                // AddContentTypeToSite later looks up the parent by this value.
                if (contentType.Parent != null && contentType.Parent.Id != null)
                    parentObjectStrId = contentType.Parent.Id.ToString();
                else
                    Logging.LogWriteLine("Content Type Name:'" + contentType.Name + "' Id:'" + contentType.Id + "' parent is null.");

                SPContentTypeData cType = new SPContentTypeData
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
                    ParentContentTypeId = parentObjectStrId,
                    Name = contentType.Name,
                    NewFormTemplateName = contentType.NewFormTemplateName,
                    NewFormUrl = contentType.NewFormUrl,
                    ReadOnly = contentType.ReadOnly,
                    SchemaXml = contentType.SchemaXml,
                    Scope = contentType.Scope,
                    Sealed = contentType.Sealed
                };

                // Get Fields
                ConcurrentBag<SPFieldData> spFields = new ConcurrentBag<SPFieldData>();

                // Fields are converted concurrently into a ConcurrentBag, so cType.Fields does not
                // keep the order of contentType.Fields; a field whose conversion throws is logged
                // and omitted.
                Parallel.ForEach(contentType.Fields, new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount },
                    field =>
                    {
                        try
                        {
                            spFields.Add(CreateSPFieldDataFromSPField(field));
                        }
                        catch (Exception ex)
                        {
                            Logging.LogWriteLine("Failed to add Field '{0}' to Content Type '{1}'", field.Title, cType.Name, ex);
                        }
                    }
                    );
                cType.Fields = spFields.ToList();
                return cType;
            }
            catch (Exception)
            {
                // Any failure, including the load above, reaches the caller;
                // CreateSPContentTypeDatasFromSPContentTypes catches it per content type.
                throw;
            }
        }

        /// <summary>
        /// Converts a field collection in parallel while dropping most read-only fields; the result
        /// order is not the input order because of the ConcurrentBag.
        /// </summary>
        public static List<SPFieldData> CreateSPFieldDatasFromSPFields(FieldCollection fields)
        {
            ConcurrentBag<SPFieldData> fieldDatas = new ConcurrentBag<SPFieldData>();
            Parallel.ForEach(fields, new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount },
                spField =>
                {
                    try
                    {

                        // The four alternatives together reduce to ReadOnlyField == true. Inside,
                        // non-Calculated fields return at once, and Calculated ones return only
                        // when their group is '_Hidden'. Example: a read-only Calculated field in
                        // group 'Custom' is kept, the same field in '_Hidden' is dropped, and any
                        // field that is not read-only is kept.
                        if ((string.Compare(spField.Group, "_Hidden") == 0 && spField.Hidden == true && spField.ReadOnlyField == true) ||
                            (string.Compare(spField.Group, "_Hidden") == 0 && spField.ReadOnlyField == true) ||
                            (string.Compare(spField.Group, "_Hidden") != 0 && spField.Hidden == true && spField.ReadOnlyField == true) ||
                            (string.Compare(spField.Group, "_Hidden") != 0 && spField.ReadOnlyField == true))
                        {
                            if (string.Compare(spField.TypeAsString, "Calculated") != 0)
                            {
                                return;
                            }
                            else if (string.Compare(spField.Group, "_Hidden") == 0 || spField.ReadOnlyField == false)
                            {
                                return;
                            }
                        }

                        var fieldData = SPSContentTypeUtils.CreateSPFieldDataFromSPField(spField);

                        fieldDatas.Add(fieldData);
                    }
                    catch (Exception ex)
                    {
                        // A conversion failure is logged only when the field has an internal name;
                        // otherwise the field is dropped without a log entry.
                        if (spField != null && !String.IsNullOrEmpty(spField.InternalName))
                            Logging.LogWriteLine("Failed converting SPField '{0}' to SPFielData", spField.InternalName, ex);
                    }
                }
            );
            return fieldDatas.ToList();
        }

        /// <summary>
        /// Values assigned here come straight from the loaded CSOM field; Type holds the CLR type
        /// name of the runtime object, while the SharePoint type name is in TypeAsString.
        /// </summary>
        public static SPFieldData CreateSPFieldDataFromSPField(Microsoft.SharePoint.Client.Field field)
        {
            SPFieldData fieldData = new SPFieldData
            {
                DefaultValue = field.DefaultValue,
                Description = field.Description,
                Direction = field.Direction,
                Filterable = field.Filterable,
                FromBaseType = field.FromBaseType,
                Group = field.Group,
                Hidden = field.Hidden,
                Id = field.Id,
                Indexed = field.Indexed,
                InternalName = field.InternalName,
                Required = field.Required,
                SchemaXml = field.SchemaXml,
                Scope = field.Scope,
                Sealed = field.Sealed,
                Sortable = field.Sortable,
                StaticName = field.StaticName,
                Title = field.Title,
                Type = field.GetType().ToString(),
                TypeAsString = field.TypeAsString,
                TypeDisplayName = field.TypeDisplayName,
                TypeShortDescription = field.TypeShortDescription
            };

            // Attribute-marked SPFieldData properties are then filled from same-named properties
            // of the field's runtime type; a property marked this way overwrites what the
            // initializer set.
            CopySPProperties(field, fieldData, false);

            return fieldData;
        }

        /// <summary>
        /// Copies every property that carries SPPropertyAttribute, using the attribute's Name or
        /// else the property name to find a same-named property on the other object. iterateSource picks
        /// whose attributes are read. Values are copied when types match or the target is a string;
        /// null values, missing properties and any exception are ignored per property.
        /// </summary>
        private static void CopySPProperties(object source, object target, bool iterateSource)
        {
            // With iterateSource false, attributes come from the target and values are read from
            // the source by the mapped name. With true, attributes come from the source and the
            // mapped name is looked up on the target, so sourceProp then names the target's
            // property.
            var attributes = TypeDescriptor.GetProperties(iterateSource ? source : target);
            Type sourceType = source.GetType();
            Type lookupType = iterateSource ? target.GetType() : sourceType;
            // Properties are copied concurrently onto the same target object, so the order in
            // which they are set is not fixed.
            Parallel.ForEach(attributes.Cast<PropertyDescriptor>(), new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount },
            prop =>
            {
                try
                {
                    var attr = prop.Attributes[typeof(SPPropertyAttribute)] as SPPropertyAttribute;

                    if (attr == null)
                        return;

                    string name = attr.Name;

                    if (String.IsNullOrEmpty(name))
                        name = prop.Name;

                    // A public lookup runs first, then a second lookup that also admits non-public
                    // instance properties; a name found by neither is skipped.
                    PropertyInfo sourceProp = lookupType.GetProperty(name);

                    if (sourceProp == null)
                    {
                        sourceProp = lookupType.GetProperty(name,
                            BindingFlags.Instance |
                            BindingFlags.Public |
                            BindingFlags.NonPublic |
                            BindingFlags.GetProperty);
                        if (sourceProp == null)
                        {
                            return;
                        }
                    }

                    // With iterateSource true the value is read through the PropertyDescriptor on
                    // source; otherwise it is read by reflection on source's runtime type. A null
                    // value leaves the target property unchanged.
                    object value = iterateSource ? prop.GetValue(source) : sourceProp.GetValue(source, null);
                    if (value == null)
                        return;

                    // Example: an int source value mapped to an int target property is set as is,
                    // mapped to a string target it is set as its ToString() text, and mapped to
                    // any other type it is left untouched.
                    if (iterateSource)
                    {
                        if (sourceProp.PropertyType == prop.PropertyType)
                            sourceProp.SetValue(target, value, null);
                        else if (sourceProp.PropertyType == typeof(string))
                            sourceProp.SetValue(target, value.ToString(), null);
                    }
                    else if (prop.PropertyType == sourceProp.PropertyType)
                        prop.SetValue(target, value);
                    else if (prop.PropertyType == typeof(string))
                        prop.SetValue(target, value.ToString());
                }
                catch
                {
                }
            }
            );
        }

        /// <summary>
        /// Returns content type names in the list's root-folder order; an empty list comes back
        /// when no order is set.
        /// </summary>
        public static List<string> GetContentTypeOrder(ClientContext ctx, List list)
        {
            var contentTypesOrder = new List<string>();
            var contentTypeCollection = list.ContentTypes;

            // RootFolder is loaded before the try, so a failure here is not caught and reaches the
            // caller.
            ctx.Load(list, olist => olist.RootFolder);
            ctx.ExecuteQueryWithIncrementalRetry();

            try
            {
                // Automatically check for content type ordering.

                if (list.RootFolder != null)
                {
                    ctx.Load(list, olist => olist.RootFolder.ContentTypeOrder);
                    ctx.ExecuteQueryWithIncrementalRetry();
                    if (list.RootFolder.ContentTypeOrder != null && list.RootFolder.ContentTypeOrder.Count > 0)
                    {
                        foreach (ContentTypeId ctId in list.RootFolder.ContentTypeOrder)
                        {
                            // Each id costs its own round trip to load the name; a list with five
                            // ordered content types makes five requests after the two folder
                            // loads.
                            var contentType = contentTypeCollection.GetById(ctId.StringValue);
                            if (contentType != null)
                            {
                                ctx.Load(contentType, oct => oct.Name);
                                ctx.ExecuteQueryWithIncrementalRetry();
                                contentTypesOrder.Add(contentType.Name);
                            }
                        }
                    }
                }

            }
            catch
            {
                // The fallback loads UniqueContentTypeOrder and ContentTypeOrder together,
                // continues only when the unique order is non-empty, and then walks
                // ContentTypeOrder. Names gathered by the first attempt before it failed stay in
                // contentTypesOrder.
                try
                {
                    if (list.RootFolder != null)
                    {
                        ctx.Load(list, olist => olist.RootFolder.UniqueContentTypeOrder);
                        ctx.Load(list, olist => olist.RootFolder.ContentTypeOrder);
                        ctx.ExecuteQueryWithIncrementalRetry();

                        if (list.RootFolder.UniqueContentTypeOrder != null && list.RootFolder.UniqueContentTypeOrder.Count > 0)
                        {
                            foreach (ContentTypeId ctId in list.RootFolder.ContentTypeOrder)
                            {
                                var contentType = contentTypeCollection.GetById(ctId.StringValue);
                                if (contentType != null)
                                {
                                    ctx.Load(contentType, oct => oct.Name);
                                    ctx.ExecuteQueryWithIncrementalRetry();
                                    contentTypesOrder.Add(contentType.Name);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure of the fallback is logged, and whatever names were collected so
                    // far are returned.
                    Logging.LogWriteLine("Failed to get Content Type order for List '{0}'", list.Title, ex);
                }
            }
            return contentTypesOrder;
        }

        /// <summary>
        /// Sets ReadOnly and Sealed on a list content type found by name and sends an update only
        /// when at least one value differs; a null list returns without any request. Update(false)
        /// leaves child content types unchanged.
        /// </summary>
        public static void UpdateReadOnlyAndSealedPropertyofListContentType(ClientContext ctx, List spList, string contentTypeName, bool isReadOnly,
            bool isSealed)
        {
            if (spList == null)
                return;

            try
            {
                bool updateRequired = false;
                var spContentType = spList.ContentTypes.GetByName(contentTypeName);
                ctx.Load(spContentType);
                ctx.ExecuteQueryWithIncrementalRetry();
                if (spContentType == null)
                    return;

                if (spContentType.ReadOnly != isReadOnly)
                {
                    spContentType.ReadOnly = isReadOnly;
                    updateRequired = true;
                }

                if (spContentType.Sealed != isSealed)
                {
                    spContentType.Sealed = isSealed;
                    updateRequired = true;
                }

                // Update List content type only if it is changed.
                if (updateRequired)
                {
                    spContentType.Update(false);
                    ctx.ExecuteQueryWithIncrementalRetry();
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to update ReadOnly/Sealed property of a List '{0}' in Content Type : '{1}'", spList.Title, contentTypeName, ex);
            }
        }
        #endregion

        #region Copy Content Types To SharePoint

        /// <summary>
        /// Compares given fields with specified fields to be removed
        /// and returns list of fields that to be updated.
        /// </summary>
        /// <param name="contentTypeFields"></param>
        /// <param name="fieldtoRemove"></param>
        /// <returns></returns>
        public static IEnumerable<SPFieldData> GetColumnsToUpdate(List<SPFieldData> contentTypeFields, List<string> fieldtoRemove)
        {
            // Keeps the order of contentTypeFields and matches removals by InternalName with the
            // list's default, case-sensitive string equality. Example: fields A, B, C with
            // fieldtoRemove ['B'] give A, C; a null or empty removal list returns every field.
            var fieldsToUpdate = new List<SPFieldData>(contentTypeFields.Count);

            if (fieldtoRemove != null && fieldtoRemove.Count > 0)
            {
                foreach (SPFieldData fieldData in contentTypeFields)
                {
                    if (!fieldtoRemove.Contains(fieldData.InternalName))
                    {
                        fieldsToUpdate.Add(fieldData);
                    }
                }
            }
            else
            {
                fieldsToUpdate.AddRange(contentTypeFields);
            }
            return fieldsToUpdate;
        }

        /// <summary>
        /// Reorders a list content type's field links to follow listFields. Fields with no link in
        /// the content type are still put into the order array, while linked fields that are hidden
        /// are left out of it.
        /// </summary>
        public static void ArrangeContentTypeFieldsOrder(ClientContext ctx, Web spWeb, List spList, string contentTypeName, List<SPFieldData> listFields)
        {
            if (spList == null)
                return;

            var fieldOrder = new List<string>(listFields.Count);
            var spContentType = spList.ContentTypes.GetByName(contentTypeName);
            // The content type and its field links come back in one round trip; a read-only or
            // sealed content type is then left as it is.
            ctx.Load(spContentType);
            var spContentTypeFieldLinks = spContentType.FieldLinks;
            ctx.Load(spContentTypeFieldLinks);
            ctx.ExecuteQueryWithIncrementalRetry();

            if (spContentType == null || spContentType.ReadOnly || spContentType.Sealed)
                return;
            try
            {
                foreach (var spFieldData in listFields)
                {
                    var fieldLink = spContentTypeFieldLinks.FirstOrDefault(fl => fl.Name == spFieldData.InternalName);

                    if (fieldLink == null || !fieldLink.Hidden)
                    {
                        fieldOrder.Add(spFieldData.InternalName);
                    }
                }

                // Reorder and Update(false) are sent in one request; any failure is logged and not
                // rethrown.
                spContentType.FieldLinks.Reorder(fieldOrder.ToArray());
                spContentType.Update(false);
                ctx.ExecuteQueryWithIncrementalRetry();
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to order  content type fields for list: '{0}'", spList.Title, ex);
            }
        }

        /// <summary>
        /// Creates a web content type under the parent named by
        /// contentTypeData.ParentContentTypeId, links each field to it, and then applies ReadOnly
        /// and Sealed. Returns null when the Add call fails; otherwise it returns the new content
        /// type even if some fields could not be linked.
        /// </summary>
        public static ContentType AddContentTypeToSite(ClientContext clientContext, SPContentTypeData contentTypeData, List<RenamedSiteCol> renamedColumns)
        {
            FieldCollection contentTypeFields;
            FieldLinkCollection contentTypeFieldLinks;
            string parentContentTypeId = string.Empty;
            ContentType newCT = null;
            var web = clientContext.Web;
            try
            {
                parentContentTypeId = contentTypeData.ParentContentTypeId;
            }
            catch
            {
                // This branch cuts the id at its last '00'; for example '0x0100AB' gives index 4
                // and the parent id '0x01'. An index of 0, or no match, leaves the id empty.
                int index = contentTypeData.ParentContentTypeId.LastIndexOf("00");
                if (index > 0)
                    parentContentTypeId = contentTypeData.ParentContentTypeId.Substring(0, index);
            }
            // The parent is taken from AvailableContentTypes, which also covers content types
            // inherited from parent webs; this lookup is outside the try, so a failed lookup
            // throws to the caller.
            var spContentType = web.AvailableContentTypes.GetById(parentContentTypeId);
            clientContext.Load(spContentType);
            clientContext.ExecuteQueryWithIncrementalRetry();
            var ctCreateInfo = new ContentTypeCreationInformation();
            ctCreateInfo.ParentContentType = spContentType;
            ctCreateInfo.Name = contentTypeData.Name;
            ctCreateInfo.Description = contentTypeData.Description;
            try
            {
                ctCreateInfo.Group = contentTypeData.Group;
                ctCreateInfo.Description = contentTypeData.Description;

                // Add and the load of the new type go out in one round trip. The type's field and
                // field-link collections are then loaded in a second one and shared by every
                // CreateContentTypeFields call.
                newCT = web.ContentTypes.Add(ctCreateInfo);
                clientContext.Load(newCT);
                clientContext.ExecuteQueryWithIncrementalRetry();

                contentTypeFields = web.ContentTypes.GetById(newCT.Id.StringValue).Fields;
                contentTypeFieldLinks = web.ContentTypes.GetById(newCT.Id.StringValue).FieldLinks;
                clientContext.Load(contentTypeFields);
                clientContext.Load(contentTypeFieldLinks);
                clientContext.ExecuteQueryWithIncrementalRetry();

                // Renames are applied to contentTypeData before any field is handled, so columns
                // are looked up and created under their new internal names.
                if (renamedColumns != null && renamedColumns.Count > 0)
                {
                    contentTypeData = RenameContentTypeFields(contentTypeData, renamedColumns);
                }

                // Fields are added one at a time on the shared ClientContext; a field that fails
                // both the normal and the case-adjusted attempt is logged and skipped, and the
                // content type is still created.
                Parallel.ForEach(contentTypeData.Fields, new ParallelOptions() { MaxDegreeOfParallelism = 1 },
                    field =>
                    {
                        string FieldName = field.InternalName;

                        try
                        {
                            if (!CreateContentTypeFields(FieldName, field, newCT, contentTypeFields, contentTypeFieldLinks, web, clientContext))
                            {
                                Logging.LogWriteLine("Trying to add field '{0}' to content type '{1}' using fall back method.", FieldName, spContentType.Name);
                                // The fallback upper-cases the hex digits of each lowercase
                                // _xHHHH_ sequence and keeps the lowercase x, so 'Caf_x00e9_'
                                // becomes 'Caf_x00E9_'; the result of this second attempt is not
                                // checked.
                                FieldName = Regex.Replace(FieldName, "_x([0-9a-f]{4})_", match => match.Groups[0].Value.ToUpper().Replace("_X", "_x"));
                                CreateContentTypeFields(FieldName, field, newCT, contentTypeFields, contentTypeFieldLinks, web, clientContext);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.LogWriteLine("Failed to add field '{0}' to Content Type '{1}'", field.Title, spContentType.Name, ex);
                        }
                    }
                    );

                // The new type is updated, fetched again by id and reloaded, so ReadOnly and
                // Sealed are set on fresh server state after all field links were added.
                web.ContentTypes.GetById(newCT.Id.StringValue).Update(false);
                clientContext.ExecuteQueryWithIncrementalRetry();
                newCT = web.ContentTypes.GetById(newCT.Id.StringValue);
                clientContext.Load(newCT);
                clientContext.ExecuteQueryWithIncrementalRetry();
                // Make content type 'ReadOnly' and 'Sealed' as source.
                if (newCT.Group == SP2013Constants.DeployerCreatedContentTypeGroup)
                {
                    // Content types in the deployer's own group are left editable; every other
                    // type takes the values stored in contentTypeData.
                    newCT.ReadOnly = false;
                    newCT.Sealed = false;
                }
                else
                {
                    newCT.ReadOnly = contentTypeData.ReadOnly;
                    newCT.Sealed = contentTypeData.Sealed;
                }

                newCT.Update(false);
                clientContext.ExecuteQueryWithIncrementalRetry();
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to add fields to content type '{0}'", spContentType.Name, ex);
            }
            return newCT;
        }

        /// <summary>
        /// Finds or creates the site column named fieldName, aligns its Hidden and Required values
        /// with field, and links it to spContentType. Returns false when the column cannot be
        /// obtained or when any later step throws; AddContentTypeToSite then retries with a
        /// case-adjusted name.
        /// </summary>
        private static bool CreateContentTypeFields(string fieldName, SPFieldData field, ContentType spContentType, FieldCollection contentTypeFields, FieldLinkCollection contentTypeFieldLinks, Web web, ClientContext clientContext)
        {
            try
            {
                Microsoft.SharePoint.Client.Field spField = null;

                Microsoft.SharePoint.Client.Web oWebsite = web;

                bool isHiddenPropChanged;
                bool isRequiredPropChanged;
                try
                {
                    // Walks up from web through its parent webs until one reports the column. Any
                    // exception while loading or opening a parent sets oWebsite to null and ends
                    // the search.
                    while (oWebsite != null)
                    {
                        if (!oWebsite.Fields.Contains(fieldName))
                        {
                            try
                            {
                                clientContext.Load(oWebsite, wo => wo.ParentWeb.Id);
                                clientContext.ExecuteQueryWithIncrementalRetry();
                                oWebsite = clientContext.Site.OpenWebById(oWebsite.ParentWeb.Id);
                            }
                            catch
                            {
                                oWebsite = null;
                            }
                        }
                        else
                        {
                            // oWebsite stays on the web where the column was found, so the column
                            // is later read and reset there rather than on web.
                            spField = oWebsite.Fields.GetByInternalNameOrTitle(fieldName);
                            break;
                        }
                    }
                    if (spField == null)
                    {
                        // A column found on no web in the chain is created on web itself from the
                        // stored SchemaXml and added to its default view.
                        if (!web.Fields.Contains(fieldName))
                        {
                            XmlDocument schemaXmlDoc = new XmlDocument();
                            schemaXmlDoc.LoadXml(field.SchemaXml);
                            // A schema whose root element has no attributes is rebuilt from the
                            // field's type, name, title, description, group and choices instead.
                            if (schemaXmlDoc.DocumentElement == null || !schemaXmlDoc.DocumentElement.HasAttributes)
                            {
                                string xml = GetSchemaXmlForfied(fieldName, field);
                                schemaXmlDoc.LoadXml(xml);
                            }
                            // 'Hidden' and 'required' properties we will set after adding and updating Content Type.
                            if (schemaXmlDoc.DocumentElement != null && !String.IsNullOrEmpty(schemaXmlDoc.DocumentElement.GetAttribute("Hidden")))
                            {
                                schemaXmlDoc.DocumentElement.RemoveAttribute("Hidden");
                            }
                            // AddFieldAsXml is only queued here and is sent with the load below,
                            // so creating and reading the new column share one round trip.
                            web.Fields.AddFieldAsXml(schemaXmlDoc.InnerXml, true, AddFieldOptions.AddFieldToDefaultView);
                        }
                        oWebsite = web;
                    }
                    var newField = oWebsite.Fields.GetByInternalNameOrTitle(fieldName);
                    clientContext.Load(newField);
                    clientContext.ExecuteQueryWithIncrementalRetry();
                    // isHiddenPropChanged and isRequiredPropChanged record whether the column's
                    // values differed from field; they decide whether ResetFieldProperties runs at
                    // the end.
                    spField = UpdateFieldProperties(newField, field, out isHiddenPropChanged, out isRequiredPropChanged);
                }
                catch (Exception ex)
                {
                    Logging.LogWriteLine("Failed to obtain field '{0}'", fieldName, ex);
                    return false;
                }

                // Any existing link for this field is removed first so that a fresh one can be
                // added below. When fieldName has no link but the content type has a field titled
                // field.Title, the link with that field's id is deleted instead.
                if (contentTypeFields.Contains(fieldName))
                {
                    if (!contentTypeFieldLinks.Contains(fieldName))
                    {
                        if (contentTypeFields.Contains(field.Title))
                        {
                            var tempField = contentTypeFields.GetByTitle(field.Title);
                            clientContext.Load(tempField, fld => fld.Id);
                            clientContext.ExecuteQueryWithIncrementalRetry();
                            if (contentTypeFieldLinks.GetById(tempField.Id) != null)
                            {
                                contentTypeFieldLinks.GetById(tempField.Id).DeleteObject();
                                clientContext.ExecuteQueryWithIncrementalRetry();

                            }
                        }
                    }
                    else
                    {
                        var fieldLink = contentTypeFieldLinks.GetByName(fieldName);
                        fieldLink.DeleteObject();
                        clientContext.ExecuteQueryWithIncrementalRetry();
                    }
                }

                // The column is loaded again so that its Id is available for the link check and
                // for FieldLinkCreationInformation.
                clientContext.Load(spField);
                clientContext.ExecuteQueryWithIncrementalRetry();
                // A link is added only when there is neither a link named fieldName nor one
                // carrying the column's id, and only for a non-null content type.
                if (!contentTypeFieldLinks.Contains(fieldName) && !contentTypeFieldLinks.ContainsById(spField.Id) && spContentType != null)
                {
                    var fieldLinkCreationInfo = new FieldLinkCreationInformation();
                    fieldLinkCreationInfo.Field = spField;
                    spContentType.FieldLinks.Add(fieldLinkCreationInfo);
                    spContentType.Update(false);
                    clientContext.ExecuteQueryWithIncrementalRetry();
                }

                // Reset 'hidden' and 'required' props for fields in web for use in future if needed.
                if (oWebsite.Fields.Contains(fieldName) && (isHiddenPropChanged || isRequiredPropChanged))
                {
                    // Runs only when a value was changed and the column is still reported on the
                    // web where it was found or created.
                    ResetFieldProperties(spField, field, isHiddenPropChanged, isRequiredPropChanged);
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to add field '{0}' to content type '{1}'", fieldName, spContentType.Name, ex);
                return false;
                
            }
            Logging.LogWriteLine("Succeed adding field '{0}' to content type '{1}'", fieldName, spContentType.Name);
            return true;
        }

        /// <summary>
        /// Builds a minimal field schema for a stored SchemaXml whose root has no attributes.
        /// Title, Description, Group and each choice are HTML-encoded, fieldName and TypeAsString
        /// are inserted as given, and Required is always 'False'. Example: choices 'A' and 'B' give
        /// &lt;CHOICES&gt;&lt;CHOICE&gt;A&lt;/CHOICE&gt;&lt;CHOICE&gt;B&lt;/CHOICE&gt;&lt;/CHOICES&gt;
        /// inside the Field element.
        /// </summary>
        private static string GetSchemaXmlForfied(string fieldName, SPFieldData field)
        {
            var choice = string.Empty;
            if (field.Choices.Count > 0)
            {
                choice = "<CHOICES>";
                foreach (var choiceItem in field.Choices)
                {
                    choice += "<CHOICE>" + HttpUtility.HtmlEncode(choiceItem) + "</CHOICE>";
                }
                choice += "</CHOICES>";
            }

            return string.Format(
                "<Field Type='{0}' Name = '{1}' DisplayName = '{2}' Description = '{3}' Group = '{4}' Required = 'False'> {5} </Field> ",
                field.TypeAsString, fieldName, HttpUtility.HtmlEncode(field.Title), HttpUtility.HtmlEncode(field.Description), HttpUtility.HtmlEncode(field.Group), choice);
        }

        /// <summary>
        /// Update spField properties with SPFieldData fieldprops
        /// </summary>
        /// <param name="spField"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private static Microsoft.SharePoint.Client.Field UpdateFieldProperties(Field spField, SPFieldData field, out bool isHiddenPropChanged, out bool isRequiredPropChanged)
        {
            // Each property is changed only when it differs from field, on both the client object
            // and its SchemaXml attribute, and the matching flag is set; the same field object is
            // returned in every case, including after an exception.
            isHiddenPropChanged = false;
            isRequiredPropChanged = false;
            try
            {
                if (spField.Hidden != field.Hidden)
                {
                    isHiddenPropChanged = true;
                    spField.Hidden = field.Hidden;
                    // Convert.ToString of a bool writes 'True' or 'False' into the attribute.
                    spField.SchemaXml = ReplaceXmlAttributeValue(spField.SchemaXml, "Hidden", Convert.ToString(field.Hidden));
                }
                if (spField.Required != field.Required)
                {
                    isRequiredPropChanged = true;
                    spField.Required = field.Required;
                    spField.SchemaXml = ReplaceXmlAttributeValue(spField.SchemaXml, "Required", Convert.ToString(field.Required));
                }
                return spField;
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed Updating hidden/required property of a field: '{0}'", field.Title, ex);
                return spField;
            }
        }

        /// <summary>
        /// Copies SPFieldData values onto a CSOM field without sending anything; the caller must
        /// update the field and execute the query. StaticName keeps its current value when the data
        /// has none.
        /// </summary>
        public static void UpdateSPFieldFromSPFieldData(Field field, SPFieldData fieldData)
        {
            field.DefaultValue = fieldData.DefaultValue;
            field.Description = fieldData.Description;
            field.Direction = fieldData.Direction;
            field.Group = fieldData.Group;
            if (field.Hidden != fieldData.Hidden)
            {
                field.Hidden = fieldData.Hidden;
            }
            field.Indexed = fieldData.Indexed;
            field.ReadOnlyField = fieldData.ReadOnlyField;
            field.Required = fieldData.Required;
            if (!String.IsNullOrEmpty(fieldData.StaticName))
            {
                field.StaticName = fieldData.StaticName;
            }
            field.Title = fieldData.Title;
            try
            {
                // If the SchemaXml assignment or the FieldType parse throws, the rest of this
                // block is skipped without a log entry; SchemaXml is already set when only the
                // parse fails.
                field.SchemaXml = fieldData.SchemaXml;
                field.TypeAsString = Enum.Parse(typeof(FieldType), fieldData.Type).ToString();
            }
            catch { }
            // Every attribute-marked SPFieldData property is then copied to the field's same-named
            // property, converted to a string where the field expects one.
            CopySPProperties(fieldData, field, true);
        }

        /// <summary>
        /// Rename content type field based on renamed columns dictionary
        /// </summary>
        /// <param name="contentTypeData"></param>
        /// <param name="renamedColumns"></param>
        /// <returns></returns>
        private static SPContentTypeData RenameContentTypeFields(SPContentTypeData contentTypeData, ICollection<RenamedSiteCol> renamedColumns)
        {
            // Mutates contentTypeData.Fields in place and returns the same object. For each field,
            // the first renamed column whose OldName equals InternalName and whose DataType equals
            // TypeAsString is applied; both comparisons are ordinal.
            try
            {
                foreach (SPFieldData item in contentTypeData.Fields)
                {
                    foreach (var renamedColumn in renamedColumns)
                    {
                        if (renamedColumn.OldName.Equals(item.InternalName) && renamedColumn.DataType.Equals(item.TypeAsString))
                        {
                            try
                            {
                                var xdoc = new XmlDocument();
                                int index = contentTypeData.Fields.IndexOf(item);
                                var contentTypeField = contentTypeData.Fields[index];
                                xdoc.LoadXml(contentTypeField.SchemaXml);
                                if (xdoc.DocumentElement != null)
                                {
                                    // Name must exist on the root element; otherwise the exception
                                    // is logged and the next renamed column is tried. Example:
                                    // OldName 'Status', DataType 'Choice', NewName 'State' sets
                                    // Name, any StaticName and DisplayName, and InternalName to
                                    // 'State', while Title is left as it was.
                                    xdoc.DocumentElement.Attributes["Name"].Value = renamedColumn.NewName;
                                    if (xdoc.DocumentElement.Attributes["StaticName"] != null)
                                    {
                                        xdoc.DocumentElement.Attributes["StaticName"].Value = renamedColumn.NewName;
                                    }
                                    if (xdoc.DocumentElement.Attributes["DisplayName"] != null)
                                    {
                                        xdoc.DocumentElement.Attributes["DisplayName"].Value = renamedColumn.NewName;
                                    }
                                }
                                contentTypeField.InternalName = renamedColumn.NewName;
                                contentTypeField.SchemaXml = xdoc.InnerXml;
                                break;
                            }
                            catch (Exception ex)
                            {
                                Logging.LogWriteLine("Failed to rename field '{0}' in Content Type '{1}'", item.Title, contentTypeData.Name, ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to rename some of the of fields in Content Type '{0}'", contentTypeData.Name, ex);
            }
            return contentTypeData;
        }

        /// <summary>
        /// If a field is added to web, while adding this field to content, its 'hidden' and 'required' properties are set to false.
        /// Therefore we need to reset field properties set in web.
        /// </summary>
        /// <param name="spField"></param>
        /// <param name="field"></param>
        /// <param name="isHiddenPropChanged"></param>
        /// <param name="isRequiredPropChanged"></param>
        private static void ResetFieldProperties(Field spField, SPFieldData field, bool isHiddenPropChanged, bool isRequiredPropChanged)
        {
            // A set flag means the column's value differed from field, so the value before the
            // change is the negation of field's value, and this restores it. Example: a column
            // with Hidden false and field.Hidden true was set to true by UpdateFieldProperties,
            // and here goes back to false.
            try
            {
                if (isHiddenPropChanged)
                {
                    spField.Hidden = !(field.Hidden);
                    spField.SchemaXml = ReplaceXmlAttributeValue(spField.SchemaXml, "Hidden", Convert.ToString(!(field.Hidden)));
                }
                if (isRequiredPropChanged)
                {
                    spField.Required = !(field.Required);
                    spField.SchemaXml = ReplaceXmlAttributeValue(spField.SchemaXml, "Required", Convert.ToString(!(field.Required)));
                }
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to reset hidden/required property of a field: '{0}'", field.Title, ex);
            }
        }

        /// <summary>
        /// Sets or appends one attribute on the root element and returns the reserialized XML. A
        /// null input gives an empty string, and unparseable XML is logged and returned unchanged.
        /// Example: &lt;Field Hidden='TRUE'/&gt; with Hidden and 'False' returns &lt;Field
        /// Hidden="False" /&gt;.
        /// </summary>
        public static string ReplaceXmlAttributeValue(string schemaXml, string attributeName, string attributeNewValue)
        {
            try
            {
                if (schemaXml == null)
                {
                    return String.Empty;
                }
                var xml = new XmlDocument();
                xml.LoadXml(schemaXml);
                var xmlDocElement = xml.DocumentElement;
                if (xmlDocElement != null)
                {
                    var attributeCollection = xmlDocElement.Attributes;
                    if (attributeCollection[attributeName] != null)
                    {
                        attributeCollection[attributeName].Value = Convert.ToString(attributeNewValue);
                    }
                    else
                    {
                        XmlAttribute attr = xml.CreateAttribute(attributeName);
                        attr.Value = Convert.ToString(attributeNewValue);
                        attributeCollection.Append(attr);
                    }
                }
                return xml.InnerXml;
            }
            catch (Exception ex)
            {
                Logging.LogWriteLine("Failed to update SchemaXml of a field {0}", ex);
                return schemaXml;
            }
        }
        #endregion
    }
}
