// Stand-in for Google's sign-in (accounts.google.com's authorization page and oauth2.googleapis.com's token
// address), on this machine, for an installed application's sign-in (Google.Apis.Auth's authorization code flow):
//   GET  <url>o/oauth2/v2/auth?redirect_uri=…&state=…   signs the account in at once (there is no page to agree
//                                                        on) and sends the browser back to redirect_uri with a code
//                                                        (or error=access_denied when no account is set)
//   POST <url>token   grant_type=authorization_code (a code given above) or refresh_token: a bearer token
// The tokens are random; the API stand-ins don't check them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace GoogleStandIn
{
    public class SignInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string> _account;
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _refreshTokens = new Dictionary<string, string>();

        /// <summary>Listens on url (http://localhost:port/); account gives the account that signs in (null: none).</summary>
        public SignInServer(string url, Func<string> account)
        {
            _listener.Prefixes.Add(url.TrimEnd('/') + "/");
            _account = account;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "Google sign-in stand-in" }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Write(context.Response, 500, new JObject { ["error"] = "server_error", ["error_description"] = ex.Message });
                }
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            lock (_codes)
            {
                if (request.HttpMethod == "GET" && path.EndsWith("/o/oauth2/v2/auth"))
                {
                    string account = _account();
                    var back = new UriBuilder(request.QueryString["redirect_uri"]);
                    string code = Guid.NewGuid().ToString("N");
                    if (!string.IsNullOrEmpty(account))
                        _codes[code] = account;
                    back.Query = (string.IsNullOrEmpty(account) ? "error=access_denied" : "code=" + code) + "&state=" + Uri.EscapeDataString(request.QueryString["state"] ?? "");
                    response.Redirect(back.Uri.AbsoluteUri);
                    response.Close();
                    return;
                }

                var form = request.HttpMethod == "POST" ? HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()) : new System.Collections.Specialized.NameValueCollection();
                if (path.EndsWith("/token"))
                {
                    string grant = form["grant_type"], account = null;
                    string key = grant == "authorization_code" ? form["code"] : form["refresh_token"];
                    var issued = grant == "authorization_code" ? _codes : grant == "refresh_token" ? _refreshTokens : null;
                    if (issued == null || key == null || !issued.TryGetValue(key, out account))
                    {
                        Write(response, 400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "Unknown or used " + grant });
                        return;
                    }

                    var token = new JObject { ["access_token"] = Guid.NewGuid().ToString("N"), ["token_type"] = "Bearer", ["expires_in"] = 3600, ["scope"] = form["scope"] ?? "" };
                    if (grant == "authorization_code")
                    {
                        // A code is good for one token, which comes with a refresh token.
                        _codes.Remove(key);
                        string refresh = Guid.NewGuid().ToString("N");
                        _refreshTokens[refresh] = account;
                        token["refresh_token"] = refresh;
                    }

                    Write(response, 200, token);
                    return;
                }
            }

            Write(response, 404, new JObject { ["error"] = "not_found" });
        }

        private static void Write(HttpListenerResponse response, int status, JObject json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json.ToString());
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }
    }
}
