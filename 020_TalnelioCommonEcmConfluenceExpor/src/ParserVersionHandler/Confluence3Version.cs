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
    }
}
