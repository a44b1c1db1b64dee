/*
 * Builds the HTML body of an imported SharePoint page while adding its web parts through a limited
 * web part manager. Callers pass the manager to the constructor and call InitWebParts.
 * StartCreateContent then removes previously copied web parts, resets the buffer and opens the
 * table. Rows are added with CreateHeaderRow, CreateFooterRow or AddWebPart, and
 * FinishCreateContent closes the markup. AddWebPart saves each web part under a fresh GUID-based
 * ID; it then either writes a placeholder cell or records a source-to-target ID mapping used to
 * rewrite the column text. A failing web part is logged and marked on its source entry without
 * stopping the loop.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    /// <summary>
    /// General layout of the page created by the import action
    /// In case of the existing webpart zones migration the 
    /// layout keeps the content using the source zones names
    /// 
    /// The layout algorithm is as follows:
    /// Header
    /// Left Center Right
    /// Footer
    /// </summary>
    public abstract class TextLayoutBase : IDisposable
    {
        /// <summary>
        /// Stays null until InitContent runs, so StartTable, AppendContent and the row methods need
        /// StartCreateContent or InitContent first.
        /// </summary>
        private StringBuilder _content;        

        //Source webparts by target webpart
        private Dictionary<WebPart, TzSPWebPart> _targetToSourceWebParts;        

        /// <summary>
        /// A null or empty value selects the placeholder mode in AddWebPart; otherwise collected
        /// IDs are mapped into the column text.
        /// </summary>
        private string _existingContent;
        /// <summary>
        /// Used to open the web for the HTTP context in AddWebPart and added to every log message.
        /// </summary>
        private string _webpartPageUrl = string.Empty;
        
        protected TextLayoutBase(SPLimitedWebPartManager limitedWebPartManager)
        {
            WebPartManager = limitedWebPartManager;
        }

        /// <summary>
        /// Set to null by Dispose, which also disposes the manager's Web, so the manager is owned
        /// by this object.
        /// </summary>
        public SPLimitedWebPartManager WebPartManager { get; private set; }

        /// <summary>
        /// The references are stored, not copied, so Dispose later clears the caller's dictionary.
        /// </summary>
        public void InitWebParts(Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts, string pageUrl, string existingContent)
        {
            _targetToSourceWebParts = targetToSourceWebParts;
            _webpartPageUrl = pageUrl;
            _existingContent = existingContent;
        }
        
        public virtual void StartCreateContent()
        {
            // Old copies are removed before the buffer is reset, so a repeated import starts from
            // an empty page and an empty buffer.
            ClearExistingWebParts();
            InitContent();
            StartTable();
        }

        public void InitContent()
        {
            _content = new StringBuilder();
        }

        public void ClearExistingWebParts()
        {
            SharePointHelper.RemoveCopiedWebParts(WebPartManager);
        }

        /// <summary>
        /// colSize is written only into the closing HTML comment.
        /// </summary>
        public virtual void FinishCreateContent(bool existHeader, bool existFooter, int colSize)
        {
            FinishTable(existHeader, existFooter,colSize);
        }

        public void StartTable()
        {
            const string htmlStart = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\"></head><body>\r\n<table cellspacing=\"0\" border=\"0\" class=\"ms-pagetitlearea\">\r\n";
          
            _content.Append(htmlStart);
        }

        public void FinishTable(bool existHeader, bool existFooter, int colSize)
        {
            // For example, FinishTable(true, false, 3) appends the closing tags followed by "<!--
            // Header(True) Footer(False) W(3) -->".
            const string htmlEnd = "</table></body></html>\r\n<!-- Header(" + "{0}" + ") Footer(" + "{1}" + ") W({2}) -->";
            _content.Append(string.Format(htmlEnd, existHeader, existFooter, colSize)); 
        }

        public void StartFirstRow()
        {
            const string firstRow = "<tr>\r\n";
            _content.Append(firstRow);
        }

        public void CreateHeaderRow()
        {
            // A separate builder is used because AddWebPart may return a new builder after
            // rewriting IDs, and only the returned one is appended.
            var header = new StringBuilder(string.Empty);
            StartFirstRow();
            header.Append("<td colspan=2 class=\"ms-pagetitle\"");
            header = AddWebPart(header, HeaderWebParts);
            header.Append(" </td>");
            AppendContent(header);            
            FinishFirstRow();
        }

        public void CreateFooterRow()
        {
            var footer = new StringBuilder(string.Empty);
            StartFirstRow();
            footer.Append("<td colspan=2 class=\"ms-pagetitle\"");
            footer = AddWebPart(footer, FooterWebParts);
            footer.Append(" </td>");
            AppendContent(footer);
            FinishFirstRow();
        }

        public void FinishFirstRow()
        {
            _content.Append("</table>\r\n");
        }

        public StringBuilder Content
        {
            get { return _content; }
        }

        /// <summary>
        /// Method res for all column types - header, footer, center, left and right
        /// Input: column content and list of webparts
        /// Output: source html of the new SharePoint page
        /// </summary>
        public StringBuilder AddWebPart(StringBuilder column, Dictionary<WebPart, bool> webParts)
        {
            WebPart newWebpart;
            var keyToId = new Dictionary<string, string>();
            var webPartGenerator = new WebPartContentBuilder();
            // No existing content means each saved web part gets its own placeholder cell instead
            // of an ID mapping.
            var databaseMigration = string.IsNullOrEmpty(_existingContent);
            // Opened once for the whole loop and disposed after the rewrite step; it may be null,
            // which only skips the HTTP context setup.
            var webPartWeb = SharePointHelper.OpenWeb(_webpartPageUrl);
            foreach (KeyValuePair<WebPart, bool> webPart in webParts)
            {

                newWebpart  = webPart.Key;                
                
                // Each web part gets a new GUID, and its ID is derived from it, so IDs already on
                // the incoming web parts are replaced.
                var storageKey = Guid.NewGuid();
                newWebpart.ID = StorageKeyToId(storageKey);
                try
                {
                    // The HTTP context is only set up for web parts flagged true, and it is
                    // cleared after the save, also when the add or the save throws.
                    if (webPart.Value)
                    {
                        if (webPartWeb != null)
                        {
                            SharePointHelper.EnsureHttpContext(webPartWeb);
                        }
                    }

                    try
                    {
                        // Every web part goes into the "Normal" zone at its own ZoneIndex and is
                        // saved at once, so earlier parts stay saved if a later one fails.
                        WebPartManager.AddWebPart(newWebpart, "Normal", newWebpart.ZoneIndex);
                        WebPartManager.SaveChanges(newWebpart);
                    }
                    finally
                    {
                        if (webPart.Value)
                        {
                            SharePointHelper.ClearHttpContext();
                        }
                    }

                    if (databaseMigration)
                    {
                        // The "B" format wraps the GUID in braces, and the angle brackets are
                        // written as entities so the marker shows as text in the cell.
                        var content = string.Format(
                            CultureInfo.InvariantCulture, "<td style=\"vertical-align: top;\"> &lt;webParts{0}/&gt; </td>", storageKey.ToString("B"));
                        column.Append(content);
                    }
                    else if (_targetToSourceWebParts.TryGetValue(newWebpart, out TzSPWebPart detail))
                    {
                        // A duplicate source UniqueId makes Add throw, which the catch below
                        // records as a failure although the web part was already saved.
                        keyToId.Add(detail.UniqueId, newWebpart.UniqueID);
                    }

                    LogHelper.LogInfo("MigrateWebPartToZone {0}", newWebpart.Title);
                }
                catch (Exception ex)
                {
                    // Reflection failures are unwrapped one level so the log shows the inner
                    // exception.
                    var exception = ex;

                    if (exception is TargetInvocationException)
                    {
                        exception = exception.InnerException;
                    }

                    if (_targetToSourceWebParts.TryGetValue(newWebpart, out TzSPWebPart item))
                    {
                        var message = string.Format("Unknown Exception typeof {0}/{1}/{2} Url:{3}", item.Title, item.Type, item.Assembly, _webpartPageUrl);
                        LogHelper.LogInfo(message, exception);
                        // The stored error text uses the outer exception's message, while the log
                        // receives the unwrapped one.
                        item.CommitError = message + ex.Message;
                        item.Committed = false;
                    }
                    else
                    {
                        LogHelper.LogInfo("MigrateWebPartToZone " + newWebpart.Title + " Url:" + _webpartPageUrl, exception);
                    }
                }
            }

            try
            {
                // The rewrite runs only when mappings exist; if it throws, the unmodified column
                // is returned.
                if (keyToId.Count > 0)
                {
                    column = new StringBuilder(webPartGenerator.ModifyContent(column.ToString(), keyToId));
                    LogHelper.LogInfo("ModifyContent " + _webpartPageUrl );
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogInfo("MigrateWebPartToZone ModifyContent Url:"+_webpartPageUrl, ex);
            }
            SharePointHelper.DisposeWebAndSite(webPartWeb);
            
            return column;
        }

        /// <summary>
        /// Appends the raw existing content unchanged and does nothing when it is null or empty.
        /// </summary>
        public void AddExistingContent(StringBuilder column)
        {
            if (!string.IsNullOrEmpty(_existingContent))
            {
                column.Append(_existingContent);
            }
        }

        public void AppendContent(StringBuilder content)
        {
            _content.Append(content);
        }

        /// <summary>
        /// For 11111111-2222-3333-4444-555555555555 this returns
        /// g_11111111_2222_3333_4444_555555555555; Guid.Empty yields an empty string.
        /// </summary>
        public string StorageKeyToId(Guid storageKey)
        {
            if (Guid.Empty != storageKey) {
                return "g_" + storageKey.ToString().Replace('-', '_');
            }
            return string.Empty;
        }

        /// <summary>
        /// The bool value of each entry says whether AddWebPart sets up an HTTP context before
        /// adding that web part.
        /// </summary>
        public Dictionary<WebPart, bool> HeaderWebParts { get; set; }

        public Dictionary<WebPart, bool> LeftWebParts { get; set; }

        public Dictionary<WebPart, bool> RightWebParts { get; set; }

        public Dictionary<WebPart, bool> CenterWebParts { get; set; }

        public Dictionary<WebPart, bool> FooterWebParts { get; set; }              
        
        /// <summary>
        /// Clears the header, left, right, center and footer dictionaries and the source map, so
        /// callers must not reuse the dictionaries they passed in.
        /// </summary>
        public void Dispose()
        {
            var limitedManager = WebPartManager;

            if (limitedManager != null)
            {
                limitedManager.Web.Dispose();
                limitedManager.Dispose();
                WebPartManager = null;
            }

            if (_targetToSourceWebParts != null)
            {
                _targetToSourceWebParts.Clear();
                _targetToSourceWebParts = null;
            }

            _content = null;
            if (HeaderWebParts != null)
            {
                HeaderWebParts.Clear();
                HeaderWebParts = null;
            }

            if (LeftWebParts != null)
            {
                LeftWebParts.Clear();
                LeftWebParts = null;
            }

            if (RightWebParts != null)
            {
                RightWebParts.Clear();
                RightWebParts = null;
            }

            if (CenterWebParts != null)
            {
                CenterWebParts.Clear();
                CenterWebParts = null;
            }

            if (FooterWebParts != null)
            {
                FooterWebParts.Clear();
                FooterWebParts = null;
            }
        }
    }
}
