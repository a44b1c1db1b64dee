/*
 * Supplies sign-in cookies, from the held CookieContainer while the named cookie is valid, and
 * otherwise by opening a browser through Selenium. It waits up to 300 seconds for the user to sign
 * in, then copies the browser's cookies into the container and saves them when caching is on. The
 * browser comes from the WebAuthBrowser app setting, checked against browsers listed under the
 * registry's StartMenuInternet key, which are read once per process. Edge and Chrome drivers are
 * refreshed in the current directory when the browser version changes. LoadCookies must run first
 * for the cache to be used.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using Microsoft.Win32;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Edge;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.IE;
using OpenQA.Selenium.Support.UI;
using Talnelio.Common;
using Talnelio.Common.Contracts;
using Talnelio.Common.ExecutionReport;
using Talnelio.DE2.Forms;

namespace Talnelio.DE2.Models
{
    internal class SeleniumAuthenticator : ICookieAuthenticator
    {
        private static string LogName = "SeleniumAuthenticator";

        /// <summary>
        /// The registry is enumerated only on first use. ToArray runs the iterator once, so every
        /// later lookup shares the same array, and Lazy's default mode lets only one thread build
        /// it.
        /// </summary>
        private static readonly Lazy<Browser[]> InstalledBrowsers =
            new Lazy<Browser[]>(() => GetBrowsers()
            .ToArray());

        /// <summary>
        /// Each subkey is one browser. Its default value is the display name, shell\open\command
        /// holds the executable path, DefaultIcon holds the icon path, and the version comes from
        /// the executable's file version. The WOW6432Node key is tried before the native one. Any
        /// failure skips just that browser; for example, a missing command key makes openCommand
        /// null, and the resulting exception is logged before the loop continues.
        /// </summary>
        public static IEnumerable<Browser> GetBrowsers()
        {
            RegistryKey browserKeys;
            string[] subKeyNames;
            try
            {
                browserKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet");
                if (browserKeys == null)
                    browserKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");

                if (browserKeys == null)
                {
                    Log.DebugWrite(LogName, "Could not open registry");
                    yield break;
                }

                subKeyNames = browserKeys.GetSubKeyNames();
                if (subKeyNames == null)
                {
                    Log.DebugWrite(LogName, "No sub keys found");
                    yield break;
                }
            }
            catch (Exception ex)
            {
                Log.DebugWrite(LogName, ex, $"Failed to read regex");
                yield break;
            }

            foreach (var browserKeyName in subKeyNames)
            {
                var browser = new Browser();
                try
                {
                    var subKey = browserKeys.OpenSubKey(browserKeyName);
                    if (subKey == null) continue;
                    browser.Name = (string)subKey.GetValue(null);

                    var openCommand = subKey.OpenSubKey(@"shell\open\command");
                    browser.Path = StripQuotes(openCommand.GetValue(null).ToString());

                    var defaultIcon = subKey.OpenSubKey("DefaultIcon");
                    browser.IconPath = StripQuotes(defaultIcon.GetValue(null).ToString());

                    if (browser.Path != null)
                        browser.Version =
                            FileVersionInfo.GetVersionInfo(browser.Path)
                                .FileVersion;
                        else
                        browser.Version = "unknown";
                }
                catch (Exception ex)
                {
                    Log.DebugWrite(LogName, ex, $"Failed to read value from regex");
                    continue;
                }

                yield return browser;
            }
        }

        /// <summary>
        /// Removes one pair of enclosing double quotes, so a quoted C:\b\x.exe comes back bare. A
        /// value quoted on one end only is returned unchanged, and null or empty gives an empty
        /// string.
        /// </summary>
        private static string StripQuotes(string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;

            if (s.EndsWith("\"") && s.StartsWith("\""))
                return s.Substring(1, s.Length - 2);

            return s;
        }

        /// <summary>
        /// Called before any browser opens. Returning false cancels sign-in, and the request
        /// methods then return null; when Prompt is unset, the browser opens without asking.
        /// </summary>
        public Talnelio.Common.Func<bool> Prompt { get; set; }

        public bool UseCache { get; set; }

        public string CacheLocation { get; set; } = string.Empty;

        public CookieContainer Container { get; set; } = new CookieContainer();

        /// <summary>
        /// With caching on, the container is replaced by the file's contents, or by an empty
        /// container when the file is missing or unreadable. With caching off, any cookies held are
        /// dropped.
        /// </summary>
        public void LoadCookies()
        {
            if (UseCache)
                Container = CookieContainerHelpers.ReadCookiesFromDisk(CacheLocation);
            else
                Container = new CookieContainer();
        }

        public void SaveCookies()
        {
            if (UseCache)
                CookieContainerHelpers.WriteCookiesToDisk(CacheLocation, Container);
        }

        public void ClearCookies()
        {
            if (UseCache && File.Exists(CacheLocation))
                File.Delete(CacheLocation);

            Container = new CookieContainer();
        }

        /// <summary>
        /// Returns the cookies held for the uri when the named one exists and has not expired.
        /// Otherwise, after Prompt, it opens the browser at the uri and polls GetCookiesWithName,
        /// and WebDriverWait throws WebDriverTimeoutException after 300 seconds. The using block
        /// closes the browser once the result has been read from Container.
        /// </summary>
        public CookieCollection GetAuthenticatedCookies(Uri uri, string cookieName)
        {
            var validCookies = GetValidCookies(uri, cookieName);
            if (validCookies != null)
                return validCookies;

            if (Prompt != null)
                if (!Prompt()) return null;

            using (var driver = GetDefaultDriver())
            {
                driver.Navigate().GoToUrl(uri);
                var wait = new WebDriverWait(driver, TimeSpan.FromSeconds(300));
                var isAuthenticated = wait.Until(d => GetCookiesWithName(d, cookieName));

                if (!isAuthenticated) return null;

                SaveCookies();
                return Container.GetCookies(uri);
            }
        }

        /// <summary>
        /// Each pair is a site URI and the cookie name that proves sign-in there. If every site
        /// already has a valid cookie, the container is returned untouched. Otherwise one browser
        /// session visits, in order, each site whose named cookie is absent and waits for it. A
        /// site that never yields its cookie ends the whole call with an exception.
        /// </summary>
        public CookieContainer GetAuthenticatedCookieContainer(IExecutionReport report,
            IEnumerable<KeyValuePair<Uri, string>> pairs)
        {
            var keyValuePairs = pairs.ToArray();
            if (keyValuePairs.Any(x => GetValidCookies(x.Key, x.Value) == null))
            {
                if (Prompt != null)
                    if (!Prompt()) return null;

                report?.ERDebug("Valid cookie not found, opening web browser for site collection authentication..");

                using (var driver = this.GetDefaultDriver())
                {
                    var n = driver.Navigate();
                    var wait = new WebDriverWait(driver, TimeSpan.FromSeconds(300));
                    foreach (var pair in keyValuePairs)
                    {
                        var cookies = Container.GetCookies(pair.Key);
                        if (cookies[pair.Value] == null)
                        {
                            n.GoToUrl(pair.Key);

                            var isAuthenticated = wait.Until(d => GetCookiesWithName(d, pair.Value));
                            if (!isAuthenticated)
                                throw new AuthenticationException("Failed to authenticate");
                        }
                    }
                    // When no cache path was set, one is derived from the first site's URL before
                    // saving, so the path depends on pair order.
                    if(string.IsNullOrEmpty(CacheLocation))
                    {
                        var url = keyValuePairs.First().Key.ToString();
                        CacheLocation = Utils.GetTalnelioSiteCookie(url);
                    }
                    SaveCookies();
                }
            }
            return Container;
        }

        /// <summary>
        /// Returns the whole collection for the uri, not just the named cookie. It returns null
        /// when the named cookie is missing or expired, which callers take as the signal to sign in
        /// again.
        /// </summary>
        private CookieCollection GetValidCookies(Uri uri, string name)
        {
            var result = Container.GetCookies(uri);
            if (result == null)
            {
                return null;
            }

            var cookie = result[name];

            if (cookie == null)
            {
                return null;
            }

            if (cookie.Expired)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Polled repeatedly by WebDriverWait.Until, where false means keep waiting. It returns
        /// false while a dialog is open or before the named cookie exists. Once the cookie exists,
        /// every cookie the browser exposes for the current page is copied into Container with path
        /// "/", and cookies without an expiry get one two days from now. An alert met while reading
        /// is logged and treated as not ready yet, while other WebDriver errors are rethrown.
        /// </summary>
        private bool GetCookiesWithName(IWebDriver driver, string name)
        {
            try
            {
                // Wait until the dialog is not present
                if (IsDialogPresent(driver))
                {
                    return false;
                }

                var url = driver.Url;
                var webDriverOptions = driver.Manage();

                if (webDriverOptions.Cookies.GetCookieNamed(name) == null)
                    return false;

                foreach (var cookie in webDriverOptions.Cookies.AllCookies)
                {
                    var c = new System.Net.Cookie(cookie.Name, cookie.Value, "/", cookie.Domain);
                    c.Expires = cookie.Expiry ?? DateTime.Now.AddDays(2);
                    Container.Add(c);
                }
                
                return true;
            }
            catch (UnhandledAlertException ex)
            {
                Log.DebugWrite("SeleniumAuth", ex, $"Failed to get cookies");
                return false;
            }
            catch (NoSuchWindowException)
            {
                throw;
            }
            catch (WebDriverException)
            {
                throw;
            }
        }
        /// <summary>
        /// Reading Title throws UnhandledAlertException while an alert is open, so the read serves
        /// only as a probe.
        /// </summary>
        private static bool IsDialogPresent(IWebDriver driver)
        {
            try
            {
                var title = driver.Title;
                return false;
            }
            catch (UnhandledAlertException)
            {
                return true;
            }
        }

        /// <summary>
        /// The setting is lower-cased and checked, then upper-cased to match the labels. For
        /// example, "Chrome" becomes "chrome" when a registered name matches it, and "CHROME"
        /// selects GetChromeDriver. A setting such as "fire" passes the pattern check but matches
        /// no label, so it falls to the Firefox default, as does an empty result.
        /// </summary>
        private IWebDriver GetDefaultDriver()
        {

            var webDriver = ConfigurationManager.AppSettings["WebAuthBrowser"];
            var driverName = CheckGivenBrowserIsInstalled(webDriver?.ToLower());

            switch (driverName?.ToUpper())
            {
                case "EDGE":
                    return GetMsEdgeDriver();

                case "CHROME":
                    return GetChromeDriver();

                case "FIREFOX":
                    return GetFirefoxDriver();

                case "INTERNET EXPLORER":
                    return GetInternetExplorerDriver();

                default:
                    return GetFirefoxDriver();
            }
        }

        /// <summary>
        /// A given name is kept only if some registered browser matches it. Otherwise the first one
        /// installed among edge, chrome, firefox and internet explorer is chosen, or an empty
        /// string when none is. With no registered browsers every check answers true, so the result
        /// is the given name or "edge".
        /// </summary>
        private static string CheckGivenBrowserIsInstalled(string browserName)
        {
            browserName = browserName?.ToLower();
            switch (!string.IsNullOrEmpty(browserName) && IsBrowserInstalled(browserName))
            {
                case true:
                    return browserName;
            }
            if (IsBrowserInstalled("edge"))
            {
                return "edge";
            }

            if (IsBrowserInstalled("chrome"))
            {
                return "chrome";
            }

            if (IsBrowserInstalled("firefox"))
            {
                return "firefox";

            }

            if (IsBrowserInstalled("internet explorer"))
            {
                return "internet explorer";
            }

            return "";

        }



        /// <summary>
        /// Compares the file version of msedgedriver.exe in the current directory with the
        /// registered Edge version. When they differ or the driver is absent, it downloads the zip
        /// for exactly that version in a modal form, extracts it and removes the zip and
        /// Driver_Notes. It returns the Edge executable path either way. Any failure, including no
        /// Edge entry, is rethrown wrapped.
        /// </summary>
        public static string EnsureLatestMsEdgeDriveIsInstalled()
        {
            string path;
            try
            {
                var fileVersion = string.Empty;
                if (File.Exists("msedgedriver.exe"))
                {
                    var msDriverPath =
                            FileVersionInfo.GetVersionInfo("msedgedriver.exe");
                    fileVersion =
                        msDriverPath
                            .FileVersion;
                }

                var edge = InstalledBrowsers.Value
                .FirstOrDefault(b => System.Text.RegularExpressions.Regex.IsMatch(b.Name, "edge", System.Text.RegularExpressions.RegexOptions.IgnoreCase));

                var edgeVersion = edge.Version;
                path = edge.Path;
                if (edgeVersion.Equals(fileVersion))
                {
                    return path;
                }
                var urlDownload = "https://msedgedriver.azureedge.net/" + edgeVersion + "/edgedriver_win32.zip";
                var fileName = "edgedriver_win32.zip";

                var edgeDownloader = new TalnelioDownloaderForm(urlDownload, fileName);
                edgeDownloader.ShowDialog();

                // The old driver is deleted first because ZipFile.ExtractToDirectory throws when a
                // file it would write already exists.
                if (File.Exists("msedgedriver.exe")) File.Delete("msedgedriver.exe");

                ZipFile.ExtractToDirectory(fileName, Directory.GetCurrentDirectory());
                if (File.Exists(fileName)) File.Delete(fileName);
                if (Directory.Exists("Driver_Notes")) Directory.Delete("Driver_Notes", true);

                return path;
            }
            catch (Exception e)
            {
                throw new Exception("The Edge driver for your browser could not be downloaded", e);
            }
        }

        /// <summary>
        /// Falls back to Chrome when Edge is not registered. The Edge path becomes BinaryLocation,
        /// and unhandled prompts are ignored, so an open dialog shows up as
        /// UnhandledAlertException, which GetCookiesWithName treats as still waiting.
        /// </summary>
        private IWebDriver GetMsEdgeDriver()
        {
            if (!IsBrowserInstalled("edge"))
            {
                return GetChromeDriver();
            }
            var path = EnsureLatestMsEdgeDriveIsInstalled();
            var msDriverService = EdgeDriverService.CreateDefaultService();
            msDriverService.HideCommandPromptWindow = true;
            EdgeOptions options = new EdgeOptions()
            {
                BinaryLocation = path,
                AcceptInsecureCertificates = true,
                UnhandledPromptBehavior = UnhandledPromptBehavior.Ignore
            };

            return new EdgeDriver(msDriverService, options);
        }

        private IWebDriver GetFirefoxDriver()
        {
            if (!IsBrowserInstalled("firefox"))
            {
                return GetChromeDriver();
            }
            var options = new FirefoxOptions()
            {
                AcceptInsecureCertificates = true,
                UnhandledPromptBehavior = UnhandledPromptBehavior.Ignore
            };


            var firefoxService = FirefoxDriverService.CreateDefaultService();
            firefoxService.HideCommandPromptWindow = true;
            return new FirefoxDriver(firefoxService,
                options);
        }

        /// <summary>
        /// Falls back to Internet Explorer when Chrome is not registered, and refreshes
        /// chromedriver before starting. The options drop the enable-automation switch and the
        /// automation extension and disable info bars, so the window opens without the automation
        /// notice.
        /// </summary>
        private IWebDriver GetChromeDriver()
        {
            if (!IsBrowserInstalled("chrome"))
            {
                return GetInternetExplorerDriver();
            }
            EnsureLatestChromeDriveIsInstalled();

            var chromeService = ChromeDriverService.CreateDefaultService();
            chromeService.HideCommandPromptWindow = true;
            var options = new ChromeOptions();
            options.AddArguments("disable-infobars");
            options.AddExcludedArgument("enable-automation");
            options.AddAdditionalChromeOption("useAutomationExtension", false);
            return new ChromeDriver(chromeService, options);
        }

        /// <summary>
        /// The end of the fallback chain, started without any check. Protected Mode and zoom
        /// settings are ignored so the driver can start without them being adjusted.
        /// </summary>
        private IWebDriver GetInternetExplorerDriver()
        {
            var options = new InternetExplorerOptions()
            {
                IntroduceInstabilityByIgnoringProtectedModeSettings = true,
                IgnoreZoomLevel = true
            };
            var ieService = InternetExplorerDriverService.CreateDefaultService();
            ieService.HideCommandPromptWindow = true;
            return new InternetExplorerDriver(ieService, options);
        }
        /// <summary>
        /// The key is used as a case-insensitive regular expression against registered names, so
        /// "edge" matches any name containing it. With no registered browsers, or on any error, it
        /// answers true.
        /// </summary>
        private static bool IsBrowserInstalled(string key)
        {
            try
            {
                Log.DebugWrite(LogName, "Checking if browser is installed or not. {0}", key);

                if (InstalledBrowsers.Value.Length == 0)
                {
                    return true;
                }

                return InstalledBrowsers.Value.Any(x => System.Text.RegularExpressions.Regex.IsMatch(x.Name, key, System.Text.RegularExpressions.RegexOptions.IgnoreCase));
            }
            catch (Exception ex)
            {
                Log.DebugWrite(LogName, ex, $"Failed to check for installed browser. Sending True for browser check");
            }
            return true;
        }
        public static void EnsureLatestChromeDriveIsInstalled()
        {
            try
            {
                var driverVersion = "";
                var downloadLink = "";
                if (File.Exists("chrome-driver.dat"))
                {
                    var driverPath =
                        File.ReadAllText("chrome-driver.dat")
                            .Split(',');

                    driverVersion = driverPath.ElementAtOrDefault(0);
                    downloadLink = driverPath.ElementAtOrDefault(1);
                }

                var chromeVersion = InstalledBrowsers.Value
                .FirstOrDefault(b => System.Text.RegularExpressions.Regex.IsMatch(b.Name, "chrome", System.Text.RegularExpressions.RegexOptions.IgnoreCase)).Version;

                if (chromeVersion.Equals(driverVersion))
                {
                    return;
                }

                var chromeVersions = chromeVersion.Split('.');
                var driverUrl = @"https://chromedriver.storage.googleapis.com/LATEST_RELEASE_" + string.Join(".", chromeVersions.Take(3));
                var webClient = new WebClient();
                var newVersion = webClient.DownloadString(driverUrl);
                if (newVersion.Equals(downloadLink))
                {
                    File.WriteAllText("chrome-driver.dat", string.Join(",", chromeVersion, newVersion));
                    return;
                }

                var urlDownload = $@"https://chromedriver.storage.googleapis.com/" + newVersion + @"/chromedriver_win32.zip";
                var fileName = "chromedriver_win32.zip";

                var chromeDownloader = new TalnelioDownloaderForm(urlDownload, fileName);
                chromeDownloader.ShowDialog();

                if (File.Exists("chromedriver.exe")) File.Delete("chromedriver.exe");

                ZipFile.ExtractToDirectory(fileName, Directory.GetCurrentDirectory());
                if (File.Exists(fileName)) File.Delete(fileName);
                File.WriteAllText("chrome-driver.dat", string.Join(",", chromeVersion, newVersion));
            }
            catch (Exception e)
            {
                throw new Exception("Latest chrome driver for your browser could not be downloaded", e);
            }
        }
    }
}
