/*
 * Uploads one local file to a web server over HTTP, either as a PUT of the raw file or as a form
 * POST whose body is a form string followed by the file bytes. Each upload builds a new
 * HttpWebRequest from the instance settings (credential, optional proxy, user agent, timeout) and
 * copies the file in chunks of at most 100 KB. Percent done is reported through ProgressChanged
 * and each step through StatusChanged. The PUT path first writes an empty file at the destination,
 * then overwrites it with the full content. Some requests send and collect cookies through one
 * collection shared by the instance. I/O errors, connection failures and timeouts become
 * UploadFileException, and other web errors are rethrown unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using Talnelio.SP2013Online.Utils;

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// Holds one source file and one destination URL for its whole life. Progress and StatusText
    /// keep only the latest values, and each later call overwrites them.
    /// </summary>
    public class UploadFile
    {
        /// <summary>
        /// Log category for most log lines here. It is a public static field that is not readonly,
        /// so assigning it changes the category for every instance.
        /// </summary>
        public static string UFLOG = "DeployerRemoteService";

        private readonly string _sourceFile;
        private readonly string _destFileUrl;
        private readonly NetworkCredential _credential;
        private readonly IWebProxy _wp;
        private readonly string _userAgent;
        private readonly int _requestTimeout;
        /// <summary>
        /// Starts empty. UploadHttpWebRequestFPSE and SendHeadRequest add the cookies their
        /// responses hold, and those requests and PutZeroSizeFile send its contents, so cookies
        /// carry from one request to the next on the same instance.
        /// </summary>
        private readonly CookieCollection _cookies;
        /// <summary>
        /// Percent of the file written, from 0 to 100, as last stored by OnProgressChanged.
        /// </summary>
        private long _uploadProgress;
        private string _uploadStatus;
        private readonly string _responseText = string.Empty;
        
        /// <summary>
        /// destination is the URL the PUT methods write to; the POST methods use it only in status
        /// text. No argument is checked here, so a missing file or bad URL surfaces only when an
        /// upload runs.
        /// </summary>
        public UploadFile(string source, string destination, NetworkCredential credential, IWebProxy wp, int timeOut = 100)
        {
            _sourceFile = source;
            _destFileUrl = destination;
            _credential = credential;
            _userAgent = "Talnelio Deployer";
            // The timeout is given in seconds and kept in milliseconds, e.g. 30 becomes 30000, and
            // is used for both Timeout and ReadWriteTimeout. A caller that gives none (the InfoPath
            // form upload) gets 100 seconds, the time a web request waits by default.
            _requestTimeout = timeOut * 1000;
            _wp = wp;
            _cookies = new CookieCollection();
        }

        public long Progress
        {
            get { return _uploadProgress; }
        }

        public string StatusText
        {
            get
            {
                return _uploadStatus;
            }
        }
        public string ResponseText
        {
            get
            {
                return _responseText;
            }
        }

        /// <summary>
        /// Handlers receive only the sender and read Progress or StatusText from it. All three
        /// events are raised synchronously on the thread running the upload, so a slow handler
        /// slows the transfer.
        /// </summary>
        public delegate void EventHandler(object sender);
        public event EventHandler Finished;
        public event EventHandler StatusChanged;
        public event EventHandler ProgressChanged;

        /// <summary>
        /// Formats the text with string.Format even when args is empty, stores it for StatusText
        /// and logs it at verbose level. Only then does it raise StatusChanged, so handlers read
        /// the new text.
        /// </summary>
        private void OnStatusChanged(string statusText, params object[] args)
        {
            _uploadStatus = string.Format(statusText, args);
            Log.WriteLine(LogLevel.Verbose, UFLOG, "UploadHttpWebRequest - {0}", _uploadStatus);

            if (StatusChanged != null)
            {
                StatusChanged(this);
            }
        }
        /// <summary>
        /// The percent is stored before ProgressChanged is raised, so handlers read the new value
        /// from Progress.
        /// </summary>
        private void OnProgressChanged(long psi)
        {
            _uploadProgress = psi;
            if (ProgressChanged != null)
            {
                ProgressChanged(this);
            }
        }

        /// <summary>
        /// Milliseconds. Every request here uses it both as the wait for a response and as the
        /// limit on each read or write of its streams.
        /// </summary>
        public int RequestTimeout { get { return _requestTimeout; } }

        /// <summary>
        /// Posts postStr followed by the file bytes to vtiUrl, authenticating with Basic for vsUrl,
        /// and returns the response body as text. It returns null when the status is neither 200
        /// nor 201 or there is no response stream.
        /// </summary>
        public string UploadHttpWebRequestFPSEWithBasicAuth(string vtiUrl, string postStr, string vsUrl)
        {
            var fi = new FileInfo(_sourceFile);

            OnStatusChanged("Uploading file '{0}' to '{1}'", _sourceFile, _destFileUrl);

            var uploadRequest = (HttpWebRequest)WebRequest.CreateDefault(new Uri(vtiUrl));
            Admin.PushO365FedAuthCookie(uploadRequest);
            try
            {
                // CredentialCache offers this copied credential only to Basic challenges on URIs
                // under the vsUrl prefix, so vtiUrl must lie under vsUrl for the credential to be
                // sent.
                var cc = new CredentialCache
                             {
                                 {
                                     new Uri(vsUrl), "Basic",
                                     new NetworkCredential(_credential.UserName, _credential.Password, _credential.Domain)
                                 }
                             };

                OnStatusChanged("Sending binary data");

                // The body holds the form string first and then the file, so the declared length
                // adds the length of postStr to the file size.
                uploadRequest.ContentLength = fi.Length + postStr.Length;
                uploadRequest.Credentials = cc;
                uploadRequest.Method = "POST";
                uploadRequest.UserAgent = _userAgent;
                uploadRequest.Timeout = RequestTimeout;
                uploadRequest.ReadWriteTimeout = RequestTimeout;
                uploadRequest.KeepAlive = true;
                uploadRequest.ContentType = "application/x-www-form-urlencoded";
                uploadRequest.Headers.Add("X-Vermeer-Content-Type", "application/x-www-form-urlencoded");
                // Buffering keeps a copy of the whole body in memory so the request can be resent
                // after an authentication challenge or redirect; memory use therefore grows with
                // the file size.
                uploadRequest.AllowWriteStreamBuffering = true;
                

                if (_wp != null) uploadRequest.Proxy = _wp;

                // The form string goes first as UTF-8 bytes, and the file bytes follow on the same
                // stream.
                var reqStream = uploadRequest.GetRequestStream();
                var bytes = System.Text.Encoding.UTF8.GetBytes(postStr);
                reqStream.Write(bytes, 0, bytes.Length);

                using (var fs = new FileStream(_sourceFile, FileMode.Open, FileAccess.Read))
                {
                    // Chunks are at most 100 KB and never larger than the file. For an empty file
                    // the buffer is zero-sized and the loop does not run, so no progress is
                    // reported and the percent division is never reached.
                    int bufferSize = Math.Min((int)fi.Length, 100 * 1024);
                    var buffer = new byte[bufferSize];

                    long contentLength = fi.Length;

                    // The loop is driven by the stream position, so a Read that returns fewer
                    // bytes than asked is followed by another pass and no bytes are skipped.
                    while (fs.Position < fs.Length)
                    {
                        int needToRead = Math.Min((int)(fs.Length - fs.Position), bufferSize);
                        int actuallyRead = fs.Read(buffer, 0, needToRead);
                        reqStream.Write(buffer, 0, actuallyRead);

                        // Percent of the file sent so far. For a 256000-byte file read in
                        // 102400-byte chunks, the reports are 40, 80 and 100.
                        long curr = fs.Position * 100 / contentLength;
                        OnProgressChanged(curr);
                    }
                }
                // Closing the request stream completes the body before GetResponse waits for the
                // answer.
                reqStream.Dispose();
                OnStatusChanged("Data was sent. Waiting for response");

                using (var response = (HttpWebResponse)uploadRequest.GetResponse())
                {
                    OnStatusChanged("Got Response. Status: {0}", response.StatusDescription);
                    // Any other status that does not throw leaves the using block and falls
                    // through to the null return at the end.
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                    {
                        Log.WriteLine(UFLOG, "UploadHttpWebRequest - StatusCode is {0}", response.StatusCode);
                        Log.WriteLine(UFLOG, "UploadHttpWebRequest - Getting response");

                        var responseStream = response.GetResponseStream();
                        if (responseStream != null)
                        {
                            var sr = new StreamReader(responseStream, System.Text.Encoding.UTF8);
                            string sret = sr.ReadToEnd();

                            Log.WriteLine(UFLOG, "UploadHttpWebRequest - Successfully got response. Length {0}", sret.Length);
                            return sret;
                        }

                        return null;
                    }
                }
            }
            catch (IOException ex)
            {
                // Any IOException, whether from the file or the network stream, is reported as
                // AccessDenied. The new message embeds the exception's full text.
                OnStatusChanged("AccessDenied");
                throw new UploadFileException("AccessDenied - {0}", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                OnStatusChanged("Unauthorized");
                throw new UploadFileException("Unauthorized - {0}", ex);
            }
            catch (WebException ex)
            {
                // ex.Message becomes the status text. ConnectFailure and Timeout are wrapped in
                // UploadFileException, while ProtocolError and every other status rethrow the
                // original WebException with its stack kept.
                OnStatusChanged(ex.Message);
                switch (ex.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                        throw new UploadFileException("ConnectFailure - {0}", ex);
                    case WebExceptionStatus.ProtocolError:
                        // The error response is disposed on the way out. A 414 status is logged as
                        // Blocked before the rethrow.
                        using (var response = (HttpWebResponse)ex.Response)
                        {
                            if (response.StatusCode == HttpStatusCode.RequestUriTooLong)
                            {
                                Log.WriteLine(UFLOG, "Blocked", ex);
                                throw;
                            }

                            throw;
                        }
                    case WebExceptionStatus.Timeout:
                        throw new UploadFileException("Timeout - {0}", ex);
                    default:
                        throw;
                }
            }
            finally
            {
                // Runs on every exit from the try block, whether it succeeds, returns null or
                // throws. Steps before the try, such as building the Uri from vtiUrl, can throw
                // without Finished being raised.
                OnStatusChanged("Finished.");
                if (Finished != null)
                    Finished(this);
            }

            return null;
        }
        /// <summary>
        /// Posts postStr followed by the file bytes to vtiUrl, using the instance credential and
        /// stored cookies, and returns the response body as text. It returns null when the status
        /// is neither 200 nor 201. Unlike the Basic-auth variant, it reuses authenticated
        /// connections and saves cookies from the response.
        /// </summary>
        public string UploadHttpWebRequestFPSE(string vtiUrl, string postStr)
        {
            var fi = new FileInfo(_sourceFile);
            OnStatusChanged("Uploading file '{0}' to '{1}'", _sourceFile, _destFileUrl);
            try
            {
                string destFolder = _destFileUrl.Substring(0, _destFileUrl.LastIndexOf('/'));
                OnStatusChanged("Sending HEAD for Url '{0}'", destFolder);
                OnStatusChanged("Sending binary data");

                var request = (HttpWebRequest)WebRequest.CreateDefault(new Uri(vtiUrl));
                request.Credentials = _credential;
                Admin.PushO365FedAuthCookie(request);
                request.ContentLength = fi.Length + postStr.Length;
                request.Method = "POST";
                request.UserAgent = _userAgent;
                // Lets later requests reuse a connection that has already authenticated instead of
                // authenticating again.
                request.UnsafeAuthenticatedConnectionSharing = true;
                request.Timeout = RequestTimeout;
                request.ReadWriteTimeout = RequestTimeout;
                request.ContentType = "application/x-vermeer-urlencoded";
                request.Headers.Add("X-Vermeer-Content-Type", "application/x-vermeer-urlencoded");
                request.Accept = "auth/sicily";
                request.Headers.Add("MIME-Version", "1.0");
                request.AllowWriteStreamBuffering = true;
                request.AllowAutoRedirect = true;
                // A connection group per thread keeps these already-authenticated connections from
                // being taken by requests on other threads.
                request.ConnectionGroupName = "MSOHandler" + Thread.CurrentThread.GetHashCode();
                request.Date = DateTime.UtcNow;
                request.KeepAlive = true;

                if (_wp != null)
                    request.Proxy = _wp;
                // A cookie container is made only when cookies are already stored. On a fresh
                // instance this request sends none and, having no container, saves none from its
                // response.
                if (_cookies.Count > 0)
                {
                    if (request.CookieContainer == null)
                        request.CookieContainer = new CookieContainer();
                    request.CookieContainer.Add(_cookies);
                }

                // Disposing the request stream at the end of this using completes the body before
                // GetResponse is called.
                using (var reqStream = request.GetRequestStream())
                {
                    var bytes = System.Text.Encoding.UTF8.GetBytes(postStr);
                    reqStream.Write(bytes, 0, bytes.Length);

                    using (var fs = new FileStream(_sourceFile, FileMode.Open, FileAccess.Read))
                    {
                        int bufferSize = Math.Min((int)fi.Length, 100 * 1024);
                        var buffer = new byte[bufferSize];
                        long contentLength = fi.Length;

                        while (fs.Position < fs.Length)
                        {
                            int needToRead = Math.Min((int)(fs.Length - fs.Position), bufferSize);
                            int actuallyRead = fs.Read(buffer, 0, needToRead);
                            reqStream.Write(buffer, 0, actuallyRead);

                            long curr = fs.Position * 100 / contentLength;
                            OnProgressChanged(curr);
                        }
                    }
                }
                OnStatusChanged("Data was sent. Waiting for response");

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (request.CookieContainer != null)
                    {
                        // Cookies the container holds for the request URI, including any the
                        // response set, are merged into the shared collection for later requests.
                        _cookies.Add(request.CookieContainer.GetCookies(request.RequestUri));
                    }
                    OnStatusChanged("Got Response. Status: {0}", response.StatusDescription);
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                    {

                        Log.WriteLine(UFLOG, "UploadHttpWebRequest - StatusCode is {0}", response.StatusCode);
                        Log.WriteLine(UFLOG, "UploadHttpWebRequest - Getting response");
                        using (var responseStream = response.GetResponseStream())
                        {
                            if (responseStream != null) using (var sr = new StreamReader(responseStream, System.Text.Encoding.UTF8))
                            {
                                string sret = sr.ReadToEnd();

                                Log.WriteLine(UFLOG, "UploadHttpWebRequest - Successfully got response. Length {0}", sret.Length);
                                return sret;
                            }
                        }

                        // Reached only when GetResponseStream gave null; with a stream, the method
                        // returns from inside the using.
                        Log.WriteLine(UFLOG, "UploadHttpWebRequest - Response Stream is null");
                        return null;
                    }
                }

            }
            catch (IOException ex)
            {
                OnStatusChanged("AccessDenied");
                throw new UploadFileException("AccessDenied - {0}", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                OnStatusChanged("Unauthorized");
                throw new UploadFileException("Unauthorized - {0}", ex);
            }
            catch (WebException ex)
            {
                OnStatusChanged(ex.Message);
                switch (ex.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                        throw new UploadFileException("ConnectFailure - {0}", ex);
                    case WebExceptionStatus.ProtocolError:
                        using (var response = (HttpWebResponse)ex.Response)
                        {
                            if (response.StatusCode == HttpStatusCode.RequestUriTooLong)
                            {
                                Log.WriteLine(UFLOG, "Blocked", ex);
                            }
                            throw;
                        }
                    case WebExceptionStatus.Timeout:
                        throw new UploadFileException("Timeout - {0}", ex);
                    default:
                        throw;
                }
            }
            finally
            {
                OnStatusChanged("Finished.");
                if (Finished != null)
                    Finished(this);
            }
            // Reached when the response status is neither 200 nor 201.
            return null;
        }

        /// <summary>
        /// Sends a HEAD request to url and returns its status when that status is 200, 201, 301 or
        /// 302. newLocation gets the Location header only on 302 and stays null otherwise. A 301 or
        /// 302 is seen here only when allowAutoRedirect is false; when it is true, the redirect is
        /// followed and the final status comes back. A WebException from GetResponse is not caught
        /// here.
        /// </summary>
        private HttpStatusCode SendHeadRequest(string url, out string newLocation, bool allowAutoRedirect, bool unsafeAuth)
        {
            newLocation = null;
            var createFolderWebRequest = (HttpWebRequest)WebRequest.CreateDefault(new Uri(url));
            Log.WriteLine("SPRemoteHandler", "Sending HEAD request to '{0}'", url);

            createFolderWebRequest.Credentials = _credential;
            Admin.PushO365FedAuthCookie(createFolderWebRequest);
            createFolderWebRequest.KeepAlive = true;
            createFolderWebRequest.Method = "HEAD";
            createFolderWebRequest.UserAgent = _userAgent;
            createFolderWebRequest.AllowAutoRedirect = allowAutoRedirect;
            createFolderWebRequest.UnsafeAuthenticatedConnectionSharing = unsafeAuth;
            createFolderWebRequest.Timeout = RequestTimeout;
            createFolderWebRequest.ReadWriteTimeout = RequestTimeout;
            createFolderWebRequest.Headers.Add(HttpRequestHeader.Translate, "t");
            // Unlike the upload methods, this always makes a new container, so cookies set by this
            // response are captured even when none were stored before.
            createFolderWebRequest.CookieContainer = new CookieContainer();
            createFolderWebRequest.Accept = "auth/sicily";
            createFolderWebRequest.Headers.Add("MIME-Version", "1.0");
            createFolderWebRequest.ConnectionGroupName = "MSOHandler" + Thread.CurrentThread.GetHashCode();
            createFolderWebRequest.Headers.Add(HttpRequestHeader.CacheControl, "no-cache");
            if (_cookies.Count > 0)
            {
                createFolderWebRequest.CookieContainer.Add(_cookies);
            }
            if (_wp != null) createFolderWebRequest.Proxy = _wp;
            createFolderWebRequest.Date = DateTime.UtcNow;
            OnStatusChanged("Waiting for response");
            using (var myHttpWebResponse2 = (HttpWebResponse)createFolderWebRequest.GetResponse())
            {
                if (createFolderWebRequest.CookieContainer != null)
                {
                    _cookies.Add(createFolderWebRequest.CookieContainer.GetCookies(createFolderWebRequest.RequestUri));
                }
                OnStatusChanged("Response got: Status {0}", myHttpWebResponse2.StatusDescription);
                // Any other status that GetResponse returns without throwing falls to the else and
                // throws UploadFileException with the status code and description.
                if (myHttpWebResponse2.StatusCode == HttpStatusCode.OK || myHttpWebResponse2.StatusCode == HttpStatusCode.Created || myHttpWebResponse2.StatusCode == HttpStatusCode.MovedPermanently || myHttpWebResponse2.StatusCode == HttpStatusCode.Found)
                {
                    Log.WriteLine(UFLOG, "HeadHttpWebRequest - StatusCode is {0}", myHttpWebResponse2.StatusCode);
                    Log.WriteLine(UFLOG, "HeadHttpWebRequest - Getting response");
                    if (myHttpWebResponse2.StatusCode == HttpStatusCode.Found)
                    {
                        newLocation = myHttpWebResponse2.Headers["Location"];
                    }
                    // The body is read and logged in full, though a HEAD response normally has
                    // none.
                    using (var createFolderWebResponseStream = myHttpWebResponse2.GetResponseStream())
                    {
                        if (createFolderWebResponseStream != null) using (var readStream = new StreamReader(createFolderWebResponseStream, System.Text.Encoding.UTF8))
                        {
                                string sret = readStream.ReadToEnd();
                                Log.WriteLine(UFLOG, "HeadHttpWebRequest - Successfully got response.\r\n {0}", sret);
                        }
                    }
                    return myHttpWebResponse2.StatusCode;
                }
                else throw new UploadFileException("HTTP: {0} - {1}", myHttpWebResponse2.StatusCode, myHttpWebResponse2.StatusDescription);
            }
        }


        /// <summary>
        /// Creates or empties the destination with a PUT of no content before UploadHttpWebRequest
        /// sends the real content. A status other than 200 or 201 that comes back without a
        /// WebException throws UploadFileException, which passes through the catches below
        /// unchanged. It never raises Finished; it only sets a final status text.
        /// </summary>
        private void PutZeroSizeFile()
        {
            try
            {
                OnStatusChanged("Sending PUT with 0 size for file '{0}'", _destFileUrl);
                var request = (HttpWebRequest)WebRequest.CreateDefault(new Uri(_destFileUrl));

                request.Credentials = _credential;
                Admin.PushO365FedAuthCookie(request);
                request.Method = "PUT";
                request.UserAgent = _userAgent;
                // Overwrite: t is the WebDAV header that allows an existing file at the URL to be
                // replaced.
                request.Headers.Add("Overwrite", "t");

                // The check ignores case, so .ASPX also matches. translate: f asks the server to
                // store the page as plain content instead of running it.
                if (_destFileUrl.EndsWith(".aspx", true, CultureInfo.InvariantCulture))
                {
                    request.Headers.Add("translate", "f");
                }
                request.ContentLength = 0;
                request.UnsafeAuthenticatedConnectionSharing = true;
                request.Timeout = RequestTimeout;
                request.ReadWriteTimeout = RequestTimeout;

                request.KeepAlive = true;

                if (_wp != null) request.Proxy = _wp;

                if (_cookies.Count > 0)
                {
                    if (request.CookieContainer == null)
                        request.CookieContainer = new CookieContainer();
                    request.CookieContainer.Add(_cookies);
                }
                OnStatusChanged("Waiting for response");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    OnStatusChanged("Response got: Status {0}", response.StatusDescription);
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                    {
                        Log.WriteLine(UFLOG, "UploadHttpWebRequest - StatusCode is {0}", response.StatusCode);
                        Log.WriteLine(UFLOG, "UploadHttpWebRequest - Getting response");
                        System.Text.Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
                        var responseStream = response.GetResponseStream();

                        if (responseStream != null)
                            using (var sr = new StreamReader(responseStream, enc))
                            {
                                string sret = sr.ReadToEnd();

                                Log.WriteLine(UFLOG, "UploadHttpWebRequest - Successfully got response.\r\n {0}", sret);
                            }
                    }
                    else
                        throw new UploadFileException("HTTP: {0} - {1}", response.StatusCode, response.StatusDescription);
                }
                return;
            }
            catch (IOException ex)
            {
                OnStatusChanged("AccessDenied");
                throw new UploadFileException("AccessDenied - {0}", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                OnStatusChanged("Unauthorized");
                throw new UploadFileException("Unauthorized - {0}", ex);
            }
            catch (WebException ex)
            {
                // Same mapping as in the POST methods: ConnectFailure and Timeout are wrapped, and
                // every other WebException is rethrown unchanged.
                OnStatusChanged(ex.Message);
                switch (ex.Status)
                {
                    case WebExceptionStatus.ConnectFailure:

                        throw new UploadFileException("ConnectFailure - {0}", ex);
                    case WebExceptionStatus.ProtocolError:
                        using (var response = (HttpWebResponse)ex.Response)
                        {
                            if (response.StatusCode == HttpStatusCode.RequestUriTooLong)
                            {
                                Log.WriteLine(UFLOG, "Blocked", ex);
                            }
                            throw;
                        }
                    case WebExceptionStatus.Timeout:
                        throw new UploadFileException("Timeout - {0}", ex);
                    default:
                        throw;
                }
            }
            finally
            {
                // Runs even when the PUT throws. After a success, UploadHttpWebRequest goes on to
                // replace this text with its own.
                OnStatusChanged("Finished creating file with size 0.");
            }
        }
        /// <summary>
        /// Uploads the file to the destination URL in two PUTs: one of zero length, then one of the
        /// whole file. It throws UploadFileException when the source file does not exist. A success
        /// status other than 200 or 201 passes without error and without the status log lines.
        /// </summary>
        public void UploadHttpWebRequest()
        {
            var fi = new FileInfo(_sourceFile);
            if (!fi.Exists)
            {
                throw new UploadFileException("Source file '{0}' does not exists", _sourceFile);
            }
            // Called before the try, so if it throws, the full upload is not attempted and this
            // method raises no Finished.
            PutZeroSizeFile();
            try
            {
                OnStatusChanged("Sending binary data");

                // This second PUT sends no stored cookies, unlike the zero-size one.
                var request = (HttpWebRequest)WebRequest.CreateDefault(new Uri(_destFileUrl));

                request.Credentials = _credential;
                Admin.PushO365FedAuthCookie(request);
                request.Method = "PUT";
                request.UserAgent = _userAgent;
                request.Headers.Add("Overwrite", "t");

                if (_destFileUrl.EndsWith(".aspx", true, CultureInfo.InvariantCulture))
                {
                    request.Headers.Add("translate", "f");
                }
                // Write buffering is switched off below, so the body streams straight to the
                // network with no copy kept for a resend. The declared length must therefore match
                // the bytes the loop writes.
                request.ContentLength = fi.Length;
                request.UnsafeAuthenticatedConnectionSharing = true;
                request.Timeout = RequestTimeout;
                request.ReadWriteTimeout = RequestTimeout;

                request.KeepAlive = true;
                request.AllowWriteStreamBuffering = false;
                if (_wp != null)
                {
                    request.Proxy = _wp; }
                using (var reqStream = request.GetRequestStream())
                {
                    using (var fs = new FileStream(_sourceFile, FileMode.Open, FileAccess.Read))
                    {
                        long contentLength = fi.Length;
                        // Same 100 KB chunking and percent reporting as the POST methods. An empty
                        // file writes nothing and reports no progress.
                        int bufferSize = Math.Min((int)contentLength, 100 * 1024);
                        var buffer = new byte[bufferSize];
                        while (fs.Position < fs.Length)
                        {
                            int needToRead = Math.Min((int)(fs.Length - fs.Position), bufferSize);
                            int actuallyRead = fs.Read(buffer, 0, needToRead);
                            reqStream.Write(buffer, 0, actuallyRead);

                            long curr = fs.Position * 100 / contentLength;
                            OnProgressChanged(curr);
                        }
                    }
                }
                OnStatusChanged("Data was sent. Waiting for response");

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    OnStatusChanged("Got Response. Status: {0}", response.StatusDescription);
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                    {
                        Log.WriteLine(UFLOG, "UploadHttpWebRequest - StatusCode is {0}", response.StatusCode);
                        Log.WriteLine(UFLOG, "UploadHttpWebRequest - Getting response");
                        using(var responseStream = response.GetResponseStream() )
                        {
                            if (responseStream != null)
                                using (var sr = new StreamReader(responseStream, System.Text.Encoding.UTF8))
                                {
                                    string sret = sr.ReadToEnd();
                                    Log.WriteLine(
                                        LogLevel.Verbose,
                                        UFLOG, "UploadHttpWebRequest - Successfully got response. Length {0}", sret.Length);
                                }
                        }

                        // Logs the final status for both 200 and 201, whether or not a response
                        // stream was read.
                        Log.WriteLine(LogLevel.Verbose,
                                      UFLOG,
                                      "UploadHttpWebRequest - Status: ({0}) - {1}", response.StatusCode, response.StatusDescription);
                    }
                }
                return;
            }
            catch (IOException ex)
            {
                OnStatusChanged("AccessDenied");
                throw new UploadFileException("AccessDenied - {0}", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                OnStatusChanged("Unauthorized");
                throw new UploadFileException("Unauthorized - {0}", ex);
            }
            catch (WebException ex)
            {
                OnStatusChanged(ex.Message);
                switch (ex.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                        
                        throw new UploadFileException("ConnectFailure - {0}", ex);
                    case WebExceptionStatus.ProtocolError:
                        // A 414 is logged as Blocked, and the original WebException is rethrown in
                        // every ProtocolError case.
                        using (var response = (HttpWebResponse)ex.Response)
                        {
                            if (response.StatusCode == HttpStatusCode.RequestUriTooLong)
                            {
                                Log.WriteLine(UFLOG, "Blocked", ex);
                            }
                            throw;
                        }
                    case WebExceptionStatus.Timeout:
                        throw new UploadFileException("Timeout - {0}", ex);
                    default:
                        throw;
                }
            }
            finally
            {
                // Raised only once the zero-size PUT has succeeded, since that call runs before
                // this try.
                OnStatusChanged("Finished.");
                if (Finished != null)
                    Finished(this);
            }
        }
    }

    /// <summary>
    /// Being internal, code outside this assembly can catch it only as ApplicationException.
    /// </summary>
    internal class UploadFileException : ApplicationException
    {
        /// <summary>
        /// Formats msg with args when constructed, e.g. ("HTTP: {0} - {1}",
        /// HttpStatusCode.NotFound, "Not Found") gives "HTTP: NotFound - Not Found". An exception
        /// passed as an argument adds its ToString text, stack trace included, and is not kept as
        /// InnerException.
        /// </summary>
        public UploadFileException(string msg, params object[] args) : base(string.Format(msg, args))
        {
        }

    }
}
