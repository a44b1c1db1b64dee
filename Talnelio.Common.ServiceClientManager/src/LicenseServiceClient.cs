/*
 * Wraps calls to the WCF licensing service in static methods that share one cached channel proxy.
 * Each operation gets a proxy from InitLicensingService, which reuses the cached one while it is
 * still usable or else builds a new one under user impersonation. In finally, each operation hands
 * the proxy to CloseService, which leaves the cached proxy open. After a failure, the first
 * attempt clears the cache and calls itself once more with retry off, so the second attempt builds
 * a fresh channel. The two license reads retry only communication-type errors and wrap anything
 * else at once.
 */
using System;
using System.ServiceModel;
using Talnelio.Common.SPS2007LicenseService;
using Talnelio.Common;
using Talnelio.Common.License;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Xml.Serialization;

namespace Talnelio.Common.ServiceClientManager
{
    /// <summary>
    /// This class is the connection between clients and server. A connection is opened once and shared by
    /// other classes.
    /// </summary>
    public class LicenseServiceClient
    {
        // We are not supporting anymore.
        private static bool _useDemoLicense = false;
        /// <summary>
        /// When false, every InitLicensingService call builds a new channel and CloseService closes
        /// each one after use.
        /// </summary>
        private static bool _useLicensingServiceProxyCache = true;
        /// <summary>
        /// The shared proxy reused across calls. It is set to null wherever a failure should force
        /// the next InitLicensingService to build a new channel.
        /// </summary>
        private static ILicensingService _licensingServiceProxyCache = null;
        /// <summary>
        /// This method will try the 1 operation with failover and auto reconnect
        /// </summary>
        /// <param name="actionDetails"></param>
        public static bool CanPerformAction(LicenseActionDetails actionDetails)
        {
            // The public overload blanks sourceStoreDetailsStr on the caller's object before
            // sending it, and it allows one retry.
            actionDetails.sourceStoreDetailsStr = string.Empty;
            return CanPerformAction(actionDetails, true);
        }

        public static bool CanPerformAction(LicenseActionDetails actionDetails, bool retry)
        {
            if (_useDemoLicense)
                    return true;

            ILicensingService licensingService = null;
            try
            {
                // needToCheckLS false returns "allowed" without creating any proxy.
                if (!actionDetails.needToCheckLS)
                    return true;

                licensingService = InitLicensingService();
               return licensingService.CanActionBePerformed(actionDetails);
            }
            catch (Exception ex)
            {
                // On the second attempt the failure is logged and wrapped with the original
                // message and that exception's inner exception.
                if (!retry)
                {
                    Log.WriteLine("LicensingService", "Failed Checking if action can be performed", ex);
                    throw new TalnelioException(ex.Message, ex.InnerException);
                }
                else
                {
                    // Clearing the cache makes the recursive call build a fresh channel. The
                    // failed proxy is then no longer the cached one, so this call's finally really
                    // closes it.
                    _licensingServiceProxyCache = null;
                    return CanPerformAction(actionDetails, false);
                }
            }
            finally
            {
                // For the cached proxy this does nothing; see CloseService.
                if (licensingService != null)
                    CloseService(licensingService);
            }
        }

        public static void PerformAction(LicenseActionDetails actionDetails)
        {
            actionDetails.sourceStoreDetailsStr = string.Empty;
            PerformAction(actionDetails, true);
        }
        public static void PerformAction(LicenseActionDetails actionDetails, bool retry)
        {
            if (_useDemoLicense)
                    return;

            ILicensingService licensingService = null;

            // A zero-sized action returns before needToCheckLS is checked or any proxy is created.
            if (actionDetails.actionSize == 0)
            {
                return;
            }

            try
            {
                if (!actionDetails.needToCheckLS)
                    return;

                licensingService = InitLicensingService();
                licensingService.PerformAction(actionDetails);
            }
            catch (Exception ex)
            {
                if (!retry)
                {
                    Log.WriteLine("LicensingService", "Failed performing action", ex);
                    throw new TalnelioException(ex.Message, ex.InnerException);
                }
                else
                {
                    // As in CanPerformAction, the cache is cleared so the single retry runs on a
                    // new channel, and this call's finally closes the old one.
                    _licensingServiceProxyCache = null;
                    PerformAction(actionDetails, false);
                }
            }
            finally
            {
                if (licensingService != null)
                    CloseService(licensingService);
            }
        }

