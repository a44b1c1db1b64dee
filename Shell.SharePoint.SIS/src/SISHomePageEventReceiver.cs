/*
 * Feature receiver for a single web that builds the SISHome.aspx wiki page in the web's SitePages
 * library and makes it the web's welcome page. Activation either creates the page or strips every
 * web part from an existing one. ProvisionWikiPage then adds new web parts through a limited web
 * part manager and writes wiki markup that refers to each part by its generated Guid, so the zone
 * contents and the markup are produced in one pass. UpdateWelcomePage saves the previous welcome
 * page once in a feature property, and FeatureDeactivating reads it back to restore it. Errors are
 * logged through the SAEF Log helper and rethrown.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.Office.Excel.WebUI;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using Shell.SharePoint.SAEF;
using WebPart = Microsoft.SharePoint.WebPartPages.WebPart;

namespace Shell.SharePoint.SIS
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>
    [Guid("b9eb2244-263e-4ea0-9dc4-3771556fabd0")]
    public class SISHomePageEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// The link demand requires callers to hold SharePoint object model permission.
        /// </summary>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                // The feature must be scoped to a web; any other parent makes the cast return
                // null.
                var web = properties.Feature.Parent as SPWeb;
                if (web == null)
                    throw new NullReferenceException("Web cannot be null.");

                var pages = GetPagesList(web);
                var url = SISUtility.CombineUrl(pages.RootFolder.ServerRelativeUrl, "SISHome.aspx");
                var file = web.GetFile(url);
                SPFile page;

                // A missing page is created as a new wiki page. An existing page keeps its file,
                // but all of its web parts are deleted so that reactivation does not pile up
                // duplicates.
                if (file == null || !file.Exists)
                {
                    page = SPUtility.CreateNewWikiPage(pages, url);                    
                }
                else
                {
                    page = file;

                    using (var webMan = page.GetLimitedWebPartManager(PersonalizationScope.Shared))
                    {
                        // ToArray takes a snapshot first, because deleting parts while enumerating
                        // the live collection would change it during the loop.
                        foreach (System.Web.UI.WebControls.WebParts.WebPart part in webMan.WebParts.Cast<System.Web.UI.WebControls.WebParts.WebPart>().ToArray())
                            webMan.DeleteWebPart(part);
                    }
                }

                // The page must exist and be emptied before provisioning, and the welcome page is
                // switched only after provisioning succeeds.
                ProvisionWikiPage(web, page);

                UpdateWelcomePage(web, properties);
            }
            catch (SPException ex)
            {
                // Activation failures use event id 20102; the SPException branch also includes the
                // error code.
                Log.LogToOperations(SISUtility.LogSiteCollection,
                    String.Format("Error while activating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}",
                            properties.Feature.DefinitionId, ex.Message, ex.ErrorCode),
                                        20102,
                                        Microsoft.SharePoint.Administration.EventSeverity.Error,
                                        Log.BuildCategory("SAEF"));
                // Rethrowing makes the feature activation fail after logging.
                throw;
            }
            catch (Exception ex)
            {
                Log.LogToOperations(SISUtility.LogSiteCollection,
                    String.Format("Error while activating feature '{0}' \n\nMessage: {1}",
                            properties.Feature.DefinitionId, ex.Message),
                                        20102,
                                        Microsoft.SharePoint.Administration.EventSeverity.Error,
                                        Log.BuildCategory("SAEF"));
                throw;
            }
        }

        /// <summary>
        /// Adds the part to the zone named wpz at index 0 and returns the wiki markup placeholder
        /// that points to it. A null part or manager returns an empty paragraph and adds nothing.
        /// </summary>
        private string RenderWebPartForWikiPage(WebPart webPart, SPLimitedWebPartManager manager)
        {
            if (webPart == null)
                return "<p>&#160;</p>";

            if (manager == null)
                return "<p>&#160;</p>";

            // The ID and the markup come from one Guid. For example,
            // 0f8fad5b-d9cb-469f-a165-70867728950e gives the ID
            // g_0f8fad5b_d9cb_469f_a165_70867728950e, and the markup ids div_ and vid_ carry the
            // hyphenated form.
            Guid webPartId = Guid.NewGuid();
            string webPartName = string.Format("g_{0}", webPartId.ToString().Replace("-", "_"));
            webPart.ID = webPartName;
            manager.AddWebPart(webPart, "wpz", 0);
                
            return string.Format("<div class=\"ms-rtestate-read ms-rte-wpbox\" contentEditable=\"false\"><div class=\"ms-rtestate-read {0}\" id=\"div_{0}\"></div><div style='display:none' id=\"vid_{0}\"/></div>", webPartId.ToString("D"));
        }

        /// <summary>
        /// Same steps as RenderWebPartForWikiPage, but it accepts the base ASP.NET WebPart type so
        /// the project's custom parts can be placed.
        /// </summary>
        private string RenderCustomWebPartForWikiPage(System.Web.UI.WebControls.WebParts.WebPart webPart, SPLimitedWebPartManager manager)
        {
            if (webPart == null)
                return "<p>&#160;</p>";

            if (manager == null)
                return "<p>&#160;</p>";

            Guid webPartId = Guid.NewGuid();
            string webPartName = string.Format("g_{0}", webPartId.ToString().Replace("-", "_"));
            webPart.ID = webPartName;
            manager.AddWebPart(webPart, "wpz", 0);

            return string.Format("<div class=\"ms-rtestate-read ms-rte-wpbox\" contentEditable=\"false\"><div class=\"ms-rtestate-read {0}\" id=\"div_{0}\"></div><div style='display:none' id=\"vid_{0}\"/></div>", webPartId.ToString("D"));
        }
        /// <summary>
        /// Builds a list view part for the list, titles it with the list's title and places it like
        /// the other helpers. A null list, such as one GetListByDisplayName did not find, yields an
        /// empty paragraph.
        /// </summary>
        private string RenderListViewWebPartForWikiPage(SPList list, SPLimitedWebPartManager manager)
        {
            if (list == null)
                return "<p>&#160;</p>";

            if (manager == null)
                return "<p>&#160;</p>";

            Guid webPartId = Guid.NewGuid();
            string webPartName = string.Format("g_{0}", webPartId.ToString().Replace("-", "_"));
            
            var webPart = SPWebPartManager.CreateWebPartFromList(list, false);
            webPart.ID = webPartName;
            webPart.Title = list.Title;
            
            manager.AddWebPart(webPart, "wpz", 0);
            return string.Format("<div class=\"ms-rtestate-read ms-rte-wpbox\" contentEditable=\"false\"><div class=\"ms-rtestate-read {0}\" id=\"div_{0}\"></div><div style='display:none' id=\"vid_{0}\"/></div></div>", webPartId.ToString("D"));
        }
        /// <summary>
        /// Every part is added to the manager while the layouts array is built, before any markup
        /// is written. The finished HTML then goes into the page item's WikiField.
        /// </summary>
        private void ProvisionWikiPage(SPWeb web, SPFile page)
        {
            using (SPLimitedWebPartManager manager = page.GetLimitedWebPartManager(PersonalizationScope.Shared))
            {
                // The two custom parts are created here; the site information part is placed
                // later, in the header row.
                Shell.SharePoint.SIS.SISCommunityECSCWebPart.SISCommunityECSCWebPart webpartECSC = new SISCommunityECSCWebPart.SISCommunityECSCWebPart();
                Shell.SharePoint.SIS.SISSiteInformationWebPart.SISSiteInformationWebPart webpartSiteInformation = new SISSiteInformationWebPart.SISSiteInformationWebPart();
                
                webpartSiteInformation.Title = "Site Information";

                // Each anonymous entry is one body row, with Center filling a 70% left column and
                // Right filling a 30% right column. There are five rows: the ECSC part, Excel with
                // an image part, Contacts with Links, then Announcements, then Events.
                var layouts = new[]
                              {
                                  new
                                  {
                                      Center = RenderCustomWebPartForWikiPage(webpartECSC, manager) + "</div>",
                                      Right = "<p>&#160;</p>"
                                  },
                                  new
                                  {
                                      Center = RenderWebPartForWikiPage(new ExcelWebRenderer(){Title="Excel"}, manager) + "</div>",
                                      Right = RenderWebPartForWikiPage(new ImageWebPart() , manager)
                                  },
                                  new
                                  {
                                      Center = RenderListViewWebPartForWikiPage(GetListByDisplayName(web, "Contacts"), manager),
                                      Right = RenderListViewWebPartForWikiPage(GetListByDisplayName(web, "Links"), manager)
                                  },
                                  new
                                  {
                                      Center = RenderListViewWebPartForWikiPage(GetListByDisplayName(web, "Announcements"), manager),
                                      Right = "<p>&#160;</p>"
                                  },
                                  new
                                  {
                                      Center = RenderListViewWebPartForWikiPage(GetListByDisplayName(web, "Events"), manager),
                                      Right = "<p>&#160;</p>"
                                  }
                              };

                // The markup is written only when the page resolves to a list item, and by this
                // point the web parts are already in the zone.
                var item = page.GetListItem("WikiField");     

                if (item != null)
                {
                    var sb = new StringBuilder();
                    // The first table row holds the HTML-encoded web title on the left and the
                    // site information part on the right.
                    sb.Append("<table id=\"layoutsTable\" style=\"width: 100%\">");
                    sb.Append("<tbody>");
                    sb.Append("<tr style=\"vertical-align:top\">");
                    sb.Append("<td style=\"width: 100%\">");
                    sb.Append("<div class=\"ms-rte-layoutszone-outer\" style=\"width:100%\">");
                    sb.Append("<div class=\"ms-rte-layoutszone-inner\" style=\"min-height:60px;word-wrap:break-word\">");

                    sb.Append("<div style=\"width:70%;float:left\">");
                    sb.Append("<h1 class=\"ms-rteElement-H1B\" style=\"margin-bottom:0px;\"><span><span>");
                    // Encoding makes characters in the web title display as text rather than being
                    // parsed as markup.
                    sb.Append(SPHttpUtility.HtmlEncode(web.Title));
                    sb.Append("</span></span></h1>");
                    sb.Append("<p>&#160;</p><p>&#160;</p>");

                    sb.Append("</div>");
                    sb.Append("<div style=\"width:30%;float:right\">");
                    sb.Append(RenderCustomWebPartForWikiPage(webpartSiteInformation, manager)); 
                    sb.Append("</div>");
                    sb.Append("</div>");
                    sb.Append("</div>");
                    sb.Append("</td>");
                    sb.Append("</tr>");


                    sb.Append("<tr style=\"vertical-align:top\">");
                    sb.Append("<td style=\"width: 100%\">");
                    sb.Append("<div class=\"ms-rte-layoutszone-outer\" style=\"width:100%\">");
                    sb.Append("<div class=\"ms-rte-layoutszone-inner\" style=\"min-height:60px;word-wrap:break-word\">");

                    // Each layout row places two floated columns and then a clearing div, so the
                    // next row starts below both columns.
                    foreach (var layout in layouts)
                    {
                        sb.Append("<div style=\"width:100%\">");
                        sb.Append("<div style=\"width:70%;float:left\">");
                        sb.Append(layout.Center);
                        sb.Append("</div>");
                        sb.Append("<div style=\"width:30%;float:right\">");
                        sb.Append(layout.Right);
                        sb.Append("</div>");
                        sb.Append("<div style=\"clear:both\"></div>");
                        sb.Append("<p>&#160;</p>");
                        sb.Append("</div>");
                    }
                    sb.Append("<p>&#160;</p>");


                    sb.Append("</div>");
                    sb.Append("</div>");
                    sb.Append("</td>");
                    sb.Append("</tr>");
                    sb.Append("</tbody>");
                    sb.Append("</table>");
                    sb.Append("<span id=\"layoutsData\" style=\"display: none\">true,false,2</span>");
                    // UpdateOverwriteVersion saves the field without adding a new version of the
                    // page.
                    item["WikiField"] = sb.ToString();
                    item.UpdateOverwriteVersion();
                }   
            }
        }

        /// <summary>
        /// The original welcome page is stored only when OldWelcomePage is absent. For example, if
        /// the first activation saves default.aspx, a later reactivation keeps default.aspx instead
        /// of overwriting it with SitePages/SISHome.aspx.
        /// </summary>
        private void UpdateWelcomePage(SPWeb web, SPFeatureReceiverProperties properties)
        {
            var rootFolder = web.RootFolder;
            var originalWelcomePage = rootFolder.WelcomePage;

            var featureProperties = properties.Feature.Properties;

            if (featureProperties["OldWelcomePage"] == null)
            {
                featureProperties.Add(new SPFeatureProperty("OldWelcomePage", originalWelcomePage));
                featureProperties.Update();
            }

            // This path is relative to the web's root folder and names the same SitePages page
            // that FeatureActivated builds.
            rootFolder.WelcomePage = @"SitePages/SISHome.aspx";
            rootFolder.Update();
        }

        /// <summary>
        /// Resolves the SitePages library from the web's server-relative URL. A root web ("/") maps
        /// directly to /SitePages; any other web has SitePages joined on through
        /// SISUtility.CombineUrl.
        /// </summary>
        private static SPList GetPagesList(SPWeb web)
        {
            var pages = web.ServerRelativeUrl;

            if (pages == "/")
            {
                pages = "/SitePages";
            }
            else
            {
                pages = SISUtility.CombineUrl(pages, "SitePages");
            }

            return web.GetList(pages);
        }

        /// <summary>
        /// The Lists indexer throws when no list has that title, and the catch turns any failure
        /// into null, which the render helpers replace with an empty paragraph.
        /// </summary>
        private static SPList GetListByDisplayName(SPWeb web, string displayName)
        {
            try
            {
                return web.Lists[displayName];
            }
            catch 
            {
                return null;

            }

        }


        /// <summary>
        /// Restores the welcome page only if activation saved one, and leaves the saved property in
        /// place.
        /// </summary>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                var oldWelcomePage = properties.Feature.Properties["OldWelcomePage"];
                if (oldWelcomePage != null)
                {
                    var web = properties.Feature.Parent as SPWeb;
                    if (web == null)
                        throw new NullReferenceException("Web cannot be null.");

                    var rootFolder = web.RootFolder;
                    rootFolder.WelcomePage = oldWelcomePage.Value;
                    rootFolder.Update();
                }
            }
            catch (SPException ex)
            {
                // Deactivation failures use event id 20103, and like activation they are logged
                // and then rethrown.
                Log.LogToOperations(SISUtility.LogSiteCollection,
                    String.Format("Error while deactivating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}",
                            properties.Feature.DefinitionId, ex.Message, ex.ErrorCode),
                                        20103,
                                        Microsoft.SharePoint.Administration.EventSeverity.Error,
                                        Log.BuildCategory("SAEF"));
                throw;
            }
            catch (Exception ex)
            {
                Log.LogToOperations(SISUtility.LogSiteCollection,
                    String.Format("Error while deactivating feature '{0}' \n\nMessage: {1}",
                            properties.Feature.DefinitionId, ex.Message),
                                        20103,
                                        Microsoft.SharePoint.Administration.EventSeverity.Error,
                                        Log.BuildCategory("SAEF"));
                throw;
            }
        }
    }
}
