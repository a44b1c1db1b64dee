/*
 * Keeps one process-wide channel to the O365 Active Directory WCF service and runs caller
 * operations against it with one retry. The static constructor resolves the configured TCP address
 * under user impersonation only to decide whether the service runs on this machine. CreateService
 * then creates the channel, over the named-pipe endpoint when local and over the TCP binding
 * otherwise. ReadFromService passes the shared channel to the caller's delegate and retries once
 * on failure, rebuilding the channel first when it is faulted. Dispose closes or aborts the
 * channel.
 */
using System;
using System.Net;
using System.ServiceModel;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Talnelio.Common;
using System.Security.Principal;
using Talnelio.Common.License;

namespace Talnelio.Common.ServiceClientManager
{
    public class O365ADServiceClient
    {
        #region Ctor
        static O365ADServiceClient()
        {
            using (new UserImpersonation())
            {
                Log.DebugWrite<string>(typeof(O365ADServiceClient).Name, "Init O365AD service. Current User Identity '{0}'", WindowsIdentity.GetCurrent().Name);
                string groupName = WCFHelper.GetConfigurationPath();
                // Use NetTCP binding for AD operations.
                var binding = WCFHelper.GetBinding("NetTcp_O365AD", groupName);
                string uri = WCFHelper.GetAddressConfiguration("Talnelio.O365ActiveDirectory.ServiceAndDataContract.IO365ActiveDirectoryService", groupName);

                ChannelFactory<IO365ActiveDirectoryService> f = new ChannelFactory<IO365ActiveDirectoryService>(binding, uri);
                // The factory is built only to read the host from the configured address. It is
                // closed right after and never creates a channel.
                if (IsTargetMachineLocal(f.Endpoint.Address.Uri.Host))
                {
                    // A static readonly field can be assigned here because this is the static
                    // constructor. The initializer below has already run, since static field
                    // initializers execute before the static constructor body.
                    _isLocal = true;
                    Log.DebugWrite(typeof(O365ADServiceClient).Name, "Using Endpoint: NamedPipe_O365AD");
                }
                else
                    Log.DebugWrite(typeof(O365ADServiceClient).Name, "Using Endpoint: NetTcp_O365AD - " + f.Endpoint.Address.Uri.ToString());

                // Close it, we are not using it.
                f.Close();
                // Must come after the _isLocal assignment, because CreateService picks the
                // endpoint from it.
                _service = CreateService();
            }
        }

        private static IO365ActiveDirectoryService CreateService()
        {
            ChannelFactory<IO365ActiveDirectoryService> f;
            // The factory is not kept, only the channel it creates.
            if (_isLocal)
                f = new ChannelFactory<IO365ActiveDirectoryService>("NamedPipe_O365AD");
            else
            {
                string groupName = WCFHelper.GetConfigurationPath();
                var binding = WCFHelper.GetBinding("NetTcp_O365AD", groupName);
                string uri = WCFHelper.GetAddressConfiguration("Talnelio.O365ActiveDirectory.ServiceAndDataContract.IO365ActiveDirectoryService", groupName);
                f = new ChannelFactory<IO365ActiveDirectoryService>(binding, uri);
            }
            return f.CreateChannel();
        }
        #endregion Ctor

        static readonly bool _isLocal = false;

        static IO365ActiveDirectoryService _service;

        static private bool IsTargetMachineLocal(string host)
        {
            // Local means "localhost", this machine's name (both compared ignoring case), or a
            // host that resolves to a loopback or local address.
            if (string.Compare(host, "localhost", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase) == 0 || IsLocalIpAddress(host))
                return true;
            return false;
        }

        private static bool IsLocalIpAddress(string host)
        {
            try
            { // get host IP addresses
                // Any DNS failure lands in the empty catch and counts as not local, so the TCP
                // endpoint is used.
                IPAddress[] hostIPs = Dns.GetHostAddresses(host);
                // get local IP addresses
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // iterate through the host addresses
                foreach (IPAddress hostIP in hostIPs)
                {
                    // check if IP is loopback
                    if (IPAddress.IsLoopback(hostIP))
                        return true;
                    // iterate through local addresses
                    foreach (IPAddress localIP in localIPs)
                        // check if the host address matches the local ip address
                        if (hostIP.Equals(localIP))
                            return true;
                }
            }
            catch { }
            return false;
        }

        #region Public Methods
        public static void Dispose()
        {
            // A channel that is not a communication object is left alone. _service itself is not
            // reset here, so a caller that disposes must replace it.
            var service = _service as ICommunicationObject;
            if (service == null)
                return;

            try
            {
                if (service.State == CommunicationState.Closed || service.State == CommunicationState.Closing)
                    return;
                service.Close();
            }
            catch (CommunicationObjectFaultedException ex)
            {
                // A faulted channel cannot close gracefully and is aborted; errors from that abort
                // are only logged.
                Log.DebugWrite(typeof(O365ADServiceClient).Name, ex, "Service in faulted state aborting service");
                try
                {
                    service.Abort();
                }
                catch (Exception e)
                {
                    Log.DebugWrite(typeof(O365ADServiceClient).Name, e, "Problem aborting service");
                }
            }
            catch (Exception e)
            {
                Log.DebugWrite(typeof(O365ADServiceClient).Name, e, "Problem closing service");
            }
        }
        #endregion Public Methods

        /// <summary>
        /// This method will try the 1 operation with failover and auto reconnect
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Body"></param>
        public static T ReadFromService<T>(Func<IO365ActiveDirectoryService, T> Body, bool retry = true)
        {
            try
            {
                // Every call shares the same static channel.
                return Body(_service);
            }
            catch (CommunicationObjectFaultedException ex)
            {
                // A faulted channel is always rebuilt, even on the last attempt, so the next
                // caller starts fresh. With retry false the original exception is then rethrown.
                Log.DebugWrite(typeof(O365ADServiceClient).Name, ex, "In faulty stating. Aborting and retrying");
                Dispose();
                _service = CreateService();
                if (!retry)
                    throw;
                return ReadFromService(Body, false);
            }
            catch (Exception ex)
            {
                // Other errors retry once on the same channel without rebuilding it, and a second
                // failure propagates unchanged. For example, a timeout followed by a
                // faulted-channel error rebuilds the channel and then rethrows.
                if (retry)
                {
                    Log.DebugWrite(typeof(O365ADServiceClient).Name, ex, "Retrying...");
                    return ReadFromService(Body, false);
                }
                else
                    throw;
            }
        }
    }
}
