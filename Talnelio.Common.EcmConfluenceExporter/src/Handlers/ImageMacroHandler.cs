/*
 * Replaces every image macro (ac-image) in the handler's document with a plain img element before
 * base processing runs. The rendered page is fetched once by item id and kept as a separate
 * document, used only to read original image dimensions. For attachment images, the src points
 * under the current space's "<type> Attachments" folder. Images whose owner names a space key are
 * also recorded in CrossSpaceAttachments for the caller to read.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using HtmlAgilityPack;
    using ParserVersionHandler;
    using APIService;

    public class ImageMacroHandler : HandlerBase
    {
        /// <summary>
        /// Entries are only ever added, so repeated runs on the same handler accumulate them.
        /// </summary>
        private readonly List<CrossSpaceItem> _attachments = new List<CrossSpaceItem>();

        public List<CrossSpaceItem> CrossSpaceAttachments { get { return _attachments; } }

        /// <summary>
        /// This must be set before ProcessContent, because it supplies the rendered page source,
        /// the base URL of every src and the page lookup that chooses wiki or blog paths.
        /// </summary>
        public ConfluenceService Service { get; set; }

        public override void ProcessContent()
        {
            // Macros become img elements first, so base processing sees plain HTML.
            SetImageMacroToHtml();
            base.ProcessContent();
        }

        public void SetImageMacroToHtml()
        {
            var id = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
            // The rendered page is fetched once per call and shared by every macro on the page.
            var pageSource = Service.GetPageSource(id);
            var html = new HtmlDocument();
            html.LoadHtml(pageSource);
            var subNode = string.Format("//{0}", "ac-image");
            var imageMacros = Document.DocumentNode.SelectNodes(subNode);
            if (imageMacros == null)
                return;

            foreach (var iml in imageMacros)
            {
                // FixImageMacro returns an img even when building it failed, so every macro is
                // replaced; an unrecognised macro becomes an img without src.
                var imageTag = FixImageMacro(iml, html);
                if (imageTag != null)
                {
                    iml.ParentNode.ReplaceChild(imageTag, iml);
                }

                imageMacros = Document.DocumentNode.SelectNodes(subNode);
            }
        }

        /// <summary>
        /// Builds the img for one ac-image macro from its first child. An ri-url child gives the
        /// src directly, while an ri-attachment child yields an attachment path plus height, width
        /// and border. Any exception is logged, and the img built so far is returned. The doc
        /// argument is the rendered page, used only to find original dimensions.
        /// </summary>
        private HtmlNode FixImageMacro(HtmlNode node, HtmlDocument doc)
        {
            var isCrossSpace = false;
            var isDifferentItem = false;

            var img = HtmlNode.CreateNode("<img>");
            try
            {
                // A macro with no child throws here; the catch below logs it and an empty img is
                // returned.
                if (node.FirstChild.Name == "ri-url")
                {
                    if (node.FirstChild.HasAttributes)
                    {
                        var decodedSource = HttpUtility.HtmlDecode(node.FirstChild.Attributes["ri-value"].Value);
                        // Everything from the effects parameter on is dropped, so
                        // "a.png?x=1&effects=border" becomes "a.png?x=1".
                        if (decodedSource.Contains("&effects="))
                        {
                            decodedSource = decodedSource.Substring(0, decodedSource.IndexOf("&effects="));
                        }
                        img.Attributes.Add("src", decodedSource);
                    }
                }
                else if (node.FirstChild.Name == "ri-attachment")
                {
                    var originalItemTitle = Item.Title();
                    var filename = HttpUtility.HtmlDecode(node.FirstChild.GetAttributeValue("ri-filename", ""));
                    var originalValidFileName = ConfluenceUtils.GetValidSPSFileName(filename);
                    var originalItem = originalItemTitle;
                    Item.Spacekey();

                    // An ri-page or ri-blog-post under the attachment names the page that owns the
                    // file; without one, the file belongs to the current item.
                    var page = node.SelectSingleNode(string.Format(".//{0} | .//{1}", "ri-page", "ri-blog-post"));
                    if (page != null)
                    {
                        //cross space
                        try
                        {
                            if (page.Attributes["ri-content-title"] != null)
                            {
                                originalItem = HttpUtility.HtmlDecode(page.Attributes["ri-content-title"].Value);
                            }

                            // Any ri-space-key makes the image cross space, even one naming the
                            // current space.
                            if (page.Attributes["ri-space-key"] != null && page.Attributes["ri-space-key"] != null)
                            {
                                isCrossSpace = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Error, "ImageMacroHandler", "Failed to get cross space page title", ex);
                        }

                        //different item
                        if (originalItem != null && originalItem != originalItemTitle)
                        {
                            isDifferentItem = true;
                        }
                    }

                    var validFileName = ConfluenceUtils.GetValidSPSFileName(originalItem);
                    if (isCrossSpace)
                    {
                        // The src uses the current item's space, type and title rather than the
                        // source space; the source is recorded further down.
                        img.Attributes.Add("src", string.Format("{0}/{1}/{2} Attachments/{3}/{4}",
							Service.BaseUrl, 
							Item.Spacekey(),
							PageExtension.GetItemTypeForPath(Convert.ToString(Item.ItemType())),
							ConfluenceUtils.GetValidSPSFileName(originalItemTitle),
							originalValidFileName));
                    }
                    else if (isDifferentItem)
                    {
                        string itemType = "";
                        // The owner's type is probed by looking its title up in the current space:
                        // a successful lookup means a wiki page, and any exception means a blog
                        // page.
                        try
                        {
                            var remotePage = Service.GetPageBySpacekeyAndPageTitle(Item.Spacekey(), originalItem);
                            itemType = "WikiPage";
                        }
                        catch (Exception ex)
                        {
                            itemType = "BlogPage";
                        }
                        img.Attributes.Add("src", string.Format("{0}/{1}/{2} Attachments/{3}/{4}",
							Service.BaseUrl, 
							Item.Spacekey(),
							PageExtension.GetItemTypeForPath(itemType),
							validFileName,
							originalValidFileName));
                    }
                    else
                    {
                        img.Attributes.Add("src", string.Format("{0}/{1}/{2} Attachments/{3}/{4}",
							Service.BaseUrl, 
							Item.Spacekey(),
							PageExtension.GetItemTypeForPath(Convert.ToString(Item.ItemType())),
							validFileName,
							originalValidFileName));
                    }

                    //Adding cross space node
					bool isBlogAttachment;
					// The owner node's element name decides; without an owner, the current item's
					// type does.
					if (page != null)
					{
						isBlogAttachment = page.Name.Equals("ri-blog-post") ? true : false;
					}
					else
					{
						isBlogAttachment = Item.ItemType().ToString().Equals("BlogPage");
					}

					if (isCrossSpace)
					{
						try
						{
							// The key is read from the first child of the macro's first child,
							// which is the owner node when it comes first inside ri-attachment. A
							// missing attribute gives an empty string, and a missing child throws
							// into the catch.
							var sourceSpacekey = node.ChildNodes.FirstOrDefault().ChildNodes.FirstOrDefault().GetAttributeValue("ri-space-key", "");
							if (isBlogAttachment)
							{
								// A blog attachment also needs the owner's ri-posting-day; if that
								// attribute is missing, the exception is logged and nothing is
								// recorded.
								CrossSpaceAttachments.Add(new CrossSpaceBlogAttachment(sourceSpacekey, originalItem, filename, page.Attributes["ri-posting-day"].Value));
							}
							else
							{
								CrossSpaceAttachments.Add(new CrossSpacePageAttachment(sourceSpacekey, originalItem, filename));
							}
						}
						catch (Exception ex)
						{
							Log.WriteLine(LogLevel.Error, "ImageMacroHandler", "Failed to get cross space key for node {0}", node.OuterHtml, ex);
						}
					}
					
                    //resize the image
                    var height = node.Attributes["ac-height"];
                    if (height != null)
                    {
                        img.Attributes.Add("height", height.Value);
                    }

                    var width = node.Attributes["ac-width"];
                    if (width != null)
                    {
                        img.Attributes.Add("width", width.Value);
                    }
                    else if (height != null)
                    {
                        var originalWidth = 0M;
                        var originalHeight = 0M;
                        // The rendered img is located by the attachment's file name.
                        var imgNode = doc.DocumentNode.SelectSingleNode(string.Format("//body[contains(@class,'wiki-content')]//img[contains(@title,\"{0}\")]", HttpUtility.HtmlEncode(filename)));
                        if (imgNode != null)
                        {
                            var originalWidthAttirbute = imgNode.Attributes["data-image-width"];
                            if (originalWidthAttirbute != null)
                            {
                                originalWidth = Convert.ToDecimal(originalWidthAttirbute.Value);
                            }

                            var originalHeightAttirbute = imgNode.Attributes["data-image-height"];
                            if (originalHeightAttirbute != null)
                            {
                                originalHeight = Convert.ToDecimal(originalHeightAttirbute.Value);
                            }

                            var plannedHeight = Convert.ToDecimal(height.Value);
                            // All three must be positive so no division is by zero; otherwise the
                            // img keeps only its height.
                            if (plannedHeight > 0 && originalWidth > 0 && originalHeight > 0)
                            {
                                var width1 = Convert.ToInt32((originalWidth / (originalHeight / plannedHeight)));
                                img.Attributes.Add("width", width1.ToString());
                            }
                        }
                    }

                    //Border
                    var border = node.Attributes["ac-border"];
                    if (border != null)
                    {
                        img.Attributes.Add("border", border.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "ImageMacroHandler", "Failed to handle the ImageLinkMacro Handler, Page Title: '{0}'", Item.Title(), ex);
            }

            return img;
        }
    }
}
