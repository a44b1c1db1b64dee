/*
 * Wraps a WCF client for the migration API service, configured by the endpoint named
 * SPOMigrationApiServiceEndPoint, behind static methods. Each method fetches a channel, makes one
 * service call and hands the channel back in a finally block. GetSPOMigrationApiServiceWCF builds
 * channels under user impersonation. While SPOMigrationApiClient_UseSecureChannel is true, it
 * keeps the newest channel in the static SPOMigrationApiSvc and reuses it until it faults or
 * closes. CloseService leaves that cached channel open, so the cache is dropped only by a forced
 * _CloseService(…, true), by closing some other channel, or by the retry paths setting the field
 * to null before asking for a fresh channel. Failures either get one more attempt on a new channel
 * or are logged and wrapped in TalnelioException; TestConnectivity and the host helpers read the
 * same configured endpoint address.
 */
using System;
using System.Net;
using Talnelio.Common.SPS2007SPOMigrationApiService;
using System.Security.Principal;
using System.ServiceModel;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;


namespace Talnelio.Common
{
    /// <summary>
    /// Plain holder of three string identifiers, set and read through properties with no checks, so
    /// each may be null or empty.
    /// </summary>
    public class RelatedItemsValue
    {
        private string _ItemId;
        private string _WebId;
        private string _ListId;

        public string ItemId
        {
            get { return _ItemId; }
            set { _ItemId = value; }
        }

        public string WebId
        {
            get { return _WebId; }
            set { _WebId = value; }
        }

        public string ListId
        {
            get { return _ListId; }
            set { _ListId = value; }
        }
    }

    /// <summary>
    /// Named list type for RelatedItemsValue entries; it adds no members to List&lt;T&gt;.
    /// </summary>
    public class RelatedItemValueList : List<RelatedItemsValue>
    {
    }

    public class SPOMigrationApiServiceClient
    {
        //**********************************************************************
        // <summary>
        /// Definitions
        /// </summary>
        //**********************************************************************
        internal static ISPOMigrationApiService SPOMigrationApiSvc = null;
        private const string SPO_MIGRATION_WCF_SERVICE_NAME = "SPOMigrationApiService";
        /// <summary>
        /// When true, GetSPOMigrationApiServiceWCF stores each new channel in SPOMigrationApiSvc
        /// and reuses it, and _CloseService skips closing that stored channel unless forced.
        /// Nothing in this file assigns this field, so the cached mode stays on.
        /// </summary>
        private static bool SPOMigrationApiClient_UseSecureChannel = true;

        /// <summary>
        /// Returns the cached channel when one exists and its state is not Faulted, Closed or
        /// Closing; for example, an Opened or Created channel is reused. Otherwise it builds a new
        /// channel from configuration. A cached object that is not an ICommunicationObject is also
        /// replaced, since its state cannot be checked.
        /// </summary>
        internal static ISPOMigrationApiService GetSPOMigrationApiServiceWCF()
        {
            if (SPOMigrationApiClient_UseSecureChannel && SPOMigrationApiSvc != null)
            {
                ICommunicationObject commObj = SPOMigrationApiSvc as ICommunicationObject;
                if (commObj != null)
                {
                    switch (commObj.State)
                    {
                        case CommunicationState.Faulted:
                            break;
                        case CommunicationState.Closed:
                            break;
                        case CommunicationState.Closing:
                            break;
                        default:
                            return SPOMigrationApiSvc;
                    }
                }
            }
            ISPOMigrationApiService iSPOMigrationApiService;
            // The factory and channel are set up inside the impersonation scope, which is disposed
            // before the channel is cached or returned.
            using (var imp = new UserImpersonation())
            {
                Log.WriteLine(LogLevel.Debug, "SPOMigrationApiClient", "Impersination: {0}", WindowsIdentity.GetCurrent().Name);
                //construct the connection to the server/service
                var cf = new ChannelFactory<ISPOMigrationApiService>("SPOMigrationApiServiceEndPoint");
                EndpointAddress address = cf.Endpoint.Address;

                try
                {
                    // Opening the factory waits at most 5 seconds; a failure here is only logged,
                    // and CreateChannel is still attempted below.
                    cf.Open(new TimeSpan(0, 0, 5));
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "Probably service already opened: {0}", e);
                }
                // The channel targets the factory's configured address; creating it does not call
                // any service operation.
                iSPOMigrationApiService = cf.CreateChannel(address);
                Log.WriteLine(LogLevel.Debug, "SPOMigrationApiClient", "SPO Migration Service WCF Channel Endpoint {0}", address.Uri.ToString());

            }
            // Reached only when the old cached channel was absent or unusable, so overwriting the
            // field drops that reference.
            if (SPOMigrationApiClient_UseSecureChannel)
            {
                SPOMigrationApiSvc = iSPOMigrationApiService;
            }

