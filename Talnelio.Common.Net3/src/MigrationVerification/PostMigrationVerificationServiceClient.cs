/*
 * Wraps calls to a post-migration verification service in static methods that share one cached
 * channel proxy. Each service operation gets the proxy from GetService. GetService reuses the
 * cached channel while it is still usable; otherwise it builds a new channel from a named endpoint
 * configuration inside a UserImpersonation scope. If a call throws, the operation logs it, clears
 * the cache and calls itself once with retry set to false, so a second failure becomes a
 * TalnelioException. In every operation's finally block the proxy goes to CloseService, which
 * leaves the cached proxy open and closes or aborts any other proxy.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Talnelio.PostMigration.ServiceAndDataContract;

namespace Talnelio.Common.MigrationVerification
{
    /// <summary>
    /// Has only static members, so every caller in the process shares the one proxy held in
    /// _service.
    /// </summary>
    public class PostMigrationVerificationServiceClient
    {
        private const string EndPointConfigName = "PostMigrationVerificationService";
        /// <summary>
        /// Shared proxy for all callers. GetService fills it, and both the retry paths and
        /// CloseService set it to null so that the next GetService builds a new channel.
        /// </summary>
        internal static IPostVerificationService _service;

        internal static IPostVerificationService GetService()
        {
            // The cached proxy is reused only when it is an ICommunicationObject whose state is
            // not Faulted, Closing or Closed. A null field fails the is test, so the first call
            // falls through and builds a channel.
            if (_service is ICommunicationObject && _service is ICommunicationObject &&
                _service is ICommunicationObject &&
                (_service as ICommunicationObject).State != CommunicationState.Faulted &&
                (((ICommunicationObject) _service).State != CommunicationState.Closing &&
                 ((ICommunicationObject) _service).State != CommunicationState.Closed))
            {
                return _service;
            }

            // The identity log line, the factory creation and the channel creation all run inside
            // the UserImpersonation scope, and that scope is disposed before the proxy is
            // returned.
            using (new UserImpersonation())
            {
                Log.WriteLine(LogLevel.Debug, "PostMigrationVerificationServiceClient", "Identity WindowsName:{0}",System.Security.Principal.WindowsIdentity.GetCurrent().Name);

                // The factory reads its endpoint, binding and address from the configuration entry
                // with this name, so the target address comes from configuration and not from
                // code.
                var channelFactory =
                    new ChannelFactory<IPostVerificationService>("PostMigrationVerificationService");

                var address = channelFactory.Endpoint.Address;

                try
                {
                    // Opening is given five seconds. A failure is only logged and execution
                    // continues to CreateChannel, so any error appears there or in the later
                    // service call, where the callers' catch blocks handle it.
                    channelFactory.Open(new TimeSpan(0, 0, 5));
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Channel Open failed with error {0}", ex);
                }

                // The new proxy replaces the cache before the Url is logged. The factory itself is
                // not kept in any field.
                _service = channelFactory.CreateChannel(address);

                Log.WriteLine(LogLevel.Debug, "PostMigrationVerificationServiceClient", "Service Url: {0}", address.Uri.ToString());
            }

            return _service;
        }

        /// <summary>
        /// Public callers can't force a close, so passing the cached proxy here leaves it open for
        /// reuse.
        /// </summary>
        public static void CloseService(IPostVerificationService service)
        {
            CloseService(service, false);
        }

        /// <summary>
        /// With forceClose false, only a proxy other than the cached one is closed. Example after a
        /// retry: the outer call still holds the old proxy while _service holds the new one, so the
        /// outer finally block closes the old proxy and, in the same step, sets _service to null.
        /// </summary>
        internal static void CloseService(IPostVerificationService service, bool forceClose)
        {
            try
            {
                if (forceClose == false && service == _service)
                {
                    return;
                }

                var comm = service;

                // A null proxy fails both the null check and the is test. A proxy that is already
                // Closed is left alone.
                if (comm != null && service is ICommunicationObject && ((ICommunicationObject)service).State != CommunicationState.Closed)
                {
                    // A proxy in the Closing state is skipped and neither reference is cleared. A
                    // successful Close clears both references here, and a Close that throws has
                    // them cleared in the catch block instead.
                    if (((ICommunicationObject)service).State != CommunicationState.Closing)
                    {
                        (service as ICommunicationObject).Close();
                        service = null;
                        _service = null;
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // Calling Close on a Faulted channel throws
                    // CommunicationObjectFaultedException, so a proxy faulted by a failed call
                    // reaches this branch and is aborted instead. Errors from Abort are swallowed,
                    // and no exception from closing reaches the caller.
                    if (ex is CommunicationObjectFaultedException)
                        ((ICommunicationObject)service).Abort();
                }
                catch
                {
                }

                // Both references are cleared whatever the exception was, so a later GetService
                // builds a fresh channel.
                service = null;
                _service = null;
            }

            return;
        }

        /// <summary>
        /// Treats the endpoint as local when its host is "localhost" or this machine's name,
        /// compared ignoring case. Otherwise it falls back to resolving the host through DNS.
        /// </summary>
        private static bool IsLocal(ChannelFactory<IPostVerificationService> factory)
        {
            var host = factory.Endpoint.Address.Uri.Host;

            if (string.Compare(host, "localhost", StringComparison.OrdinalIgnoreCase) == 0 ||
                (string.Compare(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase) == 0))
            {
                return true;
            }

            if (IsLocalAddress(host)) return true;

            return false;
        }

        private static bool IsLocalAddress(string hostName)
        {
            try
            {
                var myIpAddresses = System.Net.Dns.GetHostAddresses(hostName);
                var ips = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());

                foreach (var ipAddress in myIpAddresses)
                {
                    if (System.Net.IPAddress.IsLoopback(ipAddress)) return true;

                    foreach (var t in ips)
                    {
                        if (ipAddress.Equals(t))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {

            }
            // Any resolution failure, such as an unknown host, is swallowed by the empty catch and
            // ends here as false. A host with no matching address also ends here as false.
            return false;
        }

        /// <summary>
        /// Asks the service to add a verification task for projectPath and returns the service's
        /// answer. The retry parameter drives the method's own recursion, and passing false makes
        /// the first failure throw.
        /// </summary>
        public static bool RegisterMigrationVerificationTask(string projectPath, bool isMigrationApi, bool retry = true)
        {
            bool result;
            IPostVerificationService service = null;
            try
            {
                // GetService sits inside the try, so a failure to build the channel also triggers
                // the single retry. In that case service stays null and the finally block has
                // nothing to close.
                service = GetService();
                result = service.AddVerificationTask(projectPath, isMigrationApi);
            }
            catch (Exception exception)
            {
                Log.WriteLine("PostMigrationVerificationServiceClient", "Registering for post verification failed, Exception {0} ", exception);

                // Every operation in this class uses the same message text, so the inner exception
                // and the preceding log line show which call failed.
                if (!retry)
                    throw new TalnelioException("Registering Migration Verification Task failed.", exception);

                Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Retrying RegisterMigrationVerificationTask {0}", exception);
                // Clearing the cached proxy first forces the retry's GetService to build a new
                // channel instead of handing back the same one. The retry passes retry=false, so a
                // second failure throws an TalnelioException and there is at most one retry per
                // call.
                _service = null;
                result = RegisterMigrationVerificationTask(projectPath, isMigrationApi, false);
            }
            finally
            {
                // This runs after the retry too. When the retry used a new channel, the proxy
                // captured here is no longer the cached one, so CloseService really closes it.
                if (service != null)
                    CloseService(service);
            }
            return result;
        }

        /// <summary>
        /// Same pattern as RegisterMigrationVerificationTask, applied to UpdateTaskStatus for the
        /// given task id.
        /// </summary>
        public static bool UpdateStatus(int id, bool retry = true)
        {
            bool result;
            IPostVerificationService service = null;
            try
            {
                service = GetService();
                result = service.UpdateTaskStatus(id);

            }
            catch (Exception exception)
            {
                Log.WriteLine("PostMigrationVerificationServiceClient", "Updating status  failed, Exception {0} ", exception);

                if (!retry)
                    throw new TalnelioException("Registering Migration Verification Task failed.", exception);

                Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Retrying UpdateStatus {0}", exception);
                _service = null;
                // If this inner call throws, its TalnelioException leaves this catch block, but
                // the finally block below still runs and closes the proxy from the first attempt.
                result = UpdateStatus(id, false);
            }
            finally
            {
                if (service != null)
                    CloseService(service);
            }
            return result;
        }

        /// <summary>
        /// Sends the user name and target Url to the service's RegisterLoginDetail.
        /// UnRegisterLoginDetail and GetLoginDetail below follow the same pattern with no
        /// arguments.
        /// </summary>
        public static bool RegisterLoginDetail(string username, string targetUrl, bool retry = true)
        {
            bool result;
            IPostVerificationService service = null;
            try
            {
                service = GetService();
                result = service.RegisterLoginDetail(username, targetUrl);
            }
            catch (Exception exception)
            {
                Log.WriteLine("PostMigrationVerificationServiceClient", "RegisterLoginDetail Invocation Failed, Exception {0} ", exception);

                if (!retry)
                    throw new TalnelioException("Registering Migration Verification Task failed.", exception);

                Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Retrying RegisterMigrationVerificationTask {0}", exception);
                _service = null;
                result = RegisterLoginDetail(username, targetUrl, false);
            }
            finally
            {
                if (service != null)
                    CloseService(service);
            }
            return result;
        }

        public static bool UnRegisterLoginDetail(bool retry = true)
        {
            bool result;
            IPostVerificationService service = null;
            try
            {
                service = GetService();
                result = service.UnRegisterLoginDetail();
            }
            catch (Exception exception)
            {
                Log.WriteLine("PostMigrationVerificationServiceClient", "UnRegisterLoginDetail Invocation Failed, Exception {0} ", exception);

                if (!retry)
                    throw new TalnelioException("Registering Migration Verification Task failed.", exception);

                Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Retrying RegisterMigrationVerificationTask {0}", exception);
                _service = null;
                result = UnRegisterLoginDetail(false);
            }
            finally
            {
                if (service != null)
                    CloseService(service);
            }
            return result;
        }

        /// <summary>
        /// Returns the LoginDetail produced by the service call without checking it, so a null from
        /// the service is passed through unchanged.
        /// </summary>
        public static LoginDetail GetLoginDetail(bool retry = true)
        {
            LoginDetail loginDetail;
            IPostVerificationService service = null;
            try
            {
                service = GetService();
                loginDetail = service.GetLoginDetail();
            }
            catch (Exception exception)
            {
                Log.WriteLine("PostMigrationVerificationServiceClient", "GetLoginDetail Invocation Failed, Exception {0} ", exception);

                if (!retry)
                    throw new TalnelioException("Registering Migration Verification Task failed.", exception);

                Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Retrying RegisterMigrationVerificationTask {0}", exception);
                _service = null;
                loginDetail = GetLoginDetail(false);
            }
            finally
            {
                if (service != null)
                    CloseService(service);
            }
            return loginDetail;
        }

        /// <summary>
        /// The sequence from GetAllTaskStatus is returned as received, without being enumerated or
        /// copied here.
        /// </summary>
        public static IEnumerable<ProjectStatusItem> GetAllTask(bool retry = true)
        {
            IEnumerable<ProjectStatusItem> result;
            IPostVerificationService service = null;
            try
            {
                service = GetService();
                result = service.GetAllTaskStatus();
            }
            catch (Exception exception)
            {
                Log.WriteLine("PostMigrationVerificationServiceClient", "Within GetAllTask method, Exception {0} ", exception);

                if (!retry)
                    throw new TalnelioException("Registering Migration Verification Task failed.", exception);

                Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Retrying RegisterMigrationVerificationTask {0}", exception);
                _service = null;
                result = GetAllTask(false);
            }
            finally
            {
                if (service != null)
                    CloseService(service);
            }
            return result;
        }

        /// <summary>
        /// Passes jobId and ID straight to the service method of the same name. Neither value is
        /// range-checked here.
        /// </summary>
        public static IEnumerable<ErrorDetail> GetErrorDetailByJobIdAndGreaterThanID(int jobId, int ID, bool retry = true)
        {
            IEnumerable<ErrorDetail> result;
            IPostVerificationService service = null;
            try
            {
                service = GetService();
                result = service.GetErrorDetailByJobIdAndGreaterThanID(jobId, ID);
            }
            catch (Exception exception)
            {
                Log.WriteLine("PostMigrationVerificationServiceClient", "GetErrorDetailByJobIdAndGreaterThanID method failed, Exception {0} ", exception);

                if (!retry)
                    throw new TalnelioException("Registering Migration Verification Task failed.", exception);

                Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Retrying RegisterMigrationVerificationTask {0}", exception);
                _service = null;
                result = GetErrorDetailByJobIdAndGreaterThanID(jobId, ID, false);
            }
            finally
            {
                if (service != null)
                    CloseService(service);
            }
            return result;
        }

        /// <summary>
        /// Returns the job status string as the service gives it, null included, with the same
        /// single-retry handling.
        /// </summary>
        public static string GetJobStatus(int jobId, bool retry = true)
        {
            string jobStatus;
            IPostVerificationService service = null;
            try
            {
                service = GetService();
                jobStatus = service.GetJobStatus(jobId);
            }
            catch (Exception exception)
            {
                Log.WriteLine("PostMigrationVerificationServiceClient", "GetJobStatus method failed, Exception {0} ", exception);

                if (!retry)
                    throw new TalnelioException("Registering Migration Verification Task failed.", exception);

                Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Retrying RegisterMigrationVerificationTask {0}", exception);
                _service = null;
                jobStatus = GetJobStatus(jobId, false);
            }
            finally
            {
                if (service != null)
                    CloseService(service);
            }
            return jobStatus;
        }

        /// <summary>
        /// PauseWork, ResumeWork and RetryFailed each take a job id. They differ only in the
        /// service method they call and the text of their first log line.
        /// </summary>
        public static bool PauseWork(int jobId, bool retry = true)
        {
            bool result;
            IPostVerificationService service = null;
            try
            {
                service = GetService();
                result = service.PauseWork(jobId);
            }
            catch (Exception exception)
            {
                Log.WriteLine("PostMigrationVerificationServiceClient", "PauseWork method failed, Exception {0} ", exception);

                if (!retry)
                    throw new TalnelioException("Registering Migration Verification Task failed.", exception);

                Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Retrying RegisterMigrationVerificationTask {0}", exception);
                _service = null;
                result = PauseWork(jobId, false);
            }
            finally
            {
                if (service != null)
                    CloseService(service);
            }
            return result;
        }

        public static bool ResumeWork(int jobId, bool retry = true)
        {
            bool result;
            IPostVerificationService service = null;
            try
            {
                service = GetService();
                result = service.ResumeWork(jobId);
            }
            catch (Exception exception)
            {
                Log.WriteLine("PostMigrationVerificationServiceClient", "ResumeWork method failed, Exception {0} ", exception);

                if (!retry)
                    throw new TalnelioException("Registering Migration Verification Task failed.", exception);

                Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Retrying RegisterMigrationVerificationTask {0}", exception);
                _service = null;
                result = ResumeWork(jobId, false);
            }
            finally
            {
                if (service != null)
                    CloseService(service);
            }
            return result;
        }

        /// <summary>
        /// The retry parameter controls only this client-side repeat of the call and is separate
        /// from the service method of the same name.
        /// </summary>
        public static bool RetryFailed(int jobId, bool retry = true)
        {
            bool result;
            IPostVerificationService service = null;
            try
            {
                service = GetService();
                result = service.RetryFailed(jobId);
            }
            catch (Exception exception)
            {
                Log.WriteLine("PostMigrationVerificationServiceClient", "RetryFailed method failed, Exception {0} ", exception);

                if (!retry)
                    throw new TalnelioException("Registering Migration Verification Task failed.", exception);

                Log.WriteLine(LogLevel.Low, "PostMigrationVerificationServiceClient", "Retrying RegisterMigrationVerificationTask {0}", exception);
                _service = null;
                result = RetryFailed(jobId, false);
            }
            finally
            {
                if (service != null)
                    CloseService(service);
            }
            // result is always assigned by the time this line runs, either by the first call or by
            // the retry, because a failed retry throws before reaching it.
            return result;
        }
    }
}
