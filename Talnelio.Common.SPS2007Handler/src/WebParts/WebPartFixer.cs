/*
 * Applies a named, mapping-specific fixer to a migrated web part. FixWebPart looks up the fixer
 * named by the source web part's mapping and sets up an HttpContext if the fixer asks for one. It
 * then lets the fixer modify the target web part and clears the context afterwards. The chosen
 * fixer is kept in a field so that PostFixWebPart, called next for the same web part, can run its
 * property post-fix.
 */
using System;

using System.IO.Compression;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Web;
using Microsoft.SharePoint.Utilities;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    public class WebPartFixer
    {
        public WebPartFixer(PageContext currentPageContext)
        {
            PageContext = currentPageContext;
        }

        /// <summary>
        /// Holds the fixer chosen by the latest FixWebPart call. It is null when that call found no
        /// mapping, no fixer name, or no fixer by that name, and then PostFixWebPart does nothing.
        /// </summary>
        private IFullWebPartFixer _webPartFixer;
        public System.Web.UI.WebControls.WebParts.WebPart FixWebPart(PageContext context, TzSPWebPart webPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // Reset first so that a fixer chosen for an earlier web part is never post-applied to
            // this one.
            _webPartFixer = null;
            var webPartMappingEntry = webPart.Mapping;
            if (webPartMappingEntry == null)
            {
                return targetWebPart;
            }

            var fixer = webPart.Mapping.Fixer;
            if (string.IsNullOrEmpty(fixer))
            {
                return targetWebPart;
            }

            // Resolves the fixer by name; an unknown name is logged and the target is returned
            // unmodified.
            _webPartFixer = global::WebPartUtils.GetFullWebPartFixer(fixer);
            if (_webPartFixer == null)
            {
                global::LogHelper.LogMessage("WebPartFixer :  Could not find WebPartFixer {0}", fixer);
                return targetWebPart;
            }
            

            try
            {
                // The HttpContext is set up for context.Web, while the fixer itself receives the
                // PageContext given to the constructor.
                if (_webPartFixer.RequiresHttpContext)
                {
                    global::SharePointHelper.InitializeHttpContextForWeb(context.Web, _webPartFixer.RequiresBrowserInformation);    
                }
                
                global::LogHelper.LogMessage("WebPartFixer :  using {0} to fix web part {1} at page {2}", fixer, webPart.Title, PageContext.Page.Url);
                // The fixer changes targetWebPart in place; exceptions are logged below and not
                // rethrown.
                _webPartFixer.FixWebPart(PageContext, webPart, targetWebPart);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Normal, Constants.LogCategories.Migration, "WebPartFixer :  Original web Part {0}{2}{1}. Fix threw an exception: <{2}>", targetWebPart.Title, fixer, ex);
            }
            finally
            {
                // Runs even when the fix throws, so a context set up above is cleared before
                // returning.
                if (_webPartFixer.RequiresHttpContext)
                {
                    global::SharePointHelper.ClearHttpContext();    
                }
            }

            // Returns the same instance that was passed in, whether or not a fixer ran or
            // succeeded.
            return targetWebPart;

        }

        public void PostFixWebPart(TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // Without a fixer from the preceding FixWebPart call, there is nothing to post-fix.
            if (_webPartFixer == null)
            {
                return;
            }

            try
            {
                global::LogHelper.LogMessage("WebPartFixer :  Applying post fix web part for web part {0}");
                _webPartFixer.PostFixWebPartProperties(PageContext, sourceWebPart, targetWebPart);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Normal, Constants.LogCategories.Migration, "WebPartFixer :  Original web Part {0}{2}{1}. Post Fix threw an exception: <{2}>", targetWebPart.Title,  _webPartFixer.GetType(), ex);
            }
        }

        public PageContext PageContext { get; set; }
    }
}