            return iSPOMigrationApiService;
        }

        /// <summary>
        /// Public way to hand a channel back after a call; with retry left false, the cached
        /// channel stays open for the next caller, and only a different channel is closed.
        /// </summary>
        public static void CloseService(ISPOMigrationApiService ispoMigrationApiService)
        {
            _CloseService(ispoMigrationApiService);
        }

        /// <summary>
        /// Passing true for retry forces the close even for the cached channel, as the retry paths
        /// do before asking for a fresh one. Null channels, non-ICommunicationObject channels and
        /// already Closed channels are skipped, and a channel in Closing is left alone. Any other
        /// state is closed, and the parameter and the cached field are both set to null.
        /// </summary>
        internal static void _CloseService(
            ISPOMigrationApiService ispoMigrationApiService, bool retry = false)
        {
            try
            {
                while (true)
                {
                    // This early return is what keeps the shared cached channel alive across the
                    // finally blocks of the public methods.
                    if (!retry && SPOMigrationApiClient_UseSecureChannel && SPOMigrationApiSvc == ispoMigrationApiService)
                    {
                        return;
                    }

                    Log.WriteLine("SPOMigrationApiClient", "Trying to close WCF Service...");
                    if (ispoMigrationApiService == null ||
                        (!(ispoMigrationApiService is ICommunicationObject)) ||
                       (ispoMigrationApiService as ICommunicationObject).State == CommunicationState.Closed)
                    {
                        break;
                    }

                    while (true)
                    {
                        ICommunicationObject commObj = (ICommunicationObject)ispoMigrationApiService;
                        switch (commObj.State)
                        {
                            case CommunicationState.Closing:
                                break;
                            default:
                                (ispoMigrationApiService as ICommunicationObject).Close();
                                ispoMigrationApiService = null;
                                SPOMigrationApiSvc = null; //==> Null the current global service interface
                                break;
                        }
                        break;
                    }
                    break;
                }
                Log.WriteLine("SPOMigrationApiClient", "Probably Closed...");
            }
            catch (Exception ex)
            {
                // In WCF, calling Close on a Faulted channel throws
                // CommunicationObjectFaultedException, so that case ends in Abort; other
                // exceptions are not aborted. If Abort itself throws, the original exception is
                // logged and nothing is rethrown.
                try
                {
                    if (ex is CommunicationObjectFaultedException)
                    {
                        Log.WriteLine("SPOMigrationApiClient", "Aborting...");
                        (ispoMigrationApiService as ICommunicationObject).Abort();
                    }
                }
                catch
                {
                    if (ispoMigrationApiService != null)
                    {
                        Log.WriteLine("SPOMigrationApiClient", "{0}", ex);
                    }
                }
                // Whatever failed, the cache is cleared so the next GetSPOMigrationApiServiceWCF
                // call builds a new channel.
                ispoMigrationApiService = null;
                SPOMigrationApiSvc = null;
            }
        }

