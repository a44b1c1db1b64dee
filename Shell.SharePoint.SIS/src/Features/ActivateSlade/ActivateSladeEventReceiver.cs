/*
 * When activated on a site collection's root web, this adds a fixed-id feature to that site
 * collection; on any other web it does nothing. Failures of the add itself are logged as warnings
 * and swallowed, so activation still succeeds. Failures outside the add are logged with event
 * 20121 and rethrown, so activation fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using global::Shell.SharePoint.SAEF;

namespace Shell.SharePoint.SIS.Features.ActivateSlade
{
    /// <summary>
    /// Feature receiver that activates the SLADE feature on the site collection of a root web.
    /// </summary>
    [Guid("e2bb76f0-d717-499e-9e91-b09579e6be60")]
    public class ActivateSladeEventReceiver : SPFeatureReceiver
    {
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {

            try
            {
                SPWeb web = properties.Feature.Parent as SPWeb;
                
                // This is thrown when the feature's parent is not an SPWeb; the outer general
                // catch logs it and rethrows it.
                if (web == null)
                    throw new NullReferenceException("Web cannot be null.");

                // Any exception from Features.Add, such as a feature that is not installed or
                // already active, is caught here and logged with event 20120, so it never reaches
                // the outer handlers.
                try
                {
                    if (web.IsRootWeb)
                    {
                        // Activate the Slade Feature.
                        Guid SLADE_FEATURE_ID = new Guid("f8efb552-6bbe-4b49-b67a-08f10fd9bf1f");
                        web.Site.Features.Add(SLADE_FEATURE_ID);
                    }
                }
                catch (Exception)
                {
                    Log.LogToOperations(SISUtility.LogSiteCollection, string.Format("SLADE feature could not be activated. It was not installeded, or was already activated on site {0}", web.Site.Url), 20120, EventSeverity.Warning, Log.BuildCategory("SAEF"));
                }
                
            }

            catch (SPException ex)
            {
                // SPException has its own handler only so ErrorCode can be added to the message;
                // both handlers rethrow.
                global::Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection, string.Format("Error while activating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}", properties.Feature.DefinitionId, ex.Message, ex.ErrorCode), 20121, EventSeverity.Error, global::Shell.SharePoint.SAEF.Log.BuildCategory("SAEF"));
                throw;
            }
            catch (Exception ex)
            {
                global::Shell.SharePoint.SAEF.Log.LogToOperations(SISUtility.LogSiteCollection, string.Format("Error while activating feature '{0}' \n\nMessage: {1}", properties.Feature.DefinitionId, ex.Message), 20121, EventSeverity.Error, global::Shell.SharePoint.SAEF.Log.BuildCategory("SAEF"));
                throw;
            }
        }
    }
}
