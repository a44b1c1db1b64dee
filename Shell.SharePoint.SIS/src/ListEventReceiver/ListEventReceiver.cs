/*
 * Configures each new document library when it is added: web template "BDR" is treated as a
 * document site and every other template as a community site. Both paths enable content types, add
 * a fixed set of custom content types, remove list content types derived from the root Document
 * type, add columns to the default view and create a "Checked Out" view. Before the custom types
 * are added, two root-web fields are hidden and linked into them. Document sites also get
 * versioning, a "Records" view and one content type dropped from the New menu order. Metadata
 * navigation is then rebuilt with a folder hierarchy plus template-specific fields. Each stage
 * logs its own event and rethrows, which stops the stages after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Shell.SharePoint.SAEF;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Workflow;
using System.Xml;
using Microsoft.Office.DocumentManagement.MetadataNavigation;

namespace Shell.SharePoint.SIS.ListEventReceiver
{
    /// <summary>
    /// List Events
    /// </summary>
    public class ListEventReceiver : SPListEventReceiver
    {
        /// <summary>
        /// The values match the 1/0 produced in ListAdded, and the enum name is written into the
        /// navigation error log.
        /// </summary>
        private enum SiteTemplate
        {
            CommunitySite = 0,
            DocumentSite = 1
        }

        /// <summary>
        /// A list was added.
        /// </summary>
        public override void ListAdded(SPListEventProperties properties)
        {

            // Lists of any other base template are ignored entirely, including the base handler
            // call and the navigation setup below.
            if (properties.List.BaseTemplate == SPListTemplateType.DocumentLibrary)
            {
                // Only the exact string "BDR" maps to DocumentSite; any other template, including
                // an empty one, becomes CommunitySite.
                SiteTemplate template = (SiteTemplate)(properties.Web.WebTemplate == "BDR" ? 1 : 0);

                if (template == SiteTemplate.CommunitySite)
                {
                    try
                    {
                        //Exclude list from offline
                        properties.List.ExcludeFromOfflineClient = true;

                        //Enable content types if activated
                        if (!properties.List.ContentTypesEnabled)
                            properties.List.ContentTypesEnabled = true;
                        // Commits offline exclusion and content-type enablement before content
                        // types are added to the list below.
                        properties.List.Update();

                        //Add the folder and unique document content type to the library
                        AddCustomContentTypes(properties, new SPContentTypeId[] { new SPContentTypeId("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c"), new SPContentTypeId("0x01010A") });

                        // The root web's Document content type (0x0101) is the parent that the
                        // removal loop below matches against.
                        var document = properties.Web.Site.RootWeb.AvailableContentTypes[new SPContentTypeId("0x0101")];

                        // Remove other types
                        SPContentType[] currentCTypes = properties.List.ContentTypes.Cast<SPContentType>().ToArray();
                        // Iterates over the array copy so that deleting from the list's collection
                        // does not disturb the enumeration. Every list content type whose parent
                        // is the root Document type is deleted.
                        foreach (var ctype in currentCTypes.Where(c => c.Parent.Id == document.Id))
                        {
                            properties.List.ContentTypes.Delete(ctype.Id);
                        }

                        // Configure default view
                        var defaultView = properties.List.DefaultView;
                        // InlineEdit takes the string "TRUE", not a bool. The field added next is
                        // the same one that AddCustomContentTypes hides from the forms.
                        defaultView.InlineEdit = "TRUE";
                        defaultView.ViewFields.Add(properties.Web.Site.RootWeb.Fields[new Guid("{5a14d1ab-1513-48c7-97b3-657a5ba6c742}")]);
                        defaultView.Update();

                        // Configure Views 

                        // CheckedOutView
                        var checkedOutView = defaultView;
                        // checkedOutView is the same object as defaultView, so the new view starts
                        // from the default view's columns with CheckoutUser moved to index 2.
                        checkedOutView.ViewFields.Add("CheckoutUser");
                        checkedOutView.ViewFields.MoveFieldTo("CheckoutUser", 2);
                        string co_viewQuery = "<Where><IsNotNull><FieldRef Name='CheckoutUser' /></IsNotNull></Where>";
                        // Copies the default view's row limit and paging; the final false keeps
                        // this from becoming the default view.
                        var co_View = properties.List.Views.Add("Checked Out", checkedOutView.ViewFields.ToStringCollection(), co_viewQuery, checkedOutView.RowLimit, checkedOutView.Paged, false);
                        co_View.InlineEdit = "TRUE";
                        co_View.Update();
                    }
                    catch (Exception ex)
                    {
                        // Logs event 20114 with the inner exception in the Error Code slot, then
                        // rethrows, so the base call and navigation setup are skipped.
                        Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("Error while configuring Community Site Document Library in 'ListEventReceiver'\n\nMessage: {0}\n\nError Code: {1}", ex.Message, ex.InnerException), 20114, EventSeverity.Error, Log.BuildCategory("SAEF"));
                        throw;
                    }
                }
                else if (template == SiteTemplate.DocumentSite)
                {
                    try
                    {
                        //Enable Versioning
                        properties.List.EnableVersioning = true;
                        // Keeps up to 5 major versions, and minor drafts for up to 5 of those
                        // majors.
                        properties.List.MajorVersionLimit = 5;
                        properties.List.EnableMinorVersions = true;
                        properties.List.MajorWithMinorVersionsLimit = 5;

                        //Enable content types if activated
                        if (!properties.List.ContentTypesEnabled)
                            properties.List.ContentTypesEnabled = true;
                        properties.List.Update();

                        // Add all custom content types
                        AddCustomContentTypes(properties, new SPContentTypeId[] {
                        new SPContentTypeId("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c0001cb1477f4dd432aa86dd56cc3887af4"),
                        new SPContentTypeId("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c0001cb1477f4dd432aa86dd56cc3887af4002de55e818c8a486f8f427909238f1b3d"),
                        new SPContentTypeId("0x01010A"),
                        new SPContentTypeId("0x0120D5200049176bba64844954af26d8731d1d2aed")});

                        // Remove from select box
                        RemoveContentTypesFromSelectionBox(properties, new SPContentTypeId[] 
                        { 
                            new SPContentTypeId("0x0101006f0a470eeb1140e7aa14f4ce8a50b54c0001cb1477f4dd432aa86dd56cc3887af4002de55e818c8a486f8f427909238f1b3d") 
                        });

                        var document = properties.Web.Site.RootWeb.AvailableContentTypes[new SPContentTypeId("0x0101")];

                        // Remove other types
                        SPContentType[] currentCTypes = properties.List.ContentTypes.Cast<SPContentType>().ToArray();
                        foreach (var ctype in currentCTypes.Where(c => c.Parent.Id == document.Id))
                        {
                            properties.List.ContentTypes.Delete(ctype.Id);
                        }

                        // Configure default view
                        var defaultView = properties.List.DefaultView;
                        defaultView.InlineEdit = "TRUE";
                        // Looks up three root-web fields by ID. The first two are also the
                        // navigation hierarchies set for document sites below.
                        defaultView.ViewFields.Add(properties.Web.Site.RootWeb.Fields[new Guid("{566FDC14-B4FA-46EE-A88E-E2AAC7AD2EAC}")]);
                        defaultView.ViewFields.Add(properties.Web.Site.RootWeb.Fields[new Guid("{627A77C6-2170-43DD-A0EF-EB6A3870EA75}")]);
                        defaultView.ViewFields.Add(properties.Web.Site.RootWeb.Fields[new Guid("{5a14d1ab-1513-48c7-97b3-657a5ba6c742}")]);
                        defaultView.Update();

                        // Configure Views 

                        // recordsview
                        string record_viewQuery = "<Where><Eq><FieldRef Name='Shell_x0020_SharePoint_x0020_SAEF_x0020_IsRecord'/><Value Type='Text'>true</Value></Eq></Where>";
                        // Filters items whose record field equals the text "true", reusing the
                        // default view's columns, row limit and paging.
                        properties.List.Views.Add("Records", defaultView.ViewFields.ToStringCollection(), record_viewQuery, defaultView.RowLimit, defaultView.Paged, false);

                        // CheckedOutView
                        var checkedOutView = defaultView;
                        checkedOutView.ViewFields.Add("CheckoutUser");
                        checkedOutView.ViewFields.MoveFieldTo("CheckoutUser", 2);
                        string co_viewQuery = "<Where><IsNotNull><FieldRef Name='CheckoutUser' /></IsNotNull></Where>";
                        var co_View = properties.List.Views.Add("Checked Out", checkedOutView.ViewFields.ToStringCollection(), co_viewQuery, checkedOutView.RowLimit, checkedOutView.Paged, false);
                        co_View.InlineEdit = "TRUE";
                        co_View.Update();
                    }
                    catch (Exception ex)
                    {
                        // Event 20115 separates document-site failures from community-site ones
                        // (20114).
                        Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("Error while configuring Document Site Document Library in 'ListEventReceiver'\n\nMessage: {0}\n\nError Code: {1}", ex.Message, ex.InnerException), 20115, EventSeverity.Error, Log.BuildCategory("SAEF"));
                        throw;
                    }
                }
                
                // Call base event handler
                base.ListAdded(properties);

                // Modify the Metadata Navigation settings and provide Folder and managed metadata column navigation options in document libraries.
                using (var web = new SPSite(properties.SiteId))
                {
                    // A fresh SPSite and SPWeb are opened from the event's IDs and disposed by the
                    // using blocks. The list is read back through them instead of through
                    // properties.List.
                    using (var localWeb = web.AllWebs[properties.WebId])
                    {
                        try
                        {
                            // Fetch the list.
                            SPList list = localWeb.Lists[properties.ListId];

                            // Fetch the Metadata Navigation settings for the list.
                            MetadataNavigationSettings mnSettings = MetadataNavigationSettings.GetMetadataNavigationSettings(list);

                            // Clear any existing hierarchies and key filters if any on the Metadata Navigation settings.
                            mnSettings.ClearConfiguredHierarchies();
                            // Clearing first means the list ends up with exactly the hierarchies
                            // added below, whatever it had before.
                            mnSettings.ClearConfiguredKeyFilters();

                            // Add the Folder hierarchy.
                            mnSettings.AddConfiguredHierarchy(MetadataNavigationHierarchy.CreateFolderHierarchy());

                            // Fields come from the root web of the newly opened SPSite (named
                            // web). Document sites get two extra hierarchies and community sites
                            // one.
                            if (template == SiteTemplate.DocumentSite)
                            {
                                // Add Managed Metadata column as hierarchies.
                                mnSettings.AddConfiguredHierarchy(new MetadataNavigationHierarchy(web.RootWeb.Fields[new Guid("{566FDC14-B4FA-46EE-A88E-E2AAC7AD2EAC}")]));
                                mnSettings.AddConfiguredHierarchy(new MetadataNavigationHierarchy(web.RootWeb.Fields[new Guid("{627A77C6-2170-43DD-A0EF-EB6A3870EA75}")]));
                            }
                            else if (template == SiteTemplate.CommunitySite)
                            {
                                mnSettings.AddConfiguredHierarchy(new MetadataNavigationHierarchy(web.RootWeb.Fields[new Guid("{2ce2f798-4e95-48f9-a317-73f854109466}")]));
                            }

                            // Update these Metadata Navigation settings.
                            MetadataNavigationSettings.SetMetadataNavigationSettings(list, mnSettings);

                            // Commit.
                            list.RootFolder.Update();
                            // Both the root folder and the list are saved to commit the new
                            // navigation settings.
                            list.Update();
                        }
                        catch (Exception ex)
                        {
                            // Event 20116 includes the enum name, CommunitySite or DocumentSite,
                            // to show which branch failed.
                            Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("Error while configuring the Metadata Navigation for the {0} Document Library in 'ListEventReceiver'\n\nMessage: {1}\n\nError Code: {2}", template.ToString(), ex.Message, ex.InnerException), 20116, EventSeverity.Error, Log.BuildCategory("SAEF"));
                            throw;
                        }
                    }
                }
            }
        }

        #region Helper Configuration Methods
        /// <summary>
        /// Sets the ShowInFileDlg attribute by loading the field's schema XML, adding the attribute
        /// to its root Field element and writing the XML back.
        /// </summary>
        private void SetShowInFileDlg(SPField f, bool value)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(f.SchemaXml);
            XmlAttribute sifdAttribute = xmlDoc.CreateAttribute("ShowInFileDlg");
            // bool.ToString gives "True" or "False", so false becomes "FALSE".
            sifdAttribute.Value = value.ToString().ToUpper();
            // Selects the root Field element; a schema without it leaves xe null, and the next
            // line throws.
            XmlNode xe = xmlDoc.SelectSingleNode("Field");
            XmlAttributeCollection collection = xe.Attributes;
            // Append replaces an existing ShowInFileDlg attribute of the same name rather than
            // adding a duplicate.
            collection.Append(sifdAttribute);
            f.SchemaXml = xe.OuterXml;
            // Update(true) pushes the schema change to lists that already use the field.
            f.Update(true);
        }
        #endregion

        #region Copy-Paste Helper Methods
        /// <summary>
        /// Hides two root-web fields from the forms and the file dialog. Then, for each ID found
        /// among the root web's available content types, it links both fields into that type and
        /// adds the type to the list. IDs that are not found are skipped without error.
        /// </summary>
        private void AddCustomContentTypes(SPListEventProperties properties, SPContentTypeId[] ctypeIds)
        {
            // Hide the metadata fields and link them to the custom content types
            SPField field = properties.Web.Site.RootWeb.Fields[new Guid("{5a14d1ab-1513-48c7-97b3-657a5ba6c742}")];
            field.ShowInNewForm = false;
            field.ShowInEditForm = false;
            // The form flags are saved before SetShowInFileDlg reads SchemaXml, so the schema it
            // rewrites already reflects them.
            field.Update();
            SetShowInFileDlg(field, false);

            SPField namingField = properties.Web.Site.RootWeb.Fields[new Guid("{b1996002-9167-45e5-a4df-b2c41c6723c7}")];
            namingField.ShowInNewForm = false;
            namingField.ShowInEditForm = false;
            // This field is hidden from the display form as well, unlike the first.
            namingField.ShowInDisplayForm = false;
            namingField.Update();
            SetShowInFileDlg(namingField, false);

            foreach (var ctypeId in ctypeIds)
            {
                SPContentType after_document = properties.Web.Site.RootWeb.AvailableContentTypes[ctypeId];
                if (after_document != null)
                {
                    after_document.FieldLinks.Add(new SPFieldLink(field));
                    after_document.FieldLinks.Add(new SPFieldLink(namingField));
                    properties.List.ContentTypes.Add(after_document);
                }
            }
        }

        /// <summary>
        /// For each ID found among the root web's available types, removes the first entry in the
        /// root folder's ContentTypeOrder whose parent is that type. The remaining order is saved
        /// as UniqueContentTypeOrder, so the type stays on the list but leaves the New menu order.
        /// </summary>
        private void RemoveContentTypesFromSelectionBox(SPListEventProperties properties, SPContentTypeId[] ctypeIds)
        {
            foreach (var ctypeId in ctypeIds)
            {
                SPContentType after_document = properties.Web.Site.RootWeb.AvailableContentTypes[ctypeId];
                if (after_document != null)
                {
                    IList<SPContentType> ctypes = properties.List.RootFolder.ContentTypeOrder;
                    foreach (var ctype in ctypes)
                    {
                        if (ctype.Parent.Id == after_document.Id)
                        {
                            ctypes.Remove(ctype);
                            // Stopping right after Remove avoids enumerating the list that was
                            // just changed, so only one match is removed per ID.
                            break;
                        }
                    }

                    // Setting UniqueContentTypeOrder gives the root folder its own order, which
                    // the following Update saves.
                    properties.List.RootFolder.UniqueContentTypeOrder = ctypes;
                    properties.List.RootFolder.Update();
                }
            }
            
        }
        #endregion
    }
}
