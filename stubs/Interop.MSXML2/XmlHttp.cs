// Stand-in for MSXML 6.0's XMLHTTP (COM interop, namespace MSXML2), over HttpWebRequest: open takes
// any verb (WebDAV's PROPFIND, SEARCH, INVOKE, ...), send posts a DOM document, text or nothing and waits
// for the answer (synchronous requests only); status, responseBody and responseStream read it. An HTTP
// error status is answered as a status, as XMLHTTP does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace MSXML2
{
    public class XMLHTTP60Class
    {
        private string _method;
        private string _url;
        private ICredentials _credentials;
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private byte[] _response = new byte[0];

        public int status { get; private set; }

        public object responseBody { get { return _response; } }

        public object responseStream { get { return new MemoryStream(_response); } }

        public string responseText { get { return Encoding.UTF8.GetString(_response); } }

        public void open(string bstrMethod, string bstrUrl, object varAsync, object bstrUser, object bstrPassword)
        {
            _method = bstrMethod;
            _url = bstrUrl;
            _headers.Clear();
            string user = bstrUser as string;
            _credentials = string.IsNullOrEmpty(user) ? null : new NetworkCredential(user, bstrPassword as string ?? "");
        }

        public void setRequestHeader(string bstrHeader, string bstrValue)
        {
            _headers.Add(new KeyValuePair<string, string>(bstrHeader, bstrValue));
        }

        public void send(object varBody)
        {
            var request = (HttpWebRequest)WebRequest.Create(_url);
            request.Method = _method;
            request.Credentials = _credentials;
            request.PreAuthenticate = _credentials != null;
            foreach (var header in _headers)
            {
                switch (header.Key.ToLowerInvariant())
                {
                    case "content-type": request.ContentType = header.Value; break;
                    case "connection": request.KeepAlive = header.Value.Equals("Keep-Alive", StringComparison.OrdinalIgnoreCase); break;
                    case "range":
                        string[] range = header.Value.Split('=', '-');
                        request.AddRange(range[0], long.Parse(range[1]), long.Parse(range[2]));
                        break;
                    default: request.Headers.Set(header.Key, header.Value); break;
                }
            }

            string body = varBody is DOMDocument60Class ? ((DOMDocument60Class)varBody).xml : varBody as string;
            if (!string.IsNullOrEmpty(body))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var content = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(content);
                status = (int)response.StatusCode;
                _response = content.ToArray();
            }
        }
    }
}
