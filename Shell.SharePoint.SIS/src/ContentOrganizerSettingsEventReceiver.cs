using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Workflow;

namespace Shell.SharePoint.SIS
{
    /// <summary>
    /// Feature receiver for web scoped settings to configure for the Content Organizer. At the moment is not 
    /// automatically activated through a feature element activation, because the Content Organizer
    /// string in xml feature element, only works for the site collection scoped features, even though 
    /// the scope is set to web.
    /// </summary>
    [Guid("a5a5bdcd-144e-40db-8bac-893c5caf282c")]
    public class ContentOrganizerSettingsEventReceiver : SPFeatureReceiver
    {
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {

            try
            {
                // Null when the feature is scoped above web; the NullReferenceException is logged
                // and rethrown to fail activation.
                SPWeb web = properties.Feature.Parent as SPWeb;

                if (web == null)
                    throw new NullReferenceException("Web cannot be null.");

                web.AllowUnsafeUpdates = true;

                // Store the auto folder settings
                web.Properties["_routerAutoFolderSettings"] = "<AutoFolder>"+
                    "<Properties>"+
                        "<Property Name=\"AutoFolderPropertyFormat\" Value=\"Submitted after %1\" />"+
                        "<Property Name=\"MaxFolderItems\" Value=\"4000\" />"+
                        "<Property Name=\"AutoFolderEnabled\" Value=\"True\" />"+
                    "</Properties>"+
                "</AutoFolder>";

                // Properties.Update persists the bag; web.Update follows so the web object is
                // saved too.
                web.Properties.Update();
                web.Update();
                web.AllowUnsafeUpdates = false;
            }
            catch (SPException ex)
            {
                global::Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection, string.Format("Error while activating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}", properties.Feature.DefinitionId, ex.Message, ex.ErrorCode), 20101, EventSeverity.Error, global::Shell.SharePoint.SAEF.Log.BuildCategory("SAEF"));
                // Rethrow after logging so activation fails instead of silently leaving settings
                // unset.
                throw;
            }
            catch (Exception ex)
            {
                global::Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection, string.Format("Error while activating feature '{0}' \n\nMessage: {1}", properties.Feature.DefinitionId, ex.Message), 20101, EventSeverity.Error, global::Shell.SharePoint.SAEF.Log.BuildCategory("SAEF"));
                throw;
            }
        }
    }
}
