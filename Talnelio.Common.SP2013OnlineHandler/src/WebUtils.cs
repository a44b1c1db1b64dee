/*
 * Talks to a SharePoint server over HTTP, WebDAV and the FrontPage Server Extensions RPC protocol,
 * and reads the server's remote registry and IIS metabase over admin shares. Every HTTP call goes
 * through the main XmlHttpRequest overload, which passes the user name and password derived from
 * the constructor's NetworkCredential and uses the shared proxy. FPSE operations such as check-in,
 * manifest or service calls first resolve the document's web with UrlToWebUrl. CallFPSEMethod then
 * looks up the script URL from FrontPage settings that InitFrontpageInfo loads once per instance
 * and GetFrontPageConfigInfo caches per server for two hours, posts the encoded method string and
 * decodes the reply, which CallFPSEMethodXML loads as an XmlDocument. The registry and metabase
 * readers impersonate the same credentials.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Runtime.ConstrainedExecution;
using System.Collections;
using System.Reflection;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.Common.Sgml;
using Microsoft.Win32;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;


namespace Talnelio.Common.SP2013OnlineHandler
{
    public class WebUtils
    {
        /// <summary>
        /// Log category used by most log writes in this class.
        /// </summary>
        public static String MANAGERLOG = "MANAGERLOG";
        /// <summary>
        /// Request kinds handled by the main XmlHttpRequest overload; each picks an HTTP verb,
        /// fixed headers and which statuses count as success. Get and Get2 both send GET, but Get2
        /// builds its own TzXmlHttp from the proxy alone instead of the one set up with the
        /// caller's request method and error-suppression flag.
        /// </summary>
        public enum XmlHttpRequestType
        {
            Put,
            Get,
            Get2,
            FPSEMethod,
            MKCOL,
            CAML,
            MOVE,
            POST,
            HEAD,
            DELETE
        }

        /// <summary>
        /// Server-level FrontPage Server Extensions settings parsed from /_vti_inf.html by
        /// GetFrontPageConfigInfo, then stored in the Enterprise Library cache and written to the
        /// debug log through Utils.SerializeToXml. Every field defaults to an empty string, and an
        /// empty FPAuthorScriptUrl makes a cached entry count as unusable.
        /// </summary>
        [Serializable]
        public class FrontPageInfo
        {
            public string FPAdminScriptUrl;	//	E.g. =/_vti_bin/_vti_adm/admin.dll
            public string FPAuthorScriptUrl;	//	E.g. =/_vti_bin/_vti_aut/author.dll
            public string FPShtmlScriptUrl;		//	E.g. =/_vti_bin/_vti_aut/fp30reg.dll
            public string FPVersion;            //	E.g. =4.0.2.0000
            public string serverUrl;

            //	E.g. =/_vti_bin/owssvr.dll

            public string TPScriptUrl;
            public FrontPageInfo()
            {
                serverUrl = "";
                FPVersion = "";
                FPShtmlScriptUrl = "";
                FPAuthorScriptUrl = "";
                FPAdminScriptUrl = "";
                TPScriptUrl = "";
            }
            public FrontPageInfo(string srvUrl, string fpVersion,
                string fpShtmlScriptUrl,
                string fpAuthorScriptUrl,
                string fpAdminScriptUrl,
                string tpScriptUrl)
            {
                serverUrl = srvUrl;
                FPVersion = fpVersion;
                FPShtmlScriptUrl = fpShtmlScriptUrl;
                FPAuthorScriptUrl = fpAuthorScriptUrl;
                FPAdminScriptUrl = fpAdminScriptUrl;
                TPScriptUrl = tpScriptUrl;
            }
            /// <summary>
            /// Sets only the server URL, which GetFrontPageConfigInfo passes as scheme plus
            /// authority; the version and script URLs stay empty until parsed from the response.
            /// </summary>
            public FrontPageInfo(string srvUrl)
            {
                serverUrl = srvUrl;
                FPVersion = "";
                FPShtmlScriptUrl = "";
                FPAuthorScriptUrl = "";
                FPAdminScriptUrl = "";
                TPScriptUrl = "";
            }
        };

        public bool IgnoreServerCertificates { get; set; }
        /// <summary>
        /// Convenience constructor that turns IgnoreServerCertificates on.
        /// </summary>
        public WebUtils(NetworkCredential credential, IWebProxy wp)
            : this(credential, true, wp)
        {
        }


        /// <summary>
        /// Total number of UrlToWebUrl attempts, not extra retries: with 3, the third failure
        /// throws.
        /// </summary>
        protected int _maxRetriesUrlToWebUrl = 3;
        /// <summary>
        /// Request body and decoded reply of the latest CallFPSEMethod call; both are reset when it
        /// starts, the input is captured only at Debug log level, and UrlToWebUrl dumps both when
        /// an attempt fails.
        /// </summary>
        string _debugInput4FPSEMethod = "";
        string _debugOutput4FPSEMethod = "";
        readonly IWebProxy _webProxy;
        private NetworkCredential _credentials;
        /// <summary>
        /// Loaded lazily by InitFrontpageInfo and never reloaded, so every FPSE call on one
        /// instance uses the script URLs and version of the first server queried.
        /// </summary>
        private FrontPageInfo _frontpageInfo;
        private string _password;
        private string _userName;
        # region Constructor

        /// <summary>
        /// Splits the credential into the user name and password strings passed to every request,
        /// and keeps the NetworkCredential object itself for impersonation and web service calls.
        /// </summary>
        public WebUtils(NetworkCredential credential, bool ignoreServerCertificates, IWebProxy wp)
        {
            IgnoreServerCertificates = ignoreServerCertificates;
            SetCredentials(credential);

            _webProxy = wp;
        }



        #endregion

        #region Properties

        /// <summary>
        /// FrontPage settings loaded by InitFrontpageInfo; null until the first FPSE call or an
        /// explicit InitFrontpageInfo.
        /// </summary>
        public FrontPageInfo FPInfo
        {
            get { return _frontpageInfo; }
        }
        #endregion

        #region Private Methods

        private void SetCredentials(NetworkCredential credential)
        {
            if (credential == null)
            {
                _credentials = (NetworkCredential)CredentialCache.DefaultCredentials;
                _userName = "";
                _password = "";
            }
            else
            {
                _credentials = credential;
                _userName = "";
                if (_credentials.Domain.Length > 0 && _credentials.UserName.Length > 0)
                {
                    _userName = _credentials.Domain + "\\";
                }

                _userName = _userName + _credentials.UserName;
                _password = _credentials.Password;
            }
        }

        public static string GetHostNameFormFullPath(string url)
        {
            if (url == null) { return null; }
            if (url.Length == 0) { return url; }
            // Clean url
            var serverAddress = url.ToLower().Replace("http://", "");
            serverAddress = serverAddress.ToLower().Replace("https://", "");
            serverAddress = serverAddress.Trim(StringSplits.Slash);
            var slashIndex = serverAddress.IndexOf('/');
            var colonIndex = serverAddress.IndexOf(':');
            if (slashIndex > 0 && colonIndex > 0)
            {
                slashIndex = Math.Min(slashIndex, colonIndex);
            }
            else if (slashIndex < 0 && colonIndex > 0)
            {
                slashIndex = colonIndex;
            }

            if (slashIndex > 0)
            {
                serverAddress = serverAddress.Substring(0, slashIndex);
            }
            return serverAddress;
        }


        /// <summary>
        /// Resolves a host through DNS. A string that NetworkValidation.IsValidUrl accepts is
        /// parsed as a Uri and only its host is looked up; any other string, such as the bare host
        /// name FindValidIPofSPSServer passes, goes to Dns.GetHostEntry unchanged, which throws if
        /// the name cannot be resolved.
        /// </summary>
        public static IPHostEntry GetHostInfoFromFullPath(string url)
        {
            var serverAddress = url;
            if (NetworkValidation.IsValidUrl(url))
            {
                Uri frOrigUri = new Uri(url);
                serverAddress = frOrigUri.Host;
            }
            return Dns.GetHostEntry(serverAddress);
        }


        /// <summary>
        /// Sends a HEAD request with no retry on 404 and error messages suppressed. For HEAD the
        /// main XmlHttpRequest returns the TzXmlHttp object itself, so its status and headers can
        /// be read here; an exception during the request gives false.
        /// </summary>
        public bool UrlExists(string url)
        {
            TzXmlHttp u = null;
            try
            {
                Log.WriteLine(MANAGERLOG, "Checking existence of URL '{0}'. This may generate an error message \"(404) Not found\" which is expected.", url);
                u = (TzXmlHttp)XmlHttpRequest(url, XmlHttpRequestType.HEAD, null, "UrlExists", null, TzXmlHttp.RequestMethodEnum.HttpWebRequest, true, true);
            }
            catch
            {
                if (u != null && u.Status == 401)
                {
                    throw;
                }

                return false;
            }
            // 302 counts as existing; any other status of 300 or more, such as 404, means missing;
            // a 2xx answer counts only when it carries a non-empty Content-Length header, so a 200
            // without that header gives false.
            if (u.Status == 302) { return true; }

            if (u.Status >= 300)
            {
                return false;
            }
            else
            {
                string contentLength = u.GetResponseHeader("Content-Length");
                if (contentLength == null || contentLength.Equals(string.Empty))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns true only when the server answers 404, either as the returned status or as a
        /// TzXmlHttpException carrying NotFound. Any other status or error, including 401 or a
        /// network failure, gives false, so false does not show that the URL exists.
        /// </summary>
        public bool UrlDoesNotExist(string url)
        {
            try
            {
                TzXmlHttp xmlhttp = (TzXmlHttp)XmlHttpRequest(url, XmlHttpRequestType.HEAD, null, null, null);
                if (xmlhttp.Status == (int)HttpStatusCode.NotFound)
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                if (ex is TzXmlHttpException &&
                   ((TzXmlHttpException)ex).Status == HttpStatusCode.NotFound)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies caller headers written as "Name:Value" and split at the first colon, so "Depth:
        /// 1" sets header "Depth" to " 1" with the space kept. An entry that is empty, has no colon
        /// or starts with one ends processing, so headers after it are not applied.
        /// </summary>
        private static void AddRequestHeaders(TzXmlHttp xmlHttp, ICollection<string> reqHeaders)
        {
            if (reqHeaders == null || reqHeaders.Count == 0) { return; }

            foreach (string s in reqHeaders)
            {
                if (string.IsNullOrEmpty(s)) { return; }

                int seperator = s.IndexOf(':');
                if (seperator <= 0) { return; }

                var headerName = s.Substring(0, seperator);
                var headerValue = s.Substring(seperator + 1);

                xmlHttp.SetRequestHeader(headerName, headerValue);
            }
        }


        /// <summary>
        /// These overloads cast the result to a byte array, so they suit the request kinds whose
        /// result is a response body or null; HEAD and DELETE return the TzXmlHttp object, which
        /// the cast rejects with InvalidCastException.
        /// </summary>
        public byte[] XmlHttpRequest(string href, XmlHttpRequestType reqType)
        {
            return (byte[])XmlHttpRequest(href, reqType, null, null, null);
        }

        public byte[] XmlHttpRequest(string href, XmlHttpRequestType reqType, string[] requestHeaders)
        {
            return (byte[])XmlHttpRequest(href, reqType, null, null, requestHeaders);
        }

        public byte[] XmlHttpRequest(string href, XmlHttpRequestType reqType, byte[] sendData)
        {
            return (byte[])XmlHttpRequest(href, reqType, sendData, null, null);
        }

        public byte[] XmlHttpRequest(string href, XmlHttpRequestType reqType, byte[] sendData, string[] requestHeaders)
        {
            return (byte[])XmlHttpRequest(href, reqType, sendData, null, requestHeaders);
        }

        /// <summary>
        /// Object-returning overload for callers that need the TzXmlHttp returned by HEAD or
        /// DELETE; it forwards with the HttpWebRequest method and no error suppression.
        /// </summary>
        public object XmlHttpRequest(string unencHref, XmlHttpRequestType reqType, byte[] sendData, string webServiceMethod, string[] requestHeaders)
        {
            return XmlHttpRequest(unencHref, reqType, sendData, null, requestHeaders, TzXmlHttp.RequestMethodEnum.HttpWebRequest, false);
        }

        public object XmlHttpRequest(string unencHref, XmlHttpRequestType reqType, byte[] sendData, string webServiceMethod, string[] requestHeaders, TzXmlHttp.RequestMethodEnum reqMeth, bool oneTry)
        {
            return XmlHttpRequest(unencHref, reqType, sendData, null, requestHeaders, TzXmlHttp.RequestMethodEnum.HttpWebRequest, false, false);
        }

        /// <summary>
        /// Performs one synchronous request. The URL is path-encoded first, so callers pass
        /// unencoded addresses. Each branch opens the request with the stored user name and
        /// password, sets headers and sends; the result is the response body, null for MKCOL and
        /// unknown kinds, or the TzXmlHttp itself for HEAD and DELETE. GET, Get2, PUT, MOVE and
        /// MKCOL throw SPRemoteHandlerException on an unexpected status, while FPSEMethod, CAML,
        /// POST, HEAD and DELETE check no status here.
        /// </summary>
        public object XmlHttpRequest(string unencHref, XmlHttpRequestType reqType, byte[] sendData, string webServiceMethod, string[] requestHeaders, TzXmlHttp.RequestMethodEnum reqMeth, bool oneTry, bool suppressErrMessage)
        {
            object result;

            string href = Utils.UrlPathEncode(unencHref);

            // A new TzXmlHttp is made for every call, so requests share only the proxy and the
            // stored credentials.
            TzXmlHttp xmlhttp = new TzXmlHttp(reqMeth, _webProxy);
            xmlhttp.OneTry = true;
            xmlhttp.SuppressErrorMessage = suppressErrMessage;

            lock (xmlhttp)
            {
                switch (reqType)
                {
                    // FrontPage RPC: the body is the form-encoded method string built by
                    // CallFPSEMethod, posted with the form content type in both Content-Type and
                    // X-Vermeer-Content-Type. Caller headers are set before these fixed ones, and
                    // any failure is logged with the method name and rethrown.
                    case XmlHttpRequestType.FPSEMethod:
                        try
                        {
                            xmlhttp.Open("POST", href, false, _userName, _password);
                            AddRequestHeaders(xmlhttp, requestHeaders);

                            xmlhttp.SetRequestHeader("Connection", "Keep-Alive");
                            xmlhttp.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
                            xmlhttp.SetRequestHeader("X-Vermeer-Content-Type", "application/x-www-form-urlencoded");
                            xmlhttp.SetRequestHeader("User-Agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322)");
                            xmlhttp.Send(sendData);
                            result = xmlhttp.ResponseBody;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(MANAGERLOG, "FPSEMethod method call failed. {0}", webServiceMethod, ex);
                            throw;
                        }
                        break;
                    // CAML XML is posted to owssvr.dll, as CallCAMLReq does, so the same two
                    // content-type headers carry application/xml instead.
                    case XmlHttpRequestType.CAML:
                        try
                        {
                            xmlhttp.Open("POST", href, false, _userName, _password);
                            AddRequestHeaders(xmlhttp, requestHeaders);

                            xmlhttp.SetRequestHeader("Connection", "Keep-Alive");
                            xmlhttp.SetRequestHeader("Content-Type", "application/xml");
                            xmlhttp.SetRequestHeader("X-Vermeer-Content-Type", "application/xml");
                            xmlhttp.Send(sendData);
                            result = xmlhttp.ResponseBody;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(MANAGERLOG, "CAML Method call failed.", ex);

                            throw;
                        }
                        break;
                    // WebDAV folder creation: 201 means created, and 405, which WebDAV returns
                    // when a resource already exists at that URL, is accepted too, so creating an
                    // existing folder is not an error. Any other status throws, and no body is
                    // returned.
                    case XmlHttpRequestType.MKCOL:
                        xmlhttp.Open("MKCOL", href, false, _userName, _password);
                        AddRequestHeaders(xmlhttp, requestHeaders);

                        xmlhttp.SetRequestHeader("Connection", "Keep-Alive");

                        xmlhttp.Send(Type.Missing);

                        if (xmlhttp.Status != 201 && xmlhttp.Status != 405)
                        {
                            throw new SPRemoteHandlerException("MKCOL failed for {0}. Status: {1}!", href, xmlhttp.StatusText);
                        }
                        else
                        {
                            result = null;
                        }
                        break;
                    case XmlHttpRequestType.Get:
                        xmlhttp.Open("GET", href, false, _userName, _password);
                        AddRequestHeaders(xmlhttp, requestHeaders);

                        xmlhttp.SetRequestHeader("Connection", "Keep-Alive");
                        xmlhttp.SetRequestHeader("User-Agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322)");
                        if (sendData == null)
                        {
                            xmlhttp.Send(Type.Missing);
                        }
                        else
                        {
                            xmlhttp.Send(sendData);
                        }

                        // Only 200 is a success; a redirect, 304 or 404 all throw with the status
                        // code and text in the message.
                        if (xmlhttp.Status != 200)
                        {
                            throw new SPRemoteHandlerException("GET for '{0}' returned with status: {1}:{2}", href, xmlhttp.Status, xmlhttp.StatusText);
                        }

                        result = xmlhttp.ResponseBody;
                        break;
                    // Same as Get but on a separate TzXmlHttp built with only the proxy, so the
                    // request method and error-suppression flag set on xmlhttp above do not apply
                    // to it.
                    case XmlHttpRequestType.Get2:
                        TzXmlHttp xmlhttp2 = new TzXmlHttp(_webProxy);
                        xmlhttp2.Open("GET", href, false, _userName, _password);
                        AddRequestHeaders(xmlhttp2, requestHeaders);

                        xmlhttp2.SetRequestHeader("Connection", "Keep-Alive");
                        xmlhttp2.SetRequestHeader("User-Agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322)");
                        if (sendData == null)
                        {
                            xmlhttp2.Send(Type.Missing);
                        }
                        else
                        {
                            xmlhttp2.Send(sendData);
                        }

                        if (xmlhttp2.Status != 200)
                        {
                            throw new SPRemoteHandlerException("GET for '{0}' returned with status: {1}:{2}", href, xmlhttp2.Status, xmlhttp2.StatusText);
                        }

                        result = xmlhttp2.ResponseBody;
                        break;
                    // WebDAV upload; unlike GET, caller headers are set after Keep-Alive. Only 200
                    // is accepted, so any other status, 201 included, throws.
                    case XmlHttpRequestType.Put:
                        xmlhttp.Open("PUT", href, false, _userName, _password);
                        xmlhttp.SetRequestHeader("Connection", "Keep-Alive");
                        AddRequestHeaders(xmlhttp, requestHeaders);

                        if (sendData == null)
                        {
                            xmlhttp.Send(Type.Missing);
                        }
                        else
                        {
                            xmlhttp.Send(sendData);
                        }

                        if (xmlhttp.Status != 200)
                        {
                            throw new SPRemoteHandlerException("PUT for '{0}' returned with status: {1}:{2}", href, xmlhttp.Status, xmlhttp.StatusText);
                        }

                        result = xmlhttp.ResponseBody;
                        break;
                    // WebDAV MOVE needs a Destination header, which only the caller's headers
                    // supply here; 201 is the only accepted status.
                    case XmlHttpRequestType.MOVE:
                        xmlhttp.Open("MOVE", href, false, _userName, _password);
                        xmlhttp.SetRequestHeader("Connection", "Keep-Alive");
                        AddRequestHeaders(xmlhttp, requestHeaders);

                        if (sendData == null)
                        {
                            xmlhttp.Send(Type.Missing);
                        }
                        else
                        {
                            xmlhttp.Send(sendData);
                        }
                        if (xmlhttp.Status != 201)
                        {
                            throw new SPRemoteHandlerException("MOVE for '{0}' returned with status: {1}:{2}", href, xmlhttp.Status, xmlhttp.StatusText);
                        }

                        result = xmlhttp.ResponseBody;
                        break;
                    // Returns the TzXmlHttp instead of the body so the caller can read Status and
                    // response headers, as UrlExists does.
                    case XmlHttpRequestType.HEAD:
                        xmlhttp.Open("HEAD", href, false, _userName, _password);
                        xmlhttp.SetRequestHeader("Connection", "Keep-Alive");
                        xmlhttp.NoRetry404NotFound = true; // it is expected sometimes to have 404, so do not retry.
                        AddRequestHeaders(xmlhttp, requestHeaders);

                        if (sendData == null)
                        {
                            xmlhttp.Send(Type.Missing);
                        }

                        else
                        {
                            xmlhttp.Send(sendData);
                        }

                        //	return all the response if it's needed
                        result = xmlhttp;
                        break;
                    // Form post used by UploadValues; the response body is returned whatever the
                    // status.
                    case XmlHttpRequestType.POST:
                        xmlhttp.Open("POST", href, false, _userName, _password);
                        xmlhttp.SetRequestHeader("Connection", "Keep-Alive");
                        xmlhttp.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
                        xmlhttp.SetRequestHeader("User-Agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322)");
                        AddRequestHeaders(xmlhttp, requestHeaders);

                        if (sendData == null)
                        {
                            xmlhttp.Send(Type.Missing);
                        }
                        else
                        {
                            xmlhttp.Send(sendData);
                        }

                        result = xmlhttp.ResponseBody;
                        break;
                    // Any request data is ignored and the TzXmlHttp is returned without a status
                    // check, leaving that check to the caller.
                    case XmlHttpRequestType.DELETE:
                        xmlhttp.Open("DELETE", href, false, _userName, _password);
                        xmlhttp.SetRequestHeader("Connection", "Keep-Alive");
                        xmlhttp.SetRequestHeader("User-Agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322)");
                        xmlhttp.NoRetry404NotFound = true; // it is expected sometimes to have 404, so do not retry.
                        AddRequestHeaders(xmlhttp, requestHeaders);

                        xmlhttp.Send(Type.Missing);

                        //	return all the response if it's needed
                        result = xmlhttp;
                        break;
                    // Reached only by a value outside the enum, which yields null.
                    default:
                        result = null;
                        break;
                }
            }

            return result;
        }

        #endregion

        #region Public Methods

        // Converts HTML to XHTML.
        public XmlDocument DownloadXHTML(string url)
        {
            // Fetches a page with GET, so a non-200 status throws; decodes it as UTF-8,
            // HTML-decodes entities, converts the markup with Html2XHtml and loads the result into
            // an XmlDocument. LoadXml throws if the converted text is still not well-formed XML.
            Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Downloading HTML page form '{0}'", url);
            var contentBytes = XmlHttpRequest(url, XmlHttpRequestType.Get);
            string value = Encoding.UTF8.GetString(contentBytes);

            var xmlDoc = new XmlDocument();

            Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Converting HTML to XHTML");
            string xhtml = Html2XHtml.Convert(System.Web.HttpUtility.HtmlDecode(value));

            Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Loading XHTML document");
            xmlDoc.LoadXml(xhtml);

            return xmlDoc;
        }

        // Helper function that upload data to an HTTP server
        // and retrieve the response from the server.
        public byte[] UploadValues(string address,
                                    System.Collections.Specialized.NameValueCollection data,
                                    params string[] requestHeaders)
        {
            // Builds an application/x-www-form-urlencoded body in which values are URL-encoded but
            // keys are used as given: keys a = "x y" and b = "1&2" give "a=x+y&b=1%262". A key
            // with several values yields them comma-joined by NameValueCollection. The bytes are
            // sent as UTF-8 through the POST request kind and the response body is returned
            // whatever the status.
            StringBuilder body = new StringBuilder();
            foreach (string key in data.Keys)
            {
                string val = data[key];
                if (body.Length > 0)
                {
                    body.Append('&');
                }

                body.Append(key);
                body.Append('=');
                body.Append(System.Web.HttpUtility.UrlEncode(val));
            }

            byte[] bodyBytes = Encoding.UTF8.GetBytes(body.ToString());
            return XmlHttpRequest(address, XmlHttpRequestType.POST, bodyBytes, requestHeaders);
        }


        // Find the "name" attribute in input element with  value "inputName", and
        // return the value of the "value" attribute.
        // For example, if xmlDoc is
        // <input name="FirstName" value="Sample"/>
        // <input name="ErrorCode" value="0"/>
        // then calling FindInputValuesInXhtml(doc, "FirstName") should return "Sample"
        public static IDictionary<string, string> FindInputValuesInXhtml(XmlDocument xmlDoc, params string[] inputNames)
        {
            // Looks up the value attribute of input elements by their name attribute, comparing
            // case-insensitively, and returns a map keyed by the requested spelling of each name.
            XmlNodeReader inputXmlNodeReader = new XmlNodeReader(xmlDoc);
            string currentInputName = null;
            Dictionary<string, string> inputValues = new Dictionary<string, string>();
            // The loop ends as soon as one entry per requested name has been stored, so the rest
            // of the document is not read.
            while (inputXmlNodeReader.Read() && inputValues.Count < inputNames.Length)
            {
                inputXmlNodeReader.MoveToContent();
                if (inputXmlNodeReader.NodeType == XmlNodeType.Element &&
                     string.Compare(inputXmlNodeReader.Name, "input", true) == 0)
                {
                    // Attributes are scanned in document order; a matching name attribute arms
                    // currentInputName, and a value attribute is stored only after it, so in an
                    // element whose value attribute comes before its name attribute the value is
                    // not taken from that element.
                    inputXmlNodeReader.MoveToFirstAttribute();
                    do
                    {
                        if (string.Compare(inputXmlNodeReader.Name, "name", true) == 0)
                        {
                            foreach (string inputName in inputNames)
                            {
                                if (string.Compare(inputXmlNodeReader.Value, inputName, true) == 0)
                                {
                                    // When a second requested name appears before a value was
                                    // found for the first, the first is recorded with an empty
                                    // value so it still counts toward the stop condition.
                                    if (currentInputName != null && currentInputName != inputName)
                                    {
                                        inputValues[currentInputName] = "";
                                    }

                                    currentInputName = inputName;
                                    break;
                                }
                            }
                        }
                        else if (currentInputName != null &&
                                  string.Compare(inputXmlNodeReader.Name, "value", true) == 0)
                        {
                            // Storing the value clears the pending name and stops scanning this
                            // element's attributes.
                            inputValues[currentInputName] = inputXmlNodeReader.Value;
                            currentInputName = null;
                            break;
                        }
                    } while (inputXmlNodeReader.MoveToNextAttribute());
                }
            }
            inputXmlNodeReader.Close();

            return inputValues;
        }

        // Find and return the value of both the "name" and the "value" attribute
        // of the first "input" element within xmlDoc.
        public static Dictionary<string, string> FindInputNamesInXhtml(XmlDocument xmlDoc, params string[] inputValues)
        {
            // Reverse lookup: for each requested value, finds the name attribute of the first
            // input element whose value attribute matches it case-insensitively. Found values are
            // keyed by the page's own spelling and map to the input's name; values never found
            // stay under their lowercased spelling with "~". Requesting "X-Foo" against an input
            // with name n1 and value X-FOO returns "X-FOO" mapped to "n1".
            XmlNodeReader inputXmlNodeReader = new XmlNodeReader(xmlDoc);
            string readInputValue = null;
            string readInputName = null;

            var valueToName = new Dictionary<string, string>();
            int numValuesFound = 0;

            // Populate valueToName with keys = inputValues, where we know for sure many of the values searched (final results) here do not exist.
            // Therefore we assign dummy defaults for them now, to eventually avoid complete reading of the entire xml file
            foreach (string inputValue in inputValues)
            {
                // "~" marks a requested value not yet found; keys are lowercased so the
                // case-insensitive test below is a plain dictionary lookup, and duplicate
                // requested values collapse into one key.
                valueToName[inputValue.ToLower()] = "~";
            }

            // Stops once as many matches have been found as values were requested.
            while (inputXmlNodeReader.Read() && numValuesFound < inputValues.Length) // we loop until we found all/expected inputValues to avoid reading the entire xml
            {
                inputXmlNodeReader.MoveToContent();
                if (inputXmlNodeReader.NodeType == XmlNodeType.Element &&
                     string.Compare(inputXmlNodeReader.Name, "input", true) == 0)
                {
                    inputXmlNodeReader.MoveToFirstAttribute();

                    do
                    {
                        // If an element repeats the value or name attribute, the last one wins.
                        if (string.Compare(inputXmlNodeReader.Name, "value", true) == 0)
                        {
                            readInputValue = inputXmlNodeReader.Value;
                        }
                        else if (string.Compare(inputXmlNodeReader.Name, "name", true) == 0)
                        {
                            readInputName = inputXmlNodeReader.Value;
                        }

                    } while (inputXmlNodeReader.MoveToNextAttribute());

                    // if the current value we are in the inputXmlNodeReader loop 
                    // was EXPECTED to be found (within inputValues) AND NOT YET FOUND (else Name Or Value will remain)
                    if (readInputValue != null &&
                        valueToName.ContainsKey(readInputValue.ToLower()) &&
                         valueToName[readInputValue.ToLower()] == "~" && readInputName != null)
                    {
                        // Re-keys the entry from its lowercased form to the spelling found in the
                        // page; since the lowercased key is then gone or no longer holds "~", a
                        // later input with the same value is not matched again.
                        valueToName.Remove(readInputValue.ToLower());
                        valueToName[readInputValue] = readInputName;
                        numValuesFound++;

                        // Reset to avoid another found entries to ERRONESLY be overriden by the very LAST value entry !!!!!!!!!!!!!!!!!!!!
                        // e.g. a value like X-MicrosoftSharePointTeamServices in an homepage.aspx contains further probable X-values
                        // at lower layers, and therefore if we do not reset, the FIRST WRONG value can only be overriden by another
                        // XThing value next in the loop !!!!!!!!!!!!!!!!!!!!!!!!!!
                        readInputValue = null;
                        readInputName = null;
                    }
                }
            }

            inputXmlNodeReader.Close();

            return valueToName;
        }

        /// <summary>
        /// Picks the first address of the server whose remote HKEY_LOCAL_MACHINE opens under the
        /// stored credentials. The host is taken from href, resolved through DNS, and each address
        /// tried in the order DNS returns them, with failures logged. An empty href, or no address
        /// that opens, throws SPRemoteHandlerException.
        /// </summary>
        public IPAddress FindValidIPofSPSServer(string href)
        {
            if (string.IsNullOrEmpty(href))
            {
                throw new SPRemoteHandlerException("Invalid server name specified.");
            }

            string serverAddress = GetHostNameFormFullPath(href);
            var hostEntry = GetHostInfoFromFullPath(serverAddress);

            IPAddress[] ips = hostEntry.AddressList;
            IPAddress selectedIp = null;

            using (UserImpersonation imp = new UserImpersonation())
            {

                imp.ImpersonateUser(_credentials);
                foreach (IPAddress ip in ips)
                {
                    try
                    {
                        // Fails if this application is not permitted to open the remote registry.
                        using (var key = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ip.ToString()))
                        {
                            // Opening the key is the test itself; it is closed at once.
                            key.Close();
                        }
                        selectedIp = ip;
                        Log.WriteLine(LogLevel.Finer, MANAGERLOG, "SUCCEEDED to open Registry of '{0}' with IP '{1}'", serverAddress, ip);
                        break;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Finer, MANAGERLOG, "FAILED to open Registry of '{0}' with IP '{1}'\r\n{2}", serverAddress, ip.ToString(), ex.ToString());
                    }
                }
            }

            if (selectedIp == null)
            {
                throw new SPRemoteHandlerException("FAILED to find any IP to connect the Registry of '\\\\{0}'", serverAddress);
            }

            return selectedIp;
        }


        /// <summary>
        /// Turns a drive-letter path on the server into an admin-share UNC path, with trailing
        /// characters from StringSplits.Slashes trimmed from the path part: "C:\Ext\60" with
        /// address A becomes "\\A\C$\Ext\60". A location not in drive-letter form is returned
        /// unchanged.
        /// </summary>
        public string GetNetBiosWSEPath(string location, string address)
        {
            var r = new Regex(@"(?<drive>\w{1}):\\(?<path>.+)");

            Match m = r.Match(location);
            if (m.Value.Length > 0)
            {
                string drive = m.Groups["drive"].Value;
                string path = m.Groups["path"].Value;

                var ret = string.Format(@"\\{0}\{1}$\{2}", address, drive, path.TrimEnd(StringSplits.Slashes));

                Log.WriteLine(MANAGERLOG, "WebServer Extension Location is: {0}", ret);
                return ret;
            }
            return location;


        }


        // Return the Web Server Extension Location
        public string GetWebServerExtensionLocationFromRegistry(IPAddress ip)
        {
            // Reads the Location value under the converted Web Server Extensions key of the remote
            // registry, impersonating the stored credentials, and returns it as an admin-share UNC
            // path. Any failure, whether a missing key, a missing or empty value, a non-string
            // value or no access, is logged and replaced by the default installation path.
            using (var imp = new UserImpersonation())
            {
                Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Trying to get WebServer Extension Location from: {0}", ip.ToString());
                imp.ImpersonateUser(_credentials);
                object rk;
                try
                {
                    using (RegistryKey rootKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ip.ToString()))
                    {
                        using (RegistryKey pathKey = rootKey.OpenSubKey(Utils.ConvertRegistryString("SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\6.0")))
                        {
                            if (pathKey == null)
                            {
                                throw new SPRemoteHandlerException("FAILED to open 'SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\6.0' sub-key");
                            }

                            // GetValue returns null for a missing value; a non-string value fails
                            // the cast below inside the try, so it falls back to the default path
                            // as well.
                            rk = pathKey.GetValue("Location");
                            if (rk == null || ((string)rk).Length <= 0)
                            {
                                throw new SPRemoteHandlerException("FAILED to get the 'Location' from registry");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(MANAGERLOG, "Failed to get Web Server Extensions Location form remote Registry. Try using default path", ex);
                    rk = @"C:\Program Files\Common Files\Microsoft Shared\Web Server Extensions\60\";
                }

                var r = new Regex(@"(?<drive>\w{1}):\\(?<path>.+)");
                var m = r.Match((string)rk);
                if (m.Value.Length > 0)
                {
                    string drive = m.Groups["drive"].Value;
                    string path = m.Groups["path"].Value;

                    // Unlike GetNetBiosWSEPath, any trailing backslash is kept: the default path
                    // with address A gives "\\A\C$\Program Files\Common Files\Microsoft Shared\Web
                    // Server Extensions\60\". The exception below is reached only when the
                    // location is not in drive-letter form.
                    return string.Format(@"\\{0}\{1}$\{2}", ip, drive, path);
                }
            }

            throw new SPRemoteHandlerException("Invalid Web Server Extension Location");
        }

        /// <summary>
        /// Loads MetaBase.xml from the server's admin$ share while impersonating the stored
        /// credentials; XmlDocument.Load throws on a missing share or file, or on malformed XML.
        /// </summary>
        private XmlDocument GetIISMetaBaseXml(IPAddress ip)
        {
            using (UserImpersonation imp = new UserImpersonation())
            {
                imp.ImpersonateUser(_credentials);
                var xPath = string.Format(@"\\{0}\admin$\system32\inetsrv\MetaBase.xml", ip);

                XmlDocument metabase = new XmlDocument();
                metabase.Load(xPath);
                return metabase;
            }
        }

        /// <summary>
        /// Among the children of parent, finds the IIsWebVirtualDir with any attribute equal to
        /// location + "/root", ignoring case, for example "/LM/W3SVC/1/root" for location
        /// "/LM/W3SVC/1", and returns its AuthFlags. No match, no AuthFlags or any exception gives
        /// an empty string.
        /// </summary>
        private static string GetVirtualDirectoryAuthentication(XmlNode parent, string location)
        {
            try
            {
                foreach (XmlNode node in parent.ChildNodes)
                {
                    if (node.Name == "IIsWebVirtualDir" && node.Attributes != null)
                    {
                        foreach (var att in node.Attributes)
                        {
                            if (string.Compare(((XmlAttribute)att).Value, location + "/root", true) == 0)
                            {
                                if (node.Attributes["AuthFlags"] != null)
                                {
                                    return node.Attributes["AuthFlags"].Value;
                                }
                                else
                                {
                                    return "";
                                }
                            }
                        }
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                Log.WriteLine("Exception in GetVirtualDirectoryAuthentication", ex);
                return "";
            }
        }

        /// <summary>
        /// Returns a IDictionary with the key as the url address of the webservice
        /// And contains also the IISWebServer object, 
        /// that describes the WebServer including the Authentication and SslFlags
        /// 
        /// This implementation brings the http/https Authentication of the Web
        /// Service in IIS. And the webservice is excluded from the list if it does
        /// not have any binding which means that it's disabled.
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public IDictionary<string, IIsWebServer> GetIIsWebServers(IPAddress ip)
        {
            // The lookup uses the metabase root's own namespace first and then the two fixed
            // metabase URNs. Any exception, including finding no web servers at all, is logged and
            // the method returns null rather than an empty map.
            Dictionary<string, IIsWebServer> dict = new Dictionary<string, IIsWebServer>();

            try
            {
                XmlDocument metabase = GetIISMetaBaseXml(ip);

                // log to a separate file
                Log.SetSeparateLogFile("IISMetabase", "IISMetabase");
                // The whole metabase is dumped to its own log file at Debug level.
                Log.WriteLine(LogLevel.Debug, "IISMetabase", "Dumping IIS Metabase.xml\r\n{0}", metabase.OuterXml);

                Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Reading list of IIS Web server form '{0}'", ip.ToString());

                XmlNamespaceManager mgr = new XmlNamespaceManager(new NameTable());

                if (metabase.DocumentElement != null)
                {
                    mgr.AddNamespace("ns", metabase.DocumentElement.NamespaceURI);
                }
                mgr.AddNamespace("ns54", "urn:microsoft-catalog:XML_Metabase_V54_0");
                mgr.AddNamespace("ns64", "urn:microsoft-catalog:XML_Metabase_V64_0");

                // Select all the web servers (Even the one the not running or under Application Pool)
                var nodes = metabase.SelectNodes("/ns:configuration/ns:MBProperty/ns:IIsWebServer", mgr);


                // Each fallback runs only while the previous query found nothing; if all three
                // find nothing the throw below is caught at the end of the method and turned into
                // a null result.
                if (nodes == null || nodes.Count == 0)
                {
                    nodes = metabase.SelectNodes("/ns64:configuration/ns64:MBProperty/ns64:IIsWebServer", mgr);
                }

                if (nodes == null || nodes.Count == 0)
                {
                    nodes = metabase.SelectNodes("/ns54:configuration/ns54:MBProperty/ns54:IIsWebServer", mgr);
                }

                if (nodes == null || nodes.Count == 0)
                {
                    Log.WriteLine(LogLevel.Finer, "Servers", metabase.OuterXml);
                    throw new SPRemoteHandlerException("FAILED to get WebServerList from IIS Metabase");
                }

                Log.WriteLine(LogLevel.Finer, "Servers", "List of found WebServers in IIS: '{0}", ip.ToString());
                foreach (XmlNode node in nodes)
                {
                    var loc = XmlUtils.GetNodeAttrStr(node, "Location");
                    var comment = XmlUtils.GetNodeAttrStr(node, "ServerComment");
                    IIsWebServer ws = new IIsWebServer(
                        loc,
                        comment
                        );

                    // The virtual-directory lookup searches the server node's siblings under the
                    // same parent.
                    ws.Authentication = GetVirtualDirectoryAuthentication(node.ParentNode, loc);

                    var bindingsStr = node.SelectSingleNode("@ServerBindings");
                    if (bindingsStr != null)
                    {
                        // Bindings are newline-separated "address:port:host" entries, so ":80:"
                        // splits into an empty address, port "80" and an empty host. Entries that
                        // do not split into exactly three parts are skipped.
                        foreach (string bind in bindingsStr.Value.Split(StringSplits.NewLine))
                        {
                            var bindParts = bind.Trim().Split(StringSplits.Colon);
                            if (bindParts.Length == 3)
                            {
                                var addr = bindParts[0];
                                var port = bindParts[1];
                                var host = bindParts[2];
                                ws.AddBinding(addr, port, host, false);
                            }
                        }
                    }
                    // SecureBindings use the same format and are added with the secure flag set.
                    bindingsStr = node.SelectSingleNode("@SecureBindings");
                    if (bindingsStr != null)
                    {
                        foreach (string bind in bindingsStr.Value.Split(StringSplits.NewLine))
                        {
                            var bindParts = bind.Trim().Split(StringSplits.Colon);
                            if (bindParts.Length == 3)
                            {
                                var addr = bindParts[0];
                                var port = bindParts[1];
                                var host = bindParts[2];
                                ws.AddBinding(addr, port, host, true);
                            }
                        }
                    }


                    // Add only the one that have any Binding
                    if (ws.BindingsCount > 0)
                    {
                        // Sometimes this query returns two web servers
                        // that are in fact the same. In this case only one "ws" object is
                        // being stored in the dictionary which is accurate.

                        // Also check for the <AccessSSLFlags>
                        var virtualDir = metabase.SelectSingleNode(string.Format("/ns:configuration/ns:MBProperty/ns:IIsWebVirtualDir[translate(@Location,'ROT','rot')='{0}/root']", loc.TrimEnd(StringSplits.Slash)), mgr);
                        // The XPath translate lowercases only R, O and T, so "/ROOT" and "/Root"
                        // both match "/root"; an AccessSSLFlags attribute containing "AccessSSL"
                        // in any case sets AccessSSLFlags on the server.
                        if (virtualDir != null &&
                            XmlUtils.GetNodeAttrStr(virtualDir, "AccessSSLFlags").IndexOf("AccessSSL", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            // Has accessed SSL
                            ws.AccessSSLFlags = true;
                        }

                        Log.WriteLine(LogLevel.Finer, "Servers", "\tWebServer - Comment:'{0}' - Location:'{1}' - Bindings Count: {2}", comment, loc, ws.BindingsCount);
                        // Keyed by Location, so a later server node with the same location
                        // replaces the earlier one.
                        dict[loc] = ws;
                    }
                }

                return dict;
            }
            catch (Exception ex)
            {
                Log.WriteLine(MANAGERLOG, ex);
            }

            return null;
        }

        // IDictionary of VirtualServerId Guid represented as string and List of Locations (rather fully qualified URL)

        public IDictionary<string, List<string>> GetVirtualServerLocationInIIS(IPAddress ip)
        {
            // Maps each virtual server ID found under the remote registry's Ports key to the
            // locations registered with it. Each subkey name loses its first six characters, the
            // length of "Ports ", and its last character, so a name of "Ports " plus N characters
            // plus one more yields those N characters. A missing Ports key gives an empty map; any
            // exception is logged and rethrown.
            var ret = new Dictionary<string, List<string>>();
            Log.WriteLine(LogLevel.Finer, MANAGERLOG, "Getting VirtualServer Location in IIS from '{0}'", ip.ToString());

            try
            {
                using (UserImpersonation imp = new UserImpersonation())
                {
                    imp.ImpersonateUser(_credentials);

                    RegistryKey rootKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ip.ToString());

                    // SharePoint v12
                    rootKey = rootKey.OpenSubKey(Utils.ConvertRegistryString("SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\Ports"));
                    if (rootKey != null)
                    {
                        var vsLocations = rootKey.GetSubKeyNames();
                        foreach (var vsLocation in vsLocations)
                        {
                            // A subkey name shorter than seven characters makes Substring throw,
                            // which ends the whole call through the catch below.
                            var fixedName = vsLocation.Substring("Ports ".Length);
                            fixedName = fixedName.Substring(0, fixedName.Length - 1);

                            var vsLoc = rootKey.OpenSubKey(vsLocation);
                            if (vsLoc != null)
                            {
                                var vsId = (byte[])vsLoc.GetValue("virtualserverid");
                                if (vsId != null)
                                {
                                    // Guid(byte[]) needs exactly 16 bytes; the GUID's string form
                                    // is the key, so several locations with one ID share a list.
                                    var vsGuid = new Guid(vsId);
                                    if (!ret.ContainsKey(vsGuid.ToString()))
                                    {
                                        ret[vsGuid.ToString()] = new List<string>(1);
                                    }
                                    ret[vsGuid.ToString()].Add(fixedName);

                                    Log.WriteLine(LogLevel.Finer, MANAGERLOG, "\tVirtualServer ID: '{0}' - Location: '{1}'", vsGuid, fixedName);
                                }
                                else
                                {
                                    Log.WriteLine(MANAGERLOG, "\tVirtualServer ID was null. Location:'{0}'", fixedName);
                                }
                            }
                        }
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                Log.WriteLine(MANAGERLOG, "Getting VirtualServerLocationInIIS  from '{0}\r\n{1}' FAILED!", ip.ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Backslash-escapes the characters that delimit FPSE parameter values. The backslash is
        /// replaced first so escapes added afterwards are not doubled: "a\b=c;d" becomes
        /// "a\\b\=c\;d". Null and empty input come back unchanged.
        /// </summary>
        public static string UrlEncodeForPost(string url)
        {
            if (url == null) { return null; }
            if (url.Length == 0) { return url; }

            return url.Replace("\\", "\\\\").Replace("=", "\\=").Replace(";", "\\;").Replace("]", "\\]").Replace("[", "\\[");
        }

        /// <summary>
        /// Same escaping but leaves '=' alone, so "a=b;c" becomes "a=b\;c".
        /// </summary>
        public static string UrlEncodeForPostExeptEqual(string url)
        {
            if (url == null) { return null; }
            if (url.Length == 0) { return url; }

            return url.Replace("\\", "\\\\").Replace(";", "\\;").Replace("]", "\\]").Replace("[", "\\[");
        }

        // Search responseText for a line like this ( i.g '?FPVersion"="4' )
        // and return the double-quoted value (i.g '4') without double-quotes
        // the parameter "paramName" was expected to lead to a match.
        // 
        // Throws an exception when nothing is found.
        //
        // E.g.
        // <html>
        // <title>Server Info</title>
        // <p>FPVersion="4.0.2.6513"<p>
        // <p>FPShtmlScriptUrl="_vti_bin/_vti_aut/fp30reg.dll"<p>
        // <p>FPAuthorScriptUrl="/_vti_bin/_vti_aut/author.dll"<p>
        // <p>FPAdminScriptUrl="/_vti_bin/_vti_adm/admin.dll"<p>
        // <p>TPScriptUrl="/_vti_bin/owssvr.dll"<p>
        // </html>
        //
        // FindFPParamInResponse( responseText, "FPVersion" ) == "4.0.2.6513"
        //
        private static string FindFPParamInResponse(string responseText, string paramName)
        {
            // Reads the quoted value that follows paramName in the _vti_inf.html text. The name
            // must be found after position 0, the opening quote within the four characters after
            // the name, and the closing quote is searched from two characters past the opening
            // one. Any failure, including an index out of range near the end of the text, is
            // rethrown as SPRemoteHandlerException naming the parameter.
            try
            {
                int idx1 = responseText.IndexOf(paramName);
                if (idx1 <= 0)
                {
                    throw new SPRemoteHandlerException("idx1=0");
                }

                // The search covers the four characters starting right after the name; for
                // FPVersion="4.0.2.6513" the '=' is the first of them and the quote the second.
                int idxFirstQuote = responseText.IndexOf('"', idx1 + paramName.Length, 4);
                if (idxFirstQuote <= 0)
                {
                    throw new SPRemoteHandlerException("idxFirstQuote=0");
                }

                int idxSecondQuote = responseText.IndexOf('"', idxFirstQuote + 2);
                if (idxSecondQuote <= idxFirstQuote || idxSecondQuote <= 0)
                {
                    throw new SPRemoteHandlerException("idxSecondQuote");
                }

                // The value is the text strictly between the two quotes, so "4.0.2.6513" comes
                // back without them.
                String result = responseText.Substring(idxFirstQuote + 1,
                                                        idxSecondQuote - idxFirstQuote - 1);
                if (result.Length == 0)
                {
                    throw new SPRemoteHandlerException("result is empty");
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new SPRemoteHandlerException("Couldn't find parameter '{0}' in FrontPage config info. - {1}", paramName, ex.Message);
            }
        }

        public FrontPageInfo GetFrontPageConfigInfo(string url)
        {
            if (string.IsNullOrEmpty(url)) { throw new NullReferenceException("url"); }
            CacheManager cacheManager = CacheFactory.GetCacheManager();

            var uri = new Uri(url);
            string strUrl = uri.GetLeftPart(UriPartial.Authority);
            string cacheKey = SP2013Constants.CacheKeyFrontPageInfo + strUrl;

            if (cacheManager.Contains(cacheKey))
            {
                var stored = cacheManager.GetData(cacheKey) as FrontPageInfo;
                if (stored != null && !string.IsNullOrEmpty(stored.FPAuthorScriptUrl))
                {
                    return stored;
                }
            }

            Log.WriteLine(LogLevel.Finer, MANAGERLOG, "Getting FrontPage Configuration Information from '{0}'", strUrl);

            FrontPageInfo info = new FrontPageInfo(strUrl);

            string configInfoUrl = strUrl + "/_vti_inf.html";

            string responseText = "";

            try
            {
                byte[] content = XmlHttpRequest(configInfoUrl, XmlHttpRequestType.Get);
                if (content == null || content.Length == 0)
                {
                    throw new SPRemoteHandlerException("GetFrontPageConfigInfo FAILED. No valid response from server.");
                }
                // Only the first 10,240 bytes are decoded and searched; settings placed after that
                // point are not found.
                responseText = Encoding.UTF8.GetString(content, 0, Math.Min(content.Length, 10 * 1024));

                Log.WriteLine(LogLevel.Finer, MANAGERLOG, "Dumping FPInfo HttpRequest response: {0}", responseText);
                info.FPVersion = FindFPParamInResponse(responseText, "FPVersion");
                info.FPAdminScriptUrl = FindFPParamInResponse(responseText, "FPAdminScriptUrl");
                info.FPAuthorScriptUrl = FindFPParamInResponse(responseText, "FPAuthorScriptUrl");
                info.FPShtmlScriptUrl = FindFPParamInResponse(responseText, "FPShtmlScriptUrl");
                info.TPScriptUrl = FindFPParamInResponse(responseText, "TPScriptUrl");

                if (info.FPAuthorScriptUrl.Length <= 0)
                {
                    throw new SPRemoteHandlerException("FPAuthorScriptUrl");
                }

                // AbsoluteTime makes the entry expire two hours after it is added, however often
                // it is read.
                cacheManager.Add(cacheKey, info, CacheItemPriority.Normal, null, new AbsoluteTime(TimeSpan.FromHours(2)));

                Log.WriteLine(LogLevel.Finer, MANAGERLOG, "Succeeded to retrieve FrontPage Configuration Information from '{0}'", url);
                Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Dumping FPConfigInfo: {0}", Utils.SerializeToXml(info));
                return info;
            }
            catch (Exception ex)
            {
                // The response text read so far is logged before rethrowing, so a failed parse
                // shows what the server sent.
                Log.WriteLine(MANAGERLOG, "Error in GetFrontPageConfigInfo for '{0}'. Dumping result:\r\n{1}", url, responseText.Length == 0 ? "<EMPTY response>" : responseText, ex);
                throw;
            }
        }

        // Load FrontpageInfo, to avoid rereading

        public bool InitFrontpageInfo(string url)
        {
            // Loads FrontPage settings once per instance; later calls return true at once, even
            // for a URL on another server. The method returns true or lets the exception from
            // GetFrontPageConfigInfo escape, so it never returns false.
            if (_frontpageInfo != null)
            {
                return true;
            }

            Log.WriteLine(LogLevel.Finer, MANAGERLOG, "Initializing FrontPage Info for '{0}'", url);
            _frontpageInfo = GetFrontPageConfigInfo(url);


            return true;
        }

        // Returns value of "FPAdminScriptUrl", "FPAuthorScriptUrl", "FPShtmlScriptUrl"
        // or "TPScriptUrl" , depending on the method.
        private string GetScriptUrl4Method(string url, string method)
        {
            // Maps an FPSE method name to the script that serves it: document and web-structure
            // methods go to the author script, manifest and service creation, removal or renaming
            // to the admin script, and "server version" and "url to web url" to the shtml script.
            // Names must match exactly, case included; an unknown name throws.
            InitFrontpageInfo(url);

            if (_frontpageInfo.FPAuthorScriptUrl.Length <= 0)
            {
                throw new SPRemoteHandlerException("Error reading FrontPage Server Extension Configuration");
            }

            switch (method)
            {
                case "add document to source control":
                case "apply border":
                case "get document":
                case "open service":
                case "put document":
                case "put manifest":
                case "apply stylesheet":
                case "checkin document":
                case "remove documents":
                case "apply theme":
                case "list themes":
                case "checkout document":
                case "create url-directories":
                case "set document meta-info":
                case "create url-directory":
                case "getDocsMetaInfo":    // Newly added for List Items
                case "setDocsMetaInfo":
                case "get documents":
                case "list versions":
                case "move document":
                case "put documents":
                case "get theme":
                case "put theme":
                case "get web struct":
                case "put web struct":
                case "list documents":
                case "recalc control":    // wss160
                case "html-table add row":
                case "replace web struct":
                case "html-table change row":
                case "html-table remove row":
                case "set service meta-info":
                case "rename url":
                case "uncheckout":
                    return _frontpageInfo.FPAuthorScriptUrl;
                case "get manifest":
                case "create service":
                case "remove service":
                case "rename service":
                    return _frontpageInfo.FPAdminScriptUrl;
                case "server version":
                case "url to web url":
                    return _frontpageInfo.FPShtmlScriptUrl;
                default:
                    throw new SPRemoteHandlerException("FPSE Method name: '{0}' is unknown", method);
            }
        }

        /// <summary>
        /// Encode a string with special characters for FPSE parameters
        /// </summary>
        /// <param name="url">Input string</param>
        /// <returns>Escaped string</returns>
        public static string EncodeUrlForSpecialCharacters(string url)
        {
            // Escape 
            //   '\' = "%5c"
            //   '=' = "%3d"
            //   ';' = "%3b"
            //   ']' = "%5d
            //   '[' = "%5b
            return url.Replace("\\", "%5c").Replace("=", "%3d").Replace(";", "%3b").Replace("]", "%5d").Replace("[", "%5b");
        }

        // /_vti_bin/_vti_aut/author.dll? Method=url%20to%20web%20url%3a4%2e0%2e2%2e0000\&service%5fname=%2f\&flags=0\
        // /_vti_bin/_vti_aut/author.dll? Method=url%20to%20web%20url%3a4%2e0%2e2%2e3530\&service%5fname=%2f\&flags=0\
        private string CallFPSEMethod(string targetUrl, string method, bool includeServiceName, params object[] parameters)
        {
            // Sends one FPSE RPC and returns the decoded response text. The script path is
            // server-relative for "url to web url", under the target's own path for "open
            // service", and otherwise under the web that UrlToWebUrl reports, which itself calls
            // back here with "url to web url". The body is "method=name:version", optionally
            // service_name, then each FPSEParam, a newline and finally any byte array parameter as
            // raw bytes.
            _debugOutput4FPSEMethod = "";
            _debugInput4FPSEMethod = "";
            var frOrigUri = new Uri(targetUrl);
            string strScriptUrl;

            string strServiceName = "/";

            if (method == "url to web url")
            {
                strScriptUrl = GetScriptUrl4Method(targetUrl, method);
            }
            else if (method == "open service")
            {
                strServiceName = frOrigUri.LocalPath;
                strScriptUrl = strServiceName + "/" + GetScriptUrl4Method(targetUrl, method);
            }
            else
            {
                string strWebTmpValue;
                // Costs one extra "url to web url" round trip before the real call; strServiceName
                // becomes the web URL it reports.
                UrlToWebUrl(frOrigUri, out strServiceName, out strWebTmpValue);
                strScriptUrl = strServiceName + "/" + GetScriptUrl4Method(targetUrl, method);
            }

            try
            {
                if (strScriptUrl == null)
                {
                    throw new SPRemoteHandlerException("In CallFPSEMethodXML, scriptUrl is NULL.");
                }

                var serverUrl = strScriptUrl;
                if (!strScriptUrl.StartsWith(frOrigUri.Scheme + "://"))
                {
                    strScriptUrl = strScriptUrl.TrimStart(StringSplits.Slash);
                    serverUrl = string.Format("{0}://{1}{2}/{3}", frOrigUri.Scheme, frOrigUri.Host, !frOrigUri.IsDefaultPort ? ":" + frOrigUri.Port : "", strScriptUrl);
                }
                byte[] methodByteBuf = null;

                // example: method%3dcreate%20service%3a5%2c0%2c2%2c8364%26flags%3d0%26lcid%3d1033\
                string quotedMethodString = String.Format("method={0}:{1}",
                                                           System.Web.HttpUtility.UrlEncode(method),
                                                           System.Web.HttpUtility.UrlEncode(_frontpageInfo.FPVersion));

                // HttpUtility.UrlEncode leaves '-' and '_' as they are, so they are replaced by
                // %2d and %5f here by hand; "/" itself becomes %2f.
                if (includeServiceName)
                {
                    quotedMethodString += String.Format("&service_name={0}",
                                                         System.Web.HttpUtility.UrlEncode(strServiceName).Replace("-", "%2d").Replace("_", "%5f"));
                }

                foreach (var param in parameters)
                {

                    // string param
                    var fpseParam = param as FPSEParam;
                    if (fpseParam != null)
                    {
                        // ESCAPE ONLY SPACES, EQUALITY, and OTHER CHARS according to FPSE requirements !!!!
                        // escape special FPSE END characters '=', ';', ']', '[', '\', e.g. encode "[" to "%5d" !!!
                        string escUrl = System.Web.HttpUtility.UrlEncode(fpseParam.paramVal);
                        // UrlEncode writes spaces as '+' and leaves '.', '-' and '_' alone, so
                        // those three become %2e, %2d and %5f here: "a.b-c" gives "a%2eb%2dc".
                        // Parameter names are appended without any encoding.
                        escUrl = escUrl.Replace(".", "%2e");
                        escUrl = escUrl.Replace(":", "%3a");
                        escUrl = escUrl.Replace("-", "%2d");
                        escUrl = escUrl.Replace("_", "%5f");
                        quotedMethodString += String.Format("&{0}={1}", fpseParam.paramName, escUrl);
                    }

                    // Binary Param
                    if (param is byte[])
                    {
                        // A byte array parameter is appended as raw bytes after the newline; if
                        // several are passed only the last one is sent.
                        methodByteBuf = (byte[])param;
                    }
                }
                // The newline ends the method string and separates it from any binary payload.
                quotedMethodString += "\n";

                byte[] methodStringBuf = Encoding.UTF8.GetBytes(quotedMethodString);
                MemoryStream stream = new MemoryStream();
                long size = methodStringBuf.Length;
                if (methodByteBuf != null)
                {
                    size += methodByteBuf.Length;
                }

                // The stream is presized to method string plus payload, so ToArray below returns
                // exactly those bytes.
                stream.SetLength(size);
                stream.Write(methodStringBuf, 0, methodStringBuf.Length);
                if (methodByteBuf != null)
                {
                    stream.Write(methodByteBuf, 0, methodByteBuf.Length);
                }

                // Decoding the whole body for the debug dump happens only at Debug level.
                if (Log.LoggingLevel == LogLevel.Debug)
                {
                    _debugInput4FPSEMethod = Encoding.UTF8.GetString(stream.ToArray());
                }

                // The FPSEMethod kind checks no HTTP status, so an error page comes back as text
                // for the caller to inspect.
                byte[] buffer = XmlHttpRequest(serverUrl, XmlHttpRequestType.FPSEMethod, stream.ToArray());
                if (buffer == null)
                {
                    throw new NullReferenceException("Response of XmlHttpRequest is null");
                }

                // Numeric character references become percent escapes before the text reaches any
                // XML conversion.
                string result = DecodeFPSEResponse(Encoding.UTF8.GetString(buffer));
                _debugOutput4FPSEMethod = result;

                return result;
            }

            catch (Exception ex)
            {
                Log.WriteLine(MANAGERLOG, "Error occurred calling FPSE RPC method '{0}'. (targetUrl = '{1}') ", method, targetUrl, ex);
                throw;
            }
        }

        public XmlDocument CallFPSEMethodXML(string targetUrl, string method, params object[] parameters)
        {
            XmlDocument xmlDoc = new XmlDocument();

            // Escapes any literal xml declaration in the reply so Html2XHtml receives it as text
            // rather than as markup, then loads the converted reply; LoadXml throws if it is not
            // well-formed. service_name is not appended here, so callers pass it as an FPSEParam.
            string strResult = Html2XHtml.Convert(CallFPSEMethod(targetUrl, method, false, parameters).Replace("<?xml version=\"1.0\"?>", "&lt;?xml version=\"1.0\"?&gt;"));

            xmlDoc.LoadXml(strResult);

            return xmlDoc;
        }

        /// <summary>
        /// Sends "put document" through UploadFile rather than XmlHttpRequest, to the author script
        /// under webUrl on the target's host, with the method string built here; sourceUrl,
        /// targetUrl, the credentials, the proxy and timeOut go to the uploader. Byte array
        /// parameters are not used. The decoded reply is converted to XHTML and loaded, and an
        /// empty reply throws.
        /// </summary>
        public XmlDocument CallFPSEMethod4UploadWithWebUrl(string sourceUrl, string targetUrl, string webUrl, string fileUrl, int timeOut, params object[] parameters)
        {
            // targetUrl == destinationUrl
            // webUrl == sourceWeb

            Uri _targetUri = new Uri(targetUrl);

            string scriptUrl = webUrl + "/" + GetScriptUrl4Method(targetUrl, "put document");

            string response = string.Empty;
            XmlDocument result = new XmlDocument();

            Uri uriTarget;
            // A server-relative scriptUrl is resolved against the target's scheme and authority,
            // while an absolute one replaces it. If no URI can be formed, uriTarget stays null and
            // the upload attempt below fails inside its try.
            Uri.TryCreate(new Uri(_targetUri.GetLeftPart(UriPartial.Authority)), scriptUrl, out uriTarget);

            // Here the version's dots are also encoded as %2e, which CallFPSEMethod does not do.
            string quotedMethodString = String.Format("method={0}:{1}",
                                                       System.Web.HttpUtility.UrlEncode("put document"),
                                                       System.Web.HttpUtility.UrlEncode(_frontpageInfo.FPVersion).Replace(".", "%2e") // Note: FPVersion cannot be passed as FPSEParam (ie url-decoded)
                                                       );

            // Parameters are escaped exactly as in CallFPSEMethod.
            foreach (var param in parameters)
            {
                // string param
                var fpseParam = param as FPSEParam;
                if (fpseParam != null)
                {
                    //
                    // ESCAPE ONLY SPACES, EQUALITY, and OTHER CHARS according to FPSE requirements !!!!
                    // escape special FPSE END characters '=', ';', ']', '[', '\', e.g. encode "[" to "%5d" !!!
                    string escUrl = System.Web.HttpUtility.UrlEncode(fpseParam.paramVal);
                    escUrl = escUrl.Replace(".", "%2e");
                    escUrl = escUrl.Replace(":", "%3a");
                    escUrl = escUrl.Replace("-", "%2d");
                    escUrl = escUrl.Replace("_", "%5f");
                    quotedMethodString += String.Format("&{0}={1}", fpseParam.paramName, escUrl);
                }
            }
            quotedMethodString += "\n";

            try
            {
                UploadFile uploader = new UploadFile(sourceUrl, targetUrl, _credentials, _webProxy, timeOut);
                response = uploader.UploadHttpWebRequestFPSE(uriTarget.ToString(), quotedMethodString);
                response = DecodeFPSEResponse(response);
            }
            catch (Exception ex)
            {
                // Only a WebException whose response status is 507 propagates; any other failure
                // is swallowed, leaving response empty, so the check below throws "No response was
                // returned".
                if (ex is WebException)
                {
                    // if FPSE failed because of 507 then check at least if document has been uploaded
                    HttpWebResponse errorResponse = (HttpWebResponse)(ex as WebException).Response;
                    if (errorResponse != null && errorResponse.StatusCode == (HttpStatusCode)507)
                    {
                        throw;
                    }
                }
            }

            if (response.Length > 0)
            {
                // Same declaration escaping as CallFPSEMethodXML; if loading fails, the raw and
                // converted texts are logged before rethrowing.
                response = response.Replace("<?xml version=\"1.0\"?>", "&lt;?xml version=\"1.0\"?&gt;");
                string xmlString = Html2XHtml.Convert(response);
                try
                {
                    result.LoadXml(xmlString);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(MANAGERLOG, "Failed to Load response XML", ex);
                    Log.WriteLine(MANAGERLOG, "Response Text is \r\n {0}", response);
                    Log.WriteLine(MANAGERLOG, "XML Text is \r\n {0}", xmlString);
                    throw;
                }
            }
            else
            {
                Log.WriteLine(MANAGERLOG, "No response was returned form the WebRequest sent for '{0}'", targetUrl);
                throw new SPRemoteHandlerException("No response was returned form the WebRequest");
            }

            return result;
        }

        // Replace &#* to %** for non ASCII encodings
        public static String DecodeFPSEResponse(string input)
        {
            // Each decimal reference "&#N;" becomes '%' plus N in lower-case hex: "&#233;" gives
            // "%e9" and "&#8364;" gives "%20ac". Replace changes every copy of a reference at
            // once, so later matches of the same text change nothing.
            String returnValue = input;

            Regex r = new Regex(@"\&\#(?<num>\d+);");

            MatchCollection mathces = r.Matches(returnValue);

            if (mathces.Count == 0)
            {
                return returnValue;
            }

            foreach (Match m in mathces)
            {
                int charCode = Int32.Parse(m.Groups["num"].Value);
                // A digit run too large for Int32 makes Int32.Parse throw OverflowException.
                returnValue = returnValue.Replace(m.ToString(), "%" + charCode.ToString("x"));
            }

            return returnValue;
        }

        // Check whether the method == success, by examinomg responseXHtml, stash any error message received if any
        //<html>
        //      <body>
        //          <ul>
        //              <li>status=0</li>
        //          </ul>
        //      </body>
        //  </html>
        public static Boolean CheckFPSEMethodResponse(XmlDocument responseXHtml, out String responseMessage)
        {
            // Success test for an FPSE reply already converted to XHTML. A "status=" list item is
            // parsed as an integer, non-numeric text throwing FormatException: 0 gives true with
            // responseMessage "status=0", and any other code gives false with a message such as
            // "Access denied - StatusCode: 5" when a "msg=" item exists, or "StatusCode: 5" alone.
            // Without a status item the result is true, with the text of a "message=" paragraph if
            // there is one.
            XmlNode liNode = responseXHtml.SelectSingleNode("/html/body/ul/li[starts-with(.,'status=')]");

            responseMessage = ""; // store any error occured, typically in response XML element "msg"

            if (liNode != null)
            {
                // Accumulate a STATUS response error code
                responseMessage += liNode.InnerText;

                string statusText = liNode.InnerText.Substring("status=".Length).Trim();
                int statusCode = int.Parse(statusText);
                if (statusCode != 0)
                {
                    // Got a status error response status code, append any msg element info about the error int the same format/string
                    XmlNode msgNode = responseXHtml.SelectSingleNode("/html/body/ul/li[starts-with(.,'msg=')]");
                    string response = String.Format("StatusCode: {0}", statusText);
                    if (msgNode != null)
                    {
                        response = msgNode.InnerText.Substring("msg=".Length).Trim() + " - " + response;
                    }

                    // Appends any message element to string and return a non successful status
                    responseMessage = response;
                    return false; // Unsuccessful
                }

                return true; // was success
            }

            // Assume possible custom error message returned from .aspx page that
            // returns SPRemoteHandlerException that contents are something like: <p>message=... </p>
            XmlNode pNode = responseXHtml.SelectSingleNode("/html/body/p[starts-with(.,'message=')]");
            if (pNode != null)
            {
                responseMessage = pNode.InnerText.Substring("message=".Length).Trim();
            }

            return true;
        }

        /// <summary>
        /// Builds a message like "ErrorCode: '5' - text" from the status and msg items of a failed
        /// "url to web url" reply, taking everything after the first '=' of each. Missing items
        /// leave their part empty; any error is logged and whatever was read is still returned, so
        /// this never throws.
        /// </summary>
        private static string GetErrorMsgUrlToWebUrl(XmlNode xmlDoc)
        {
            string strErrorCode = "";
            string strMsg = "";
            try
            {
                if (xmlDoc == null) { throw new NullReferenceException("xmlDoc"); }
                var root = xmlDoc.SelectSingleNode("/html/body/ul/li[starts-with( . , 'status=')]");
                if (root != null)
                {
                    strErrorCode = root.InnerText;
                    strErrorCode = strErrorCode.Substring(strErrorCode.IndexOf('=') + 1);
                }

                root = xmlDoc.SelectSingleNode("/html/body/ul/li[starts-with( . , 'msg=')]");
                if (root != null)
                {
                    strMsg = root.InnerText;
                    strMsg = strMsg.Substring(strMsg.IndexOf('=') + 1);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(MANAGERLOG, "Failed to extract error message from UrlToWebUrl response. \r\n{0}", xmlDoc == null ? "<null>" : xmlDoc.OuterXml, ex);
            }
            return string.Format("ErrorCode: '{0}' - {1}", strErrorCode, strMsg);
        }

        /// <summary>
        /// Relative path from path1 to path2: after the common prefix, each '/' left in path1 adds
        /// "../", and path2 is taken from just after the last shared '/'. "/a/b/" and "/a/c" give
        /// "../c"; "/sites/a/" and "/sites/a/docs/f.txt" give "docs/f.txt"; "/a/b" and "/a/" give
        /// "./"; equal paths give an empty string, and no common first character returns path2
        /// unchanged. With compareCase false, characters are compared by invariant lowercase.
        /// </summary>
        public static string PathDifference(string path1, string path2, bool compareCase)
        {
            int lastSlashIndex = -1;
            int i = 0;
            while (i < path1.Length && i < path2.Length && (path1[i] == path2[i] || !compareCase && char.ToLower(path1[i], CultureInfo.InvariantCulture) == char.ToLower(path2[i], CultureInfo.InvariantCulture)))
            {
                if (path1[i] == '/')
                {
                    // lastSlashIndex keeps the last '/' inside the common prefix. path2 is cut right after
                    // it.
                    lastSlashIndex = i;
                }
                i++;
            }
            if (i == 0)
            {
                return path2;
            }
            if (i == path1.Length && i == path2.Length)
            {
                return string.Empty;
            }
            StringBuilder stringBuilder = new StringBuilder();
            while (i < path1.Length)
            {
                if (path1[i] == '/')
                {
                    stringBuilder.Append("../");
                }
                i++;
            }
            if (stringBuilder.Length == 0 && path2.Length - 1 == lastSlashIndex)
            {
                return "./";
            }
            string result;
            if (stringBuilder == null)
            {
                result = null;
            }
            else
            {
                result = stringBuilder.ToString();
            }
            return result + path2.Substring(lastSlashIndex + 1);
        }

        public static string UrlToFileUrl(string docFullUrl, string webUrl)
        {
            return WebUtils.PathDifference(webUrl.TrimEnd(StringSplits.Slash) + "/", docFullUrl, false);
        }

        // Convert a document URL to the web URL and the file URL of the document.
        // Return true if the operation succeeds.
        public bool UrlToWebUrl(string docUrl, out string webUrl, out string fileUrl)
        {
            // A relative or malformed docUrl makes the Uri constructor throw UriFormatException.
            return UrlToWebUrl(new Uri(docUrl), out webUrl, out fileUrl);
        }

        /// <summary>
        /// Asks the server, through FPSE "url to web url", which web holds a document and the
        /// document's path within that web. The reply's webUrl= and fileUrl= paragraphs are
        /// URL-decoded once into the out values. Failed attempts are retried after 1 s and then 2
        /// s, and with the default of three attempts the third failure throws with the last error's
        /// message. Returns true or throws.
        /// </summary>
        public bool UrlToWebUrl(Uri documentUri, out string webUrl, out string fileUrl)
        {
            Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Starting url to web url - {0}", documentUri);

            string url = documentUri.ToString();
            webUrl = "";
            fileUrl = "";

            if (!InitFrontpageInfo(url))
            {
                return false;
            }

            bool success = false;
            int retryCount = 0;
            do // wss160 retry
            {
                using (Talnelio.Common.Sys.Stoppers.StartStopper("SPS2003ContentsManager - UrlToWebUrl"))
                {
                    try
                    {
                        // For example "/sites/a/My%20Doc.docx" is sent as "/sites/a/My Doc.docx",
                        // which FPSEParam escaping then writes as "%2fsites%2fa%2fMy+Doc%2edocx".
                        var xmlDoc = CallFPSEMethodXML(
                            url,
                            "url to web url",
                            new FPSEParam("url", WebUtils.UrlEncodeForPost(Utils.UrlDecode(documentUri.AbsolutePath))), // IMPORTANT: do not decode full (absolute or absolute with query), but rather ONLY THE ABSOLUTE PATH !!!!!!!!!
                            new FPSEParam("flags", "0"));
                        if (xmlDoc == null)
                        {
                            throw new SPRemoteHandlerException("CallFPSEMethodXML returned NULL");
                        }

                        // Try WebUrl
                        var root = xmlDoc.SelectSingleNode("/html/body/p[starts-with( . , 'webUrl=')]");
                        // A reply without a webUrl paragraph is an FPSE error page; its status and
                        // msg become the exception text, and the catch below retries.
                        if (root == null)
                        {
                            Log.WriteLine(LogLevel.Finer, MANAGERLOG, "webUrl node is NULL");
                            throw new SPRemoteHandlerException(GetErrorMsgUrlToWebUrl(xmlDoc));
                        }
                        // Trims characters from StringSplits.NewLineSpace, then the decoded text
                        // after the first '=' is kept, so "webUrl=/sites/a" gives "/sites/a".
                        webUrl = root.InnerText.Trim(StringSplits.NewLineSpace);
                        // Decode value part of webUrl=value in 
                        // <p>webUrl=full-site-url</p>
                        webUrl = Utils.UrlDecode(webUrl.Substring(webUrl.IndexOf('=') + 1));

                        // Try FileUrl
                        root = xmlDoc.SelectSingleNode("/html/body/p[starts-with( . , 'fileUrl=')]");
                        if (root == null)
                        {
                            Log.WriteLine(LogLevel.Finer, MANAGERLOG, "fileUrl node is NULL");
                            throw new SPRemoteHandlerException(GetErrorMsgUrlToWebUrl(xmlDoc));
                        }
                        fileUrl = root.InnerText.Trim(StringSplits.NewLineSpace);
                        // Decode value part of fileUrl=value in 
                        // <p>fileUrl=full-relative-file-url-to-site</p>

                        // only decode once !!!
                        fileUrl = Utils.UrlDecode(fileUrl.Substring(fileUrl.IndexOf('=') + 1));

                        success = true;

                        if (retryCount > 0)
                        {
                            Log.WriteLine(MANAGERLOG, "UrlToWebUrl({0}) SUCCEEDED after {1} retry", url, Utils.GetNumericOrderText(retryCount));
                        }

                        // continue jumps to the loop condition, which ends the loop now that
                        // success is set.
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // wss160-specific retry
                        retryCount++;
                        Log.WriteLine(MANAGERLOG, "UrlToWebUrl({0}) FAILED for for the {1} time.\r\n{2}", url, Utils.GetNumericOrderText(retryCount), ex);
                        Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Dumping Input from UrlToWebUrl('{0}') \r\n{1}\r\n", url, _debugInput4FPSEMethod);
                        Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Dumping Output from UrlToWebUrl('{0}') \r\n{1}\r\n", url, _debugOutput4FPSEMethod);
                        // With _maxRetriesUrlToWebUrl at 3, attempts 1 and 2 wait 1 s and 2 s and
                        // attempt 3 throws, so the 3 s and 3.5 s waits apply only with a higher
                        // limit.
                        if (retryCount >= _maxRetriesUrlToWebUrl)
                        {
                            throw new SPRemoteHandlerException(ex.Message);
                        }
                        else
                        {
                            switch (retryCount)
                            {
                                case 1: System.Threading.Thread.Sleep(1000); break;
                                case 2: System.Threading.Thread.Sleep(2000); break;
                                case 3: System.Threading.Thread.Sleep(3000); break;
                                default: System.Threading.Thread.Sleep(3500); break; // make sure than any value in the: <httpRuntime maxRequestLength="some-value" executionTimeout="some-value"/> is NOT reached BY any call to UrlToWebUrl !!!
                            }
                            continue;
                        }
                    }
                }
            } while (!success); // wss160 retry
            Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Ending url to web url");
            Log.WriteStatLine("[PieOMy]: UrlToWebUrl End");
            return true;
        }



        // site returns tag and web returns jsweb
        public bool GetSiteAndWeb(string url, out string site, out string web)
        {
            // Calls the SiteData web service with the stored credentials and returns its site and
            // web through the out values. A non-zero error code, like any other failure, is
            // wrapped and logged through TalnelioException.CreateAndLog and thrown, so the method
            // returns true or throws.
            using (Talnelio.Common.Sys.Stoppers.StartStopper("SPS2003ContentsManager - GetSiteAndWeb"))
            {
                try
                {
                    // use web service GetSiteAndWeb
                    var siteData = new Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs.SiteData(url, _credentials);

                    uint errorCode = siteData.GetSiteAndWeb(url, out site, out web);
                    if (errorCode != 0)
                    {
                        throw new SPRemoteHandlerException("GetSiteAndWeb Web Service returned with ErrorCode: {0}", errorCode);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    throw TalnelioException.CreateAndLog(MANAGERLOG, ex, "Error in GetSiteAndWeb for '{0}'", url);
                }
            }
        }

        //returns Manifest by Site Url Only Using FPSE
        public string GetManifestRootSite(string siteUrl, string options)
        {
            // Sends "get manifest" to the admin script of the web that UrlToWebUrl reports for
            // siteUrl, with service_name appended from that web; a null options becomes empty.
            try
            {
                return CallFPSEMethod(siteUrl,
                                        "get manifest",
                                        true,
                                        new FPSEParam("options", options ?? ""));
            }
            catch (Exception ex)
            {
                Log.WriteLine(MANAGERLOG, "FAILED to get Manifest for site '{0}'", siteUrl, ex);
                throw;
            }
        }

        //returns Manifest by Site Url Only Using FPSE
        public string GetManifest(string siteUrl, string options)
        {
            // Same as GetManifestRootSite, but also sends an explicit service_name of "/", encoded
            // as %2f, after the one CallFPSEMethod appends.
            try
            {
                return CallFPSEMethod(siteUrl,
                                        "get manifest",
                                        true,
                                        new FPSEParam("service_name", "/"),
                                        new FPSEParam("options", options ?? ""));
            }
            catch (Exception ex)
            {
                Log.WriteLine(MANAGERLOG, "FAILED to get Manifest for site '{0}'", siteUrl, ex);
                throw;
            }
        }

        /// <summary>
        /// Calls "open service" and parses the raw reply into properties with
        /// SPSRemoteUtils.ExtractPropertiesFromVermeerRPC; on failure the text received so far is
        /// logged and the exception rethrown.
        /// </summary>
        public Dictionary<string, string> GetSiteMetaInfo(string webUrl)
        {
            var meta = string.Empty;

            //	meta file data
            try
            {
                meta = OpenService(webUrl);

                return SPSRemoteUtils.ExtractPropertiesFromVermeerRPC(meta);
            }
            catch (Exception e)
            {
                Log.WriteLine("SPRemoteHandler", "Failed to get the meta info of site '{0}'using FPSE. Result = '{1}'", webUrl, meta, e);
                throw;
            }
        }

        // Sets sites meta information
        //	meta information 
        //	insertheader 
        //	[1]=1;[2]=value1;[3]=header1;[4]=footer1;[5]=insertheader1;[6]=insertfooter1
        public void SetSiteMetaInfo(string webUrl, string key, string value)
        {
            // Builds one FPSE meta_info entry and stores it on the site with "set service
            // meta-info". A value becomes "[key;SW|value]" with '=' and ';' backslash-escaped, so
            // key k and value "a=b" give "[k;SW|a\=b]"; a null or empty value gives "[k;]".
            // CallFPSEMethod then percent-encodes the whole entry.
            var meta = string.Empty;

            //	meta file data
            try
            {
                if (!string.IsNullOrEmpty(value))
                {   // Escape semi-colon and equal-sign
                    value = value.Replace("=", "\\=").Replace(";", "\\;");
                    meta = string.Format("[{0};SW|{1}]", key, value);
                }
                else
                {
                    meta = string.Format("[{0};]", key);
                }

                SetService(webUrl, meta);
            }
            catch (Exception e)
            {
                Log.WriteLine("SPRemoteHandler", "Failed to set meta info of site '{0}'using FPSE with key '{1}', value '{2}', metainfo '{3}'", webUrl, key, value, meta, e);
                throw;
            }
        }

        // returns list of all document of parameter siteUrl
        public string OpenService(string siteUrl)
        {
            // Sends "open service" with the site's own path as script prefix and the
            // backslash-escaped site URL, without trailing slashes, as service_name, and returns
            // the decoded reply text.
            return CallFPSEMethod(siteUrl,
                                    "open service", false,
                                    new FPSEParam("service_name", WebUtils.UrlEncodeForPost(siteUrl.TrimEnd(StringSplits.Slash))));
        }

        /// <summary>
        /// service_name is sent empty; the request goes to the author script under the web that
        /// UrlToWebUrl reports for siteUrl.
        /// </summary>
        public string SetService(string siteUrl, string metaInfo)
        {
            return CallFPSEMethod(siteUrl,
                                    "set service meta-info",
                                    false,
                                    new FPSEParam("service_name", string.Empty),
                                    new FPSEParam("meta_info", metaInfo));
        }

        // empty site with all subsites
        public XmlDocument CreateService(string fullSiteUrl, uint LCID)
        {
            // Creates a subsite: the SiteData service reports the web the request is sent to,
            // UrlToWebUrl splits fullSiteUrl into web and remaining path, and their join,
            // "/sites/a" plus "new" giving "/sites/a/new", becomes service_name. The admin script
            // receives flags 0, the given LCID and a fixed default meta_info.
            string siteUrl, fileUrl;

            string _tag, webUrl;
            GetSiteAndWeb(fullSiteUrl, out _tag, out webUrl);

            UrlToWebUrl(fullSiteUrl, out siteUrl, out fileUrl);

            return CallFPSEMethodXML(webUrl,
                                     "create service",
                                     new FPSEParam("service_name", WebUtils.UrlEncodeForPost(siteUrl.TrimEnd(StringSplits.Slash) + "/" + fileUrl)),
                                     new FPSEParam("flags", "0"),
                                     new FPSEParam("lcid", LCID.ToString()),
                                     new FPSEParam("meta_info", "[vti_showhiddenpages;IR|1;vti_defaultcharset;SR|windows-1252;vti_navbuttonuplabel;SR|Up;vti_ignorekeyboard;IR|0;vti_navbuttonprevlabel;SR|Back;vti_navbuttonnextlabel;SR|Next;vti_navbuttonhomelabel;SR|Home]")); // Default meta_info parameters
        }

        // remove site
        public XmlDocument RemoveService(string siteUrl)
        {
            // Resolves the web that holds siteUrl and sends "remove service" for it with flags
            // "default".
            string fileUrl, webUrl;
            UrlToWebUrl(siteUrl, out webUrl, out fileUrl);

            return CallFPSEMethodXML(siteUrl,
                                     "remove service",
                                     new FPSEParam("service_name", WebUtils.UrlEncodeForPost(webUrl.Trim())),
                                     new FPSEParam("flags", "default"));
        }

        public string ListVersions(string documentUrl)
        {
            // Returns a document's version history as XHTML text. UrlToWebUrl runs here for the
            // service and document names and again inside CallFPSEMethod for the script path; the
            // target passed on is backslash-escaped by UrlEncodeForPost before CallFPSEMethod
            // parses it as a Uri.
            Uri frOrigUri = new Uri(documentUrl);

            // Determine the correct web/file url
            Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Calling UrlToWebUrl FPSE RPC Method");
            string webUrl, fileUrl;
            if (!UrlToWebUrl(frOrigUri, out webUrl, out fileUrl))
            {
                throw new SPRemoteHandlerException("Invalid URL");
            }

            // Request the chckedin version info
            Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Calling 'list versions' FPSE RPC Method");
            string strResult = CallFPSEMethod(WebUtils.UrlEncodeForPost(documentUrl),
                                                "list versions",
                                                false,
                                                new FPSEParam("service_name", WebUtils.UrlEncodeForPost(webUrl.Trim())),
                                                new FPSEParam("document_name", WebUtils.UrlEncodeForPost(fileUrl)));

            Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Converting to XML the response");
            return Html2XHtml.Convert(strResult);
        }

        public XmlDocument CheckoutDocument(string documentUrl)
        {
            //	url to web url of this document
            string siteUrl, fileUrl;
            // UrlToWebUrl supplies the web and the document path within it; force is sent as 1 and
            // timeout as 0.
            UrlToWebUrl(documentUrl, out siteUrl, out fileUrl);

            return CallFPSEMethodXML(documentUrl,
                                     "checkout document",
                                     new FPSEParam("service_name", WebUtils.UrlEncodeForPost(siteUrl.Trim())),
                                     new FPSEParam("document_name", WebUtils.UrlEncodeForPost(fileUrl.Trim())),
                                     new FPSEParam("force", "1"),
                                     new FPSEParam("timeout", "0"));
        }

        //	comments=some_comment;keep_check_out=bool
        public XmlDocument CheckinDocument(string documentUrl, string comment)
        {
            //	url to web url of this document
            string siteUrl, fileUrl;
            // The comment is escaped only by the FPSEParam percent-encoding, not
            // backslash-escaped, and keep_checked_out is sent as false.
            UrlToWebUrl(documentUrl, out siteUrl, out fileUrl);

            return CallFPSEMethodXML(documentUrl,
                                     "checkin document",
                                     new FPSEParam("service_name", WebUtils.UrlEncodeForPost(siteUrl)),
                                     new FPSEParam("document_name", WebUtils.UrlEncodeForPost(fileUrl)),
                                     new FPSEParam("comment", comment),
                                     new FPSEParam("keep_checked_out", "false"));
        }

        // sets meta information for document of list (if document is in list)
        public XmlDocument SetDocsMetaInfo(string listItemUrl, string metaInfo)
        {
            // The document path goes into url_list as "[path]" and metaInfo into metaInfoList as
            // "[[metaInfo]]", so metaInfo must already be in FPSE meta-info form such as "k;SW|v";
            // errorFlags is stopOnFirst.
            string siteUrl, fullListItemUrl;
            UrlToWebUrl(listItemUrl, out siteUrl, out fullListItemUrl);

            return CallFPSEMethodXML(listItemUrl,
                                     "setDocsMetaInfo",
                                     new FPSEParam("service_name", WebUtils.UrlEncodeForPost(siteUrl.Trim())),
                                     new FPSEParam("url_list", String.Format("[{0}]", WebUtils.UrlEncodeForPost(fullListItemUrl))),
                                     new FPSEParam("metaInfoList", String.Format("[[{0}]]", metaInfo)),
                                     new FPSEParam("errorFlags", "stopOnFirst"),
                                     new FPSEParam("listHiddenDocs", "true"),
                                     new FPSEParam("listFiles", "true"),
                                     new FPSEParam("listLinkInfo", "true"));
        }

        // Delete the document from URL
        public void DeleteDocByUrl(string DocUrl)
        {
            // Sends a WebDAV DELETE and discards the returned TzXmlHttp, so this method checks no
            // status.
            Log.WriteLine(MANAGERLOG, "Deleting document '{0}' using 'DELETE' WebDAV request", DocUrl);
            XmlHttpRequest(DocUrl, XmlHttpRequestType.DELETE, null, null, null);
        }


        /// <summary>
        /// Posts CAML XML as UTF-8 to the web's owssvr.dll DisplayPost endpoint, after trimming
        /// trailing slashes from url, and returns the response decoded as UTF-8; on failure the url
        /// and XML are logged and the exception rethrown.
        /// </summary>
        public string CallCAMLReq(string url, string xml)
        {
            string result;
            try
            {
                string urlTarget = string.Format(
                    @"{0}/_vti_bin/owssvr.dll?Cmd=DisplayPost", url.TrimEnd(StringSplits.Slash));
                // create UTF8 string of xml for POST headers
                byte[] xmlBytes = Encoding.UTF8.GetBytes(xml);

                // get CAML answer
                byte[] contentBytes = XmlHttpRequest(urlTarget, XmlHttpRequestType.CAML, xmlBytes);

                result = Encoding.UTF8.GetString(contentBytes);
            }
            catch (Exception ex)
            {
                Log.WriteLine(MANAGERLOG, "Failed CAML request to '{0}'.\r\n{1}", url, xml, ex);
                throw;
            }

            return result;
        }

        // return DataSet from results XML answer
        public static DataSet GetDataSetFromCAMLXml(string xml)
        {
            // Turns a CAML result into a DataSet and returns null when no rowset data element or
            // no rows exist.
            try
            {
                XmlDataDocument camlDoc = new XmlDataDocument();
                camlDoc.LoadXml(xml);

                XmlElement el = null;
                string dataXmlString;

                // A "Results" root holds the rows in its first child, under that child's "xml"
                // element; a Results root with no children throws here, which is logged and
                // rethrown. Any other root holds the rowset data element directly.
                if (camlDoc.DocumentElement != null && camlDoc.DocumentElement.Name.Equals("Results"))
                {
                    // we have answer to getListItems query
                    dataXmlString = camlDoc.DocumentElement.FirstChild.InnerXml;
                    XmlElement childEl = camlDoc.DocumentElement.FirstChild["xml"];
                    if (childEl != null)
                    {
                        el = childEl["data", "urn:schemas-microsoft-com:rowset"];
                    }
                }
                else
                {
                    dataXmlString = xml;
                    if (camlDoc.DocumentElement != null)
                    {
                        el = camlDoc.DocumentElement["data", "urn:schemas-microsoft-com:rowset"];
                    }
                }

                if (el == null || el.ChildNodes.Count == 0) { return null; }

                // we can't simple call dataSet.Data.ConvertXml(xmldata) because returned dataset
                // does not contains set of columns we need
                XmlDataDocument doc = new XmlDataDocument();
                // InferXmlSchema infers the schema from the whole XML while excluding the rowset
                // namespace, and ReadXml then loads only the data text into that DataSet.
                doc.DataSet.InferXmlSchema(new StringReader(xml), new string[] { "urn:schemas-microsoft-com:rowset" });
                doc.DataSet.ReadXml(new StringReader(dataXmlString));

                return doc.DataSet;
            }
            catch (Exception ex)
            {
                Log.WriteLine(MANAGERLOG, "Failed to get DataSet from the CAML XML.\r\n{0}", xml, ex);
                throw;
            }
        }
    }
    #endregion
}
