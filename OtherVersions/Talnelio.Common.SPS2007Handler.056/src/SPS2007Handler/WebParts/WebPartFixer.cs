/*
 * Applies a per-mapping fixer to a migrated web part in two stages. FixWebPart resolves the fixer
 * named in the web part's mapping, stores it, sets up an HTTP context if the fixer asks for one,
 * runs the fixer and clears the context again. PostFixWebPart later runs the stored fixer's post
 * step. Both methods log errors instead of throwing, and FixWebPart returns the target web part it
 * was given on every path.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts
{
    using System;
    using System.Web.UI.WebControls.WebParts;

    using global::Talnelio.Common.SPS2003Handler;

    public class WebPartFixer
    {
        public WebPartFixer(PageContext currentPageContext)
        {
            PageContext = currentPageContext;
        }

        public WebPart FixWebPart(PageContext context, TzSPWebPart webPart, WebPart targetWebPart)
        {
            WebPartMappingEntry mapping = webPart.Mapping;
            // Reset on every call, so a previous web part's fixer never carries over into this
            // one's post step.
            Fixer = null;

            if (mapping == null)
            {
                return targetWebPart;
            }

            string fixerClass = webPart.Mapping.Fixer;

            // When the mapping names no fixer, the web part passes through unchanged.
            if (string.IsNullOrEmpty(fixerClass))
            {
                return targetWebPart;
            }

            // Stores the fixer for PostFixWebPart; an early return leaves no fixer stored.
            Fixer = FixerFactory.GetFixerClassFromAssembly(fixerClass);

            if (Fixer == null)
            {
                LogHelper.LogInfo("Failed to create fixer of type: '{0}'", new object[] { fixerClass });
                return targetWebPart;
            }

            try
            {
                // Assumes HttpContext only in some of the WebPart Fixers.
                if (Fixer.RequiresHttpContext)
                {
                    // The context parameter is used only here, to choose the web for the HTTP
                    // context; the fixer itself receives the PageContext property.
                    SharePointHelper.EnsureHttpContextFor(context.Web, Fixer.RequiresBrowserInformation);
                }

                LogHelper.LogInfo("Performing WebPart Fixing Using Fixer: '{0}'.WebPart Title: '{1}' PageUrl:'{2}'", new object[] { fixerClass, webPart.Title, PageContext.Page.Url });

                Fixer.FixWebPart(PageContext, webPart, targetWebPart);
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown; the caller still gets targetWebPart back.
                Log.WriteLine(LogLevel.Error, Resources.MessageError, "Failed to fix '{0}' WebPart. Using fixer: '{1}'({2})", new object[] { targetWebPart.Title, fixerClass, e });
            }
            finally
            {
                // Runs even when the fix or the context setup throws, so the HTTP context does not
                // outlive this call.
                if (Fixer.RequiresHttpContext)
                {
                    SharePointHelper.ClearHttpContext();
                }
            }

            return targetWebPart;
        }

        /// <summary>
        /// Does nothing unless the last FixWebPart call created a fixer, and then reuses that
        /// fixer.
        /// </summary>
        public void PostFixWebPart(TzSPWebPart sourceWebPart, WebPart targetWebPart)
        {
            if (Fixer == null)
            {
                return;
            }

            try
            {
                LogHelper.LogInfo("Performing Post WebPart Fixing", new object[0]);

                Fixer.PostFixWebPartProperties(PageContext, sourceWebPart, targetWebPart);
            }
            catch (Exception e)
            {
                // Post-step failures are logged with the fixer's type and are not rethrown.
                Log.WriteLine(LogLevel.Error, Resources.MessageError, "Failed to fix '{0}' WebPart. Using fixer: '{1}'({2})", new object[] { targetWebPart.Title, Fixer.GetType(), e });
            }
        }

        /// <summary>
        /// Shared by the two calls: FixWebPart writes it and PostFixWebPart reads it, so
        /// PostFixWebPart must follow the matching FixWebPart.
        /// </summary>
        private IFullWebPartFixer Fixer { get; set; }

        public PageContext PageContext { get; set; }
    }
}
