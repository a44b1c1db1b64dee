/*
 * Edits the columns of one content type on a remote SharePoint list through the client object
 * model, using a single authenticated ClientContext for every query. AddRemoveContentTypeFields
 * first removes the named field links, and for non-default content types also removes list columns
 * that no other content type of the list links to. It then resolves each name to add to an
 * existing Field by trying, in turn, list fields, web fields, the source schema XML in listFields
 * and ancestor webs (through GetSPFieldByInternalNameInParentSite), and links it to the content
 * type. Names that are already linked but hidden are passed to
 * CompareHiddenPropertyAndAdjustToContentTypeListFields. Column order and default-field properties
 * are adjusted last. Failures for one name are logged and that name is skipped, and the method
 * returns an empty string whether it succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Talnelio.Common.Net3;
using Talnelio.Common.SPS2003Handler;
using Talnelio.SP2013Online.Utils;
using Microsoft.SharePoint.Client;
using Talnelio.Common.SPS2007Handler.ContentTypes;
using System.Text.RegularExpressions;
using Field = Microsoft.SharePoint.Client.Field;


namespace Talnelio.Common.SP2013OnlineHandler
{
    public partial class SP2013RemoteContentsManager : SPSContentsManager, ISPRemoteContentsManager
    {
        #region CONTENT TYPE
        /// <summary>
        /// strListName is parsed as a list GUID, and contentTypeName selects the content type
        /// within that list. Names in deleteFieldListName and addFieldListName are compared against
        /// field link names and against field internal names or titles. listFields supplies the
        /// source schema XML used to classify and resolve names. isDefaultContentType limits the
        /// method to unlinking, with no list-column deletion and no reordering.
        /// </summary>
        public string AddRemoveContentTypeFields(
            string siteUrl,
            string strListName,
            string contentTypeName,
            List<string> deleteFieldListName,
            List<string> addFieldListName,
            List<SPFieldData> listFields,
            bool isDefaultContentType)
        {

            #region handle the case that there is mapping in the the new and deleted columns (old name was the same as new name
            //After completing deleting and adding fields for each specific ContentType,
            //it calls this method to update the property of the specific default field
            //which remains in the ContentType but with a different name.

            //After applying the format schemaxml (removed the lookup and put the name we are adding),
            //then sometimes the lookup is still there and still the same name.
            //so compare between deleted and added names, and eliminate the case of failure to delete.
            //another issue was that the title was added..so after editing a field the field hidden was true.

            #endregion

            // get the web, list and content type objects in client context
            try
            {
                // Every later load and commit runs on this one context, so loads queued before a
                // single ExecuteQueryWithIncrementalRetry call are fetched in the same round trip.
                var ctxDest = Talnelio.SP2013Online.Utils.Admin.GetAuthenticatedClientContext(siteUrl);

                if (ctxDest.Web == null)
                    throw new InvalidOperationException(String.Format("Web '{0}' was not found", siteUrl));

                Web destWeb = ctxDest.Web;
                // The web's Fields collection is loaded here and again before the add loop, so the
                // add loop sees the state left by the deletions.
                ctxDest.Load(destWeb, oweb => oweb.Fields);
                ctxDest.ExecuteQueryWithIncrementalRetry();

                // strListName must be a GUID string. Otherwise new Guid throws a FormatException,
                // the outer catch logs it, and nothing is changed.
                List destList = ctxDest.Web.Lists.GetById(new Guid(strListName));
                ctxDest.Load(destList);
                ctxDest.ExecuteQueryWithIncrementalRetry();

                // The content type is looked up by display name within the list, not on the web,
                // so list-level copies of site content types are the ones edited.
                Microsoft.SharePoint.Client.ContentType destContentType = destList.ContentTypes.GetByName(contentTypeName);

                // AddFieldValidation
                if (destContentType.ReadOnly)
                {
                    // A read-only content type would reject the link changes below, so the flag is
                    // cleared and committed first. Update(false) keeps the change from being
                    // pushed to child content types.
                    destContentType.ReadOnly = false;
                    destContentType.Update(false);
                    ctxDest.ExecuteQueryWithIncrementalRetry();
                }

                // The content type's links and the list's fields are queued together and fetched
                // in the single round trip that follows.
                FieldLinkCollection destFieldLinks = destContentType.FieldLinks;
                ctxDest.Load(destFieldLinks);

                FieldCollection destFields = destList.Fields;
                ctxDest.Load(destFields);

                ctxDest.ExecuteQueryWithIncrementalRetry();

                #region delete fields
                // remove fields from content type
                for (int idx = 0;
                     idx < deleteFieldListName.Count;
                     idx++)
                {
                    try
                    {
                        // Set only when the name matches the schema Name attribute of a source
                        // field whose type is Lookup or LookupMulti. Such names skip both the
                        // unlink and the column deletion below.
                        bool isSharedLookup = false;

                        // Compared as-is with link names and with field internal names and titles,
                        // so either the internal name or the display title can select a column.
                        string strContentTypeField = deleteFieldListName[idx];

                        //To find out the Type of the field, in order to know what to do next.
                        foreach (SPFieldData listField in listFields)
                        {
                            // A SchemaXml that is not valid XML makes LoadXml throw. The per-name
                            // catch logs the error, and this name is neither unlinked nor deleted.
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(listField.SchemaXml);
                            if (doc.DocumentElement != null &&
                                doc.DocumentElement.GetAttribute("Name").Equals(strContentTypeField))
                            {
                                // The first source field whose Name matches decides the outcome,
                                // and the loop stops either way.
                                if (!listField.TypeAsString.Equals("Lookup") &&
                                    !listField.TypeAsString.Equals("LookupMulti"))
                                {
                                    break;
                                }
                                isSharedLookup = true;
                                break;
                            }
                        }

                        // This branch is reached when no source field matched or the matching
                        // field is not a lookup.
                        if (!isSharedLookup)
                        {

                            //getbyinternalnameOrTitle
                            //deletes the field link from the content type object

                            if (destFieldLinks.Any(fl => fl.Name == strContentTypeField))
                            {
                                // Only a visible link is removed, so a name whose only link is
                                // hidden stays in the content type.
                                var contentTypeField = destFieldLinks.FirstOrDefault(fl => fl.Name == strContentTypeField && !fl.Hidden);
                                if (contentTypeField != null)
                                {
                                    // Each removal is committed at once with its own round trip,
                                    // so a later failure does not undo earlier removals.
                                    contentTypeField.DeleteObject();

                                    destContentType.Update(false);
                                    ctxDest.ExecuteQueryWithIncrementalRetry();
                                }
                            }

                            // For the default content type the list column is left in place and
                            // only the link is removed.
                            if (!isDefaultContentType)
                            {
                                //deletes the field from the destination site
                                if (destFields.Any(field =>
                                    field.InternalName == strContentTypeField ||
                                    field.Title == strContentTypeField ))
                                {
                                    // The column is deleted only if no other content type of the
                                    // list still links to this name.
                                    bool canDeleteColumner = true;
                                    foreach (Microsoft.SharePoint.Client.ContentType ct in destList.ContentTypes)
                                    {
                                        if (!ct.Name.Equals(contentTypeName))
                                        {
                                            if (ct.FieldLinks.Contains(strContentTypeField))
                                            {
                                                canDeleteColumner = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (canDeleteColumner)
                                    {
                                        // Hidden or read-only list columns are never deleted, even
                                        // when no content type uses them.
                                        var spField = destFields.FirstOrDefault(field =>
                                        (field.InternalName == strContentTypeField ||
                                        field.Title == strContentTypeField) && !field.Hidden && !field.ReadOnlyField);

                                        if (spField != null)
                                        {
                                            spField.DeleteObject();

                                            // The column deletion is committed immediately, in the
                                            // same way as each link removal.
                                            destList.Update();
                                            ctxDest.ExecuteQueryWithIncrementalRetry();
                                        }
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception delEx)
                    {
                        // A failure for one name is logged with its content type and list, and the
                        // loop moves on to the next name.
                        Talnelio.SP2013Online.Utils.Logging.LogWriteLine(
                                    "Failed to delete field '{0}' from ContentType '{1}' in list '{2}'",
                                    deleteFieldListName[idx], destContentType.Name, destList.Title, delEx);
                    }
                }
                #endregion

                #region add fields
                // get content type and fields again
                destContentType = destList.ContentTypes.GetByName(contentTypeName);
                // The content type and its links are fetched again so the add loop works from the
                // state left after the deletions were committed.
                destFieldLinks = destContentType.FieldLinks;
                ctxDest.Load(destFieldLinks);
                ctxDest.ExecuteQueryWithIncrementalRetry();

                // Both the web-level and the list-level field collections are reloaded after the
                // deletions, so the lookups below do not match columns that were just removed.
                FieldCollection destSiteFields = destWeb.Fields;
                FieldCollection destListFields = destList.Fields;
                ctxDest.Load(destSiteFields);
                ctxDest.Load(destListFields);
                ctxDest.ExecuteQueryWithIncrementalRetry();

                // add fields to content type
                for (int j = 0; j < addFieldListName.Count; j++)
                {
                    // Names that are already linked go to the hidden-link branch further down
                    // instead of being resolved and added.
                    string strContentTypeField = addFieldListName[j];
                    try
                    {
                        //new content type - start
                        if (!destFieldLinks.Any(fl => fl.Name == strContentTypeField))
                        {
                            // XmlConvert.EncodeName escapes characters that are invalid in XML
                            // names into the _xHHHH_ form. For example, "My Col" becomes
                            // "My_x0020_Col", so a display-style name can still match an escaped
                            // internal name.
                            string encodedName = XmlConvert.EncodeName(strContentTypeField);
                            Field spField = null;

                            // This branch runs when a column matching the raw name, the title or
                            // the encoded name exists on the web or on the list.
                            if (destSiteFields.Any(field =>
                                    field.InternalName == strContentTypeField ||
                                    field.Title == strContentTypeField ||
                                    field.InternalName == encodedName) ||
                                destListFields.Any(field =>
                                    field.InternalName == strContentTypeField ||
                                    field.Title == strContentTypeField ||
                                    field.InternalName == encodedName))
                            {
                                // List fields are searched before web fields. If the search
                                // throws, the fallback searches web fields by raw name or title
                                // only.
                                try
                                {
                                    //try to take firstly from the list fields, to avoid taking the property of HiddenField from a wrong location
                                    spField = destListFields.FirstOrDefault(field =>
                                    field.InternalName == strContentTypeField ||
                                    field.Title == strContentTypeField ||
                                    field.InternalName == encodedName);
                                    if (spField == null)
                                    {
                                        spField = destSiteFields.FirstOrDefault(field =>
                                    field.InternalName == strContentTypeField ||
                                    field.Title == strContentTypeField ||
                                    field.InternalName == encodedName);
                                    }
                                }
                                catch (Exception)
                                {

                                    spField = destSiteFields.FirstOrDefault(field =>
                                    field.InternalName == strContentTypeField ||
                                    field.Title == strContentTypeField);
                                }
                            }
                            else
                            {
                                // No direct match was found, so the source schemas in listFields
                                // are used to work out which destination column this name
                                // corresponds to.
                                try
                                {
                                    foreach (SPFieldData listField in listFields)
                                    {
                                        XmlDocument doc = new XmlDocument();
                                        doc.LoadXml(listField.SchemaXml);
                                        if (doc.DocumentElement != null &&
                                            doc.DocumentElement.GetAttribute("Name").Equals(strContentTypeField))
                                        {
                                            // When the schema Name matches, the list column is
                                            // looked up by its StaticName. If there is none,
                                            // continue moves on to the next source field without
                                            // trying the InternalName test below for this one.
                                            string fieldStaticName = doc.DocumentElement.GetAttribute("StaticName");
                                            if (!destListFields.Any(field =>
                                                field.InternalName == fieldStaticName ||
                                                field.Title == fieldStaticName))
                                            {
                                                continue;
                                            }

                                            spField = destListFields.FirstOrDefault(field =>
                                            field.InternalName == fieldStaticName ||
                                            field.Title == fieldStaticName);
                                            break;
                                        }

                                        // Second route, matching on the source field's
                                        // InternalName. The schema Name is tried as written, then
                                        // with its escapes lowercased.
                                        if (listField.InternalName.Equals(strContentTypeField))
                                        {
                                            string internalName = doc.DocumentElement.GetAttribute("Name");
                                            if (destListFields.Any(field =>
                                                field.InternalName == internalName ||
                                                field.Title == internalName))
                                            {
                                                spField = destListFields.FirstOrDefault(field =>
                                                field.InternalName == internalName ||
                                                field.Title == internalName);
                                                break;
                                            }

                                            // retry with the escaped characters in lower case
                                            internalName = Regex.Replace(
                                                internalName,
                                                @"_x([0-9A-F]{4})_",
                                                match => match.Groups[0].Value.ToLower());

                                            if (destListFields.Any(field =>
                                                field.InternalName == internalName ||
                                                field.Title == internalName))
                                            {
                                                spField = destListFields.FirstOrDefault(field =>
                                                field.InternalName == internalName ||
                                                field.Title == internalName);
                                                break;
                                            }
                                        }
                                    }

                                    // If no source schema led to a list column, ancestor webs are
                                    // searched, starting from the parent of the list's web.
                                    if (spField == null)
                                    {
                                        spField = GetSPFieldByInternalNameInParentSite(destWeb, strContentTypeField);
                                    }
                                }
                                catch (Exception)
                                {
                                    // If the schema search throws, for example on invalid XML, the
                                    // ancestor webs are searched first and then the list's own
                                    // fields by name or title.
                                    spField = GetSPFieldByInternalNameInParentSite(destWeb, strContentTypeField);

                                    if (spField == null)
                                    {
                                        if (destListFields.Any(field =>
                                            field.InternalName == strContentTypeField ||
                                            field.Title == strContentTypeField))
                                        {
                                            spField = destListFields.FirstOrDefault(field =>
                                            field.InternalName == strContentTypeField ||
                                            field.Title == strContentTypeField);
                                        }
                                    }
                                }

                            }

                            // Last resolution step, used only when nothing above produced a field.
                            // Any exception inside it skips this name.
                            try
                            {
                                if (spField == null)
                                {
                                    // A plain list lookup by internal name or title comes first,
                                    // before the source schema is consulted again.
                                    if (destListFields.Any(field =>
                                    field.InternalName == strContentTypeField ||
                                    field.Title == strContentTypeField))
                                    {
                                        spField = destListFields.FirstOrDefault(field =>
                                        field.InternalName == strContentTypeField ||
                                        field.Title == strContentTypeField);
                                    }
                                    else
                                    {
                                        // From here the code only looks for an existing column and
                                        // does not create one. If nothing is found, spField stays
                                        // null and the name is logged as missing.
                                        Talnelio.SP2013Online.Utils.Logging.LogWriteLine("List '{0}' does not contain field. Adding new field '{1}'", destList.Title, strContentTypeField);

                                        foreach (SPFieldData listField in listFields)
                                        {
                                            XmlDocument doc = new XmlDocument();
                                            doc.LoadXml(listField.SchemaXml);
                                            if (doc.DocumentElement != null)
                                            {
                                                if (doc.DocumentElement.GetAttribute("Name").Equals(strContentTypeField) || listField.InternalName.Equals(strContentTypeField))
                                                {
                                                    // A source entry matches by schema Name or by
                                                    // InternalName. Its Title is then looked up among
                                                    // the list's columns.
                                                    if (destListFields.Any(field => field.InternalName == listField.Title || field.Title == listField.Title))
                                                    {
                                                        spField = destListFields.FirstOrDefault(field => field.InternalName == listField.Title || field.Title == listField.Title);
                                                        break;
                                                    }
                                                    #region scenarios we keep the Content Type column's names
                                                    //In case the OOTB lib or any list in a parent site, can not be deleted, 
                                                    //then its not going to be changed for the name of the column in the content type.
                                                    Web contenTypeWebToUpdate = destList.ParentWeb;
                                                    // Hex escapes in the StaticName are rewritten with
                                                    // upper-case digits and a lower-case x, for example
                                                    // "_x00c9_" becomes "_x00C9_". Escapes already in
                                                    // upper case do not match the pattern and are left
                                                    // as they are.
                                                    string strListFieldInternalName = Regex.Replace(doc.DocumentElement.GetAttribute("StaticName"), @"_x([0-9a-f]{4})_", match => match.Groups[0].Value.ToUpper().Replace("_X", "_x"));

                                                    // Walks up from the list's parent web. At the first
                                                    // web whose fields contain the source Title, the
                                                    // field is taken by the normalized static name, and
                                                    // any failure while loading a parent ends the walk
                                                    // with no field.
                                                    while (contenTypeWebToUpdate != null)
                                                    {
                                                        if (contenTypeWebToUpdate.Fields.Contains(listField.Title))
                                                        {
                                                            //update content type with field
                                                            spField = contenTypeWebToUpdate.Fields.GetByInternalNameOrTitle(strListFieldInternalName);
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            try
                                                            {
                                                                ctxDest.Load(contenTypeWebToUpdate, wo => wo.ParentWeb.Id);
                                                                ctxDest.ExecuteQueryWithIncrementalRetry();
                                                                // The parent's Id is loaded and the parent is
                                                                // reopened through the site collection, so the next
                                                                // pass checks that web's own fields.
                                                                contenTypeWebToUpdate = ctxDest.Site.OpenWebById(contenTypeWebToUpdate.ParentWeb.Id);
                                                            }
                                                            catch
                                                            {
                                                                contenTypeWebToUpdate = null;
                                                            }
                                                        }
                                                    }

                                                    // Only the first source entry that matches is used,
                                                    // whether or not the walk found a field.
                                                    break;
                                                    #endregion
                                                }
                                            }
                                        }

                                        if (spField == null)
                                        {
                                            Talnelio.SP2013Online.Utils.Logging.LogWriteLine("Field {0} does not exists", strContentTypeField);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed lookup is logged and continue skips linking for this
                                // name only.
                                Talnelio.SP2013Online.Utils.Logging.LogWriteLine(
                                    "Failed to obtain field {0}",
                                    strContentTypeField, ex);
                                continue;
                            }
                            if (spField != null)
                            {
                                // Only the internal name is loaded, because a field that was found
                                // by title, by encoded name or from another web needs it for the
                                // duplicate check.
                                ctxDest.Load(spField, sf => sf.InternalName);
                                ctxDest.ExecuteQueryWithIncrementalRetry();
                                // Comparing by internal name stops a second link being added when
                                // the field was resolved under a different title or an encoded
                                // name.
                                if (!destFieldLinks.Any(fl => fl.Name == spField.InternalName))
                                {
                                    FieldLinkCreationInformation fieldLinkCreation = new FieldLinkCreationInformation();
                                    fieldLinkCreation.Field = spField;

                                    // The new link is committed together with the reload of
                                    // destFieldLinks, so the duplicate checks for later names in
                                    // the loop include it.
                                    destContentType.FieldLinks.Add(fieldLinkCreation);
                                    destContentType.Update(false);

                                    ctxDest.Load(destFieldLinks);
                                    ctxDest.ExecuteQueryWithIncrementalRetry();
                                }
                            }
                        }
                        else if (destFieldLinks.Any(fl => fl.Name == strContentTypeField))
                        {
                            #region case we have a Column in the Field Links collection
                            //In this case the user deleted the content type managed metadata column
                            //the column can be in several situations:
                            //1.completly deleted from the destination location (content type and list)
                            if (destSiteFields.Any(field =>
                                    field.Title == strContentTypeField ||
                                    field.InternalName == strContentTypeField))
                            {
                                // The name is already linked. Action is taken only when a
                                // web-level column with this title or internal name exists and the
                                // link is currently hidden.
                                FieldLink fl = destFieldLinks.FirstOrDefault(fld => fld.Name == strContentTypeField);
                                ctxDest.Load(fl, fx => fx.Hidden);
                                ctxDest.ExecuteQueryWithIncrementalRetry();
                                // The Hidden flag was loaded just before, so this reads the server
                                // value and not a client default.
                                if (fl.Hidden)
                                {
                                    //update the column to visible
                                    CompareHiddenPropertyAndAdjustToContentTypeListFields(ctxDest, destWeb, destList, strContentTypeField, contentTypeName);
                                }

                            }
                            #endregion
                        }
                    }
                    catch (Exception ox)
                    {
                        Talnelio.SP2013Online.Utils.Logging.LogWriteLine(
                                "Failed to add/remove field '{0}' in Content Type '{1}' list '{2}' site '{3}'",
                                strContentTypeField, contentTypeName, strListName, siteUrl, ox);
                    }

                }

                // Commits anything still queued on the content type. Next, non-default content
                // types are reordered to follow listFields. UpdatePropertyOfDefaultField then runs
                // for the columns that GetColumnsToUpdate derives from listFields and the deleted
                // names.
                destContentType.Update(false);
                ctxDest.ExecuteQueryWithIncrementalRetry();

                // The default content type keeps its current column order.
                if (!isDefaultContentType) 
                {
                    //arrange the content type columns to follow the order of the source list fields
                    SPSContentTypeUtils.ArrangeContentTypeFieldsOrder(ctxDest, destWeb, destList, contentTypeName, listFields);
                }
                #endregion

                // set the columns after the fields were added and deleted.
                UpdatePropertyOfDefaultField(siteUrl, strListName, contentTypeName, SPSContentTypeUtils.GetColumnsToUpdate(listFields, deleteFieldListName));

            }
            catch (Exception ex)
            {
                // Any failure outside the per-name handlers, such as a missing web, a list Id that
                // is not a GUID or an unknown content type, ends the whole operation and is only
                // logged.
                Talnelio.SP2013Online.Utils.Logging.LogWriteLine(
                            "Failed to add/remove fields in content type for site: '{0}' list: '{1}'",
                            siteUrl, strListName, ex);
            }
            // The caller gets the same empty string on success and on failure, so the log is the
            // only record of what happened.
            return String.Empty;
        }

        /// <summary>
        /// Recursive method, looking for the Column in the parent sites, until found or not.
        /// </summary>
        /// <param name="web"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public Field GetSPFieldByInternalNameInParentSite(Web web, string fieldName)
        {
            // The search begins at the parent of the given web, never at the web itself. Each
            // recursive call moves up one level, and the search stops at the first web containing
            // the name or when no parent can be opened.
            Field spField = null;
            try
            {
                // If the web's context is not a ClientContext, ctx is null and the Load call
                // throws. The catch then turns that into a null web and a null result.
                ClientContext ctx = web.Context as ClientContext;
                ctx.Load(web, wo => wo.ParentWeb.Id);
                ctx.ExecuteQueryWithIncrementalRetry();
                web = ctx.Site.OpenWebById(web.ParentWeb.Id);
            }
            catch
            {
                web = null;
            }
            // A web that could not be opened ends the recursion, and the method returns null.
            if (web != null && web.Fields.Contains(fieldName))
            {
                try
                {
                    // The fallback treats fieldName as a GUID string. A name that is not a GUID
                    // makes new Guid throw, and that exception is not caught inside this method.
                    spField = web.Fields.GetByInternalNameOrTitle(fieldName);
                }
                catch
                {
                    spField = web.Fields.GetById(new Guid(fieldName));
                }
            }
            else if (web != null)
            {
                //recursive
                spField = GetSPFieldByInternalNameInParentSite(web, fieldName);
            }
            // The field may belong to a web opened here rather than to the caller's web, but it is
            // tied to the same ClientContext.
            return spField;
        }


        /// <summary>
        /// Sometimes the List fields are taken from a parent content type (Title for example are OK and exist in the list level, but some are taken from the root web)
        /// How we recognize this? the HIDDEN property! It wii be On (We don't want to update the list.fields for the Title since the title is really up and works perfect!).
        /// we just need to update the Show in the site column.
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="web"></param>
        /// <param name="spList"></param>
        /// <param name="strContentTypeField"></param>
        /// <param name="contentTypeName"></param>
        public void CompareHiddenPropertyAndAdjustToContentTypeListFields(
            ClientContext ctx, Web web, List spList, string strContentTypeField, string contentTypeName)
        {
            // Any exception, including one raised when the queued field lookup actually runs on
            // the server, reaches the outer catch. It is logged and does not reach the caller.
            try
            {
                Field destField;
                try
                {
                    // The web-level column is tried first and the list-level column only if
                    // building that lookup throws. Only the Hidden flag is loaded.
                    destField = web.Fields.GetByInternalNameOrTitle(strContentTypeField);
                }
                catch
                {
                    destField = spList.Fields.GetByInternalNameOrTitle(strContentTypeField);
                }

                ctx.Load(destField, field => field.Hidden);
                ctx.ExecuteQueryWithIncrementalRetry();


                //if the field is not hidden, the field link in the content type must not be hidden either
                if (!destField.Hidden)
                {
                    Microsoft.SharePoint.Client.ContentType ctDest = spList.ContentTypes.GetByName(contentTypeName);
                    // If the content type has no link with this name, the code below still commits
                    // an unchanged content type.
                    if (ctDest.FieldLinks.Contains(strContentTypeField))
                    {
                        FieldLink ctField = ctDest.FieldLinks.GetByName(strContentTypeField);
                        ctx.Load(ctField, fl => fl.Hidden);
                        ctx.ExecuteQueryWithIncrementalRetry();
                        // The link's Hidden flag is loaded before it is set to false, and the
                        // change is committed through the content type update that follows.
                        ctField.Hidden = false;
                    }

                    ctDest.Update(false);
                    ctx.ExecuteQueryWithIncrementalRetry();
                }

            }
            catch (Exception ox)
            {
                // Failures are logged with the field and content type names, so a caller cannot
                // tell whether the link was made visible.
                Talnelio.SP2013Online.Utils.Logging.LogWriteLine(
                        "Failed to updated Hidden property of FieldLink '{0}' in ContentType '{1}",
                strContentTypeField, contentTypeName, ox);
            }
        }
        #endregion
    }
}