        /// <summary>
        /// No overload supplies retry, so each caller decides whether one rebuild-and-retry is
        /// allowed.
        /// </summary>
        public static bool CanPerformVerification(bool retry)
        {
            if (_useDemoLicense)
                return true;

            ILicensingService licensingService = null;
            try
            {
                licensingService = InitLicensingService();
                return licensingService.CanPerformVerification();
            }
            catch (Exception ex)
            {
                if (!retry)
                {
                    Log.WriteLine("LicensingService", "Failed Checking if verification action can be performed", ex);
                    throw new TalnelioException(ex.Message, ex.InnerException);
                }
                else
                {
                    _licensingServiceProxyCache = null;
                    return CanPerformVerification(false);
                }
            }
            finally
            {
                if (licensingService != null)
                    CloseService(licensingService);
            }
        }

        public static GetLicenseDetailsResponse GetLicenseDetails(GetLicenseDetailsRequest request, bool retryOnException)
        {
            if (_useDemoLicense)
            {
                LicenseServiceLicenseDemoHandler lh = new LicenseServiceLicenseDemoHandler();
                LicensingServiceLicenseKey license = lh.LoadLicense();
                return new GetLicenseDetailsResponse { licenseXml = lh.GetLicenseXml(license) };
            }

            ILicensingService licensingService = null;
            try
            {
                // initCache true drops the cached proxy so this call starts on a new channel.
                if (request.initCache)
                    _licensingServiceProxyCache = null;

                licensingService = InitLicensingService();

                return licensingService.GetLicenseDetails(request);
            }
            catch (CommunicationException com)
            {
                // Only communication errors get the one retry. The failed proxy is no longer
                // cached, so it is closed here, and the later CloseService in finally finds it
                // closed. A second communication error is rethrown unwrapped and without a log
                // entry.
                if (retryOnException)
                {
                    _licensingServiceProxyCache = null;
                    if (licensingService != null)
                        CloseService(licensingService);
                    return GetLicenseDetails(request, false);
                }
                else
                    throw com;
            }
            catch (Exception ex)
            {
                // Any other failure is not retried; it is logged and wrapped at once.
                Log.WriteStatLine("Failed getting license details", ex);
                throw new TalnelioException(ex.Message, ex.InnerException);
            }
            finally
            {
                if (licensingService != null)
                    CloseService(licensingService);
            }
        }

        public static LicensingServiceLicenseKey GetLicenseKey(GetLicenseDetailsRequest request, bool retryOnException)
        {
            GetLicenseDetailsResponse result;
            LicenseServiceLicenseXmlEnvelopeHandler licenseEnvolopeHandler;
            LicensingServiceLicenseKey license = null;

            if (_useDemoLicense)
            {
                return new LicenseServiceLicenseDemoHandler().LoadLicense();
            }

            ILicensingService licensingService = null;
            try
            {
                if (request.initCache)
                    _licensingServiceProxyCache = null;

                licensingService = InitLicensingService();

                result = licensingService.GetLicenseDetails(request);
                // Empty or missing license XML returns null rather than throwing, and
                // LicenseHelper treats that null as "no license".
                if(!string.IsNullOrEmpty(result.licenseXml))
                {
                    licenseEnvolopeHandler = new LicenseServiceLicenseXmlEnvelopeHandler(result.machineCode);
                    license = licenseEnvolopeHandler.LoadKeyFromString(result.licenseXml);
                }
                return license;
            }
            // Under Mono a session the service dropped throws TimeoutException or IOException and
            // leaves the proxy Opened, so those drop the cached proxy as well.
            catch (Exception com) when (com is CommunicationException || com is TimeoutException || com is System.IO.IOException)
            {
                if (retryOnException)
                {
                    _licensingServiceProxyCache = null;
                    if (licensingService != null)
                        CloseService(licensingService);
                    return GetLicenseKey(request, false);
                }
                else
                    throw com;
            }
            catch (Exception ex)
            {
                Log.WriteStatLine("Failed getting license details", ex);
                throw new TalnelioException(ex.Message, ex.InnerException);
            }
            finally
            {
                if (licensingService != null)
                    CloseService(licensingService);
            }
        }

