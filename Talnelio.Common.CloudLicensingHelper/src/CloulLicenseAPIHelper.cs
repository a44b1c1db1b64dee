/*
 * Talks to a cloud licensing REST service. It builds a RestSharp client from app settings, logs in
 * to get an authentication cookie, then uses that cookie to fetch a license or to sync license
 * actions. The user name, password and cookie value live in static fields shared by every call,
 * and are also kept in a credential file encrypted with machine-scoped DPAPI and stored as Base64
 * text. The public calls build a fresh client per request, get a cookie jar through
 * RetrieveUserCredentials, and, when the server rejects a call, clear the cached cookie and try
 * once more. Credential file access is serialized by one lock, and license fetches by another.
 */
using RestSharp;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using Talnelio.Common.License;
using Talnelio.Common.SPS2007LicenseService.CloudModels;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Xml;
using System.Configuration;
using System.Collections.Generic;
using System.Xml.Linq;
namespace Talnelio.Common.CloudLicensingHelper
{
    public class CloulLicenseAPIHelper
    {
        /// <summary>
        /// Filled either from the caller's arguments in RetrieveUserCredentials or from the
        /// credential file by RetrieveTempCred, then sent by Login.
        /// </summary>
        private static string UserName = string.Empty;
        private static string passWord = string.Empty;
        /// <summary>
        /// Value of the authentication cookie from the last successful login. Empty means no usable
        /// cookie, which makes RetrieveUserCredentials load the file and log in again; every retry
        /// path clears it before calling again.
        /// </summary>
        private static string cookieValue = string.Empty;
        private static string DefaultServiceCredentialSaveLocation = FileLocationInfo.DefaultServiceCredentialSaveLocation;
        private static string DefaultLicenseLocation = FileLocationInfo.DefaultLicenseLocation;
        private static string DefaultOldLicenseLocation = FileLocationInfo.DefaultOldLicenseLocation;
        /// <summary>
        /// Guards every read and write of the credential file, so a save cannot interleave with a
        /// load.
        /// </summary>
        private static readonly object saveCredential = new object();
        /// <summary>
        /// Held by GetLicenseFromCloud for its whole run, including its retry; the monitor is
        /// reentrant for the same thread, so the recursive call does not deadlock.
        /// </summary>
        private static readonly object userCredentialRetriever = new object();
        private static string CloudLicenseHelper = "CloudLicenseHelper";
        /// <summary>
        /// These are app settings key names, not addresses; GenerateClientInstance picks one of the
        /// two to read the server base URL.
        /// </summary>
        private static string LicenseAPIUri = "LicenseAPIUri";
        private static string API_BASE_URI = "API";
        private static string CloudLicenseKey = "<cloud-license-key>";
        private const string ValidateLicenseEndpoint = "<validate-license-endpoint>";
        private const string GetTokenEndpoint = "<get-token-endpoint>";
        private const string GetLicenseEndpoint = "<get-license-endpoint>";
        private const string CookieName = "<auth-cookie-name>";


        /// <summary>
        /// Reads the license file under the common application data folder and returns the value
        /// attribute of the asset element under each /License/Context/Code node. With several Code
        /// nodes only the last one counts, and a last node without asset gives null. No matching
        /// nodes, a missing file or a malformed file all yield the empty string, the latter two
        /// after logging.
        /// </summary>
        public static string GetLicenseValue()
        {
            XmlDocument xDoc = new XmlDocument();
            string licenseValue = "";
            /*
             *  Load resource file of license
             */
            string licenseLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "SPS2007Upgrade", "license.xml");

