/*
 * Turns one page's stored content into exported HTML, plus the side collections gathered along the
 * way, for any server not handled as major version 3. Execute first formats the content with
 * ContentFormatHandler. It then wires a long chain of macro handlers through SetNextHandler,
 * starts the chain from its head, and finally copies the processed document and each handler's
 * collected items into a PageContentResponse. The server version is checked once, in the
 * constructor. The resulting flag, the shared ConfluenceService and the export options are handed
 * to the handlers that take them.
 */
using System;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.Handlers;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;

namespace Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler
{
    public class Confluence5Version : ConfluenceVersion
    {
        #region Private Members
        private const string LogName = "Confluence 5 Version";
        private readonly ConfluenceService _service;
        private readonly CustomOptions _exporterOptions;
        /// <summary>
        /// Set once in the constructor and passed to every handler that takes it, so all of them
        /// see the same answer for the whole export.
        /// </summary>
        private readonly bool _serverVersion51OrAbove;
        /// <summary>
        /// Replaced with a new response object at the start of each Execute call, so each call
        /// starts with empty lists.
        /// </summary>
        private PageContentResponse _response = new PageContentResponse();
        #endregion

        #region Constructor
        /// <summary>
        /// Keeps the service and options for every Execute call and asks the service for its
        /// version only once, not once per page.
        /// </summary>
        public Confluence5Version(ConfluenceService service, CustomOptions option)
        {
            _exporterOptions = option;
            _service = service;
            // A reported value of 5.1 or 6.0 sets the flag; 5.0 leaves it at its default, false.
            if (_service.GetMajorMinorVersion() >= 5.1)
            {
                _serverVersion51OrAbove = true;
            }
        }
        #endregion

