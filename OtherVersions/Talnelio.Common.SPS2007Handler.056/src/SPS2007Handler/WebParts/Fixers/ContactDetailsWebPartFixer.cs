/*
 * Fixes contact-details web parts. It copies every source property except NameId and reapplies the
 * common properties. When the context is a PageContext, it turns a user or group name taken from
 * the mapping's suggestions into that principal's ID in the page's web and writes the ID to
 * NameId.
 */
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    /// <summary>
    /// Handles ContactDetailsWebPart mapping
    /// </summary>
    public class ContactDetailsWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {

            #region translate properties which do not require special handling

            // NameId is left out of the bulk copy; it is set below only when a user or group
            // resolves in the target web.
            CopyAllProperties(sourceWebPart, targetWebPart, new string[] { SharePointWebPart.Properties.NameId });
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            #endregion

            #region find user name and resolve its id in current web

            PageContext pageContext = context as PageContext;

            if (pageContext == null) return;
            if (sourceWebPart.Mapping == null) return;
            if (sourceWebPart.Mapping.Suggestions == null) return;

            string userName;

            // The PeopleName suggestion takes priority, with User as the fallback. If neither is
            // present, the method returns and NameId stays unset.
            if (sourceWebPart.Mapping.Suggestions.TryGetValue(ContactDetailsWebPartFixerSuggestions.PeopleName, out userName) == false)
            {
                if (sourceWebPart.Mapping.Suggestions.TryGetValue(ContactDetailsWebPartFixerSuggestions.User, out userName) == false)
                {
                    return;
                }
            }

            bool found = false;

            // The name counts as found if it is a valid login, or if EnsureSiteUser returns a
            // user. Any exception from EnsureSiteUser is swallowed, so a failure simply leaves
            // found false.
            using (SPSite site = new SPSite(pageContext.Web.Url))
            {
                found = SPUtility.IsLoginValid(site, userName);

                if (found == false)
                {
                    SPUser spUser = null;
                    try
                    {
                        spUser = SharePointHelper.EnsureSiteUser(pageContext.Web, userName);
                    }
                    catch { }
                    if (spUser != null)
                    {
                        found = true;
                    }
                }
            }

            if (found)
            {
                SPUser user = null;

                // The user is looked up in Web.Users first, with EnsureSiteUser as the fallback.
                // Once the name counts as found, the method returns even if both lookups fail, so
                // the group lookup is skipped.
                try
                {
                    user = pageContext.Web.Users[userName];
                }
                catch
                { }

                try
                {
                    if (user == null)
                    {
                        user = SharePointHelper.EnsureSiteUser(pageContext.Web, userName);
                    }
                }
                catch { }

                if (user != null)
                {
                    // The user's integer ID is stored as its decimal string, which
                    // SetWebPartProperty converts back to the NameId property's type.
                    SetWebPartProperty(SharePointWebPart.Properties.NameId, user.ID.ToString(), targetWebPart);
                }
                return;
            }

            //if we didn't find user, we try to find a group

            SPGroup spGroup = null;
            // The name is tried as a group only when it did not resolve as a login. A failed group
            // lookup is swallowed and leaves NameId unset.
            try
            {
                spGroup = pageContext.Web.Groups[userName];
            }
            catch { }

            if (spGroup != null)
            {
                SetWebPartProperty(SharePointWebPart.Properties.NameId, spGroup.ID.ToString(), targetWebPart);
                return;
            }

            #endregion
        }
    }
}
