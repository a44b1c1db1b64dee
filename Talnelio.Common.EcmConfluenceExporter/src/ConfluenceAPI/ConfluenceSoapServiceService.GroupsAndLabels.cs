/*
 * Wraps remote SOAP operations on content permissions, attachments, comments, pages, users,
 * groups, spaces, labels and editor settings, each exposed as a blocking call and, for most, an
 * event-based asynchronous form. A blocking method packs its arguments into an object array in
 * parameter order, passes it with the operation name to the base Invoke, and casts the first
 * element of the returned array to its declared result type. An asynchronous method creates one
 * SendOrPostCallback per operation on first use, caches it in a field, and starts the call through
 * InvokeAsync. When the reply or a failure arrives, that callback turns the framework's
 * InvokeCompletedEventArgs into an operation-specific args object and raises the matching
 * Completed event. The shorter Async overloads forward with a null user state, so only a
 * caller-supplied state tells concurrent calls of one operation apart.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPI {
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public void setContentPermissionsAsync(string in0, long in1, string in2, RemoteContentPermission[] in3, object userState) {
            // The completion delegate is built only on the first asynchronous
            // setContentPermissions call on this instance and then reused, so later calls allocate
            // no new handler; until then the field is null.
            if ((this.setContentPermissionsOperationCompleted == null)) {
                this.setContentPermissionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetContentPermissionsOperationCompleted);
            }
            // The four values go out positionally as in0 to in3 under RPC encoding, so the array
            // order must match the order the service declares. InvokeAsync returns at once, and
            // the outcome comes back later through the cached callback together with userState.
            this.InvokeAsync("setContentPermissions", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.setContentPermissionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives the completion that InvokeAsync posts through its AsyncOperation, so under a
        /// synchronization context such as a UI thread it runs on the thread that started the call
        /// rather than on a network thread.
        /// </summary>
        private void OnsetContentPermissionsOperationCompleted(object arg) {
            // With no subscriber attached, the result, any error and the cancel flag are dropped
            // without notice, so handlers must be attached before the call is started.
            if ((this.setContentPermissionsCompleted != null)) {
                // The cast holds because InvokeAsync always hands its completion callback an
                // InvokeCompletedEventArgs; any other argument type would throw
                // InvalidCastException here.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A remote fault or transport error arrives as Error rather than being thrown from
                // setContentPermissionsAsync, and Results, Cancelled and the caller's state pass
                // through unchanged for the handler to inspect.
                this.setContentPermissionsCompleted(this, new setContentPermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("moveAttachmentReturn")]
        public bool moveAttachment(string in0, long in1, string in2, long in3, string in4) {
            // Invoke blocks until the reply is read and throws on a SOAP fault or transport
            // failure; on success results holds the decoded return values. For example, a call
            // with in1 = 7 and in3 = 9 sends the array { in0, 7, in2, 9, in4 }, with the two longs
            // boxed in place.
            object[] results = this.Invoke("moveAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            // Only element 0 is read because the response carries the single moveAttachmentReturn
            // value; it is unboxed to bool, so a false answer comes back as an ordinary result and
            // the caller has to test it.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void moveAttachmentAsync(string in0, long in1, string in2, long in3, string in4) {
            // Forwards with a null user state, so completion events from overlapping
            // moveAttachment calls started this way cannot be told apart by their state.
            this.moveAttachmentAsync(in0, in1, in2, in3, in4, null);
        }
        
        /// <remarks/>
        public void moveAttachmentAsync(string in0, long in1, string in2, long in3, string in4, object userState) {
            // The moveAttachment callback is created lazily and shared by all later asynchronous
            // moveAttachment calls on this proxy.
            if ((this.moveAttachmentOperationCompleted == null)) {
                this.moveAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmoveAttachmentOperationCompleted);
            }
            // The five arguments keep the same order as in the blocking moveAttachment, so both
            // forms send an identical request body.
            this.InvokeAsync("moveAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.moveAttachmentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raised after the asynchronous moveAttachment finishes, fails or is cancelled; the bool
        /// answer reaches the handler only through the wrapped Results array.
        /// </summary>
        private void OnmoveAttachmentOperationCompleted(object arg) {
            // Without a moveAttachmentCompleted subscriber the bool result and any error are
            // discarded.
            if ((this.moveAttachmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled are copied into the event args, so a failed move surfaces in
                // the handler and not as an exception from moveAttachmentAsync.
                this.moveAttachmentCompleted(this, new moveAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("editCommentReturn")]
        public RemoteComment editComment(string in0, RemoteComment in1) {
            // The RemoteComment in in1 is serialized by value into the request, so changes made to
            // that object after this call do not reach the server.
            object[] results = this.Invoke("editComment", new object[] {
                        in0,
                        in1});
            // This is a reference cast, so a null first element is returned as null instead of
            // throwing; the returned RemoteComment is a new object decoded from the reply,
            // separate from in1.
            return ((RemoteComment)(results[0]));
        }
        
        /// <remarks/>
        public void editCommentAsync(string in0, RemoteComment in1) {
            // Forwards to the three-argument overload with a null user state.
            this.editCommentAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void editCommentAsync(string in0, RemoteComment in1, object userState) {
            // Creates the editComment completion delegate once and keeps it for later calls on
            // this instance.
            if ((this.editCommentOperationCompleted == null)) {
                this.editCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OneditCommentOperationCompleted);
            }
            // Starts the request without waiting; the edited comment reaches the caller only
            // through editCommentCompleted.
            this.InvokeAsync("editComment", new object[] {
                        in0,
                        in1}, this.editCommentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs on the context captured when editCommentAsync was called and converts the generic
        /// completion data into editComment-specific args.
        /// </summary>
        private void OneditCommentOperationCompleted(object arg) {
            // No subscriber means the edited comment returned by the server is never seen.
            if ((this.editCommentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes Results, Error, Cancelled and the caller's state unchanged into the typed
                // args.
                this.editCommentCompleted(this, new editCommentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getTopLevelPagesReturn")]
        public RemotePageSummary[] getTopLevelPages(string in0, string in1) {
            // Both string arguments go out in order as in0 and in1; Invoke throws on a fault
            // rather than returning an empty array.
            object[] results = this.Invoke("getTopLevelPages", new object[] {
                        in0,
                        in1});
            // The array cast lets a null first element through as null, so callers should handle
            // both null and an empty page list.
            return ((RemotePageSummary[])(results[0]));
        }
        
        /// <remarks/>
        public void getTopLevelPagesAsync(string in0, string in1) {
            // Forwards with a null user state, which leaves overlapping calls of this operation
            // indistinguishable by state.
            this.getTopLevelPagesAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getTopLevelPagesAsync(string in0, string in1, object userState) {
            // The getTopLevelPages callback is cached after its first creation and reused.
            if ((this.getTopLevelPagesOperationCompleted == null)) {
                this.getTopLevelPagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTopLevelPagesOperationCompleted);
            }
            // Sends the same two-element argument array as the blocking getTopLevelPages, without
            // blocking the caller.
            this.InvokeAsync("getTopLevelPages", new object[] {
                        in0,
                        in1}, this.getTopLevelPagesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles completion of getTopLevelPagesAsync and forwards the page summaries through the
        /// typed event.
        /// </summary>
        private void OngetTopLevelPagesOperationCompleted(object arg) {
            // The page list is lost if nothing has subscribed to getTopLevelPagesCompleted.
            if ((this.getTopLevelPagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The RemotePageSummary array stays inside Results until the typed args expose it
                // to the handler.
                this.getTopLevelPagesCompleted(this, new getTopLevelPagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAttachmentDataReturn", DataType="base64Binary")]
        public byte[] getAttachmentData(string in0, long in1, string in2, int in3) {
            // The long in1 and int in3 are boxed into the argument array, for example in1 = 42 and
            // in3 = 0 give { in0, 42, in2, 0 }; the reply is declared as base64Binary, so the
            // serializer decodes the text back into raw bytes.
            object[] results = this.Invoke("getAttachmentData", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // The whole attachment arrives as one in-memory byte array, so the memory used grows
            // with the size of the attachment; a null element passes through the cast as null.
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void getAttachmentDataAsync(string in0, long in1, string in2, int in3) {
            // Forwards with a null user state.
            this.getAttachmentDataAsync(in0, in1, in2, in3, null);
        }
        
        /// <remarks/>
        public void getAttachmentDataAsync(string in0, long in1, string in2, int in3, object userState) {
            // Builds the getAttachmentData completion delegate only once per proxy instance.
            if ((this.getAttachmentDataOperationCompleted == null)) {
                this.getAttachmentDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAttachmentDataOperationCompleted);
            }
            // The four arguments keep the blocking method's order, so the same request is sent
            // asynchronously.
            this.InvokeAsync("getAttachmentData", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getAttachmentDataOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the decoded attachment bytes, or the failure, to getAttachmentDataCompleted
        /// subscribers.
        /// </summary>
        private void OngetAttachmentDataOperationCompleted(object arg) {
            // With no subscriber the downloaded bytes are dropped as soon as this method returns.
            if ((this.getAttachmentDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The byte array is carried inside Results; Error is set instead when the download
                // or the decoding fails.
                this.getAttachmentDataCompleted(this, new getAttachmentDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeUserReturn")]
        public bool removeUser(string in0, string in1) {
            // Sends two strings in order; a refusal can come back either as a SOAP fault, thrown
            // by Invoke, or as a false result.
            object[] results = this.Invoke("removeUser", new object[] {
                        in0,
                        in1});
            // Unboxes the single removeUserReturn value to bool.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeUserAsync(string in0, string in1) {
            // Forwards with a null user state.
            this.removeUserAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void removeUserAsync(string in0, string in1, object userState) {
            // Lazily creates and caches the removeUser completion delegate.
            if ((this.removeUserOperationCompleted == null)) {
                this.removeUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveUserOperationCompleted);
            }
            // Queues the removeUser request and returns immediately; the bool outcome arrives
            // through removeUserCompleted.
            this.InvokeAsync("removeUser", new object[] {
                        in0,
                        in1}, this.removeUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the completion data for removeUser into its typed event args.
        /// </summary>
        private void OnremoveUserOperationCompleted(object arg) {
            // The outcome of the removal is lost if no handler is attached.
            if ((this.removeUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A failed removal shows up as Error in the args, not as an exception from
                // removeUserAsync.
                this.removeUserCompleted(this, new removeUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("deactivateUserReturn")]
        public bool deactivateUser(string in0, string in1) {
            // Same two-string shape as removeUser but names the deactivateUser operation; the
            // operation name string alone selects the remote method.
            object[] results = this.Invoke("deactivateUser", new object[] {
                        in0,
                        in1});
            // Unboxes the deactivateUserReturn element to bool, so false is an ordinary answer and
            // not an error.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void deactivateUserAsync(string in0, string in1) {
            // Forwards with a null user state.
            this.deactivateUserAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void deactivateUserAsync(string in0, string in1, object userState) {
            // The deactivateUser callback is created on the first asynchronous call and reused
            // afterwards.
            if ((this.deactivateUserOperationCompleted == null)) {
                this.deactivateUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeactivateUserOperationCompleted);
            }
            // Starts deactivateUser without blocking; the result comes back through
            // deactivateUserCompleted.
            this.InvokeAsync("deactivateUser", new object[] {
                        in0,
                        in1}, this.deactivateUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for deactivateUserAsync, running on the context captured at call
        /// time.
        /// </summary>
        private void OndeactivateUserOperationCompleted(object arg) {
            // Skips raising the event when nobody listens, discarding the result.
            if ((this.deactivateUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the bool result, error, cancel flag and state into typed args for the
                // handler.
                this.deactivateUserCompleted(this, new deactivateUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("reactivateUserReturn")]
        public bool reactivateUser(string in0, string in1) {
            // Mirrors deactivateUser with the reactivateUser operation name and the same
            // two-string argument order.
            object[] results = this.Invoke("reactivateUser", new object[] {
                        in0,
                        in1});
            // Unboxes the reactivateUserReturn element to bool.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void reactivateUserAsync(string in0, string in1) {
            // Forwards with a null user state.
            this.reactivateUserAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void reactivateUserAsync(string in0, string in1, object userState) {
            // Builds the reactivateUser completion delegate once per proxy instance.
            if ((this.reactivateUserOperationCompleted == null)) {
                this.reactivateUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnreactivateUserOperationCompleted);
            }
            // Queues reactivateUser and returns at once.
            this.InvokeAsync("reactivateUser", new object[] {
                        in0,
                        in1}, this.reactivateUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the completion of reactivateUserAsync to reactivateUserCompleted subscribers.
        /// </summary>
        private void OnreactivateUserOperationCompleted(object arg) {
            if ((this.reactivateUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled pass through, so the handler decides how to treat a failed
                // reactivation.
                this.reactivateUserCompleted(this, new reactivateUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeGroupReturn")]
        public bool removeGroup(string in0, string in1, string in2) {
            // Three strings go out positionally as in0, in1 and in2; swapping any two changes what
            // the service receives.
            object[] results = this.Invoke("removeGroup", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the removeGroupReturn element to bool.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeGroupAsync(string in0, string in1, string in2) {
            // Forwards with a null user state.
            this.removeGroupAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void removeGroupAsync(string in0, string in1, string in2, object userState) {
            // Creates the removeGroup callback on first use and keeps it.
            if ((this.removeGroupOperationCompleted == null)) {
                this.removeGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveGroupOperationCompleted);
            }
            // Sends the same three-element array as the blocking removeGroup without waiting for
            // the reply.
            this.InvokeAsync("removeGroup", new object[] {
                        in0,
                        in1,
                        in2}, this.removeGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles completion of removeGroupAsync and raises removeGroupCompleted when subscribed.
        /// </summary>
        private void OnremoveGroupOperationCompleted(object arg) {
            if ((this.removeGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the removal outcome and any failure into removeGroupCompletedEventArgs.
                this.removeGroupCompleted(this, new removeGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addSpaceReturn")]
        public RemoteSpace addSpace(string in0, RemoteSpace in1) {
            // The RemoteSpace in in1 is serialized into the request, and what comes back is a
            // separate object decoded from the reply.
            object[] results = this.Invoke("addSpace", new object[] {
                        in0,
                        in1});
            // A reference cast, so a null result passes through; callers should read the server's
            // copy rather than assume in1 was updated.
            return ((RemoteSpace)(results[0]));
        }
        
        /// <remarks/>
        public void addSpaceAsync(string in0, RemoteSpace in1) {
            // Forwards with a null user state.
            this.addSpaceAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void addSpaceAsync(string in0, RemoteSpace in1, object userState) {
            // The addSpace completion delegate is created once and reused for later calls.
            if ((this.addSpaceOperationCompleted == null)) {
                this.addSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddSpaceOperationCompleted);
            }
            // Queues addSpace; the created space arrives only through addSpaceCompleted.
            this.InvokeAsync("addSpace", new object[] {
                        in0,
                        in1}, this.addSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the completion data of addSpaceAsync into typed args.
        /// </summary>
        private void OnaddSpaceOperationCompleted(object arg) {
            // The space returned by the server is lost when no handler is attached.
            if ((this.addSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results carries the returned RemoteSpace, and Error is set instead if creation
                // failed.
                this.addSpaceCompleted(this, new addSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRecentlyUsedLabelsReturn")]
        public RemoteLabel[] getRecentlyUsedLabels(string in0, int in1) {
            // The int in1 is boxed into the array; for example in1 = 10 sends { in0, 10 }, and the
            // service applies it with no check made here.
            object[] results = this.Invoke("getRecentlyUsedLabels", new object[] {
                        in0,
                        in1});
            // An array cast, so a null first element is returned as null rather than as an empty
            // array.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsAsync(string in0, int in1) {
            // Forwards with a null user state.
            this.getRecentlyUsedLabelsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsAsync(string in0, int in1, object userState) {
            // Lazily creates and caches the getRecentlyUsedLabels callback.
            if ((this.getRecentlyUsedLabelsOperationCompleted == null)) {
                this.getRecentlyUsedLabelsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRecentlyUsedLabelsOperationCompleted);
            }
            // Sends the same two arguments asynchronously; the labels arrive through
            // getRecentlyUsedLabelsCompleted.
            this.InvokeAsync("getRecentlyUsedLabels", new object[] {
                        in0,
                        in1}, this.getRecentlyUsedLabelsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for getRecentlyUsedLabelsAsync.
        /// </summary>
        private void OngetRecentlyUsedLabelsOperationCompleted(object arg) {
            if ((this.getRecentlyUsedLabelsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the label array inside Results to the typed args.
                this.getRecentlyUsedLabelsCompleted(this, new getRecentlyUsedLabelsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRecentlyUsedLabelsInSpaceReturn")]
        public RemoteLabel[] getRecentlyUsedLabelsInSpace(string in0, string in1, int in2) {
            // Adds a second string ahead of the int, so the order here is string, string, int.
            object[] results = this.Invoke("getRecentlyUsedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2});
            // Cast back to a RemoteLabel array; null passes through unchanged.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsInSpaceAsync(string in0, string in1, int in2) {
            // Forwards with a null user state.
            this.getRecentlyUsedLabelsInSpaceAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsInSpaceAsync(string in0, string in1, int in2, object userState) {
            // The getRecentlyUsedLabelsInSpace callback is built once and shared by later calls.
            if ((this.getRecentlyUsedLabelsInSpaceOperationCompleted == null)) {
                this.getRecentlyUsedLabelsInSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRecentlyUsedLabelsInSpaceOperationCompleted);
            }
            // Queues the three-argument request without blocking.
            this.InvokeAsync("getRecentlyUsedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.getRecentlyUsedLabelsInSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the labels for the space, or the failure, to
        /// getRecentlyUsedLabelsInSpaceCompleted.
        /// </summary>
        private void OngetRecentlyUsedLabelsInSpaceOperationCompleted(object arg) {
            if ((this.getRecentlyUsedLabelsInSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled are forwarded unchanged together with the caller's state.
                this.getRecentlyUsedLabelsInSpaceCompleted(this, new getRecentlyUsedLabelsInSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getMostPopularLabelsReturn")]
        public RemoteLabel[] getMostPopularLabels(string in0, int in1) {
            // Same string-then-int shape as getRecentlyUsedLabels but names the
            // getMostPopularLabels operation.
            object[] results = this.Invoke("getMostPopularLabels", new object[] {
                        in0,
                        in1});
            // Returns the first element as a RemoteLabel array, or null if the reply holds null.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getMostPopularLabelsAsync(string in0, int in1) {
            // Forwards with a null user state.
            this.getMostPopularLabelsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getMostPopularLabelsAsync(string in0, int in1, object userState) {
            // Creates the getMostPopularLabels completion delegate on first use.
            if ((this.getMostPopularLabelsOperationCompleted == null)) {
                this.getMostPopularLabelsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetMostPopularLabelsOperationCompleted);
            }
            // Starts the request and returns at once; the labels come back through the event.
            this.InvokeAsync("getMostPopularLabels", new object[] {
                        in0,
                        in1}, this.getMostPopularLabelsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the completion data for getMostPopularLabelsAsync into typed args.
        /// </summary>
        private void OngetMostPopularLabelsOperationCompleted(object arg) {
            if ((this.getMostPopularLabelsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The label array stays inside Results until the typed args expose it.
                this.getMostPopularLabelsCompleted(this, new getMostPopularLabelsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getMostPopularLabelsInSpaceReturn")]
        public RemoteLabel[] getMostPopularLabelsInSpace(string in0, string in1, int in2) {
            // Argument order is string, string, int, matching getRecentlyUsedLabelsInSpace.
            object[] results = this.Invoke("getMostPopularLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2});
            // Cast back to a RemoteLabel array; null passes through.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getMostPopularLabelsInSpaceAsync(string in0, string in1, int in2) {
            // Forwards with a null user state.
            this.getMostPopularLabelsInSpaceAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void getMostPopularLabelsInSpaceAsync(string in0, string in1, int in2, object userState) {
            // Caches the getMostPopularLabelsInSpace callback after its first creation.
            if ((this.getMostPopularLabelsInSpaceOperationCompleted == null)) {
                this.getMostPopularLabelsInSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetMostPopularLabelsInSpaceOperationCompleted);
            }
            // Sends the three arguments in order without waiting.
            this.InvokeAsync("getMostPopularLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.getMostPopularLabelsInSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises getMostPopularLabelsInSpaceCompleted with the result or the failure.
        /// </summary>
        private void OngetMostPopularLabelsInSpaceOperationCompleted(object arg) {
            if ((this.getMostPopularLabelsInSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards Results, Error, Cancelled and the caller's state unchanged.
                this.getMostPopularLabelsInSpaceCompleted(this, new getMostPopularLabelsInSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("setEnableWysiwygReturn")]
        public bool setEnableWysiwyg(string in0, bool in1) {
            // The bool in1 is boxed into the argument array and sent as a SOAP boolean value.
            object[] results = this.Invoke("setEnableWysiwyg", new object[] {
                        in0,
                        in1});
            // Unboxes the setEnableWysiwygReturn element to bool.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void setEnableWysiwygAsync(string in0, bool in1) {
            // Forwards with a null user state.
            this.setEnableWysiwygAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void setEnableWysiwygAsync(string in0, bool in1, object userState) {
            // Builds the setEnableWysiwyg callback once and reuses it.
            if ((this.setEnableWysiwygOperationCompleted == null)) {
                this.setEnableWysiwygOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetEnableWysiwygOperationCompleted);
            }
            // Queues the setting change without blocking the caller.
            this.InvokeAsync("setEnableWysiwyg", new object[] {
                        in0,
                        in1}, this.setEnableWysiwygOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for setEnableWysiwygAsync.
        /// </summary>
        private void OnsetEnableWysiwygOperationCompleted(object arg) {
            if ((this.setEnableWysiwygCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A failed change arrives as Error in the args, not as an exception.
                this.setEnableWysiwygCompleted(this, new setEnableWysiwygCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addGroupReturn")]
        public bool addGroup(string in0, string in1) {
            // Two strings are sent in order; a fault is thrown by Invoke, while a refusal can also
            // come back as false.
            object[] results = this.Invoke("addGroup", new object[] {
                        in0,
                        in1});
            // Unboxes the addGroupReturn element to bool.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void addGroupAsync(string in0, string in1) {
            // Forwards with a null user state.
            this.addGroupAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void addGroupAsync(string in0, string in1, object userState) {
            // Creates the addGroup callback on first use and keeps it.
            if ((this.addGroupOperationCompleted == null)) {
                this.addGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddGroupOperationCompleted);
            }
            // Starts addGroup asynchronously; the bool outcome arrives through addGroupCompleted.
            this.InvokeAsync("addGroup", new object[] {
                        in0,
                        in1}, this.addGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the completion data of addGroupAsync into typed args.
        /// </summary>
        private void OnaddGroupOperationCompleted(object arg) {
            if ((this.addGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the creation result or failure on to subscribers.
                this.addGroupCompleted(this, new addGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPermissionsForUserReturn")]
        public string[] getPermissionsForUser(string in0, string in1, string in2) {
            // Three strings go out positionally; the reply holds one string array.
            object[] results = this.Invoke("getPermissionsForUser", new object[] {
                        in0,
                        in1,
                        in2});
            // An array cast, so a null first element is returned as null and an empty array comes
            // back as empty.
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void getPermissionsForUserAsync(string in0, string in1, string in2) {
            // Forwards with a null user state.
            this.getPermissionsForUserAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void getPermissionsForUserAsync(string in0, string in1, string in2, object userState) {
            // Lazily creates the getPermissionsForUser completion delegate.
            if ((this.getPermissionsForUserOperationCompleted == null)) {
                this.getPermissionsForUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPermissionsForUserOperationCompleted);
            }
            // Sends the same three strings as the blocking form, asynchronously.
            this.InvokeAsync("getPermissionsForUser", new object[] {
                        in0,
                        in1,
                        in2}, this.getPermissionsForUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the permission strings, or the failure, to getPermissionsForUserCompleted.
        /// </summary>
        private void OngetPermissionsForUserOperationCompleted(object arg) {
            if ((this.getPermissionsForUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The string array is carried in Results for the typed args to expose.
                this.getPermissionsForUserCompleted(this, new getPermissionsForUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAllPermissionsForGroupReturn")]
        public bool removeAllPermissionsForGroup(string in0, string in1) {
            // Two strings in order; the bool answer reports the outcome unless Invoke throws
            // first.
            object[] results = this.Invoke("removeAllPermissionsForGroup", new object[] {
                        in0,
                        in1});
            // Unboxes the removeAllPermissionsForGroupReturn element to bool.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeAllPermissionsForGroupAsync(string in0, string in1) {
            // Forwards with a null user state.
            this.removeAllPermissionsForGroupAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void removeAllPermissionsForGroupAsync(string in0, string in1, object userState) {
            // The removeAllPermissionsForGroup callback is created once and reused.
            if ((this.removeAllPermissionsForGroupOperationCompleted == null)) {
                this.removeAllPermissionsForGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveAllPermissionsForGroupOperationCompleted);
            }
            // Queues the request and returns immediately.
            this.InvokeAsync("removeAllPermissionsForGroup", new object[] {
                        in0,
                        in1}, this.removeAllPermissionsForGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for removeAllPermissionsForGroupAsync.
        /// </summary>
        private void OnremoveAllPermissionsForGroupOperationCompleted(object arg) {
            if ((this.removeAllPermissionsForGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled reach the handler unchanged together with the bool result.
                this.removeAllPermissionsForGroupCompleted(this, new removeAllPermissionsForGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeSpaceGroupReturn")]
        public bool removeSpaceGroup(string in0, string in1) {
            // Two strings are sent under the removeSpaceGroup operation name.
            object[] results = this.Invoke("removeSpaceGroup", new object[] {
                        in0,
                        in1});
            // Unboxes the removeSpaceGroupReturn element to bool.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeSpaceGroupAsync(string in0, string in1) {
            // Forwards with a null user state.
            this.removeSpaceGroupAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void removeSpaceGroupAsync(string in0, string in1, object userState) {
            // Builds the removeSpaceGroup callback on first use.
            if ((this.removeSpaceGroupOperationCompleted == null)) {
                this.removeSpaceGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveSpaceGroupOperationCompleted);
            }
            // Starts removeSpaceGroup without waiting for its outcome.
            this.InvokeAsync("removeSpaceGroup", new object[] {
                        in0,
                        in1}, this.removeSpaceGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises removeSpaceGroupCompleted when the asynchronous call ends.
        /// </summary>
        private void OnremoveSpaceGroupOperationCompleted(object arg) {
            if ((this.removeSpaceGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the outcome, error, cancel flag and state into typed args.
                this.removeSpaceGroupCompleted(this, new removeSpaceGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRelatedLabelsInSpaceReturn")]
        public RemoteLabel[] getRelatedLabelsInSpace(string in0, string in1, string in2, int in3) {
            // Order is string, string, string, int; for example in3 = 5 yields { in0, in1, in2, 5
            // } with the int boxed last.
            object[] results = this.Invoke("getRelatedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Cast back to a RemoteLabel array; null passes through.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getRelatedLabelsInSpaceAsync(string in0, string in1, string in2, int in3) {
            // Forwards with a null user state.
            this.getRelatedLabelsInSpaceAsync(in0, in1, in2, in3, null);
        }
        
        /// <remarks/>
        public void getRelatedLabelsInSpaceAsync(string in0, string in1, string in2, int in3, object userState) {
            // Caches the getRelatedLabelsInSpace completion delegate after creating it once.
            if ((this.getRelatedLabelsInSpaceOperationCompleted == null)) {
                this.getRelatedLabelsInSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRelatedLabelsInSpaceOperationCompleted);
            }
            // Sends the four arguments in the blocking method's order, without blocking.
            this.InvokeAsync("getRelatedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getRelatedLabelsInSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the related labels, or the failure, to getRelatedLabelsInSpaceCompleted.
        /// </summary>
        private void OngetRelatedLabelsInSpaceOperationCompleted(object arg) {
            if ((this.getRelatedLabelsInSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and the caller's state are forwarded unchanged.
                this.getRelatedLabelsInSpaceCompleted(this, new getRelatedLabelsInSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpacesContainingContentWithLabelReturn")]
        public RemoteSpace[] getSpacesContainingContentWithLabel(string in0, string in1) {
            // Two strings go out in order, and the reply holds one array of spaces.
            object[] results = this.Invoke("getSpacesContainingContentWithLabel", new object[] {
                        in0,
                        in1});
            // An array cast, so a null first element is returned as null rather than an empty
            // array.
            return ((RemoteSpace[])(results[0]));
        }
        
        /// <remarks/>
        public void getSpacesContainingContentWithLabelAsync(string in0, string in1) {
            // Forwards with a null user state to the overload that also takes userState.
            this.getSpacesContainingContentWithLabelAsync(in0, in1, null);
        }
    }
}
