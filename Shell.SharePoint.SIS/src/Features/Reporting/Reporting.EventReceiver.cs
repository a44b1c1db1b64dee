/*
 * On site-collection activation, stores a farm-scoped reporting settings object under a fixed key,
 * using a configuration manager bound to the root web. The settings hold default bounds of 1 and 5
 * and two information links. They are written only when the key is missing, so reactivating never
 * overwrites values already stored. Site.AllowUnsafeUpdates is raised for the write and restored
 * in a finally block. Failures are logged with event 20131 and rethrown, and deactivation leaves
 * the stored settings in place.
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

namespace Shell.SharePoint.SIS.Features.Reporting
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("744589e9-e302-435b-8a46-3ab77cf7bd0e")]
    public class ReportingEventReceiver : SPFeatureReceiver
    {
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                // get Web
                SPSite Site = properties.Feature.Parent as SPSite;
                if (Site == null)
                    throw new NullReferenceException("Site cannot be null.");

                // configuration manager
                IConfigurationManager m = new ConfigurationManager()
                {
                    Web = Site.RootWeb
                };

                // The check uses the same key and farm scope as the write below, so when the entry
                // already exists this whole block is skipped.
                if (!m.ContainsConfiguration("Shell.SharePoint.SIS.Reporting", ConfigurationScope.Farm))
                {
                    // The previous value is captured first so the finally block can restore it
                    // whether or not StoreConfiguration throws.
                    bool tmpAllowUnsafeUpdates = Site.AllowUnsafeUpdates;
                    try
                    {
                        Site.AllowUnsafeUpdates = true;

                        // inserting configuration
                        ReportingSettings perfReportingConfig = new ReportingSettings();
                        perfReportingConfig.Key = "Shell.SharePoint.SIS.Reporting";
                        perfReportingConfig.Scope = ConfigurationScope.Farm;
			            perfReportingConfig.GRMLower = 1;
			            perfReportingConfig.GRMHigher = 5;
			            perfReportingConfig.InfoLinkGRM = "http://intranet.example/ethicsandcompliance/records/";
			            perfReportingConfig.InfoLinkMMS = "http://intranet.example/myworkspace/organising_information/SharePoint_learning_library.html#Metadata";

                        m.StoreConfiguration(perfReportingConfig);
                    }
                    finally
                    {
                        Site.AllowUnsafeUpdates = tmpAllowUnsafeUpdates;
                    }
                }
            }
            catch (SPException ex)
            {
                // SPException has its own handler only to add ErrorCode to the message. Both
                // handlers use event 20131 and rethrow, so activation fails.
                Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("Error while activating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}", properties.Feature.DefinitionId, ex.Message, ex.ErrorCode), 20131, EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
            catch (Exception ex)
            {
                Log.LogToOperations(SISUtility.LogSiteCollection, String.Format("Error while activating feature '{0}' \n\nMessage: {1}", properties.Feature.DefinitionId, ex.Message), 20131, EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
        }


        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }
    }
}
