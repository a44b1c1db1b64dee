// Stand-in for SharePoint Online's client object model runtime (ClientContext, ClientObject,
// collections). There is no server: Load and ExecuteQuery work on the objects of StandInTenant, so
// every change made through the objects is there at once; ExecuteQuery writes the tenant where its
// setting keeps it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;

[assembly: AssemblyVersion("16.1.0.0")]

namespace Microsoft.SharePoint.Client
{
    public enum ClientAuthenticationMode { Default, FormsAuthentication, Anonymous }

    public class WebRequestEventArgs : EventArgs
    {
        public WebRequestEventArgs(HttpWebRequest request) { WebRequestExecutor = new WebRequestExecutor(request); }
        public WebRequestExecutor WebRequestExecutor { get; private set; }
    }

    public class WebRequestExecutor
    {
        public WebRequestExecutor(HttpWebRequest request) { WebRequest = request; }
        public HttpWebRequest WebRequest { get; private set; }
        public WebHeaderCollection RequestHeaders { get { return WebRequest != null ? WebRequest.Headers : new WebHeaderCollection(); } }
    }

    public class ClientRuntimeContext : IDisposable
    {
        public ClientRuntimeContext(string webFullUrl)
        {
            if (string.IsNullOrEmpty(webFullUrl)) throw new ArgumentNullException("webFullUrl");
            Url = webFullUrl.TrimEnd('/');
            RequestTimeout = 180000;
        }

        public string Url { get; private set; }
        public ICredentials Credentials { get; set; }
        public ClientAuthenticationMode AuthenticationMode { get; set; }
        public int RequestTimeout { get; set; }
        public object Tag { get; set; }
        public string ApplicationName { get; set; }
        public bool HasPendingRequest { get { return false; } }
        public Version ServerLibraryVersion { get { return new Version(16, 0, 0, 0); } }
        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        /// <summary>Nothing to fetch: the in-memory objects are always loaded.</summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            if (clientObject == null) throw new ArgumentNullException("clientObject");
        }

        public IEnumerable<T> LoadQuery<T>(IQueryable<T> clientObjects) where T : ClientObject
        {
            return clientObjects.ToList();
        }

        public IEnumerable<T> LoadQuery<T>(IEnumerable<T> clientObjects) where T : ClientObject
        {
            return clientObjects.ToList();
        }

        /// <summary>Changes are applied when they are made and written to the tenant's file here; a request to a missing site, or a pending failure recorded by a call, is thrown here. No web request is sent, so ExecutingWebRequest is not raised.</summary>
        public virtual void ExecuteQuery()
        {
            var context = this as ClientContext;
            if (context != null) context.Resolve();
            RunQueuedActions();
            if (!SiteMissing) StandInTenant.Save();
            if (SiteMissing) throw new ServerException("File Not Found.", "System.IO.FileNotFoundException");
            if (PendingError != null)
            {
                var error = PendingError;
                PendingError = null;
                throw error;
            }
        }

        internal Exception PendingError { get; set; }
        internal bool SiteMissing { get; set; }

        private readonly List<ClientAction> _actions = new List<ClientAction>();
        private readonly Dictionary<long, object> _resultObjects = new Dictionary<long, object>();
        private long _lastActionId;

        /// <summary>Queues a raw action; it runs at the next ExecuteQuery, in the order queued.</summary>
        public void AddQuery(ClientAction query)
        {
            query.Id = ++_lastActionId;
            _actions.Add(query);
        }

        /// <summary>The object that receives the result of the action with this id.</summary>
        public void AddQueryIdAndResultObject(long id, object obj)
        {
            _resultObjects[id] = obj;
        }

        /// <summary>A form digest for posts to the site; the stand-in has no digest to check.</summary>
        public FormDigestInfo GetFormDigestDirect()
        {
            return new FormDigestInfo { DigestValue = "0x" + Guid.NewGuid().ToString("N").ToUpperInvariant() + "," + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss -0000", System.Globalization.CultureInfo.InvariantCulture), Expiration = DateTime.UtcNow.AddMinutes(30) };
        }

        private void RunQueuedActions()
        {
            var actions = _actions.ToList();
            _actions.Clear();
            foreach (var action in actions)
            {
                var result = action.Run();
                object handler;
                if (_resultObjects.TryGetValue(action.Id, out handler))
                {
                    _resultObjects.Remove(action.Id);
                    var resultHandler = handler as IClientResultHandler;
                    if (resultHandler != null) resultHandler.SetResult(result);
                }
            }
        }

        public T CastTo<T>(ClientObject obj) where T : ClientObject
        {
            return (T)obj;
        }

        public void Dispose() { }
    }

    public class ClientContext : ClientRuntimeContext
    {
        private Site _site;
        private Web _web;

        public ClientContext(string webFullUrl) : base(webFullUrl) { StandInTenant.Refresh(); StandInFileServer.Serve(Url); }
        public ClientContext(Uri webFullUrl) : this(webFullUrl.AbsoluteUri) { }

        internal void Resolve() { var web = Web; }

        /// <summary>The site collection the URL falls in. For a URL in no site collection of the stand-in tenant an empty one is handed out and the next ExecuteQuery fails, as a request to a missing site does.</summary>
        public Site Site
        {
            get
            {
                if (_site == null)
                {
                    _site = StandInTenant.FindSite(Url);
                    if (_site == null)
                    {
                        _site = new Site(Url);
                        _site.RootWeb = new Web(_site, null, Url, string.Empty, 1033, "STS#0");
                        SiteMissing = true;
                    }
                    _site.Context = this;
                }
                return _site;
            }
        }

