/*
 * Activating this feature on a web adds two web parts to the page at the web's root default.aspx
 * and repositions an existing content query web part on that page. FeatureActivated gets the web
 * from the feature parent and checks that the page exists. It then works through a shared-scope
 * limited web part manager, which is disposed once the changes are made. Any exception is written
 * to the operations log under event ID 20126 and rethrown to the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Publishing.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using Shell.SharePoint.SAEF;


namespace Shell.SharePoint.SIS.Features.DocumentTemplateHomePage
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>
    [Guid("c7d289c2-19b7-46f1-80cf-5c24af32ffa8")]
    public class DocumentTemplateHomePageEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPWeb web = properties.Feature.Parent as SPWeb;
                // The `as` cast gives null when the feature parent is not an SPWeb, so a feature
                // activated at any other scope stops here.
                if (web == null) throw new NullReferenceException("Web cannot be null.");

                //Checks for the existence of the default.aspx page in the document template.
                string pageUrl = SISUtility.CombineUrl(web.RootFolder.ServerRelativeUrl, "default.aspx");

                SPFile defaultPage = web.GetFile(pageUrl);
                // GetFile can return an SPFile object for a URL where no file exists, so the
                // Exists check is what actually detects a missing page.
                if (defaultPage == null || !defaultPage.Exists)
                {
                    throw new NullReferenceException(string.Format("No page exists at {0} on document template web {1}.", pageUrl, web.Url));
                }

                // Shared scope means the changes apply to every user of the page, not to one
                // user's personal view.
                using (var limitedWebPartManager = defaultPage.GetLimitedWebPartManager(PersonalizationScope.Shared))
                {
                    // Add Business Process
                    global::Shell.SharePoint.SIS.SISBusinessProcessTemplateWebPart.SISBusinessProcessTemplateWebPart bpTemplate = new global::Shell.SharePoint.SIS.SISBusinessProcessTemplateWebPart.SISBusinessProcessTemplateWebPart();
                    // The business process part goes into the Top_Left zone at index 1; the site
                    // information part goes into Top_Right the same way.
                    limitedWebPartManager.AddWebPart(bpTemplate, "Top_Left", 1);

                    // Add Site Information
                    global::Shell.SharePoint.SIS.SISSiteInformationWebPart.SISSiteInformationWebPart siteInformation = new global::Shell.SharePoint.SIS.SISSiteInformationWebPart.SISSiteInformationWebPart();
                    siteInformation.Title = "Site Information";
                    limitedWebPartManager.AddWebPart(siteInformation, "Top_Right", 1);

                    // Move the existing "Modified By Me" content query web part below the business process web part.
                    foreach (System.Web.UI.WebControls.WebParts.WebPart webPartOrg in limitedWebPartManager.WebParts)
                    {
                        // The exact type comparison skips subclasses of ContentByQueryWebPart, and
                        // the title match is ordinal and case-sensitive. Every part that passes
                        // both tests is moved.
                        if (webPartOrg.GetType() == typeof(ContentByQueryWebPart) && webPartOrg.Title.Equals("Modified By Me"))
                        {
                            // Index 4 in Top_Left places the part after the business process part
                            // added above.
                            limitedWebPartManager.MoveWebPart(webPartOrg, "Top_Left", 4);
                            // SaveChanges persists the move of this one part.
                            limitedWebPartManager.SaveChanges(webPartOrg);
                        }
                    }
                }
            }
            catch (SPException ex)
            {
                // This catch must stay ahead of the general one because SPException derives from
                // Exception; only this branch can also log the SharePoint error code.
                global::Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection
                    , String.Format(
                    "Error while activating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}",
                    properties.Feature.DefinitionId, ex.Message, ex.ErrorCode), 20126
                    , EventSeverity.Error, Log.BuildCategory("SAEF"));
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
            catch (Exception ex)
            {
                global::Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection
                    , String.Format(
                    "Error while activating feature '{0}' \n\nMessage: {1}",
                    properties.Feature.DefinitionId, ex.Message), 20126
                    , EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
        }
    }
}
