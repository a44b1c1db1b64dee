/*
 * Holds one page's content, item, service, version and options. GetPage asks
 * ConfluenceVersionFactory for a handler matching the Confluence version, then runs it on the
 * content and item to get the page response.
 */
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public class PageHandler
    {
        private readonly string _document;
        private readonly CustomOptions _exporterOptions;
        private readonly IConfluenceVersion _version;
        private readonly Item _item;
        private readonly ConfluenceService _service;

        public PageHandler(IConfluenceVersion version, ConfluenceService service, Item item, string pageContent, CustomOptions option)
        {
            _document = pageContent;
            _version = version;
            _item = item;
            _service = service;
            _exporterOptions = option;
        }

        public PageContentResponse GetPage()
        {
            // Each call builds a new factory and handler, so nothing is reused between calls.
            return new ConfluenceVersionFactory(_version).CreateConfluenceVersionHandler(_service, _exporterOptions).Execute(_document, _item);
        }
    }
}
