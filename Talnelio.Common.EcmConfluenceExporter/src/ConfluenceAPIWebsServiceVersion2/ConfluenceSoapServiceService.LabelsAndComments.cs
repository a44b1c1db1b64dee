/*
 * Calls remote SOAP-RPC operations over HTTP for labels, spaces, pages, attachments, content
 * permissions, comments and cluster information, all through the SoapHttpClientProtocol base
 * class. A synchronous method puts its arguments, in declared order, into an object array. It
 * passes that array to Invoke under an operation name and casts element 0 of the reply to its
 * return type. An async overload without userState forwards null to the overload that takes one.
 * That overload creates its completion callback once, keeps it in a field and passes it to
 * InvokeAsync, and the callback raises the operation's Completed event with typed args only when a
 * handler is attached.
 */
#pragma warning disable 1591

namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2 {
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        public void getMostPopularLabelsInSpaceAsync(string in0, string in1, int in2, object userState) {
            // The callback delegate is built on the first async call and kept in this field. Every
            // later call of this operation on the same proxy reuses it, so the null check is what
            // stops a new delegate from being made on each call.
            if ((this.getMostPopularLabelsInSpaceOperationCompleted == null)) {
                this.getMostPopularLabelsInSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetMostPopularLabelsInSpaceOperationCompleted);
            }
            // InvokeAsync returns at once, before any response arrives. The callback later runs on
            // the synchronization context captured when the call began. On a UI thread, that means
            // the Completed handler runs back on that thread.
            this.InvokeAsync("getMostPopularLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.getMostPopularLabelsInSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once per finished request, whether it succeeded, failed or was cancelled. Failures
        /// are not thrown here. They travel in the Error property, so a caller only learns of them
        /// by subscribing to the event and checking the args.
        /// </summary>
        private void OngetMostPopularLabelsInSpaceOperationCompleted(object arg) {
            // If no handler is attached, the outcome is discarded and nothing is raised, including
            // any error the call produced.
            if ((this.getMostPopularLabelsInSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are passed on unchanged. The caller can
                // therefore match this event to the call it started by comparing UserState with
                // the object it supplied.
                this.getMostPopularLabelsInSpaceCompleted(this, new getMostPopularLabelsInSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRecentlyUsedLabelsReturn")]
        public RemoteLabel[] getRecentlyUsedLabels(string in0, int in1) {
            // Invoke blocks the calling thread until the whole response is read. A SOAP fault from
            // the server surfaces as a SoapException and an HTTP or network failure as a
            // WebException, so in those cases nothing is returned.
            object[] results = this.Invoke("getRecentlyUsedLabels", new object[] {
                        in0,
                        in1});
            // Element 0 holds the value read from the getRecentlyUsedLabelsReturn element named in
            // the return attribute. A nil reply reaches the caller as null, because casting null
            // to an array type yields null, so callers may see null as well as an empty array.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsAsync(string in0, int in1) {
            // With a null userState, the Completed event gives the caller nothing to tell apart
            // two overlapping calls of this operation.
            this.getRecentlyUsedLabelsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsAsync(string in0, int in1, object userState) {
            if ((this.getRecentlyUsedLabelsOperationCompleted == null)) {
                this.getRecentlyUsedLabelsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRecentlyUsedLabelsOperationCompleted);
            }
            // The userState object travels with the request and comes back unchanged in the event
            // args. The base class expects it to be unique among this proxy's pending calls, so
            // one object reused for two overlapping calls is rejected.
            this.InvokeAsync("getRecentlyUsedLabels", new object[] {
                        in0,
                        in1}, this.getRecentlyUsedLabelsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Shares the event-raising shape of the other completion handlers. Only the event field
        /// and the typed args class differ, and these must stay paired with the same operation.
        /// </summary>
        private void OngetRecentlyUsedLabelsOperationCompleted(object arg) {
            if ((this.getRecentlyUsedLabelsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args are built fresh for each completion, so a handler may keep a
                // reference to them without later calls overwriting their contents.
                this.getRecentlyUsedLabelsCompleted(this, new getRecentlyUsedLabelsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRecentlyUsedLabelsInSpaceReturn")]
        public RemoteLabel[] getRecentlyUsedLabelsInSpace(string in0, string in1, int in2) {
            // Arguments go out by position as in0, in1 and in2. Swapping the two strings in this
            // array would send each value under the other parameter with no client-side error,
            // since both types still fit.
            object[] results = this.Invoke("getRecentlyUsedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2});
            // Returns whatever array the server sent, unfiltered. The int argument is not checked
            // here, so a zero or negative count reaches the server as given and the reply governs
            // the length.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsInSpaceAsync(string in0, string in1, int in2) {
            // Forwards to the four-argument overload with null as userState, so both overloads
            // share one callback field and one Completed event.
            this.getRecentlyUsedLabelsInSpaceAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsInSpaceAsync(string in0, string in1, int in2, object userState) {
            if ((this.getRecentlyUsedLabelsInSpaceOperationCompleted == null)) {
                this.getRecentlyUsedLabelsInSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRecentlyUsedLabelsInSpaceOperationCompleted);
            }
            // The same three values, in the same order as the synchronous call, are handed to
            // InvokeAsync. Any change to one array's order must be made in both places.
            this.InvokeAsync("getRecentlyUsedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.getRecentlyUsedLabelsInSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// As in the other handlers, arg is always the InvokeCompletedEventArgs that the base class
        /// builds for InvokeAsync. The direct cast relies on this callback being passed only to
        /// InvokeAsync.
        /// </summary>
        private void OngetRecentlyUsedLabelsInSpaceOperationCompleted(object arg) {
            if ((this.getRecentlyUsedLabelsInSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRecentlyUsedLabelsInSpaceCompleted(this, new getRecentlyUsedLabelsInSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRelatedLabelsReturn")]
        public RemoteLabel[] getRelatedLabels(string in0, string in1, int in2) {
            // The int in2 is boxed into the array and encoded as an integer element. No
            // client-side range check is made, so, for example, 0 or -1 reaches the server
            // unchanged.
            object[] results = this.Invoke("getRelatedLabels", new object[] {
                        in0,
                        in1,
                        in2});
            // The cast succeeds only if the reply deserializes to RemoteLabel[]. A reply whose
            // return element holds another type fails earlier, during deserialization inside
            // Invoke.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getRelatedLabelsAsync(string in0, string in1, int in2) {
            // Short form with no userState. Its completion still arrives through
            // getRelatedLabelsCompleted, the same event the longer overload raises.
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
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRelatedLabelsInSpaceReturn")]
        public RemoteLabel[] getRelatedLabelsInSpace(string in0, string in1, string in2, int in3) {
            // Four positional arguments. A call such as ("a", "b", "c", 10) becomes a four-element
            // array that the RPC encoding maps, in order, to in0 through in3.
            object[] results = this.Invoke("getRelatedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Element 0 is the only result used. With no out or ref parameters, Invoke's array
            // holds just the return value.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getRelatedLabelsInSpaceAsync(string in0, string in1, string in2, int in3) {
            // Forwards with a null userState to the five-argument overload below.
            this.getRelatedLabelsInSpaceAsync(in0, in1, in2, in3, null);
        }
        
        /// <remarks/>
        public void getRelatedLabelsInSpaceAsync(string in0, string in1, string in2, int in3, object userState) {
            if ((this.getRelatedLabelsInSpaceOperationCompleted == null)) {
                this.getRelatedLabelsInSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRelatedLabelsInSpaceOperationCompleted);
            }
            // The array built here must match, element for element, the parameter list of the
            // synchronous method carrying the SOAP attributes. The proxy reads those attributes to
            // encode each argument.
            this.InvokeAsync("getRelatedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getRelatedLabelsInSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// If several handlers are attached, each runs in turn on the captured context with the
        /// same args object.
        /// </summary>
        private void OngetRelatedLabelsInSpaceOperationCompleted(object arg) {
            if ((this.getRelatedLabelsInSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRelatedLabelsInSpaceCompleted(this, new getRelatedLabelsInSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpacesContainingContentWithLabelReturn")]
        public RemoteSpace[] getSpacesContainingContentWithLabel(string in0, string in1) {
            // Two string arguments go out as in0 and in1. The reply's
            // getSpacesContainingContentWithLabelReturn element is read as a RemoteSpace array.
            object[] results = this.Invoke("getSpacesContainingContentWithLabel", new object[] {
                        in0,
                        in1});
            // A nil return element comes back as null rather than as an empty RemoteSpace array.
            return ((RemoteSpace[])(results[0]));
        }
        
        /// <remarks/>
        public void getSpacesContainingContentWithLabelAsync(string in0, string in1) {
            // Forwards with null as userState.
            this.getSpacesContainingContentWithLabelAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getSpacesContainingContentWithLabelAsync(string in0, string in1, object userState) {
            if ((this.getSpacesContainingContentWithLabelOperationCompleted == null)) {
                this.getSpacesContainingContentWithLabelOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpacesContainingContentWithLabelOperationCompleted);
            }
            // Same wire operation as the synchronous call, but non-blocking. The result arrives
            // only through getSpacesContainingContentWithLabelCompleted.
            this.InvokeAsync("getSpacesContainingContentWithLabel", new object[] {
                        in0,
                        in1}, this.getSpacesContainingContentWithLabelOperationCompleted, userState);
        }
        
        private void OngetSpacesContainingContentWithLabelOperationCompleted(object arg) {
            if ((this.getSpacesContainingContentWithLabelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSpacesContainingContentWithLabelCompleted(this, new getSpacesContainingContentWithLabelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpacesWithLabelReturn")]
        public RemoteSpace[] getSpacesWithLabel(string in0, string in1) {
            // Same argument shape as getSpacesContainingContentWithLabel but a different operation
            // name. Each name selects its own return element and server operation, so the two
            // strings must not be exchanged.
            object[] results = this.Invoke("getSpacesWithLabel", new object[] {
                        in0,
                        in1});
            // Cast of element 0 to RemoteSpace[], which is null when the server returns nil.
            return ((RemoteSpace[])(results[0]));
        }
        
        /// <remarks/>
        public void getSpacesWithLabelAsync(string in0, string in1) {
            // Forwards with null as userState to the three-argument overload.
            this.getSpacesWithLabelAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getSpacesWithLabelAsync(string in0, string in1, object userState) {
            if ((this.getSpacesWithLabelOperationCompleted == null)) {
                this.getSpacesWithLabelOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpacesWithLabelOperationCompleted);
            }
            this.InvokeAsync("getSpacesWithLabel", new object[] {
                        in0,
                        in1}, this.getSpacesWithLabelOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handlers for getSpacesWithLabelCompleted receive results only through this method.
        /// Without a subscriber, the reply of getSpacesWithLabelAsync is lost.
        /// </summary>
        private void OngetSpacesWithLabelOperationCompleted(object arg) {
            if ((this.getSpacesWithLabelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSpacesWithLabelCompleted(this, new getSpacesWithLabelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("updatePageReturn")]
        public RemotePage updatePage(string in0, RemotePage in1, RemotePageUpdateOptions in2) {
            // Both the RemotePage and the RemotePageUpdateOptions objects are SOAP-encoded from
            // their public members when Invoke runs, so changing them after this call returns has
            // no effect on the request.
            object[] results = this.Invoke("updatePage", new object[] {
                        in0,
                        in1,
                        in2});
            // The returned RemotePage is a new object deserialized from the response, not in1.
            // Values the server sets or changes appear only in this return value.
            return ((RemotePage)(results[0]));
        }
        
        /// <remarks/>
        public void updatePageAsync(string in0, RemotePage in1, RemotePageUpdateOptions in2) {
            // Forwards with null as userState. The page and options objects are passed by
            // reference until InvokeAsync encodes them.
            this.updatePageAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void updatePageAsync(string in0, RemotePage in1, RemotePageUpdateOptions in2, object userState) {
            if ((this.updatePageOperationCompleted == null)) {
                this.updatePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdatePageOperationCompleted);
            }
            // The page and options are read for encoding when the request is sent. Altering them
            // while the async call is still pending risks sending a mix of old and new values.
            this.InvokeAsync("updatePage", new object[] {
                        in0,
                        in1,
                        in2}, this.updatePageOperationCompleted, userState);
        }
        
        private void OnupdatePageOperationCompleted(object arg) {
            if ((this.updatePageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updatePageCompleted(this, new updatePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPageReturn")]
        public RemotePage getPage(string in0, long in1) {
            // The name getPage matches this overload, which has no MessageName. The string-based
            // overload below uses getPage1, so the two C# overloads can coexist although SOAP
            // operations are distinct by name.
            object[] results = this.Invoke("getPage", new object[] {
                        in0,
                        in1});
            // A page missing on the server usually surfaces as a SoapException thrown by Invoke
            // rather than as null, although a nil return would still cast to null here.
            return ((RemotePage)(results[0]));
        }

        /// <remarks/>
        public void getPageAsync(string in0, long in1) {
            // Forwards with a null userState. The long id is boxed into the argument array like
            // any other value.
            this.getPageAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getPageAsync(string in0, long in1, object userState) {
            if ((this.getPageOperationCompleted == null)) {
                this.getPageOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPageOperationCompleted);
            }
            // Uses the operation name getPage and the getPageOperationCompleted field. These are
            // kept separate from the getPage1 pair, so the two overloads never share a callback or
            // event.
            this.InvokeAsync("getPage", new object[] {
                        in0,
                        in1}, this.getPageOperationCompleted, userState);
        }
        
        private void OngetPageOperationCompleted(object arg) {
            if ((this.getPageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPageCompleted(this, new getPageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="getPage1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPageReturn")]
        public RemotePage getPage(
            string in0, 
            string in1,
            string in2) {
            // getPage1 is the MessageName declared on this overload, and Invoke finds the proxy
            // method's SOAP metadata by that name. Passing getPage here would bind the three
            // strings to the long-based overload's two parameters instead.
            object[] results = this.Invoke("getPage1", new object[] {
                        in0,
                        in1,
                        in2});
            // Same RemotePage return type and getPageReturn element as the long-based overload.
            // Only the request shape differs.
            return ((RemotePage)(results[0]));
        }
        
        /// <remarks/>
        public void getPage1Async(
            string in0, 
            string in1, 
            string in2) {
            // The async name carries the 1 suffix of the message name rather than overloading
            // getPageAsync. This overload forwards null as userState.
            this.getPage1Async(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void getPage1Async(
            string in0, 
            string in1, 
            string in2, 
            object userState) {
            if ((this.getPage1OperationCompleted == null)) {
                this.getPage1OperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPage1OperationCompleted);
            }
            // The operation name here must stay getPage1, matching the synchronous overload's
            // MessageName, or the three strings would be encoded against the wrong method.
            this.InvokeAsync("getPage1", new object[] {
                        in0,
                        in1,
                        in2}, this.getPage1OperationCompleted, userState);
        }
        
        private void OngetPage1OperationCompleted(object arg) {
            if ((this.getPage1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getPage1Completed, not getPageCompleted, so code that subscribes to one
                // event never sees replies to the other overload.
                this.getPage1Completed(this, new getPage1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("isPluginEnabledReturn")]
        public bool isPluginEnabled(string in0, string in1) {
            // Both strings are sent as is. The server's boolean answer is read from the
            // isPluginEnabledReturn element.
            object[] results = this.Invoke("isPluginEnabled", new object[] {
                        in0,
                        in1});
            // Unboxing means element 0 must hold a boolean. A null there raises
            // NullReferenceException rather than yielding false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void isPluginEnabledAsync(string in0, string in1) {
            // Forwards with null as userState.
            this.isPluginEnabledAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void isPluginEnabledAsync(string in0, string in1, object userState) {
            if ((this.isPluginEnabledOperationCompleted == null)) {
                this.isPluginEnabledOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisPluginEnabledOperationCompleted);
            }
            // Starts the request without blocking. The boolean arrives later inside the
            // isPluginEnabledCompletedEventArgs raised by the handler below.
            this.InvokeAsync("isPluginEnabled", new object[] {
                        in0,
                        in1}, this.isPluginEnabledOperationCompleted, userState);
        }
        
        private void OnisPluginEnabledOperationCompleted(object arg) {
            if ((this.isPluginEnabledCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.isPluginEnabledCompleted(this, new isPluginEnabledCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getClusterInformationReturn")]
        public RemoteClusterInformation getClusterInformation(string in0) {
            // Even a single argument must be wrapped in an object array, because Invoke always
            // takes the parameters as an array in declared order.
            object[] results = this.Invoke("getClusterInformation", new object[] {
                        in0});
            // Element 0 is deserialized into a RemoteClusterInformation object, or null if the
            // reply is nil.
            return ((RemoteClusterInformation)(results[0]));
        }
        
        /// <remarks/>
        public void getClusterInformationAsync(string in0) {
            // Forwards with null as userState to the two-argument overload.
            this.getClusterInformationAsync(in0, null);
        }
        
        /// <remarks/>
        public void getClusterInformationAsync(string in0, object userState) {
            if ((this.getClusterInformationOperationCompleted == null)) {
                this.getClusterInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetClusterInformationOperationCompleted);
            }
            // The one-element array mirrors the synchronous call. Adding a parameter means
            // changing both arrays and the method signatures together.
            this.InvokeAsync("getClusterInformation", new object[] {
                        in0}, this.getClusterInformationOperationCompleted, userState);
        }
        
        private void OngetClusterInformationOperationCompleted(object arg) {
            if ((this.getClusterInformationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getClusterInformationCompleted(this, new getClusterInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAttachmentReturn")]
        public RemoteAttachment addAttachment(string in0, long in1, RemoteAttachment in2, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in3) {
            // The byte array in3 is sent as base64 text because of its base64Binary data type,
            // which takes 4 characters for every 3 bytes. A 3 MB attachment therefore adds about 4
            // MB of text, and the whole content is held in memory while the request is built.
            object[] results = this.Invoke("addAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // The returned RemoteAttachment is deserialized from the reply and is a separate
            // object from in2.
            return ((RemoteAttachment)(results[0]));
        }
        
        /// <remarks/>
        public void addAttachmentAsync(string in0, long in1, RemoteAttachment in2, byte[] in3) {
            // Forwards with null as userState. The byte array is not copied here, so changing it
            // before the request is encoded changes what is sent.
            this.addAttachmentAsync(in0, in1, in2, in3, null);
        }
        
        /// <remarks/>
        public void addAttachmentAsync(string in0, long in1, RemoteAttachment in2, byte[] in3, object userState) {
            if ((this.addAttachmentOperationCompleted == null)) {
                this.addAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAttachmentOperationCompleted);
            }
            // Four arguments in the same order as the synchronous addAttachment, including the
            // long in1 that separates this overload from addAttachment1.
            this.InvokeAsync("addAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.addAttachmentOperationCompleted, userState);
        }
        
        private void OnaddAttachmentOperationCompleted(object arg) {
            if ((this.addAttachmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addAttachmentCompleted(this, new addAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="addAttachment1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAttachmentReturn")]
        public RemoteAttachment addAttachment(string in0, RemoteAttachment in1, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in2) {
            // addAttachment1 is this overload's MessageName. It sends no long argument, and Invoke
            // uses the name to select this three-parameter signature rather than the
            // four-parameter one.
            object[] results = this.Invoke("addAttachment1", new object[] {
                        in0,
                        in1,
                        in2});
            // Same return element name and type as the four-argument overload. Only the request
            // differs.
            return ((RemoteAttachment)(results[0]));
        }
        
        /// <remarks/>
        public void addAttachment1Async(string in0, RemoteAttachment in1, byte[] in2) {
            // Forwards with null as userState to the four-argument addAttachment1Async.
            this.addAttachment1Async(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void addAttachment1Async(string in0, RemoteAttachment in1, byte[] in2, object userState) {
            if ((this.addAttachment1OperationCompleted == null)) {
                this.addAttachment1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAttachment1OperationCompleted);
            }
            // The operation name must stay addAttachment1 to match the synchronous overload's
            // MessageName. The byte array is base64-encoded as it is in the synchronous call.
            this.InvokeAsync("addAttachment1", new object[] {
                        in0,
                        in1,
                        in2}, this.addAttachment1OperationCompleted, userState);
        }
        
        private void OnaddAttachment1OperationCompleted(object arg) {
            if ((this.addAttachment1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addAttachment1Completed(this, new addAttachment1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAttachmentReturn")]
        public bool removeAttachment(string in0, long in1, string in2) {
            // Sends the long id in1 and the string in2 by position. The boolean reply comes from
            // the removeAttachmentReturn element.
            object[] results = this.Invoke("removeAttachment", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes element 0 to bool. A null value there throws NullReferenceException instead
            // of returning false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeAttachmentAsync(string in0, long in1, string in2) {
            // Forwards with null as userState.
            this.removeAttachmentAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void removeAttachmentAsync(string in0, long in1, string in2, object userState) {
            if ((this.removeAttachmentOperationCompleted == null)) {
                this.removeAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveAttachmentOperationCompleted);
            }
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
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getContentPermissionSetReturn")]
        public RemoteContentPermissionSet getContentPermissionSet(string in0, long in1, string in2) {
            // Three arguments of mixed types. The long in1 is encoded as a long integer and the
            // strings as text, each in its declared position.
            object[] results = this.Invoke("getContentPermissionSet", new object[] {
                        in0,
                        in1,
                        in2});
            // Casts element 0 to a single RemoteContentPermissionSet, unlike
            // getContentPermissionSets below, which returns an array.
            return ((RemoteContentPermissionSet)(results[0]));
        }
        
        /// <remarks/>
        public void getContentPermissionSetAsync(string in0, long in1, string in2) {
            // Forwards with null as userState.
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
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getContentPermissionSetsReturn")]
        public RemoteContentPermissionSet[] getContentPermissionSets(string in0, long in1) {
            // Two arguments rather than three, and the reply is read from the
            // getContentPermissionSetsReturn element as an array.
            object[] results = this.Invoke("getContentPermissionSets", new object[] {
                        in0,
                        in1});
            // Returns null rather than an empty array when the reply's return value is nil.
            return ((RemoteContentPermissionSet[])(results[0]));
        }
        
        /// <remarks/>
        public void getContentPermissionSetsAsync(string in0, long in1) {
            // Forwards with null as userState to the three-argument overload.
            this.getContentPermissionSetsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getContentPermissionSetsAsync(string in0, long in1, object userState) {
            if ((this.getContentPermissionSetsOperationCompleted == null)) {
                this.getContentPermissionSetsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetContentPermissionSetsOperationCompleted);
            }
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
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCommentsReturn")]
        public RemoteComment[] getComments(string in0, long in1) {
            // The long in1 is passed as given. The getCommentsReturn element is read as an array
            // of RemoteComment.
            object[] results = this.Invoke("getComments", new object[] {
                        in0,
                        in1});
            // The array comes back in the order the server sent it. Nothing here sorts or filters
            // the comments.
            return ((RemoteComment[])(results[0]));
        }
        
        /// <remarks/>
        public void getCommentsAsync(string in0, long in1) {
            // Forwards with null as userState.
            this.getCommentsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getCommentsAsync(string in0, long in1, object userState) {
            if ((this.getCommentsOperationCompleted == null)) {
                this.getCommentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCommentsOperationCompleted);
            }
            this.InvokeAsync("getComments", new object[] {
                        in0,
                        in1}, this.getCommentsOperationCompleted, userState);
        }
        
        private void OngetCommentsOperationCompleted(object arg) {
            if ((this.getCommentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getCommentsCompleted(this, new getCommentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addCommentReturn")]
        public RemoteComment addComment(string in0, RemoteComment in1) {
            // The RemoteComment in1 is encoded from its public members when Invoke runs. The
            // comment reported back is a separate deserialized object.
            object[] results = this.Invoke("addComment", new object[] {
                        in0,
                        in1});
            // Values the server fills in appear only in this returned object, not in the in1 that
            // was passed.
            return ((RemoteComment)(results[0]));
        }
        
        /// <remarks/>
        public void addCommentAsync(string in0, RemoteComment in1) {
            // Forwards with null as userState. The comment object is encoded when InvokeAsync
            // sends the request.
            this.addCommentAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void addCommentAsync(string in0, RemoteComment in1, object userState) {
            if ((this.addCommentOperationCompleted == null)) {
                this.addCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddCommentOperationCompleted);
            }
            this.InvokeAsync("addComment", new object[] {
                        in0,
                        in1}, this.addCommentOperationCompleted, userState);
        }
        
        private void OnaddCommentOperationCompleted(object arg) {
            if ((this.addCommentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addCommentCompleted(this, new addCommentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeCommentReturn")]
        public bool removeComment(string in0, long in1) {
            // Sends the long id; the boolean reply is read from the removeCommentReturn element.
            object[] results = this.Invoke("removeComment", new object[] {
                        in0,
                        in1});
            // Unboxing element 0 to bool throws NullReferenceException if the value is null.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeCommentAsync(string in0, long in1) {
            // Forwards with null as userState to the three-argument overload.
            this.removeCommentAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void removeCommentAsync(string in0, long in1, object userState) {
            if ((this.removeCommentOperationCompleted == null)) {
                this.removeCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveCommentOperationCompleted);
            }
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
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soap-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getDescendentsReturn")]
        public RemotePageSummary[] getDescendents(string in0, long in1) {
            // Sends the long id in1 and reads the getDescendentsReturn element as an array of
            // RemotePageSummary.
            object[] results = this.Invoke("getDescendents", new object[] {
                        in0,
                        in1});
            // A nil reply reaches the caller as null. A non-nil reply is returned as deserialized,
            // in server order.
            return ((RemotePageSummary[])(results[0]));
        }
        
        /// <remarks/>
        public void getDescendentsAsync(string in0, long in1) {
            // Forwards with null as userState, so its completion is raised through the same
            // handler and event as the overload that takes a userState.
            this.getDescendentsAsync(in0, in1, null);
        }
        
    }
}

#pragma warning restore 1591
