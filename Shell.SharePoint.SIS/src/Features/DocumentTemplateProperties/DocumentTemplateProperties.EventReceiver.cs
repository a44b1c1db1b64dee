/*
 * On web-scoped feature activation, this stores a web template settings record once per web
 * through the configuration manager. It skips the write when settings already exist under the key.
 * Otherwise it reads the product version from a named assembly's file, fills the settings and
 * stores them with unsafe updates briefly enabled. A failed version lookup is only logged, but any
 * other failure is logged and rethrown, so activation fails. Deactivation leaves the stored record
 * in place.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Reflection;
using System.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Shell.SharePoint.SAEF;
using SAEFLog = Shell.SharePoint.SAEF.Log;

namespace Shell.SharePoint.SIS.Features.DocumentTemplateProperties
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>
    [Guid("cf4a34ac-2295-4558-bf6c-0d7d65063b7d")]
    public class DocumentTemplatePropertiesEventReceiver : SPFeatureReceiver
    {
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                // Parent is a web only for a web-scoped feature; for any other scope the cast
                // yields null and the throw below fails activation through the outer catch.
                SPWeb web = properties.Feature.Parent as SPWeb;

                if (web == null) throw new NullReferenceException("Web cannot be null.");

                IConfigurationManager configManager = new ConfigurationManager() { Web = web };

                // Settings are written only when none exist under this key, so reactivating keeps
                // the first stored record, including its version.
                if (!configManager.ContainsConfiguration("Shell.SharePoint.SAEF.WebTemp", ConfigurationScope.Web))
                {
                    // Captured so the finally block restores the web's own setting instead of
                    // leaving unsafe updates enabled.
                    bool allowUnsafeUpdates = web.AllowUnsafeUpdates;

                    // Get the assembly version
                    string assemblyName = "Shell.SharePoint.SIS, Version=2.0.0.0, Culture=neutral, PublicKeyToken=0ec04893275ce800";
                    // Stays empty if the lookup below fails, and the settings are then stored with
                    // an empty template version.
                    string assemblyVersion = string.Empty;

                    try
                    {
                        // Reflection-only loading resolves the strong name to a file without
                        // running its code; the file's product version becomes the template
                        // version, not the version in the name.
                        Assembly a = Assembly.ReflectionOnlyLoad(assemblyName);
                        FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(a.Location);
                        assemblyVersion = fileVersion.ProductVersion;
                    }
                    catch (Exception ex)
                    {
                        // This failure is logged but not rethrown, so activation goes on to store
                        // the settings.
                        string msg = string.Format("An error occurred while getting the version information for the assembly '{0}'.", assemblyName);

                        /* Log an error */
                        SAEFLog.LogToOperations(
                            SAEFUtility.LogSiteCollection,
                            String.Format(
                                "{0}\n\nMessage: {1}", msg,
                                ex.Message
                            ),
                            10168,
                            Microsoft.SharePoint.Administration.EventSeverity.Error,
                            SAEFLog.BuildCategory("SAEF")
                        );
                    }

                    try
                    {
                        web.AllowUnsafeUpdates = true;

                        WebTemplateSettings settings = new WebTemplateSettings();

                        settings.Key = "Shell.SharePoint.SAEF.WebTemp";
                        settings.Scope = ConfigurationScope.Web;
                        settings.FeatureId = "e2b06d5e-49cb-446f-bac6-c487533b0a2f";
                        settings.TemplateName = "SISDocumentTemplate";
                        settings.TemplateVersion = assemblyVersion;
                        
                        // Stored at web scope under the key checked above, which makes the next
                        // activation skip this block.
                        configManager.StoreConfiguration(settings);
                    }
                    finally
                    {
                        web.AllowUnsafeUpdates = allowUnsafeUpdates;
                    }
                }
            }
            catch (SPException ex)
            {                
                /* Log an error */
                SAEFLog.LogToOperations(
                    SISUtility.LogSiteCollection,
                    String.Format(
                        "Error while activating feature '{0}' \n\nMessage: {1}\n\nError Code: {2}",
                        properties.Feature.DefinitionId,
                        ex.Message,
                        ex.ErrorCode
                    ),
                    20123,                    
                    Microsoft.SharePoint.Administration.EventSeverity.Error,
                    SAEFLog.BuildCategory("SAEF")
                );

                // A bare throw keeps the original stack and fails the activation after logging;
                // SharePoint errors are logged with their error code, other exceptions without it.
                throw;
            }
            catch (Exception ex)
            {               
                /* Log an error */
                SAEFLog.LogToOperations(
                    SISUtility.LogSiteCollection,
                    String.Format(
                        "Error while activating feature '{0}' \n\nMessage: {1}",
                        properties.Feature.DefinitionId,
                        ex.Message                        
                    ),
                    20123,                    
                    Microsoft.SharePoint.Administration.EventSeverity.Error,
                    SAEFLog.BuildCategory("SAEF")
                );

                throw;
            }
        }


        /// <summary>
        /// Does nothing, so the stored settings stay on the web after deactivation.
        /// </summary>
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }
    }
}
