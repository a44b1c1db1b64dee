using System;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    /// <summary>
    /// Base for page layouts that emit marker comments and place web parts. Call order:
    /// InitWebParts, StartCreateContent, row builders, then FinishCreateContent; Content is null
    /// until InitContent runs.
    /// </summary>
    public abstract class TextLayoutBase : IDisposable
    {
        private SPLimitedWebPartManager webPartManager;
        private Dictionary<WebPart, Talnelio.Common.SPS2003Handler.TzSPWebPart> WebPartToSourceWebPart;
        private string existingContent;
        private StringBuilder content;
        private string targetPageUrl = string.Empty;

        private Dictionary<WebPart, bool> headerWebParts;
        private Dictionary<WebPart, bool> leftWebParts;
        private Dictionary<WebPart, bool> rightWebParts;
        private Dictionary<WebPart, bool> centerWebParts;
        private Dictionary<WebPart, bool> footerWebParts;

        protected TextLayoutBase(SPLimitedWebPartManager limitedWebPartManager)
        {
            webPartManager = limitedWebPartManager;
        }

        public SPLimitedWebPartManager WebPartManager
        {
            get { return webPartManager; }
        }

        public void InitWebParts(Dictionary<WebPart, Talnelio.Common.SPS2003Handler.TzSPWebPart> targetToSourceWebParts, string pageUrl, string existingContent)
        {
            WebPartToSourceWebPart = targetToSourceWebParts;
            this.targetPageUrl = pageUrl;
            this.existingContent = existingContent;
        }

        /// <summary>
        /// Starts the process of creating the content of the page.
        /// Override this method if the layout needs any initialization before the content building process.
        /// </summary>
        public virtual void StartCreateContent()
        {
            ClearExistingWebParts();
            InitContent();
            StartTable();
        }

        /// <summary>
        /// Initializes the <see cref="StringBuilder"/> that holds the content.
        /// </summary>
        public void InitContent()
        {
            content = new StringBuilder();
        }

        /// <summary>
        ///Clear the web parts in the limited web parts manger in case data added by previose source file
        /// </summary>
        public void ClearExistingWebParts()
        {
            // Removes parts left from a previously processed source file so they are not
            // duplicated on the target page.
            SharePointHelper.DeleteWebPartsOfType(webPartManager);
        }

        /// <summary>
        /// Override this method if the layout needs some clean up once the content was created.
        /// THIS METHOD MUST BE CALLED FROM THE OVERRIDING METHOD!!!
        /// </summary>
        public virtual void FinishCreateContent(bool existHeader, bool existFooter, int colSize)
        {
            FinishTable(existHeader, existFooter, colSize);
        }

        public void StartTable()
        {
            content.Append(@"<!--StartTable-->
");
        }

        public void FinishTable(bool existHeader, bool existFooter, int colSize)
        {
            // Header, footer and column count are stored in the closing marker, e.g.
            // "<!--FinishTable - ExistHeader=True,ExistFooter=False,ColSize=2-->".
            content.Append(@"<!--FinishTable - ExistHeader=" + existHeader.ToString() + ",ExistFooter=" + existFooter.ToString() + ",ColSize=" + colSize.ToString() + @"-->
");
        }

        public void StartFirstRow()
        {
            content.Append(@"<!--StartFirstRow-->
");
        }

        /// <summary>
        /// Header and footer rows each reuse the first-row markers and hold one full-width column.
        /// </summary>
        public void CreateHeaderRow()
        {
            StringBuilder column = new StringBuilder("");
            StartFirstRow();
            column.Append(@"<!--UpdateColumnStart-mso_width:100%-->
");
            column = AddWebPart(column, HeaderWebParts);
            column.Append(@"<!--UpdateColumnFinish-->
");
            AppendContent(column);
            FinishFirstRow();
        }


        public void CreateFooterRow()
        {
            StringBuilder column = new StringBuilder("");
            StartFirstRow();
            column.Append(@"<!--UpdateColumnStart-mso_width:100%-->
");
            column = AddWebPart(column, FooterWebParts);
            column.Append(@"<!--UpdateColumnFinish-->
");
            AppendContent(column);
            FinishFirstRow();
        }

        public void FinishFirstRow()
        {
            content.Append(@"<!--FinishFirstRow-->
");
        }

        public StringBuilder Content
        {
            get { return content; }
        }


        public StringBuilder AddWebPart(StringBuilder column, Dictionary<WebPart, bool> webParts)
        {
            SPWeb web = SharePointHelper.OpenWeb(targetPageUrl);
            Dictionary<string, string> WebPartConversionCollection = new Dictionary<string, string>();
            WebPartContentBuilder builder = new WebPartContentBuilder();
            // Only the column that holds the existing content maps its old ids; any other column
            // gets placeholders.
            bool noExistingContent = string.IsNullOrEmpty(existingContent) || column.ToString().IndexOf(existingContent, StringComparison.Ordinal) < 0;

            foreach (KeyValuePair<WebPart, bool> wp in webParts)
            {
                // Initialize the WebPart ID and set it in the Limited Web Part Manager.
                WebPart webPart = wp.Key;
                // The same new key names the control (SID_ form) and its placeholder (wpd_ form),
                // so the two stay linked to one web part.
                Guid storageKey = Guid.NewGuid();
                webPart.ID = StorageKeyToId(storageKey);

                try
                {
                    // Import and add the WebPart to the Limited Web Part Manager.
                    if (wp.Value)
                    {
                        if (web != null)
                            SharePointHelper.InitializeHttpContext(web);
                    }

                    // All web parts go into the single zone "TalnelioWebPart"; placement on the
                    // page comes from the placeholder text, not from the zone.
                    try
                    {
                        webPartManager.AddWebPart(webPart, "TalnelioWebPart", webPart.ZoneIndex);
                        webPartManager.SaveChanges(webPart);
                    }
                    finally
                    {
                        // Cleared also when AddWebPart or SaveChanges throws.
                        if (wp.Value)
                            SharePointHelper.ClearHttpContext();
                    }

                    // With no existing content in this column, a placeholder is written for each
                    // part in dictionary order; otherwise nothing is written and the old ids are
                    // mapped to the new ones.
                    if (noExistingContent)
                    {
                        string webPartPlaceHolderId = String.Format(CultureInfo.InvariantCulture, "wpd_{0}", storageKey.ToString("N"));
                        column.Append(webPartPlaceHolderId);
                    }
                    else
                    {
                        Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart;
                        if (WebPartToSourceWebPart.TryGetValue(webPart, out sourceWebPart))
                        {
                            // Add throws on a duplicate source UniqueId; the catch below then
                            // records the part as failed even though it was already saved.
                            WebPartConversionCollection.Add(sourceWebPart.UniqueId, webPart.UniqueID);
                        }
                    }
                    LogHelper.LogMessage("WebPart '{0}' added and committed.", webPart.Title);
                }
                catch (System.Exception ex)
                {
                    System.Exception error = ex;
                    // Reflection-based calls wrap the real error, so the inner exception is logged
                    // instead.
                    if (error is TargetInvocationException)
                        error = error.InnerException;

                    Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart;
                    if (WebPartToSourceWebPart.TryGetValue(webPart, out sourceWebPart))
                    {
                        string err = string.Format("WebPart \"{0}\" convertion with type of {1} from {2} into {3} was failed, becouse of: ", sourceWebPart.Title, sourceWebPart.Type, sourceWebPart.Assembly, targetPageUrl);
                        LogHelper.LogMessage(err, error);
                        sourceWebPart.Committed = false;
                        // The stored error uses the outer exception's message, while the log gets
                        // the unwrapped one.
                        sourceWebPart.CommitError = err + ex.Message;
                    }
                    else
                    {
                        LogHelper.LogMessage(String.Format("Failed committing the WebPart '{0}' on page '{1}'. ", webPart.Title, targetPageUrl), error);
                    }
                }
            }

            // The id rewrite runs once after all parts are added. If it fails, the column is
            // returned unchanged and the error is only logged.
            try
            {
                if (WebPartConversionCollection.Count > 0)
                {
                    // Rewrites the column text by replacing each source id with its new id. With
                    // an empty column there is nothing to rewrite unless existing content was
                    // appended first.
                    column = new StringBuilder(builder.ModifyContent(column.ToString(), WebPartConversionCollection));
                    LogHelper.LogMessage("Content was succssesfully replaced on page {0} ", targetPageUrl);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.LogMessage(String.Format("ReplaceContent in {0} is failed", targetPageUrl), ex);
            }
            // Runs only on the normal path; an exception thrown outside the inner try/catch leaves
            // the web undisposed.
            SharePointHelper.DisposeWebAndSite(web);
            return column;
        }

        /// <summary>
        /// Appends content to the column according to the existing content
        /// </summary>
        /// <param name="column">main content</param>
        public void AddExistingContent(StringBuilder column)
        {
            // Existing content is appended as-is; the caller decides where it goes in the column.
            if (!string.IsNullOrEmpty(existingContent))
                column.Append(existingContent);
        }

        /// <summary>
        /// Adds content to the main container.
        /// </summary>
        public void AppendContent(StringBuilder content)
        {
            this.content.Append(content);
        }

        /// <summary>
        /// Converts a <see cref="Guid"/> into SID (Source ID) format.
        /// </summary>
        public string StorageKeyToId(Guid storageKey)
        {
            // An empty Guid gives an empty id rather than "SID_0000...". For example, 1b4e...-...
            // becomes "SID_1b4e..._...", because ids cannot contain hyphens.
            if (Guid.Empty != storageKey)
            {
                return "SID_" + storageKey.ToString().Replace('-', '_');
            }
            else
            {
                return string.Empty;
            }
        }

        #region *** WebParts properties

        /// <summary>
        ///coolection of webparts, bool determine whether was commit
        /// </summary>
        public Dictionary<WebPart, bool> HeaderWebParts
        {
            get { return headerWebParts; }
            set { headerWebParts = value; }
        }

        /// <summary>
        ///coolection of webparts, bool determine whether was commit
        /// </summary>
        public Dictionary<WebPart, bool> LeftWebParts
        {
            get { return leftWebParts; }
            set { leftWebParts = value; }
        }

        /// <summary>
        ///coolection of webparts, bool determine whether was commit
        /// </summary>
        public Dictionary<WebPart, bool> RightWebParts
        {
            get { return rightWebParts; }
            set { rightWebParts = value; }
        }

        /// <summary>
        ///coolection of webparts, bool determine whether was commit
        /// </summary>
        public Dictionary<WebPart, bool> CenterWebParts
        {
            get { return centerWebParts; }
            set { centerWebParts = value; }
        }

        /// <summary>
        ///coolection of webparts, bool determine whether was commit
        /// </summary>
        public Dictionary<WebPart, bool> FooterWebParts
        {
            get { return footerWebParts; }
            set { footerWebParts = value; }
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Disposes the manager's SPWeb before the manager itself, since the manager does not
        /// release it.
        /// </summary>
        public void Dispose()
        {
            if (webPartManager != null)
            {
                webPartManager.Web.Dispose();
                webPartManager.Dispose();
                webPartManager = null;
            }
            if (WebPartToSourceWebPart != null)
            {
                WebPartToSourceWebPart.Clear();
                WebPartToSourceWebPart = null;
            }

            content = null;
            if (headerWebParts != null)
            {
                headerWebParts.Clear();
                headerWebParts = null;
            }
            if (leftWebParts != null)
            {
                leftWebParts.Clear();
                leftWebParts = null;
            }
            if (rightWebParts != null)
            {
                rightWebParts.Clear();
                rightWebParts = null;
            }
            if (centerWebParts != null)
            {
                centerWebParts.Clear();
                centerWebParts = null;
            }
            if (footerWebParts != null)
            {
                footerWebParts.Clear();
                footerWebParts = null;
            }

        }

        #endregion
    }
}
