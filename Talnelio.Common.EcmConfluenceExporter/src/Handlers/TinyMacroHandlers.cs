/*
 * Turns Confluence user mentions into mailto anchors and records the names of the mentioned users.
 * Each ac-link holding a ri-user is looked up through Service by its ri-userkey. A user that is
 * found becomes an anchor showing '@' and the full name, and an unknown one becomes an 'Unknown
 * User' anchor that keeps the key. Service has to be assigned before ProcessContent runs, and
 * TaggedUsers is read afterwards.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.APIService;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class TinyMacroHandlers : HandlerBase
    {
        private const string LogName = "Tiny Macro Handler";

        /// <summary>
        /// Gets one entry per resolved mention, so a user mentioned twice appears twice.
        /// </summary>
        private List<string> _taggesUsers = new List<string>();
        public List<string> TaggedUsers
        {
            get { return _taggesUsers; }
        }

        public ConfluenceService Service;

        public override void ProcessContent()
        {
            SetUserMacroToHtmlLink();
            base.ProcessContent();
        }

        private void SetUserMacroToHtmlLink()
        {
            // An exception stops the loop without being logged, and any remaining mentions stay as
            // they are.
            try
            {
                var xpath = string.Format(".//{0}/{1}", "ac-link", "ri-user");
                var linkNode = Document.DocumentNode.SelectSingleNode(xpath);

                // The document is queried again after each replacement because the replaced
                // ac-link is no longer in it, so the next match is the next unresolved mention.
                while (linkNode != null)
                {
                    var No2HtmlLink = FixUserMacro(linkNode.ParentNode);
                    if(No2HtmlLink != null)
                    {
                        // The whole ac-link is replaced by the anchor; only a parentless ac-link
                        // has its ri-user child replaced instead.
                        if (linkNode.ParentNode.ParentNode != null)
                            linkNode.ParentNode.ParentNode.ReplaceChild(No2HtmlLink, linkNode.ParentNode);
                        else linkNode.ParentNode.ReplaceChild(No2HtmlLink, linkNode);
                    }
                    linkNode = Document.DocumentNode.SelectSingleNode(xpath);
                }
            }
            catch (Exception)
            {
                
            }
        }

        private HtmlNode FixUserMacro(HtmlNode linkNode)
        {
            HtmlNode anchor = HtmlNode.CreateNode("<a></a>");
            try
            {
                var userNode = linkNode.SelectSingleNode("ri-user");
                if (userNode != null)
                {
                    var userKey = userNode.GetAttributeValue("ri-userkey", string.Empty);
                    ConfluenceAPIWebsServiceVersion2.RemoteConfluenceUser usr = null;

                    try
                    {
                        // Any failure in the lookup or in reading the user falls to the catch,
                        // which keeps the raw key on the anchor.
                        usr = Service.GetUserByKey(userKey);
                        anchor.Attributes.Add("data-sp-mention-user-id", usr.name);
                        anchor.Attributes.Add("href", "mailto:" + usr.email);
                        anchor.InnerHtml = "@" + usr.fullname;
                        _taggesUsers.Add(usr.name);
                    }
                    catch
                    {
                        anchor.Attributes.Add("userkey", userKey);
                        anchor.InnerHtml = "Unknown User";
                    }
                }
            }
            catch (Exception)
            {
                return linkNode;
            }

            return anchor;
        }
    }
}
