/*
 * Fixes a contact-details web part by copying its fields except Email and resolving URL-like
 * common properties. It then sets Email to the ID of the user or group named by the mapping's
 * ContactName suggestion. A user is tried first, and the name counts as a user if the login is
 * valid or the user can be ensured in the web; otherwise the web's groups are searched. Without a
 * page context, a mapping or the suggestion, Email is left uncopied.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class ContactDetailsWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // Email is excluded because it is filled from the resolved contact below; if no
            // contact is found it is never set.
            CopyAllProperties(sourceWebPart, targetWebPart, new[] { "Email" });

            var pageContext = context as PageContext;

            FixCommonProperties(context, sourceWebPart, targetWebPart);

            if (pageContext == null)
                return;
            if (sourceWebPart.Mapping == null)
                return;
            if (sourceWebPart.Mapping.Suggestions == null)
                return;

            string contactName;
            // Both capitalizations of the key are accepted, ContactName first.
            if (!sourceWebPart.Mapping.Suggestions.TryGetValue("ContactName", out contactName))
            {
                if (!sourceWebPart.Mapping.Suggestions.TryGetValue("contactName", out contactName))
                {
                    return;
                }
            }
            

            bool loginValid;
            // The SPSite opened from the web URL is used only for the login check and is disposed
            // by the using block.
            using (var site = new SPSite(pageContext.Web.Url))
            {
                loginValid = SPUtility.IsLoginValid(site, contactName);
                if (!loginValid)
                {
                    SPUser user = null;
                    try
                    {
                        // A failure to ensure the user is swallowed, so the name falls through to
                        // the group lookup.
                        user = SharePointUtils.GetOrEnsureUser(pageContext.Web, contactName);
                    }
                    catch { }

                    if (user != null)
                        loginValid = true;
                }
            }

            if (loginValid)
            {
                SPUser contact = null;
                try
                {
                    // Lookup failures are swallowed so GetOrEnsureUser can be tried next.
                    contact = pageContext.Web.Users[contactName];
                }
                catch
                {
                }

                try
                {
                    if (contact == null)
                        contact = SharePointUtils.GetOrEnsureUser(pageContext.Web, contactName);
                }
                catch
                {
                }

                if (contact == null)
                    return;

                // The numeric ID, not an address, is written as text, and SetWebPartProperty
                // converts it to the property's type.
                SetWebPartProperty("Email", contact.ID.ToString(), targetWebPart);
            }
            else
            {
                SPGroup contact = null;

                try
                {
                    contact = pageContext.Web.Groups[contactName];
                }
                catch
                {
                }
                
                // A missing group ends the fix without logging, leaving Email unset.
                if (contact == null)
                    return;

                SetWebPartProperty("Email", contact.ID.ToString(), targetWebPart);
            }
        }
    }
}
