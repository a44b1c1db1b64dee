using System;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint;
using System.Web;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls;

namespace Shell.SharePoint.SIS.Pages
{
    /// <summary>
    /// Admin site page that hides or rewires quick launch entries as they are added, based on SIS
    /// Administrator membership.
    /// </summary>
    public class AdminPage : WebPartPage
    {
        /// <summary>
        /// Handles the AddGroup event of the QuickLaunchNavigationManager control.
        /// Check for SIS Administrator group membership and limit visibility of the link sections accordingly.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">AddGroupEventArgs.</param>
        protected void OnAddGroup(object sender, AddGroupEventArgs e)
        {
            //Checks permissions and only makes the "Monitoring", "Adminstration", and "Security" sections visible to the SIS Administrator.
            var linkSection = e.LinkSection;
            if (linkSection != null)
            {
                // Only these three section IDs are gated; any other section keeps its own
                // visibility.
                switch (linkSection.ID)
                {
                    case "Shell.SharePoint.SIS.Monitoring":
                    case "Shell.SharePoint.SIS.Administration":
                    case "Shell.SharePoint.SIS.Security":
                        // Visibility is set both ways, so a non-administrator always has these
                        // sections hidden, even if they were visible by default.
                        linkSection.Visible = SISContext.Current.IsCurrentUserSISAdministrator;
                        break;
                }
            }
        }

        /// <summary>
        /// Handles the AddLink event of the QuickLaunchNavigationManager control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">AddLinkEventArgs.</param>
        protected void OnAddLink(object sender, AddLinkEventArgs e)
        {
            //Checks to see if the link is the "Security >> SIS Administrator" link.
            var link = e.Link;
            // The manager can raise the event without a link, so skip it.
            if (link == null) return;
            if (link.ID == "Shell.SharePoint.SIS.Security.SISAdmins")
            {
                SPGroup siteGroup = null;
                // The whole collection is scanned, so if several names end with the suffix, the
                // last match wins.
                foreach (SPGroup group in SPContext.Current.Web.SiteGroups)
                {
                    // EndsWith is case-sensitive, so a group whose name only differs in case is
                    // not matched.
                    if (group.Name.EndsWith("SIS Administrators")) siteGroup = group;
                }
                // If there is no matching group, the link keeps the URL it already had.
                if (siteGroup == null) return;
                //Sets the "SIS Administrators" group link to point directly to the "SIS Administrators" group URL.
                link.NavigateUrl = SPUrlUtility.CombineUrl(SPContext.Current.Web.ServerRelativeUrl, "/_layouts/people.aspx?MembershipGroupId=" + siteGroup.ID);
            }
        }
    }
}