        /// <summary>
        /// No retry: any failure, including failing to get a channel, is logged and rethrown as
        /// TalnelioException with the original as the inner exception.
        /// </summary>
        public static bool IsExist(string id, DataType dataType)
        {
            ISPOMigrationApiService ispoMigrationApiService = null;
            try
            {
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                return ispoMigrationApiService.IsExist(id, dataType);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "IsExist: Error: {0}", ex);
                throw new TalnelioException("IsExist: Error: {0}", "", ex);
            }
            finally
            {
                // When this channel is the cached one, CloseService keeps it open for reuse.
                if (ispoMigrationApiService != null)
                    CloseService(ispoMigrationApiService);
            }
        }

        /// <summary>
        /// With retry false (the default), a failure is wrapped and thrown at once. With retry
        /// true, the method waits 5 seconds, clears the cache and calls itself with retry false, so
        /// it makes at most two attempts. For example, WriteJobDetails(id, pkg, true) failing twice
        /// ends with the second call's TalnelioException.
        /// </summary>
        public static bool WriteJobDetails(string jobId, MigrationPackage migrationPackage, bool retry = false)
        {
            bool bRes;
            ISPOMigrationApiService ispoMigrationApiService = null;
            try
            {
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                bRes = ispoMigrationApiService.WriteJobDetails(jobId, migrationPackage);

                return bRes;
            }
            catch (Exception ex)
            {
                if (retry == false)
                {
                    Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "WriteJobDetails: Error: {0}", ex);
                    throw new TalnelioException("net_migration_api_write_job_details_error", "", ex);
                }

                System.Threading.Thread.Sleep(5000);

                // Clearing the cache makes the recursive call build a new channel instead of
                // reusing the one that just failed.
                SPOMigrationApiSvc = null;

                return WriteJobDetails(jobId, migrationPackage, retry: false);

            }
            finally
            {
                // After a recursive attempt, the first channel is no longer the cached one, so
                // CloseService really closes it here.
                if (ispoMigrationApiService != null)
                    CloseService(ispoMigrationApiService);
            }
        }

        /// <summary>
        /// Same shape as WriteJobDetails: an immediate wrapped failure when retry is false;
        /// otherwise a 5-second wait, a cleared cache and one more attempt with retry false.
        /// </summary>
        public static bool RegisterMigrationPackage(MigrationPackage migrationPackage, bool retry = false)
        {
            bool bRes;
            ISPOMigrationApiService ispoMigrationApiService = null;
            try
            {
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                bRes = ispoMigrationApiService.RegisterMigrationPackage(migrationPackage);

                return bRes;
            }
            catch (Exception ex)
            {
                if (retry == false)
                {
                    Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "WriteJobDetails: Error: {0}", ex);
                    throw new TalnelioException("net_migration_api_write_job_details_error", "", ex);
                }

                System.Threading.Thread.Sleep(5000);

                SPOMigrationApiSvc = null;

                return RegisterMigrationPackage(migrationPackage, retry: false);

            }
            finally
            {
                if (ispoMigrationApiService != null)
                    CloseService(ispoMigrationApiService);
            }
        }

        /// <summary>
        /// Same one-retry pattern as WriteJobDetails, including the 5-second pause before the
        /// second attempt.
        /// </summary>
        public static bool WriteMigrationSubPackage(MigrationSubPackage subPackage, bool retry = false)
        {
            bool bRes;
            ISPOMigrationApiService ispoMigrationApiService = null;
            try
            {
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                bRes = ispoMigrationApiService.WriteMigrationSubPackage(subPackage);

                return bRes;
            }
            catch (Exception ex)
            {
                if (retry == false)
                {
                    Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "WriteJobDetails: Error: {0}", ex);
                    throw new TalnelioException("net_migration_api_write_job_details_error", "", ex);
                }

                System.Threading.Thread.Sleep(5000);

                SPOMigrationApiSvc = null;

                return WriteMigrationSubPackage(subPackage, retry: false);

            }
            finally
            {
                if (ispoMigrationApiService != null)
                    CloseService(ispoMigrationApiService);
            }
        }

        /// <summary>
        /// Unlike the write methods, the retry path neither waits nor recurses. It force-closes the
        /// failed channel, builds a new one and repeats the call inline, so a second failure
        /// escapes without being wrapped.
        /// </summary>
        public static void DeleteMigrationPackage(string packageId, bool retry = false)
        {
            ISPOMigrationApiService ispoMigrationApiService = null;

            try
            {
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                ispoMigrationApiService.DeleteMigrationPackage(packageId);
            }
            catch (Exception ex)
            {
                if (retry == false)
                {
                    Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "DeleteMigrationPackage: Error: {0}", ex);
                    throw new TalnelioException("DeleteMigrationPackage: Error: {0}", "", ex);
                }

                // Passing true makes _CloseService close the channel even if it is the cached one.
                _CloseService(ispoMigrationApiService, true);
                SPOMigrationApiSvc = null;
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                ispoMigrationApiService.DeleteMigrationPackage(packageId);

            }
            finally
            {
                if (ispoMigrationApiService != null)
                    CloseService(ispoMigrationApiService);
            }
        }

        /// <summary>
        /// Same inline single-retry pattern as DeleteMigrationPackage; the sequence is returned as
        /// the service call gave it.
        /// </summary>
        public static IEnumerable<MigrationPackage> GetMigrationPackagesByDeployerId(string deployerId, bool retry = false)
        {
            ISPOMigrationApiService ispoMigrationApiService = null;
            try
            {
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                return ispoMigrationApiService.GetMigrationPackagesByDeployerId(deployerId);
            }
            catch (Exception ex)
            {
                if (retry == false)
                {
                    Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "GetMigrationPackagesByDeployerId: Error: {0}", ex);
                    throw new TalnelioException("GetMigrationPackagesByDeployerId: Error: {0}", "", ex);
                }

                _CloseService(ispoMigrationApiService, true);
                SPOMigrationApiSvc = null;
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                return ispoMigrationApiService.GetMigrationPackagesByDeployerId(deployerId);

            }
            finally
            {
                if (ispoMigrationApiService != null)
                    CloseService(ispoMigrationApiService);
            }
        }

        /// <summary>
        /// Has no retry flag: every failure is logged and followed by one inline retry on a fresh
        /// channel. If that retry also fails, its exception leaves the method unwrapped.
        /// </summary>
        public static LinkedList<MigrationPackage> GetCompletedMigrationPackage()
        {
            LinkedList<MigrationPackage> bRes;
            ISPOMigrationApiService ispoMigrationApiService = null;
            try
            {
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                bRes = ispoMigrationApiService.GetCompletedMigrationPackage();

                return bRes;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "GetMigrationPackagesByDeployerId: Error: {0}", ex);

                _CloseService(ispoMigrationApiService, true);
                SPOMigrationApiSvc = null;
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                bRes = ispoMigrationApiService.GetCompletedMigrationPackage();

                return bRes;
            }
            finally
            {
                if (ispoMigrationApiService != null)
                    CloseService(ispoMigrationApiService);
            }
        }

        /// <summary>
        /// Same unconditional single inline retry as GetCompletedMigrationPackage; a second failure
        /// propagates unwrapped.
        /// </summary>
        public static bool RemoveCompletedMigrationPackage(MigrationPackage package)
        {
            bool bRes;
            ISPOMigrationApiService ispoMigrationApiService = null;
            try
            {
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                bRes = ispoMigrationApiService.RemoveCompletedMigrationPackage(package);

                return bRes;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "GetMigrationPackagesByDeployerId: Error: {0}", ex);

                _CloseService(ispoMigrationApiService, true);
                SPOMigrationApiSvc = null;
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                bRes = ispoMigrationApiService.RemoveCompletedMigrationPackage(package);

                return bRes;
            }
            finally
            {
                if (ispoMigrationApiService != null)
                    CloseService(ispoMigrationApiService);
            }
        }

        /// <summary>
        /// Same pattern as DeleteMigrationPackage: with retry false the failure is wrapped, and
        /// with retry true one inline attempt is made on a new channel.
        /// </summary>
        public static MigrationPackage GetMigrationPackageByPackageId(string packageId, bool retry = false)
        {
            ISPOMigrationApiService ispoMigrationApiService = null;
            try
            {
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                return ispoMigrationApiService.GetMigrationPackageByPackageId(packageId);
            }
            catch (Exception ex)
            {
                if (retry == false)
                {
                    Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "GetMigrationPackageByPackageId: Error: {0}", ex);
                    throw new TalnelioException("GetMigrationPackageByPackageId: Error: {0}", "", ex);
                }

                _CloseService(ispoMigrationApiService, true);
                SPOMigrationApiSvc = null;
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                return ispoMigrationApiService.GetMigrationPackageByPackageId(packageId);

            }
            finally
            {
                if (ispoMigrationApiService != null)
                    CloseService(ispoMigrationApiService);
            }
        }

        /// <summary>
        /// Same pattern as GetMigrationPackageByPackageId; the wrapped failure carries a message
        /// key instead of a formatted text.
        /// </summary>
        public static MigrationPackage GetMigrationPackageByJobId(string jobId, bool retry = false)
        {
            ISPOMigrationApiService ispoMigrationApiService = null;
            try
            {
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                return ispoMigrationApiService.GetMigrationPackageByJobId(jobId);
            }
            catch (Exception ex)
            {
                if (retry == false)
                {
                    Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "GetMigrationPackageByJobId: Error: {0}", ex);
                    throw new TalnelioException("net_migration_api_get_migrationpackagebyjobid_error", "", ex);
                }

                _CloseService(ispoMigrationApiService, true);
                SPOMigrationApiSvc = null;
                ispoMigrationApiService = GetSPOMigrationApiServiceWCF();

                return ispoMigrationApiService.GetMigrationPackageByJobId(jobId);

            }
            finally
            {
                if (ispoMigrationApiService != null)
                    CloseService(ispoMigrationApiService);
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
                spoMigrationApiService = GetSPOMigrationApiServiceWCF();
                return spoMigrationApiService.IsMigrationJobEndedByProject(project);
            }
            catch (Exception e)
            {
                // Here retry defaults to true, the reverse of the other methods, so a plain call
                // already gets the second attempt.
                if (!retry)
                {
                    Log.WriteLine(LogLevel.Normal, SPO_MIGRATION_WCF_SERVICE_NAME,
                        "Failed to get migration job status by project  from SPOMigration database.", e);
                    throw new TalnelioException("Failed to get migration job status by project " +
                                               " from SPOMigration database.",
                                               "", e);
                }
                else
                {
                    SPOMigrationApiSvc = null; //make sure we aint using previous cached proxy
                    return IsMigrationJobEndedByProject(project, false);
                }
            }
            finally
            {
                // After a retry, the first channel is no longer cached, so this closes it; the
                // recursive call has already handed back its own channel.
                if (spoMigrationApiService != null)
                    CloseService(spoMigrationApiService);
            }
        }

        /// <summary>
        /// Returns true if the host of the service endpoint is the local machine, false otherwise
        /// </summary>
        /// <returns></returns>
        private static bool IsEndpointHostLocal(ChannelFactory<ISPOMigrationApiService> cf)
        {
            var host = (cf.Endpoint.Address.Uri.Host);

            if (String.Compare(host, "localhost", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase) == 0 ||
                IsHostLocal(host))
                return true;
            return false;
        }

        /// <summary>
        /// Resolves the host and this machine's own name. It returns true when any resolved host
        /// address is a loopback address or equals one of the local addresses. DNS errors, or any
        /// other exception, give false.
        /// </summary>
        private static bool IsHostLocal(string host)
        {
            try
            {
                var hostAddresses = Dns.GetHostAddresses(host);
                var localhost = Dns.GetHostAddresses(Dns.GetHostName());

                foreach (var tHostAddress in hostAddresses)
                {
                    if (IPAddress.IsLoopback(tHostAddress))
                        return true;

                    foreach (var localAddress in localhost)
                    {
                        if (tHostAddress.Equals(localAddress))
                            return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        ///  Returns the host name of the configured service endpoint.
        ///  "localhost" is replaced by the name of the local machine.
        /// </summary>
        /// <returns></returns>
        public static string GetSPOMigrationApiServiceMachineName()
        {
            try
            {
                // A factory is built only to read the configured address and is closed before
                // returning. The compare ignores case, so a host of LocalHost also maps to
                // Environment.MachineName.
                var cf = new ChannelFactory<ISPOMigrationApiService>("SPOMigrationApiServiceEndPoint");
                var machineName = (cf.Endpoint.Address.Uri.Host);
                if (String.Compare(machineName, "localhost", true) == 0)
                {
                    machineName = Environment.MachineName;
                }
                cf.Close();
                return machineName;
            }
            catch (Exception e)
            {
                // Failures, such as an endpoint name not found in configuration, are logged and
                // rethrown to the caller.
                Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "Failed creating WCF client: {0}", e);
                throw e;
            }
        }

        /// <summary>
        /// Returns true when a channel can be obtained and otherwise throws; no path returns false.
        /// The machine name is read first so error messages can show it, and it stays empty if that
        /// read fails.
        /// </summary>
        public static bool TestConnectivity(bool retryOnFail)
        {
            bool bRes = false;

            string strMachineName = string.Empty;

            try
            {
                strMachineName = GetSPOMigrationApiServiceMachineName();

                // The loop body runs once and leaves by break; it only groups the logging and the
                // channel request.
                while (true)
                {
                    bRes = true;

                    Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", "Machine Name: {0}, {1}",
                strMachineName, WindowsIdentity.GetCurrent().Name);

                    // No service operation is invoked; the check covers building or reusing a
                    // channel.
                    GetSPOMigrationApiServiceWCF();
                    break;
                }

            }
            catch (CommunicationException ex)
            {
                // With retryOnFail true, a CommunicationException clears the cache and reruns the
                // test once with false. On that rerun, or when retryOnFail starts false, the
                // machine-naming message plus the exception text is logged and thrown as
                // TalnelioException.
                if (retryOnFail == false)
                {
                    string strError = string.Format("Cannot communicate with " +
                        "SP Online Migration Assistant [{0}] please make sure that the service is installed and running. ",
                        strMachineName);

                    // The loop runs once and always throws.
                    while (true)
                    {
                        strError += ex.Message;
                        Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", strError, ex);
                        throw new TalnelioException(strError, ex);
                    }
                }

                SPOMigrationApiSvc = null;

                bRes = TestConnectivity(false);
            }
            catch (Exception ex)
            {
                // Other exception types get no retry. A TalnelioException thrown by the handler
                // above is not caught here, because handlers of one try do not catch each other's
                // exceptions.
                var strError = string.Format("Cannot communicate with " +
                        "SP Online Migration Assistant Service [{0}] hence aborting", strMachineName);

                while (true)
                {
                    strError += ex.Message;
                    Log.WriteLine(LogLevel.Low, "SPOMigrationApiClient", strError, ex);
                    throw new TalnelioException(strError, ex);
                }
            }

            return bRes;
        }
    }
}
