/*
 * Replaces each excerpt-include macro with a table holding the included page's excerpt. It first
 * strips the output-type parameter from the page's own first excerpt macro. For each include it
 * reads the target space key and title from the macro's link and loads that page through Service.
 * It then runs the loaded content through ContentFormatHandler, takes its first excerpt macro and
 * drops its output-type parameter. Relative links are resolved against the source space, and the
 * result is wrapped in a titled one-cell table. Missing pages are logged and skipped, other errors
 * end the loop and are logged for the page, and base.ProcessContent runs in the finally block in
 * every case.
 */
using System;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using ConfluenceAPIWebsServiceVersion2 = Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.Handlers;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class ExcerptIncludeMacroHandler : CrossSpaceContentHandlerBase
    {
        /// <summary>
        /// Passed as the source name on every log line written by this handler.
        /// </summary>
        private const string LogName = "ExcerptIncludeMacroHandler";
        private readonly TaskMacroCollection _collection = new TaskMacroCollection();
        /// <summary>
        /// Used to load included pages; it must be set before the page has any excerpt-include
        /// macro.
        /// </summary>
        public ConfluenceService Service;

        public override void ProcessContent()
        {
            var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
            var Xpath = string.Format("//{0}[@{1}=\"excerpt-include\"]", ConfluenceConstants.StructuredMacroTagName, ConfluenceConstants.MacroNameAttribute);
            var ExcerptMacroSearchXPath = string.Format("//{0}[@{1}=\"excerpt\"]", ConfluenceConstants.StructuredMacroTagName, ConfluenceConstants.MacroNameAttribute);
                      // Runs before the includes are handled and touches only this page's first
                      // excerpt macro.
                      RemoveUnNecessaryTextsOnPage(ExcerptMacroSearchXPath);
                //HTML Source
                //<ac:structured-macro ac:name="excerpt-include" ac:schema-version="1" ac:macro-id="09f07317-3a0f-423a-99b1-01f0febee919">
                //    <ac:parameter ac:name="">
                //        <ac:link>
                //            <ri:page ri:space-key="Big" ri:content-title="Test F1" />
                //        </ac:link>
                //    </ac:parameter>
                //</ac:structured-macro>
                //CrossSpace Link Resolution used to resolve Local Cross space links.
                try
                {
                    HtmlNodeCollection NodeCollection = Document.DocumentNode.SelectNodes(Xpath);
                    // This return is inside the try, so the finally block still calls
                    // base.ProcessContent.
                    if (NodeCollection == null)
                    {
                        //NoExcerptIncludeMacro found , Return
                        return;
                    }
                    foreach (HtmlNode node in NodeCollection)
                    {
                        var spaceKey = Item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString();
                        // The query uses the hyphenated element name "ri-page", the same form the
                        // handlers' other queries use for prefixed names.
                        HtmlNode ChildAnchorSex = node.SelectSingleNode(string.Format(".//{0}", "ri-page"));
                        // With no space-key attribute, the link points to the current page's
                        // space.
                        string ExcerptPageSpaceKey = ChildAnchorSex.GetAttributeValue("ri-space-key", spaceKey);
                        string ExcerptPageTitle = ChildAnchorSex.GetAttributeValue("ri-content-title", string.Empty);


                        // Only links that yield both a title and a space key are resolved; other
                        // macros are left unchanged.
                        if (!string.IsNullOrEmpty(ExcerptPageTitle) && !string.IsNullOrEmpty(ExcerptPageSpaceKey))
                        {
                            try
                            {
                                ConfluenceAPIWebsServiceVersion2.RemotePage ExcerptedPage = Service.GetPageBySpacekeyAndPageTitle(ExcerptPageSpaceKey, ExcerptPageTitle);

                                // A missing page is logged and skipped, so later includes on the
                                // same page are still converted.
                                if (ExcerptedPage == null)
                                {
                                    //Handiling null excerptPage
                                    Log.WriteLine(LogLevel.Error, LogName, "Diagnostic: PageTitle: PageTitle/ SpaceKey : '{0}'/'{1}' Unable to get include page, deleted or insufficent permission", ExcerptPageTitle, ExcerptPageSpaceKey);
                                    continue;
                                }

                                // The included page is formatted by its own handler before its
                                // excerpt is searched for, so the excerpt copied in is already
                                // converted.
                                ContentFormatHandler excerptHandler = new ContentFormatHandler(ExcerptedPage.content);
                                excerptHandler.ProcessContent();
                                // Only the first excerpt macro of the included page is used; if it
                                // has none, the include macro stays unchanged.
                                HtmlNode excerptNode = excerptHandler.Document.DocumentNode.SelectSingleNode(ExcerptMacroSearchXPath);
                                if (excerptNode != null)
                                {
                                    //Removing atlassian-macro-output-type parameter from Excerpted macro documentNode
                                    HtmlNode temp = excerptNode.SelectSingleNode(string.Format(".//{0}[@{1}=\"atlassian-macro-output-type\"]", ConfluenceConstants.ParameterTagName, ConfluenceConstants.MacroNameAttribute));
                                    if (temp != null)
                                    {
                                        temp.ParentNode.RemoveChild(temp);
                                    }

                                    //Trig linkresolution for relative links in excerpt's pages
                                    excerptNode = ResolveCrossSpaceContentLink(excerptNode, spaceKey, ExcerptPageSpaceKey, ExcerptPageTitle);

                                    // A header cell holding the source page title sits above a
                                    // single body cell holding the excerpt's inner HTML; the
                                    // excerpt macro's own wrapper element is not kept.
                                    excerptNode = HtmlNode.CreateNode(string.Format("<table style='width:80%'><thead><tr style='border: 1px solid #ddd;vertical-align:top;text-align:left;'><th style='background-color:#F0F0F0;font-weight:1000;border:1px solid #ddd !important;vertical-align:top;text-align:left;'>{0}</th></tr></thead><tbody><tr style='border:1px solid #ddd !important;vertical-align:top;text-align:left;'><td style='border:1px solid #ddd !important;vertical-align:top;text-align:left;'>{1}</td></tr></tbody></table>", ExcerptPageTitle, excerptNode.InnerHtml));
                                    node.ParentNode.ReplaceChild(excerptNode, node);
                                }
                            }
                            catch (Exception ee)
                            {
                                throw ee;
                            }
                        }
                }
                }

                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Error, LogName, " ExcerptInclude Macro: Error in Handling ExcerptInclude macro on page: '{0}'", pageTitle, e);
                }
                finally
                {
                    base.ProcessContent();
                }
      }

        /// <summary>
        /// Removes the output-type parameter from the first excerpt macro on this page only; any
        /// exception is ignored.
        /// </summary>
        private void RemoveUnNecessaryTextsOnPage(string ExcerptMacroSearchXPath)
        {
            try
            {
                HtmlNode Excerptnode = Document.DocumentNode.SelectSingleNode(ExcerptMacroSearchXPath);
                if (Excerptnode != null)
                {
                    //Removing atlassian-macro-output-type parameter from Excerpted macro documentNode
                    HtmlNode temp = Excerptnode.SelectSingleNode(string.Format(".//{0}[@{1}=\"atlassian-macro-output-type\"]", ConfluenceConstants.ParameterTagName, ConfluenceConstants.MacroNameAttribute));
                    if (temp != null)
                    {
                        temp.ParentNode.RemoveChild(temp);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
