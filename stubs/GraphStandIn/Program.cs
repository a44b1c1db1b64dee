// Stand-in for Microsoft Graph and the Azure AD sign-in (see GraphStandInServer.cs and SignIn.cs):
// signs the configured user in for the service, then serves the directory file until Control+C.
// Where the Deployer has not written its machine settings (sign-in mode, proxy) that the service
// reads, the plain copy from bin/ is laid there first, as the Deployer's setup would.
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GraphStandIn
{
    static class Program
    {
        static void Main()
        {
            string prefix = ConfigurationManager.AppSettings["Prefix"];
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DirectoryFile"]);
            JObject data = JObject.Parse(File.ReadAllText(dataFile));

            string settingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "Logs", "TalnelioDeployer.Settings.config");
            if (!File.Exists(settingsFile))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TalnelioDeployer.Settings.config"), settingsFile);
            }

            // The root site's id starts with the tenant's SharePoint host.
            string sharePointHost = "https://" + ((string)data["rootSite"]["id"]).Split(',')[0];
            string token = SignIn.WriteTokenCache(ConfigurationManager.AppSettings["ClientId"], (string)data["organization"]["id"], (string)data["signedInUser"], TimeSpan.FromDays(1), sharePointHost);
            using (var server = new GraphStandInServer(prefix, dataFile, token))
            {
                server.Start();
                Console.WriteLine("Graph stand-in: {0}v1.0 serves {1}; {2} is signed in (token cache {3}). Press Control+C to exit.", prefix, dataFile, data["signedInUser"], SignIn.CacheFilePath);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
