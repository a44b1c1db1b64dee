/*
 * Extension methods on PageContentResponse that, as shown, return the same page instance
 * unchanged, so calls can be chained without altering content.
 */
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;

namespace Talnelio.Common.EcmConfluenceExporter.Extensions
{
    public static class PageContentExtensions
    {
        public static PageContentResponse ParseSectionMacro(this PageContentResponse page)
        {
            return page;
        }

        public static PageContentResponse ParseAttachmentMacro(this PageContentResponse page)
        {
            return page;
        }
    }
}
