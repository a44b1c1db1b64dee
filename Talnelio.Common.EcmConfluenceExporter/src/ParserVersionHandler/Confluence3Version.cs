using Talnelio.Common.EcmConfluenceExporter.APIService;

namespace Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler
{
    public class Confluence3Version : ConfluenceVersion
    {
        /// <summary>
        /// The service argument is accepted but not stored.
        /// </summary>
        public Confluence3Version(ConfluenceService service)
        {
        }

        /// <summary>
        /// Version 3 servers store wiki markup that the server renders itself, so the content is
        /// taken as it is, with no macros to collect.
        /// </summary>
        public override PageContentResponse Execute(string pageContent, Talnelio.Common.EcmExporter.Item item)
        {
            return new PageContentResponse { Document = new System.Text.StringBuilder(pageContent ?? string.Empty) };
        }
    }
}
