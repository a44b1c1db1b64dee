/*
 * Builds the HTML body of a text-layout page while adding web parts to it through a SharePoint
 * limited web part manager. A caller constructs a subclass with the manager and passes the
 * target-to-source web part map, the page URL and any existing page content to InitWebParts. It
 * then fills the zone dictionaries and calls StartCreateContent, row builders such as
 * CreateHeaderRow and CreateFooterRow, and FinishCreateContent before reading Content. Each web
 * part is saved into zone "wpz" under a fresh GUID, and when there is no existing content the same
 * GUID names placeholder markup in the row text. Failures while adding a single part are logged
 * and recorded on its source web part instead of being thrown, and Dispose releases the manager,
 * its web and the shared dictionaries.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Talnelio.Common.SPS2003Handler;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    /// <summary>
    /// Abstract base; subclasses can override StartCreateContent and FinishCreateContent to emit
    /// rows between the opening and closing of the table.
    /// </summary>
    public abstract class TextLayoutBase : IDisposable
    {
        #region Content manipulation

        /// <summary>
        /// Holds the page HTML; it is null until InitContent runs and again after Dispose, so any
        /// append outside that window throws.
        /// </summary>
        private StringBuilder contentBuilder;

        #endregion
        #region Fields

        /// <summary>
        /// Set only by the constructor and released in Dispose, which also disposes the manager's
        /// Web.
        /// </summary>
        private Microsoft.SharePoint.WebPartPages.SPLimitedWebPartManager webPartManager;

        /// <summary>
        /// Target web part -> source web part
        /// </summary>
        private Dictionary<System.Web.UI.WebControls.WebParts.WebPart, TzSPWebPart> targetToSourceWebPartDictionary;

        /// <summary>
        /// Page Url
        /// </summary>
        private string currentPageUrl = string.Empty;
        /// <summary>
        /// When null or empty, AddWebPart appends placeholder markup for each new part; otherwise
        /// it collects source-to-new unique ID pairs and rewrites the column text with them.
        /// </summary>
        private string existingPageContent;
        /// <summary>
        /// In each zone map the bool per web part decides whether AddWebPart sets up an HTTP
        /// context around saving that part.
        /// </summary>
        private Dictionary<WebPart, bool> headerWebParts;
        private Dictionary<WebPart, bool> leftWebParts;
        private Dictionary<WebPart, bool> rightWebParts;
        private Dictionary<WebPart, bool> centerWebParts;
        private Dictionary<WebPart, bool> footerWebParts;

        #endregion
        #region Ctor & Initialization

        /// <summary>
        /// Stored as given with no null check; AddWebPart and Dispose both depend on a real
        /// manager.
        /// </summary>
        protected TextLayoutBase(SPLimitedWebPartManager limitedWebPartManager)
        {
            webPartManager = limitedWebPartManager;
        }


        public SPLimitedWebPartManager WebPartManager
        {
            get { return webPartManager; }
        }

        public void InitWebParts(Dictionary<WebPart, TzSPWebPart> targetToSourceWebParts, string pageUrl, string existingContent)
        {
            // References are stored, not copies, so Dispose clearing this map also empties the
            // caller's dictionary.
            targetToSourceWebPartDictionary = targetToSourceWebParts;
            existingPageContent = existingContent;
            currentPageUrl = pageUrl;
        }

        /// <summary>
        /// Order matters: filtered web parts are deleted before new ones are added, and the builder
        /// must exist before the table tag is appended.
        /// </summary>
        public virtual void StartCreateContent()
        {
            ClearExistingWebParts();
            InitContent();
            StartTable();
        }

        public void InitContent()
        {
            contentBuilder = new StringBuilder();
        }

        public void ClearExistingWebParts()
        {
            // SharePointUtils decides which parts are removed, working on the page this manager
            // was opened for.
            SharePointUtils.DeleteFilteredWebParts(webPartManager);
        }

        public virtual void FinishCreateContent(bool existHeader, bool existFooter, int colSize)
        {
            // The two flags and colSize only end up in the marker comments that FinishTable
            // writes.
            FinishTable(existHeader, existFooter, colSize);
        }


        #endregion
        #region Tables

        /// <summary>
        /// Begin the table.
        /// </summary>
        public void StartTable()
        {
            // Opens a full-width table; every row appended afterwards lands inside its tbody.
            contentBuilder.Append(@"
<table border=""0"" cellpadding=""0"" cellspacing=""1"" width=""100%""><tbody>");
        }
        
        /// <summary>
        /// Close the table.
        /// </summary>
        public void FinishTable(bool existHeader, bool existFooter, int colSize)
        {
            // bool.ToString yields "True" or "False", so existHeader true, existFooter false and
            // colSize 2 give Existing_Header=True, Existing_Footer=False and ColumnCount=2, while
            // the table type marker stays TextLayout2x2 whatever colSize is.
            contentBuilder.Append(@"
<!--MSOTableType=TextLayout2x2-->
<!--MSOExisting_Header=" + existHeader.ToString() + "-->\r\n<!--MSOExisting_Footer=" + existFooter.ToString() + "-->\r\n<!--MSOColumnCount=" + colSize.ToString() + @"-->
</tbody></table>");
        }


        public void StartFirstRow()
        {
            contentBuilder.Append(@"
<tr>");
        }

        /// <summary>
        /// Create row thats contains 1 cell.
        /// </summary>
        public void CreateHeaderRow()
        {
            StringBuilder headerRow = new StringBuilder("");
  
            // The row tag goes into the main content first; the web parts are added to the page
            // during the next steps, not when Content is read.
            StartFirstRow();
            headerRow.Append(@"<td>");
            // AddWebPart may return a new builder rather than the one passed in, so the result
            // must be reassigned; HeaderWebParts must be set first, since a null map makes its
            // foreach throw.
            headerRow = AddWebPart(headerRow, HeaderWebParts);
            headerRow.Append(@"</td>");

            AppendContent(headerRow);
            FinishFirstRow();
        }

        /// <summary>
        /// Create row thats contains 1 cell.
        /// </summary>
        public void CreateFooterRow()
        {
            StringBuilder footerRow = new StringBuilder("");

            StartFirstRow();
            footerRow.Append(@"<td>");
            // Same shape as the header row, drawing on the footer map, which must also be set
            // beforehand.
            footerRow = AddWebPart(footerRow, FooterWebParts);
            footerRow.Append(@"</td>");

            AppendContent(footerRow);
            FinishFirstRow();
        }


        /// <summary>
        /// Close first row.
        /// </summary>
        public void FinishFirstRow()
        {
            contentBuilder.Append(@"
</tr>");
        }


        #endregion 

        #region Content

        public StringBuilder Content
        {
            // Returns the live builder, so later appends show through; null before InitContent and
            // after Dispose.
            get { return contentBuilder; }
        }

        #endregion

        #region Load WebParts

        /// <summary>
        /// Add webPart to Page.
        /// </summary>
        /// <param name="column"></param>
        /// <param name="webParts"></param>
        /// <returns></returns>
        public StringBuilder AddWebPart(StringBuilder column, Dictionary<WebPart, bool> webParts)
        {
            WebPart webPart = null;
            Guid storageKey = Guid.Empty;
            // Opened once per call and disposed before returning; when it is null, no HTTP context
            // is set up even for parts flagged true.
            SPWeb web = SharePointUtils.OpenWebByUrl(currentPageUrl);
            Dictionary<string, string> oldToNewUniqueIdentifiers = new Dictionary<string, string>();
            WebPartContentBuilder webPartContentBuilder = new WebPartContentBuilder();

            // True when there is no existing content, which selects the placeholder-markup branch
            // below.
            bool existingWebParts = string.IsNullOrEmpty(existingPageContent);

            foreach (KeyValuePair<WebPart, bool> webPartToWrite in webParts)
            {
                webPart = webPartToWrite.Key;
                // A new key per part: webPart.ID is derived from it, and its hyphenated form names
                // the placeholder divs.
                storageKey = Guid.NewGuid();
                webPart.ID = StorageKeyToId(storageKey);
                try
                {
                    // The matching clear runs in the finally block even if AddWebPart or
                    // SaveChanges throws, and even when web was null.
                    if (webPartToWrite.Value)
                    {
                        if (null != web)
                        {
                            SharePointUtils.EnsureHttpContext(web);
                        }
                    }

                    try
                    {
                        // Every part goes into zone "wpz" at the ZoneIndex it already carries.
                        webPartManager.AddWebPart(webPart, "wpz", webPart.ZoneIndex);

                        // This method saves public and personal scope web part to their appropriate stores. 
                        // This method is to be called after AddWebPart is called and if changes are to be saved on the web part.
                        webPartManager.SaveChanges(webPart);
                    }
                    finally
                    {
                        if (webPartToWrite.Value)
                        {
                            SharePointUtils.ClearHttpContext();
                        }
                    }

                    if (existingWebParts)
                    {
                        // The div ids are "div_" and "vid_" plus the hyphenated GUID, while
                        // webPart.ID uses the underscore form, so the two must not be compared as
                        // strings.
                        string webPartMarkup = string.Format(CultureInfo.InvariantCulture, "<div class=\"ms-rtestate-read ms-rte-wpbox\" contentEditable=\"false\"><div class=\"ms-rtestate-read {0}\" id=\"div_{0}\"></div><div style='display:none' id=\"vid_{0}\"></div></div>", storageKey.ToString("D"));
                        column.Append(webPartMarkup);
                    }
                    else
                    {
                        TzSPWebPart tsWebpart;
                        // Parts missing from the target-to-source map get no ID pair; a repeated
                        // source UniqueId makes Add throw, and the catch below then treats that
                        // part as failed.
                        if (targetToSourceWebPartDictionary.TryGetValue(webPart, out tsWebpart))
                        {
                            oldToNewUniqueIdentifiers.Add(tsWebpart.UniqueId, webPart.UniqueID);
                        }
                    }
                    LogHelper.LogInfo("'{0}' web part added successfully", webPart.Title);
                }
                catch (Exception exception)
                {
                    // TargetInvocationException is unwrapped one level for the log only;
                    // CommitError still uses the outer exception's message.
                    Exception e = exception;
                    if (e is TargetInvocationException)
                    {
                        e = e.InnerException;
                    }
                    TzSPWebPart sourceWebPart;
                    if (targetToSourceWebPartDictionary.TryGetValue(webPart, out sourceWebPart))
                    {
                        var msg = string.Format("Failed to add web part '{0}' of type '{1}' from assembly '{2}' to page '{3}'. ", sourceWebPart.Title, sourceWebPart.Type, sourceWebPart.Assembly, currentPageUrl);
                        LogHelper.LogInfo(msg, e);
                        // Records the failure on the source web part; the loop then carries on
                        // with the next part.
                        sourceWebPart.Committed = false;
                        sourceWebPart.CommitError = msg + exception.Message;
                    }
                    else
                    {
                        LogHelper.LogInfo(string.Format("Failed to add unknown webpart '{0}' to page '{1}'.", webPart.Title, currentPageUrl), e);
                    }
                }
            }

            try
            {
                // Runs only when existing content was present and at least one pair was collected;
                // a new builder replaces the column, and if ModifyContent throws the unmodified
                // column is returned after logging.
                if (oldToNewUniqueIdentifiers.Count > 0)
                {
                    column = new StringBuilder(webPartContentBuilder.ModifyContent(column.ToString(), oldToNewUniqueIdentifiers));
                    LogHelper.LogInfo("Web part references on page '{0}' were updated.", currentPageUrl);
                }
            }
            catch (Exception e)
            {
                LogHelper.LogInfo(string.Format("Failed to update web part references on page '{0}'.", currentPageUrl), e);
            }

            // Reached whether or not parts failed, because per-part and rewrite errors are both
            // caught above.
            SharePointUtils.DisposeWebAndSite(web);

            return column;
        }

        /// <summary>
        /// Appends the existing content, if there is any, to the column.
        /// </summary>
        public void AddExistingContent(StringBuilder column)
        {
            // if there is column data, put it in the correct column
            if (!string.IsNullOrEmpty(existingPageContent))
            {
                // Appended as-is, with no unique ID rewriting.
                column.Append(existingPageContent);
            }
        }

        /// <summary>
        /// Copies the given builder's text onto the end of the page content.
        /// </summary>
        public void AppendContent(StringBuilder content) => contentBuilder.Append(content);

        /// <summary>
        /// Returns "g_" plus the default hyphenated GUID text with each hyphen turned into an
        /// underscore, giving groups of 8, 4, 4, 4 and 12 hex digits joined by underscores;
        /// Guid.Empty yields an empty string.
        /// </summary>
        public string StorageKeyToId(Guid storageKey)
        {
            if (Guid.Empty != storageKey)
            {
                return "g_" + storageKey.ToString().Replace('-', '_');
            }
            return string.Empty;
        }

        #region HeaderWebParts, LeftWebParts, RightWebParts, CenterWebParts, FooterWebParts

        /// <summary>
        /// The key is the webPart and the value is weather or not it should be committed.
        /// </summary>
        public Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool> HeaderWebParts
        {
            get
            {
                return headerWebParts;
            }
            set
            {
                headerWebParts = value;
            }
        }

        /// <summary>
        /// The key is the webPart and the value is weather or not it should be committed.
        /// </summary>
        public Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool> LeftWebParts
        {
            get
            {
                return leftWebParts;
            }
            set
            {
                leftWebParts = value;
            }
        }

        /// <summary>
        /// The key is the webPart and the value is weather or not it should be committed.
        /// </summary>
        public Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool> RightWebParts
        {
            get
            {
                return rightWebParts;
            }
            set
            {
                rightWebParts = value;
            }
        }

        /// <summary>
        /// The key is the webPart and the value is weather or not it should be committed.
        /// </summary>
        public Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool> CenterWebParts
        {
            get
            {
                return centerWebParts;
            }
            set
            {
                centerWebParts = value;
            }
        }

        /// <summary>
        /// The key is the webPart and the value is weather or not it should be committed.
        /// </summary>
        public Dictionary<System.Web.UI.WebControls.WebParts.WebPart, bool> FooterWebParts
        {
            get
            {
                return footerWebParts;
            }
            set
            {
                footerWebParts = value;
            }
        }
        #endregion
        #endregion

        #region Dispose

        public void Dispose()
        {
            // The manager's Web is disposed before the manager itself; nulling the field makes a
            // second Dispose skip this block.
            if (webPartManager != null)
            {
                webPartManager.Web.Dispose();
                webPartManager.Dispose();
                webPartManager = null;
            }

            if (this.targetToSourceWebPartDictionary != null)
            {
                // Empties the caller-supplied dictionary itself, since InitWebParts kept the
                // reference.
                this.targetToSourceWebPartDictionary.Clear();
                this.targetToSourceWebPartDictionary = null;
            }

            // Content
            contentBuilder = null;

            // web parts
            if (headerWebParts != null) { headerWebParts.Clear(); headerWebParts = null; }
            // Zone maps are emptied and dropped the same way; the web parts they hold are not
            // disposed.
            if (leftWebParts != null) { leftWebParts.Clear(); leftWebParts = null; }
            if (rightWebParts != null) { rightWebParts.Clear(); rightWebParts = null; }
            if (centerWebParts != null) { centerWebParts.Clear(); centerWebParts = null; }
            if (footerWebParts != null) { footerWebParts.Clear(); footerWebParts = null; }
        }

        #endregion
    }
}
