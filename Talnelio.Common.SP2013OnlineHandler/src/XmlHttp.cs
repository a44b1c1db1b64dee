/*
 * Wraps HttpWebRequest in an XMLHTTP-style object. Callers call Open to store the verb, URL and
 * credentials, add headers with SetRequestHeader, then call Send, and afterwards read Status,
 * StatusText, responseText and response headers from the instance. Send runs its attempts under a
 * lock on the instance and resets the status to the 800 marker before each try. SendHttpWebRequest
 * does the actual round trip and fills the status, header and text fields that the getters read.
 * Send turns a failure into a logged and rethrown exception, a TzXmlHttpException carrying
 * NotFound, or a silent return on a 404.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Web;
using Talnelio.SP2013Online.Utils;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// One instance holds the results of its latest Send only: each attempt overwrites status and
    /// status text, while responseText and the response headers are replaced only when a response
    /// arrives.
    /// </summary>
    public class TzXmlHttp
    {
        /// <summary>
        /// Send starts with this method and stores it back after success. Send issues a request
        /// only for HttpWebRequest; with any other value nothing goes out, the status stays 800 and
        /// the attempt fails, unless OneTry is set, in which case Send returns with Status 800.
        /// </summary>
        public RequestMethodEnum MethodCurrentlyInUse { get; set; }
        private string _method = null;
        private string _url = null;
        private object _user = null;
        private object _password = null;
        /// <summary>
        /// Has effect only together with NoRetry404NotFound on a 404, where Send then returns
        /// without logging or throwing.
        /// </summary>
        public bool SuppressErrorMessage { get; set; }
        private bool _noRetry404 = false;
        public bool NoRetry404NotFound { get { return _noRetry404; } set { _noRetry404 = value; } }
        /// <summary>
        /// Skips the status check after an attempt, so a 3xx, or a request that was never sent,
        /// returns normally and the caller must inspect Status; thrown exceptions still propagate.
        /// </summary>
        public bool OneTry { get; set; }
        private readonly StringDictionary _requestHeaders = null;
        private WebHeaderCollection _responseHeaders = null;
        private string _responseText = null;
        /// <summary>
        /// Re-encodes the decoded response text as UTF-8, so the bytes can differ from those the
        /// server sent.
        /// </summary>
        public object ResponseBody { get { return Encoding.UTF8.GetBytes(_responseText); } }
        public string responseText { get { return _responseText; } }
        /// <summary>
        /// 800 lies outside the HTTP status range and marks an attempt that produced no response;
        /// Send resets to it before each try.
        /// </summary>
        private int _status = 800;
        public int Status { get { return _status; } }
        private string _statusText = "TzXmlHttp Error";
        public string StatusText { get { return _statusText; } }
        private readonly IWebProxy _webProxy = null;

        /// <summary>
        /// At 1, tryNumber &lt; TotalMethodNumber is never true in Send's catch, so the first
        /// failure ends Send and the loop body runs once.
        /// </summary>
        const int TotalMethodNumber = 1;
        public enum RequestMethodEnum
        {
            HttpWebRequest = 1,
            ServerXMLHTTP = 2,
            XMLHTTP = 3
        }
        /// <summary>
        /// Values are milliseconds; ConnectTimeout, 60000, becomes HttpWebRequest.Timeout, i.e. 60
        /// seconds.
        /// </summary>
        private enum XmlHttpTimeous
        {
            ResolveTimeout = 10000,
            ConnectTimeout = 60000,
            SendTimeout = 60000,
            ReceiveTimeout = 60000
        }


        public TzXmlHttp(IWebProxy wp)
            : this(RequestMethodEnum.HttpWebRequest, wp)
        {
        }

        public TzXmlHttp(RequestMethodEnum methodToTryFirst, IWebProxy wp)
        {
            MethodCurrentlyInUse = methodToTryFirst;
            _requestHeaders = new StringDictionary();
            _webProxy = wp;
        }

        /// <summary>
        /// Only records values; nothing is sent until Send, and user and password must be strings
        /// or null because SendHttpWebRequest casts them.
        /// </summary>
        public void Open(string method, string url, object async, object user, object password)
        {
            _method = method;
            _url = url;
            _user = user;
            _password = password;
        }

        public void Send(object body)
        {
            // Concurrent Send calls on one instance run one after another, since they share the
            // status and response fields.
            lock (this)
            {
                bool responseOk = false;
                int tryNumber = 0;
                RequestMethodEnum methodToTry = MethodCurrentlyInUse;
                do
                {
                    try
                    {
                        tryNumber++;
                        if (OneTry && tryNumber > 1) { break; }

                        // Reset before each attempt so that a failure before any response reads as
                        // 800 rather than an earlier code.
                        _status = 800;
                        _statusText = "TzXmlHttp Error";
                        if (methodToTry == RequestMethodEnum.HttpWebRequest) { SendHttpWebRequest(body); }

                        // GetResponse throws WebException for 4xx and 5xx, so statuses caught here
                        // are mostly 3xx, such as a 302 from a HEAD request, which does not follow
                        // redirects.
                        if (_status >= 300 && !OneTry) { throw new TzXmlHttpException("HTTP status {0} - {1}", _status, _statusText); }

                        if (tryNumber > 1) { Log.WriteLine(this, "'{0}' request SUCCEEDED with method '{1}' after '{2}' tries", _method, methodToTry.ToString(), Utils.GetNumericOrderText(tryNumber)); }

                        responseOk = true;
                    }
                    catch (Exception ex)
                    {
                        // Only a WebException that carries an HttpWebResponse, such as a protocol
                        // error, can change _status.
                        if (ex is WebException)
                        {
                            WebException webEx = (WebException)ex;
                            if (webEx.Response is HttpWebResponse)
                            {
                                HttpWebResponse resp = (HttpWebResponse)webEx.Response;
                                // Only a NotFound response overwrites _status here. For other web
                                // errors _status keeps the value from this attempt's completed
                                // response, or 800 if there was none.
                                if (resp.StatusCode == HttpStatusCode.NotFound)
                                {
                                    _status = 404;
                                    _statusText = resp.StatusDescription;
                                }
                            }
                        }

                        // Returning here leaves responseOk false and MethodCurrentlyInUse
                        // unchanged; the caller sees Status 404 and no exception.
                        if (SuppressErrorMessage && _noRetry404 && _status == 404)
                        {
                            // Is a page not found error. No need to report this.
                            return;
                        }
                        Log.WriteLine(this, "Sending '{0}' request to '{1}' FAILED using method '{2}'", _method, _url, methodToTry.ToString(), ex);

                        // Turns a 404 into a TzXmlHttpException whose Status is NotFound, so
                        // callers can tell it apart by type and code.
                        if (_noRetry404 && _status == 404)
                        {
                            throw new TzXmlHttpException(ex.Message, HttpStatusCode.NotFound);
                        }
                        else if (tryNumber < TotalMethodNumber)
                        {
                            methodToTry = GetNextRequestMethod(methodToTry);
                            Log.WriteLine(this, "ReTrying with method: '{0}'", methodToTry.ToString());
                        }
                        else
                        {
                            // Rethrows with the original stack trace.
                            throw;
                        }
                    }
                } while (!responseOk);

                // Reached only after a success or the OneTry break, and records the method for the
                // next Send and for GetResponseHeader.
                MethodCurrentlyInUse = methodToTry;
            }
        }

        /// <summary>
        /// Example: HttpWebRequest (1) becomes 2, which exceeds TotalMethodNumber and is clamped
        /// back to 1, so this currently always returns HttpWebRequest.
        /// </summary>
        private static RequestMethodEnum GetNextRequestMethod(RequestMethodEnum currentMethod)
        {
            int x = (int)currentMethod;
            x++;
            if (x > TotalMethodNumber)
            {
                x = TotalMethodNumber;
            }
            return (RequestMethodEnum)x;
        }

        private void SendHttpWebRequest(object body)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.CreateDefault(new Uri(_url));
            // The string casts throw InvalidCastException when Open received a non-string user or
            // password.
            webRequest.Credentials = UserImpersonation.CreateCredential(_user == null ? null : (string)_user, _password == null ? null : (string)_password);
            webRequest.Method = _method;
            if (_webProxy != null)
            {
                webRequest.Proxy = _webProxy;
            }

            Talnelio.SP2013Online.Utils.Admin.PushO365FedAuthCookie(webRequest);

            // The case-insensitive, culture-invariant compare lets "head" match as well. Without
            // auto-redirect a 3xx comes back as its own status, with its headers readable.
            if (string.Compare(_method, "HEAD", true, CultureInfo.InvariantCulture) == 0)
            {
                webRequest.AllowAutoRedirect = false;
                webRequest.UnsafeAuthenticatedConnectionSharing = false;
            }
            else
            {
                // Authenticated connections are reused only inside a group keyed by the calling
                // thread's hash code and the user, which keeps one thread's or user's credentials
                // off other requests.
                webRequest.UnsafeAuthenticatedConnectionSharing = true;
                webRequest.ConnectionGroupName = "MSOHandler" + Thread.CurrentThread.GetHashCode().ToString() + "|" + (_user == null ? string.Empty : (string)_user);
            }
            // Timeout bounds GetRequestStream and GetResponse; ReadWriteTimeout bounds each read
            // or write on their streams.
            webRequest.Timeout = (int)XmlHttpTimeous.ConnectTimeout;
            webRequest.ReadWriteTimeout = 1000 * 60; // 60 second timeout
            // Same lock as SetRequestHeader, so the header set cannot change while it is being
            // copied.
            lock (_requestHeaders)
            {
                foreach (string k in _requestHeaders.Keys)
                {
                    string val = _requestHeaders[k];
                    // StringDictionary already stores keys in lower case, so names reach here
                    // lowercased, and default adds them to Headers that way.
                    string key = k.ToLower();
                    // HttpWebRequest rejects restricted headers in Headers.Add, so those are
                    // mapped to properties and the rest go through default.
                    switch (key)
                    {
                        case "accept":
                            webRequest.Accept = val;
                            break;
                        case "connection":
                            // HttpWebRequest throws when Connection is set to Keep-Alive, so that
                            // value goes through the KeepAlive property instead.
                            if (string.Equals(val, "Keep-Alive", StringComparison.CurrentCultureIgnoreCase))
                            {
                                webRequest.KeepAlive = true;
                            }
                            else
                            {
                                webRequest.Connection = val;
                            }
                            break;
                        case "content-length":
                            // long.Parse throws on non-numeric text; when a body is sent, the body
                            // length replaces this value.
                            webRequest.ContentLength = long.Parse(val);
                            break;
                        case "content-type":
                            webRequest.ContentType = val;
                            break;
                        case "date":
                            // Do Nothing : It is a read only value
                            break;
                        case "expect":
                            webRequest.Expect = val;
                            break;
                        case "host":
                            // Do Nothing : It is a read only value
                            break;
                        case "if-modified-since":
                            // DateTime.Parse uses the invariant culture and throws on text it
                            // cannot parse.
                            webRequest.IfModifiedSince = DateTime.Parse(val, CultureInfo.InvariantCulture);
                            break;
                        case "range":
                            // Thrown before anything is sent; Send logs it and rethrows.
                            throw new NotImplementedException("Header - Range");
                        case "referer":
                            webRequest.Referer = val;
                            break;
                        case "transfer-encoding":
                            webRequest.SendChunked = true;
                            webRequest.TransferEncoding = val;
                            break;
                        case "user-agent":
                            webRequest.UserAgent = val;
                            break;
                        default:
                            webRequest.Headers.Add(k, val);
                            break;
                    }
                }
            }

            // Missing.Value, the COM-style omitted argument, also means no body.
            if (body != null && body != Missing.Value)
            {
                Stream bodyContent;
                if (body is string)
                {
                    bodyContent = new MemoryStream(Encoding.UTF8.GetBytes((string)body));
                }
                else if (body is byte[])
                {
                    bodyContent = new MemoryStream((byte[])body);
                }
                else if (body is Stream)
                {
                    // A caller's stream is read from its current position and closed below, so
                    // Send takes ownership of it.
                    bodyContent = (Stream)body;
                }
                else
                {
                    throw new NotImplementedException("Body is unknown type - " + body);
                }

                webRequest.ContentLength = bodyContent.Length;
                using (Stream streamReq = webRequest.GetRequestStream())
                {
                    // Example: a 250 KB body is written as 100, 100 and 50 KB pieces; an empty
                    // body gives a chunk size of 0 and the loop never runs.
                    int chunkSize = (int)Math.Min(bodyContent.Length, 100 * 1024);
                    byte[] chunk = new byte[chunkSize];
                    long l = bodyContent.Length;
                    while (bodyContent.Position < l)
                    {
                        int bufferSize = (int)Math.Min(bodyContent.Length - bodyContent.Position, chunkSize);
                        int bufferRead = bodyContent.Read(chunk, 0, bufferSize);
                        streamReq.Write(chunk, 0, bufferRead);
                    }
                }

                try
                {
                    // The request has already been written, so a close error is only logged.
                    bodyContent.Close();
                    bodyContent.Dispose();
                }
                catch (Exception ex) { Log.WriteLine(this, "Error closing body Stream", ex); }
            }

            using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
            {
                // Set only when GetResponse returns; error statuses throw first, leaving _status
                // at 800 unless the catch in Send records a 404.
                _status = (int)webResponse.StatusCode;
                _statusText = webResponse.StatusDescription;
                _responseHeaders = webResponse.Headers;

                Stream streamResponse = webResponse.GetResponseStream();
                if (streamResponse != null)
                {
                    // Detects the encoding from a byte order mark and otherwise reads UTF-8.
                    using (StreamReader reader = new StreamReader(streamResponse, true))
                    {
                        _responseText = reader.ReadToEnd();
                    }
                }
            }
        }

        public void SetRequestHeader(string header, string val)
        {
            lock (_requestHeaders)
            {
                // Replaces an earlier value for the same name, which matches regardless of case.
                _requestHeaders[header] = val;
            }
        }

        /// <summary>
        /// Reads the headers of the last response that arrived; the indexer returns null for a
        /// header that is absent.
        /// </summary>
        public string GetResponseHeader(string header)
        {
            switch (MethodCurrentlyInUse)
            {
                case RequestMethodEnum.HttpWebRequest:
                    return _responseHeaders[header];
                default:
                    throw new NotImplementedException("getResponseHeader");
            }
        }
    }

    internal class TzXmlHttpException : ApplicationException
    {
        public System.Net.HttpStatusCode Status;

        /// <summary>
        /// Used for 404s so callers can check Status instead of parsing the message.
        /// </summary>
        public TzXmlHttpException(string msg, System.Net.HttpStatusCode status) : base(msg) { Status = status; }

        public TzXmlHttpException(string msg) : base(msg) { }

        /// <summary>
        /// Formats msg with args, as Send does for the HTTP status and its text.
        /// </summary>
        public TzXmlHttpException(string msg, params object[] args) : base(string.Format(msg, args)){}
    }
}
