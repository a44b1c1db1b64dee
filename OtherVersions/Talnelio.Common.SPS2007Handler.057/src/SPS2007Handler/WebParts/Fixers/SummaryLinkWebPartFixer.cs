/*
 * Fixes a summary link web part by passing its GroupXML to FixerRegistry.FixGroups, which returns
 * the rewritten group XML and a list of links. When the fix fails, those links are logged through
 * DeployLog with the page, the part title and the web URL, and the property is reported. The
 * rewritten XML is written either way.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SharePointObjectResolver;

using Talnelio.Common.SPS2007.WebParts.SummaryLinks.SPSummaryLinkMain;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class SummaryLinkWebPartFixer : BaseWebPartFixer
    {
        #region IWebPartFixer Members

        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart,
                                        WebPart targetWebPart)
        {

            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);

            string groups = sourceWebPart.GetPropertyValue("GroupXML");

            if (String.IsNullOrEmpty(groups) == false)
            {
                string resultGroups;
                List<string> links;
                bool result = FixerRegistry.FixGroups(groups, "PictureLibrary", out resultGroups, out links);
                // The direct casts require a PageContext whenever FixGroups fails; any other
                // context throws InvalidCastException at this point.
                if (result == false)
                    DeployLog.LogFileEntries(((PageContext)context).Page, "SummaryLinkWebPartFixer", sourceWebPart.Title, ((PageContext)context).Web.Url, links);
                SetWebPartProperty("GroupXML", resultGroups, targetWebPart);
                if (result == false)
                    ReportNonResolvedProperty(context, targetWebPart, "GroupXML");
            }
        }

        /// <summary>
        /// Fixed at true for this fixer, with no condition.
        /// </summary>
        public override bool RequiresHttpContext
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
