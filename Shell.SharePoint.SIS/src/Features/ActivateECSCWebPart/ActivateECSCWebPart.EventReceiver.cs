/*
 * On activation at a web, turns on a second, site-collection-scoped feature identified by a fixed
 * GUID, but only when that web is the root web of its site collection; subwebs do nothing. A
 * failure to add that feature is logged as a warning and swallowed, so activation still succeeds.
 * Other failures are logged as errors and rethrown. Deactivation does nothing, so the
 * site-collection feature stays active.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Shell.SharePoint.SAEF;
using Shell.SharePoint.SAEF.Util;

namespace Shell.SharePoint.SIS.Features.ActivateECSCWebPart
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("7ae1b9a2-e3fa-4b6d-8533-87597cb54ef2")]
    public class ActivateECSCWebPartEventReceiver : SPFeatureReceiver
    {
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                // get Web
                SPWeb web = properties.Feature.Parent as SPWeb;
                // A parent that is not an SPWeb throws here. The generic catch below logs it with
                // event 20151 and rethrows it.
                if (web == null)
                    throw new NullReferenceException("Web cannot be null.");

                try
                {
                    if (web.IsRootWeb)
                    {
                        Guid featureId = new Guid("a99522ca-efc2-4bac-aca4-7711c38ae3a4");
                        web.Site.Features.Add(featureId);
                    }
                }
                catch (Exception)
                {
                    // Reached if the feature is not installed, is already active, or fails to be
                    // added for any other reason. It is logged at warning level with event 20150,
                    // so the outer handlers never see it.
                    Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("ECSC WebPart feature could not be activated. It was not installeded, or was already activated on site {0}", web.Site.Url), 20150, EventSeverity.Warning, Log.BuildCategory("SAEF"));
                }

            }
            catch (SPException ex)
            {
                Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("Error while activating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}", properties.Feature.DefinitionId, ex.Message, ex.ErrorCode), 20151, EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
            catch (Exception ex)
            {
                Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("Error while activating feature '{0}' \n\nMessage: {1}", properties.Feature.DefinitionId, ex.Message), 20151, EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
        }


        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }
    }
}
