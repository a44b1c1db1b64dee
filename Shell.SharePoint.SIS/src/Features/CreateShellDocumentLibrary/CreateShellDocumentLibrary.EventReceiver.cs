using System;
using System.Runtime.InteropServices;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Publishing.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Shell.SharePoint.SAEF;
using Shell.SharePoint.SAEF.Util;
using SPFieldType = Microsoft.SharePoint.SPFieldType;

namespace Shell.SharePoint.SIS.Features.CreateShellDocumentLibrary
{
    /// <summary>
    /// Feature Event Receiver for the "Create SIS Document Library" feature,
    /// which applies only to Document Sites.  It creates a SharePoint-standard
    /// document libarary named "Documents" and points the content query
    /// web parts on the default page at it.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("04129979-3460-4b60-9ff1-0508372e492c")]
    public class CreateShellDocumentLibraryEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Activate the "Create SIS Document Library" feature
        /// </summary>
        /// <param name="properties"></param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPWeb web = (SPWeb)properties.Feature.Parent;
                // Only "BDR" webs are changed; any other template just logs a warning and
                // activation still succeeds.
                if (web.WebTemplate == "BDR")
                {
                    // The existing library is found by its localized title, so the lookup works
                    // for the web's language.
                    string centralDisplayNameDocuments = SPUtility.GetLocalizedString("$Resources:dlccore,DocumentsTitle", "dlccore", web.Language);

                    // Remove the existing "Documents" library if possible
                    SPList TemplateDocumentList = web.Lists.TryGetList(centralDisplayNameDocuments);
                    Guid TemplateDocumentListId = Guid.Empty;
                    web.AllowUnsafeUpdates = true;
                    // Only an empty library is deleted. A library holding items is kept and
                    // logged, and TemplateDocumentListId stays Guid.Empty.
                    if (TemplateDocumentList != null && TemplateDocumentList.ItemCount == 0)
                    {
                        // The id is kept for the web part matching below, since the list cannot be
                        // read once it is deleted.
                        TemplateDocumentListId = TemplateDocumentList.ID; // store off the ObjectId before deletion
                        web.Lists.Delete( TemplateDocumentListId );
                    }
                    else if (TemplateDocumentList != null && TemplateDocumentList.ItemCount > 0)
                    {
                        Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("The document library '{0}' is not empty", centralDisplayNameDocuments), 20119, EventSeverity.Information, Log.BuildCategory("SAEF"));
                    }

                    // Create the "Documents" document library
                    web.Lists.Add("Documents", "Share a document with the team by adding it to this document library.", "Documents", "00BFEA71-E717-4E80-AA17-D0C71B360101", 101, "101", SPListTemplate.QuickLaunchOptions.On);

                    // point the content query web parts on the default page at the new library
                    SPList ActualDocuments = web.Lists.TryGetList("Documents");
                    if (ActualDocuments != null)
                    {
                        string defaultPageUrl = SISUtility.CombineUrl(web.RootFolder.ServerRelativeUrl, "default.aspx");
                        SPFile defaultPage = web.GetFile(defaultPageUrl);
                        // A missing default page aborts activation; the new library stays created,
                        // but AllowUnsafeUpdates is left true.
                        if ((defaultPage == null) || (!defaultPage.Exists))
                        {
                            throw new NullReferenceException(string.Format("No page exists at {0} on document template web {1}.", defaultPageUrl, web.Url));
                        }

                        using (SPLimitedWebPartManager wpmgr = defaultPage.GetLimitedWebPartManager(PersonalizationScope.Shared))
                        {
                            var count = wpmgr.WebParts.Count;

                            // important to iterate backwards because SharePoint
                            // deletes web parts if they point to an invalid list
                            // this would stop your loop if you iterate forwards!
                            for (var p = count - 1; p >= 0; p--)
                            {
                                var wp = wpmgr.WebParts[p];
                                if (wp.GetType() == typeof(ContentByQueryWebPart))
                                {
                                    // cast the Content Query web part into something we can use
                                    var cqWebPart = (ContentByQueryWebPart)wp;

                                    // Web parts with an empty ListGuid query the whole site and are
                                    // skipped; new Guid throws if a ListGuid is malformed, and that
                                    // aborts the whole activation.
                                    if (String.IsNullOrEmpty(cqWebPart.ListGuid))
                                    {
                                        continue;
                                    }
                                    var listGuid = new Guid(cqWebPart.ListGuid);
                                    // When no library was deleted, only web parts pointing at
                                    // Guid.Empty match.
                                    if (listGuid == TemplateDocumentListId)
                                    {
                                        cqWebPart.ListGuid = ActualDocuments.ID.ToString();
                                        wp = cqWebPart;
                                        wpmgr.SaveChanges(wp);
                                    }
                                }
                            }
                        }
                    }

                    // Skipped when an exception is thrown, and it sets false rather than restoring
                    // the earlier value.
                    web.AllowUnsafeUpdates = false;
                }
                else
                {
                    Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("The feature 'CreateShellDocumentLibrary' can only be activated on Document Sites."), 20117, EventSeverity.Warning, Log.BuildCategory("SAEF"));
                }
            }
            catch (SPException ex)
            {
                Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("Error while activating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}", properties.Feature.DefinitionId, ex.Message, ex.ErrorCode), 20118, EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
            catch (Exception ex)
            {
                Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("Error while activating feature '{0}' \n\nMessage: {1}", properties.Feature.DefinitionId, ex.Message), 20118, EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
        }
    }
}
