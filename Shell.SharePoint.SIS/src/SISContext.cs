using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Shell.SharePoint.SAEF.Util;

namespace Shell.SharePoint.SIS
{
    /// <summary>
    /// Represents the SIS context
    /// </summary>
    public class SISContext
    {
        /// <summary>
        /// Gets the current SIS Context.
        /// </summary>
        /// <value>The current SIS context.</value>
        public static SISContext Current
        {
            // A new context is created on every access; it holds no state of its own and reads
            // SPContext each time.
            get
            {
                // Make sure we are in an SPContext
                if (SPContext.Current == null)
                    throw new Exception("Empty SPContext during retrieval of current SISContext");

                // Create a new SIS context
                return new SISContext();
            }
        }

        /// <summary>
        /// Gets the SIS admin web.
        /// </summary>
        /// <value>The current SIS Admin web.</value>
        public SISAdminWeb SISAdminWeb
        {
            get
            {
                // Throws rather than returning null when the current web is not an admin web.
                if (IsCurrentWebSISAdminWeb)
                    return SISAdminWeb.GetSISAdminWeb(SPContext.Current.Web);
                else
                    throw new Exception("Current web is not a SIS Administration site");
            }
        }

        /// <summary>
        /// Gets a value indicating whether current user is sis administrator.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if current user is sis administrator; otherwise, <c>false</c>.
        /// </value>
        public bool IsCurrentUserSISAdministrator
        {
            get
            {
                return IsCurrentUserSISAdmin();
            }
        }

        /// <summary>
        /// Gets a value indicating whether current admin web is a valid SIS admin web.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if current admin web is sis admin web; otherwise, <c>false</c>.
        /// </value>
        public bool IsCurrentWebSISAdminWeb
        {
            get
            {
                return SISAdminWeb.IsSISAdminWeb(SPContext.Current.Web);
            }
        }


        /// <summary>
        /// Determines whether the current user has SIS admin permissions.
        /// </summary>
        /// <returns>Indicator</returns>
        private static bool IsCurrentUserSISAdmin()
        {
            bool isAdmin = false;

            // Check if user is a farm administrator
            if (SPFarm.Local.CurrentUserIsAdministrator(true))
                isAdmin = true;
            else
            {
                using (SPSite SISAdminWebSite = new SPSite(SISAdminWeb.GetSISAdminWebUri().OriginalString))
                {
                    isAdmin = SecurityUtility.IsCurrentUserMemberOfGroup(Globals.SIS_ADMIN_GROUP_NAME, SISAdminWebSite.RootWeb);
                }
            }

            return isAdmin;
        }

        /// <summary>
        /// Ensures the administration access.
        /// </summary>
        public void EnsureAdministrationAccess()
        {
            // Checks run cheapest first; each later check runs only while access is still denied.
            bool isAdmin = false;

            try
            {
                // Process farm administrator
                if (!isAdmin)
                    isAdmin = SPFarm.Local.CurrentUserIsAdministrator(true);

                // Process site administrator of the SIS admin web, override only if need be
                if (!isAdmin)
                    isAdmin = IsCurrentWebSISAdminWeb && SPContext.Current.Web.CurrentUser.IsSiteAdmin;

                // Process SIS admin, override only if need be
                if (!isAdmin)
                    isAdmin = IsCurrentUserSISAdministrator;
            }
           
            finally
            {
                // Check if user has access
                if (!isAdmin)
                    SPUtility.HandleAccessDenied(new UnauthorizedAccessException("You have no access to this application page."));
            }

        }

    }
}
