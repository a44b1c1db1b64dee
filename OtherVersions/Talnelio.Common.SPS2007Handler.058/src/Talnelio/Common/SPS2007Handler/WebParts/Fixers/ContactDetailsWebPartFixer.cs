/*
 * Copies a contact details web part's settings, then sets its UserGroupIDToUse to the ID of a user
 * or group on the target web. The name comes from the mapping's suggestions, UserEmail first and
 * UseAccountInformation as fallback; without a PageContext or such a suggestion nothing more is
 * done. A name that is a valid login, or can be added as a site user, is resolved to a user;
 * otherwise it is looked up as a group. If nothing is found the property stays unset, since the
 * copy step skips it.
 */
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    /// <summary>
    /// Contact Details WebPart fixer
    /// </summary>
    public class ContactDetailsWebPartFixer : BaseWebPartFixer
    {
        private const string UserGroupIDToUse = "UserGroupIDToUse";

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            // The source value is not copied; the target value is set below from the suggestion
            // instead.
            CopyAllProperties(sourceWebPart, targetWebPart, new[] {UserGroupIDToUse});

            FixCommonProperties(context, sourceWebPart, targetWebPart);
            var cnt = context as PageContext;
            if (cnt == null || sourceWebPart.Mapping == null ||
                sourceWebPart.Mapping.Suggestions == null ||
                (!sourceWebPart.Mapping.Suggestions.TryGetValue(Consts.SuggestionKeys.UserEmail, out var builtInDetailsName) &&
                 !sourceWebPart.Mapping.Suggestions.TryGetValue(Consts.SuggestionKeys.UseAccountInformation, out builtInDetailsName)))
                return;

            bool nameIsValid;
            // The login check runs against the target web's site collection, and the SPSite is
            // disposed when the block ends.
            using (var targetSite = new SPSite(cnt.Web.Url))
            {
                nameIsValid = SPUtility.IsLoginValid(targetSite, builtInDetailsName);
                if (nameIsValid == false)
                {
                    SPUser tgtUser = null;
                    try
                    {
                        // A failure here is swallowed; a name that can be added as a site user
                        // still counts as valid.
                        tgtUser = DeployerHelpers.EnsureSiteUser(cnt.Web, builtInDetailsName);
                    }
                    catch { }
                    if (tgtUser != null)
                        nameIsValid = true;
                }
            }
            if (nameIsValid)
            {
                SPUser user = null;
                try
                {
                    // The indexer throws for an unknown user; that is swallowed and EnsureSiteUser
                    // is tried next.
                    user = cnt.Web.Users[builtInDetailsName];
                }
                catch { }
                try
                {
                    if (user == null)
                        user = DeployerHelpers.EnsureSiteUser(cnt.Web, builtInDetailsName);
                }
                catch { }
                if (user != null)
                    SetWebPartProperty(UserGroupIDToUse, user.ID.ToString(), targetWebPart);
                // Returns even when no user was found, so a valid login never falls through to the
                // group lookup.
                return;
            }
            SPGroup group = null;
            try
            {
                group = cnt.Web.Groups[builtInDetailsName];
            }
            catch { }
            if (group != null)
            {
                SetWebPartProperty(UserGroupIDToUse, group.ID.ToString(), targetWebPart);
            }
        }
    }
}
