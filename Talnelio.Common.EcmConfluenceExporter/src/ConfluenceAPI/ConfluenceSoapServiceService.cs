/*
 * Wraps a remote SOAP service in a SoapHttpClientProtocol subclass, giving each operation a
 * blocking method and an event-based asynchronous pair. A blocking method boxes its arguments into
 * an object array in declared order, passes it to Invoke under the operation's name, and casts the
 * first element of the returned array to the declared result type. An asynchronous method builds a
 * SendOrPostCallback for its operation on first use, caches it in a field, and starts InvokeAsync
 * with it. When the request ends, that callback copies the framework's InvokeCompletedEventArgs
 * into an operation-specific args object and raises the matching Completed event. The
 * per-operation callback fields are the only state the operations share, and every operation takes
 * a string in0 as its first argument; compiler warning CS1591 about missing XML comments is
 * suppressed up to the closing restore.
 */
#pragma warning disable 1591

namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPI {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        public void addCommentAsync(string in0, RemoteComment in1) {
            // A null userState makes the completion event carry a null UserState, so a handler
            // cannot tell this call apart from other addComment calls started the same way.
            this.addCommentAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void addCommentAsync(string in0, RemoteComment in1, object userState) {
            // The delegate is created on the first asynchronous addComment call and kept in this
            // field, so later calls reuse one instance instead of allocating a new delegate each
            // time.
            if ((this.addCommentOperationCompleted == null)) {
                // The framework runs this callback when the request ends, through the
                // synchronization context captured when InvokeAsync was called, so in a UI
                // application the completion event fires on the thread that started the call.
                this.addCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddCommentOperationCompleted);
            }
            // InvokeAsync returns before any reply arrives and hands no result back here: success,
            // SOAP faults and transport errors all arrive through the callback. A non-null
            // userState also keys the pending call for CancelAsync, so it must differ from the
            // userState of every call still outstanding on this instance, or InvokeAsync throws
            // ArgumentException.
            this.InvokeAsync("addComment", new object[] {
                        in0,
                        in1}, this.addCommentOperationCompleted, userState);
        }
        
        /// <summary>
        /// The parameter is typed object because SendOrPostCallback has a single object parameter;
        /// the framework passes an InvokeCompletedEventArgs here.
        /// </summary>
        private void OnaddCommentOperationCompleted(object arg) {
            // With no subscriber to addCommentCompleted the outcome is discarded, errors included,
            // so a caller that needs to learn of failures must attach a handler before the call
            // finishes.
            if ((this.addCommentCompleted != null)) {
                // The cast restores the type the framework passed in; any other argument type
                // would raise InvalidCastException on the callback thread.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState pass unchanged into the
                // addComment-specific args type that subscribers receive, and sender is this
                // proxy, so one handler can serve several proxies. A failed or cancelled call
                // still raises the event, so handlers should check Error and Cancelled before
                // using Results.
                this.addCommentCompleted(this, new addCommentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCommentsReturn")]
        public RemoteComment[] getComments(string in0, long in1) {
            // Invoke blocks until the reply is read and sends the arguments in array order as
            // RPC-encoded parameters with an empty SOAPAction header. On a server fault it throws
            // SoapException, and on a transport failure WebException, instead of returning. For
            // example, getComments(t, 1234) sends the array { t, 1234L }. The reply's wrapper
            // element is read in the ResponseNamespace, which differs from the namespace the
            // request is written in.
            object[] results = this.Invoke("getComments", new object[] {
                        in0,
                        in1});
            // results holds the reply values in order, and element 0 is the one the return
            // attribute names getCommentsReturn. This is a reference cast, so a null element
            // yields a null array instead of an exception, and callers must check for null as well
            // as for length zero.
            return ((RemoteComment[])(results[0]));
        }
        
        /// <remarks/>
        public void getCommentsAsync(string in0, long in1) {
            // Shorthand for the overload below, with a null userState.
            this.getCommentsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getCommentsAsync(string in0, long in1, object userState) {
            // Each operation has its own cached callback field, so a getComments completion
            // reaches only OngetCommentsOperationCompleted and never another operation's handler,
            // even while calls of several kinds are in flight.
            if ((this.getCommentsOperationCompleted == null)) {
                this.getCommentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCommentsOperationCompleted);
            }
            // in1 is a long and is boxed into the array here, so the value sent is the one passed,
            // whatever later happens to the caller's variable.
            this.InvokeAsync("getComments", new object[] {
                        in0,
                        in1}, this.getCommentsOperationCompleted, userState);
        }
        
        private void OngetCommentsOperationCompleted(object arg) {
            if ((this.getCommentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // getCommentsCompletedEventArgs receives Results as the raw reply array, whose
                // first element is the RemoteComment array. That element can be null, as in the
                // blocking form.
                this.getCommentsCompleted(this, new getCommentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAttachmentsReturn")]
        public RemoteAttachment[] getAttachments(string in0, long in1) {
            // The request has the same string-then-long shape as getComments, but the operation
            // name differs and the reply element, getAttachmentsReturn, is read as an attachment
            // array.
            object[] results = this.Invoke("getAttachments", new object[] {
                        in0,
                        in1});
            // A reply whose first value deserialized to some other type would fail this cast with
            // InvalidCastException, while a null element simply gives null.
            return ((RemoteAttachment[])(results[0]));
        }
        
        /// <remarks/>
        public void getAttachmentsAsync(string in0, long in1) {
            // Forwards with a null userState, so overlapping calls of this operation cannot be
            // told apart in getAttachmentsCompleted.
            this.getAttachmentsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getAttachmentsAsync(string in0, long in1, object userState) {
            // None of the asynchronous methods resets this field once it is set, so the cached
            // callback stays bound to this proxy instance.
            if ((this.getAttachmentsOperationCompleted == null)) {
                this.getAttachmentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAttachmentsOperationCompleted);
            }
            this.InvokeAsync("getAttachments", new object[] {
                        in0,
                        in1}, this.getAttachmentsOperationCompleted, userState);
        }
        
        private void OngetAttachmentsOperationCompleted(object arg) {
            if ((this.getAttachmentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Handlers run on the captured context, so an exception thrown by a
                // getAttachmentsCompleted handler surfaces on that context and not in the code
                // that called getAttachmentsAsync.
                this.getAttachmentsCompleted(this, new getAttachmentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAttachmentReturn")]
        public RemoteAttachment addAttachment(string in0, RemoteAttachment in1, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in2) {
            // in2 is marked base64Binary, so the whole byte array is held in memory and written
            // into the request as base64 text, which is a third larger. For example, 3,000,000
            // bytes become 4,000,000 characters in the body. in1 is a RemoteAttachment object, and
            // it travels with the bytes in this one request.
            object[] results = this.Invoke("addAttachment", new object[] {
                        in0,
                        in1,
                        in2});
            // The return value is a single RemoteAttachment read from addAttachmentReturn, not an
            // array, and a null element yields null.
            return ((RemoteAttachment)(results[0]));
        }

        /// <summary>
        /// Forwards to the overload below with a null userState, passing the same byte array object
        /// along.
        /// </summary>
        public void addAttachmentAsync(string in0, RemoteAttachment in1, byte[] in2) {
            this.addAttachmentAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void addAttachmentAsync(string in0, RemoteAttachment in1, byte[] in2, object userState) {
            if ((this.addAttachmentOperationCompleted == null)) {
                this.addAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAttachmentOperationCompleted);
            }
            // The byte array goes in the argument array with the other values, and the base64
            // encoding declared on the blocking form applies to this request as well.
            this.InvokeAsync("addAttachment", new object[] {
                        in0,
                        in1,
                        in2}, this.addAttachmentOperationCompleted, userState);
        }
        
        private void OnaddAttachmentOperationCompleted(object arg) {
            if ((this.addAttachmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addAttachmentCompleted(this, new addAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="addAttachment1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAttachmentReturn")]
        public RemoteAttachment addAttachment(string in0, long in1, RemoteAttachment in2, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in3) {
            // Invoke is given addAttachment1, matching the MessageName set by WebMethodAttribute,
            // because two overloads cannot share one operation name in a SOAP proxy. This overload
            // adds a long in1 before the attachment object and its bytes, and its byte array is
            // also base64-encoded.
            object[] results = this.Invoke("addAttachment1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // The reply element is named addAttachmentReturn, the same as in the three-argument
            // form, and is cast to a single RemoteAttachment.
            return ((RemoteAttachment)(results[0]));
        }
        
        /// <remarks/>
        public void addAttachment1Async(string in0, long in1, RemoteAttachment in2, byte[] in3) {
            // The asynchronous pair takes its name from the message name, addAttachment1Async,
            // instead of adding a four-argument overload of addAttachmentAsync.
            this.addAttachment1Async(in0, in1, in2, in3, null);
        }
        
        /// <remarks/>
        public void addAttachment1Async(string in0, long in1, RemoteAttachment in2, byte[] in3, object userState) {
            // This callback field is separate from addAttachment's, so completions of the two
            // overloads raise different events: addAttachment1Completed here, and
            // addAttachmentCompleted for the three-argument form.
            if ((this.addAttachment1OperationCompleted == null)) {
                this.addAttachment1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAttachment1OperationCompleted);
            }
            this.InvokeAsync("addAttachment1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.addAttachment1OperationCompleted, userState);
        }
        
        private void OnaddAttachment1OperationCompleted(object arg) {
            if ((this.addAttachment1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The args type here is addAttachment1CompletedEventArgs, so a handler written for
                // addAttachmentCompleted cannot be attached to this event unless the two args
                // types are compatible.
                this.addAttachment1Completed(this, new addAttachment1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAttachmentReturn")]
        public bool removeAttachment(string in0, long in1, string in2) {
            object[] results = this.Invoke("removeAttachment", new object[] {
                        in0,
                        in1,
                        in2});
            // (bool) unboxes the first reply value, so that value must be a boxed Boolean. A null
            // there throws NullReferenceException instead of reading as false, and a false reply
            // comes back as is for the caller to act on.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeAttachmentAsync(string in0, long in1, string in2) {
            // Forwards with a null userState; the bool arrives later inside
            // removeAttachmentCompleted's Results instead of being returned.
            this.removeAttachmentAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void removeAttachmentAsync(string in0, long in1, string in2, object userState) {
            if ((this.removeAttachmentOperationCompleted == null)) {
                this.removeAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveAttachmentOperationCompleted);
            }
            // A false reply is not an error on this path: it sits in Results, while only faults
            // and transport failures set Error.
            this.InvokeAsync("removeAttachment", new object[] {
                        in0,
                        in1,
                        in2}, this.removeAttachmentOperationCompleted, userState);
        }
        
        private void OnremoveAttachmentOperationCompleted(object arg) {
            if ((this.removeAttachmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeAttachmentCompleted(this, new removeAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getContentPermissionSetReturn")]
        public RemoteContentPermissionSet getContentPermissionSet(string in0, long in1, string in2) {
            // Returns one permission set for a long and a string. By contrast,
            // getContentPermissionSets below takes no string and returns an array.
            object[] results = this.Invoke("getContentPermissionSet", new object[] {
                        in0,
                        in1,
                        in2});
            // The result is a reference cast, so a null reply element reaches the caller as null.
            return ((RemoteContentPermissionSet)(results[0]));
        }
        
        /// <remarks/>
        public void getContentPermissionSetAsync(string in0, long in1, string in2) {
            this.getContentPermissionSetAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void getContentPermissionSetAsync(string in0, long in1, string in2, object userState) {
            if ((this.getContentPermissionSetOperationCompleted == null)) {
                this.getContentPermissionSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetContentPermissionSetOperationCompleted);
            }
            this.InvokeAsync("getContentPermissionSet", new object[] {
                        in0,
                        in1,
                        in2}, this.getContentPermissionSetOperationCompleted, userState);
        }
        
        private void OngetContentPermissionSetOperationCompleted(object arg) {
            if ((this.getContentPermissionSetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getContentPermissionSetCompleted(this, new getContentPermissionSetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getContentPermissionSetsReturn")]
        public RemoteContentPermissionSet[] getContentPermissionSets(string in0, long in1) {
            object[] results = this.Invoke("getContentPermissionSets", new object[] {
                        in0,
                        in1});
            // A null reply element gives a null array here, so iterating the result without a null
            // check can throw NullReferenceException.
            return ((RemoteContentPermissionSet[])(results[0]));
        }
        
        /// <remarks/>
        public void getContentPermissionSetsAsync(string in0, long in1) {
            this.getContentPermissionSetsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getContentPermissionSetsAsync(string in0, long in1, object userState) {
            if ((this.getContentPermissionSetsOperationCompleted == null)) {
                this.getContentPermissionSetsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetContentPermissionSetsOperationCompleted);
            }
            // Like every asynchronous method here, this returns void, so the only way to get the
            // array is the getContentPermissionSetsCompleted event.
            this.InvokeAsync("getContentPermissionSets", new object[] {
                        in0,
                        in1}, this.getContentPermissionSetsOperationCompleted, userState);
        }
        
        private void OngetContentPermissionSetsOperationCompleted(object arg) {
            if ((this.getContentPermissionSetsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getContentPermissionSetsCompleted(this, new getContentPermissionSetsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeCommentReturn")]
        public bool removeComment(string in0, long in1) {
            object[] results = this.Invoke("removeComment", new object[] {
                        in0,
                        in1});
            // removeComment takes only the string and a long, and its bool reply is unboxed as in
            // removeAttachment, so a null first value throws instead of reading as false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeCommentAsync(string in0, long in1) {
            this.removeCommentAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void removeCommentAsync(string in0, long in1, object userState) {
            if ((this.removeCommentOperationCompleted == null)) {
                this.removeCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveCommentOperationCompleted);
            }
            // The long goes into the argument array boxed, and nothing is sent until InvokeAsync
            // starts the request.
            this.InvokeAsync("removeComment", new object[] {
                        in0,
                        in1}, this.removeCommentOperationCompleted, userState);
        }
        
        private void OnremoveCommentOperationCompleted(object arg) {
            if ((this.removeCommentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeCommentCompleted(this, new removeCommentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getDescendentsReturn")]
        public RemotePageSummary[] getDescendents(string in0, long in1) {
            // The request has the string-then-long shape of getAncestors below; only the operation
            // name and the reply element differ.
            object[] results = this.Invoke("getDescendents", new object[] {
                        in0,
                        in1});
            // The return type RemotePageSummary[] is shared with getAncestors and getPages, so the
            // same null-or-empty handling applies to all three.
            return ((RemotePageSummary[])(results[0]));
        }
        
        /// <remarks/>
        public void getDescendentsAsync(string in0, long in1) {
            this.getDescendentsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getDescendentsAsync(string in0, long in1, object userState) {
            if ((this.getDescendentsOperationCompleted == null)) {
                this.getDescendentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetDescendentsOperationCompleted);
            }
            this.InvokeAsync("getDescendents", new object[] {
                        in0,
                        in1}, this.getDescendentsOperationCompleted, userState);
        }
        
        private void OngetDescendentsOperationCompleted(object arg) {
            if ((this.getDescendentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers to getDescendentsCompleted get the same four values the framework
                // reported, including UserState, which is null when the short overload started the
                // call.
                this.getDescendentsCompleted(this, new getDescendentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAncestorsReturn")]
        public RemotePageSummary[] getAncestors(string in0, long in1) {
            object[] results = this.Invoke("getAncestors", new object[] {
                        in0,
                        in1});
            // The reply element getAncestorsReturn is cast to RemotePageSummary[], and a null
            // element gives null.
            return ((RemotePageSummary[])(results[0]));
        }
        
        /// <remarks/>
        public void getAncestorsAsync(string in0, long in1) {
            this.getAncestorsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getAncestorsAsync(string in0, long in1, object userState) {
            if ((this.getAncestorsOperationCompleted == null)) {
                this.getAncestorsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAncestorsOperationCompleted);
            }
            this.InvokeAsync("getAncestors", new object[] {
                        in0,
                        in1}, this.getAncestorsOperationCompleted, userState);
        }
        
        private void OngetAncestorsOperationCompleted(object arg) {
            if ((this.getAncestorsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAncestorsCompleted(this, new getAncestorsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("logoutReturn")]
        public bool logout(string in0) {
            // The only argument is the string in0, which every other operation in this class also
            // takes first. The bool reply is unboxed, so a missing value throws instead of reading
            // as false.
            object[] results = this.Invoke("logout", new object[] {
                        in0});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void logoutAsync(string in0) {
            // When the asynchronous form finishes, the bool sits in the Results of the
            // logoutCompleted args instead of being returned.
            this.logoutAsync(in0, null);
        }
        
        /// <remarks/>
        public void logoutAsync(string in0, object userState) {
            if ((this.logoutOperationCompleted == null)) {
                this.logoutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogoutOperationCompleted);
            }
            this.InvokeAsync("logout", new object[] {
                        in0}, this.logoutOperationCompleted, userState);
        }
        
        private void OnlogoutOperationCompleted(object arg) {
            if ((this.logoutCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // If logoutCompleted has no subscriber, an error from the asynchronous logout is
                // discarded, so nothing reports a failed asynchronous logout unless a handler is
                // attached.
                this.logoutCompleted(this, new logoutCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAttachmentReturn")]
        public RemoteAttachment getAttachment(string in0, long in1, string in2, int in3) {
            // Four arguments of three kinds are boxed in order. For example, getAttachment(t, 42,
            // "a.png", 0) sends { t, 42L, "a.png", 0 }, and the long and the int stay distinct
            // boxed types, so each is written with its own schema type.
            object[] results = this.Invoke("getAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // A single RemoteAttachment is read from getAttachmentReturn, distinct from the
            // getAttachmentsReturn array element of the plural operation.
            return ((RemoteAttachment)(results[0]));
        }
        
        /// <remarks/>
        public void getAttachmentAsync(string in0, long in1, string in2, int in3) {
            this.getAttachmentAsync(in0, in1, in2, in3, null);
        }
        
        /// <remarks/>
        public void getAttachmentAsync(string in0, long in1, string in2, int in3, object userState) {
            if ((this.getAttachmentOperationCompleted == null)) {
                this.getAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAttachmentOperationCompleted);
            }
            this.InvokeAsync("getAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getAttachmentOperationCompleted, userState);
        }
        
        private void OngetAttachmentOperationCompleted(object arg) {
            if ((this.getAttachmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAttachmentCompleted(this, new getAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRelatedLabelsReturn")]
        public RemoteLabel[] getRelatedLabels(string in0, string in1, int in2) {
            // The request is two strings then an int. in2 is not range-checked here, so zero or
            // negative values reach the server unchanged.
            object[] results = this.Invoke("getRelatedLabels", new object[] {
                        in0,
                        in1,
                        in2});
            // The cast to RemoteLabel[] yields null if the reply element is null.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getRelatedLabelsAsync(string in0, string in1, int in2) {
            this.getRelatedLabelsAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void getRelatedLabelsAsync(string in0, string in1, int in2, object userState) {
            if ((this.getRelatedLabelsOperationCompleted == null)) {
                this.getRelatedLabelsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRelatedLabelsOperationCompleted);
            }
            this.InvokeAsync("getRelatedLabels", new object[] {
                        in0,
                        in1,
                        in2}, this.getRelatedLabelsOperationCompleted, userState);
        }
        
        private void OngetRelatedLabelsOperationCompleted(object arg) {
            if ((this.getRelatedLabelsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRelatedLabelsCompleted(this, new getRelatedLabelsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpacesReturn")]
        public RemoteSpaceSummary[] getSpaces(string in0) {
            // getSpaces, like getSpaceGroups and getGroups, takes only in0 and returns an array.
            object[] results = this.Invoke("getSpaces", new object[] {
                        in0});
            return ((RemoteSpaceSummary[])(results[0]));
        }
        
        /// <remarks/>
        public void getSpacesAsync(string in0) {
            this.getSpacesAsync(in0, null);
        }
        
        /// <remarks/>
        public void getSpacesAsync(string in0, object userState) {
            if ((this.getSpacesOperationCompleted == null)) {
                this.getSpacesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpacesOperationCompleted);
            }
            this.InvokeAsync("getSpaces", new object[] {
                        in0}, this.getSpacesOperationCompleted, userState);
        }
        
        private void OngetSpacesOperationCompleted(object arg) {
            if ((this.getSpacesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSpacesCompleted(this, new getSpacesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpaceGroupReturn")]
        public RemoteSpaceGroup getSpaceGroup(string in0, string in1) {
            // getSpaceGroup returns one RemoteSpaceGroup for a second string argument, while
            // getSpaceGroups returns an array given in0 alone.
            object[] results = this.Invoke("getSpaceGroup", new object[] {
                        in0,
                        in1});
            return ((RemoteSpaceGroup)(results[0]));
        }
        
        /// <remarks/>
        public void getSpaceGroupAsync(string in0, string in1) {
            this.getSpaceGroupAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getSpaceGroupAsync(string in0, string in1, object userState) {
            if ((this.getSpaceGroupOperationCompleted == null)) {
                this.getSpaceGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpaceGroupOperationCompleted);
            }
            this.InvokeAsync("getSpaceGroup", new object[] {
                        in0,
                        in1}, this.getSpaceGroupOperationCompleted, userState);
        }
        
        private void OngetSpaceGroupOperationCompleted(object arg) {
            if ((this.getSpaceGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSpaceGroupCompleted(this, new getSpaceGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpaceGroupsReturn")]
        public RemoteSpaceGroup[] getSpaceGroups(string in0) {
            object[] results = this.Invoke("getSpaceGroups", new object[] {
                        in0});
            // The cast to RemoteSpaceGroup[] yields null for a null element, so callers should
            // check before iterating.
            return ((RemoteSpaceGroup[])(results[0]));
        }
        
        /// <remarks/>
        public void getSpaceGroupsAsync(string in0) {
            this.getSpaceGroupsAsync(in0, null);
        }
        
        /// <remarks/>
        public void getSpaceGroupsAsync(string in0, object userState) {
            if ((this.getSpaceGroupsOperationCompleted == null)) {
                this.getSpaceGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpaceGroupsOperationCompleted);
            }
            this.InvokeAsync("getSpaceGroups", new object[] {
                        in0}, this.getSpaceGroupsOperationCompleted, userState);
        }
        
        private void OngetSpaceGroupsOperationCompleted(object arg) {
            if ((this.getSpaceGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSpaceGroupsCompleted(this, new getSpaceGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeSpaceReturn")]
        public bool removeSpace(string in0, string in1) {
            object[] results = this.Invoke("removeSpace", new object[] {
                        in0,
                        in1});
            // The bool reply is unboxed here, and a false value comes back without any exception,
            // so callers must check it themselves.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeSpaceAsync(string in0, string in1) {
            this.removeSpaceAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void removeSpaceAsync(string in0, string in1, object userState) {
            if ((this.removeSpaceOperationCompleted == null)) {
                this.removeSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveSpaceOperationCompleted);
            }
            // The two strings are sent in the order given, and because both are strings, swapping
            // them at a call site compiles without complaint.
            this.InvokeAsync("removeSpace", new object[] {
                        in0,
                        in1}, this.removeSpaceOperationCompleted, userState);
        }
        
        private void OnremoveSpaceOperationCompleted(object arg) {
            if ((this.removeSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeSpaceCompleted(this, new removeSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("convertToPersonalSpaceReturn")]
        public bool convertToPersonalSpace(string in0, string in1, string in2, string in3, bool in4) {
            // The five arguments go in fixed order, four strings then a bool. Swapping any two
            // strings compiles silently because they share a type, so call sites must follow the
            // positional order exactly.
            object[] results = this.Invoke("convertToPersonalSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            // The bool reply is unboxed here, so a null first value throws NullReferenceException
            // instead of reading as false.
            return ((bool)(results[0]));
        }

        /// <summary>
        /// Forwards all five arguments unchanged, plus a null userState, to the overload below.
        /// </summary>
        public void convertToPersonalSpaceAsync(string in0, string in1, string in2, string in3, bool in4) {
            this.convertToPersonalSpaceAsync(in0, in1, in2, in3, in4, null);
        }
        
        /// <remarks/>
        public void convertToPersonalSpaceAsync(string in0, string in1, string in2, string in3, bool in4, object userState) {
            if ((this.convertToPersonalSpaceOperationCompleted == null)) {
                this.convertToPersonalSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnconvertToPersonalSpaceOperationCompleted);
            }
            // in4 is boxed as a bool in the argument array, so the value sent is fixed when this
            // call starts.
            this.InvokeAsync("convertToPersonalSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.convertToPersonalSpaceOperationCompleted, userState);
        }
        
        private void OnconvertToPersonalSpaceOperationCompleted(object arg) {
            if ((this.convertToPersonalSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.convertToPersonalSpaceCompleted(this, new convertToPersonalSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPagesReturn")]
        public RemotePageSummary[] getPages(string in0, string in1) {
            // getPages is keyed by two strings, unlike getDescendents and getAncestors, which take
            // a long.
            object[] results = this.Invoke("getPages", new object[] {
                        in0,
                        in1});
            return ((RemotePageSummary[])(results[0]));
        }
        
        /// <remarks/>
        public void getPagesAsync(string in0, string in1) {
            this.getPagesAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getPagesAsync(string in0, string in1, object userState) {
            if ((this.getPagesOperationCompleted == null)) {
                this.getPagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPagesOperationCompleted);
            }
            this.InvokeAsync("getPages", new object[] {
                        in0,
                        in1}, this.getPagesOperationCompleted, userState);
        }
        
        private void OngetPagesOperationCompleted(object arg) {
            if ((this.getPagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPagesCompleted(this, new getPagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getGroupsReturn")]
        public string[] getGroups(string in0) {
            // The reply is read straight into string[], so results[0] must be exactly that array
            // type for the cast to succeed.
            object[] results = this.Invoke("getGroups", new object[] {
                        in0});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void getGroupsAsync(string in0) {
            this.getGroupsAsync(in0, null);
        }
        
        /// <remarks/>
        public void getGroupsAsync(string in0, object userState) {
            if ((this.getGroupsOperationCompleted == null)) {
                this.getGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetGroupsOperationCompleted);
            }
            this.InvokeAsync("getGroups", new object[] {
                        in0}, this.getGroupsOperationCompleted, userState);
        }
        
        private void OngetGroupsOperationCompleted(object arg) {
            if ((this.getGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getGroupsCompleted(this, new getGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("setContentPermissionsReturn")]
        public bool setContentPermissions(string in0, long in1, string in2, RemoteContentPermission[] in3) {
            // in3, an array of RemoteContentPermission, is sent as one SOAP-encoded array
            // parameter after the long and the string, and the bool reply is unboxed as in the
            // other boolean operations.
            object[] results = this.Invoke("setContentPermissions", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void setContentPermissionsAsync(string in0, long in1, string in2, RemoteContentPermission[] in3) {
            // Forwards with a null userState, so the completion carries no caller token to tell
            // overlapping setContentPermissions calls apart.
            this.setContentPermissionsAsync(in0, in1, in2, in3, null);
        }
    }
}
#pragma warning restore 1591
