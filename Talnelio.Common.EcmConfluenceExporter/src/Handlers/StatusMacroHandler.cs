/*
 * Turns each status macro in the item's HTML into a coloured span holding the status title. The
 * colour comes from the "colour" parameter, or grey when it is missing, and macros without a
 * "title" parameter are left untouched. For the modern page library the colour becomes part of a
 * CSS class name such as "fontColorGreen"; otherwise it is written as an inline style. An
 * exception stops the remaining replacements and is logged once, and base.ProcessContent still
 * runs afterwards.
 */
using System;
using System.Web;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
  public class StatusMacroHandler : HandlerBase
  {
    private readonly CustomOptions _exporterOptions;
    private const string LogName = "MediaMacroHandler";
    public ConfluenceService Service;
    readonly TaskMacroCollection _collection = new TaskMacroCollection();

    public StatusMacroHandler(CustomOptions options)
    {
      _exporterOptions = options;
    }
    
    public override void ProcessContent()
    {
      var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
     
      // Only the ac-structured-macro form of the status macro is matched.
      var xpath = String.Format("//{0}[@{1}=\"status\"]",
                                "ac-structured-macro",
                                ConfluenceFormat.AC_NAME);

      try
      {
        HtmlNodeCollection macros = Document.DocumentNode.SelectNodes(xpath);
        if (macros != null)
        {
          foreach (HtmlNode macroNode in macros)
          {
            var xpath1 = string.Format("./{0}[@{1}=\"colour\"]",
                                       ConfluenceFormat.AC_PARAMETER,
                                      ConfluenceFormat.AC_NAME );
            HtmlNode cNode = macroNode.SelectSingleNode(xpath1);
            
            var xpath2 = string.Format("./{0}[@{1}=\"title\"]",
                                   ConfluenceFormat.AC_PARAMETER,
                                  ConfluenceFormat.AC_NAME);
            HtmlNode tNode = macroNode.SelectSingleNode(xpath2);
            if (tNode != null)
            {
              string color = string.Empty;
              if (cNode == null)
              {
                color = "grey";
              }
              else
              {
                  color = cNode.InnerText; ;
              }
              string titleText = tNode.InnerText;
              // Decoding before encoding keeps already encoded text from being encoded twice:
              // "&amp;" decodes to "&" and encodes back to "&amp;".
              string encodedColor = HttpUtility.HtmlAttributeEncode(HttpUtility.HtmlDecode(color));
              string encodedTitle = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(titleText));

              HtmlNode statusNode = null;
              if (_exporterOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary)
              {
                // Colour "Green" with title "Done" gives <span class="fontColorGreen">Done</span>.
                statusNode = HtmlNode.CreateNode(string.Format("<span class=\"fontColor{0}\">{1}</span>", encodedColor, encodedTitle));
              }
              else
              {
                // The same values give <span style="Color:Green;">Done</span>.
                statusNode = HtmlNode.CreateNode(string.Format("<span style=\"Color:{0};\">{1}</span>", encodedColor, encodedTitle));
              }
              macroNode.ParentNode.ReplaceChild(statusNode, macroNode);
            }
          }
        }
      }
      catch (Exception)
      {
        Log.WriteLine(LogLevel.Critical, LogName, "Status Macro: Cannot set font color on Status title on page: '{0}'", pageTitle);
      }

      base.ProcessContent();

    }

  }
}
