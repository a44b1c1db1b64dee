/*
 * Migrates a table-of-contents web part by copying all properties and applying the common fixes.
 * It then remaps ListID, ListType and Url through registered link lookups, writing each resolved
 * value onto the target web part. Each property is handled only when the source defines it, and an
 * unresolved lookup is reported by property name while its out value is still written.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    using System;
    using Talnelio.Common.SPS2003Handler;

    public class TableOfContentsWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);

            this.FixCommonProperties(context, sourceWebPart, targetWebPart);
            
            // ListID and Url are resolved as URL links, while ListType goes through item-link
            // resolution; empty values are skipped and keep whatever CopyAllProperties wrote.
            if (sourceWebPart.Fields.Contains("ListID"))
            {
                string strListID = sourceWebPart.GetPropertyValue("ListID");
                if (!string.IsNullOrEmpty(strListID))
                {
                    string strTargetId;
                    bool found = WebPartUtils.TryResolveUrlLink(strListID, ResourceStrings.wd(91277), out strTargetId);
                    BaseWebPartFixer.SetWebPartProperty("ListID", strTargetId, targetWebPart);
                    if (!found)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, "ListID");
                    }
                }
            }

            if (sourceWebPart.Fields.Contains("ListType"))
            {
                string strListType = sourceWebPart.GetPropertyValue("ListType");
                if (!string.IsNullOrEmpty(strListType))
                {
                    string strTargetId;
                    bool found = WebPartUtils.TryResolveItemLink(strListType, ResourceStrings.wd(91277), out strTargetId);
                    BaseWebPartFixer.SetWebPartProperty("ListType", strTargetId, targetWebPart);
                    if (!found)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, "ListType");
                    }
                }
            }

            if (sourceWebPart.Fields.Contains("Url"))
            {
                // An empty source Url is explicitly written as an empty string instead of being
                // resolved.
                if (string.IsNullOrEmpty(sourceWebPart.GetPropertyValue("Url")))
                {
                    BaseWebPartFixer.SetWebPartProperty("Url", string.Empty, targetWebPart);
                }
                else
                {
                    string strTargetUrl;
                    bool found = WebPartUtils.TryResolveUrlLink(sourceWebPart.GetPropertyValue("Url"), ResourceStrings.wd(91277), out strTargetUrl);
                    BaseWebPartFixer.SetWebPartProperty("Url", strTargetUrl, targetWebPart);
                    if (!found)
                    {
                        ReportNonResolvedProperty(context, targetWebPart, "Url");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true unconditionally, so any caller checking this property treats the fixer as
        /// requiring an HTTP context.
        /// </summary>
        public override bool RequiresHttpContext
        {
            get { return true; }
        }
    }
}
