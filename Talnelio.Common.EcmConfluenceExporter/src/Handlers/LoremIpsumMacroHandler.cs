/*
 * Replaces each loremipsum macro in the item's HTML with HTML rendered by the Confluence server.
 * For every macro it posts a JSON description to the macro preview REST endpoint, authenticating
 * with the service's user name and password, then swaps the macro node for the wiki-content div of
 * the response. The constructor flag chooses between the structured and the older macro element. A
 * failed or non-OK call is logged and leaves that macro in place while the others continue.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;
using System.Web;


namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
  public class LoremIpsumMacroHandler : HandlerBase
  {
    private readonly ConfluenceService _service;
    private readonly bool _serverVersion53OrAbove;
    private const string LogName = " LoremIpsum Macro Handler";
    public LoremIpsumMacroHandler(ConfluenceService server, bool serverVersion51OrAbove)
    {
      _service = server;
      _serverVersion53OrAbove = serverVersion51OrAbove;
    }

    public override void ProcessContent()
    {

      RenderLoremIpsumMacroUsingPreview();
      base.ProcessContent();
    }
     void RenderLoremIpsumMacroUsingPreview()
    {
      // The flag picks the element name to match: ac-structured-macro when true, ac-macro
      // otherwise.
      var macroReplacementNodeXpath = string.Format("//{0}[@{1}=\"loremipsum\"]",
        _serverVersion53OrAbove ? "ac-structured-macro" : "ac-macro",
        ConfluenceFormat.AC_NAME);

      var contentId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();
      var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();

      try
      {
        var contentBodyHtml = Document.DocumentNode.SelectNodes(macroReplacementNodeXpath);
        if (contentBodyHtml == null)
        {
          return;
        }
        // The trailing slash is trimmed because the request path starts with "/", which would
        // otherwise give a double slash.
        var client = new RestClient(_service.BaseUrl.TrimEnd('/'))
        {
          Authenticator = new HttpBasicAuthenticator(_service.UserName, _service.Password)
        };



        foreach (var macroNode in contentBodyHtml)
        {
          // Used when the macro has no ac-parameter child; otherwise the parameter's text is sent
          // as defaultParameterValue.
          var parameterValue = "3";
          var parameter = macroNode.SelectSingleNode("ac-parameter");
          if (parameter != null)
          {
            var parameters = new Dictionary<string, string>();
            parameterValue = parameter.InnerText;
          }



          dynamic data = new JsonObject
          {
            {"contentId", contentId},
            {"macro", new JsonObject
                {
                  {"name", "loremipsum"},
                  {"body", "" },
                  {"defaultParameterValue", parameterValue }
                }
            }
          };
          var request = new RestRequest("/rest/tinymce/1/macro/preview", Method.POST);
          request.AddHeader("Accept", "text/html, */*");
          request.AddParameter("application/json; charset=utf-8", data, ParameterType.RequestBody);
          try
          {

            IRestResponse response = client.Execute(request);
            if (!response.StatusCode.Equals(HttpStatusCode.OK))
            {
              Log.WriteLine(LogLevel.Critical, LogName, "Diagnostic: PageTitle: '{0}' Unable to render preview Contributers Macro. " +
                                                                              "ResponseStatus: {1} StatusDescription: {2}",
                                                                              pageTitle, response.ResponseStatus, response.StatusDescription);
              // A non-OK response skips this macro only; it stays unrendered in the document.
              continue;
            }
            var renderedHtml = new HtmlDocument();
            renderedHtml.LoadHtml(response.Content);

            // Only the wiki-content div of the preview page replaces the macro, not the whole
            // returned page.
            var macroHtmlContent = renderedHtml.DocumentNode.SelectSingleNode(".//div[contains(@class,'wiki-content')]");

            macroNode.ParentNode.ReplaceChild(macroHtmlContent, macroNode);
          }
          catch (Exception e)
          {
            Log.WriteLine(LogLevel.Critical, LogName, "Diagnostic: PageTitle: '{0}' Error occured in rendering Contributers Macro", pageTitle, e);
          }
        }
      }
      catch (Exception e)
      {
        Log.WriteLine(LogLevel.Critical, LogName, "Diagnostic: PageTitle: '{0}' Error occured while trying to process Contributers Macro", pageTitle, e);
      }

    }
    }
}
