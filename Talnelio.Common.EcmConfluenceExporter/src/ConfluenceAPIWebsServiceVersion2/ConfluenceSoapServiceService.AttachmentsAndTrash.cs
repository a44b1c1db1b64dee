/*
 * Client-side proxy methods for a SOAP RPC service, covering page ancestry, attachments, page
 * permissions, spaces, comments, watch checks, trash, group membership and plugin installation.
 * Each remote operation follows one pattern. A blocking method passes its arguments in order to
 * Invoke and casts the first element of the returned array. An async pair hands the same arguments
 * to InvokeAsync with a lazily created SendOrPostCallback. A private handler turns the framework's
 * InvokeCompletedEventArgs into a typed Completed event. The callback fields and events are
 * per-proxy state, so every async call of one operation on one instance shares one callback and
 * raises one event.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2 {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;


    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        public void getDescendentsAsync(string in0, long in1, object userState) {
            // The callback is created on the first async getDescendents call and then reused for
            // every later one on this proxy. It points at the handler below, which the framework
            // calls once the response, fault or cancellation is known.
            if ((this.getDescendentsOperationCompleted == null)) {
                this.getDescendentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetDescendentsOperationCompleted);
            }
            // The string is the remote method name and must match it exactly. The arguments go in
            // the order in0, in1 because RPC encoding binds parameters by position, not by name.
            // InvokeAsync returns at once, and userState is handed back untouched in the completed
            // event.
            this.InvokeAsync("getDescendents", new object[] {
                        in0,
                        in1}, this.getDescendentsOperationCompleted, userState);
        }

        /// <summary>
        /// InvokeAsync posts this callback through the synchronization context captured when the
        /// call started. With a UI context, the event below is raised on the UI thread rather than
        /// on a network thread.
        /// </summary>
        private void OngetDescendentsOperationCompleted(object arg) {
            // If nobody has subscribed, the outcome is dropped here, including any error or
            // cancellation, and nothing else reports it.
            if ((this.getDescendentsCompleted != null)) {
                // The framework packs the raw result array, the exception if any, the cancel flag
                // and the caller's userState into this object before posting it.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // All four pieces are handed on unchanged, so subscribers must check Error and
                // Cancelled before reading a result.
                this.getDescendentsCompleted(this, new getDescendentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAncestorsReturn")]
        public RemotePageSummary[] getAncestors(string in0, long in1) {
            // Invoke serializes the arguments, posts the request and blocks until the response is
            // parsed. A SOAP fault returned by the server comes out of this call as a
            // SoapException, not as a return value.
            object[] results = this.Invoke("getAncestors", new object[] {
                        in0,
                        in1});
            // The response carries a single return part, named getAncestorsReturn by the attribute
            // above, so index 0 holds the whole result. Here that result is deserialized as an
            // array of page summaries.
            return ((RemotePageSummary[])(results[0]));
        }

        /// <remarks/>
        public void getAncestorsAsync(string in0, long in1) {
            // Forwards with a null userState, so a getAncestorsCompleted handler gets no token to
            // tell this call apart from other pending getAncestors calls on the same proxy.
            this.getAncestorsAsync(in0, in1, null);
        }

        /// <remarks/>
        public void getAncestorsAsync(string in0, long in1, object userState) {
            // The callback is built once and kept in a field, so repeated getAncestors calls do
            // not allocate a new delegate each time.
            if ((this.getAncestorsOperationCompleted == null)) {
                this.getAncestorsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAncestorsOperationCompleted);
            }
            // Uses the same operation name and argument order as the blocking getAncestors, so
            // both paths put the same request on the wire.
            this.InvokeAsync("getAncestors", new object[] {
                        in0,
                        in1}, this.getAncestorsOperationCompleted, userState);
        }

        /// <summary>
        /// Called by the framework once the async getAncestors exchange finishes, whether it
        /// succeeds, fails or is cancelled.
        /// </summary>
        private void OngetAncestorsOperationCompleted(object arg) {
            // Without a subscriber, the ancestors result and any exception are discarded here.
            if ((this.getAncestorsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the framework's result array in the getAncestors-specific args type, so
                // handlers do not have to index and cast the array themselves.
                this.getAncestorsCompleted(this, new getAncestorsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAttachmentsReturn")]
        public RemoteAttachment[] getAttachments(string in0, long in1) {
            // Sends the page-scoped attachment listing request with the string first and the long
            // id second, blocking the calling thread until the reply arrives.
            object[] results = this.Invoke("getAttachments", new object[] {
                        in0,
                        in1});
            // Casts the one return part to an array of attachments. The cast throws
            // InvalidCastException if the deserialized value is of any other type.
            return ((RemoteAttachment[])(results[0]));
        }

        /// <remarks/>
        public void getAttachmentsAsync(string in0, long in1) {
            // Convenience overload that forwards with no userState token.
            this.getAttachmentsAsync(in0, in1, null);
        }

        /// <remarks/>
        public void getAttachmentsAsync(string in0, long in1, object userState) {
            // Created lazily so that proxies which never call getAttachmentsAsync never build this
            // delegate.
            if ((this.getAttachmentsOperationCompleted == null)) {
                this.getAttachmentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAttachmentsOperationCompleted);
            }
            // Queues the call and returns. The result reaches callers only through
            // getAttachmentsCompleted, so a subscriber must be attached before the reply comes
            // back.
            this.InvokeAsync("getAttachments", new object[] {
                        in0,
                        in1}, this.getAttachmentsOperationCompleted, userState);
        }

        /// <summary>
        /// Runs on the context captured by InvokeAsync once the getAttachments response is
        /// processed.
        /// </summary>
        private void OngetAttachmentsOperationCompleted(object arg) {
            // Only when a handler is attached is the typed args object built and the event raised.
            if ((this.getAttachmentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes Error through as is, so a fault from getAttachments shows up on the args
                // object rather than being thrown.
                this.getAttachmentsCompleted(this, new getAttachmentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAttachmentReturn")]
        public RemoteAttachment getAttachment(string in0, long in1, string in2, int in3) {
            // Four parameters go out in this exact order: string, long, string, int. Reordering
            // the array would send values to the wrong RPC parameters even though the types would
            // still serialize.
            object[] results = this.Invoke("getAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Unlike getAttachments, this returns a single attachment object, taken as the first
            // and only return part.
            return ((RemoteAttachment)(results[0]));
        }

        /// <remarks/>
        public void getAttachmentAsync(string in0, long in1, string in2, int in3) {
            // Supplies a null userState and keeps the same four arguments in the same order.
            this.getAttachmentAsync(in0, in1, in2, in3, null);
        }

        /// <remarks/>
        public void getAttachmentAsync(string in0, long in1, string in2, int in3, object userState) {
            // Shares one callback among all getAttachment async calls on this proxy; callers tell
            // them apart by the userState they pass.
            if ((this.getAttachmentOperationCompleted == null)) {
                this.getAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAttachmentOperationCompleted);
            }
            // Same argument order as the blocking getAttachment above, so both paths send
            // identical requests.
            this.InvokeAsync("getAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getAttachmentOperationCompleted, userState);
        }

        /// <summary>
        /// Completion handler for getAttachmentAsync, invoked through the callback stored in
        /// getAttachmentOperationCompleted.
        /// </summary>
        private void OngetAttachmentOperationCompleted(object arg) {
            // A missing subscriber means the fetched attachment metadata is never delivered
            // anywhere.
            if ((this.getAttachmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards results, error, cancel flag and token into
                // getAttachmentCompletedEventArgs in the constructor's expected order.
                this.getAttachmentCompleted(this, new getAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpaceStatusReturn")]
        public string getSpaceStatus(string in0, string in1) {
            // Both parameters are strings here, and the call blocks until the server returns or
            // faults.
            object[] results = this.Invoke("getSpaceStatus", new object[] {
                        in0,
                        in1});
            // Casts the first return part to string; a reply without a value yields null after the
            // cast rather than an exception.
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void getSpaceStatusAsync(string in0, string in1) {
            // Forwards with userState null.
            this.getSpaceStatusAsync(in0, in1, null);
        }

        /// <remarks/>
        public void getSpaceStatusAsync(string in0, string in1, object userState) {
            // Lazily creates the callback that routes completion to
            // OngetSpaceStatusOperationCompleted.
            if ((this.getSpaceStatusOperationCompleted == null)) {
                this.getSpaceStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpaceStatusOperationCompleted);
            }
            // Two string arguments go out in order, matching the blocking getSpaceStatus.
            this.InvokeAsync("getSpaceStatus", new object[] {
                        in0,
                        in1}, this.getSpaceStatusOperationCompleted, userState);
        }

        /// <summary>
        /// Runs once the async getSpaceStatus exchange ends, with its outcome in arg.
        /// </summary>
        private void OngetSpaceStatusOperationCompleted(object arg) {
            // No subscriber means the status string is silently discarded.
            if ((this.getSpaceStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getSpaceStatusCompleted with the framework's data wrapped in the
                // operation's own args type.
                this.getSpaceStatusCompleted(this, new getSpaceStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPagesReturn")]
        public RemotePageSummary[] getPages(string in0, string in1) {
            // Takes two strings, unlike getAncestors and getAttachments, which take a string and a
            // long.
            object[] results = this.Invoke("getPages", new object[] {
                        in0,
                        in1});
            // The first return part is cast to an array of page summaries, the same element type
            // as getAncestors and getTopLevelPages return.
            return ((RemotePageSummary[])(results[0]));
        }

        /// <remarks/>
        public void getPagesAsync(string in0, string in1) {
            // Null userState overload.
            this.getPagesAsync(in0, in1, null);
        }

        /// <remarks/>
        public void getPagesAsync(string in0, string in1, object userState) {
            // The callback is stored so that every getPagesAsync call reuses it.
            if ((this.getPagesOperationCompleted == null)) {
                this.getPagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPagesOperationCompleted);
            }
            // Starts the request without blocking; the page list arrives later through
            // getPagesCompleted.
            this.InvokeAsync("getPages", new object[] {
                        in0,
                        in1}, this.getPagesOperationCompleted, userState);
        }

        /// <summary>
        /// Translates the generic completion into the getPages-specific event.
        /// </summary>
        private void OngetPagesOperationCompleted(object arg) {
            // The event field is checked before use, so raising it with no handlers cannot throw a
            // NullReferenceException.
            if ((this.getPagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled are passed through unchanged, so handlers must check them
                // before reading the result.
                this.getPagesCompleted(this, new getPagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPagePermissionsReturn")]
        public RemotePermission[] getPagePermissions(string in0, long in1) {
            // Sends a string and a long, and blocks until the permission list or a fault comes
            // back.
            object[] results = this.Invoke("getPagePermissions", new object[] {
                        in0,
                        in1});
            // Casts the return part to an array of permission objects.
            return ((RemotePermission[])(results[0]));
        }

        /// <remarks/>
        public void getPagePermissionsAsync(string in0, long in1) {
            // Forwards to the userState overload with null.
            this.getPagePermissionsAsync(in0, in1, null);
        }

        /// <remarks/>
        public void getPagePermissionsAsync(string in0, long in1, object userState) {
            // Created once per proxy on the first getPagePermissionsAsync call.
            if ((this.getPagePermissionsOperationCompleted == null)) {
                this.getPagePermissionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPagePermissionsOperationCompleted);
            }
            // The arguments are packed in the same order as the blocking overload so the RPC
            // positions line up.
            this.InvokeAsync("getPagePermissions", new object[] {
                        in0,
                        in1}, this.getPagePermissionsOperationCompleted, userState);
        }

        /// <summary>
        /// Invoked through the stored callback when the async permission fetch finishes.
        /// </summary>
        private void OngetPagePermissionsOperationCompleted(object arg) {
            // Without a handler, the permission result is dropped.
            if ((this.getPagePermissionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the outcome in getPagePermissionsCompletedEventArgs for subscribers.
                this.getPagePermissionsCompleted(this, new getPagePermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpacesReturn")]
        public RemoteSpaceSummary[] getSpaces(string in0) {
            // The only operation in this group that takes a single argument, so the array has one
            // element.
            object[] results = this.Invoke("getSpaces", new object[] {
                        in0});
            // Casts the return part to an array of space summaries.
            return ((RemoteSpaceSummary[])(results[0]));
        }

        /// <remarks/>
        public void getSpacesAsync(string in0) {
            // Forwards with no userState.
            this.getSpacesAsync(in0, null);
        }

        /// <remarks/>
        public void getSpacesAsync(string in0, object userState) {
            // Lazy creation of the getSpaces completion callback.
            if ((this.getSpacesOperationCompleted == null)) {
                this.getSpacesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpacesOperationCompleted);
            }
            // A one-element argument array, matching the blocking getSpaces.
            this.InvokeAsync("getSpaces", new object[] {
                        in0}, this.getSpacesOperationCompleted, userState);
        }

        /// <summary>
        /// Completion handler for getSpacesAsync.
        /// </summary>
        private void OngetSpacesOperationCompleted(object arg) {
            // Skips all work when nothing listens to getSpacesCompleted.
            if ((this.getSpacesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the event with the raw results wrapped in the typed args.
                this.getSpacesCompleted(this, new getSpacesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setContentPermissionsReturn")]
        public bool setContentPermissions(string in0, long in1, string in2, RemoteContentPermission[] in3) {
            // The fourth argument is an array of RemoteContentPermission objects, serialized with
            // SOAP encoding as a single array parameter in position in3.
            object[] results = this.Invoke("setContentPermissions", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Unboxes the first return part to bool. This needs the reply to carry a boolean
            // value, since unboxing null or any other type throws.
            return ((bool)(results[0]));
        }

        /// <remarks/>
        public void setContentPermissionsAsync(string in0, long in1, string in2, RemoteContentPermission[] in3) {
            // Forwards all four arguments plus a null userState.
            this.setContentPermissionsAsync(in0, in1, in2, in3, null);
        }

        /// <remarks/>
        public void setContentPermissionsAsync(string in0, long in1, string in2, RemoteContentPermission[] in3, object userState) {
            // The callback is built once and shared by every setContentPermissionsAsync call on
            // this proxy.
            if ((this.setContentPermissionsOperationCompleted == null)) {
                this.setContentPermissionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetContentPermissionsOperationCompleted);
            }
            // Same four arguments and order as the blocking setContentPermissions, including the
            // permission array.
            this.InvokeAsync("setContentPermissions", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.setContentPermissionsOperationCompleted, userState);
        }

        /// <summary>
        /// Runs when the async permission update completes or fails.
        /// </summary>
        private void OnsetContentPermissionsOperationCompleted(object arg) {
            // With no subscriber, the success flag and any error are lost.
            if ((this.setContentPermissionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Hands the framework's data to setContentPermissionsCompletedEventArgs.
                this.setContentPermissionsCompleted(this, new setContentPermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("moveAttachmentReturn")]
        public bool moveAttachment(string in0, long in1, string in2, long in3, string in4) {
            // Five arguments in the order string, long, string, long, string. The two long values
            // sit in positions in1 and in3, so swapping them still serializes but sends different
            // values.
            object[] results = this.Invoke("moveAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            // Unboxes the single boolean return part.
            return ((bool)(results[0]));
        }

        /// <remarks/>
        public void moveAttachmentAsync(string in0, long in1, string in2, long in3, string in4) {
            // Forwards the five arguments with a null userState.
            this.moveAttachmentAsync(in0, in1, in2, in3, in4, null);
        }

        /// <remarks/>
        public void moveAttachmentAsync(string in0, long in1, string in2, long in3, string in4, object userState) {
            // Created on the first moveAttachmentAsync call and reused afterwards.
            if ((this.moveAttachmentOperationCompleted == null)) {
                this.moveAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmoveAttachmentOperationCompleted);
            }
            // Matches the blocking moveAttachment's five-argument order exactly.
            this.InvokeAsync("moveAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.moveAttachmentOperationCompleted, userState);
        }

        /// <summary>
        /// Completion handler wired to moveAttachmentOperationCompleted.
        /// </summary>
        private void OnmoveAttachmentOperationCompleted(object arg) {
            // No handler means the move result is not reported.
            if ((this.moveAttachmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the outcome in moveAttachmentCompletedEventArgs.
                this.moveAttachmentCompleted(this, new moveAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getTopLevelPagesReturn")]
        public RemotePageSummary[] getTopLevelPages(string in0, string in1) {
            // Two string arguments, the same signature shape as getPages.
            object[] results = this.Invoke("getTopLevelPages", new object[] {
                        in0,
                        in1});
            // Casts the return part to an array of page summaries.
            return ((RemotePageSummary[])(results[0]));
        }

        /// <remarks/>
        public void getTopLevelPagesAsync(string in0, string in1) {
            // Null userState overload.
            this.getTopLevelPagesAsync(in0, in1, null);
        }

        /// <remarks/>
        public void getTopLevelPagesAsync(string in0, string in1, object userState) {
            // Lazy callback creation for getTopLevelPagesAsync.
            if ((this.getTopLevelPagesOperationCompleted == null)) {
                this.getTopLevelPagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTopLevelPagesOperationCompleted);
            }
            // Sends the same request as the blocking getTopLevelPages without waiting for it.
            this.InvokeAsync("getTopLevelPages", new object[] {
                        in0,
                        in1}, this.getTopLevelPagesOperationCompleted, userState);
        }

        /// <summary>
        /// Translates the completion into getTopLevelPagesCompleted.
        /// </summary>
        private void OngetTopLevelPagesOperationCompleted(object arg) {
            // Does nothing when no handler is attached.
            if ((this.getTopLevelPagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the event with results, error, cancel flag and token.
                this.getTopLevelPagesCompleted(this, new getTopLevelPagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAttachmentDataReturn", DataType="base64Binary")]
        public byte[] getAttachmentData(string in0, long in1, string in2, int in3) {
            // The four arguments have the same types and order as getAttachment, but the reply
            // holds raw bytes rather than metadata.
            object[] results = this.Invoke("getAttachmentData", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // The return attribute marks the value as base64Binary, so the XML carries base64 text
            // and the serializer decodes it into this byte array before the cast.
            return ((byte[])(results[0]));
        }

        /// <remarks/>
        public void getAttachmentDataAsync(string in0, long in1, string in2, int in3) {
            // Forwards the four arguments with no userState.
            this.getAttachmentDataAsync(in0, in1, in2, in3, null);
        }

        /// <remarks/>
        public void getAttachmentDataAsync(string in0, long in1, string in2, int in3, object userState) {
            // The callback is stored so that all getAttachmentDataAsync calls share it.
            if ((this.getAttachmentDataOperationCompleted == null)) {
                this.getAttachmentDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAttachmentDataOperationCompleted);
            }
            // Same argument order as the blocking getAttachmentData.
            this.InvokeAsync("getAttachmentData", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getAttachmentDataOperationCompleted, userState);
        }

        /// <summary>
        /// Invoked once the async download has been received and decoded, or has failed.
        /// </summary>
        private void OngetAttachmentDataOperationCompleted(object arg) {
            // Without a subscriber, the downloaded bytes are dropped.
            if ((this.getAttachmentDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the decoded byte payload in getAttachmentDataCompletedEventArgs.
                this.getAttachmentDataCompleted(this, new getAttachmentDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("editCommentReturn")]
        public RemoteComment editComment(string in0, RemoteComment in1) {
            // Sends a string and a whole RemoteComment object, which SOAP encoding serializes as a
            // structured parameter.
            object[] results = this.Invoke("editComment", new object[] {
                        in0,
                        in1});
            // The server's reply is a RemoteComment that the serializer builds fresh, so in1 is
            // not updated in place.
            return ((RemoteComment)(results[0]));
        }

        /// <remarks/>
        public void editCommentAsync(string in0, RemoteComment in1) {
            // Forwards with a null userState.
            this.editCommentAsync(in0, in1, null);
        }

        /// <remarks/>
        public void editCommentAsync(string in0, RemoteComment in1, object userState) {
            // Lazily creates the editComment completion callback.
            if ((this.editCommentOperationCompleted == null)) {
                this.editCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OneditCommentOperationCompleted);
            }
            // Same two-argument order as the blocking editComment.
            this.InvokeAsync("editComment", new object[] {
                        in0,
                        in1}, this.editCommentOperationCompleted, userState);
        }

        /// <summary>
        /// Completion handler for editCommentAsync.
        /// </summary>
        private void OneditCommentOperationCompleted(object arg) {
            // With no handler, the returned comment is discarded.
            if ((this.editCommentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the outcome to editCommentCompletedEventArgs.
                this.editCommentCompleted(this, new editCommentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("isWatchingSpaceReturn")]
        public bool isWatchingSpace(string in0, string in1, string in2) {
            // Three string arguments, sent in order and blocking until a reply comes back.
            object[] results = this.Invoke("isWatchingSpace", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the boolean return part.
            return ((bool)(results[0]));
        }

        /// <remarks/>
        public void isWatchingSpaceAsync(string in0, string in1, string in2) {
            // Forwards with userState null.
            this.isWatchingSpaceAsync(in0, in1, in2, null);
        }

        /// <remarks/>
        public void isWatchingSpaceAsync(string in0, string in1, string in2, object userState) {
            // Built on the first isWatchingSpaceAsync call.
            if ((this.isWatchingSpaceOperationCompleted == null)) {
                this.isWatchingSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisWatchingSpaceOperationCompleted);
            }
            // Same three-argument order as the blocking isWatchingSpace.
            this.InvokeAsync("isWatchingSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.isWatchingSpaceOperationCompleted, userState);
        }

        /// <summary>
        /// Runs when the async watch check finishes.
        /// </summary>
        private void OnisWatchingSpaceOperationCompleted(object arg) {
            // No subscriber means the answer is lost.
            if ((this.isWatchingSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises isWatchingSpaceCompleted with the typed args.
                this.isWatchingSpaceCompleted(this, new isWatchingSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("isWatchingPageReturn")]
        public bool isWatchingPage(string in0, long in1, string in2) {
            // Differs from isWatchingSpace only in the second argument, a long instead of a
            // string.
            object[] results = this.Invoke("isWatchingPage", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the single boolean return part.
            return ((bool)(results[0]));
        }

        /// <remarks/>
        public void isWatchingPageAsync(string in0, long in1, string in2) {
            // Null userState forwarder.
            this.isWatchingPageAsync(in0, in1, in2, null);
        }

        /// <remarks/>
        public void isWatchingPageAsync(string in0, long in1, string in2, object userState) {
            // Lazy callback for isWatchingPageAsync.
            if ((this.isWatchingPageOperationCompleted == null)) {
                this.isWatchingPageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisWatchingPageOperationCompleted);
            }
            // Same argument order as the blocking isWatchingPage.
            this.InvokeAsync("isWatchingPage", new object[] {
                        in0,
                        in1,
                        in2}, this.isWatchingPageOperationCompleted, userState);
        }

        /// <summary>
        /// Completion handler for the async page-watch check.
        /// </summary>
        private void OnisWatchingPageOperationCompleted(object arg) {
            // Skipped entirely without a subscriber.
            if ((this.isWatchingPageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the outcome in isWatchingPageCompletedEventArgs.
                this.isWatchingPageCompleted(this, new isWatchingPageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("emptyTrashReturn")]
        public bool emptyTrash(string in0, string in1) {
            // Two string arguments; the call blocks until the server reports the outcome.
            object[] results = this.Invoke("emptyTrash", new object[] {
                        in0,
                        in1});
            // Unboxes the boolean result.
            return ((bool)(results[0]));
        }

        /// <remarks/>
        public void emptyTrashAsync(string in0, string in1) {
            // Forwards with no userState.
            this.emptyTrashAsync(in0, in1, null);
        }

        /// <remarks/>
        public void emptyTrashAsync(string in0, string in1, object userState) {
            // Lazily creates the emptyTrash callback.
            if ((this.emptyTrashOperationCompleted == null)) {
                this.emptyTrashOperationCompleted = new System.Threading.SendOrPostCallback(this.OnemptyTrashOperationCompleted);
            }
            // Same two-argument order as the blocking emptyTrash.
            this.InvokeAsync("emptyTrash", new object[] {
                        in0,
                        in1}, this.emptyTrashOperationCompleted, userState);
        }

        /// <summary>
        /// Runs once the async emptyTrash call ends.
        /// </summary>
        private void OnemptyTrashOperationCompleted(object arg) {
            // A missing handler hides both success and failure.
            if ((this.emptyTrashCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises emptyTrashCompleted.
                this.emptyTrashCompleted(this, new emptyTrashCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getTrashContentsReturn")]
        public RemoteContentSummaries getTrashContents(string in0, string in1, int in2, int in3) {
            // Two strings followed by two ints, sent positionally; the reply is a single summaries
            // object, not an array.
            object[] results = this.Invoke("getTrashContents", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Casts the first return part to RemoteContentSummaries.
            return ((RemoteContentSummaries)(results[0]));
        }

        /// <remarks/>
        public void getTrashContentsAsync(string in0, string in1, int in2, int in3) {
            // Forwards the four arguments with a null userState.
            this.getTrashContentsAsync(in0, in1, in2, in3, null);
        }

        /// <remarks/>
        public void getTrashContentsAsync(string in0, string in1, int in2, int in3, object userState) {
            // The callback is shared by all getTrashContentsAsync calls on this proxy.
            if ((this.getTrashContentsOperationCompleted == null)) {
                this.getTrashContentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTrashContentsOperationCompleted);
            }
            // Same argument order as the blocking getTrashContents.
            this.InvokeAsync("getTrashContents", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getTrashContentsOperationCompleted, userState);
        }

        /// <summary>
        /// Completion handler for getTrashContentsAsync.
        /// </summary>
        private void OngetTrashContentsOperationCompleted(object arg) {
            // No subscriber means the summaries are dropped.
            if ((this.getTrashContentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the outcome to getTrashContentsCompletedEventArgs.
                this.getTrashContentsCompleted(this, new getTrashContentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeSpaceReturn")]
        public bool removeSpace(string in0, string in1) {
            // Two string arguments; the call blocks until the server replies or faults.
            object[] results = this.Invoke("removeSpace", new object[] {
                        in0,
                        in1});
            // Unboxes the boolean return part.
            return ((bool)(results[0]));
        }

        /// <remarks/>
        public void removeSpaceAsync(string in0, string in1) {
            // Null userState forwarder.
            this.removeSpaceAsync(in0, in1, null);
        }

        /// <remarks/>
        public void removeSpaceAsync(string in0, string in1, object userState) {
            // Lazy callback creation for removeSpaceAsync.
            if ((this.removeSpaceOperationCompleted == null)) {
                this.removeSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveSpaceOperationCompleted);
            }
            // Same argument order as the blocking removeSpace.
            this.InvokeAsync("removeSpace", new object[] {
                        in0,
                        in1}, this.removeSpaceOperationCompleted, userState);
        }

        /// <summary>
        /// Runs when the async removeSpace finishes.
        /// </summary>
        private void OnremoveSpaceOperationCompleted(object arg) {
            // Without a handler, any error from removeSpace goes unreported.
            if ((this.removeSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises removeSpaceCompleted with the typed args.
                this.removeSpaceCompleted(this, new removeSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addUserToGroupReturn")]
        public bool addUserToGroup(string in0, string in1, string in2) {
            // Three strings sent in order, and the call blocks for the boolean reply.
            object[] results = this.Invoke("addUserToGroup", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the boolean return part.
            return ((bool)(results[0]));
        }

        /// <remarks/>
        public void addUserToGroupAsync(string in0, string in1, string in2) {
            // Forwards with userState null.
            this.addUserToGroupAsync(in0, in1, in2, null);
        }

        /// <remarks/>
        public void addUserToGroupAsync(string in0, string in1, string in2, object userState) {
            // Built once and reused for addUserToGroupAsync.
            if ((this.addUserToGroupOperationCompleted == null)) {
                this.addUserToGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddUserToGroupOperationCompleted);
            }
            // Same three-argument order as the blocking addUserToGroup.
            this.InvokeAsync("addUserToGroup", new object[] {
                        in0,
                        in1,
                        in2}, this.addUserToGroupOperationCompleted, userState);
        }

        /// <summary>
        /// Completion handler for addUserToGroupAsync.
        /// </summary>
        private void OnaddUserToGroupOperationCompleted(object arg) {
            // No subscriber means the result is lost.
            if ((this.addUserToGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises addUserToGroupCompleted.
                this.addUserToGroupCompleted(this, new addUserToGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("installPluginReturn")]
        public bool installPlugin(string in0, string in1, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in2) {
            // The byte array parameter is marked base64Binary, so it is sent as base64 text inside
            // the XML. A large array grows by about a third in transit, for example 3000 bytes
            // become 4000 characters.
            object[] results = this.Invoke("installPlugin", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the boolean return part.
            return ((bool)(results[0]));
        }

        /// <remarks/>
        public void installPluginAsync(string in0, string in1, byte[] in2) {
            // Forwards with a null userState.
            this.installPluginAsync(in0, in1, in2, null);
        }

        /// <remarks/>
        public void installPluginAsync(string in0, string in1, byte[] in2, object userState) {
            // Lazy callback for installPluginAsync.
            if ((this.installPluginOperationCompleted == null)) {
                this.installPluginOperationCompleted = new System.Threading.SendOrPostCallback(this.OninstallPluginOperationCompleted);
            }
            // Sends the same three arguments, including the byte array, as the blocking
            // installPlugin.
            this.InvokeAsync("installPlugin", new object[] {
                        in0,
                        in1,
                        in2}, this.installPluginOperationCompleted, userState);
        }

        /// <summary>
        /// Runs once the async plugin upload completes or fails.
        /// </summary>
        private void OninstallPluginOperationCompleted(object arg) {
            // With no handler, the outcome is not reported.
            if ((this.installPluginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises installPluginCompleted with the typed args.
                this.installPluginCompleted(this, new installPluginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpaceGroupReturn")]
        public RemoteSpaceGroup getSpaceGroup(string in0, string in1) {
            // Two strings, blocking until the space group comes back.
            object[] results = this.Invoke("getSpaceGroup", new object[] {
                        in0,
                        in1});
            // Casts the return part to a single RemoteSpaceGroup.
            return ((RemoteSpaceGroup)(results[0]));
        }

        /// <remarks/>
        public void getSpaceGroupAsync(string in0, string in1) {
            // Null userState forwarder.
            this.getSpaceGroupAsync(in0, in1, null);
        }

        /// <remarks/>
        public void getSpaceGroupAsync(string in0, string in1, object userState) {
            // Lazy callback for getSpaceGroupAsync.
            if ((this.getSpaceGroupOperationCompleted == null)) {
                this.getSpaceGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpaceGroupOperationCompleted);
            }
            // Same two-argument order as the blocking getSpaceGroup.
            this.InvokeAsync("getSpaceGroup", new object[] {
                        in0,
                        in1}, this.getSpaceGroupOperationCompleted, userState);
        }

        /// <summary>
        /// Completion handler for getSpaceGroupAsync.
        /// </summary>
        private void OngetSpaceGroupOperationCompleted(object arg) {
            // Does nothing without a subscriber.
            if ((this.getSpaceGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getSpaceGroupCompleted.
                this.getSpaceGroupCompleted(this, new getSpaceGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setSpaceStatusReturn")]
        public bool setSpaceStatus(string in0, string in1, string in2) {
            // Three strings sent in order, and the call waits for the boolean reply.
            object[] results = this.Invoke("setSpaceStatus", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the boolean return part.
            return ((bool)(results[0]));
        }

        /// <remarks/>
        public void setSpaceStatusAsync(string in0, string in1, string in2) {
            // Forwards the three arguments to the overload that also takes a userState, passing
            // null.
            this.setSpaceStatusAsync(in0, in1, in2, null);
        }
    }
}
