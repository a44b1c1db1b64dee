/*
 * Replaces table-of-contents macros with the TOC that Confluence itself renders. After a login
 * check, each macro is posted with the page id and its parameters to the TinyMCE macro preview
 * endpoint, and the returned TOC element takes the macro's place in the shared document. The TOC
 * links are then aligned with the page: for modern page libraries each href is rebuilt from the
 * heading text; otherwise the matching heading receives the href as its id. Errors are logged per
 * link, per macro and for the whole pass, and the successor always runs afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using HtmlAgilityPack;
using RestSharp;
using RestSharp.Authenticators;
using Talnelio.Common.EcmConfluenceExporter.APIService;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Handles the TOC and Children Document macro
    /// </summary>
    public class TableOfContentMacroHandler : HandlerBase
    {
        /// <summary>
        /// Chooses the macro element name: ac-structured-macro when true, ac-macro otherwise.
        /// </summary>
        private readonly bool _serverVersion53OrAbove;

        private readonly string _serverUrl;

        private readonly string _userName;

        private readonly string _password;

        private readonly string _hostName;

        private readonly CustomOptions _customOptions;

        private const string LogName = "Table Of Content Macro Handler";

        /// <summary>
        /// Read for MajorVersion and MinorVersion to pick which element to take from the preview.
        /// </summary>
        public ConfluenceService _service;


        public TableOfContentMacroHandler(ConfluenceService service, bool serverVersion53OrAbove, CustomOptions option)
        {
            _service = service;
            _customOptions = option;
            _serverUrl = service.BaseUrl;
            _userName = service.UserName;
            _password = service.Password;
            _serverVersion53OrAbove = serverVersion53OrAbove;
            _hostName = service.HostName;
        }


        ///<remarks>Forcing this function to execute first.</remarks>
        public override void ProcessContent()
        {
            RenderTOCUsingPreview();
            base.ProcessContent();
        }



        void RenderTOCUsingPreview()
        {
            // Example: with the flag set, the query is //ac-structured-macro[@ac-name="toc"].
            string tocMacroXPath = string.Format(@"//{0}[@{1}=""toc""]", _serverVersion53OrAbove
                ? @"ac-structured-macro"
                : @"ac-macro", "ac-name");

            var ctntId = Item.GetPropertyValue(ConfluenceProperties.IdProperty).ToString();

            var pageTitle = Item.GetPropertyValue(ConfluenceProperties.TitleProperty).ToString();

            try
            {
                HtmlNodeCollection macroNodes = Document.DocumentNode.SelectNodes(tocMacroXPath);
                // With no TOC macro, the method returns before any network call.
                if (macroNodes == null) return;

                RestClient restClient = new RestClient(_serverUrl)
                {
                    CookieContainer = new CookieContainer()
                };

                var response = ConfluenceUtils.GetLoginResponse(_serverUrl, _userName, _password);
                // A failed login check skips every TOC on this page, and the macros stay as they
                // are.
                if (!response.StatusCode.Equals(HttpStatusCode.OK))
                {
                    Log.WriteLine(LogLevel.Error,LogName, "Diagnostic: PageTitle: '{0}' Unable to login using GET method for TOC. Response: {1} ResponseDesciption: {2}", pageTitle, response.ResponseStatus, response.StatusDescription);
                    return;
                }

                foreach (HtmlNode node in macroNodes)
                {
                    var jObj = new JsonObject
                    {
                        {"contentId", ctntId},
                        {"macro", new JsonObject
                        {
                            {"name","toc"},
                            {"body", string.Empty}
                        }}
                    };

                    var macroParameters = node.SelectNodes(@"ac-parameter");
                    if (macroParameters != null)
                    {
                        // Parameters are keyed by ac-name, so a repeated name keeps its last
                        // value, and a parameter without ac-name is sent under an empty key.
                        // Example: maxLevel given as 2 then 3 is sent as 3. The params object is
                        // added only when the macro has parameter nodes.
                        Dictionary<string, string> macroParamDictionary = new Dictionary<string, string>();
                        foreach (var parameter in macroParameters)
                        {
                            macroParamDictionary[parameter.GetAttributeValue("ac-name", string.Empty)] = parameter.InnerText;
                        }

                        var macroParameterObj = new JsonObject();
                        foreach (var item in macroParamDictionary)
                        {
                            macroParameterObj.Add(item.Key,item.Value);
                        }

                        ((JsonObject) jObj["macro"]).Add(@"params", macroParameterObj);
                    }

                    var previewReq = new RestRequest("rest/tinymce/1/macro/preview",Method.POST);

                    restClient.Authenticator = new HttpBasicAuthenticator(_userName,_password);

                    previewReq.AddHeader("Accept","text/html, */*");
                    // The JSON object is sent as the raw request body, under the JSON content type
                    // named here.
                    previewReq.AddParameter("application/json; charset=utf-8", jObj, ParameterType.RequestBody);
                    try
                    {
                        var restResponse = restClient.Execute(previewReq);
                        if (!restResponse.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            Log.WriteLine(LogLevel.Error, LogName, "Diagnostic: PageTitle: '{0}' Unable to render preview TOC. ResponseStatus: {1} StatusDescription: {2}", pageTitle, restResponse.ResponseStatus, restResponse.StatusDescription);
                            // A non-OK preview leaves this macro unchanged and moves on to the
                            // next one.
                            continue;
                        }

                        var toc = new HtmlDocument();
                        toc.LoadHtml(restResponse.Content);

                        HtmlNode parentNode;
                        // Version 5.0 returns the TOC as a ul with class toc; other versions wrap
                        // it in a div whose class contains toc-macro.
                        if (_service.MajorVersion == 5 && _service.MinorVersion == 0)
                        {
                            parentNode = toc.DocumentNode.SelectSingleNode(string.Format(@"//ul[contains(@class,'toc')]"));
                        }
                        else
                        {
                            parentNode = toc.DocumentNode.SelectSingleNode(string.Format(@"//div[contains(@class,'toc-macro')]"));
                        }

                        // The rendered node, taken from a separate document, replaces the macro,
                        // so the links edited below are already part of the page document.
                        node.ParentNode.ReplaceChild(parentNode, node);

                        var anchorNodes = parentNode.SelectNodes(".//a");

                        if (anchorNodes != null)
                            foreach (var anchorNode in anchorNodes)
                            {
                                // Replace all anchor links that contains '#' character in the given url. 
                                string hrefVal = anchorNode.GetAttributeValue("href", string.Empty).TrimStart('#');

                                var anchorTextWithIdAttr = anchorNode.InnerText;
                                if (string.IsNullOrEmpty(anchorTextWithIdAttr))
                                    continue;
                                try
                                {
                                    if (_customOptions.ExportedWikiPageLibraryList == LibraryType.ModernPageLibrary)
                                    {
                                        // The link text is lowercased and decoded, and each
                                        // character of this set and each whitespace becomes -.
                                        // Runs of - then collapse, edge dashes are cut, and # is
                                        // added; the result is capped at 129 characters including
                                        // the #. Example: Q&A: Setup gives #q-a-setup.
                                        string regexPattern = @"[@#;\\/[\]|%^&{}'=:?><\s]";
                                        var headerText = HttpUtility.HtmlDecode(anchorTextWithIdAttr.ToLower());
                                        var dashedHeaderText = System.Text.RegularExpressions.Regex.Replace(headerText,regexPattern,"-");

                                        var attributeValue = System.Text.RegularExpressions.Regex.Replace(dashedHeaderText, "[-]{2,}", "-");

                                        attributeValue = "#" + attributeValue.Trim('-');

                                        if (attributeValue.Length > 129)
                                            attributeValue = attributeValue.Substring(0, 129);

                                        try
                                        {
                                            var compactPageTitle = System.Text.RegularExpressions.Regex.Replace(pageTitle, "[\\s-+]", string.Empty);
                                            // Titles longer than 256 characters are cut to their
                                            // first 254.
                                            if (compactPageTitle.Length > 256)
                                                compactPageTitle = compactPageTitle.Substring(0, 254);

                                            var compactAnchorText = System.Text.RegularExpressions.Regex.Replace(anchorTextWithIdAttr, "\\s+", string.Empty);

                                            // The heading's own id part is the href after the
                                            // compacted title and one separator character.
                                            // Example: with a compacted title of 6 characters,
                                            // href MyPage-Intro.1 and link text Intro, the id is
                                            // Intro.1; the leftover .1 becomes -1, and the href
                                            // ends as #intro-1. An href shorter than that raises
                                            // here and is logged below, leaving the href as
                                            // rendered.
                                            var headerId = hrefVal.Substring(compactPageTitle.Length + 1);

                                            if (headerId.Contains(compactAnchorText) && !headerId.Equals(compactAnchorText, StringComparison.Ordinal)) // For some header id from 'logic of things block'
                                            {
                                                var remainingText = headerId.Substring(compactAnchorText.Length);
                                                if (!string.IsNullOrEmpty(remainingText))
                                                {
                                                    remainingText = remainingText.Replace(@".", "-");
                                                    attributeValue += remainingText;
                                                }
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            throw e1;
                                        }

                                        anchorNode.SetAttributeValue("href", attributeValue);
                                    }
                                    else
                                    {
                                        // Looks for a heading of any level whose text equals the
                                        // link text, with &#39; turned back into an apostrophe.
                                        // Setting its id to the href target lets the rendered link
                                        // land on it; if no heading is found, nothing changes.
                                        var headingXpath = string.Format(@"//*[(self::h1 or self::h2 or self::h3 or self::h4 or self::h5 or self::h6 or self::h7) and text()=""{0}""]", anchorNode.InnerText.Replace("&#39;", "'"));

                                        var heading = Document.DocumentNode.SelectSingleNode(headingXpath);
                                        if (heading != null)
                                        {
                                            heading.SetAttributeValue("id", hrefVal);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLine(LogLevel.Error, LogName, "Diagnostic: PageTitle: '{0}' TOC anchor Node '{1}' Error: Failed to add id attribute to the heading tag", pageTitle, anchorNode.OuterHtml, ex);
                                }
                            }
                    }
                    catch (Exception ex)
                    {
                        // An error in one macro is logged, and the loop goes on with the next one.
                        Log.WriteLine(LogLevel.Error, LogName, "PageTitle: '{0}' Error occured in rendering TOC", pageTitle, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error,LogName, "Diagnostic: PageTitle: '{0}' Error occured while trying to process TOC", pageTitle, ex);
            }
        }
    }
}
