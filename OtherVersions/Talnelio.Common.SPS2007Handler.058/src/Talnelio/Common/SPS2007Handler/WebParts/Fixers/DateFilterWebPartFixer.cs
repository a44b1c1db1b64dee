/*
 * Copies all properties and applies the common fixes for a date filter part, and reports through
 * both overrides that it needs an HTTP context and browser information.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class DateFilterWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            CopyAllProperties(sourceWebPart, targetWebPart);
            FixCommonProperties(context, sourceWebPart, targetWebPart);
        }

        public override Boolean RequiresHttpContext { get { return true; } }

        public override Boolean RequiresBrowserInformation { get { return true; } }
    }
}
