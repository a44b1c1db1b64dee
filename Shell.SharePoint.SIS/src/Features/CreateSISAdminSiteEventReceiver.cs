/*
 * Feature receiver for a web application that, on activation, creates the /sites/SISAdmin site
 * collection unless it already exists, then turns on two site-collection features and two root-web
 * features inside it. The owner and the optional secondary contact are read from the feature's own
 * properties. Feature activation runs under elevated privileges once the site exists. Each feature
 * is added only when it is not already present, so activating again on an existing site does not
 * fail. Any failure is traced under the SAEF diagnostics category and rethrown, and deactivation
 * does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;

using Shell.SharePoint.SAEF;

namespace Shell.SharePoint.SIS.Features
{

    /// <summary>
    /// Only activation does work here; the fixed Guid attribute gives the class a stable identity.
    /// </summary>
    [Guid("8fcd6310-cf29-4225-b8cb-5e627d132278")]
    public class CreateSISAdminSiteEventReceiver : SPFeatureReceiver
    {
        #region Constants
        /// <summary>
        /// Passed to SPSiteCollection.Add as the new site's title, with SITE_TEMPLATE as its web
        /// template name.
        /// </summary>
        private const string SITE_TITLE          = "SIS Administration";
        private const string SITE_TEMPLATE       = "STS#1";
        #endregion

        #region Class Objects
        /// <summary>
        /// The first two ids are activated at site-collection scope and the last two on the root
        /// web.
        /// </summary>
        private Guid _premiumSiteFeatureId = new Guid("8581A8A7-CF16-4770-AC54-260265DDB0B2");
        private Guid _sisApplicationSupportFeatureId = new Guid("c76ab5b1-8d2e-451c-8bd4-50c01362dda3");
        private Guid _saefLoggerListFeatureId = new Guid("e0115d32-0b81-4cc2-9c4c-c9ba8cd2d6e3");
        private Guid _sisAdminWebFeatureId = new Guid("2dc52585-87ce-4103-bef2-462b77a21087");

        #endregion

        #region Events

        /// <summary>
        /// The link demand requires callers to hold SharePoint object model permission.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                //Create the site.

                var webapp = properties.Feature.Parent as SPWebApplication;

                // The receiver must be scoped to a web application, because the cast yields null
                // for any other parent.
                if (webapp == null)
                    throw new NullReferenceException("WebApplication cannot be null.");

                // An existing site is traced only as a warning, and control still falls through to
                // feature activation, so features missing from an earlier run are added.
                if (webapp.Sites["/sites/SISAdmin"] != null)
                {
                    SPDiagnosticsService.Local.WriteTrace(
                        20139u,
                        new SPDiagnosticsCategory("SAEF", TraceSeverity.Monitorable,
                                                  EventSeverity.Warning), TraceSeverity.Monitorable,
                        string.Format("Site '{0}' already exists on this Web Application.", "/sites/SISAdmin"));
                }
                else
                {
                    // Each contact value is read by name from the activating feature's property
                    // collection.
                    var featureProperties = properties.Feature.Properties;
                    var ownerLogin = featureProperties.GetValue("OwnerLogin");
                    var ownerName = featureProperties.GetValue("OwnerName");
                    var ownerEmail = featureProperties.GetValue("OwnerEmail");
                    var secondaryContactLogin = featureProperties.GetValue("SecondaryContactLogin");
                    var secondaryContactName = featureProperties.GetValue("SecondaryContactName");
                    var secondaryContactEmail = featureProperties.GetValue("SecondaryContactEmail");

                    // The secondary-contact overload is used only when its login is non-empty; for
                    // example, an empty SecondaryContactLogin creates the site with the owner
                    // alone. The description is empty and the locale identifier is fixed at 1033.
                    if (string.IsNullOrEmpty(secondaryContactLogin))
                        webapp.Sites.Add("/sites/SISAdmin", SITE_TITLE, string.Empty,
                                         1033u,
                                         SITE_TEMPLATE, ownerLogin, ownerName, ownerEmail);
                    else
                        webapp.Sites.Add("/sites/SISAdmin", SITE_TITLE, string.Empty,
                                         1033u,
                                         SITE_TEMPLATE, ownerLogin, ownerName, ownerEmail, secondaryContactLogin,
                                         secondaryContactName, secondaryContactEmail);
                }

                //Then activate the site and web features.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                                                         {
                                                             // The site is looked up again inside the elevated
                                                             // delegate so that its features are changed with
                                                             // elevated rights, and the using block disposes the
                                                             // SPSite when the delegate ends.
                                                             using (var newSite = webapp.Sites["/sites/SISAdmin"])
                                                             {
                                                                 // This catches the case where neither the existing
                                                                 // lookup nor Sites.Add produced a site at this URL.
                                                                 if (newSite == null)
                                                                     throw new SPException(
                                                                         "SAEF Administration site does not exist");
                                                                 // Site-collection features are activated before the
                                                                 // root-web features.
                                                                 ActivateFeatureSafely(newSite, _premiumSiteFeatureId);
                                                                 ActivateFeatureSafely(newSite, _sisApplicationSupportFeatureId);
                                                                 ActivateFeatureSafely(newSite.RootWeb, _saefLoggerListFeatureId);
                                                                 ActivateFeatureSafely(newSite.RootWeb, _sisAdminWebFeatureId);
                                                             }
                                                         });
            }
            catch (SPException ex)
            {
                // SPException failures also record the SharePoint error code, while other
                // exceptions log only the message.
                SPDiagnosticsService.Local.WriteTrace(20140u,
                                                      new SPDiagnosticsCategory("SAEF", TraceSeverity.Unexpected,
                                                                                EventSeverity.Error),
                                                      TraceSeverity.Unexpected,
                                                      string.Format(
                                                          "Error while deactivating feature '{0}'\n\nMessage: {1}\n\nError Code: {2}",
                                                          properties.Feature.DefinitionId, ex.Message,
                                                          ex.ErrorCode));
                // The bare throw keeps the original stack and makes the activation fail.
                throw;
            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(20140u,
                                                      new SPDiagnosticsCategory("SAEF", TraceSeverity.Unexpected,
                                                                                EventSeverity.Error),
                                                      TraceSeverity.Unexpected,
                                                      string.Format("Error while activating feature '{0}'\n\nMessage: {1}",
                                                                    properties.Feature.DefinitionId, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Deactivation leaves the site collection and its activated features in place.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }
        #endregion

        #region Private Helper Methods
        /// <summary>
        /// Adds the feature to the web only when the collection lookup returns null, so calling it
        /// again for an active feature does nothing.
        /// </summary>
        private void ActivateFeatureSafely(SPWeb web, Guid featureId)
        {
            if (web.Features[featureId] == null)
                web.Features.Add(featureId);
        }

        /// <summary>
        /// Site-collection counterpart of the SPWeb overload above, with the same check-then-add
        /// rule.
        /// </summary>
        private void ActivateFeatureSafely(SPSite site, Guid featureId)
        {
            if (site.Features[featureId] == null)
                site.Features.Add(featureId);
        }
        #endregion
    }
}
