/*
 * Runs a caller's delegate against a WCF service client and retries it once if the call fails.
 * Each of the three Fetch methods gets the client from SPOMigrationApiServiceClient, runs the
 * delegate and closes the client in finally. On an exception the method logs it, sets the shared
 * static SPOMigrationApiSvc to null so the next call builds a new client, and calls itself with
 * retry false. A second failure is wrapped in TalnelioException.
 */
namespace Talnelio.Common
{
    using System;
    using SPS2007SPOMigrationApiService;

    public class DeltaMigrationServiceClient
    {
        private const string ServiceName = @"DeltaMigrationService";

        /// <summary>
        /// The first failure clears the cached service and calls Fetch again with retry false. If
        /// that call also fails, it throws TalnelioException, so the action runs at most twice.
        /// </summary>
        public static T Fetch<T>(Func<IDeltaMigrationService, T> Action, bool retry = true)
        {
            T res = default(T);
            ISPOMigrationApiService service = null;
            try
            {
                service = SPOMigrationApiServiceClient.GetSPOMigrationApiServiceWCF();
                // The object passed to the delegate is the one returned by
                // GetSPOMigrationApiServiceWCF.
                res = Action(service);
            }
            catch (Exception exception)
            {
                Log.WriteLine(ServiceName, "{0}", exception.ToString());
                if (!retry)
                    throw new TalnelioException("Failed to fetch a result from the remote service", exception); 

 
                Log.WriteLine(ServiceName, "Retrying the operation");
                SPOMigrationApiServiceClient.SPOMigrationApiSvc = null; // force service client to reopen a confoguration
                // The retry runs inside the catch block. It opens and closes its own client, and
                // this call's client is closed afterwards in finally, even when the retry throws.
                res = Fetch(Action, false);
            }
            finally
            {
                if (service != null)
                {
                    SPOMigrationApiServiceClient.CloseService(service);
                }
            }
            return res;
        }
    }

    public class AutoMigrationServiceClient
    {
        private const string ServiceName = @"AutoMigrationService";

        /// <summary>
        /// Works like DeltaMigrationServiceClient.Fetch: on failure it clears the shared client,
        /// retries once with retry false, and throws TalnelioException if that retry fails. Only
        /// the log name differs.
        /// </summary>
        public static T Fetch<T>(Func<IAutoMigrationService, T> Action, bool retry = true)
        {
            T res = default(T);
            ISPOMigrationApiService service = null;
            try
            {
                service = SPOMigrationApiServiceClient.GetSPOMigrationApiServiceWCF();
                res = Action(service);
            }
            catch (Exception exception)
            {
                Log.WriteLine(ServiceName, "{0}", exception.ToString());
                if (!retry)
                    throw new TalnelioException("Failed to fetch a result from the remote service", exception);

                Log.WriteLine(ServiceName, "Retrying the operation");
                SPOMigrationApiServiceClient.SPOMigrationApiSvc = null; // force service client to reopen a confoguration
                res = Fetch(Action, false);
            }
            finally
            {
                if (service != null)
                {
                    SPOMigrationApiServiceClient.CloseService(service);
                }
            }
            return res;
        }
    }

  
    public class DeltaServiceClient
    {
        private const string ServiceName = @"DeltaService";

        /// <summary>
        /// Same retry-once scheme as the other two clients. Results that fail both times surface as
        /// TalnelioException, never as default(T).
        /// </summary>
        public static T Fetch<T>(Func<IDeltaService, T> Action, bool retry = true)
        {
            T res = default(T);
            ISPOMigrationApiService service = null;
            try
            {
                service = SPOMigrationApiServiceClient.GetSPOMigrationApiServiceWCF();
                res = Action(service);
            }
            catch (Exception exception)
            {
                // The TalnelioException thrown still wraps the outer exception, not just the inner
                // one that was logged.
                Log.WriteLine(ServiceName, "Inner Exception - {0}", (exception.InnerException ?? exception).ToString());
                if (!retry)
                    throw new TalnelioException("Failed to fetch a result from the remote service", exception);

                Log.WriteLine(ServiceName, "Retrying the operation");
                SPOMigrationApiServiceClient.SPOMigrationApiSvc = null; // force service client to reopen a confoguration
                res = Fetch(Action, false);
            }
            finally
            {
                if (service != null)
                {
                    SPOMigrationApiServiceClient.CloseService(service);
                }
            }
            return res;
        }


        
    }
}
