/*
 * Wraps twenty-one remote SOAP operations covering blog entries, index queues, site export, space
 * import, cluster node status, anonymous access and labels, most offered as a blocking call plus
 * an event-based asynchronous pair. A blocking method packs its arguments into an object array in
 * declared order, hands it to the base class Invoke with the operation name, and casts element
 * zero of the returned array to its declared return type. An asynchronous method lazily creates
 * that operation's SendOrPostCallback field, starts InvokeAsync with it, and the private handler
 * later repackages the InvokeCompletedEventArgs into an operation-specific args object and raises
 * the matching Completed event. The callback field and event for one operation are shared by every
 * call to it on the same instance.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPI {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getBlogEntriesReturn")]
        public RemoteBlogEntrySummary[] getBlogEntries(string in0, string in1) {
            // Invoke looks up the method named "getBlogEntries" on this class, reads its
            // SoapRpcMethodAttribute and return attribute, serializes the array as RPC-encoded
            // parameters and blocks until the reply arrives. The string must keep matching the C#
            // method name, or the lookup fails at run time. A SOAP fault comes back as a
            // SoapException and a transport failure as a WebException, both thrown from this line.
            object[] results = this.Invoke("getBlogEntries", new object[] {
                        in0,
                        in1});
            // Element zero holds the value read from the getBlogEntriesReturn element. A cast to
            // an array type passes null through, so callers should be ready for null as well as
            // for an empty array.
            return ((RemoteBlogEntrySummary[])(results[0]));
        }
        
        /// <remarks/>
        public void getBlogEntriesAsync(string in0, string in1) {
            // Forwards with a null userState, so a Completed handler gets nothing to tell this
            // call apart from other calls started the same way.
            this.getBlogEntriesAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getBlogEntriesAsync(string in0, string in1, object userState) {
            // The delegate is built on the first asynchronous call to this operation and reused by
            // every later one on this instance, so repeated calls add no new allocation here.
            if ((this.getBlogEntriesOperationCompleted == null)) {
                // The callback points at the private handler below; InvokeAsync posts it through
                // the synchronization context current when the call started, so in a UI
                // application the Completed event is raised on the thread that started the call.
                this.getBlogEntriesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBlogEntriesOperationCompleted);
            }
            // Returns at once without waiting for the server; the arguments keep the same order as
            // in the blocking call, and userState is carried untouched into the event args so
            // replies can be matched to requests.
            this.InvokeAsync("getBlogEntries", new object[] {
                        in0,
                        in1}, this.getBlogEntriesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once per finished asynchronous call, whether it succeeded, failed or was cancelled;
        /// arg is the InvokeCompletedEventArgs handed over by the base class.
        /// </summary>
        private void OngetBlogEntriesOperationCompleted(object arg) {
            // With no subscriber the whole outcome is dropped, including any Error, so a failed
            // asynchronous call goes unnoticed unless a handler is attached before the call
            // starts.
            if ((this.getBlogEntriesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are passed to the operation's own args
                // type in that order; the sender is this proxy instance, not the object that
                // started the call.
                this.getBlogEntriesCompleted(this, new getBlogEntriesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("storeBlogEntryReturn")]
        public RemoteBlogEntry storeBlogEntry(string in0, RemoteBlogEntry in1) {
            // Same request path as the blocking calls above, with the RemoteBlogEntry serialized
            // under SOAP encoding as the second parameter after in0.
            object[] results = this.Invoke("storeBlogEntry", new object[] {
                        in0,
                        in1});
            // The returned entry is a new object built from the storeBlogEntryReturn element of
            // the reply, not the in1 instance passed in, so any values the server filled in appear
            // only on this result.
            return ((RemoteBlogEntry)(results[0]));
        }
        
        /// <remarks/>
        public void storeBlogEntryAsync(string in0, RemoteBlogEntry in1) {
            // Null userState, as with every two-argument asynchronous overload here.
            this.storeBlogEntryAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void storeBlogEntryAsync(string in0, RemoteBlogEntry in1, object userState) {
            // Lazily created once per instance; later storeBlogEntry calls share this delegate and
            // therefore share one handler and one Completed event.
            if ((this.storeBlogEntryOperationCompleted == null)) {
                this.storeBlogEntryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstoreBlogEntryOperationCompleted);
            }
            // Nothing is sent back to the caller here; the stored entry arrives later through
            // storeBlogEntryCompleted.
            this.InvokeAsync("storeBlogEntry", new object[] {
                        in0,
                        in1}, this.storeBlogEntryOperationCompleted, userState);
        }
        
        private void OnstoreBlogEntryOperationCompleted(object arg) {
            if ((this.storeBlogEntryCompleted != null)) {
                // The Results array inside invokeArgs is the same shape as the blocking call's
                // return array, with the entry at index zero when Error is null.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.storeBlogEntryCompleted(this, new storeBlogEntryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("exportSiteReturn")]
        public string exportSite(string in0, bool in1) {
            // The bool in1 is written as an xsd:boolean value, true or false, in the RPC body
            // after in0.
            object[] results = this.Invoke("exportSite", new object[] {
                        in0,
                        in1});
            // The reply string comes from exportSiteReturn; like any reference cast, a nil result
            // yields null rather than an exception.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void exportSiteAsync(string in0, bool in1) {
            // Forwards with no userState.
            this.exportSiteAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void exportSiteAsync(string in0, bool in1, object userState) {
            // First call on this instance creates the callback; later export calls reuse it.
            if ((this.exportSiteOperationCompleted == null)) {
                this.exportSiteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnexportSiteOperationCompleted);
            }
            // Because the call can take as long as the server needs, this overload lets the caller
            // keep working and collect the string from exportSiteCompleted.
            this.InvokeAsync("exportSite", new object[] {
                        in0,
                        in1}, this.exportSiteOperationCompleted, userState);
        }
        
        private void OnexportSiteOperationCompleted(object arg) {
            // If no handler is attached the returned string and any error are both discarded.
            if ((this.exportSiteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.exportSiteCompleted(this, new exportSiteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("flushIndexQueueReturn")]
        public bool flushIndexQueue(string in0) {
            // Only in0 is sent for this operation, so the parameter array has a single element.
            object[] results = this.Invoke("flushIndexQueue", new object[] {
                        in0});
            // Unboxing to bool needs a boxed bool at index zero: a boxed true gives true, while a
            // null element would throw NullReferenceException instead of returning false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void flushIndexQueueAsync(string in0) {
            // Forwards with a null userState.
            this.flushIndexQueueAsync(in0, null);
        }
        
        /// <remarks/>
        public void flushIndexQueueAsync(string in0, object userState) {
            // Created once and reused for every flushIndexQueue call on this proxy.
            if ((this.flushIndexQueueOperationCompleted == null)) {
                this.flushIndexQueueOperationCompleted = new System.Threading.SendOrPostCallback(this.OnflushIndexQueueOperationCompleted);
            }
            // Single-element parameter array, matching the blocking call.
            this.InvokeAsync("flushIndexQueue", new object[] {
                        in0}, this.flushIndexQueueOperationCompleted, userState);
        }
        
        private void OnflushIndexQueueOperationCompleted(object arg) {
            // A cancelled or failed flush still reaches this handler; the Cancelled and Error
            // flags travel in the args, so subscribers should check them before reading the
            // result.
            if ((this.flushIndexQueueCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.flushIndexQueueCompleted(this, new flushIndexQueueCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("clearIndexQueueReturn")]
        public bool clearIndexQueue(string in0) {
            // Same single-parameter shape as flushIndexQueue, but under its own operation name, so
            // each maps to a different method lookup and return element.
            object[] results = this.Invoke("clearIndexQueue", new object[] {
                        in0});
            // Reads clearIndexQueueReturn; the same unboxing rule applies, so a missing value
            // throws rather than reading as false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void clearIndexQueueAsync(string in0) {
            // Null userState.
            this.clearIndexQueueAsync(in0, null);
        }
        
        /// <remarks/>
        public void clearIndexQueueAsync(string in0, object userState) {
            // Lazy one-time creation of this operation's callback.
            if ((this.clearIndexQueueOperationCompleted == null)) {
                this.clearIndexQueueOperationCompleted = new System.Threading.SendOrPostCallback(this.OnclearIndexQueueOperationCompleted);
            }
            this.InvokeAsync("clearIndexQueue", new object[] {
                        in0}, this.clearIndexQueueOperationCompleted, userState);
        }
        
        private void OnclearIndexQueueOperationCompleted(object arg) {
            // Drops the outcome when clearIndexQueueCompleted has no subscribers.
            if ((this.clearIndexQueueCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.clearIndexQueueCompleted(this, new clearIndexQueueCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getClusterNodeStatusesReturn")]
        public RemoteNodeStatus[] getClusterNodeStatuses(string in0) {
            // in0 is the only argument; the reply is read as an array of RemoteNodeStatus under
            // getClusterNodeStatusesReturn.
            object[] results = this.Invoke("getClusterNodeStatuses", new object[] {
                        in0});
            // A null result passes through the cast, and an empty array is returned as is, so
            // callers should handle zero nodes and no array separately.
            return ((RemoteNodeStatus[])(results[0]));
        }
        
        /// <remarks/>
        public void getClusterNodeStatusesAsync(string in0) {
            // Forwards with no userState.
            this.getClusterNodeStatusesAsync(in0, null);
        }
        
        /// <remarks/>
        public void getClusterNodeStatusesAsync(string in0, object userState) {
            // Built once, on the first asynchronous call for this operation.
            if ((this.getClusterNodeStatusesOperationCompleted == null)) {
                this.getClusterNodeStatusesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetClusterNodeStatusesOperationCompleted);
            }
            this.InvokeAsync("getClusterNodeStatuses", new object[] {
                        in0}, this.getClusterNodeStatusesOperationCompleted, userState);
        }
        
        private void OngetClusterNodeStatusesOperationCompleted(object arg) {
            if ((this.getClusterNodeStatusesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised on the context captured at the start of the call, with the node statuses
                // inside the args.
                this.getClusterNodeStatusesCompleted(this, new getClusterNodeStatusesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("importSpaceReturn")]
        public bool importSpace(string in0, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in1) {
            // Because in1 carries a base64Binary SoapElementAttribute, the whole byte array is
            // encoded as base64 text in the request body: every 3 bytes become 4 characters, so a
            // 3,000,000-byte file is sent as 4,000,000 characters, all held in memory while the
            // request is built.
            object[] results = this.Invoke("importSpace", new object[] {
                        in0,
                        in1});
            // Reads importSpaceReturn and unboxes it; a null element throws
            // NullReferenceException.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void importSpaceAsync(string in0, byte[] in1) {
            // Forwards with a null userState; this overload has no attribute on in1, but
            // InvokeAsync uses the attributed blocking method's metadata, so the bytes are still
            // sent as base64.
            this.importSpaceAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void importSpaceAsync(string in0, byte[] in1, object userState) {
            // Lazy one-time creation; every import on this instance shares it.
            if ((this.importSpaceOperationCompleted == null)) {
                this.importSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnimportSpaceOperationCompleted);
            }
            // The byte array is referenced from the parameter array rather than copied here, so
            // changing it before the request is serialized would change what is sent.
            this.InvokeAsync("importSpace", new object[] {
                        in0,
                        in1}, this.importSpaceOperationCompleted, userState);
        }
        
        private void OnimportSpaceOperationCompleted(object arg) {
            if ((this.importSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The import outcome, or the error that stopped it, reaches the caller only
                // through importSpaceCompleted.
                this.importSpaceCompleted(this, new importSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("setEnableAnonymousAccessReturn")]
        public bool setEnableAnonymousAccess(string in0, bool in1) {
            // The bool in1 is sent as xsd:boolean; a result of true or false comes back under
            // setEnableAnonymousAccessReturn.
            object[] results = this.Invoke("setEnableAnonymousAccess", new object[] {
                        in0,
                        in1});
            // Unboxing fails with NullReferenceException if index zero is null.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void setEnableAnonymousAccessAsync(string in0, bool in1) {
            // Forwards with no userState.
            this.setEnableAnonymousAccessAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void setEnableAnonymousAccessAsync(string in0, bool in1, object userState) {
            // Created once per instance on first use.
            if ((this.setEnableAnonymousAccessOperationCompleted == null)) {
                this.setEnableAnonymousAccessOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetEnableAnonymousAccessOperationCompleted);
            }
            // Same argument order as the blocking call: in0 first, then the flag.
            this.InvokeAsync("setEnableAnonymousAccess", new object[] {
                        in0,
                        in1}, this.setEnableAnonymousAccessOperationCompleted, userState);
        }
        
        private void OnsetEnableAnonymousAccessOperationCompleted(object arg) {
            if ((this.setEnableAnonymousAccessCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers receive the returned bool through the args; without a subscriber it
                // is lost.
                this.setEnableAnonymousAccessCompleted(this, new setEnableAnonymousAccessCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelsByIdReturn")]
        public RemoteLabel[] getLabelsById(string in0, long in1) {
            // in1 is a 64-bit long, serialized as xsd:long, so values beyond the Int32 range are
            // sent intact.
            object[] results = this.Invoke("getLabelsById", new object[] {
                        in0,
                        in1});
            // A RemoteLabel array from getLabelsByIdReturn; null and empty are both possible
            // results.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getLabelsByIdAsync(string in0, long in1) {
            // Null userState.
            this.getLabelsByIdAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getLabelsByIdAsync(string in0, long in1, object userState) {
            // One-time lazy creation for this operation's callback.
            if ((this.getLabelsByIdOperationCompleted == null)) {
                this.getLabelsByIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelsByIdOperationCompleted);
            }
            // Parameters in declared order, in0 then the long.
            this.InvokeAsync("getLabelsById", new object[] {
                        in0,
                        in1}, this.getLabelsByIdOperationCompleted, userState);
        }
        
        private void OngetLabelsByIdOperationCompleted(object arg) {
            if ((this.getLabelsByIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getLabelsByIdCompleted with the raw results wrapped in its typed args.
                this.getLabelsByIdCompleted(this, new getLabelsByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelContentByIdReturn")]
        public RemoteSearchResult[] getLabelContentById(string in0, long in1) {
            // One of three label-content lookups in this class; this one sends a long in1, and all
            // three read a RemoteSearchResult array.
            object[] results = this.Invoke("getLabelContentById", new object[] {
                        in0,
                        in1});
            // Null passes through the reference cast, so callers must check for it before
            // iterating.
            return ((RemoteSearchResult[])(results[0]));
        }
        
        /// <remarks/>
        public void getLabelContentByIdAsync(string in0, long in1) {
            // Forwards with no userState.
            this.getLabelContentByIdAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getLabelContentByIdAsync(string in0, long in1, object userState) {
            // Created once per instance.
            if ((this.getLabelContentByIdOperationCompleted == null)) {
                this.getLabelContentByIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelContentByIdOperationCompleted);
            }
            this.InvokeAsync("getLabelContentById", new object[] {
                        in0,
                        in1}, this.getLabelContentByIdOperationCompleted, userState);
        }
        
        private void OngetLabelContentByIdOperationCompleted(object arg) {
            if ((this.getLabelContentByIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised only if a handler is attached.
                this.getLabelContentByIdCompleted(this, new getLabelContentByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelContentByNameReturn")]
        public RemoteSearchResult[] getLabelContentByName(string in0, string in1) {
            // The string-based lookup; both arguments are strings, so swapping in0 and in1
            // compiles but sends each value in the wrong position.
            object[] results = this.Invoke("getLabelContentByName", new object[] {
                        in0,
                        in1});
            // Reads getLabelContentByNameReturn and returns it as a RemoteSearchResult array,
            // possibly null.
            return ((RemoteSearchResult[])(results[0]));
        }
        
        /// <remarks/>
        public void getLabelContentByNameAsync(string in0, string in1) {
            // Null userState.
            this.getLabelContentByNameAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getLabelContentByNameAsync(string in0, string in1, object userState) {
            // Lazily built on first use.
            if ((this.getLabelContentByNameOperationCompleted == null)) {
                this.getLabelContentByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelContentByNameOperationCompleted);
            }
            // Keep in0 before in1; the server matches RPC parameters by position in this array.
            this.InvokeAsync("getLabelContentByName", new object[] {
                        in0,
                        in1}, this.getLabelContentByNameOperationCompleted, userState);
        }
        
        private void OngetLabelContentByNameOperationCompleted(object arg) {
            if ((this.getLabelContentByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args get the same four values as every other handler here.
                this.getLabelContentByNameCompleted(this, new getLabelContentByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelContentByObjectReturn")]
        public RemoteSearchResult[] getLabelContentByObject(string in0, RemoteLabel in1) {
            // The object-based lookup: in1 is a whole RemoteLabel serialized under SOAP encoding
            // rather than a name or id.
            object[] results = this.Invoke("getLabelContentByObject", new object[] {
                        in0,
                        in1});
            // Returns the RemoteSearchResult array from getLabelContentByObjectReturn.
            return ((RemoteSearchResult[])(results[0]));
        }
        
        /// <remarks/>
        public void getLabelContentByObjectAsync(string in0, RemoteLabel in1) {
            // Forwards with no userState.
            this.getLabelContentByObjectAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getLabelContentByObjectAsync(string in0, RemoteLabel in1, object userState) {
            // Created once per instance on first use.
            if ((this.getLabelContentByObjectOperationCompleted == null)) {
                this.getLabelContentByObjectOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelContentByObjectOperationCompleted);
            }
            this.InvokeAsync("getLabelContentByObject", new object[] {
                        in0,
                        in1}, this.getLabelContentByObjectOperationCompleted, userState);
        }
        
        private void OngetLabelContentByObjectOperationCompleted(object arg) {
            if ((this.getLabelContentByObjectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results reach the caller only through getLabelContentByObjectCompleted.
                this.getLabelContentByObjectCompleted(this, new getLabelContentByObjectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addLabelByNameReturn")]
        public bool addLabelByName(string in0, string in1, long in2) {
            // Three parameters in order: in0, the string in1 and the 64-bit in2.
            object[] results = this.Invoke("addLabelByName", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes addLabelByNameReturn; a null element throws instead of reading as false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void addLabelByNameAsync(string in0, string in1, long in2) {
            // Forwards all three arguments with a null userState.
            this.addLabelByNameAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void addLabelByNameAsync(string in0, string in1, long in2, object userState) {
            // Lazy one-time creation.
            if ((this.addLabelByNameOperationCompleted == null)) {
                this.addLabelByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddLabelByNameOperationCompleted);
            }
            // Argument order must match the blocking call exactly, as the array is positional.
            this.InvokeAsync("addLabelByName", new object[] {
                        in0,
                        in1,
                        in2}, this.addLabelByNameOperationCompleted, userState);
        }
        
        private void OnaddLabelByNameOperationCompleted(object arg) {
            if ((this.addLabelByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A failed add surfaces only as Error on the args, and only if a handler is
                // attached.
                this.addLabelByNameCompleted(this, new addLabelByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addLabelByIdReturn")]
        public bool addLabelById(string in0, long in1, long in2) {
            // Both in1 and in2 are longs, so swapping them compiles and sends each id in the
            // other's position.
            object[] results = this.Invoke("addLabelById", new object[] {
                        in0,
                        in1,
                        in2});
            // Same unboxing rule as the other bool results.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void addLabelByIdAsync(string in0, long in1, long in2) {
            // Forwards with no userState.
            this.addLabelByIdAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void addLabelByIdAsync(string in0, long in1, long in2, object userState) {
            // Created on the first asynchronous call and reused afterwards.
            if ((this.addLabelByIdOperationCompleted == null)) {
                this.addLabelByIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddLabelByIdOperationCompleted);
            }
            this.InvokeAsync("addLabelById", new object[] {
                        in0,
                        in1,
                        in2}, this.addLabelByIdOperationCompleted, userState);
        }
        
        private void OnaddLabelByIdOperationCompleted(object arg) {
            if ((this.addLabelByIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises addLabelByIdCompleted with the boxed bool inside Results.
                this.addLabelByIdCompleted(this, new addLabelByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addLabelByObjectReturn")]
        public bool addLabelByObject(string in0, RemoteLabel in1, long in2) {
            // in1 is a RemoteLabel object and in2 a long; the object is serialized in full under
            // SOAP encoding.
            object[] results = this.Invoke("addLabelByObject", new object[] {
                        in0,
                        in1,
                        in2});
            // Reads addLabelByObjectReturn as a bool.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void addLabelByObjectAsync(string in0, RemoteLabel in1, long in2) {
            // Forwards with a null userState.
            this.addLabelByObjectAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void addLabelByObjectAsync(string in0, RemoteLabel in1, long in2, object userState) {
            // Lazily built, once per instance.
            if ((this.addLabelByObjectOperationCompleted == null)) {
                this.addLabelByObjectOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddLabelByObjectOperationCompleted);
            }
            this.InvokeAsync("addLabelByObject", new object[] {
                        in0,
                        in1,
                        in2}, this.addLabelByObjectOperationCompleted, userState);
        }
        
        private void OnaddLabelByObjectOperationCompleted(object arg) {
            if ((this.addLabelByObjectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Dropped silently without a subscriber.
                this.addLabelByObjectCompleted(this, new addLabelByObjectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addLabelByNameToSpaceReturn")]
        public bool addLabelByNameToSpace(string in0, string in1, string in2) {
            // Three strings in a row; only their position tells them apart, so the order in this
            // array is the whole contract.
            object[] results = this.Invoke("addLabelByNameToSpace", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes addLabelByNameToSpaceReturn; null throws.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void addLabelByNameToSpaceAsync(string in0, string in1, string in2) {
            // Forwards with no userState.
            this.addLabelByNameToSpaceAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void addLabelByNameToSpaceAsync(string in0, string in1, string in2, object userState) {
            // One-time creation of this operation's callback.
            if ((this.addLabelByNameToSpaceOperationCompleted == null)) {
                this.addLabelByNameToSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddLabelByNameToSpaceOperationCompleted);
            }
            this.InvokeAsync("addLabelByNameToSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.addLabelByNameToSpaceOperationCompleted, userState);
        }
        
        private void OnaddLabelByNameToSpaceOperationCompleted(object arg) {
            if ((this.addLabelByNameToSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the matching Completed event when one is attached.
                this.addLabelByNameToSpaceCompleted(this, new addLabelByNameToSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeLabelByNameReturn")]
        public bool removeLabelByName(string in0, string in1, long in2) {
            // Mirrors addLabelByName's parameter shape: a string in1 and a long in2.
            object[] results = this.Invoke("removeLabelByName", new object[] {
                        in0,
                        in1,
                        in2});
            // The bool comes from removeLabelByNameReturn.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeLabelByNameAsync(string in0, string in1, long in2) {
            // Null userState.
            this.removeLabelByNameAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void removeLabelByNameAsync(string in0, string in1, long in2, object userState) {
            // Created on first use.
            if ((this.removeLabelByNameOperationCompleted == null)) {
                this.removeLabelByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveLabelByNameOperationCompleted);
            }
            this.InvokeAsync("removeLabelByName", new object[] {
                        in0,
                        in1,
                        in2}, this.removeLabelByNameOperationCompleted, userState);
        }
        
        private void OnremoveLabelByNameOperationCompleted(object arg) {
            if ((this.removeLabelByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Outcome delivered only through removeLabelByNameCompleted.
                this.removeLabelByNameCompleted(this, new removeLabelByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeLabelByIdReturn")]
        public bool removeLabelById(string in0, long in1, long in2) {
            // Two longs after in0, in the same order as addLabelById.
            object[] results = this.Invoke("removeLabelById", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxing a null element throws NullReferenceException.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeLabelByIdAsync(string in0, long in1, long in2) {
            // Forwards with no userState.
            this.removeLabelByIdAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void removeLabelByIdAsync(string in0, long in1, long in2, object userState) {
            // Built once per instance.
            if ((this.removeLabelByIdOperationCompleted == null)) {
                this.removeLabelByIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveLabelByIdOperationCompleted);
            }
            this.InvokeAsync("removeLabelById", new object[] {
                        in0,
                        in1,
                        in2}, this.removeLabelByIdOperationCompleted, userState);
        }
        
        private void OnremoveLabelByIdOperationCompleted(object arg) {
            if ((this.removeLabelByIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised on the captured context with the bool result.
                this.removeLabelByIdCompleted(this, new removeLabelByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeLabelByObjectReturn")]
        public bool removeLabelByObject(string in0, RemoteLabel in1, long in2) {
            // RemoteLabel object in in1 and a long in in2, matching addLabelByObject.
            object[] results = this.Invoke("removeLabelByObject", new object[] {
                        in0,
                        in1,
                        in2});
            // Reads removeLabelByObjectReturn.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeLabelByObjectAsync(string in0, RemoteLabel in1, long in2) {
            // Null userState.
            this.removeLabelByObjectAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void removeLabelByObjectAsync(string in0, RemoteLabel in1, long in2, object userState) {
            // Lazy one-time creation.
            if ((this.removeLabelByObjectOperationCompleted == null)) {
                this.removeLabelByObjectOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveLabelByObjectOperationCompleted);
            }
            this.InvokeAsync("removeLabelByObject", new object[] {
                        in0,
                        in1,
                        in2}, this.removeLabelByObjectOperationCompleted, userState);
        }
        
        private void OnremoveLabelByObjectOperationCompleted(object arg) {
            if ((this.removeLabelByObjectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Dropped when no handler is attached.
                this.removeLabelByObjectCompleted(this, new removeLabelByObjectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeLabelByNameFromSpaceReturn")]
        public bool removeLabelByNameFromSpace(string in0, string in1, string in2) {
            // Three positional strings, as in addLabelByNameToSpace.
            object[] results = this.Invoke("removeLabelByNameFromSpace", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes removeLabelByNameFromSpaceReturn; null throws.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeLabelByNameFromSpaceAsync(string in0, string in1, string in2) {
            // Forwards with no userState.
            this.removeLabelByNameFromSpaceAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void removeLabelByNameFromSpaceAsync(string in0, string in1, string in2, object userState) {
            // Created once, reused by later calls.
            if ((this.removeLabelByNameFromSpaceOperationCompleted == null)) {
                this.removeLabelByNameFromSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveLabelByNameFromSpaceOperationCompleted);
            }
            this.InvokeAsync("removeLabelByNameFromSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.removeLabelByNameFromSpaceOperationCompleted, userState);
        }
        
        private void OnremoveLabelByNameFromSpaceOperationCompleted(object arg) {
            if ((this.removeLabelByNameFromSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised only with a subscriber present.
                this.removeLabelByNameFromSpaceCompleted(this, new removeLabelByNameFromSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAnonymousUsePermissionReturn")]
        public bool removeAnonymousUsePermission(string in0) {
            // Single-parameter request; only in0 is sent.
            object[] results = this.Invoke("removeAnonymousUsePermission", new object[] {
                        in0});
            // Unboxing requires a boxed bool at index zero.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeAnonymousUsePermissionAsync(string in0) {
            // Forwards with a null userState to the two-argument overload, which starts the call
            // and reports through the matching Completed event.
            this.removeAnonymousUsePermissionAsync(in0, null);
        }
    }
}
