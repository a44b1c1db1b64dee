/*
 * Carries one site template as event data so handlers can read which template the event concerns.
 */
using System;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2003SiteTemplateEventArgs : EventArgs
    {
        public readonly SPS2003SiteTemplate SiteTemplate;

        public SPS2003SiteTemplateEventArgs(SPS2003SiteTemplate siteTemplate)
        {
            SiteTemplate = siteTemplate;
        }
    }
}
