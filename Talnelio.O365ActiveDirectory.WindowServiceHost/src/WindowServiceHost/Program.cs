/*
 * Entry point of the Windows service host. It sets up Serilog file logging, then uses a named
 * mutex so that a second concurrent process only logs a message and exits. The process that gets
 * the mutex makes sure the O365 data folder and its proxy config copy exist, then hands control to
 * Topshelf. Topshelf builds O365ADService and calls its Start and Stop, runs it as LocalSystem
 * with automatic start, fetches a token before install and deletes the token cache after
 * uninstall. Topshelf's exit code becomes the process exit code.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Serilog;
using Serilog.Events;
using Topshelf;
using TokenCacheHelper = Talnelio.O365ActiveDirectory.AzureAuthentication.TokenCacheHelper;
using Talnelio.O365ActiveDirectory.AzureAuthentication;

using Talnelio.O365ActiveDirectory.WindowServiceHost;

namespace Talnelio.O365ActiveDirectory.WindowServiceHost
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.AppSettings()
                .WriteTo.File(PathConstants.GetO365LogPath(), shared: true, rollingInterval: RollingInterval.Day)
                .CreateLogger();


            // The static mutex is requested as owned when it is created, so in the first process
            // this zero-timeout wait succeeds at once. While that process holds the name, the wait
            // in any other process fails at once. The mutex is never released here, so it stays
            // held until the process ends.
            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                EnsureO365FolderCreated();
                CreateLicensingDirAndCopyConfigFile();
                var exitCode = HostFactory.Run(x =>
                {

                    x.Service<O365ADService>(s =>
                    {
                        s.ConstructUsing(name => new O365ADService());
                        s.WhenStarted(tc => tc.Start());
                        s.WhenStopped(tc => tc.Stop());
                    });

                    x.RunAsLocalSystem();
                    x.UseSerilog();

                    x.SetDescription("Service to read Users and Groups from Azure Active Directory");
                    x.SetDisplayName("Talnelio O365 Active Directory Service");
                    x.SetServiceName("TalnelioO365ActiveDirectoryService");
                    x.StartAutomatically();
                    x.BeforeInstall(host =>
                     {
                         // Runs during install and waits for the token request to finish.
                         AzureAppAuthentication.GetAuthenticationResult("").GetAwaiter().GetResult();
                     });

                    x.AfterUninstall(() =>
                    {
                        try
                        {
                            // Removing the token cache means a later reinstall starts without old
                            // tokens. A failure is only logged, so the uninstall still completes.
                            if (File.Exists(TokenCacheHelper.CacheFilePath))
                            {
                                File.Delete(TokenCacheHelper.CacheFilePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Failed to delete cache file");
                        }
                    });

                    x.OnException((ex) =>
                    {
                        // Service exceptions are only written to the console here, not to the
                        // Serilog log.
                        Console.Write(ex.Message);
                    });

                });

                // Converts the Topshelf exit code enum to its underlying integer for the process
                // exit code.
                int exitCodeValue = (int)Convert.ChangeType(exitCode, exitCode.GetTypeCode());
                Environment.ExitCode = exitCodeValue;
            }
            else
            {
                Log.Information("Another instance of O365AD service already running.");
            }
        }

        static System.Threading.Mutex mutex = new System.Threading.Mutex(true, "{8F6F0AC4-B9A1-45fd-A8CF-72F04E6BDE8F_O365ADService}");

        /// <summary>
        /// Logs and rethrows, so a failure to create the folder stops startup before Topshelf runs.
        /// </summary>
        private static void EnsureO365FolderCreated()
        {
            try {
                if (!Directory.Exists(PathConstants.GetO356FolderPath()))
                {
                    Directory.CreateDirectory(PathConstants.GetO356FolderPath());
                }
            }
            catch (Exception ex) {
                Log.Error(ex, "Failed to create O365 directory");
                throw;
            }
            
        }
       

        /// <summary>
        /// Copies ProxyConfig.config from the executable's folder into ProgramData\Talnelio\O365
        /// only when no copy exists there, so edits to the copy survive restarts. When the folder
        /// is newly created, an IOException from the copy is only written to the console. In the
        /// other branch, any failure is logged and rethrown.
        /// </summary>
        public static void CreateLicensingDirAndCopyConfigFile()
        {
            try {
                // CodeBase is a URI, so it is turned into a local path to find the install
                // directory.
                string configFilePath = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath), "ProxyConfig.config");

                string targetConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "O365", "ProxyConfig.config");

                if (!Directory.Exists(PathConstants.GetO356FolderPath()))
                {
                    Directory.CreateDirectory(PathConstants.GetO356FolderPath());
                    try
                    {
                        if (!File.Exists(targetConfigFilePath))
                        {
                            File.Copy(configFilePath, targetConfigFilePath, true);
                        }
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
                else
                {
                    if (!File.Exists(targetConfigFilePath))
                    {
                        File.Copy(configFilePath, targetConfigFilePath, true);
                    }
                }
            }
            catch (Exception ex) {
                Log.Error(ex, "Failed to create O365 directory");
                throw;
            }
        }
    }
}
