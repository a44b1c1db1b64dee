/*
 * Wraps remote SOAP operations on user data and preferences, site administration and label lookups
 * as methods of a SOAP HTTP client. Each synchronous method passes its arguments, in order, to the
 * base class's Invoke. Invoke serializes them as an RPC-encoded request, sends it, waits, and
 * returns the deserialized reply; the method casts the first element of that reply to its declared
 * return type. Each asynchronous pair hands the same argument array to InvokeAsync with a cached
 * per-operation callback. When the reply arrives, that callback repackages the base class's
 * completion data into operation-specific event arguments and raises the matching Completed event.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2 {
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public void setUserInformationAsync(string in0, RemoteUserInformation in1, object userState) {
            // The callback delegate is built on first use and kept in this field, so later async
            // calls reuse one delegate instead of allocating a new one each time.
            if ((this.setUserInformationOperationCompleted == null)) {
                // The base class calls OnsetUserInformationOperationCompleted once the call ends,
                // whether it succeeded, failed or was cancelled.
                this.setUserInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetUserInformationOperationCompleted);
            }
            // Starts the request and returns without waiting for the reply. The array order sets
            // the parameter order on the wire, so in0 must stay before in1. userState is handed
            // back unchanged in the completion data, and a non-null value is what CancelAsync
            // takes to stop this particular call.
            this.InvokeAsync("setUserInformation", new object[] {
                        in0,
                        in1}, this.setUserInformationOperationCompleted, userState);
        }
        
        /// <summary>
        /// arg is the InvokeCompletedEventArgs produced by InvokeAsync. It carries the reply
        /// values, any exception, the cancelled flag and the caller's userState.
        /// </summary>
        private void OnsetUserInformationOperationCompleted(object arg) {
            // With no subscriber, the outcome is dropped, including any error. A caller must
            // therefore attach to setUserInformationCompleted before starting the call, or it
            // never learns whether the call worked.
            if ((this.setUserInformationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards all four parts unchanged, with this client as sender. A handler can
                // match the reply to its request through UserState, and should look at Error and
                // Cancelled before relying on Results.
                this.setUserInformationCompleted(this, new setUserInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserInformationReturn")]
        public RemoteUserInformation getUserInformation(string in0, string in1) {
            // Blocks the calling thread until the reply arrives. Invoke wraps in0 and in1 in an
            // element in the RequestNamespace, sends them in that order, and throws if the server
            // answers with a SOAP fault or the transport fails, so no value is returned on
            // failure.
            object[] results = this.Invoke("getUserInformation", new object[] {
                        in0,
                        in1});
            // The reply array holds the return value first, followed by any out parameters; since
            // none are declared, element 0 is the getUserInformationReturn element. A null element
            // yields a null reference here.
            return ((RemoteUserInformation)(results[0]));
        }
        
        /// <remarks/>
        public void getUserInformationAsync(string in0, string in1) {
            // Passes a null userState, so this call can't be singled out for cancellation and its
            // handler sees a null UserState.
            this.getUserInformationAsync(in0, in1, null);
        }
        /// <remarks/>
        public void getUserInformationAsync(string in0, string in1, object userState) {
            // Same lazy caching as the other operations: the delegate field stays null until the
            // first async getUserInformation call on this client.
            if ((this.getUserInformationOperationCompleted == null)) {
                this.getUserInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserInformationOperationCompleted);
            }
            // Reuses the argument layout of the blocking getUserInformation, so both paths send an
            // identical request body.
            this.InvokeAsync("getUserInformation", new object[] {
                        in0,
                        in1}, this.getUserInformationOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when getUserInformation finishes asynchronously, on the context that the base class
        /// captured when the call started.
        /// </summary>
        private void OngetUserInformationOperationCompleted(object arg) {
            if ((this.getUserInformationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The event arguments take the raw Results array; the typed result is read from it
                // later, not here.
                this.getUserInformationCompleted(this, new getUserInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setUserPreferenceBooleanReturn")]
        public bool setUserPreferenceBoolean(string in0, string in1, string in2, bool in3) {
            // Four parameters go out in order, and in3 is boxed as a bool inside the object array
            // before serialization.
            object[] results = this.Invoke("setUserPreferenceBoolean", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Unboxes element 0 as a bool. A null element here throws NullReferenceException
            // instead of yielding false, so the reply must carry a boolean value.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void setUserPreferenceBooleanAsync(string in0, string in1, string in2, bool in3) {
            // Delegates to the five-argument overload with a null userState; the request sent is
            // the same.
            this.setUserPreferenceBooleanAsync(in0, in1, in2, in3, null);
        }
        /// <remarks/>
        public void setUserPreferenceBooleanAsync(string in0, string in1, string in2, bool in3, object userState) {
            // The callback field is filled only once; every setUserPreferenceBooleanAsync call
            // after the first reuses it.
            if ((this.setUserPreferenceBooleanOperationCompleted == null)) {
                this.setUserPreferenceBooleanOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetUserPreferenceBooleanOperationCompleted);
            }
            // The argument order matches the blocking setUserPreferenceBoolean exactly, so both
            // paths produce the same message.
            this.InvokeAsync("setUserPreferenceBoolean", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.setUserPreferenceBooleanOperationCompleted, userState);
        }
        
        private void OnsetUserPreferenceBooleanOperationCompleted(object arg) {
            // Only raises setUserPreferenceBooleanCompleted if something is subscribed. The remote
            // boolean result, like any failure, is otherwise lost.
            if ((this.setUserPreferenceBooleanCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the completion data in setUserPreferenceBooleanCompletedEventArgs so the
                // handler receives it with this client as sender.
                this.setUserPreferenceBooleanCompleted(this, new setUserPreferenceBooleanCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserPreferenceBooleanReturn")]
        public bool getUserPreferenceBoolean(string in0, string in1, string in2) {
            // Sends three string parameters and waits. Unlike the setter, there is no value
            // argument, and the answer comes back as the getUserPreferenceBooleanReturn element.
            object[] results = this.Invoke("getUserPreferenceBoolean", new object[] {
                        in0,
                        in1,
                        in2});
            // Element 0 must hold a boxed bool. A missing or null value fails the unbox rather
            // than defaulting to false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void getUserPreferenceBooleanAsync(string in0, string in1, string in2) {
            // Null userState variant; the reply still arrives through
            // getUserPreferenceBooleanCompleted.
            this.getUserPreferenceBooleanAsync(in0, in1, in2, null);
        }
        /// <remarks/>
        public void getUserPreferenceBooleanAsync(string in0, string in1, string in2, object userState) {
            // Lazily creates the completion delegate for this operation and reuses it on later
            // calls.
            if ((this.getUserPreferenceBooleanOperationCompleted == null)) {
                this.getUserPreferenceBooleanOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserPreferenceBooleanOperationCompleted);
            }
            // Queues the three-argument request; the method returns before the server has replied.
            this.InvokeAsync("getUserPreferenceBoolean", new object[] {
                        in0,
                        in1,
                        in2}, this.getUserPreferenceBooleanOperationCompleted, userState);
        }
        
        private void OngetUserPreferenceBooleanOperationCompleted(object arg) {
            // Skips all work when no handler is attached, so the fetched boolean is discarded.
            if ((this.getUserPreferenceBooleanCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The handler gets the raw result array, any exception and the cancelled flag,
                // exactly as the base class reported them.
                this.getUserPreferenceBooleanCompleted(this, new getUserPreferenceBooleanCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setUserPreferenceLongReturn")]
        public bool setUserPreferenceLong(string in0, string in1, string in2, long in3) {
            // in3 is boxed as a long; for example, a call with 5 sends object[] { in0, in1, in2,
            // 5L }. Serialization takes the declared long type from the method signature.
            object[] results = this.Invoke("setUserPreferenceLong", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // The setter's reply is a boolean, not the stored long, and it is unboxed the same way
            // as the other boolean replies.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void setUserPreferenceLongAsync(string in0, string in1, string in2, long in3) {
            // Forwards to the overload that takes userState, passing null.
            this.setUserPreferenceLongAsync(in0, in1, in2, in3, null);
        }
        /// <remarks/>
        public void setUserPreferenceLongAsync(string in0, string in1, string in2, long in3, object userState) {
            // Caches the callback on the first asynchronous setUserPreferenceLong call and keeps
            // it for the life of this client.
            if ((this.setUserPreferenceLongOperationCompleted == null)) {
                this.setUserPreferenceLongOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetUserPreferenceLongOperationCompleted);
            }
            // Keeps in0 through in3 in the same positions as the blocking setter.
            this.InvokeAsync("setUserPreferenceLong", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.setUserPreferenceLongOperationCompleted, userState);
        }
        
        private void OnsetUserPreferenceLongOperationCompleted(object arg) {
            // Without a setUserPreferenceLongCompleted subscriber, the completion is dropped
            // silently.
            if ((this.setUserPreferenceLongCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds setUserPreferenceLongCompletedEventArgs from the four completion values
                // and raises the event.
                this.setUserPreferenceLongCompleted(this, new setUserPreferenceLongCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserPreferenceLongReturn")]
        public long getUserPreferenceLong(string in0, string in1, string in2) {
            // Reads a long-valued preference. The request shape matches getUserPreferenceBoolean;
            // only the operation name and the reply type differ.
            object[] results = this.Invoke("getUserPreferenceLong", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxing requires a boxed long exactly. A reply deserialized as any other numeric
            // type would throw InvalidCastException, and a null element would throw
            // NullReferenceException.
            return ((long)(results[0]));
        }
        
        /// <remarks/>
        public void getUserPreferenceLongAsync(string in0, string in1, string in2) {
            // Null userState shortcut to the full async overload.
            this.getUserPreferenceLongAsync(in0, in1, in2, null);
        }
        /// <remarks/>
        public void getUserPreferenceLongAsync(string in0, string in1, string in2, object userState) {
            // Same one-time delegate creation as the other async methods.
            if ((this.getUserPreferenceLongOperationCompleted == null)) {
                this.getUserPreferenceLongOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserPreferenceLongOperationCompleted);
            }
            // Returns immediately; the long value arrives only in getUserPreferenceLongCompleted.
            this.InvokeAsync("getUserPreferenceLong", new object[] {
                        in0,
                        in1,
                        in2}, this.getUserPreferenceLongOperationCompleted, userState);
        }
        
        private void OngetUserPreferenceLongOperationCompleted(object arg) {
            // The guard means an unobserved call costs the round trip but raises nothing.
            if ((this.getUserPreferenceLongCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The raw Results array is handed on, and the long inside it stays boxed until it
                // is read.
                this.getUserPreferenceLongCompleted(this, new getUserPreferenceLongCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setUserPreferenceStringReturn")]
        public bool setUserPreferenceString(string in0, string in1, string in2, string in3) {
            // All four parameters are strings here, so a null in3 is serialized as a nil element,
            // not skipped.
            object[] results = this.Invoke("setUserPreferenceString", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Returns the boolean outcome reported by the server. An exception, not false, signals
            // transport or SOAP faults.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void setUserPreferenceStringAsync(string in0, string in1, string in2, string in3) {
            // Delegates with a null userState.
            this.setUserPreferenceStringAsync(in0, in1, in2, in3, null);
        }
        /// <remarks/>
        public void setUserPreferenceStringAsync(string in0, string in1, string in2, string in3, object userState) {
            // Builds the callback delegate only if this client has not needed it before.
            if ((this.setUserPreferenceStringOperationCompleted == null)) {
                this.setUserPreferenceStringOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetUserPreferenceStringOperationCompleted);
            }
            // The argument array is built per call, so concurrent calls do not share argument
            // storage.
            this.InvokeAsync("setUserPreferenceString", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.setUserPreferenceStringOperationCompleted, userState);
        }
        
        private void OnsetUserPreferenceStringOperationCompleted(object arg) {
            // Raises setUserPreferenceStringCompleted only when a handler is present.
            if ((this.setUserPreferenceStringCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the result, error, cancelled flag and userState through without changing
                // them.
                this.setUserPreferenceStringCompleted(this, new setUserPreferenceStringCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserPreferenceStringReturn")]
        public string getUserPreferenceString(string in0, string in1, string in2) {
            // Fetches a string preference with the same three-parameter request as the other
            // preference getters.
            object[] results = this.Invoke("getUserPreferenceString", new object[] {
                        in0,
                        in1,
                        in2});
            // A reference cast: a null or nil reply element comes back as null rather than
            // throwing. Callers must therefore handle a null preference value.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void getUserPreferenceStringAsync(string in0, string in1, string in2) {
            // No userState is carried with this call.
            this.getUserPreferenceStringAsync(in0, in1, in2, null);
        }
        /// <remarks/>
        public void getUserPreferenceStringAsync(string in0, string in1, string in2, object userState) {
            // Lazily caches the getUserPreferenceString completion delegate.
            if ((this.getUserPreferenceStringOperationCompleted == null)) {
                this.getUserPreferenceStringOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserPreferenceStringOperationCompleted);
            }
            // Sends the request in the background; the string result reaches the caller through
            // the Completed event.
            this.InvokeAsync("getUserPreferenceString", new object[] {
                        in0,
                        in1,
                        in2}, this.getUserPreferenceStringOperationCompleted, userState);
        }
        
        private void OngetUserPreferenceStringOperationCompleted(object arg) {
            // Does nothing without a getUserPreferenceStringCompleted subscriber.
            if ((this.getUserPreferenceStringCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards the completion data with this client as sender.
                this.getUserPreferenceStringCompleted(this, new getUserPreferenceStringCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addProfilePictureReturn")]
        public bool addProfilePicture(string in0, string in1, string in2, string in3, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in4) {
            // in4 is sent as base64Binary, so the bytes grow by four thirds on the wire. A
            // 300-byte image becomes 400 base64 characters, and 301 bytes become 404 because
            // output is padded to whole groups of four.
            object[] results = this.Invoke("addProfilePicture", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            // Only a success flag comes back; the image itself is not returned.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void addProfilePictureAsync(string in0, string in1, string in2, string in3, byte[] in4) {
            // Null userState overload. The byte array is placed in the argument array by reference
            // and serialized later, so it should not be changed until the call completes.
            this.addProfilePictureAsync(in0, in1, in2, in3, in4, null);
        }
        /// <remarks/>
        public void addProfilePictureAsync(string in0, string in1, string in2, string in3, byte[] in4, object userState) {
            // Creates the addProfilePicture callback once per client.
            if ((this.addProfilePictureOperationCompleted == null)) {
                this.addProfilePictureOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddProfilePictureOperationCompleted);
            }
            // The async path sends in4 through the same serializer settings as the blocking call,
            // so the bytes travel as base64 here too.
            this.InvokeAsync("addProfilePicture", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.addProfilePictureOperationCompleted, userState);
        }
        
        private void OnaddProfilePictureOperationCompleted(object arg) {
            // A missing handler also hides any failure of the upload.
            if ((this.addProfilePictureCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises addProfilePictureCompleted with the unchanged completion data.
                this.addProfilePictureCompleted(this, new addProfilePictureCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("renameUsersReturn")]
        public string[] renameUsers(string in0, Map in1) {
            // in1 is a Map object serialized with SOAP encoding as the second parameter.
            object[] results = this.Invoke("renameUsers", new object[] {
                        in0,
                        in1});
            // The string array comes back as a reference cast. A null reply stays null, so callers
            // should not assume an empty array.
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void renameUsersAsync(string in0, Map in1) {
            // Passes null as userState.
            this.renameUsersAsync(in0, in1, null);
        }
        /// <remarks/>
        public void renameUsersAsync(string in0, Map in1, object userState) {
            // One-time creation of the renameUsers callback delegate.
            if ((this.renameUsersOperationCompleted == null)) {
                this.renameUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrenameUsersOperationCompleted);
            }
            // The request uses the same two-element argument array as the blocking renameUsers.
            this.InvokeAsync("renameUsers", new object[] {
                        in0,
                        in1}, this.renameUsersOperationCompleted, userState);
        }
        
        private void OnrenameUsersOperationCompleted(object arg) {
            // Raises renameUsersCompleted only when subscribed.
            if ((this.renameUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The returned string array stays inside Results until the handler reads it.
                this.renameUsersCompleted(this, new renameUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpacesInGroupReturn")]
        public RemoteSpaceSummary[] getSpacesInGroup(string in0, string in1) {
            // Sends two strings and expects an array of RemoteSpaceSummary objects in reply.
            object[] results = this.Invoke("getSpacesInGroup", new object[] {
                        in0,
                        in1});
            // The cast needs the reply to deserialize as RemoteSpaceSummary[]. A null element
            // gives a null array.
            return ((RemoteSpaceSummary[])(results[0]));
        }
        
        /// <remarks/>
        public void getSpacesInGroupAsync(string in0, string in1) {
            // Shortcut with null userState.
            this.getSpacesInGroupAsync(in0, in1, null);
        }
        /// <remarks/>
        public void getSpacesInGroupAsync(string in0, string in1, object userState) {
            // Caches the getSpacesInGroup completion delegate.
            if ((this.getSpacesInGroupOperationCompleted == null)) {
                this.getSpacesInGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpacesInGroupOperationCompleted);
            }
            // Non-blocking; the array of summaries arrives in getSpacesInGroupCompleted.
            this.InvokeAsync("getSpacesInGroup", new object[] {
                        in0,
                        in1}, this.getSpacesInGroupOperationCompleted, userState);
        }
        
        private void OngetSpacesInGroupOperationCompleted(object arg) {
            // The summaries are discarded when no handler is attached.
            if ((this.getSpacesInGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards the completion data unchanged.
                this.getSpacesInGroupCompleted(this, new getSpacesInGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("exportSiteReturn")]
        public string exportSite(string in0, bool in1) {
            // Sends a string and a bool, and waits for the server's reply. This can hold the
            // calling thread for as long as the remote operation runs, subject to the client's
            // Timeout.
            object[] results = this.Invoke("exportSite", new object[] {
                        in0,
                        in1});
            // The reply is a single string; a nil element gives null.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void exportSiteAsync(string in0, bool in1) {
            // Null userState variant of exportSiteAsync.
            this.exportSiteAsync(in0, in1, null);
        }
        /// <remarks/>
        public void exportSiteAsync(string in0, bool in1, object userState) {
            // Lazily creates the exportSite callback.
            if ((this.exportSiteOperationCompleted == null)) {
                this.exportSiteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnexportSiteOperationCompleted);
            }
            // Runs exportSite in the background, so a long remote operation does not block the
            // caller.
            this.InvokeAsync("exportSite", new object[] {
                        in0,
                        in1}, this.exportSiteOperationCompleted, userState);
        }
        
        private void OnexportSiteOperationCompleted(object arg) {
            // Nothing is raised without an exportSiteCompleted handler.
            if ((this.exportSiteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the string result and the status flags on to the handler.
                this.exportSiteCompleted(this, new exportSiteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("performBackupReturn")]
        public string performBackup(string in0, bool in1) {
            // Same parameter shape as exportSite (a string, then a bool) with its own operation
            // name. The call blocks until the server answers.
            object[] results = this.Invoke("performBackup", new object[] {
                        in0,
                        in1});
            // Returns the string reply, or null if the element is nil.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void performBackupAsync(string in0, bool in1) {
            // Calls the full overload with a null userState.
            this.performBackupAsync(in0, in1, null);
        }
        /// <remarks/>
        public void performBackupAsync(string in0, bool in1, object userState) {
            // Caches the performBackup completion delegate on first use.
            if ((this.performBackupOperationCompleted == null)) {
                this.performBackupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnperformBackupOperationCompleted);
            }
            // Starts performBackup without waiting; completion is reported through
            // performBackupCompleted.
            this.InvokeAsync("performBackup", new object[] {
                        in0,
                        in1}, this.performBackupOperationCompleted, userState);
        }
        
        private void OnperformBackupOperationCompleted(object arg) {
            // No subscriber means the result and any error are dropped.
            if ((this.performBackupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises performBackupCompleted with the raw completion data.
                this.performBackupCompleted(this, new performBackupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("flushIndexQueueReturn")]
        public bool flushIndexQueue(string in0) {
            // Only one parameter is sent. The single-element array still has to wrap it, because
            // Invoke always takes an argument array.
            object[] results = this.Invoke("flushIndexQueue", new object[] {
                        in0});
            // Unboxes the boolean reply; a null element throws instead of reading as false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void flushIndexQueueAsync(string in0) {
            // Shortcut with null userState.
            this.flushIndexQueueAsync(in0, null);
        }
        /// <remarks/>
        public void flushIndexQueueAsync(string in0, object userState) {
            // Builds the flushIndexQueue callback once.
            if ((this.flushIndexQueueOperationCompleted == null)) {
                this.flushIndexQueueOperationCompleted = new System.Threading.SendOrPostCallback(this.OnflushIndexQueueOperationCompleted);
            }
            // Single-argument async request; the method returns before the server acts.
            this.InvokeAsync("flushIndexQueue", new object[] {
                        in0}, this.flushIndexQueueOperationCompleted, userState);
        }
        
        private void OnflushIndexQueueOperationCompleted(object arg) {
            // Skips raising the event when nothing is attached.
            if ((this.flushIndexQueueCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards the completion data to flushIndexQueueCompleted handlers.
                this.flushIndexQueueCompleted(this, new flushIndexQueueCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("clearIndexQueueReturn")]
        public bool clearIndexQueue(string in0) {
            // Same single-string request shape as flushIndexQueue, under the clearIndexQueue
            // operation name.
            object[] results = this.Invoke("clearIndexQueue", new object[] {
                        in0});
            // Returns the server's boolean flag; SOAP faults surface as exceptions instead.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void clearIndexQueueAsync(string in0) {
            // Null userState overload.
            this.clearIndexQueueAsync(in0, null);
        }
        /// <remarks/>
        public void clearIndexQueueAsync(string in0, object userState) {
            // Lazy one-time creation of the clearIndexQueue delegate.
            if ((this.clearIndexQueueOperationCompleted == null)) {
                this.clearIndexQueueOperationCompleted = new System.Threading.SendOrPostCallback(this.OnclearIndexQueueOperationCompleted);
            }
            // Non-blocking counterpart of clearIndexQueue.
            this.InvokeAsync("clearIndexQueue", new object[] {
                        in0}, this.clearIndexQueueOperationCompleted, userState);
        }
        
        private void OnclearIndexQueueOperationCompleted(object arg) {
            // Completion is dropped with no subscriber.
            if ((this.clearIndexQueueCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises clearIndexQueueCompleted with unchanged data.
                this.clearIndexQueueCompleted(this, new clearIndexQueueCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getClusterNodeStatusesReturn")]
        public RemoteNodeStatus[] getClusterNodeStatuses(string in0) {
            // Sends one string and receives an array of RemoteNodeStatus entries.
            object[] results = this.Invoke("getClusterNodeStatuses", new object[] {
                        in0});
            // Reference cast of the array; an empty reply array yields zero entries, a nil reply
            // yields null.
            return ((RemoteNodeStatus[])(results[0]));
        }
        
        /// <remarks/>
        public void getClusterNodeStatusesAsync(string in0) {
            // Passes null userState.
            this.getClusterNodeStatusesAsync(in0, null);
        }
        /// <remarks/>
        public void getClusterNodeStatusesAsync(string in0, object userState) {
            // Caches the getClusterNodeStatuses callback.
            if ((this.getClusterNodeStatusesOperationCompleted == null)) {
                this.getClusterNodeStatusesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetClusterNodeStatusesOperationCompleted);
            }
            // The node statuses come back later through getClusterNodeStatusesCompleted.
            this.InvokeAsync("getClusterNodeStatuses", new object[] {
                        in0}, this.getClusterNodeStatusesOperationCompleted, userState);
        }
        
        private void OngetClusterNodeStatusesOperationCompleted(object arg) {
            // No handler means the statuses are discarded.
            if ((this.getClusterNodeStatusesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards the completion values with this client as sender.
                this.getClusterNodeStatusesCompleted(this, new getClusterNodeStatusesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("importSpaceReturn")]
        public bool importSpace(string in0, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in1) {
            // in1 is declared as base64Binary on the blocking path only. The whole array is
            // encoded into one request, so a 3 MB input becomes a body of about 4 MB.
            object[] results = this.Invoke("importSpace", new object[] {
                        in0,
                        in1});
            // The boolean reply reports the server's outcome; transport or SOAP failures throw
            // instead.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void importSpaceAsync(string in0, byte[] in1) {
            // Null userState shortcut. The array is serialized after this returns, so the caller
            // must not change it until the call has finished.
            this.importSpaceAsync(in0, in1, null);
        }
        /// <remarks/>
        public void importSpaceAsync(string in0, byte[] in1, object userState) {
            // One-time creation of the importSpace callback delegate.
            if ((this.importSpaceOperationCompleted == null)) {
                this.importSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnimportSpaceOperationCompleted);
            }
            // Sends the same two arguments as importSpace without blocking.
            this.InvokeAsync("importSpace", new object[] {
                        in0,
                        in1}, this.importSpaceOperationCompleted, userState);
        }
        
        private void OnimportSpaceOperationCompleted(object arg) {
            // An unobserved import gives no sign of success or failure.
            if ((this.importSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises importSpaceCompleted with the completion data unchanged.
                this.importSpaceCompleted(this, new importSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("isPluginInstalledReturn")]
        public bool isPluginInstalled(string in0, string in1) {
            // Sends two strings and receives the boolean named isPluginInstalledReturn.
            object[] results = this.Invoke("isPluginInstalled", new object[] {
                        in0,
                        in1});
            // Unboxes the reply; the element must be a boolean, not nil.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void isPluginInstalledAsync(string in0, string in1) {
            // Calls the full overload with a null userState.
            this.isPluginInstalledAsync(in0, in1, null);
        }
        /// <remarks/>
        public void isPluginInstalledAsync(string in0, string in1, object userState) {
            // Caches the isPluginInstalled completion delegate.
            if ((this.isPluginInstalledOperationCompleted == null)) {
                this.isPluginInstalledOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisPluginInstalledOperationCompleted);
            }
            // Returns at once; the answer arrives in isPluginInstalledCompleted.
            this.InvokeAsync("isPluginInstalled", new object[] {
                        in0,
                        in1}, this.isPluginInstalledOperationCompleted, userState);
        }
        
        private void OnisPluginInstalledOperationCompleted(object arg) {
            // Without a subscriber the answer is lost.
            if ((this.isPluginInstalledCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards the raw completion data.
                this.isPluginInstalledCompleted(this, new isPluginInstalledCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setEnableAnonymousAccessReturn")]
        public bool setEnableAnonymousAccess(string in0, bool in1) {
            // in1 is boxed as a bool and sent as the second parameter after in0.
            object[] results = this.Invoke("setEnableAnonymousAccess", new object[] {
                        in0,
                        in1});
            // Returns the server's boolean reply, not the value that was sent in in1.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void setEnableAnonymousAccessAsync(string in0, bool in1) {
            // Null userState overload.
            this.setEnableAnonymousAccessAsync(in0, in1, null);
        }
        /// <remarks/>
        public void setEnableAnonymousAccessAsync(string in0, bool in1, object userState) {
            // Builds the setEnableAnonymousAccess callback once per client.
            if ((this.setEnableAnonymousAccessOperationCompleted == null)) {
                this.setEnableAnonymousAccessOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetEnableAnonymousAccessOperationCompleted);
            }
            // Async form of setEnableAnonymousAccess, using the same argument order.
            this.InvokeAsync("setEnableAnonymousAccess", new object[] {
                        in0,
                        in1}, this.setEnableAnonymousAccessOperationCompleted, userState);
        }
        
        private void OnsetEnableAnonymousAccessOperationCompleted(object arg) {
            // Skips the event when no handler is attached.
            if ((this.setEnableAnonymousAccessCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises setEnableAnonymousAccessCompleted with the unchanged completion values.
                this.setEnableAnonymousAccessCompleted(this, new setEnableAnonymousAccessCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelsByIdReturn")]
        public RemoteLabel[] getLabelsById(string in0, long in1) {
            // in1 is a long, boxed into the argument array. For example, a call with 42 sends
            // object[] { in0, 42L }.
            object[] results = this.Invoke("getLabelsById", new object[] {
                        in0,
                        in1});
            // Array reference cast; a nil reply becomes null, not an empty array.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getLabelsByIdAsync(string in0, long in1) {
            // Passes a null userState.
            this.getLabelsByIdAsync(in0, in1, null);
        }
        /// <remarks/>
        public void getLabelsByIdAsync(string in0, long in1, object userState) {
            // Lazily caches the getLabelsById completion delegate.
            if ((this.getLabelsByIdOperationCompleted == null)) {
                this.getLabelsByIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelsByIdOperationCompleted);
            }
            // Same two-argument request as the blocking getLabelsById.
            this.InvokeAsync("getLabelsById", new object[] {
                        in0,
                        in1}, this.getLabelsByIdOperationCompleted, userState);
        }
        
        private void OngetLabelsByIdOperationCompleted(object arg) {
            // Labels fetched with no subscriber are discarded.
            if ((this.getLabelsByIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises getLabelsByIdCompleted with the raw result array.
                this.getLabelsByIdCompleted(this, new getLabelsByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelContentByIdReturn")]
        public RemoteSearchResult[] getLabelContentById(string in0, long in1) {
            // Takes the same string-and-long parameters as getLabelsById, but expects
            // RemoteSearchResult entries in reply.
            object[] results = this.Invoke("getLabelContentById", new object[] {
                        in0,
                        in1});
            // The reply must deserialize as RemoteSearchResult[]; a nil element yields null.
            return ((RemoteSearchResult[])(results[0]));
        }
        
        /// <remarks/>
        public void getLabelContentByIdAsync(string in0, long in1) {
            // Null userState shortcut.
            this.getLabelContentByIdAsync(in0, in1, null);
        }
        /// <remarks/>
        public void getLabelContentByIdAsync(string in0, long in1, object userState) {
            // One-time creation of the getLabelContentById callback.
            if ((this.getLabelContentByIdOperationCompleted == null)) {
                this.getLabelContentByIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelContentByIdOperationCompleted);
            }
            // Non-blocking request; the results come through getLabelContentByIdCompleted.
            this.InvokeAsync("getLabelContentById", new object[] {
                        in0,
                        in1}, this.getLabelContentByIdOperationCompleted, userState);
        }
        
        private void OngetLabelContentByIdOperationCompleted(object arg) {
            // Without a subscriber the completion, including any error, is dropped.
            if ((this.getLabelContentByIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards results, error, cancelled flag and userState unchanged to the handler.
                this.getLabelContentByIdCompleted(this, new getLabelContentByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
