using System;
using System.Web;
using System.Web.UI.WebControls;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    /// <summary>
    /// Fixes webparts according to plugins
    /// </summary>
    public class WebPartFixer
    {
        /// <summary>
        /// Page context on destination
        /// </summary>
        public PageContext PageContext { get; set; }

        /// <summary>
        /// Fixer
        /// </summary>
        private IFullWebPartFixer _objFixer;

        /// <summary>
        /// Construct the fixer
        /// </summary>
        public WebPartFixer(PageContext currentPageContext)
        {
            PageContext = currentPageContext;
        }

        /// <summary>
        /// Fix the webpart
        /// </summary>
        /// <param name="context">Current Page Context</param>
        /// <param name="webPart">webpart to fix</param>
        /// <returns>Fixed webpart</returns>
        public System.Web.UI.WebControls.WebParts.WebPart FixWebPart(PageContext context, SPS2003Handler.TzSPWebPart webPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            _objFixer = null;
            if (webPart.Mapping == null) return targetWebPart;
            var fixerName = webPart.Mapping.Fixer;
            if (string.IsNullOrEmpty(fixerName)) return targetWebPart;
            // The fixer is held in a field so that PostFixWebPart can reuse it; when no fixer is
            // created for a web part, the field stays empty.
            _objFixer = WebPartHelper.CreateFullWebPartFixer(fixerName);
            if (_objFixer == null)
            {
                LogHelper.LogInfo("Unable to create fixer {0}!", new object[] { fixerName });
                return targetWebPart;
            }
            try
            {
                // The web context is set just for fixers that ask for it, and the finally block
                // below clears it on the same condition.
                if (_objFixer.RequiresHttpContext)
                    DeployerHelpers.SetCurrentWebContext(context.Web, _objFixer.RequiresBrowserInformation);

                LogHelper.LogInfo("Working with fixer {0} for web part {1}, page {2}", new object[] { fixerName,
                    webPart.Title, this.PageContext.Page.Url });
                // The PageContext property is what the fixer gets, not the context argument, which
                // is used only for setting up the web context.
                _objFixer.FixWebPart(PageContext, webPart, targetWebPart);

            }
            catch (Exception ex)
            {
                // Errors from the fixer are logged and swallowed, so the web part is returned in
                // whatever state the fixer left it.
                Log.WriteLine(LogLevel.Normal, "Error Fixing", "Target webpart {0}. Fixer {1}. Error:{2}", targetWebPart.Title, fixerName, ex);
            }
            finally
            {
                if (_objFixer.RequiresHttpContext)
                    DeployerHelpers.ClearCurrentWebContext();
            }
            return targetWebPart;
        }


        /// <summary>
        /// Fix the webpart's properties
        /// </summary>
        /// <param name="sourceWebPart">Source webpart</param>
        /// <param name="targetWebPart">webpart to fix</param>
        public void PostFixWebPart(SPS2003Handler.TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // Does nothing until FixWebPart has created a fixer.
            if(_objFixer == null) return;
            try
            {
                LogHelper.LogInfo("Postfix web part properties", new object[0]);
                _objFixer.PostFixWebPartProperties(PageContext, sourceWebPart, targetWebPart);

            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Normal, "Error Fixing", "Target webpart {0}. Fixer {1}. Error:{2}", targetWebPart.Title, _objFixer.GetType(), ex);
            }
        }
    }
}
