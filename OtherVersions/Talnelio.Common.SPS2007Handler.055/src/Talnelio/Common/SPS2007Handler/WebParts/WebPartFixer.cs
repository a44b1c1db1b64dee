/*
 * Applies the fixer named by a source web part's mapping to its migrated target in two phases.
 * FixWebPart looks up the fixer, wraps its call in an HTTP context when the fixer asks for one,
 * and keeps the fixer on the instance. PostFixWebPart then reuses that kept fixer, so it belongs
 * after FixWebPart for the same web part. Both phases log failures instead of throwing.
 */
using System;
using Talnelio.Common;

namespace Talnelio.Common.SPS2007Handler.WebParts
{
    /// <summary>
    /// Runs the fixer mapped to a web part on the target web part.
    /// </summary>
    public class WebPartFixer
    {
        /// <summary>
        /// This stored PageContext is what the fixer calls receive, while FixWebPart's context
        /// parameter is only used for its Web.
        /// </summary>
        public WebPartFixer(PageContext currentPageContext)
        {
            PageContext = currentPageContext;
        }

        public System.Web.UI.WebControls.WebParts.WebPart FixWebPart(PageContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart webPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // Reset first so PostFixWebPart cannot reuse a fixer kept from an earlier web part
            // when this one has none.
            Fixer = null;
            Talnelio.Common.SPS2003Handler.WebPartMappingEntry mapping = webPart.Mapping;
            if (mapping == null)
            {
                return targetWebPart;
            }
            string fixerName = webPart.Mapping.Fixer;
            if (string.IsNullOrEmpty(fixerName))
            {
                return targetWebPart;
            }
            // The fixer is kept on the instance for PostFixWebPart. When an early return happens
            // before this line, no fixer is kept.
            Fixer = WebPartUtilities.GetWebPartFixer(fixerName);
            if (Fixer == null)
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(76275), new object[] { fixerName });
                return targetWebPart;
            }
            try
            {
                // The browser-information flag from the fixer is passed through when the context
                // is set.
                if (Fixer.RequiresHttpContext)
                {
                    SharePointUtils.SetHttpContext(context.Web, Fixer.RequiresBrowserInformation);
                }
                LogHelper.WriteInfoLog(StringResolver.GetString(76241), new object[] { fixerName, webPart.Title, PageContext.Page.Url });
                Fixer.FixWebPart(PageContext, webPart, targetWebPart);
            }
            catch (Exception ex)
            {
                // Errors are logged with the target title and fixer name and not rethrown, so the
                // target is returned in whatever state the fixer left it.
                Log.WriteLine(LogLevel.ERROR, StringResolver.GetString(38446), StringResolver.GetString(77320), targetWebPart.Title, fixerName, ex);
            }
            finally
            {
                // Clearing runs even when setting the context or fixing threw.
                if (Fixer.RequiresHttpContext)
                {
                    SharePointUtils.ClearHttpContext();
                }
            }
            return targetWebPart;
        }

        public void PostFixWebPart(Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            // No fixer is kept when FixWebPart returned early or was never called.
            if (Fixer == null)
            {
                return;
            }
            try
            {
                LogHelper.WriteInfoLog(StringResolver.GetString(77433), new object[0]);
                Fixer.PostFixWebPartProperties(PageContext, sourceWebPart, targetWebPart);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.ERROR, StringResolver.GetString(38446), StringResolver.GetString(77392), targetWebPart.Title, Fixer.GetType(), ex);
            }
        }

        /// <summary>
        /// Shared between the two phases, so one instance should finish one web part before
        /// FixWebPart is called for the next.
        /// </summary>
        private IFullWebPartFixer Fixer { get; set; }

        public PageContext PageContext { get; set; }
    }
}
