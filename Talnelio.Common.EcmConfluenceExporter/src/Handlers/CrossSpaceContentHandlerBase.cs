/*
 * Adds page and space references to storage markup taken from an included page. Attachments,
 * links, Gliffy macros and page tree roots inside it then still point at the included page once
 * the markup sits in another page. ResolveCrossSpaceContentLink edits the given node in place and
 * returns that same node. A space key is written only when the included page's space differs from
 * _spaceKey. An ri-space-key already on an ri-page element is not replaced.
 */
using System;

using HtmlAgilityPack;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public abstract class CrossSpaceContentHandlerBase : HandlerBase
    {
        public HtmlNode ResolveCrossSpaceContentLink(
            HtmlNode formatedIncludedPageContentDocNode, string _spaceKey,
            string includedPageSpaceKey, string includedPageTitle)
        {
            //<ac-image ac-border="true" ac-height="250">
            //    <ri-attachment ri-filename="ubuntu1704.PNG">
            //        <ri-page ri-content-title="WIKI_one page_50" ri-space-key="WIk1480541954172"/>
            //    </ri-attachment>
            //</ac-image>
            var attachmentRiPageNodes = formatedIncludedPageContentDocNode
                .SelectNodes(".//ri-attachment");

            // Every query uses ".//", so only descendants of the given node are searched.
            if (null != attachmentRiPageNodes)
            {
                foreach (var node in attachmentRiPageNodes)
                {
                    var riPage = node.SelectSingleNode(".//ri-page");
                    // An attachment without ri-page would resolve against the hosting page, so one
                    // naming the included page is added.
                    if (null == riPage)
                    {
                        riPage = HtmlNode.CreateNode("<ri-page ri-content-title=\"" +
                                                    includedPageTitle + "\" />");

                        node.AppendChild(riPage);
                    }
                    
                    // This also reaches ri-page elements that were already there, giving them a
                    // space key when they lack one.
                    if (!riPage.Attributes.Contains("ri-space-key") && !includedPageSpaceKey.Equals(_spaceKey))
                    {
                        riPage.SetAttributeValue("ri-space-key", includedPageSpaceKey);
                    }
                }
            }


            // Only ri-page elements directly under ac-link are touched; they get a space key but
            // never a title.
            var acLinkNode = formatedIncludedPageContentDocNode.SelectNodes(".//ac-link/ri-page");
            if (null != acLinkNode)
            {
                foreach (var acLink in acLinkNode)
                {
                    if (!acLink.Attributes.Contains("ri-space-key") && !includedPageSpaceKey.Equals(_spaceKey))
                    {
                        acLink.SetAttributeValue("ri-space-key", includedPageSpaceKey);
                    }
                }
            }

            var acGliffyNode = formatedIncludedPageContentDocNode.SelectNodes("" +
                ".//ac-structured-macro[@ac-name=\"gliffy\"]");
            if (null != acGliffyNode)
            {
                foreach (var acLink in acGliffyNode)
                {
                    // Gliffy macros carry ri-page and ri-space-key as attributes on the macro
                    // element itself, and ri-page is overwritten even if already set.
                    acLink.SetAttributeValue("ri-page", includedPageTitle);

                    if (!includedPageSpaceKey.Equals(_spaceKey))
                    {
                        acLink.SetAttributeValue("ri-space-key", includedPageSpaceKey);
                    }
                }
            }

            var acPageTreeNode = formatedIncludedPageContentDocNode.SelectNodes(
                ".//ac-structured-macro[@ac-name=\"pagetree\"]/ac-parameter[@ac-name=\"root\"]/ac-link");

            if (null != acPageTreeNode)
            {
                foreach (var node in acPageTreeNode)
                {
                    var riPage = node.SelectSingleNode(".//ri-page");
                    // Page tree root links without ri-page get one naming the included page; no
                    // space key is added here.
                    if (null == riPage)
                    {
                        riPage = HtmlNode.CreateNode("<ri-page ri-content-title=\"" +
                                                    includedPageTitle + "\" />");

                        node.AppendChild(riPage);
                    }
                }
            }
            
            return formatedIncludedPageContentDocNode;
        }
    }
}
