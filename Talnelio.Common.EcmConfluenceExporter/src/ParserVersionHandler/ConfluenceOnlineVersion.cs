/*
 * Turns one Confluence page's HTML into a PageContentResponse by running it through a fixed chain
 * of macro handlers. Execute first formats the raw content with ContentFormatHandler, then links
 * the handlers one after another with SetNextHandler, starting at PageLayoutHandler, and starts
 * the chain. Handlers that gather side output are kept in local variables so that their lists can
 * be copied into the response afterwards: tasks, calendars, Jira issues, SVG items, emoticon and
 * chart images, and cross-space attachments. The server version found in the constructor sets a
 * flag that is passed to several handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.Extensions;
using Talnelio.Common.EcmConfluenceExporter.Handlers;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.ParserVersionHandler
{
    /// <summary>
    /// Handle the html parsing for Confluence Online Version
    /// </summary>
    public class ConfluenceOnlineVersion : ConfluenceVersion
    {
        #region Private variables

        /// <summary>
        /// Used as the log source when building the response fails.
        /// </summary>
        private const string LogName = "Confluence  Cloud";
        private readonly ConfluenceService _service;
        private readonly CustomOptions _exporterOptions;
        /// <summary>
        /// Set once in the constructor and false unless the server is 5.3 or later; it is passed
        /// into the version-sensitive handlers.
        /// </summary>
        private readonly bool _serverVersion53OrAbove;
        /// <summary>
        /// Replaced with a new response object at the start of each Execute call, so each call
        /// starts with empty lists.
        /// </summary>
        private PageContentResponse _response = new PageContentResponse();

        #endregion

        #region Constructor


        /// <summary>
        /// MajorVersion 5 and MinorVersion 10 give Version("5.10"), which compares numerically as
        /// greater than 5.3, so the flag is set. Parts that do not form a valid version string make
        /// the Version constructor throw.
        /// </summary>
        public ConfluenceOnlineVersion(ConfluenceService service, CustomOptions option)
        {
            _exporterOptions = option;
            _service = service;

            //Check the version of the server to determine if it is 5.3 or above
            if (new Version(_service.MajorVersion + "." + _service.MinorVersion) >= new Version(5, 3))
            {
                _serverVersion53OrAbove = true;
            }
        }
        #endregion

        #region Overriden Method

        /// <summary>
        /// Process the page content for Cloud version
        /// </summary>
        /// <param name="pageContent">The page html content</param>
        /// <param name="item">The page item</param>
        /// <returns></returns>
        public override PageContentResponse Execute(string pageContent, Item item)
        {
            // A response returned by an earlier call keeps its own lists, because this call fills
            // a new object.
            _response = new PageContentResponse();
            //Create the chain of responsibility to process the macros and add the page processing result to PageContentResponse object
            var styleAttributeForUnmodernPage = "<style>#layoutTable { border:1px solid !important; border-color: #fff !important; border-collapse: collapse; }</style>";
            // Unless the target is ModernPageLibrary, a style block that gives #layoutTable a
            // white border is prepended to the content before it is parsed.
            var contentFormatHandler = new ContentFormatHandler(_exporterOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary ? pageContent : styleAttributeForUnmodernPage + pageContent) { Item = item };
            contentFormatHandler.ProcessContent();

            // The head of the chain and the only handler given the formatted Document and Item
            // here.
            var pageLayoutHandler = new PageLayoutHandler() { Document = contentFormatHandler.Document, Item = item };
            var macroCleanupHandler = new MacroCleanupHandler();
            // Handlers run in the order they are linked, so each sees the document as left by the
            // ones before it. Moving a handler changes which markup it finds.
            pageLayoutHandler.SetNextHandler(macroCleanupHandler);

            var tabMacroHandler = new TabMacroHandler();
            macroCleanupHandler.SetNextHandler(tabMacroHandler);

            // Kept in a variable because its Collection is copied into JiraIssues after the chain
            // finishes.
            var jiraMacroHandler = new NewJiraMacroHandler(_service);
            tabMacroHandler.SetNextHandler(jiraMacroHandler);

            var userListHandler = new UserListHandler(_service.BaseUrl, _service.UserName, _service.Password);
            jiraMacroHandler.SetNextHandler(userListHandler);

            var popularLabelsMacroHandler = new PopularLabelsMacroHandler(_service);
            userListHandler.SetNextHandler(popularLabelsMacroHandler);

            var favoritePageHandler = new FavoritePageHandler(_service);
            popularLabelsMacroHandler.SetNextHandler(favoritePageHandler);

            var includeMacroHandler = new IncludeMacroHandler(_service, _exporterOptions);
            favoritePageHandler.SetNextHandler(includeMacroHandler);

            var htmlIncludeMacroHandler = new HtmlIncludeMacroHandler();
            includeMacroHandler.SetNextHandler(htmlIncludeMacroHandler);

            var excerptIncludeMacroHandler = new ExcerptIncludeMacroHandler() { Service = _service };
            htmlIncludeMacroHandler.SetNextHandler(excerptIncludeMacroHandler);

            var fileViewMacroHandler = new ViewFileMacroHandler();
            excerptIncludeMacroHandler.SetNextHandler(fileViewMacroHandler);

            // Also takes the host name and the version flag, together with the credentials for its
            // own requests.
            var contentByLabelMacroHandler = new ContentByLabelMacro(_service.BaseUrl, _service.UserName, _service.Password, _serverVersion53OrAbove,_service.HostName) { Service = _service };
            fileViewMacroHandler.SetNextHandler(contentByLabelMacroHandler);

            var expandMacroHandler = new ExpandMacroHandler();
            contentByLabelMacroHandler.SetNextHandler(expandMacroHandler);

            var tableformatHandler = new TableFormatHandler();
            expandMacroHandler.SetNextHandler(tableformatHandler);

            var sectionMacroHandler = new SectionMacroHandler();
            tableformatHandler.SetNextHandler(sectionMacroHandler);

            var columnMacroHandler = new ColumnMacroHandler();
            sectionMacroHandler.SetNextHandler(columnMacroHandler);

            var panelMacroHandler = new PanelMacroHandler();
            columnMacroHandler.SetNextHandler(panelMacroHandler);

            // Receives the version flag, as do the table of contents, children display, recently
            // updated and contributors handlers below.
            var notificationMacroHandler = new NotificationMacroHandler(_serverVersion53OrAbove, _service);
            panelMacroHandler.SetNextHandler(notificationMacroHandler);

            var gliffyMacroHandler = new GliffyMacroHandler();
            notificationMacroHandler.SetNextHandler(gliffyMacroHandler);

            var imageMacroHandler = new ImageMacroHandler() { Service = _service };
            gliffyMacroHandler.SetNextHandler(imageMacroHandler);

            var anchorMacroHandler = new AnchorMacroHandler() { Service = _service };
            imageMacroHandler.SetNextHandler(anchorMacroHandler);

            var pageTreeMacroHandler = new PageTreeMacroHandler(_service.BaseUrl, _service.UserName, _service.Password, _service);
            anchorMacroHandler.SetNextHandler(pageTreeMacroHandler);

            var linkMacroHandler = new LinkMacroHandler() { Service = _service };
            pageTreeMacroHandler.SetNextHandler(linkMacroHandler);

            var pagePropertiesReportMacroHandler = new PagePropertiesReportMacroHandler(_service);
            linkMacroHandler.SetNextHandler(pagePropertiesReportMacroHandler);

            var emoticonMacroHandler = new EmoticonMacroHandler() { Service = _service };
            pagePropertiesReportMacroHandler.SetNextHandler(emoticonMacroHandler);

            var codeMacroHandler = new CodeMacroHandler();
            emoticonMacroHandler.SetNextHandler(codeMacroHandler);

            var htmlMacroHandler = new HtmlMacroHandler();
            codeMacroHandler.SetNextHandler(htmlMacroHandler);

            var iframeHandler = new IFrameMacroHandler();
            htmlMacroHandler.SetNextHandler(iframeHandler);

            var tableOfContentMacroHandler = new TableOfContentMacroHandler(_service, _serverVersion53OrAbove, _exporterOptions);
            iframeHandler.SetNextHandler(tableOfContentMacroHandler);

            var childrenDisplayMacroHandler = new ChildrenDisplayMacroHandler(_service.BaseUrl, _service.UserName, _service.Password, _serverVersion53OrAbove, _service.HostName) { Service = _service };
            tableOfContentMacroHandler.SetNextHandler(childrenDisplayMacroHandler);

            var contentReportTableMacroHandler = new ContentReportTableMacroHandler(_service.BaseUrl, _service.UserName, _service.Password) { Service = _service };
            childrenDisplayMacroHandler.SetNextHandler(contentReportTableMacroHandler);

            var recentlyUpdatedMacroHandler = new RecentlyUpdatedMacroHandler(_service.BaseUrl, _service.UserName, _service.Password, _serverVersion53OrAbove, _service);
            contentReportTableMacroHandler.SetNextHandler(recentlyUpdatedMacroHandler);

            var contributorsMacroHandler = new ContributorsMacroHandler(_service.BaseUrl, _service.UserName, _service.Password, _serverVersion53OrAbove);
            recentlyUpdatedMacroHandler.SetNextHandler(contributorsMacroHandler);

            // This handler takes the service through a lowercase service member rather than
            // Service.
            var galleryMacroHandler = new GalleryMacroHandler() { service = _service };
            contributorsMacroHandler.SetNextHandler(galleryMacroHandler);

            var calendarMacroHandler = new CalendarMacroHandler();
            galleryMacroHandler.SetNextHandler(calendarMacroHandler);

            // Its Tasks list becomes the response's task list once the chain has run.
            var taskMacroHandler = new TaskMacroHandler() { Service = _service };
            calendarMacroHandler.SetNextHandler(taskMacroHandler);

            var tinyMacroHandler = new TinyMacroHandlers() { Service = _service };
            taskMacroHandler.SetNextHandler(tinyMacroHandler);

            var userProfileMacroHandler = new ProfileMacroHandler() { Service = _service };
            tinyMacroHandler.SetNextHandler(userProfileMacroHandler);

            var mediaMacroHandler = new MediaMacroHandler() { Service = _service };
            userProfileMacroHandler.SetNextHandler(mediaMacroHandler);

            var attachmentMacroHandler = new AttachmentMacroHandler() { Service = _service };
            mediaMacroHandler.SetNextHandler(attachmentMacroHandler);

            var statusMacroHandler = new StatusMacroHandler(_exporterOptions) { Service = _service };
            attachmentMacroHandler.SetNextHandler(statusMacroHandler);

            var labelHandler = new LabelHandler();
            statusMacroHandler.SetNextHandler(labelHandler);

            // Its SvgItems are read into the response after processing.
            GenericMacroHandler genericHandler = new GenericMacroHandler(_service);
            labelHandler.SetNextHandler(genericHandler);

            var chartMacro = new ChartMacroHandler() { Service = _service };
            genericHandler.SetNextHandler(chartMacro);

            var drawIOMacro = new DrawIOMacroHandler() { Service = _service };
            // The last link in the chain.
            chartMacro.SetNextHandler(drawIOMacro);

            //Start the chain of macro processing
            pageLayoutHandler.ProcessContent();
            // Only the collection of results is guarded. An exception from the chain itself is not
            // caught here and propagates to the caller.
            try
            {
                // The final document is read back from pageLayoutHandler and turned into output by
                // the same ContentFormatHandler that prepared it.
                _response.Document = contentFormatHandler.GetProcessedPageContent(pageLayoutHandler.Document);
                _response.Tasks = taskMacroHandler.Tasks;
                _response.Calendars = calendarMacroHandler.CalendarItems;
                // A new collection is made for each call, and the handler's items are copied in
                // one by one.
                _response.JiraIssues = new IssueMacroCollection();
                foreach (var issue in jiraMacroHandler.Collection)
                    _response.JiraIssues.Add(issue);
                _response.SvgItems = genericHandler.SvgItems;
                // The emoticon list collects the emoticon handler's images (the profile and generic
                // handlers keep no image list).
                _response.EmoticonImages.AddRange(emoticonMacroHandler.MacroImages);
                // Chart images and both sets of cross-space attachments are appended to the
                // response's existing lists, link handler first and then image handler.
                _response.ChartImages.AddRange(chartMacro.ChartImages);
                _response.CrossSpaceAttachments.AddRange(linkMacroHandler.CrossSpaceAttachments);
                _response.CrossSpaceAttachments.AddRange(imageMacroHandler.CrossSpaceAttachments);
            }
            catch (Exception ex)
            {
                // On failure the error is logged with the item name, and the partly filled
                // response is still returned.
                Log.WriteLine(LogLevel.Error, LogName, "Failed to get the page response for item ", item.Name, ex);
            }

            //return response
            return _response;
        }
        #endregion
    }
}