            try
            {
                xDoc.Load(licenseLocation);
                if (xDoc != null)
                {
                    foreach (XmlNode item in xDoc.SelectNodes("/License/Context/Code"))
                    {
                        XmlElement xRoot = item.SelectSingleNode("asset") as XmlElement;
                        if (xRoot != null)
                        {
                            licenseValue = xRoot.Attributes["value"].Value;
                        }
                        else
                        {
                            licenseValue = null;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Talnelio.Common.Log.WriteLine(LogLevel.Low, CloudLicenseHelper, "Error getting license value - " + ex.Message.ToString(), ex);
            }
            return licenseValue;
        }

        /// <summary>
        /// Builds a new client for every request. The base URL comes from the LicenseAPIUri setting
        /// when the stored license value equals CloudLicenseKey, and from the API setting
        /// otherwise; a missing key makes the .Value access throw.
        /// </summary>
        private static RestClient GenerateClientInstance()
        {
            string desiredLicense = CloudLicenseKey;
            string uri = (GetLicenseValue() == desiredLicense.ToString()) ? LicenseAPIUri : API_BASE_URI;
            // uri is the name of the setting that holds the server address.
            System.Configuration.AppSettingsSection appSettings = AppSettingHelper.AppSettingsSection();
            RestClient client = new RestClient(appSettings.Settings[uri].Value);

            // Accepts the server certificate only when the platform reports no SSL policy errors
            // at all.
            client.RemoteCertificateValidationCallback = new RemoteCertificateValidationCallback((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);
            client.AddDefaultHeader("Message", LicensingServiceLicenseKey.GenerateLocalKey().ToString());
            // With this off, HTTP and transport failures come back inside the response object,
            // which callers inspect through IsSuccessful and StatusCode.
            client.ThrowOnAnyError = false;

            // Proxy, timeout and TLS settings apply only when LicenseAPIUseProxy is "true" in any
            // letter case; otherwise the client keeps its defaults.
            if (appSettings.Settings["LicenseAPIUseProxy"].Value.ToLower() == "true")
            {
                string proxyaddress = appSettings.Settings["LicenseAPIUri"].Value;
                string proxyuser = appSettings.Settings["LicenseAPIProxyUser"].Value;
                string proxypwd = appSettings.Settings["LicenseAPIProxyPass"].Value;
                WebProxy proxy = new WebProxy(proxyaddress, true);
                // The stored proxy password is decrypted with Utils.DecryptString; if either the
                // user or the password setting is empty, the process's default credentials are
                // used instead.
                if (!string.IsNullOrEmpty(proxyuser) && !string.IsNullOrEmpty(proxypwd))
                {
                    proxy.Credentials = new NetworkCredential(proxyuser, Utils.DecryptString(proxypwd));
                }
                else
                {
                    proxy.UseDefaultCredentials = true;
                }

                int time;
                try
                {
                    // LicenseAPITimeOut is in seconds, so 30 becomes 30000 ms; a missing or
                    // non-numeric value lands in the catch and falls back to 3000 ms.
                    time = (Convert.ToInt32(appSettings.Settings["LicenseAPITimeOut"].Value)) * 1000;
                }
                catch (Exception)
                {
                    time = (3000);
                }

                // ServicePointManager settings are process-wide, so they affect every HTTP
                // connection in the process, not just this client.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                client.Timeout = time;
                client.ReadWriteTimeout = time;

                client.Proxy = proxy;
            }

            return client;

        }

        /// <summary>
        /// Sends the license actions as a JSON PUT to the validate endpoint with the license UID
        /// appended, and returns the parsed body on success. Only a 401 with retry true leads to
        /// one more attempt with the cached cookie cleared. Every thrown error is wrapped by the
        /// catch below, so a failure from the retry arrives wrapped twice.
        /// </summary>
        public static CloudLicenseResponseModel SyncLicenseAndCheckIfLocked(List<CloudLicenseActionDetails> licenseActions, LicensingServiceLicenseKey licence, bool retry)
        {
            IRestResponse<CloudLicenseResponseModel> response = null;

            try
            {
                RestClient client = GenerateClientInstance();

                var cookieJar = new CookieContainer();
                // Without a credential file the request goes out with an empty cookie jar and no
                // login is attempted, so a 401 retry also goes out without a cookie.
                if (File.Exists(DefaultServiceCredentialSaveLocation))
                {
                    string getbaseuri = client.BaseUrl.Host;
                    // Empty user name and password make RetrieveUserCredentials reuse the cached
                    // cookie, or reload the file and log in.
                    cookieJar = RetrieveUserCredentials(string.Empty, string.Empty, getbaseuri);
                }
                RestRequest syncRequest = new RestRequest(ValidateLicenseEndpoint + licence.UID);
                syncRequest.AddHeader("Content-Type", "application/json; charset=utf-8");
                syncRequest.AddJsonBody(licenseActions);

                client.CookieContainer = cookieJar;
                response = client.Put<CloudLicenseResponseModel>(syncRequest);
                if (response.IsSuccessful)
                {
                    return response.Data;
                }
                else
                {
                    // Throws unless this is a 401 and a retry is still allowed.
                    if (!response.StatusCode.Equals(HttpStatusCode.Unauthorized) || !retry)
                    {
                        throw new Exception("Unexpected error occuring while verifying license with cloud, Unexpected server status code " + response.StatusCode.ToString());
                    }

                    //Just incase cookie fails
                    cookieValue = string.Empty;
                    return SyncLicenseAndCheckIfLocked(licenseActions, licence, false);
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Encountered an error while verifying license with server", ex);

            }

        }

        /// <summary>
        /// Returns a cookie jar holding the authentication cookie for baseUri. With empty
        /// credentials it uses the cached cookieValue if set, or else loads the saved credentials
        /// and logs in. With explicit credentials it stores them in the static fields, drops the
        /// cached cookie and logs in. Failures are logged and rethrown.
        /// </summary>
        private static CookieContainer RetrieveUserCredentials(string username, string password, string baseUri)
        {
            try
            {
                CookieContainer cookieJar = new CookieContainer();
                // This is the cached path only when both are empty; one empty and one set counts
                // as explicit credentials.
                if (string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password))
                {
                    if (string.IsNullOrEmpty(cookieValue))
                    {
                        // Execution still falls through to Login below, which on success
                        // overwrites the token loaded here.
                        RetrieveTempCred();
                    }
                    else
                    {
                        AddAuthenticationCookie(baseUri, cookieJar);
                        return cookieJar;
                    }
                }
                else
                {
                    cookieValue = string.Empty;
                    UserName = username;
                    passWord = password;
                }

                Login(true);

                AddAuthenticationCookie(baseUri, cookieJar);
                return cookieJar;

            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, CloudLicenseHelper, "Failed during find license process", ex);
                throw ex;
            }
        }


        /// <summary>
        /// Posts the credentials and a fresh local key to the token endpoint. On success it caches
        /// the first response cookie and saves all three values to the credential file. On failure
        /// with retry true, and a body without cookie-authentication-failed, it tries once more.
        /// Otherwise it throws AuthenticationException carrying the status description for 404, the
        /// transport error message for status 0 (no HTTP status received), or the body for anything
        /// else.
        /// </summary>
        private static bool Login(bool retry = false)
        {
            try
            {
                //Generate Local Key - Temp Security key for checking if request is authrnd.
                int localKey = LicensingServiceLicenseKey.GenerateLocalKey();

                var restRequest = new RestRequest(GetTokenEndpoint);

                restRequest.AddHeader("Content-Type", "application/json; charset=utf-8");

                //Generate the payload. do this within the method for login
                var payload = String.Format("{{ 'username':'{0}', 'password':'{1}', 'initial_challenge': '{2}', 'cookie':'{3}' }}", UserName, passWord, localKey.ToString(), true.ToString());

                restRequest.AddParameter("application/json; charset=utf-8", payload, ParameterType.RequestBody);

                RestClient client = GenerateClientInstance();
                IRestResponse<UserResponseModel> response = client.Post<UserResponseModel>(restRequest);

                if (response.IsSuccessful)
                {
                    cookieValue = response.Cookies[0].Value;

                    if (!String.IsNullOrEmpty(DefaultServiceCredentialSaveLocation))
                    {
                        SaveCredential(UserName, passWord, cookieValue);
                    }
                    return true;
                }

                if (retry && !response.Content.Contains("cookie-authentication-failed"))
                {
                    cookieValue = string.Empty;
                    // Login() defaults retry to false, so this recursion happens at most once.
                    return Login();
                }

                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw new AuthenticationException("Error Encountered while login to the license server " + response.StatusDescription, response.ErrorException);
                }

                if (response.StatusCode == 0)
                {
                    throw new AuthenticationException("Error Encountered while login to the license server " + response.ErrorMessage);
                }
                throw new AuthenticationException("Error Encountered while login to the license server " + response.Content, response.ErrorException);



            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Requires an existing credential file. It loads the user name, password and token from
        /// it, then fetches the license with those credentials, allowing one retry. The fresh local
        /// key, as a decimal string, is the challenge key the server must echo back. Without the
        /// file it throws, asking for a user name and password.
        /// </summary>
        public static CloudLicenseResponseModel GetLicenseFromCloudUsingExistingCredential()
        {

            try
            {
                CloudLicenseResponseModel licenseResponse = null;
                //Generate Local Key - Temp Security key for checking if request is authrnd.
                int localKey = LicensingServiceLicenseKey.GenerateLocalKey();

                string lKey = localKey.ToString();

                if (File.Exists(DefaultServiceCredentialSaveLocation))
                {
                    RetrieveTempCred();
                    licenseResponse = GetLicenseFromCloud(UserName, passWord, lKey, retry: true);
                }
                else
                {
                    throw new Exception("Authentication Required. Please Enter User Name and Password");
                }
                return licenseResponse;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// With non-empty credentials, RetrieveUserCredentials always logs in anew, and the license
        /// is then fetched with the new cookie. The response is returned only if its challenge_key
        /// equals challangeKey exactly; a mismatch deletes the credential file and throws. An
        /// unsuccessful response is logged, the cookie is cleared and the call repeats once with
        /// retry false, after which the body becomes the exception message.
        /// </summary>
        public static CloudLicenseResponseModel GetLicenseFromCloud(string userName, string passWord, string challangeKey, bool retry = false)
        {
            lock (userCredentialRetriever)
            {
                RestRequest getLicenseRequest;
                try
                {
                    RestClient client = GenerateClientInstance();
                    var cookieJar = RetrieveUserCredentials(userName, passWord, client.BaseUrl.Host);

                    getLicenseRequest = new RestRequest(GetLicenseEndpoint);
                    getLicenseRequest.AddHeader("Content-Type", "application/json; charset=utf-8");

                    client.CookieContainer = cookieJar;
                    IRestResponse<CloudLicenseResponseModel> response = client.Get<CloudLicenseResponseModel>(getLicenseRequest);
                    if (response.IsSuccessful)
                    {
                        if (response.Data.challenge_key == challangeKey)
                        {
                            return response.Data;
                        }
                        if (File.Exists(DefaultServiceCredentialSaveLocation))
                        {
                            File.Delete(DefaultServiceCredentialSaveLocation);
                        }

                        throw new Exception("Security Key Spoofing Detected. Throwing request", response.ErrorException);
                    }
                    Log.WriteLine(LogLevel.Low, CloudLicenseHelper, $"Getting license from cloud failed. \n Retrying with new user credential..", new object[] { });

                    if (retry)
                    {
                        cookieValue = string.Empty;
                        // Passing false limits this to one extra attempt; the lock already held by
                        // this thread is simply re-entered.
                        return GetLicenseFromCloud(userName, passWord, challangeKey, false);
                    }

                    throw new Exception(response.Content, response.ErrorException);
                }

                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Builds the cookie from the cached cookieValue for path / on the host passed in; callers
        /// pass client.BaseUrl.Host, so it matches the server the request goes to.
        /// </summary>
        private static void AddAuthenticationCookie(string baseUri, CookieContainer cookieJar)
        {
            cookieJar.Add(new Cookie(CookieName, cookieValue, "/", baseUri));
        }

        #region EncryptionMethods

        /// <summary>
        /// Writes user name, password and token as a small credentials XML document through
        /// WriteCredentialFile, replacing any earlier file. Errors are logged and swallowed, so a
        /// failed save does not fail the login that called it.
        /// </summary>
        private static void SaveCredential(string userName, string password, string token)
        {
            try
            {
                lock (saveCredential)
                {
                    System.Xml.Linq.XDocument xDoc = new System.Xml.Linq.XDocument(
                                   new System.Xml.Linq.XElement("credentials", new System.Xml.Linq.XElement("username", userName), new System.Xml.Linq.XElement("pass", password),
                                       new System.Xml.Linq.XElement("token", token)));
                    string doc = xDoc.ToString();
                    WriteCredentialFile(doc);
                }
                return;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, CloudLicenseHelper, "Error Saving UserName", ex);
                return;
            }
        }

        /// <summary>
        /// Replaces only the token element of the stored credentials and rewrites the file. It does
        /// nothing when no file exists, and logs and swallows any error, such as a missing token
        /// element.
        /// </summary>
        private static void DecryptUserData(string token)
        {
            try
            {
                lock (saveCredential)
                {
                    if (File.Exists(DefaultServiceCredentialSaveLocation))
                    {
                        var decodedString = ReadCredentialFile();
                        var xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(decodedString);
                        xmlDoc.SelectSingleNode("credentials/token").InnerText = token;
                        string doc = xmlDoc.InnerXml.ToString();
                        WriteCredentialFile(doc);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, CloudLicenseHelper, "Error Decrypting user credentials", ex);
                return;
            }
        }

        /// <summary>
        /// Loads token, password and user name from the credential file into the static fields. A
        /// missing file leaves them unchanged. A file that cannot be decoded or parsed is logged
        /// and ignored, and a failure partway can leave the earlier fields already updated.
        /// </summary>
        private static void RetrieveTempCred()
        {

            try
            {
                lock (saveCredential)
                {
                    if (File.Exists(DefaultServiceCredentialSaveLocation))
                    {
                        var decodedString = ReadCredentialFile();
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(decodedString);

                        cookieValue = doc.SelectSingleNode("credentials/token").InnerText;
                        passWord = doc.SelectSingleNode("credentials/pass").InnerText;
                        UserName = doc.SelectSingleNode("credentials/username").InnerText;
                        return;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, CloudLicenseHelper, "Error Loading UserName", ex);
                return;
            }
        }

        private static void WriteCredentialFile(string xml)
        {
            // LocalMachine scope ties the ciphertext to this machine rather than to one user
            // account, so it reads back under any account here but not on another machine. The
            // bytes are Base64-encoded because the file is written as text.
            byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(xml), null, DataProtectionScope.LocalMachine);
            File.WriteAllText(DefaultServiceCredentialSaveLocation, System.Convert.ToBase64String(protectedBytes));
        }

        /// <summary>
        /// Reverses WriteCredentialFile: it Base64-decodes the file text, then unprotects it,
        /// falling back to the decoded bytes as plain UTF-8 when unprotect fails. Text that is not
        /// valid Base64 throws FormatException to the caller.
        /// </summary>
        private static string ReadCredentialFile()
        {
            byte[] storedBytes = System.Convert.FromBase64String(File.ReadAllText(DefaultServiceCredentialSaveLocation));
            byte[] plainBytes;
            try
            {
                plainBytes = ProtectedData.Unprotect(storedBytes, null, DataProtectionScope.LocalMachine);
            }
            catch (CryptographicException)
            {
                // Files written by earlier versions hold the XML without DPAPI protection.
                plainBytes = storedBytes;
            }
            return Encoding.UTF8.GetString(plainBytes, 0, plainBytes.Length);
        }

        #endregion

    }
}