        /// <summary>
        /// Initializes LicensingService Service proxy.
        /// If there is a cached service proxy, uses it.
        /// </summary>
        public static ILicensingService InitLicensingService()
        {
            // The cached proxy is reused only if it is a communication object in the Created,
            // Opening or Opened state. A Closed, Closing or Faulted one is replaced.
            if (_useLicensingServiceProxyCache && _licensingServiceProxyCache != null && _licensingServiceProxyCache is ICommunicationObject && (((ICommunicationObject)_licensingServiceProxyCache).State != CommunicationState.Closed && ((ICommunicationObject)_licensingServiceProxyCache).State != CommunicationState.Closing && ((ICommunicationObject)_licensingServiceProxyCache).State != CommunicationState.Faulted))
                return _licensingServiceProxyCache;

            ILicensingService licensingService;
            // Configuration is read and the channel built inside the impersonation scope.
            using(new UserImpersonation())
            {
                Log.WriteLine("LicensingService","Init licensing service");
                string groupName = WCFHelper.GetConfigurationPath();
                // The binding and the address both come from the configuration group returned by
                // GetConfigurationPath.
                Binding binding = WCFHelper.GetBinding("netTcpBindingLS_SPRemote", groupName);
                string uri = WCFHelper.GetAddressConfiguration("Talnelio.Common.SPS2007LicenseService.ILicensingService", groupName);
                ChannelFactory<ILicensingService> cf = new ChannelFactory<ILicensingService>(binding, uri);
                EndpointAddress endpointAddress = cf.Endpoint.Address;
                try
                {
                    // Opening the factory is capped at 5 seconds. A failure is only logged and the
                    // channel is still created, so the error shows up on the first service call,
                    // where the callers' retry logic handles it.
                    cf.Open(new TimeSpan(0, 0, 5));
                }
                catch (Exception e)
                {
                    Log.WriteLine("LicensingService", "Failed to open Service endpoint with-in 5 sec timeout", e);
                }
                licensingService = cf.CreateChannel(endpointAddress);

                Log.WriteLine("LicensingService", "Licensing handler was initialized based on config file to '{0}'", endpointAddress.Uri.ToString());
            }

            if (_useLicensingServiceProxyCache)
            {
                // The new proxy replaces the cache even when an old Closed, Closing or Faulted one
                // was held. The old one is not closed here.
                _licensingServiceProxyCache = licensingService;
            }
            return licensingService;
        }

        /// <summary>
        /// Closes attached LicensingService service proxy.
        /// </summary>
        /// <param name="licensingService"></param>
        public static void CloseService(ILicensingService licensingService)
        {
            CloseService(licensingService, false);
        }

        /// <summary>
        /// forceClosing true skips the cached-proxy check; the public overload always passes false.
        /// </summary>
        private static void CloseService(ILicensingService licensingService, bool forceClosing)
        {
            try
            {
                //close only if not cached
                if (!forceClosing && _useLicensingServiceProxyCache && licensingService == _licensingServiceProxyCache)
                {
                    return;
                }

                Log.WriteLine("LicensingService", "Closing service.");
                if (licensingService != null)
                    lock (licensingService)
                    {
                        // Only a communication object that is not already Closed or Closing is
                        // closed. After a successful close the shared cache is cleared too,
                        // whichever proxy it holds.
                        if (licensingService != null && licensingService is ICommunicationObject)
                            if (((ICommunicationObject)licensingService).State != CommunicationState.Closed && ((ICommunicationObject)licensingService).State != CommunicationState.Closing)
                            {
                                ((ICommunicationObject)licensingService).Close();
                                licensingService = null;
                                _licensingServiceProxyCache = null;
                            }
                    }
                Log.WriteLine("LicensingService", "Service closed.");
            }
            catch (Exception ex)
            {
                try
                {
                    // Only a faulted-channel error leads to Abort. The log line below runs only if
                    // that abort itself throws.
                    if (ex is CommunicationObjectFaultedException)
                    {
                        Log.WriteLine("LicensingService", "Aborting the service");
                        ((ICommunicationObject)licensingService).Abort();
                    }
                }
                catch
                {
                    if (licensingService != null)
                        Log.WriteLine("licensingService", "Problem closing service", ex);
                }

                // Every close failure also clears the shared cache, whichever proxy it holds, so
                // the next InitLicensingService builds a new channel.
                licensingService = null;
                _licensingServiceProxyCache = null;
            }
        }

        public static string GetLsMachineName()
        {
            try
            {
                // Reads the host from the endpoint configuration named netTcpEndpoint without
                // opening a channel. "localhost" in any letter case is replaced by this machine's
                // name.
                ChannelFactory<ILicensingService> cf = new ChannelFactory<ILicensingService>("netTcpEndpoint");
                string machineName = cf.Endpoint.Address.Uri.Host;
                cf.Close();
                if (string.Compare(machineName, "localhost", true) == 0)
                    machineName = Environment.MachineName;
                return machineName;
            }
            catch (Exception ex)
            {
                Log.WriteLine("LicensingService", "Failed getting licensing service machine name", ex);
                throw new TalnelioException(ex.Message, ex.InnerException);
            }
        }
    }
}
