// Stand-in for the Microsoft Graph client library (v4 request-builder API): the requests the
// callers build are sent as real HTTP GETs to BaseUrl (Microsoft Graph by default, or whatever a
// setting points it at) and the JSON answers are read into the model classes below.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public interface IHttpProvider
    {
        TimeSpan OverallTimeout { get; set; }
    }

    public class ServiceException : Exception
    {
        public ServiceException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }

    public static class GraphClientFactory
    {
        static readonly Dictionary<string, string> CloudHosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Global", "https://graph.microsoft.com" }
        };

        /// <summary>
        /// An HttpClient for the cloud's Graph host and version whose requests the provider signs.
        /// </summary>
        public static HttpClient Create(IAuthenticationProvider authenticationProvider, string version = "v1.0", string nationalCloud = "Global", IWebProxy proxy = null, HttpMessageHandler finalHandler = null)
        {
            var handler = new AuthenticationHandler(authenticationProvider)
            {
                InnerHandler = finalHandler ?? new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null }
            };
            return new HttpClient(handler) { BaseAddress = new Uri(CloudHosts[nationalCloud] + "/" + version) };
        }

        class AuthenticationHandler : DelegatingHandler
        {
            readonly IAuthenticationProvider _provider;

            public AuthenticationHandler(IAuthenticationProvider provider)
            {
                _provider = provider;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (_provider != null)
                    await _provider.AuthenticateRequestAsync(request).ConfigureAwait(false);
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    public class GraphServiceClient : IHttpProvider
    {
        readonly HttpClient _httpClient;

        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
            : this(GraphClientFactory.Create(authenticationProvider))
        {
        }

        public GraphServiceClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
            BaseUrl = httpClient.BaseAddress.ToString().TrimEnd('/');
        }

        public string BaseUrl { get; set; }

        public IHttpProvider HttpProvider
        {
            get { return this; }
        }

        TimeSpan IHttpProvider.OverallTimeout
        {
            get { return _httpClient.Timeout; }
            set { _httpClient.Timeout = value; }
        }

        public EntityRequestBuilder<User> Me
        {
            get { return new EntityRequestBuilder<User>(this, "me"); }
        }

        public CollectionRequestBuilder<Organization, GraphServiceOrganizationCollectionPage> Organization
        {
            get { return new CollectionRequestBuilder<Organization, GraphServiceOrganizationCollectionPage>(this, "organization"); }
        }

        public SitesRequestBuilder Sites
        {
            get { return new SitesRequestBuilder(this, "sites"); }
        }

        public GroupsRequestBuilder Groups
        {
            get { return new GroupsRequestBuilder(this, "groups"); }
        }

        public UsersRequestBuilder Users
        {
            get { return new UsersRequestBuilder(this, "users"); }
        }

        /// <summary>
        /// Sends a GET for the URL (absolute, or relative to BaseUrl) and returns the JSON answer;
        /// an answer other than success throws a ServiceException with the service's message.
        /// </summary>
        internal async Task<JObject> GetJsonAsync(string url, IDictionary<string, string> headers, CancellationToken cancellationToken)
        {
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                url = BaseUrl.TrimEnd('/') + "/" + url;
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using (var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new ServiceException(response.StatusCode, string.IsNullOrEmpty(body) ? response.ReasonPhrase : body);
                    return JObject.Parse(body);
                }
            }
        }
    }

    public abstract class BaseRequest<TRequest> where TRequest : BaseRequest<TRequest>
    {
        internal readonly GraphServiceClient Client;
        internal readonly string Url;
        internal readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
        internal readonly List<KeyValuePair<string, string>> QueryOptions = new List<KeyValuePair<string, string>>();

        internal BaseRequest(GraphServiceClient client, string url)
        {
            Client = client;
            Url = url;
        }

        public TRequest Header(string name, string value)
        {
            Headers[name] = value;
            return (TRequest)this;
        }

        public TRequest AddQueryOption(string name, string value)
        {
            QueryOptions.Add(new KeyValuePair<string, string>(name, value));
            return (TRequest)this;
        }

        public TRequest Select(string value)
        {
            return AddQueryOption("$select", value);
        }

        internal Task<JObject> GetJsonAsync(CancellationToken cancellationToken)
        {
            string url = Url;
            if (QueryOptions.Count > 0)
                url += (url.Contains("?") ? "&" : "?") + string.Join("&", QueryOptions.Select(o => o.Key + "=" + Uri.EscapeDataString(o.Value)));
            return Client.GetJsonAsync(url, Headers, cancellationToken);
        }
    }

    public class EntityRequest<T> : BaseRequest<EntityRequest<T>>
    {
        internal EntityRequest(GraphServiceClient client, string url) : base(client, url)
        {
        }

        public async Task<T> GetAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return (await GetJsonAsync(cancellationToken).ConfigureAwait(false)).ToObject<T>();
        }
    }

    public class CollectionRequest<T, TPage> : BaseRequest<CollectionRequest<T, TPage>> where TPage : CollectionPage<T, TPage>, new()
    {
        internal CollectionRequest(GraphServiceClient client, string url) : base(client, url)
        {
        }

        public CollectionRequest<T, TPage> Top(int value)
        {
            return AddQueryOption("$top", value.ToString());
        }

        public CollectionRequest<T, TPage> Filter(string value)
        {
            return AddQueryOption("$filter", value);
        }

        /// <summary>
        /// One page: the "value" items, the other annotations in AdditionalData, and a request for
        /// the next page when the answer has an "@odata.nextLink".
        /// </summary>
        public async Task<TPage> GetAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            JObject json = await GetJsonAsync(cancellationToken).ConfigureAwait(false);
            var page = new TPage();
            foreach (var property in json.Properties())
            {
                if (property.Name == "value")
                    page.AddRange(property.Value.ToObject<List<T>>());
                else
                    page.AdditionalData[property.Name] = property.Value.Type == JTokenType.String ? (object)property.Value.ToString() : property.Value;
            }
            object nextLink;
            if (page.AdditionalData.TryGetValue("@odata.nextLink", out nextLink))
            {
                var next = new CollectionRequest<T, TPage>(Client, nextLink.ToString());
                foreach (var header in Headers)
                    next.Header(header.Key, header.Value);
                page.NextPageRequest = next;
            }
            return page;
        }
    }

    public class EntityRequestBuilder<T>
    {
        internal readonly GraphServiceClient Client;
        internal readonly string Path;

        internal EntityRequestBuilder(GraphServiceClient client, string path)
        {
            Client = client;
            Path = path;
        }

        public EntityRequest<T> Request()
        {
            return new EntityRequest<T>(Client, Path);
        }
    }

    public class CollectionRequestBuilder<T, TPage> where TPage : CollectionPage<T, TPage>, new()
    {
        internal readonly GraphServiceClient Client;
        internal readonly string Path;

        internal CollectionRequestBuilder(GraphServiceClient client, string path)
        {
            Client = client;
            Path = path;
        }

        public CollectionRequest<T, TPage> Request()
        {
            return new CollectionRequest<T, TPage>(Client, Path);
        }
    }

    public class SitesRequestBuilder
    {
        readonly GraphServiceClient Client;
        readonly string Path;

        internal SitesRequestBuilder(GraphServiceClient client, string path)
        {
            Client = client;
            Path = path;
        }

        public EntityRequestBuilder<Site> this[string id]
        {
            get { return new EntityRequestBuilder<Site>(Client, Path + "/" + Uri.EscapeDataString(id)); }
        }
    }

    public class GroupsRequestBuilder : CollectionRequestBuilder<Group, GraphServiceGroupsCollectionPage>
    {
        internal GroupsRequestBuilder(GraphServiceClient client, string path) : base(client, path)
        {
        }

        public CollectionRequestBuilder<Group, GroupDeltaCollectionPage> Delta()
        {
            return new CollectionRequestBuilder<Group, GroupDeltaCollectionPage>(Client, Path + "/delta");
        }
    }

    public class UsersRequestBuilder : CollectionRequestBuilder<User, GraphServiceUsersCollectionPage>
    {
        internal UsersRequestBuilder(GraphServiceClient client, string path) : base(client, path)
        {
        }

        public CollectionRequestBuilder<User, UserDeltaCollectionPage> Delta()
        {
            return new CollectionRequestBuilder<User, UserDeltaCollectionPage>(Client, Path + "/delta");
        }
    }
}
