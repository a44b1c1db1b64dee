// Stand-in for the PnP Core SDK: the context, its factory, batches and the service registration.
// There is no server: a context opens a web of the SharePoint Online stand-in tenant, and a batch
// runs its queued operations against it when executed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using PnP.Core.Model.SharePoint;
using PnP.Core.Services.Builder.Configuration;
using SP = Microsoft.SharePoint.Client;

namespace PnP.Core.Services
{
    public interface IAuthenticationProvider
    {
        Task<string> GetAccessTokenAsync(Uri resource, string[] scopes);
    }

    public interface IPnPContextFactory
    {
        PnPContext Create(Uri url);
    }

    public class BatchResult
    {
        internal BatchResult(string apiResponse, Exception error) { ApiResponse = apiResponse; Error = error; }
        public string ApiResponse { get; private set; }
        public Exception Error { get; private set; }
    }

    public class PnPContext : IDisposable
    {
        private readonly List<Action> _batch = new List<Action>();
        private readonly SP.ClientContext _csom;

        internal PnPContext(Uri url, IAuthenticationProvider authenticationProvider)
        {
            Uri = url;
            AuthenticationProvider = authenticationProvider;
            _csom = new SP.ClientContext(url.AbsoluteUri);
            Web = new Web(this, _csom.Web);
        }

        public Uri Uri { get; private set; }
        public IAuthenticationProvider AuthenticationProvider { get; private set; }
        public IWeb Web { get; private set; }
        internal SP.ClientContext Csom { get { return _csom; } }

        internal void Queue(Action operation) { lock (_batch) _batch.Add(operation); }

        /// <summary>Runs the queued operations in order; a failed one gives a result with its error (or throws when asked to).</summary>
        public Task<List<BatchResult>> ExecuteAsync(bool throwOnError = true)
        {
            List<Action> operations;
            lock (_batch) { operations = new List<Action>(_batch); _batch.Clear(); }
            var results = new List<BatchResult>();
            foreach (var operation in operations)
            {
                try { operation(); }
                catch (Exception ex)
                {
                    if (throwOnError) throw;
                    results.Add(new BatchResult(ex.Message, ex));
                }
            }
            return Task.FromResult(results);
        }

        public PnPContext Clone() { return new PnPContext(Uri, AuthenticationProvider); }

        public void Dispose() { }
    }

    internal class PnPContextFactory : IPnPContextFactory
    {
        private readonly PnPCoreOptions _options;
        public PnPContextFactory(PnPCoreOptions options) { _options = options; }
        public PnPContext Create(Uri url) { return new PnPContext(url, _options.DefaultAuthenticationProvider); }
    }

    public class PnPCoreOptions
    {
        public PnPCoreOptions()
        {
            PnPContext = new PnPCoreContextOptions();
            HttpRequests = new PnPCoreHttpRequestsOptions();
        }

        public PnPCoreContextOptions PnPContext { get; set; }
        public PnPCoreHttpRequestsOptions HttpRequests { get; set; }
        public IAuthenticationProvider DefaultAuthenticationProvider { get; set; }
    }

    public static class PnPCoreServiceCollectionExtensions
    {
        public static IServiceCollection AddPnPCore(this IServiceCollection services, Action<PnPCoreOptions> options)
        {
            var configured = new PnPCoreOptions();
            if (options != null) options(configured);
            services.AddSingleton(configured);
            services.AddSingleton<IPnPContextFactory>(new PnPContextFactory(configured));
            return services;
        }
    }
}

namespace PnP.Core.Services.Builder.Configuration
{
    public class PnPCoreContextOptions
    {
        public bool GraphFirst { get; set; }
        public bool GraphCanUseBeta { get; set; }
        public bool GraphAlwaysUseBeta { get; set; }
    }

    public class PnPCoreHttpRequestsOptions
    {
        public string UserAgent { get; set; }
        public PnPCoreHttpRequestsGraphOptions MicrosoftGraph { get; set; }
        public PnPCoreHttpRequestsSharePointRestOptions SharePointRest { get; set; }
    }

    public class PnPCoreHttpRequestsGraphOptions
    {
        public bool UseRetryAfterHeader { get; set; }
        public int MaxRetries { get; set; }
        public int DelayInSeconds { get; set; }
        public bool UseIncrementalDelay { get; set; }
    }

    public class PnPCoreHttpRequestsSharePointRestOptions
    {
        public bool UseRetryAfterHeader { get; set; }
        public int MaxRetries { get; set; }
        public int DelayInSeconds { get; set; }
        public bool UseIncrementalDelay { get; set; }
    }
}

namespace PnP.Core.Auth
{
    /// <summary>Hands each token request to the caller's function.</summary>
    public class ExternalAuthenticationProvider : Services.IAuthenticationProvider
    {
        private readonly Func<Uri, string[], string> _accessTokenProvider;

        public ExternalAuthenticationProvider(Func<Uri, string[], string> accessTokenProvider)
        {
            _accessTokenProvider = accessTokenProvider;
        }

        public Task<string> GetAccessTokenAsync(Uri resource, string[] scopes)
        {
            return Task.FromResult(_accessTokenProvider(resource, scopes));
        }
    }
}
