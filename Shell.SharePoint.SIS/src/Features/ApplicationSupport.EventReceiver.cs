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

namespace Shell.SharePoint.SIS.Features
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("91e03ef9-0e41-4e45-aa68-f437b2333d01")]
    public class ApplicationSupportEventReceiver : SPFeatureReceiver
    {
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                // get Web
                SPSite Site = properties.Feature.Parent as SPSite;
                // Parent is null unless this feature is site-collection scoped.
                if (Site == null)
                    throw new NullReferenceException("Site cannot be null.");

                // get Feature Properties
                SPFeaturePropertyCollection Properties = properties.Feature.Properties;

                // A null or empty "Groups" property skips everything: the admin group is neither
                // created nor set as owner.
                string Members = Properties.GetValue("Groups");

                // Add user to SP Group Admins
                if (Members != null && 0 < Members.Length)
                {
                    // open new Web
                    using (SPWeb Web = Site.OpenWeb())
                    {
                        // set AllowUnsafeUpdates to true
                        bool tmpAllowUnsafeUpdates = Web.AllowUnsafeUpdates;
                        // Needed so the object model allows group and permission changes outside a
                        // form POST.
                        Web.AllowUnsafeUpdates = true;

                        // Create the group for important application stakeholders.  This group will be set as
                        // the associated owner group for the site so that anyone added to this group will have
                        // control over these settings.
                        SecurityUtility.AddGroupToWeb("SIS Administrators", "Members of this group have full access to all settings in SIS.", "Full Control", Web);
                        // Becoming the associated owner group gives its members control of the
                        // site settings.
                        SecurityUtility.SetAssociatedOwnerGroupOnWeb("SIS Administrators", Web);

                        // Add users to whatever other groups were specified
                        string[] grps = Members.Split(';');
                        foreach (string grp in grps)
                        {
                            // Each entry from the semicolon-separated list is added to SIS
                            // Administrators. Empty parts from stray semicolons are passed on
                            // unfiltered.
                            SecurityUtility.AddUserToGroup(grp, "SIS Administrators", Web);
                        }
                        // There is no finally, so if a call above throws, AllowUnsafeUpdates is
                        // not put back before the web is disposed.
                        Web.Update();

                        // re-set AllowUnsafeUpdates to default value
                        Web.AllowUnsafeUpdates = tmpAllowUnsafeUpdates;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogToOperations(SAEFUtility.LogSiteCollection, String.Format("Error while activating feature '{0}' \n\nMessage: {1}", properties.Feature.DefinitionId, ex.Message), 20141, EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
        }


        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                // get Web
                SPSite Site = properties.Feature.Parent as SPSite;
                if (Site == null)
                    throw new NullReferenceException("Site cannot be null.");

                // get Feature Properties
                SPFeaturePropertyCollection Properties = properties.Feature.Properties;

                string Members = Properties.GetValue("Groups");

                // remove user
                if (Members != null && 0 < Members.Length)
                {
                    // open new Web
                    using (SPWeb Web = Site.OpenWeb())
                    {
                        // set AllowUnsafeUpdates to true
                        bool tmpAllowUnsafeUpdates = Web.AllowUnsafeUpdates;
                        // The previous value is restored only on success; an exception skips that.
                        Web.AllowUnsafeUpdates = true;

                        // list of user
                        string[] grps = Members.Split(';');
                        foreach (string grp in grps)
                        {
                            // Deactivation removes each listed user from the web, but the SIS
                            // Administrators group itself is left in place.
                            SecurityUtility.RemoveUserFromWeb(grp, Web);
                        }

                        // re-set AllowUnsafeUpdates to default value
                        Web.AllowUnsafeUpdates = tmpAllowUnsafeUpdates;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogToOperations(SAEFUtility.LogSiteCollection, String.Format("Error while deactivating feature '{0}' \n\nMessage: {1}", properties.Feature.DefinitionId, ex.Message), 20142, EventSeverity.Error, Log.BuildCategory("SAEF"));
                throw;
            }
        }
    }
}
