/*
 * Hands out a WCF channel to the SPO migration API service and keeps one channel in a static
 * cache, so later calls reuse it until it is closed, closing or faulted.
 * InitSPOMigrationApiService builds channels from the named-pipe endpoint in the config file
 * inside a UserImpersonation scope. CloseService leaves the cached channel open unless forced. The
 * public calls wrap both with one retry that first drops the cache.
 * GetSPOMigrationApiServiceMachineName reads the host of a separate NetTcp endpoint entry, which
 * TestConnectivity uses only in its log and error text. The cache fields are static and unlocked,
 * so every caller in the process shares them.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using Talnelio.Common.SPS2007SPOMigrationApiService;

namespace Talnelio.Common
{
    public class SPOMigrationApiServiceClient
    {
        private const string LogName = "SPOMigrationApiService";

        /// <summary>
        /// When true, Init stores each new channel in the cache and a non-forced CloseService keeps
        /// the cached one open; nothing in this class sets it to false.
        /// </summary>
        private static bool _useMigrationApiServiceProxyCache = true;
        /// <summary>
        /// Shared by every caller; setting it to null, as the retry paths do, makes the next Init
        /// build a new channel.
        /// </summary>
        internal static ISPOMigrationApiService _migrationApiServiceProxyCache;

        internal static ISPOMigrationApiService InitSPOMigrationApiService()
        {
            ISPOMigrationApiService spoMigrationApiServiceProxy;
            //check cache
            if (_useMigrationApiServiceProxyCache &&
                _migrationApiServiceProxyCache != null &&
                _migrationApiServiceProxyCache as ICommunicationObject != null)
            {
                var ic = (ICommunicationObject)_migrationApiServiceProxyCache;
                // A channel in Created, Opening or Opened state is reused as is; a closed, closing
                // or faulted one falls through and is replaced.
                if (ic.State != CommunicationState.Closed &&
                    ic.State != CommunicationState.Closing &&
                    ic.State != CommunicationState.Faulted)
                    return _migrationApiServiceProxyCache;
            }

            // The factory and channel are built while impersonating, and the logged identity shows
            // which account that is.
            using (new UserImpersonation())
            {
                Log.WriteLine(LogLevel.Verbose, LogName,
                    "Init SPO Migration Api service. Current User Identity '{0}'", WindowsIdentity.GetCurrent().Name);

                // Binding and address come from the client endpoint with this name in the config
                // file; Init never uses the NetTcp entry.
                var reFactory = new ChannelFactory<ISPOMigrationApiService>("NamedPipe_SPOMigrationApiService");
                var spoMigrationApiServiceEndPointAddress = reFactory.Endpoint.Address;
                try
                {
                    // A failed or slow open is only logged, and CreateChannel below is still
                    // called with the configured address.
                    reFactory.Open(new TimeSpan(0, 0, 5));
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Warning, LogName, "Failed open Service endpoint with 5 sec timeout", ex);
                }
                spoMigrationApiServiceProxy = reFactory.CreateChannel(spoMigrationApiServiceEndPointAddress);

                Log.WriteLine(LogLevel.Verbose, LogName,
                    "SPOMigrationApiService handler was initialized based on config file to '{0}'",
                    spoMigrationApiServiceEndPointAddress.Uri.ToString());
            }

            // The new channel replaces whatever the cache held, which at this point was null or
            // closed, closing or faulted.
            if (_useMigrationApiServiceProxyCache)
                _migrationApiServiceProxyCache = spoMigrationApiServiceProxy;

            return spoMigrationApiServiceProxy;
        }

        /// <summary>
        /// A non-forced close leaves the cached proxy open for reuse, so callers can pair every
        /// Init with CloseService without tearing down the shared channel.
        /// </summary>
        public static void CloseService(ISPOMigrationApiService ispoMigrationApiService)
        {
            CloseService(ispoMigrationApiService, false);
        }

        internal static void CloseService(ISPOMigrationApiService ispoMigrationApiService, bool forceClosing)
        {
            try
            {
                // Example: Init returns the cached proxy P and the caller then calls
                // CloseService(P); P equals the cache, so this returns and P stays open.
                if (!forceClosing && _useMigrationApiServiceProxyCache &&
                    ispoMigrationApiService == _migrationApiServiceProxyCache)
                    return;

                Log.WriteLine(LogName, "Closing service.");
                // Only channels that are not already closed or closing are closed; Close on a
                // faulted channel throws CommunicationObjectFaultedException, which the catch
                // turns into Abort.
                if (ispoMigrationApiService != null &&
                    ispoMigrationApiService as ICommunicationObject != null &&
                    ((ICommunicationObject)ispoMigrationApiService).State != CommunicationState.Closed &&
                    ((ICommunicationObject)ispoMigrationApiService).State != CommunicationState.Closing
                )
                {
                    (ispoMigrationApiService as ICommunicationObject).Close();
                    ispoMigrationApiService = null;
                    // Closing any proxy, cached or not, clears the cache, so the next Init creates
                    // a new channel.
                    _migrationApiServiceProxyCache = null;
                }

                Log.WriteLine(LogName, "Service closed.");
            }
            catch (Exception x)
            {
                try
                {
                    // Only a faulted-channel exception leads to Abort; if Abort itself throws, the
                    // original exception is logged instead.
                    if ((x as CommunicationObjectFaultedException) != null)
                    {
                        Log.WriteLine("SPOMigrationService", "Aborting the service");
                        ((ICommunicationObject)ispoMigrationApiService).Abort();
                    }
                }
                catch
                {
                    if (ispoMigrationApiService != null)
                    {
                        Log.WriteLine(LogName, "Problem closing service", x);
                    }
                }
                // After any close failure the cache is dropped, so Init will not hand out this
                // channel again.
                ispoMigrationApiService = null;
                _migrationApiServiceProxyCache = null;
            }
        }

        private static bool IsTargetMachineLocal(ChannelFactory<ISPOMigrationApiService> reFactory)
        {
            var host = reFactory.Endpoint.Address.Uri.Host;
            if (String.Compare(host, "localhost", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase) == 0 ||
                IsLocalIpAddress(host)
                )
                return true;

            return false;
        }

        private static bool IsLocalIpAddress(string host)
        {
            try
            {
                // get host IP addresses
                var hostIPs = System.Net.Dns.GetHostAddresses(host);
                // get local IP addresses
                var localIPs = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());

                // test if any host IP equals to any local IP or to localhost
                foreach (var hostIP in hostIPs)
                {
                    // is localhost
                    if (System.Net.IPAddress.IsLoopback(hostIP)) return true;
                    // is local address
                    foreach (var localIP in localIPs)
                    {
                        if (hostIP.Equals(localIP)) return true;
                    }
                }
            }
            catch { }

            return false;
        }

        public static string GetSPOMigrationApiServiceMachineName()
        {
            try
            {
                // Reads the NetTcp_SPOMigrationApiService entry, not the named-pipe one Init uses;
                // the factory is needed only for its configured address and is closed at once.
                var reFactory = new ChannelFactory<ISPOMigrationApiService>("NetTcp_SPOMigrationApiService");
                var uri = reFactory.Endpoint.Address.Uri;
                var hostName = uri.Host;
                reFactory.Close();
                // A host of "localhost", in any case, becomes this machine's name; any other host
                // is returned as written.
                if (String.Compare(hostName, "localhost", true) == 0)
                    hostName = Environment.MachineName;
                return hostName;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName,
                    "Failed to retrieve the SPO Migration Api Service configuration from config file.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Success only means InitSPOMigrationApiService returned a channel, cached or new; no
        /// service operation is invoked here.
        /// </summary>
        public static bool TestConnectivity(bool retryOnFail)
        {
            var jobHostName = string.Empty;
            try
            {
                jobHostName = GetSPOMigrationApiServiceMachineName();
                Log.WriteLine(LogLevel.Warning, LogName,
                    "Testing connectivity to the SPO Migration Api Service on host '{0}'. Current user identity: '{1}'",
                    jobHostName, WindowsIdentity.GetCurrent().Name);

                InitSPOMigrationApiService();
                return true;
            }
            catch (CommunicationException ex)
            {
                // With retryOnFail, a CommunicationException gets one more try on a fresh channel;
                // the recursive call passes false, so a second failure is wrapped in
                // TalnelioException.
                if (!retryOnFail)
                {
                    var innerMessage = string.Format(
                        "Test connectivity failed to SPO Migration Api Service on host '{0}'. ", jobHostName);
                    Log.WriteLine(LogLevel.Warning, LogName, innerMessage, ex);

                    innerMessage += ex.Message;
                    throw new TalnelioException(innerMessage, ex);
                }
                else
                {
                    _migrationApiServiceProxyCache = null; //make sure we aint using previous cached proxy
                    return TestConnectivity(false);
                }
            }
            catch (Exception ex)
            {
                // Any other exception, such as a config error from
                // GetSPOMigrationApiServiceMachineName, is wrapped at once without a retry;
                // jobHostName stays empty if that lookup failed.
                var innerMessage = string.Format(
                    "Test connectivity to SPO Migration Api Service failed on host '{0}'. ", jobHostName);
                Log.WriteLine(LogLevel.Warning, LogName, innerMessage, ex);

                innerMessage += ex.Message;
                throw new TalnelioException(innerMessage, ex);
            }
        }

        /// <summary>
        /// Any failure gets exactly one second attempt on a new channel; the second failure is
        /// wrapped in TalnelioException.
        /// </summary>
        public static bool IsMigrationJobEndedByProject(String project, bool retry = true)
        {
            ISPOMigrationApiService spoMigrationApiService = null;
            try
            {
                // Init may return the cached channel; the non-forced CloseService in finally then
                // leaves it open for the next call.
                spoMigrationApiService = InitSPOMigrationApiService();
                return spoMigrationApiService.IsMigrationJobEndedByProject(project);
            }
            catch (Exception e)
            {
                if (!retry)
                {
                    Log.WriteLine(LogLevel.Warning, LogName,
                        "Failed to get migration job status by project  from SPOMigration database.", e);
                    throw new TalnelioException("Failed to get migration job status by project " +
                                               " from SPOMigration database.",
                                               "", e);
                }
                else
                {
                    _migrationApiServiceProxyCache = null; //make sure we aint using previous cached proxy
                    return IsMigrationJobEndedByProject(project, false);
                }
            }
            finally
            {
                // After a retry, this outer finally runs once the recursive call has returned, so
                // it closes or aborts the first proxy, which by then is no longer the cached one.
                if (spoMigrationApiService != null)
                    CloseService(spoMigrationApiService);
            }
        }
    }
}
