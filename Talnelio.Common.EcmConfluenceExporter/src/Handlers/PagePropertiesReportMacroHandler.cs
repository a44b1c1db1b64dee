/*
 * Renders each Page Properties Report macro in the page's document through the server's macro
 * preview endpoint and puts the returned HTML in place of the macro. The page's id, title and
 * space key come from Item. Each matching macro's parameters are posted as JSON. When the response
 * contains the summary table, that table replaces the macro node after its /display/ links are
 * rewritten. Failures are logged per macro, and the unrendered macro stays in the document.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;
using LogLevel = Talnelio.Common.LogLevel;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
  internal class PagePropertiesReportMacroHandler : HandlerBase
  {
    private readonly ConfluenceService _service;
    private const string LogName = "PagePropertiesReportMacroHandler";
    public PagePropertiesReportMacroHandler(ConfluenceService service)
    {
      _service = service;
    }
    // Page Properties Report Macro 
    public override void ProcessContent()
    {
      // Runs before base.ProcessContent, so the base step sees the rendered tables rather than the
      // raw macros.
      RenderChildrenDisplayUsingPreview();
      base.ProcessContent();
    }
    void RenderChildrenDisplayUsingPreview()
    {
      var macroReplacementNodeXpath = string.Format("//{0}[@{1}=\"detailssummary\"]",
        "ac-structured-macro",
        ConfluenceFormat.AC_NAME);

      // Read once and shared by every preview request and log message on this page.
      string contentId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
      string pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();
      string spaceKey = Item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty).ToString();

      try
      {
        var contentBodyHtml = Document.DocumentNode.SelectNodes(macroReplacementNodeXpath);

        // HtmlAgilityPack's SelectNodes returns null, not an empty collection, when nothing
        // matches.
        if (contentBodyHtml == null)
        {
          return;
        }
        // One client is reused for every macro on the page.
        var client = new RestClient(_service.BaseUrl);


        foreach (HtmlNode macroNode in contentBodyHtml)
        {
          // The request carries the page id and the macro name with an empty body. A params object
          // is added only when the macro has ac-parameter children.
          dynamic data = new JsonObject
              {
                  {"contentId", contentId},
                  {"macro", new JsonObject
                      {
                          {"name", "detailssummary"},
                          {"body", string.Empty}
                      }
                  }
              };
          HtmlNodeCollection parameter = macroNode.SelectNodes("ac-parameter");
          if (parameter != null)
          {
            // Keyed by ac-name, so a repeated name keeps its last value, and a parameter without
            // the attribute is stored under an empty key.
            var parameters = new Dictionary<string, string>();
            foreach (var param in parameter)
            {
              parameters[param.GetAttributeValue("ac-name", string.Empty)] = HttpUtility.HtmlDecode(param.InnerText);
            }
            var paramtersNode = new JsonObject();
            foreach (var pair in parameters)
            {
              // This handles text left encoded after one decode, e.g. "&amp;quot;a&amp;quot;"
              // decodes to "&quot;a&quot;" and then becomes "a" wrapped in real quotes.
              paramtersNode.Add(pair.Key, pair.Value.Replace("&quot;", "\""));
            }
            ((JsonObject)data["macro"]).Add("params", paramtersNode);
          }
          var request = new RestRequest("rest/tinymce/1/macro/preview", Method.POST);
          client.Authenticator = new HttpBasicAuthenticator(_service.UserName, _service.Password);
          request.AddHeader("Accept", "text/html, */*");
          request.AddParameter("application/json; charset=utf-8", data, ParameterType.RequestBody);
          try
          {
            var response = client.Execute(request);
            if (!response.StatusCode.Equals(HttpStatusCode.OK))
            {
              Log.WriteLine(LogLevel.Critical, LogName, "Diagnostic: PageTitle: '{0}' Unable to render preview Children Display. "
                                                                       + "ResponseStatus: {1} StatusDescription: {2}",
                                                                        pageTitle, response.ResponseStatus, response.StatusDescription);
              // The macro node is left unchanged when the preview fails.
              continue;
            }
            var renderedHtml = new HtmlDocument();
            renderedHtml.LoadHtml(response.Content);

            // Only the first matching table is used. If none is found, the macro stays in place
            // without a log entry.
            var macroHtmlContent = renderedHtml.DocumentNode.SelectSingleNode(".//table[contains(@class,'aui metadata-summary-macro')]");
            if (macroHtmlContent != null)
            {
              HtmlNodeCollection httpLinks = macroHtmlContent.SelectNodes(".//a[starts-with(@href,'/display/')]");
              if (httpLinks != null)
              {
                foreach (HtmlNode httpLink in httpLinks)
                {
                  httpLink.Attributes["href"].Value = ConfluenceUtils.GetPageUrlforTarget(httpLink, string.Empty, false);
                }
              }
              // The table node from the preview document is moved into the page document in place
              // of the macro.
              macroNode.ParentNode.ReplaceChild(macroHtmlContent, macroNode);
            }
          }
          catch (Exception e)
          {
            // Catching per macro lets the remaining macros still render after one fails.
            Log.WriteLine(LogLevel.Critical, LogName, "Diagnostic: PageTitle: '{0}' Error occured in rendering Page Properties Report Macro", pageTitle, e);
          }
        }
      }
      catch (Exception e)
      {
        // Covers the XPath selection and the client setup.
        Log.WriteLine(LogLevel.Critical, LogName, "Diagnostic: PageTitle: '{0}' Error occured while trying to process Page Properties Report Macro", pageTitle, e);
      }
    }
  }
}