        public Web Web
        {
            get
            {
                if (_web == null)
                {
                    _web = Site.FindWeb(Url);
                    if (_web == null)
                    {
                        _web = Site.RootWeb;
                        SiteMissing = true;
                    }
                }
                return _web;
            }
        }
    }

    public class ServerException : Exception
    {
        public ServerException(string message, string serverErrorTypeName) : base(message)
        {
            ServerErrorTypeName = serverErrorTypeName;
        }

        public string ServerErrorTypeName { get; private set; }
        public int ServerErrorCode { get { return -2147024894; } }
    }

    public class ClientRequestException : Exception
    {
        public ClientRequestException(string message) : base(message) { }
    }

    /// <summary>Path of a server object in a request; the stand-in builds none.</summary>
    public class ObjectPath { }

    [Serializable]
    public abstract class ClientObject
    {
        [field: NonSerialized]
        public ClientRuntimeContext Context { get; internal set; }
        public object Tag { get; set; }
        public bool IsPropertyAvailable(string propertyName) { return true; }
        public bool IsObjectPropertyInstantiated(string propertyName) { return true; }
        public bool? ServerObjectIsNull { get { return false; } }
        public void RefreshLoad() { }
    }

    [Serializable]
    public abstract class ClientValueObject { }

    public class FormDigestInfo
    {
        public string DigestValue { get; set; }
        public DateTime Expiration { get; set; }
    }

    /// <summary>A raw request queued on a context with AddQuery.</summary>
    public abstract class ClientAction
    {
        public long Id { get; internal set; }
        internal abstract object Run();
    }

    /// <summary>Calls a public method of a client object by its name, with the given arguments.</summary>
    public class ClientActionInvokeMethod : ClientAction
    {
        private readonly object _target;
        private readonly string _methodName;
        private readonly object[] _parameters;

        public ClientActionInvokeMethod(ClientObject obj, string methodName, object[] parameters)
        {
            _target = obj;
            _methodName = methodName;
            _parameters = parameters ?? new object[0];
        }

        internal override object Run()
        {
            var method = _target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == _methodName && m.GetParameters().Length == _parameters.Length);
            if (method == null) throw new ServerException("Method '" + _methodName + "' does not exist.", "System.MissingMethodException");
            try { return method.Invoke(_target, _parameters); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }
    }

    internal interface IClientResultHandler
    {
        void SetResult(object result);
    }

    /// <summary>Receives a list result of a raw action into the given list.</summary>
    public class ClientListResultHandler<T> : IClientResultHandler
    {
        private readonly List<T> _list;
        public ClientListResultHandler(List<T> list) { _list = list; }
        void IClientResultHandler.SetResult(object result)
        {
            var items = result as IEnumerable<T>;
            if (items != null) _list.AddRange(items);
        }
    }

    /// <summary>A web, list or item that carries its own role assignments or inherits them.</summary>
    [Serializable]
    public abstract class SecurableObject : ClientObject
    {
        internal abstract RoleAssignmentCollection SecurableRoleAssignments { get; }
        internal abstract bool SecurableHasUniqueRoleAssignments { get; }
        /// <summary>Where it inherits from: a web's parent web, a list's web, an item's folder or list.</summary>
        internal abstract SecurableObject InheritsFrom { get; }
        public RoleAssignmentCollection RoleAssignments { get { return SecurableRoleAssignments; } }
        public bool HasUniqueRoleAssignments { get { return SecurableHasUniqueRoleAssignments; } }
    }

    /// <summary>An item's field values as text.</summary>
    [Serializable]
    public class FieldStringValues : ClientObject
    {
        public FieldStringValues(Dictionary<string, string> values) { FieldValues = values; }
        public Dictionary<string, string> FieldValues { get; private set; }
        public string this[string fieldName] { get { string v; return FieldValues.TryGetValue(fieldName, out v) ? v : null; } }
    }

    /// <summary>
    /// Groups the requests of a batch into try/catch/finally parts. The stand-in runs each request
    /// at once, so the parts only mark where they begin and end.
    /// </summary>
    public class ExceptionHandlingScope
    {
        private sealed class Part : IDisposable { public void Dispose() { } }
        public ExceptionHandlingScope(ClientRuntimeContext context) { }
        public bool HasException { get; private set; }
        public string ErrorMessage { get; private set; }
        public int ServerErrorCode { get; private set; }
        public IDisposable StartScope() { return new Part(); }
        public IDisposable StartTry() { return new Part(); }
        public IDisposable StartCatch() { return new Part(); }
        public IDisposable StartFinally() { return new Part(); }
    }

    [Serializable]
    public class ClientResult<T>
    {
        public ClientResult(T value) { Value = value; }
        public T Value { get; internal set; }
    }

    /// <summary>An in-memory list of client objects that LINQ can query.</summary>
    [Serializable]
    public class ClientObjectCollection<T> : ClientObject, IEnumerable<T>, IQueryable<T> where T : ClientObject
    {
        internal readonly List<T> Items = new List<T>();

        public int Count { get { return Items.Count; } }
        public T this[int index] { get { return Items[index]; } }
        public bool AreItemsAvailable { get { return true; } }

        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return Items.GetEnumerator(); }

        Type IQueryable.ElementType { get { return typeof(T); } }
        Expression IQueryable.Expression { get { return Items.AsQueryable().Expression; } }
        IQueryProvider IQueryable.Provider { get { return Items.AsQueryable().Provider; } }
    }

    public static class ClientObjectQueryableExtension
    {
        /// <summary>Nothing to fetch: the objects of the collection are in memory with all their properties.</summary>
        public static IQueryable<T> Include<T>(this IQueryable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            return clientObjects;
        }
    }
}
