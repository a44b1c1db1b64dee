/*
 * When a web-scoped feature is activated, this records a site-scoped web template configuration
 * entry: the template name, a feature id and the product version read from the SIS assembly file.
 * The entry is written only when no entry with that key exists yet, so activating again leaves the
 * stored entry unchanged. If the version cannot be read, the failure is logged and an empty
 * version is stored. Any other failure is logged to operations and rethrown, so activation fails.
 * Deactivation does nothing.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using System.Diagnostics;

namespace Shell.SharePoint.SIS.Features.CommunityTemplateProperties
{
	/// <summary>
	/// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
	/// </summary>
	/// <remarks>
	/// The GUID attached to this class may be used during packaging and should not be modified.
	/// </remarks>

	[Guid("f390c1fe-e7e8-450a-92be-18507d55aeba")]
	public class CommunityTemplatePropertiesEventReceiver : SPFeatureReceiver
	{
		/// <summary>
		/// Dependents the feature activated.
		/// </summary>
		/// <param name="properties">The properties.</param>
		[SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
		public override void FeatureActivated(SPFeatureReceiverProperties properties)
		{
			// Every failure below reaches one of the two handlers at the end, including the
			// exception thrown for a missing web; they log it and rethrow it.
			try
			{
				// The cast yields null when the feature's parent is not an SPWeb, for example when
				// it is scoped to a site collection.
				SPWeb web = properties.Feature.Parent as SPWeb;
                if (web == null)
                    throw new NullReferenceException("Web cannot be null.");

                // The manager is bound to this web, and both the lookup and the store below go
                // through it.
                SAEF.IConfigurationManager configManager = new SAEF.ConfigurationManager() { Web = web };

                // Checking for an existing key is what stops a second activation from overwriting
                // the version recorded by the first.
                if (!configManager.ContainsConfiguration("Shell.SharePoint.SAEF.WebTemp", SAEF.ConfigurationScope.Site))
                {
                    // The caller's setting is saved so the finally block can put it back whatever
                    // happens.
                    bool allowUnsafeUpdateState = web.AllowUnsafeUpdates;
                    string assemblyName = "Shell.SharePoint.SIS, Version=2.0.0.0, Culture=neutral, PublicKeyToken=0ec04893275ce800";
                    string version = string.Empty;
                    #region retrieve assembly version
                    try
                    {
                        // A reflection-only load finds the assembly's file by its strong name
                        // without running its code. The stored value is the file's product
                        // version, which can differ from the version in the name.
                        Assembly assembly = Assembly.ReflectionOnlyLoad(assemblyName);
                        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                        version = versionInfo.ProductVersion;
                    }
                    catch (Exception ex)
                    {
                        string errMessage = String.Format("An error occurred while getting the version information for the assembly '{0}'.", assemblyName);
                        SAEF.Log.LogToOperations(SAEF.SAEFUtility.LogSiteCollection, String.Format("{0}\n\nMessage: {1}", errMessage, ex.Message),
                            10168, EventSeverity.Error, SAEF.Log.BuildCategory("SAEF"));
                    }
                    #endregion
                    try
                    {
                        web.AllowUnsafeUpdates = true;
                        // If the version lookup failed, TemplateVersion is the empty string here.
                        // The key and scope match the check above, so the next activation finds
                        // this entry.
                        SAEF.WebTemplateSettings settings = new SAEF.WebTemplateSettings()
                        {
                            Key = "Shell.SharePoint.SAEF.WebTemp",
                            Scope = SAEF.ConfigurationScope.Site,
                            FeatureId = "e2b06d5e-49cb-446f-bac6-c487533b0a2f",
                            TemplateName = "SISCommunityTemplate",
                            TemplateVersion = version
                        };
                        configManager.StoreConfiguration(settings);
                    }
                    finally
                    {
                        // This runs even when StoreConfiguration throws, so the web never keeps
                        // unsafe updates switched on.
                        web.AllowUnsafeUpdates = allowUnsafeUpdateState;
                    }
                }
            }
            catch (SPException ex)
            {
                // SPException must be caught before the general handler so that its ErrorCode is
                // logged; the handler below takes every other exception.
                SAEF.Log.LogToOperations(SISUtility.LogSiteCollection, string.Format("Error while activating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}", properties.Feature.DefinitionId, ex.Message, ex.ErrorCode),
                    20122, EventSeverity.Error, SAEF.Log.BuildCategory("SAEF"));
                // A bare throw keeps the original stack trace and makes SharePoint report the
                // activation as failed.
                throw;
            }
            catch (Exception ex)
            {
                SAEF.Log.LogToOperations(SISUtility.LogSiteCollection, string.Format("Error while activating feature '{0}' \n\nMessage: {1}", properties.Feature.DefinitionId, ex.Message),
                    20122, EventSeverity.Error, SAEF.Log.BuildCategory("SAEF"));
                throw;
            }
        }

        /// <summary>
        /// Dependents the feature deactivating.
        /// </summary>
        /// <param name="properties">The properties.</param>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }
    }
}
