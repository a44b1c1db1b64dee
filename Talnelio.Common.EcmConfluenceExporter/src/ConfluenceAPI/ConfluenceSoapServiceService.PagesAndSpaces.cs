/*
 * Exposes remote SOAP operations on spaces, pages, labels, users and permissions as proxy methods,
 * each with a blocking form and an event-based asynchronous form. A blocking call hands its
 * arguments, in order, to the base class's Invoke under an operation name, then casts element 0 of
 * the decoded response to the declared return type. An asynchronous call lazily stores one
 * SendOrPostCallback per operation in a field and passes it to InvokeAsync. When the response
 * arrives, that callback wraps the outcome in operation-specific event args and raises the
 * matching Completed event, if any handler is attached.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPI {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Starts the label-filtered space query without blocking: the method returns at once and
        /// the outcome arrives later through the completion callback. userState travels with the
        /// request and comes back unchanged in the event args, so a subscriber can tell concurrent
        /// calls apart, and CancelAsync can target this call.
        /// </summary>
        public void getSpacesContainingContentWithLabelAsync(string in0, string in1, object userState) {
            // The delegate field is null only until the first asynchronous call of this operation
            // on this instance; after that, the same delegate is reused instead of allocating one
            // per call.
            if ((this.getSpacesContainingContentWithLabelOperationCompleted == null)) {
                this.getSpacesContainingContentWithLabelOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpacesContainingContentWithLabelOperationCompleted);
            }
            // The operation string must match the name the base class holds metadata for. The
            // object array is matched to parameters by position, so in0 must precede in1.
            this.InvokeAsync("getSpacesContainingContentWithLabel", new object[] {
                        in0,
                        in1}, this.getSpacesContainingContentWithLabelOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when InvokeAsync finishes; the base class supplies the outcome as an
        /// InvokeCompletedEventArgs boxed in arg.
        /// </summary>
        private void OngetSpacesContainingContentWithLabelOperationCompleted(object arg) {
            // With no handler attached, the response, including any error, is dropped without
            // notice. The event is read only at this moment, so a handler attached after the call
            // started but before completion still receives the result.
            if ((this.getSpacesContainingContentWithLabelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A server fault or transport failure reaches the subscriber through Error here,
                // instead of being thrown from the Async method that started the call.
                this.getSpacesContainingContentWithLabelCompleted(this, new getSpacesContainingContentWithLabelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The empty first argument sends an empty SOAPAction header. RPC style puts the parameters
        /// in the request as encoded parts, in order. The return attribute names the response
        /// element whose content becomes results[0].
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpacesWithLabelReturn")]
        public RemoteSpace[] getSpacesWithLabel(string in0, string in1) {
            // Invoke blocks until the response is parsed. A SOAP fault from the server is thrown
            // as a SoapException, so no array is returned in that case.
            object[] results = this.Invoke("getSpacesWithLabel", new object[] {
                        in0,
                        in1});
            // The single return value sits at index 0. If the response carries no value, the cast
            // yields null, so callers must not assume an empty array.
            return ((RemoteSpace[])(results[0]));
        }
        
        /// <summary>
        /// Passes a null userState, so this completion carries no token to tell it apart from other
        /// pending calls.
        /// </summary>
        public void getSpacesWithLabelAsync(string in0, string in1) {
            this.getSpacesWithLabelAsync(in0, in1, null);
        }
        
        public void getSpacesWithLabelAsync(string in0, string in1, object userState) {
            // Lazily creates the completion delegate, using the same once-per-instance pattern as
            // every other operation in this class.
            if ((this.getSpacesWithLabelOperationCompleted == null)) {
                this.getSpacesWithLabelOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpacesWithLabelOperationCompleted);
            }
            // Returns immediately. The base class raises the completion through the
            // synchronization context captured at call time, so in a UI application the Completed
            // event runs on the calling UI thread.
            this.InvokeAsync("getSpacesWithLabel", new object[] {
                        in0,
                        in1}, this.getSpacesWithLabelOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the label-filtered space result only when getSpacesWithLabelCompleted has at
        /// least one subscriber.
        /// </summary>
        private void OngetSpacesWithLabelOperationCompleted(object arg) {
            if ((this.getSpacesWithLabelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are copied as-is into the typed args
                // object that subscribers read.
                this.getSpacesWithLabelCompleted(this, new getSpacesWithLabelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// All five string arguments are sent positionally as in0 through in4. Swapping two of them
        /// still compiles because they share a type, but it changes what the server receives.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelsByDetailReturn")]
        public RemoteLabel[] getLabelsByDetail(string in0, string in1, string in2, string in3, string in4) {
            // The array order here is the wire order and must follow the method signature exactly.
            object[] results = this.Invoke("getLabelsByDetail", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            // Casts the decoded response to an array of RemoteLabel. A null response value gives a
            // null array, not an empty one.
            return ((RemoteLabel[])(results[0]));
        }
        
        public void getLabelsByDetailAsync(string in0, string in1, string in2, string in3, string in4) {
            this.getLabelsByDetailAsync(in0, in1, in2, in3, in4, null);
        }
        
        /// <summary>
        /// Lazily creates the delegate and forwards all five strings plus userState unchanged to
        /// the base class.
        /// </summary>
        public void getLabelsByDetailAsync(string in0, string in1, string in2, string in3, string in4, object userState) {
            if ((this.getLabelsByDetailOperationCompleted == null)) {
                this.getLabelsByDetailOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelsByDetailOperationCompleted);
            }
            this.InvokeAsync("getLabelsByDetail", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.getLabelsByDetailOperationCompleted, userState);
        }
        
        /// <summary>
        /// Wraps the label lookup outcome and raises getLabelsByDetailCompleted, or does nothing
        /// when it has no subscriber.
        /// </summary>
        private void OngetLabelsByDetailOperationCompleted(object arg) {
            if ((this.getLabelsByDetailCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getLabelsByDetailCompleted(this, new getLabelsByDetailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Mixes string and long parameters. The long is boxed into the object array and encoded as
        /// a 64-bit integer to match the declared type.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("movePageToTopLevelReturn")]
        public bool movePageToTopLevel(string in0, long in1, string in2) {
            object[] results = this.Invoke("movePageToTopLevel", new object[] {
                        in0,
                        in1,
                        in2});
            // The (bool) cast unboxes results[0]. If the response holds no value, unboxing null
            // throws NullReferenceException rather than returning false.
            return ((bool)(results[0]));
        }
        
        public void movePageToTopLevelAsync(string in0, long in1, string in2) {
            this.movePageToTopLevelAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Same lazy-delegate setup. The long argument is boxed when placed in the array, just as
        /// in the blocking form.
        /// </summary>
        public void movePageToTopLevelAsync(string in0, long in1, string in2, object userState) {
            if ((this.movePageToTopLevelOperationCompleted == null)) {
                this.movePageToTopLevelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmovePageToTopLevelOperationCompleted);
            }
            this.InvokeAsync("movePageToTopLevel", new object[] {
                        in0,
                        in1,
                        in2}, this.movePageToTopLevelOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises movePageToTopLevelCompleted with the wrapped outcome. The boolean reaches
        /// subscribers through the typed args, not through this method.
        /// </summary>
        private void OnmovePageToTopLevelOperationCompleted(object arg) {
            if ((this.movePageToTopLevelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.movePageToTopLevelCompleted(this, new movePageToTopLevelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes two adjacent long arguments, in1 and in2. Exchanging them compiles but sends
        /// different values, because only their position identifies them on the wire.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("movePageReturn")]
        public bool movePage(string in0, long in1, long in2, string in3) {
            object[] results = this.Invoke("movePage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Unboxes the boolean result; the same null-unboxing rule as in the other boolean
            // operations applies.
            return ((bool)(results[0]));
        }
        
        public void movePageAsync(string in0, long in1, long in2, string in3) {
            this.movePageAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Starts the move asynchronously with both long arguments in the same order as the
        /// blocking form.
        /// </summary>
        public void movePageAsync(string in0, long in1, long in2, string in3, object userState) {
            if ((this.movePageOperationCompleted == null)) {
                this.movePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmovePageOperationCompleted);
            }
            this.InvokeAsync("movePage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.movePageOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the move outcome to movePageCompleted subscribers, if any.
        /// </summary>
        private void OnmovePageOperationCompleted(object arg) {
            if ((this.movePageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.movePageCompleted(this, new movePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// This five-argument overload, ending in a Map, keeps the plain operation name
        /// renderContent. The four-argument overload below is sent as renderContent1.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("renderContentReturn")]
        public string renderContent(string in0, string in1, long in2, string in3, Map in4) {
            // The Map argument is serialized as an encoded complex type alongside the four simple
            // parameters.
            object[] results = this.Invoke("renderContent", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            // Casts the returned value to string; a response with no value yields null.
            return ((string)(results[0]));
        }
        
        public void renderContentAsync(string in0, string in1, long in2, string in3, Map in4) {
            this.renderContentAsync(in0, in1, in2, in3, in4, null);
        }
        
        /// <summary>
        /// Async form of the five-argument overload, named renderContentAsync because it owns the
        /// plain message name.
        /// </summary>
        public void renderContentAsync(string in0, string in1, long in2, string in3, Map in4, object userState) {
            if ((this.renderContentOperationCompleted == null)) {
                this.renderContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrenderContentOperationCompleted);
            }
            this.InvokeAsync("renderContent", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.renderContentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises renderContentCompleted for the five-argument overload only; the four-argument
        /// overload has its own event.
        /// </summary>
        private void OnrenderContentOperationCompleted(object arg) {
            if ((this.renderContentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.renderContentCompleted(this, new renderContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// MessageName renderContent1 lets this overload coexist with the five-argument one in the
        /// proxy's method table. The Invoke call below must use that same string, not
        /// renderContent, or the lookup fails.
        /// </summary>
        [System.Web.Services.WebMethodAttribute(MessageName="renderContent1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("renderContentReturn")]
        public string renderContent(string in0, string in1, long in2, string in3) {
            // Sends renderContent1, so the base class resolves the metadata of this four-argument
            // overload rather than the Map overload.
            object[] results = this.Invoke("renderContent1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Naming the async pair after the message name avoids a clash. A four-argument call with a
        /// trailing userState would otherwise have the same shape as the Map overload, and a null
        /// last argument would bind to the Map version.
        /// </summary>
        public void renderContent1Async(string in0, string in1, long in2, string in3) {
            this.renderContent1Async(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Uses its own delegate field and callback, so completions of the two renderContent
        /// overloads never mix.
        /// </summary>
        public void renderContent1Async(string in0, string in1, long in2, string in3, object userState) {
            if ((this.renderContent1OperationCompleted == null)) {
                this.renderContent1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnrenderContent1OperationCompleted);
            }
            this.InvokeAsync("renderContent1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.renderContent1OperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises renderContent1Completed with the four-argument overload's outcome.
        /// </summary>
        private void OnrenderContent1OperationCompleted(object arg) {
            if ((this.renderContent1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.renderContent1Completed(this, new renderContent1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Three string arguments and a string result. The bool-taking overload below is sent as
        /// exportSpace1.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("exportSpaceReturn")]
        public string exportSpace(string in0, string in1, string in2) {
            // Blocks until the server finishes the export and replies, which can take as long as
            // the export itself.
            object[] results = this.Invoke("exportSpace", new object[] {
                        in0,
                        in1,
                        in2});
            // Returns element 0 as string; an absent value gives null.
            return ((string)(results[0]));
        }
        
        public void exportSpaceAsync(string in0, string in1, string in2) {
            this.exportSpaceAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Starts the three-argument export without blocking, with its own delegate field separate
        /// from the exportSpace1 pair.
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
        /// Raises exportSpaceCompleted for the three-argument export.
        /// </summary>
        private void OnexportSpaceOperationCompleted(object arg) {
            if ((this.exportSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.exportSpaceCompleted(this, new exportSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// MessageName exportSpace1 separates this bool-taking overload from the three-argument
        /// one. Its return element keeps the shared name exportSpaceReturn.
        /// </summary>
        [System.Web.Services.WebMethodAttribute(MessageName="exportSpace1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("exportSpaceReturn")]
        public string exportSpace(string in0, string in1, string in2, bool in3) {
            // Passes the extra bool as the fourth positional part, under the message name
            // exportSpace1.
            object[] results = this.Invoke("exportSpace1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((string)(results[0]));
        }
        
        public void exportSpace1Async(string in0, string in1, string in2, bool in3) {
            this.exportSpace1Async(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Async form under the exportSpace1 name, keeping its delegate apart from the plain
        /// exportSpace pair.
        /// </summary>
        public void exportSpace1Async(string in0, string in1, string in2, bool in3, object userState) {
            if ((this.exportSpace1OperationCompleted == null)) {
                this.exportSpace1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnexportSpace1OperationCompleted);
            }
            this.InvokeAsync("exportSpace1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.exportSpace1OperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises exportSpace1Completed with the outcome of the bool-taking export.
        /// </summary>
        private void OnexportSpace1OperationCompleted(object arg) {
            if ((this.exportSpace1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.exportSpace1Completed(this, new exportSpace1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Two strings in, one boolean out, decoded from the hasUserReturn element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("hasUserReturn")]
        public bool hasUser(string in0, string in1) {
            object[] results = this.Invoke("hasUser", new object[] {
                        in0,
                        in1});
            // Unboxing a missing value throws here, so a false result always comes from an
            // explicit false in the response.
            return ((bool)(results[0]));
        }
        
        public void hasUserAsync(string in0, string in1) {
            this.hasUserAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Same lazy-delegate and userState handling as the other asynchronous operations.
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
        /// Raises hasUserCompleted when at least one handler is attached.
        /// </summary>
        private void OnhasUserOperationCompleted(object arg) {
            if ((this.hasUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hasUserCompleted(this, new hasUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns an array of strings decoded from getUserGroupsReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserGroupsReturn")]
        public string[] getUserGroups(string in0, string in1) {
            object[] results = this.Invoke("getUserGroups", new object[] {
                        in0,
                        in1});
            // A null value in the response becomes a null array rather than an empty one.
            return ((string[])(results[0]));
        }
        
        public void getUserGroupsAsync(string in0, string in1) {
            this.getUserGroupsAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Starts the group lookup asynchronously with both strings in signature order.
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
        /// Forwards the group lookup outcome to getUserGroupsCompleted subscribers.
        /// </summary>
        private void OngetUserGroupsOperationCompleted(object arg) {
            if ((this.getUserGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserGroupsCompleted(this, new getUserGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes a string and a long and returns an array of RemotePageHistory.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPageHistoryReturn")]
        public RemotePageHistory[] getPageHistory(string in0, long in1) {
            object[] results = this.Invoke("getPageHistory", new object[] {
                        in0,
                        in1});
            // The cast fails with InvalidCastException if the deserializer produced any other type
            // for element 0.
            return ((RemotePageHistory[])(results[0]));
        }
        
        public void getPageHistoryAsync(string in0, long in1) {
            this.getPageHistoryAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Async form; the long is boxed into the argument array as in the blocking call.
        /// </summary>
        public void getPageHistoryAsync(string in0, long in1, object userState) {
            if ((this.getPageHistoryOperationCompleted == null)) {
                this.getPageHistoryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPageHistoryOperationCompleted);
            }
            this.InvokeAsync("getPageHistory", new object[] {
                        in0,
                        in1}, this.getPageHistoryOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises getPageHistoryCompleted with the wrapped history outcome.
        /// </summary>
        private void OngetPageHistoryOperationCompleted(object arg) {
            if ((this.getPageHistoryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPageHistoryCompleted(this, new getPageHistoryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns a boolean decoded from removePageReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removePageReturn")]
        public bool removePage(string in0, long in1) {
            object[] results = this.Invoke("removePage", new object[] {
                        in0,
                        in1});
            // Unboxes the boolean; a missing value throws NullReferenceException.
            return ((bool)(results[0]));
        }
        
        public void removePageAsync(string in0, long in1) {
            this.removePageAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Starts the removal asynchronously. Any server fault arrives later through Error instead
        /// of being thrown here.
        /// </summary>
        public void removePageAsync(string in0, long in1, object userState) {
            if ((this.removePageOperationCompleted == null)) {
                this.removePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremovePageOperationCompleted);
            }
            this.InvokeAsync("removePage", new object[] {
                        in0,
                        in1}, this.removePageOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises removePageCompleted, or drops the outcome when nothing is subscribed.
        /// </summary>
        private void OnremovePageOperationCompleted(object arg) {
            if ((this.removePageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removePageCompleted(this, new removePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The RemotePage argument is serialized as an encoded complex type.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("storePageReturn")]
        public RemotePage storePage(string in0, RemotePage in1) {
            object[] results = this.Invoke("storePage", new object[] {
                        in0,
                        in1});
            // The returned RemotePage is a new object built from the response, not the instance
            // passed in. Values the server fills in appear only on the returned object.
            return ((RemotePage)(results[0]));
        }
        
        public void storePageAsync(string in0, RemotePage in1) {
            this.storePageAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Async form of storePage; the page object goes into the argument array by reference and
        /// is serialized when the request is sent.
        /// </summary>
        public void storePageAsync(string in0, RemotePage in1, object userState) {
            if ((this.storePageOperationCompleted == null)) {
                this.storePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstorePageOperationCompleted);
            }
            this.InvokeAsync("storePage", new object[] {
                        in0,
                        in1}, this.storePageOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises storePageCompleted with the wrapped result page.
        /// </summary>
        private void OnstorePageOperationCompleted(object arg) {
            if ((this.storePageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.storePageCompleted(this, new storePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends the page together with a RemotePageUpdateOptions object as the third positional
        /// part.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("updatePageReturn")]
        public RemotePage updatePage(string in0, RemotePage in1, RemotePageUpdateOptions in2) {
            object[] results = this.Invoke("updatePage", new object[] {
                        in0,
                        in1,
                        in2});
            // As with storePage, the result is a fresh deserialized RemotePage, separate from in1.
            return ((RemotePage)(results[0]));
        }
        
        public void updatePageAsync(string in0, RemotePage in1, RemotePageUpdateOptions in2) {
            this.updatePageAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Async form; both complex arguments are serialized when the request is sent.
        /// </summary>
        public void updatePageAsync(string in0, RemotePage in1, RemotePageUpdateOptions in2, object userState) {
            if ((this.updatePageOperationCompleted == null)) {
                this.updatePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdatePageOperationCompleted);
            }
            this.InvokeAsync("updatePage", new object[] {
                        in0,
                        in1,
                        in2}, this.updatePageOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises updatePageCompleted with the wrapped outcome.
        /// </summary>
        private void OnupdatePageOperationCompleted(object arg) {
            if ((this.updatePageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updatePageCompleted(this, new updatePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns an array of RemoteSpaceSummary decoded from getSpacesInGroupReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpacesInGroupReturn")]
        public RemoteSpaceSummary[] getSpacesInGroup(string in0, string in1) {
            object[] results = this.Invoke("getSpacesInGroup", new object[] {
                        in0,
                        in1});
            return ((RemoteSpaceSummary[])(results[0]));
        }
        
        public void getSpacesInGroupAsync(string in0, string in1) {
            this.getSpacesInGroupAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Starts the group space lookup asynchronously with both strings in signature order.
        /// </summary>
        public void getSpacesInGroupAsync(string in0, string in1, object userState) {
            if ((this.getSpacesInGroupOperationCompleted == null)) {
                this.getSpacesInGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpacesInGroupOperationCompleted);
            }
            this.InvokeAsync("getSpacesInGroup", new object[] {
                        in0,
                        in1}, this.getSpacesInGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises getSpacesInGroupCompleted when subscribed.
        /// </summary>
        private void OngetSpacesInGroupOperationCompleted(object arg) {
            if ((this.getSpacesInGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSpacesInGroupCompleted(this, new getSpacesInGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Serializes the RemoteSpace argument and returns the space decoded from the response as a
        /// new object.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("storeSpaceReturn")]
        public RemoteSpace storeSpace(string in0, RemoteSpace in1) {
            object[] results = this.Invoke("storeSpace", new object[] {
                        in0,
                        in1});
            return ((RemoteSpace)(results[0]));
        }
        
        public void storeSpaceAsync(string in0, RemoteSpace in1) {
            this.storeSpaceAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Async form of storeSpace with its own delegate field.
        /// </summary>
        public void storeSpaceAsync(string in0, RemoteSpace in1, object userState) {
            if ((this.storeSpaceOperationCompleted == null)) {
                this.storeSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstoreSpaceOperationCompleted);
            }
            this.InvokeAsync("storeSpace", new object[] {
                        in0,
                        in1}, this.storeSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises storeSpaceCompleted with the wrapped result.
        /// </summary>
        private void OnstoreSpaceOperationCompleted(object arg) {
            if ((this.storeSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.storeSpaceCompleted(this, new storeSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a RemoteSpaceGroup and returns a new RemoteSpaceGroup decoded from the reply.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addSpaceGroupReturn")]
        public RemoteSpaceGroup addSpaceGroup(string in0, RemoteSpaceGroup in1) {
            object[] results = this.Invoke("addSpaceGroup", new object[] {
                        in0,
                        in1});
            return ((RemoteSpaceGroup)(results[0]));
        }
        
        public void addSpaceGroupAsync(string in0, RemoteSpaceGroup in1) {
            this.addSpaceGroupAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Async form of addSpaceGroup; the lazy delegate is created on the first call only.
        /// </summary>
        public void addSpaceGroupAsync(string in0, RemoteSpaceGroup in1, object userState) {
            if ((this.addSpaceGroupOperationCompleted == null)) {
                this.addSpaceGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddSpaceGroupOperationCompleted);
            }
            this.InvokeAsync("addSpaceGroup", new object[] {
                        in0,
                        in1}, this.addSpaceGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises addSpaceGroupCompleted when subscribed.
        /// </summary>
        private void OnaddSpaceGroupOperationCompleted(object arg) {
            if ((this.addSpaceGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addSpaceGroupCompleted(this, new addSpaceGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The RemoteSpace sits between two strings, so the argument array order is string, space,
        /// string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addPersonalSpaceReturn")]
        public RemoteSpace addPersonalSpace(string in0, RemoteSpace in1, string in2) {
            object[] results = this.Invoke("addPersonalSpace", new object[] {
                        in0,
                        in1,
                        in2});
            return ((RemoteSpace)(results[0]));
        }
        
        public void addPersonalSpaceAsync(string in0, RemoteSpace in1, string in2) {
            this.addPersonalSpaceAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Async form preserving the string, space, string order.
        /// </summary>
        public void addPersonalSpaceAsync(string in0, RemoteSpace in1, string in2, object userState) {
            if ((this.addPersonalSpaceOperationCompleted == null)) {
                this.addPersonalSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddPersonalSpaceOperationCompleted);
            }
            this.InvokeAsync("addPersonalSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.addPersonalSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises addPersonalSpaceCompleted with the wrapped result.
        /// </summary>
        private void OnaddPersonalSpaceOperationCompleted(object arg) {
            if ((this.addPersonalSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addPersonalSpaceCompleted(this, new addPersonalSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Has a single parameter, so the request carries only in0 and the argument array holds one
        /// element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpaceLevelPermissionsReturn")]
        public string[] getSpaceLevelPermissions(string in0) {
            object[] results = this.Invoke("getSpaceLevelPermissions", new object[] {
                        in0});
            return ((string[])(results[0]));
        }
        
        public void getSpaceLevelPermissionsAsync(string in0) {
            this.getSpaceLevelPermissionsAsync(in0, null);
        }
        
        /// <summary>
        /// The userState overload here takes just in0 before the state object.
        /// </summary>
        public void getSpaceLevelPermissionsAsync(string in0, object userState) {
            if ((this.getSpaceLevelPermissionsOperationCompleted == null)) {
                this.getSpaceLevelPermissionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpaceLevelPermissionsOperationCompleted);
            }
            this.InvokeAsync("getSpaceLevelPermissions", new object[] {
                        in0}, this.getSpaceLevelPermissionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises getSpaceLevelPermissionsCompleted with the wrapped array result.
        /// </summary>
        private void OngetSpaceLevelPermissionsOperationCompleted(object arg) {
            if ((this.getSpaceLevelPermissionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSpaceLevelPermissionsCompleted(this, new getSpaceLevelPermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Four string arguments. As with the other same-typed lists, only position tells them
        /// apart, so their order must match the signature.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addPermissionToSpaceReturn")]
        public bool addPermissionToSpace(string in0, string in1, string in2, string in3) {
            object[] results = this.Invoke("addPermissionToSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Unboxes the boolean result; a missing value throws instead of reading as false.
            return ((bool)(results[0]));
        }
        
        public void addPermissionToSpaceAsync(string in0, string in1, string in2, string in3) {
            this.addPermissionToSpaceAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Async form of addPermissionToSpace, forwarding all four strings plus userState.
        /// </summary>
        public void addPermissionToSpaceAsync(string in0, string in1, string in2, string in3, object userState) {
            if ((this.addPermissionToSpaceOperationCompleted == null)) {
                this.addPermissionToSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddPermissionToSpaceOperationCompleted);
            }
            this.InvokeAsync("addPermissionToSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.addPermissionToSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises addPermissionToSpaceCompleted with the outcome, or drops it silently when no
        /// handler is attached.
        /// </summary>
        private void OnaddPermissionToSpaceOperationCompleted(object arg) {
            if ((this.addPermissionToSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addPermissionToSpaceCompleted(this, new addPermissionToSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