        #region Base Class Methods Overrides
        /// <summary>
        /// Runs one page through the pipeline and returns a new PageContentResponse; each call
        /// builds a fresh set of handlers, so no handler state carries over from one page to the
        /// next.
        /// </summary>
        public override PageContentResponse Execute(String pageContent, Item item)
        {
            _response = new PageContentResponse();
            #region Confluence Handlers

            // For a ModernPageLibrary target the content passes through unchanged; for any other
            // library type, a style block giving layoutTable elements a collapsed white border is
            // put in front of it.
            var styleContent = _exporterOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary ? pageContent : "<style>.layoutTable { border:1px solid !important; border-color: #fff !important; border-collapse: collapse; }</style>" + pageContent;
            // Runs on its own, before and outside the chain, and parses the text into the document
            // that the later steps work on.
            var contentFormatHandler = new ContentFormatHandler(styleContent) { Item = item };
            contentFormatHandler.ProcessContent();
            // Head of the chain; it receives the document produced by the formatting step above.
            var completeConfluenceVersion3PageFormatHandler = new PageLayoutHandler { Document = contentFormatHandler.Document, Item = item };

            // The order of the SetNextHandler calls below is the order in which the handlers run,
            // and they change the page markup in turn. Moving a handler therefore changes what
            // markup the handlers after it see; for example, BlogPostMacroHandler runs after
            // PagePropertiesReportMacroHandler and before LinkMacroHandler.
            var macroCleanupHandler = new MacroCleanupHandler();
            completeConfluenceVersion3PageFormatHandler.SetNextHandler(macroCleanupHandler);

            var genericLozengeMacroHandler = new GenericLozengeMacroHandler(_service);
            macroCleanupHandler.SetNextHandler(genericLozengeMacroHandler);

            var viewFileMacroHandler = new ViewFileMacroHandler();
            genericLozengeMacroHandler.SetNextHandler(viewFileMacroHandler);

            var tabMacroHandler = new TabMacroHandler();
            viewFileMacroHandler.SetNextHandler(tabMacroHandler);

            var jiraMacroHandler = new JiraMacroHandler(_serverVersion51OrAbove);
            tabMacroHandler.SetNextHandler(jiraMacroHandler);

            var userListHandler = new UserListHandler(_service.BaseUrl, _service.UserName, _service.Password);
            jiraMacroHandler.SetNextHandler(userListHandler);

            var popularLabelsMacroHandler = new PopularLabelsMacroHandler(_service);
            userListHandler.SetNextHandler(popularLabelsMacroHandler);

            var favoritePageHandler = new FavoritePageHandler(_service);
            popularLabelsMacroHandler.SetNextHandler(favoritePageHandler);

            var htmlIncludeMacroHandler = new HtmlIncludeMacroHandler();
            favoritePageHandler.SetNextHandler(htmlIncludeMacroHandler);

            var excerptIncludeMacroHandler = new ExcerptIncludeMacroHandler() { Service = _service };
            htmlIncludeMacroHandler.SetNextHandler(excerptIncludeMacroHandler);

            var contentByLabelMcro = new ContentByLabelMacro(_service.BaseUrl, _service.UserName, _service.Password, _serverVersion51OrAbove, _service.HostName) { Service = _service };
            excerptIncludeMacroHandler.SetNextHandler(contentByLabelMcro);

            var expandMacroHandler = new ExpandMacroHandler();
            contentByLabelMcro.SetNextHandler(expandMacroHandler);

            var tableFormatHandler = new TableFormatHandler();
            expandMacroHandler.SetNextHandler(tableFormatHandler);

            var sectionMacroHandler = new SectionMacroHandler();
            tableFormatHandler.SetNextHandler(sectionMacroHandler);

            var columnMacroHandler = new ColumnMacroHandler();
            sectionMacroHandler.SetNextHandler(columnMacroHandler);

            var includeMacroHandler = new IncludeMacroHandler(_service, _exporterOptions);
            columnMacroHandler.SetNextHandler(includeMacroHandler);

            var panelMacroHandler = new PanelMacroHandler();
            includeMacroHandler.SetNextHandler(panelMacroHandler);

            var notificationMacroHandler = new NotificationMacroHandler(_serverVersion51OrAbove, _service);
            panelMacroHandler.SetNextHandler(notificationMacroHandler);

            var gliffyMacroHandler = new GliffyMacroHandler();
            notificationMacroHandler.SetNextHandler(gliffyMacroHandler);

            var imageMacroHandler = new ImageMacroHandler() { Service = _service };
            gliffyMacroHandler.SetNextHandler(imageMacroHandler);

            var anchorMacroHandler = new AnchorMacroHandler() { Service = _service };
            imageMacroHandler.SetNextHandler(anchorMacroHandler);

            var pageTreeMacroHandler = new PageTreeMacroHandler(_service.BaseUrl, _service.UserName, _service.Password, _service);
            anchorMacroHandler.SetNextHandler(pageTreeMacroHandler);

            var pagePropertiesReportParserHandler = new PagePropertiesReportMacroHandler(_service);
            pageTreeMacroHandler.SetNextHandler(pagePropertiesReportParserHandler);

            var blogPostParserHandler = new BlogPostMacroHandler(_service);
            pagePropertiesReportParserHandler.SetNextHandler(blogPostParserHandler);

            var linkMacroHandler = new LinkMacroHandler() { Service = _service };
            blogPostParserHandler.SetNextHandler(linkMacroHandler);

            var emoticonMacroHandler = new EmoticonMacroHandler() { Service = _service };
            // Read before the chain runs, unlike the other results, which are collected after
            // ProcessContent. The response holds the same list object, so it shows items the
            // handler later adds to that list, but not a new list the handler might put in its
            // place.
            _response.EmoticonImages = emoticonMacroHandler.MacroImages;
            linkMacroHandler.SetNextHandler(emoticonMacroHandler);

            var codeMacroHandler = new CodeMacroHandler();
            emoticonMacroHandler.SetNextHandler(codeMacroHandler);

            var htmlMacroHandler = new HtmlMacroHandler();
            codeMacroHandler.SetNextHandler(htmlMacroHandler);

            var iframeMacroHandler = new IFrameMacroHandler();
            htmlMacroHandler.SetNextHandler(iframeMacroHandler);

            var tocParserHandler = new TableOfContentMacroHandler(_service, _serverVersion51OrAbove, _exporterOptions);
            iframeMacroHandler.SetNextHandler(tocParserHandler);

            var childrenDisplayMacroHandler = new ChildrenDisplayMacroHandler(_service.BaseUrl, _service.UserName, _service.Password, _serverVersion51OrAbove, _service.HostName) { Service = _service };
            tocParserHandler.SetNextHandler(childrenDisplayMacroHandler);

            var recentlyUpdatedMacroHandler = new RecentlyUpdatedMacroHandler(_service.BaseUrl, _service.UserName, _service.Password, _serverVersion51OrAbove, _service);
            childrenDisplayMacroHandler.SetNextHandler(recentlyUpdatedMacroHandler);

            var contributorsMacroHandler = new ContributorsMacroHandler(_service.BaseUrl, _service.UserName, _service.Password, _serverVersion51OrAbove);
            recentlyUpdatedMacroHandler.SetNextHandler(contributorsMacroHandler);

            var loremIpsumMacroHandler = new LoremIpsumMacroHandler(_service, _serverVersion51OrAbove);
            contributorsMacroHandler.SetNextHandler(loremIpsumMacroHandler);

            var galleryMacroHandler = new GalleryMacroHandler() { service = _service };
            loremIpsumMacroHandler.SetNextHandler(galleryMacroHandler);

            var calendarMacroHandler = new CalendarMacroHandler() { };
            galleryMacroHandler.SetNextHandler(calendarMacroHandler);

            var taskHandler = new TaskMacroHandler() { Service = _service };
            calendarMacroHandler.SetNextHandler(taskHandler);

            var tinyMacroHandler = new TinyMacroHandlers() { Service = _service };
            taskHandler.SetNextHandler(tinyMacroHandler);

            var profileMacroHandler = new ProfileMacroHandler() { Service = _service };
            tinyMacroHandler.SetNextHandler(profileMacroHandler);

            var widgetMacroHandler = new WidgetMacroHandler(_serverVersion51OrAbove);
            profileMacroHandler.SetNextHandler(widgetMacroHandler);

            var mediaMacroHandler = new MediaMacroHandler() { Service = _service };
            widgetMacroHandler.SetNextHandler(mediaMacroHandler);

            var attachmentMacroHandler = new AttachmentMacroHandler() { Service = _service };
            mediaMacroHandler.SetNextHandler(attachmentMacroHandler);

            var statusMacroHandler = new StatusMacroHandler(_exporterOptions) { Service = _service };
            attachmentMacroHandler.SetNextHandler(statusMacroHandler);

            var labelHandler = new LabelHandler();
            statusMacroHandler.SetNextHandler(labelHandler);

            var genericMacroHandler = new GenericMacroHandler(_service);
            labelHandler.SetNextHandler(genericMacroHandler);

            var chartMacroHandler = new ChartMacroHandler() { Service = _service };
            genericMacroHandler.SetNextHandler(chartMacroHandler);

            var drawIOMacroHandler = new DrawIOMacroHandler() { Service = _service };
            chartMacroHandler.SetNextHandler(drawIOMacroHandler);

            var taskReportMacroHandler = new TasksReportMacroHandler(_service.BaseUrl, _service.UserName, _service.Password) { Service = _service };
            drawIOMacroHandler.SetNextHandler(taskReportMacroHandler);

            var contentTableMacroHandler = new ContentReportTableMacroHandler(_service.BaseUrl, _service.UserName, _service.Password) { Service = _service };
            taskReportMacroHandler.SetNextHandler(contentTableMacroHandler);


            // Only the head is started here, and everything above just builds and links the chain;
            // the handlers' results are read once this call returns.
            completeConfluenceVersion3PageFormatHandler.ProcessContent();

            #endregion

            #region Confluence Parsed Content

            try
            {
                // The processed document of the chain's head is turned back into a StringBuilder
                // by the same ContentFormatHandler that parsed it.
                _response.Document = contentFormatHandler.GetProcessedPageContent(completeConfluenceVersion3PageFormatHandler.Document);
                // Tasks, Calendars and SvgItems take the handlers' own collections, while the list
                // properties below keep the response's lists and append to them.
                _response.Tasks = taskHandler.Tasks;
                _response.Calendars = calendarMacroHandler.CalendarItems;
                _response.SvgItems = genericMacroHandler.SvgItems;
                // Cross-space attachments from three handlers are appended in the order link,
                // image, gallery.
                _response.CrossSpaceAttachments.AddRange(linkMacroHandler.CrossSpaceAttachments);
                _response.CrossSpaceAttachments.AddRange(imageMacroHandler.CrossSpaceAttachments);
                _response.CrossSpaceAttachments.AddRange(galleryMacroHandler.CrossSpaceAttachments);
                _response.ChartImages.AddRange(chartMacroHandler.ChartImages);
                _response.TaggedUsers.AddRange(tinyMacroHandler.TaggedUsers);

            }

            catch (Exception exception)
            {
                // If any step above throws, the later assignments are skipped and the response is
                // returned with whatever was set so far; its list properties still hold at least
                // the empty lists created by its constructor.
                Log.WriteLine(LogLevel.Err, LogName, "Failed to get the page response for item ", item.Name, exception);
            }

            #endregion
            // The caller keeps this object; the next Execute assigns a new one to the field, so
            // earlier results stay intact.
            return _response;
        }
        #endregion
    }
}
