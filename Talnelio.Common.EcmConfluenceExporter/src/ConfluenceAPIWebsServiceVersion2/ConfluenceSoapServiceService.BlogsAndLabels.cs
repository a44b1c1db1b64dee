/*
 * Exposes blog entry, label and page operations of a remote SOAP service as typed C# methods on a
 * proxy built on SoapHttpClientProtocol. Each operation comes as a blocking method, which hands
 * its arguments to Invoke and casts element 0 of the returned array to the declared type, and a
 * pair of Async methods that start the same call through InvokeAsync. When an async call
 * completes, a private handler runs through a SendOrPostCallback kept in a per-operation field
 * that is created on first use. The handler repackages the outcome into a typed event-args object
 * and raises the matching Completed event, but only if a handler is attached. Blocking and async
 * paths for one operation share the same operation name string, so they reach the same server
 * operation with the same binding.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2 {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    

    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// RPC-style SOAP binding: the empty first argument gives the call an empty SOAPAction. The
        /// request and response namespaces are set separately because the request and response
        /// wrapper elements are qualified by different namespaces.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelContentByNameReturn")]
        public RemoteSearchResult[] getLabelContentByName(string in0, string in1) {
            // Invoke serializes the array elements in order as the call's parameters, sends the
            // request and blocks until the response is parsed. A SOAP fault returned by the server
            // surfaces here as a thrown SoapException, not as a return value.
            object[] results = this.Invoke("getLabelContentByName", new object[] {
                        in0,
                        in1});
            // Element 0 of the result array holds the deserialized return value. A reference-type
            // cast lets a null element through as null, which callers see as different from an
            // empty array.
            return ((RemoteSearchResult[])(results[0]));
        }
        
        /// <summary>
        /// Convenience overload that passes a null userState, so completion handlers cannot use the
        /// state object to tell apart calls started this way.
        /// </summary>
        public void getLabelContentByNameAsync(string in0, string in1) {
            this.getLabelContentByNameAsync(in0, in1, null);
        }
        
        public void getLabelContentByNameAsync(string in0, string in1, object userState) {
            // The callback delegate is created on the first async call of this operation on this
            // proxy instance and reused by later calls, so each call does not allocate a new
            // delegate.
            if ((this.getLabelContentByNameOperationCompleted == null)) {
                this.getLabelContentByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelContentByNameOperationCompleted);
            }
            // InvokeAsync returns immediately and the request runs in the background. When it
            // finishes, the stored callback is posted through the synchronization context captured
            // at start, carrying the outcome together with the caller's userState.
            this.InvokeAsync("getLabelContentByName", new object[] {
                        in0,
                        in1}, this.getLabelContentByNameOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives the InvokeCompletedEventArgs built by the base class, typed as object. It runs
        /// on completion whether the call succeeded, failed or was cancelled.
        /// </summary>
        private void OngetLabelContentByNameOperationCompleted(object arg) {
            // With no subscriber attached the outcome, including any error, is dropped without
            // notice. The check also avoids invoking a null delegate, which would throw.
            if ((this.getLabelContentByNameCompleted != null)) {
                // SendOrPostCallback only carries an object, so the argument is cast back to reach
                // Results, Error, Cancelled and UserState.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args receive the raw results array together with the error, the
                // cancellation flag and the userState. A failed call therefore reaches the
                // subscriber through these values, not through an exception thrown on this path.
                this.getLabelContentByNameCompleted(this, new getLabelContentByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same binding as the other operations. Here in1 is a RemoteLabel, which the encoded
        /// serializer writes as a structured element instead of a simple string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelContentByObjectReturn")]
        public RemoteSearchResult[] getLabelContentByObject(string in0, RemoteLabel in1) {
            // The serializer pairs each array element with the method parameter at the same
            // position, so the array must match the signature in count and order: a string, then a
            // RemoteLabel.
            object[] results = this.Invoke("getLabelContentByObject", new object[] {
                        in0,
                        in1});
            // Same cast pattern as the name-based lookup. The element must be a RemoteSearchResult
            // array or null, otherwise the cast throws InvalidCastException.
            return ((RemoteSearchResult[])(results[0]));
        }
        
        /// <summary>
        /// Delegates to the three-argument overload with a null userState.
        /// </summary>
        public void getLabelContentByObjectAsync(string in0, RemoteLabel in1) {
            this.getLabelContentByObjectAsync(in0, in1, null);
        }
        
        public void getLabelContentByObjectAsync(string in0, RemoteLabel in1, object userState) {
            // The first async call of this operation creates the delegate; later calls find the
            // field set and reuse it.
            if ((this.getLabelContentByObjectOperationCompleted == null)) {
                this.getLabelContentByObjectOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelContentByObjectOperationCompleted);
            }
            // Uses the same operation name as the blocking method, so both paths reach the same
            // server operation under the binding attributes declared above it.
            this.InvokeAsync("getLabelContentByObject", new object[] {
                        in0,
                        in1}, this.getLabelContentByObjectOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for the label-object lookup. It follows the same pattern as the other
        /// handlers and feeds getLabelContentByObjectCompleted.
        /// </summary>
        private void OngetLabelContentByObjectOperationCompleted(object arg) {
            if ((this.getLabelContentByObjectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The subscriber reads the search results from the event args. When Error is set,
                // the results array is not meaningful.
                this.getLabelContentByObjectCompleted(this, new getLabelContentByObjectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getBlogEntryByDayAndTitleReturn")]
        public RemoteBlogEntry getBlogEntryByDayAndTitle(string in0, string in1, int in2, string in3) {
            // Four parameters are packed in declaration order, and the int is boxed as Int32. For
            // example, a call with in2 = 15 sends the boxed 15 as the third element of the array.
            object[] results = this.Invoke("getBlogEntryByDayAndTitle", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // RemoteBlogEntry is a reference type, so a null return element comes back as null
            // here instead of throwing.
            return ((RemoteBlogEntry)(results[0]));
        }
        
        public void getBlogEntryByDayAndTitleAsync(string in0, string in1, int in2, string in3) {
            // Forwards all four arguments unchanged and adds a null userState.
            this.getBlogEntryByDayAndTitleAsync(in0, in1, in2, in3, null);
        }
        
        public void getBlogEntryByDayAndTitleAsync(string in0, string in1, int in2, string in3, object userState) {
            // Same lazy delegate setup as the other operations, keyed to this operation's own
            // field so its completions never reach another operation's event.
            if ((this.getBlogEntryByDayAndTitleOperationCompleted == null)) {
                this.getBlogEntryByDayAndTitleOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBlogEntryByDayAndTitleOperationCompleted);
            }
            // The argument order here must match the blocking method exactly. Otherwise the same
            // server operation would receive different values from the async path.
            this.InvokeAsync("getBlogEntryByDayAndTitle", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getBlogEntryByDayAndTitleOperationCompleted, userState);
        }
        
        private void OngetBlogEntryByDayAndTitleOperationCompleted(object arg) {
            if ((this.getBlogEntryByDayAndTitleCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getBlogEntryByDayAndTitleCompleted with the deserialized blog entry in
                // the raw results, alongside the error, cancellation flag and caller state.
                this.getBlogEntryByDayAndTitleCompleted(this, new getBlogEntryByDayAndTitleCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getBlogEntryByDateAndTitleReturn")]
        public RemoteBlogEntry getBlogEntryByDateAndTitle(string in0, string in1, int in2, int in3, int in4, string in5) {
            // Six values go out in declaration order: two strings, three ints and a string. With
            // arguments (a, b, 1, 2, 3, c) the array is {a, b, 1, 2, 3, c}, and each int is boxed
            // as Int32.
            object[] results = this.Invoke("getBlogEntryByDateAndTitle", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5});
            // Same nullable reference cast as the day-based lookup. The two operations differ only
            // in the parameters they send.
            return ((RemoteBlogEntry)(results[0]));
        }
        
        public void getBlogEntryByDateAndTitleAsync(string in0, string in1, int in2, int in3, int in4, string in5) {
            // Passes the six arguments through with a null userState.
            this.getBlogEntryByDateAndTitleAsync(in0, in1, in2, in3, in4, in5, null);
        }
        
        public void getBlogEntryByDateAndTitleAsync(string in0, string in1, int in2, int in3, int in4, string in5, object userState) {
            if ((this.getBlogEntryByDateAndTitleOperationCompleted == null)) {
                this.getBlogEntryByDateAndTitleOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBlogEntryByDateAndTitleOperationCompleted);
            }
            // The async path builds the same six-element array as the blocking method, so both
            // produce identical requests for identical arguments.
            this.InvokeAsync("getBlogEntryByDateAndTitle", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5}, this.getBlogEntryByDateAndTitleOperationCompleted, userState);
        }
        
        private void OngetBlogEntryByDateAndTitleOperationCompleted(object arg) {
            if ((this.getBlogEntryByDateAndTitleCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getBlogEntryByDateAndTitleCompleted. Without a subscriber, a completed
                // date-based lookup leaves no trace.
                this.getBlogEntryByDateAndTitleCompleted(this, new getBlogEntryByDateAndTitleCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getBlogEntryReturn")]
        public RemoteBlogEntry getBlogEntry(string in0, long in1) {
            // in1 is boxed as Int64 and serialized as a long. A caller passing an int such as 42
            // still compiles, because 42 widens to 42L before boxing.
            object[] results = this.Invoke("getBlogEntry", new object[] {
                        in0,
                        in1});
            // The single blog entry returned by the server, or null if the response element is
            // empty.
            return ((RemoteBlogEntry)(results[0]));
        }
        
        public void getBlogEntryAsync(string in0, long in1) {
            this.getBlogEntryAsync(in0, in1, null);
        }
        
        public void getBlogEntryAsync(string in0, long in1, object userState) {
            // The delegate for getBlogEntry is created once per proxy and shared by all its async
            // calls.
            if ((this.getBlogEntryOperationCompleted == null)) {
                this.getBlogEntryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBlogEntryOperationCompleted);
            }
            // The long parameter is boxed the same way as in the blocking method, so both paths
            // send the same type.
            this.InvokeAsync("getBlogEntry", new object[] {
                        in0,
                        in1}, this.getBlogEntryOperationCompleted, userState);
        }
        
        private void OngetBlogEntryOperationCompleted(object arg) {
            if ((this.getBlogEntryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getBlogEntryCompleted with the results, error, cancellation flag and the
                // userState the caller supplied.
                this.getBlogEntryCompleted(this, new getBlogEntryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getBlogEntriesReturn")]
        public RemoteBlogEntrySummary[] getBlogEntries(string in0, string in1) {
            // Two string parameters, sent in order. The response is expected to be an array of
            // summaries, not full entries.
            object[] results = this.Invoke("getBlogEntries", new object[] {
                        in0,
                        in1});
            // The cast requires a RemoteBlogEntrySummary array. A null element passes through as
            // null, which is distinct from an empty array.
            return ((RemoteBlogEntrySummary[])(results[0]));
        }
        
        public void getBlogEntriesAsync(string in0, string in1) {
            this.getBlogEntriesAsync(in0, in1, null);
        }
        
        public void getBlogEntriesAsync(string in0, string in1, object userState) {
            // Lazy creation of the completion delegate for the blog listing operation.
            if ((this.getBlogEntriesOperationCompleted == null)) {
                this.getBlogEntriesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBlogEntriesOperationCompleted);
            }
            this.InvokeAsync("getBlogEntries", new object[] {
                        in0,
                        in1}, this.getBlogEntriesOperationCompleted, userState);
        }
        
        private void OngetBlogEntriesOperationCompleted(object arg) {
            if ((this.getBlogEntriesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getBlogEntriesCompleted with the raw results carrying the summary array.
                this.getBlogEntriesCompleted(this, new getBlogEntriesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("storeBlogEntryReturn")]
        public RemoteBlogEntry storeBlogEntry(string in0, RemoteBlogEntry in1) {
            // The RemoteBlogEntry in in1 is serialized field by field into the request.
            object[] results = this.Invoke("storeBlogEntry", new object[] {
                        in0,
                        in1});
            // The returned entry is a new object deserialized from the response, not the instance
            // passed as in1. Server-side changes show only on the returned object.
            return ((RemoteBlogEntry)(results[0]));
        }
        
        public void storeBlogEntryAsync(string in0, RemoteBlogEntry in1) {
            this.storeBlogEntryAsync(in0, in1, null);
        }
        
        public void storeBlogEntryAsync(string in0, RemoteBlogEntry in1, object userState) {
            // First async store call creates the delegate; later store calls reuse it.
            if ((this.storeBlogEntryOperationCompleted == null)) {
                this.storeBlogEntryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstoreBlogEntryOperationCompleted);
            }
            // The entry object goes into the argument array by reference and is serialized when
            // the base class writes the request.
            this.InvokeAsync("storeBlogEntry", new object[] {
                        in0,
                        in1}, this.storeBlogEntryOperationCompleted, userState);
        }
        
        private void OnstoreBlogEntryOperationCompleted(object arg) {
            if ((this.storeBlogEntryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises storeBlogEntryCompleted. The stored entry returned by the server is
                // inside the raw results.
                this.storeBlogEntryCompleted(this, new storeBlogEntryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addLabelByNameReturn")]
        public bool addLabelByName(string in0, string in1, long in2) {
            // Sends two strings and a long in this order. in2 is boxed as Int64.
            object[] results = this.Invoke("addLabelByName", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxing needs element 0 to be a boxed Boolean. A null element makes this cast throw
            // NullReferenceException, and any other type throws InvalidCastException.
            return ((bool)(results[0]));
        }
        
        public void addLabelByNameAsync(string in0, string in1, long in2) {
            this.addLabelByNameAsync(in0, in1, in2, null);
        }
        
        public void addLabelByNameAsync(string in0, string in1, long in2, object userState) {
            if ((this.addLabelByNameOperationCompleted == null)) {
                // The addLabelByName delegate is created on first async use.
                this.addLabelByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddLabelByNameOperationCompleted);
            }
            this.InvokeAsync("addLabelByName", new object[] {
                        in0,
                        in1,
                        in2}, this.addLabelByNameOperationCompleted, userState);
        }
        
        private void OnaddLabelByNameOperationCompleted(object arg) {
            if ((this.addLabelByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The boolean outcome reaches subscribers inside the raw results, not as a
                // separate flag.
                this.addLabelByNameCompleted(this, new addLabelByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addLabelByIdReturn")]
        public bool addLabelById(string in0, long in1, long in2) {
            // Both numeric parameters are longs. A call with in1 = 5 and in2 = 7 sends the array
            // {in0, 5L, 7L}, each value boxed as Int64.
            object[] results = this.Invoke("addLabelById", new object[] {
                        in0,
                        in1,
                        in2});
            // Same unboxing rule as the other boolean operations: the response must carry a
            // Boolean in element 0.
            return ((bool)(results[0]));
        }
        
        public void addLabelByIdAsync(string in0, long in1, long in2) {
            this.addLabelByIdAsync(in0, in1, in2, null);
        }
        
        public void addLabelByIdAsync(string in0, long in1, long in2, object userState) {
            if ((this.addLabelByIdOperationCompleted == null)) {
                // Lazy delegate creation for the id-based add.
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
                // Raises addLabelByIdCompleted with the outcome, error, cancellation flag and
                // userState.
                this.addLabelByIdCompleted(this, new addLabelByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addLabelByObjectReturn")]
        public bool addLabelByObject(string in0, RemoteLabel in1, long in2) {
            // Mixes a structured RemoteLabel with a long. The serializer handles each by its
            // declared parameter type.
            object[] results = this.Invoke("addLabelByObject", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the boolean result. A null element here throws rather than returning false.
            return ((bool)(results[0]));
        }
        
        public void addLabelByObjectAsync(string in0, RemoteLabel in1, long in2) {
            this.addLabelByObjectAsync(in0, in1, in2, null);
        }
        
        public void addLabelByObjectAsync(string in0, RemoteLabel in1, long in2, object userState) {
            if ((this.addLabelByObjectOperationCompleted == null)) {
                // Creates the delegate once for the object-based add.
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
                // Raises addLabelByObjectCompleted for subscribers.
                this.addLabelByObjectCompleted(this, new addLabelByObjectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addLabelByNameToSpaceReturn")]
        public bool addLabelByNameToSpace(string in0, string in1, string in2) {
            // All three parameters are strings, sent in order. This is the only add operation
            // without a numeric parameter.
            object[] results = this.Invoke("addLabelByNameToSpace", new object[] {
                        in0,
                        in1,
                        in2});
            // Boolean result of the space-level add, unboxed from element 0.
            return ((bool)(results[0]));
        }
        
        public void addLabelByNameToSpaceAsync(string in0, string in1, string in2) {
            this.addLabelByNameToSpaceAsync(in0, in1, in2, null);
        }
        
        public void addLabelByNameToSpaceAsync(string in0, string in1, string in2, object userState) {
            if ((this.addLabelByNameToSpaceOperationCompleted == null)) {
                // Lazy delegate creation, separate from the content-level add operations.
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
                // Raises addLabelByNameToSpaceCompleted.
                this.addLabelByNameToSpaceCompleted(this, new addLabelByNameToSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeLabelByNameReturn")]
        public bool removeLabelByName(string in0, string in1, long in2) {
            // Mirrors addLabelByName in parameter types and order: two strings and a long.
            object[] results = this.Invoke("removeLabelByName", new object[] {
                        in0,
                        in1,
                        in2});
            // The boolean returned for the removal, unboxed with the same null and type rules as
            // the add operations.
            return ((bool)(results[0]));
        }
        
        public void removeLabelByNameAsync(string in0, string in1, long in2) {
            this.removeLabelByNameAsync(in0, in1, in2, null);
        }
        
        public void removeLabelByNameAsync(string in0, string in1, long in2, object userState) {
            if ((this.removeLabelByNameOperationCompleted == null)) {
                // Delegate for the name-based removal, created on first async call.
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
                // Raises removeLabelByNameCompleted with the removal outcome in the raw results.
                this.removeLabelByNameCompleted(this, new removeLabelByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeLabelByIdReturn")]
        public bool removeLabelById(string in0, long in1, long in2) {
            // Two longs boxed as Int64 after the leading string, mirroring addLabelById.
            object[] results = this.Invoke("removeLabelById", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the boolean removal result.
            return ((bool)(results[0]));
        }
        
        public void removeLabelByIdAsync(string in0, long in1, long in2) {
            this.removeLabelByIdAsync(in0, in1, in2, null);
        }
        
        public void removeLabelByIdAsync(string in0, long in1, long in2, object userState) {
            if ((this.removeLabelByIdOperationCompleted == null)) {
                // Lazy delegate creation for the id-based removal.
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
                // Raises removeLabelByIdCompleted.
                this.removeLabelByIdCompleted(this, new removeLabelByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeLabelByObjectReturn")]
        public bool removeLabelByObject(string in0, RemoteLabel in1, long in2) {
            // The RemoteLabel is serialized as a structured element, followed by the long.
            object[] results = this.Invoke("removeLabelByObject", new object[] {
                        in0,
                        in1,
                        in2});
            // Boolean result of the object-based removal.
            return ((bool)(results[0]));
        }
        
        public void removeLabelByObjectAsync(string in0, RemoteLabel in1, long in2) {
            this.removeLabelByObjectAsync(in0, in1, in2, null);
        }
        
        public void removeLabelByObjectAsync(string in0, RemoteLabel in1, long in2, object userState) {
            if ((this.removeLabelByObjectOperationCompleted == null)) {
                // Creates the object-based removal delegate once per proxy.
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
                // Raises removeLabelByObjectCompleted.
                this.removeLabelByObjectCompleted(this, new removeLabelByObjectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeLabelByNameFromSpaceReturn")]
        public bool removeLabelByNameFromSpace(string in0, string in1, string in2) {
            // Three strings in order, mirroring addLabelByNameToSpace.
            object[] results = this.Invoke("removeLabelByNameFromSpace", new object[] {
                        in0,
                        in1,
                        in2});
            // Boolean result of the space-level removal.
            return ((bool)(results[0]));
        }
        
        public void removeLabelByNameFromSpaceAsync(string in0, string in1, string in2) {
            this.removeLabelByNameFromSpaceAsync(in0, in1, in2, null);
        }
        
        public void removeLabelByNameFromSpaceAsync(string in0, string in1, string in2, object userState) {
            if ((this.removeLabelByNameFromSpaceOperationCompleted == null)) {
                // Delegate creation for the space-level removal.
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
                // Raises removeLabelByNameFromSpaceCompleted.
                this.removeLabelByNameFromSpaceCompleted(this, new removeLabelByNameFromSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPageSummaryReturn")]
        public RemotePageSummary getPageSummary(string in0, long in1) {
            // The long overload of getPageSummary. It is invoked by its plain name because it
            // carries no MessageName.
            object[] results = this.Invoke("getPageSummary", new object[] {
                        in0,
                        in1});
            // A single summary object, or null if the response element is empty.
            return ((RemotePageSummary)(results[0]));
        }
        
        public void getPageSummaryAsync(string in0, long in1) {
            this.getPageSummaryAsync(in0, in1, null);
        }
        
        public void getPageSummaryAsync(string in0, long in1, object userState) {
            if ((this.getPageSummaryOperationCompleted == null)) {
                // Delegate for the long-based page summary. The string overload has its own
                // separate field.
                this.getPageSummaryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPageSummaryOperationCompleted);
            }
            this.InvokeAsync("getPageSummary", new object[] {
                        in0,
                        in1}, this.getPageSummaryOperationCompleted, userState);
        }
        
        private void OngetPageSummaryOperationCompleted(object arg) {
            if ((this.getPageSummaryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getPageSummaryCompleted. Subscribers to getPageSummary1Completed do not
                // see these completions.
                this.getPageSummaryCompleted(this, new getPageSummaryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Both overloads share the C# name getPageSummary, so this one gets a distinct
        /// MessageName. The proxy needs one unique name per method.
        /// </summary>
        [System.Web.Services.WebMethodAttribute(MessageName="getPageSummary1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPageSummaryReturn")]
        public RemotePageSummary getPageSummary(string in0, string in1, string in2) {
            // Invoke receives the MessageName instead of the C# method name, because the base
            // class finds the method's metadata by that name.
            object[] results = this.Invoke("getPageSummary1", new object[] {
                        in0,
                        in1,
                        in2});
            // Same nullable reference cast as the long overload.
            return ((RemotePageSummary)(results[0]));
        }
        
        /// <summary>
        /// The async methods, callback field and event use the 1 suffix, so completions of the
        /// string overload stay separate from those of the long overload.
        /// </summary>
        public void getPageSummary1Async(string in0, string in1, string in2) {
            this.getPageSummary1Async(in0, in1, in2, null);
        }
        
        public void getPageSummary1Async(string in0, string in1, string in2, object userState) {
            if ((this.getPageSummary1OperationCompleted == null)) {
                this.getPageSummary1OperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPageSummary1OperationCompleted);
            }
            // Must use the same MessageName string as the blocking overload, so the async call
            // resolves to the same method metadata.
            this.InvokeAsync("getPageSummary1", new object[] {
                        in0,
                        in1,
                        in2}, this.getPageSummary1OperationCompleted, userState);
        }
        
        private void OngetPageSummary1OperationCompleted(object arg) {
            if ((this.getPageSummary1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getPageSummary1Completed with the summary inside the raw results.
                this.getPageSummary1Completed(this, new getPageSummary1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPageHistoryReturn")]
        public RemotePageHistory[] getPageHistory(string in0, long in1) {
            // A string and a long, sent in order.
            object[] results = this.Invoke("getPageHistory", new object[] {
                        in0,
                        in1});
            // The history is returned as an array. A null element passes through as null.
            return ((RemotePageHistory[])(results[0]));
        }
        
        public void getPageHistoryAsync(string in0, long in1) {
            this.getPageHistoryAsync(in0, in1, null);
        }
        
        public void getPageHistoryAsync(string in0, long in1, object userState) {
            if ((this.getPageHistoryOperationCompleted == null)) {
                // Lazy delegate creation for the page history operation.
                this.getPageHistoryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPageHistoryOperationCompleted);
            }
            this.InvokeAsync("getPageHistory", new object[] {
                        in0,
                        in1}, this.getPageHistoryOperationCompleted, userState);
        }
        
        private void OngetPageHistoryOperationCompleted(object arg) {
            if ((this.getPageHistoryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getPageHistoryCompleted.
                this.getPageHistoryCompleted(this, new getPageHistoryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("movePageReturn")]
        public bool movePage(string in0, long in1, long in2, string in3) {
            // Two longs between two strings. For example, in1 = 10 and in2 = 20 give the array
            // {in0, 10L, 20L, in3}.
            object[] results = this.Invoke("movePage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Boolean result of the move, unboxed with the same null and type rules.
            return ((bool)(results[0]));
        }
        
        public void movePageAsync(string in0, long in1, long in2, string in3) {
            this.movePageAsync(in0, in1, in2, in3, null);
        }
        
        public void movePageAsync(string in0, long in1, long in2, string in3, object userState) {
            // Delegate for movePage, created on first async use.
            if ((this.movePageOperationCompleted == null)) {
                this.movePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmovePageOperationCompleted);
            }
            this.InvokeAsync("movePage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.movePageOperationCompleted, userState);
        }
        
        private void OnmovePageOperationCompleted(object arg) {
            if ((this.movePageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises movePageCompleted with the move outcome.
                this.movePageCompleted(this, new movePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removePageReturn")]
        public bool removePage(string in0, long in1) {
            // A string and a long. The long is boxed as Int64.
            object[] results = this.Invoke("removePage", new object[] {
                        in0,
                        in1});
            // Boolean result of the removal. A null element throws on unboxing.
            return ((bool)(results[0]));
        }
        
        public void removePageAsync(string in0, long in1) {
            this.removePageAsync(in0, in1, null);
        }
        
        public void removePageAsync(string in0, long in1, object userState) {
            // Delegate for removePage, created on first async use.
            if ((this.removePageOperationCompleted == null)) {
                this.removePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremovePageOperationCompleted);
            }
            this.InvokeAsync("removePage", new object[] {
                        in0,
                        in1}, this.removePageOperationCompleted, userState);
        }
        
        private void OnremovePageOperationCompleted(object arg) {
            if ((this.removePageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises removePageCompleted with the outcome, error, cancellation flag and caller
                // state.
                this.removePageCompleted(this, new removePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
