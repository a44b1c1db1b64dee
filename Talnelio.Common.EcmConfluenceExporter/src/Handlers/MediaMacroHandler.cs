/*
 * Replaces Office and PDF viewer macros (viewdoc, viewppt, viewxls, viewpdf) with a plain
 * paragraph that links to the attachment under the space's Wiki Pages Attachments path. It then
 * hands over to the base handler. Service must be assigned before ProcessContent runs, because the
 * link is built from its BaseUrl.
 */
using System;
using System.Net.Mime;
using System.Web;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmConfluenceExporter.Properties;
using HtmlAgilityPack;
using RestSharp;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
  public class MediaMacroHandler : HandlerBase
  {
    private const string LogName = "MediaMacroHandler";
    public ConfluenceService Service;
    readonly TaskMacroCollection _collection = new TaskMacroCollection();

    public override void ProcessContent()
    {
      var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();

      var xpath = String.Format("//{0}[@{1}=\"viewdoc\" or @{1}=\"viewppt\" or @{1}=\"viewxls\" or @{1}=\"viewpdf\"]",
                                "ac-structured-macro",
                                ConfluenceFormat.AC_NAME);

      try
      {
        HtmlNodeCollection macros = Document.DocumentNode.SelectNodes(xpath);
        if (macros != null)
        {
          foreach (HtmlNode macroNode in macros)
          {
            string attachmentFilename = string.Empty;
            var parameter = macroNode.SelectSingleNode(".//ri-attachment");
            if (parameter != null)
            {
              // The file name comes from the nested ri-attachment's ri-filename, or else from the
              // macro's text. It is HTML-decoded here and encoded again when the link is written.
              attachmentFilename = HttpUtility.HtmlDecode(parameter.Attributes["ri-filename"].Value);
            }
            else 
            {
              attachmentFilename = HttpUtility.HtmlDecode(macroNode.InnerText);
            }
            if (!string.IsNullOrEmpty(attachmentFilename.ToString()))
            {
              var titleofPage = pageTitle;
              var spaceKey = Item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString();
              var attachFileUri = new Uri(Service.BaseUrl + "/"+spaceKey+"/Wiki Pages Attachments/" + titleofPage + "/" + attachmentFilename);
              
              macroNode.RemoveAllChildren();
              var xmlDocumentLinkNode = HtmlNode.CreateNode(string.Format("<p><b>Document Link: </b><a href='{0}'>{1}</a></p>",
                HttpUtility.HtmlAttributeEncode(attachFileUri.ToString()), HttpUtility.HtmlEncode(attachmentFilename)));
              macroNode.AppendChild(xmlDocumentLinkNode);
            }
          }
        }
      }
      catch (Exception)
      {
        // One failing macro stops the rest on this page from being processed; only the title is
        // logged, and base processing still runs.
        Log.WriteLine(LogLevel.Critical, LogName, "Media Macro: Error in creating attachment link on page: '{0}'", pageTitle);
      }

      base.ProcessContent();

    }

  }
}
