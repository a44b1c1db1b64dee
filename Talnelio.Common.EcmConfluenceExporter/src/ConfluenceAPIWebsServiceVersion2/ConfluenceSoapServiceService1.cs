/*
 * Client-side proxy methods that call remote SOAP RPC operations over HTTP, each exposed in a
 * blocking form and an event-based asynchronous form. The blocking form packs its arguments, in
 * declared order, into an object array. It passes that array to the base class Invoke under the
 * operation's message name and casts the first element of the returned array to the declared
 * return type. The asynchronous form creates one SendOrPostCallback per operation on first use,
 * caches it in a field and starts InvokeAsync with it. The matching private On…OperationCompleted
 * handler later copies the InvokeCompletedEventArgs into an operation-specific args object and
 * raises the …Completed event if anyone has subscribed. Overloaded operations are told apart on
 * the wire by message names ending in 1, and the cached callbacks and events are shared by every
 * call made on one instance.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2 {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Starts setSpaceStatus without blocking and returns nothing. The outcome reaches the
        /// caller only through the setSpaceStatusCompleted event, and userState comes back
        /// unchanged in the event args so that several outstanding calls can be told apart.
        /// </summary>
        public void setSpaceStatusAsync(string in0, string in1, string in2, object userState) {
            // The callback is built once and kept in the field, so every later asynchronous call
            // reuses the same delegate instead of allocating a new one.
            if ((this.setSpaceStatusOperationCompleted == null)) {
                this.setSpaceStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetSpaceStatusOperationCompleted);
            }
            // InvokeAsync returns at once; the base class tracks the call through an async
            // operation and later posts the callback to the synchronization context that was
            // current here. A SOAP fault or transport failure arrives as Error in the completion
            // args, not as an exception from this call.
            this.InvokeAsync("setSpaceStatus", new object[] {
                        in0,
                        in1,
                        in2}, this.setSpaceStatusOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives the completion posted by InvokeAsync; arg is the InvokeCompletedEventArgs the
        /// base class built for this call.
        /// </summary>
        private void OnsetSpaceStatusOperationCompleted(object arg) {
            // With no subscriber the result, error and cancel flag are dropped silently, and
            // nothing else reports them.
            if ((this.setSpaceStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are passed into the operation-specific
                // args type, which is where a handler reads the reply.
                this.setSpaceStatusCompleted(this, new setSpaceStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The empty first argument is the SOAPAction. In RPC style the request element is written
        /// in RequestNamespace, each parameter becomes an accessor named after the C# parameter
        /// (in0, in1, in2), and the reply is read from ResponseNamespace, so renaming a parameter
        /// changes the message sent.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPermissionsForUserReturn")]
        public string[] getPermissionsForUser(string in0, string in1, string in2) {
            // Invoke blocks until the HTTP response is read and deserialized; a SOAP fault
            // surfaces here as a SoapException and a network failure as a WebException. The object
            // array must keep the parameter order, because it is matched to the method's
            // parameters by position.
            object[] results = this.Invoke("getPermissionsForUser", new object[] {
                        in0,
                        in1,
                        in2});
            // results[0] is the element named getPermissionsForUserReturn; the reference cast
            // passes a null reply through as null and throws InvalidCastException if the element
            // did not deserialize as a string array.
            return ((string[])(results[0]));
        }

        /// <summary>
        /// Convenience overload that forwards with a null userState, so completions from
        /// overlapping calls of this form can't be told apart by their state.
        /// </summary>
        public void getPermissionsForUserAsync(string in0, string in1, string in2) {
            this.getPermissionsForUserAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Same pattern as the other asynchronous starters, with the result delivered through
        /// getPermissionsForUserCompleted.
        /// </summary>
        public void getPermissionsForUserAsync(string in0, string in1, string in2, object userState) {
            // Lazily creates the callback for this operation only; each operation keeps its own
            // field, so the handlers never share a delegate.
            if ((this.getPermissionsForUserOperationCompleted == null)) {
                this.getPermissionsForUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPermissionsForUserOperationCompleted);
            }
            // The three arguments travel in the same order as in the blocking
            // getPermissionsForUser, under the same operation name.
            this.InvokeAsync("getPermissionsForUser", new object[] {
                        in0,
                        in1,
                        in2}, this.getPermissionsForUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Invoked once per finished getPermissionsForUserAsync call, whether it succeeded, failed
        /// or was cancelled.
        /// </summary>
        private void OngetPermissionsForUserOperationCompleted(object arg) {
            // Skipping the event when nobody subscribed also skips building the args object.
            if ((this.getPermissionsForUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The string array reply stays inside Results until a handler reads it through the
                // args type.
                this.getPermissionsForUserCompleted(this, new getPermissionsForUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Two-argument RPC operation whose reply element is expected to be named
        /// removeSpaceGroupReturn; a reply with a different element name would not map to the
        /// return value.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeSpaceGroupReturn")]
        public bool removeSpaceGroup(string in0, string in1) {
            // Blocks on the HTTP round trip; both strings are serialized as accessors named in0
            // and in1.
            object[] results = this.Invoke("removeSpaceGroup", new object[] {
                        in0,
                        in1});
            // Unboxing to bool means a null results[0] throws NullReferenceException instead of
            // reading as false.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Forwards with a null userState to the full overload.
        /// </summary>
        public void removeSpaceGroupAsync(string in0, string in1) {
            this.removeSpaceGroupAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Starts removeSpaceGroup asynchronously; the bool reply is read later from
        /// removeSpaceGroupCompletedEventArgs.
        /// </summary>
        public void removeSpaceGroupAsync(string in0, string in1, object userState) {
            // The null check makes the delegate creation happen only on the first asynchronous
            // call through this instance.
            if ((this.removeSpaceGroupOperationCompleted == null)) {
                this.removeSpaceGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveSpaceGroupOperationCompleted);
            }
            // The operation name string must match the blocking method's name, because InvokeAsync
            // uses it to look up that method's serialization metadata.
            this.InvokeAsync("removeSpaceGroup", new object[] {
                        in0,
                        in1}, this.removeSpaceGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for removeSpaceGroupAsync.
        /// </summary>
        private void OnremoveSpaceGroupOperationCompleted(object arg) {
            // No subscriber means the result is discarded.
            if ((this.removeSpaceGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Cancelled is true when the call was stopped through the base class CancelAsync
                // with the same userState.
                this.removeSpaceGroupCompleted(this, new removeSpaceGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Single-argument operation returning an array of RemoteSpaceGroup, read from the element
        /// getSpaceGroupsReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpaceGroupsReturn")]
        public RemoteSpaceGroup[] getSpaceGroups(string in0) {
            // The one-element array still goes through the same positional mapping as the
            // multi-argument calls.
            object[] results = this.Invoke("getSpaceGroups", new object[] {
                        in0});
            // The cast relies on the serializer having produced a RemoteSpaceGroup array for the
            // reply element; an absent array comes back as null.
            return ((RemoteSpaceGroup[])(results[0]));
        }
        
        /// <summary>
        /// Forwards with null userState.
        /// </summary>
        public void getSpaceGroupsAsync(string in0) {
            this.getSpaceGroupsAsync(in0, null);
        }
        
        /// <summary>
        /// Asynchronous form of getSpaceGroups; the array arrives through getSpaceGroupsCompleted.
        /// </summary>
        public void getSpaceGroupsAsync(string in0, object userState) {
            // Creates and caches the callback on first use.
            if ((this.getSpaceGroupsOperationCompleted == null)) {
                this.getSpaceGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpaceGroupsOperationCompleted);
            }
            // Passes the single argument, the cached callback and the caller's state.
            this.InvokeAsync("getSpaceGroups", new object[] {
                        in0}, this.getSpaceGroupsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs after getSpaceGroupsAsync finishes.
        /// </summary>
        private void OngetSpaceGroupsOperationCompleted(object arg) {
            // Only subscribers see the outcome.
            if ((this.getSpaceGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the base-class results for handlers of getSpaceGroupsCompleted.
                this.getSpaceGroupsCompleted(this, new getSpaceGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Two-string RPC operation returning a bool from the element
        /// removeAllPermissionsForGroupReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAllPermissionsForGroupReturn")]
        public bool removeAllPermissionsForGroup(string in0, string in1) {
            // Synchronous round trip; faults are thrown as SoapException.
            object[] results = this.Invoke("removeAllPermissionsForGroup", new object[] {
                        in0,
                        in1});
            // Unboxes the reply; a missing value throws rather than becoming false.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Forwards with null userState.
        /// </summary>
        public void removeAllPermissionsForGroupAsync(string in0, string in1) {
            this.removeAllPermissionsForGroupAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Asynchronous form of removeAllPermissionsForGroup.
        /// </summary>
        public void removeAllPermissionsForGroupAsync(string in0, string in1, object userState) {
            // Caches the callback for reuse across calls.
            if ((this.removeAllPermissionsForGroupOperationCompleted == null)) {
                this.removeAllPermissionsForGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveAllPermissionsForGroupOperationCompleted);
            }
            // Arguments keep the same order as the blocking overload.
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
                // Hands the result to subscribers through the operation-specific args.
                this.removeAllPermissionsForGroupCompleted(this, new removeAllPermissionsForGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Four-parameter renderContent; the third parameter is a long and is serialized as an
        /// integer accessor named in2. Its reply element is renderContentReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("renderContentReturn")]
        public string renderContent(string in0, string in1, long in2, string in3) {
            // This overload uses the plain operation name renderContent, which picks the
            // four-argument message rather than renderContent1.
            object[] results = this.Invoke("renderContent", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // The rendered reply is cast to string; a null reply stays null.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Forwards with null userState.
        /// </summary>
        public void renderContentAsync(string in0, string in1, long in2, string in3) {
            this.renderContentAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Asynchronous renderContent with four arguments; its result arrives through
        /// renderContentCompleted, not renderContent1Completed.
        /// </summary>
        public void renderContentAsync(string in0, string in1, long in2, string in3, object userState) {
            // Lazy creation of this operation's callback.
            if ((this.renderContentOperationCompleted == null)) {
                this.renderContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrenderContentOperationCompleted);
            }
            // Four arguments in declared order plus the callback and state.
            this.InvokeAsync("renderContent", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.renderContentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for the four-argument asynchronous renderContent.
        /// </summary>
        private void OnrenderContentOperationCompleted(object arg) {
            if ((this.renderContentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises renderContentCompleted with the wrapped results.
                this.renderContentCompleted(this, new renderContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Both C# overloads are named renderContent, so MessageName gives this five-argument one
        /// the distinct message name renderContent1, which is what tells the two apart when the
        /// base class looks up metadata. Both overloads still read a reply element named
        /// renderContentReturn.
        /// </summary>
        [System.Web.Services.WebMethodAttribute(MessageName="renderContent1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("renderContentReturn")]
        public string renderContent(string in0, string in1, long in2, string in3, Map in4) {
            // The name passed to Invoke is the message name, not the C# method name; passing
            // renderContent here would select the four-argument operation instead.
            object[] results = this.Invoke("renderContent1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            // Same string cast as the four-argument overload.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The asynchronous methods, callback field and event are named after the message name,
        /// keeping them separate from the four-argument renderContent ones.
        /// </summary>
        public void renderContent1Async(string in0, string in1, long in2, string in3, Map in4) {
            this.renderContent1Async(in0, in1, in2, in3, in4, null);
        }
        
        /// <summary>
        /// Starts renderContent1; in4 is serialized along with the other four arguments.
        /// </summary>
        public void renderContent1Async(string in0, string in1, long in2, string in3, Map in4, object userState) {
            // Uses its own cached callback field, distinct from the four-argument overload's.
            if ((this.renderContent1OperationCompleted == null)) {
                this.renderContent1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnrenderContent1OperationCompleted);
            }
            // The operation name must again be renderContent1 so the five-element array matches
            // the five-parameter metadata.
            this.InvokeAsync("renderContent1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.renderContent1OperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for renderContent1Async.
        /// </summary>
        private void OnrenderContent1OperationCompleted(object arg) {
            if ((this.renderContent1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises renderContent1Completed; handlers of renderContentCompleted are not
                // notified.
                this.renderContent1Completed(this, new renderContent1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Three-argument operation whose second parameter is a long; the bool reply comes from
        /// movePageToTopLevelReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("movePageToTopLevelReturn")]
        public bool movePageToTopLevel(string in0, long in1, string in2) {
            // Blocks for the round trip; arguments are mapped to in0, in1, in2 by position.
            object[] results = this.Invoke("movePageToTopLevel", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the bool reply.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Forwards with null userState.
        /// </summary>
        public void movePageToTopLevelAsync(string in0, long in1, string in2) {
            this.movePageToTopLevelAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Asynchronous form of movePageToTopLevel.
        /// </summary>
        public void movePageToTopLevelAsync(string in0, long in1, string in2, object userState) {
            if ((this.movePageToTopLevelOperationCompleted == null)) {
                this.movePageToTopLevelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmovePageToTopLevelOperationCompleted);
            }
            // Same argument order as the blocking call.
            this.InvokeAsync("movePageToTopLevel", new object[] {
                        in0,
                        in1,
                        in2}, this.movePageToTopLevelOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for movePageToTopLevelAsync.
        /// </summary>
        private void OnmovePageToTopLevelOperationCompleted(object arg) {
            if ((this.movePageToTopLevelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps and raises movePageToTopLevelCompleted.
                this.movePageToTopLevelCompleted(this, new movePageToTopLevelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Two-string RPC operation returning a bool from isDarkFeatureEnabledReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("isDarkFeatureEnabledReturn")]
        public bool isDarkFeatureEnabled(string in0, string in1) {
            // Synchronous call; a fault is thrown to the caller.
            object[] results = this.Invoke("isDarkFeatureEnabled", new object[] {
                        in0,
                        in1});
            // A null reply would throw on unboxing.
            return ((bool)(results[0]));
        }
        
        public void isDarkFeatureEnabledAsync(string in0, string in1) {
            this.isDarkFeatureEnabledAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Asynchronous form; the bool arrives through isDarkFeatureEnabledCompleted.
        /// </summary>
        public void isDarkFeatureEnabledAsync(string in0, string in1, object userState) {
            if ((this.isDarkFeatureEnabledOperationCompleted == null)) {
                this.isDarkFeatureEnabledOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisDarkFeatureEnabledOperationCompleted);
            }
            // Starts the call with the cached callback.
            this.InvokeAsync("isDarkFeatureEnabled", new object[] {
                        in0,
                        in1}, this.isDarkFeatureEnabledOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for isDarkFeatureEnabledAsync.
        /// </summary>
        private void OnisDarkFeatureEnabledOperationCompleted(object arg) {
            if ((this.isDarkFeatureEnabledCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.isDarkFeatureEnabledCompleted(this, new isDarkFeatureEnabledCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Two-string operation returning a bool from hasGroupReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("hasGroupReturn")]
        public bool hasGroup(string in0, string in1) {
            // Blocks until the reply is deserialized.
            object[] results = this.Invoke("hasGroup", new object[] {
                        in0,
                        in1});
            // Unboxes the bool reply.
            return ((bool)(results[0]));
        }
        
        public void hasGroupAsync(string in0, string in1) {
            this.hasGroupAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Asynchronous hasGroup with caller-supplied state.
        /// </summary>
        public void hasGroupAsync(string in0, string in1, object userState) {
            if ((this.hasGroupOperationCompleted == null)) {
                this.hasGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhasGroupOperationCompleted);
            }
            this.InvokeAsync("hasGroup", new object[] {
                        in0,
                        in1}, this.hasGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for hasGroupAsync.
        /// </summary>
        private void OnhasGroupOperationCompleted(object arg) {
            if ((this.hasGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hasGroupCompleted(this, new hasGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Three-string exportSpace, sent under the plain operation name; its reply is a string
        /// from exportSpaceReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("exportSpaceReturn")]
        public string exportSpace(string in0, string in1, string in2) {
            // Uses the three-argument message, not exportSpace1.
            object[] results = this.Invoke("exportSpace", new object[] {
                        in0,
                        in1,
                        in2});
            // Casts the reply to string.
            return ((string)(results[0]));
        }
        
        public void exportSpaceAsync(string in0, string in1, string in2) {
            this.exportSpaceAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Asynchronous three-argument export; the result is raised through exportSpaceCompleted.
        /// </summary>
        public void exportSpaceAsync(string in0, string in1, string in2, object userState) {
            if ((this.exportSpaceOperationCompleted == null)) {
                this.exportSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnexportSpaceOperationCompleted);
            }
            this.InvokeAsync("exportSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.exportSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for the three-argument exportSpaceAsync.
        /// </summary>
        private void OnexportSpaceOperationCompleted(object arg) {
            if ((this.exportSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.exportSpaceCompleted(this, new exportSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Overload of exportSpace with an extra bool; MessageName exportSpace1 separates it from
        /// the three-argument message, while the reply element keeps the name exportSpaceReturn.
        /// </summary>
        [System.Web.Services.WebMethodAttribute(MessageName="exportSpace1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("exportSpaceReturn")]
        public string exportSpace(string in0, string in1, string in2, bool in3) {
            // The message name exportSpace1 is required here so that four arguments are matched
            // against the four-parameter metadata.
            object[] results = this.Invoke("exportSpace1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Asynchronous members carry the 1 suffix, so their completion goes to
        /// exportSpace1Completed.
        /// </summary>
        public void exportSpace1Async(string in0, string in1, string in2, bool in3) {
            this.exportSpace1Async(in0, in1, in2, in3, null);
        }
        
        public void exportSpace1Async(string in0, string in1, string in2, bool in3, object userState) {
            if ((this.exportSpace1OperationCompleted == null)) {
                this.exportSpace1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnexportSpace1OperationCompleted);
            }
            // Four arguments, including the bool, in declared order.
            this.InvokeAsync("exportSpace1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.exportSpace1OperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for exportSpace1Async.
        /// </summary>
        private void OnexportSpace1OperationCompleted(object arg) {
            if ((this.exportSpace1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.exportSpace1Completed(this, new exportSpace1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Three-string operation returning a bool from removeUserFromGroupReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeUserFromGroupReturn")]
        public bool removeUserFromGroup(string in0, string in1, string in2) {
            // Synchronous round trip with positional arguments.
            object[] results = this.Invoke("removeUserFromGroup", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the bool reply.
            return ((bool)(results[0]));
        }
        
        public void removeUserFromGroupAsync(string in0, string in1, string in2) {
            this.removeUserFromGroupAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Asynchronous form of removeUserFromGroup.
        /// </summary>
        public void removeUserFromGroupAsync(string in0, string in1, string in2, object userState) {
            if ((this.removeUserFromGroupOperationCompleted == null)) {
                this.removeUserFromGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveUserFromGroupOperationCompleted);
            }
            this.InvokeAsync("removeUserFromGroup", new object[] {
                        in0,
                        in1,
                        in2}, this.removeUserFromGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for removeUserFromGroupAsync.
        /// </summary>
        private void OnremoveUserFromGroupOperationCompleted(object arg) {
            if ((this.removeUserFromGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeUserFromGroupCompleted(this, new removeUserFromGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Two-string operation returning a string array from getUserGroupsReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserGroupsReturn")]
        public string[] getUserGroups(string in0, string in1) {
            // Blocks for the reply.
            object[] results = this.Invoke("getUserGroups", new object[] {
                        in0,
                        in1});
            // The cast passes a null array through unchanged.
            return ((string[])(results[0]));
        }
        
        public void getUserGroupsAsync(string in0, string in1) {
            this.getUserGroupsAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Asynchronous getUserGroups; the array is delivered through getUserGroupsCompleted.
        /// </summary>
        public void getUserGroupsAsync(string in0, string in1, object userState) {
            if ((this.getUserGroupsOperationCompleted == null)) {
                this.getUserGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserGroupsOperationCompleted);
            }
            this.InvokeAsync("getUserGroups", new object[] {
                        in0,
                        in1}, this.getUserGroupsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for getUserGroupsAsync.
        /// </summary>
        private void OngetUserGroupsOperationCompleted(object arg) {
            if ((this.getUserGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserGroupsCompleted(this, new getUserGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Sends a RemoteSpace object as the second accessor, serialized with SOAP encoding, and
        /// reads a RemoteSpace back from addSpaceReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addSpaceReturn")]
        public RemoteSpace addSpace(string in0, RemoteSpace in1) {
            // The RemoteSpace argument is written into the request XML; the server's reply is
            // deserialized separately.
            object[] results = this.Invoke("addSpace", new object[] {
                        in0,
                        in1});
            // The returned RemoteSpace is a new object built from the response, not the in1
            // instance that was sent.
            return ((RemoteSpace)(results[0]));
        }
        
        public void addSpaceAsync(string in0, RemoteSpace in1) {
            this.addSpaceAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Asynchronous addSpace; the built RemoteSpace arrives through addSpaceCompleted.
        /// </summary>
        public void addSpaceAsync(string in0, RemoteSpace in1, object userState) {
            if ((this.addSpaceOperationCompleted == null)) {
                this.addSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddSpaceOperationCompleted);
            }
            this.InvokeAsync("addSpace", new object[] {
                        in0,
                        in1}, this.addSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for addSpaceAsync.
        /// </summary>
        private void OnaddSpaceOperationCompleted(object arg) {
            if ((this.addSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addSpaceCompleted(this, new addSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Two-string operation returning a bool from hasUserReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("hasUserReturn")]
        public bool hasUser(string in0, string in1) {
            // Synchronous call with two positional arguments.
            object[] results = this.Invoke("hasUser", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }
        
        public void hasUserAsync(string in0, string in1) {
            this.hasUserAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Asynchronous form of hasUser.
        /// </summary>
        public void hasUserAsync(string in0, string in1, object userState) {
            if ((this.hasUserOperationCompleted == null)) {
                this.hasUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhasUserOperationCompleted);
            }
            this.InvokeAsync("hasUser", new object[] {
                        in0,
                        in1}, this.hasUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for hasUserAsync.
        /// </summary>
        private void OnhasUserOperationCompleted(object arg) {
            if ((this.hasUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hasUserCompleted(this, new hasUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Sends a RemoteUser object as in1 and reads a bool from editUserReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("editUserReturn")]
        public bool editUser(string in0, RemoteUser in1) {
            // The RemoteUser is serialized into the request along with in0.
            object[] results = this.Invoke("editUser", new object[] {
                        in0,
                        in1});
            // Unboxes the bool reply.
            return ((bool)(results[0]));
        }
        
        public void editUserAsync(string in0, RemoteUser in1) {
            this.editUserAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Asynchronous editUser with caller state.
        /// </summary>
        public void editUserAsync(string in0, RemoteUser in1, object userState) {
            if ((this.editUserOperationCompleted == null)) {
                this.editUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OneditUserOperationCompleted);
            }
            this.InvokeAsync("editUser", new object[] {
                        in0,
                        in1}, this.editUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for editUserAsync.
        /// </summary>
        private void OneditUserOperationCompleted(object arg) {
            if ((this.editUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.editUserCompleted(this, new editUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Two-string operation returning a bool from isActiveUserReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("isActiveUserReturn")]
        public bool isActiveUser(string in0, string in1) {
            // Blocks until the reply is read.
            object[] results = this.Invoke("isActiveUser", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }
        
        public void isActiveUserAsync(string in0, string in1) {
            this.isActiveUserAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Asynchronous form of isActiveUser.
        /// </summary>
        public void isActiveUserAsync(string in0, string in1, object userState) {
            if ((this.isActiveUserOperationCompleted == null)) {
                this.isActiveUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisActiveUserOperationCompleted);
            }
            this.InvokeAsync("isActiveUser", new object[] {
                        in0,
                        in1}, this.isActiveUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for isActiveUserAsync.
        /// </summary>
        private void OnisActiveUserOperationCompleted(object arg) {
            if ((this.isActiveUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.isActiveUserCompleted(this, new isActiveUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Takes a string and a bool and returns a string array from getActiveUsersReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getActiveUsersReturn")]
        public string[] getActiveUsers(string in0, bool in1) {
            // The bool is boxed into the argument array and serialized as the in1 accessor.
            object[] results = this.Invoke("getActiveUsers", new object[] {
                        in0,
                        in1});
            // The cast passes a null array through.
            return ((string[])(results[0]));
        }
        
        public void getActiveUsersAsync(string in0, bool in1) {
            this.getActiveUsersAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Asynchronous getActiveUsers; the array arrives through getActiveUsersCompleted.
        /// </summary>
        public void getActiveUsersAsync(string in0, bool in1, object userState) {
            if ((this.getActiveUsersOperationCompleted == null)) {
                this.getActiveUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetActiveUsersOperationCompleted);
            }
            this.InvokeAsync("getActiveUsers", new object[] {
                        in0,
                        in1}, this.getActiveUsersOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for getActiveUsersAsync.
        /// </summary>
        private void OngetActiveUsersOperationCompleted(object arg) {
            if ((this.getActiveUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getActiveUsersCompleted(this, new getActiveUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Three-string operation returning a bool from changeMyPasswordReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("changeMyPasswordReturn")]
        public bool changeMyPassword(string in0, string in1, string in2) {
            // The three strings are sent in declared order as in0, in1, in2.
            object[] results = this.Invoke("changeMyPassword", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the bool reply.
            return ((bool)(results[0]));
        }
        
        public void changeMyPasswordAsync(string in0, string in1, string in2) {
            this.changeMyPasswordAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Asynchronous form of changeMyPassword.
        /// </summary>
        public void changeMyPasswordAsync(string in0, string in1, string in2, object userState) {
            if ((this.changeMyPasswordOperationCompleted == null)) {
                this.changeMyPasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnchangeMyPasswordOperationCompleted);
            }
            this.InvokeAsync("changeMyPassword", new object[] {
                        in0,
                        in1,
                        in2}, this.changeMyPasswordOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for changeMyPasswordAsync.
        /// </summary>
        private void OnchangeMyPasswordOperationCompleted(object arg) {
            if ((this.changeMyPasswordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.changeMyPasswordCompleted(this, new changeMyPasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Three-string operation returning a bool from changeUserPasswordReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("changeUserPasswordReturn")]
        public bool changeUserPassword(string in0, string in1, string in2) {
            // Synchronous round trip; a fault is thrown as SoapException.
            object[] results = this.Invoke("changeUserPassword", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void changeUserPasswordAsync(string in0, string in1, string in2) {
            this.changeUserPasswordAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Asynchronous form of changeUserPassword.
        /// </summary>
        public void changeUserPasswordAsync(string in0, string in1, string in2, object userState) {
            if ((this.changeUserPasswordOperationCompleted == null)) {
                this.changeUserPasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnchangeUserPasswordOperationCompleted);
            }
            this.InvokeAsync("changeUserPassword", new object[] {
                        in0,
                        in1,
                        in2}, this.changeUserPasswordOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for changeUserPasswordAsync.
        /// </summary>
        private void OnchangeUserPasswordOperationCompleted(object arg) {
            if ((this.changeUserPasswordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.changeUserPasswordCompleted(this, new changeUserPasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a RemoteUserInformation object as in1 and reads a bool from
        /// setUserInformationReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setUserInformationReturn")]
        public bool setUserInformation(string in0, RemoteUserInformation in1) {
            // The object argument is serialized into the request after in0.
            object[] results = this.Invoke("setUserInformation", new object[] {
                        in0,
                        in1});
            // A null reply would throw on unboxing.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Forwards with a null userState to the overload that takes caller state.
        /// </summary>
        public void setUserInformationAsync(string in0, RemoteUserInformation in1) {
            this.setUserInformationAsync(in0, in1, null);
        }
    }
}
