using System;
using System.Net;
using System.Threading;
using Microsoft.SharePoint.Client;

namespace Talnelio.SP2013Online.Utils
{
    /// <summary>
    /// Runs a client context's query again when SharePoint Online throttles it (HTTP 429 or 503),
    /// waiting longer before each new try.
    /// </summary>
    public static class ClientContextExtension
    {
        public static void ExecuteQueryWithIncrementalRetry(this ClientRuntimeContext context, int retryCount = 5, int delay = 500)
        {
            var attempts = 0;
            while (true)
            {
                try
                {
                    context.ExecuteQuery();
                    return;
                }
                catch (WebException ex)
                {
                    var response = ex.Response as HttpWebResponse;
                    if (response == null || ((int)response.StatusCode != 429 && (int)response.StatusCode != 503) || ++attempts > retryCount)
                        throw;
                    Logging.LogWriteLine("Request to '{0}' was throttled, retry {1} of {2} in {3} ms", context.Url, attempts, retryCount, delay);
                    Thread.Sleep(delay);
                    delay *= 2;
                }
            }
        }
    }
}
