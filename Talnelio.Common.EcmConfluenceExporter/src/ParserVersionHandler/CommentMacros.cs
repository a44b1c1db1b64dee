/*
 * Turns raw page content into a PageContentResponse. A ContentFormatHandler parses it, then the
 * parsed document passes through a chain of handlers for layout, tables, sections, columns,
 * panels, images, links, emoticons, attachments and small macros. Afterwards the processed
 * document, cross-space attachments and tagged users are copied into one response object kept by
 * the instance.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.Handlers;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler
{
    public class CommentMacros : ConfluenceVersion
    {
        private const string LogName = "Confluence 5 Version";

        private readonly ConfluenceService _service;

        private readonly CustomOptions _exporterOptions;

        /// <summary>
        /// The same object is returned by every Execute call on this instance, and its lists are
        /// appended to rather than replaced.
        /// </summary>
        private readonly PageContentResponse _response = new PageContentResponse();

        private readonly bool _serverVersion53OrAbove;

        public CommentMacros(ConfluenceService service, CustomOptions option)
        {
            _exporterOptions = option;
            _service = service;

            // The version is compared as a number, so 5.3, 5.4 or 6.0 set the flag while 5.2
            // leaves it false.
            if (_service.GetMajorMinorVersion() >= 5.3)
            {
                _serverVersion53OrAbove = true;
            }
        }

        public override PageContentResponse Execute(string pageContent, Item item)
        {
            var handler = new ContentFormatHandler(pageContent){Item = item};
            handler.ProcessContent();

            // Handlers are linked head to tail with SetNextHandler, starting from
            // pageLayoutHandler; this order is the order in which they see the document.
            var pageLayoutHandler = new PageLayoutHandler {Document = handler.Document, Item = item};
            var tf = new TableFormatHandler();
            pageLayoutHandler.SetNextHandler(tf);
            var secm = new SectionMacroHandler();
            tf.SetNextHandler(secm);
            var colm = new ColumnMacroHandler();
            secm.SetNextHandler(colm);
            var pm = new PanelMacroHandler();
            colm.SetNextHandler(pm);
            var imageMacroHandler = new ImageMacroHandler {Service = _service};
            pm.SetNextHandler(imageMacroHandler);
            var lm = new LinkMacroHandler {Service = _service};
            imageMacroHandler.SetNextHandler(lm);
            var emoticon = new EmoticonMacroHandler {Service = _service};
            
            _response.EmoticonImages = emoticon.MacroImages;
            lm.SetNextHandler(emoticon);
            var am = new AttachmentMacroHandler {Service = _service};
            emoticon.SetNextHandler(am);
            var tinyMacroHandlers =
                new TinyMacroHandlers {Service = _service};
            am.SetNextHandler(tinyMacroHandlers);

            // Only the head is started here, so every link must be in place before this call.
            pageLayoutHandler.ProcessContent();

            // If building the output or collecting results throws, the error is logged with the
            // item name and the response is still returned with whatever was already set.
            try
            {
                _response.Document = handler.GetProcessedPageContent(pageLayoutHandler.Document);
                _response.CrossSpaceAttachments.AddRange(lm.CrossSpaceAttachments);
                _response.CrossSpaceAttachments.AddRange(imageMacroHandler.CrossSpaceAttachments);
                _response.TaggedUsers.AddRange(tinyMacroHandlers.TaggedUsers);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed to get the page response for item ", item.Name, ex);
            }

            return _response;
        }
    }
}
