/*
 * On activation the web's locale becomes en-GB and its regional time zone ID is set to 2. On
 * deactivation only the locale is set back, to en-US, so the time zone from activation remains in
 * place. Both handlers cast the feature parent straight to SPWeb, so a parent of any other kind
 * raises InvalidCastException, which falls to the general catch. Activation failures are logged as
 * event 20108 and deactivation failures as 20109, with both using the "activating" wording, and
 * each is then rethrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using global::Shell.SharePoint.SAEF;
using System.Globalization;

namespace Shell.SharePoint.SIS.Features.Shell.SharePoint.SIS.SetRegionalSettings
{
    [Guid("094cbd30-3b6d-4453-9fdf-fba54b4e8dd2")]
    public class SetRegionalSettingsEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// LinkDemand requires any caller that links to this method to hold SharePointPermission
        /// with ObjectModel access.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPWeb web = (SPWeb)properties.Feature.Parent;
                CultureInfo en_GB = new CultureInfo("en-GB");
                // Neither the locale nor the time zone change is stored until web.Update runs
                // below.
                web.Locale = en_GB;
                web.RegionalSettings.TimeZone.ID = 2;
                // Unsafe updates are enabled only around the Update call and switched off straight
                // after.
                web.AllowUnsafeUpdates = true;
                web.Update();
                web.AllowUnsafeUpdates = false;
            }
            catch (SPException ex)
            {
                // The SPException branch adds the error code to the message; the general branch
                // below handles every other exception type.
                global::Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection
                    , String.Format(
                    "Error while activating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}",
                    properties.Feature.DefinitionId, ex.Message, ex.ErrorCode), 20108
                    , EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
            catch (Exception ex)
            {
                global::Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection
                    , String.Format(
                    "Error while activating feature '{0}' \n\nMessage: {1}",
                    properties.Feature.DefinitionId, ex.Message), 20108
                    , EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
        }

        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPWeb web = (SPWeb)properties.Feature.Parent;
                // The time zone is not reset here, only the locale.
                CultureInfo en_US = new CultureInfo("en-US");
                web.Locale = en_US;
                web.AllowUnsafeUpdates = true;
                web.Update();
                web.AllowUnsafeUpdates = false;
            }
            catch (SPException ex)
            {
                global::Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection
                    , String.Format(
                    "Error while activating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}",
                    properties.Feature.DefinitionId, ex.Message, ex.ErrorCode), 20109
                    , EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
            catch (Exception ex)
            {
                global::Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection
                    , String.Format(
                    "Error while activating feature '{0}' \n\nMessage: {1}",
                    properties.Feature.DefinitionId, ex.Message), 20109
                    , EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
        }
    }
}
