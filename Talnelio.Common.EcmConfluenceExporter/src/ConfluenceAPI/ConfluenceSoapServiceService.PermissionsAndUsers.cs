/*
 * Exposes a set of remote SOAP operations on ConfluenceSoapServiceService, each in a blocking form
 * and an event-based form. A blocking call packs its arguments into an object array in parameter
 * order and passes it, with the operation name, to Invoke. It then casts the first element of the
 * returned array to the declared result type. An async call builds one SendOrPostCallback per
 * operation the first time it is needed, keeps it in a per-operation field, and starts
 * InvokeAsync. When the exchange ends, that callback unwraps InvokeCompletedEventArgs and raises
 * the matching Completed event, but only if a handler is attached at that moment.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPI {
    public partial class ConfluenceSoapServiceService {
        /// <summary>
        /// The method attribute sets RPC-style messaging with an empty SOAPAction and fixes the XML
        /// namespaces for the request and the reply. The return attribute names the element the
        /// result is read from. Both must agree with the service's message format. The async
        /// overloads below carry no attributes, because InvokeAsync looks up this synchronous
        /// method by name and serializes with its attributes.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addGlobalPermissionsReturn")]
        public bool addGlobalPermissions(string in0, string[] in1, string in2)
        {
            // Invoke finds the operation's metadata by this string, so the string must stay equal
            // to the name of the attributed method. Values are matched to parameters by position,
            // so the array order must follow the signature: in0, then the string array in1, then
            // in2. The call blocks until the reply arrives and throws if the server answers with a
            // SOAP fault.
            var results = Invoke("addGlobalPermissions", new object[] {
                        in0,
                        in1,
                        in2});
            // Invoke returns the return value first, followed by any out or ref values. No
            // parameter here is out or ref, so index 0 is the only entry, and it is unboxed to
            // bool.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Passing null as userState leaves the Completed event's UserState empty. A caller with
        /// several of these calls in flight then cannot tell their completions apart.
        /// </summary>
        public void addGlobalPermissionsAsync(string in0, string[] in1, string in2)
        {
            this.addGlobalPermissionsAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// userState is carried unchanged into the Completed event's UserState, which is how a
        /// caller matches each result to the call that started it.
        /// </summary>
        public void addGlobalPermissionsAsync(string in0, string[] in1, string in2, object userState)
        {
            // The delegate is created on first use and stored, so every later async call of this
            // operation reuses the same callback object instead of allocating a new one.
            if ((this.addGlobalPermissionsOperationCompleted == null))
            {
                this.addGlobalPermissionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddGlobalPermissionsOperationCompleted);
            }
            // InvokeAsync returns at once. Its completion is posted through the synchronization
            // context that was current when this line ran, so a call started on a UI thread raises
            // its Completed event back on that thread.
            this.InvokeAsync("addGlobalPermissions", new object[] {
                        in0,
                        in1,
                        in2}, this.addGlobalPermissionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when the request ends, whether it succeeded, faulted or was cancelled. The arg
        /// passed by InvokeAsync is an InvokeCompletedEventArgs, and the cast below relies on that.
        /// </summary>
        private void OnaddGlobalPermissionsOperationCompleted(object arg)
        {
            // When no handler is attached, the outcome, including any Error, is discarded and
            // nothing else reports it.
            if ((this.addGlobalPermissionsCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Failures reach handlers only through Error and Cancelled here, not as a thrown
                // exception, so a handler should inspect them before using the result.
                this.addGlobalPermissionsCompleted(this, new addGlobalPermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same contract as the plural operation above, except that in1 is declared as a single
        /// string rather than an array. It is therefore written as one value, not as an encoded
        /// array.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addGlobalPermissionReturn")]
        public bool addGlobalPermission(string in0, string in1, string in2)
        {
            // The string must match this method's name exactly; "addGlobalPermission" and
            // "addGlobalPermissions" are two separate operations, and the arrays they send differ
            // in the type of in1.
            var results = Invoke("addGlobalPermission", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the lone return value. Whatever the server reports for the operation arrives
            // only as this bool.
            return ((bool)(results[0]));
        }
        
        public void addGlobalPermissionAsync(string in0, string in1, string in2)
        {
            this.addGlobalPermissionAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Shares no state with the plural variant: each operation keeps its own callback field and
        /// its own Completed event, so handlers for one never see the other's results.
        /// </summary>
        public void addGlobalPermissionAsync(string in0, string in1, string in2, object userState)
        {
            if ((this.addGlobalPermissionOperationCompleted == null))
            {
                this.addGlobalPermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddGlobalPermissionOperationCompleted);
            }
            this.InvokeAsync("addGlobalPermission", new object[] {
                        in0,
                        in1,
                        in2}, this.addGlobalPermissionOperationCompleted, userState);
        }
        
        /// <summary>
        /// Follows the same pattern as every handler in this class. The args type is specific to
        /// this operation, so its handlers must subscribe to addGlobalPermissionCompleted and not
        /// to the plural event.
        /// </summary>
        private void OnaddGlobalPermissionOperationCompleted(object arg)
        {
            if ((this.addGlobalPermissionCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addGlobalPermissionCompleted(this, new addGlobalPermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The only argument is in0, so the request carries a single encoded parameter.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAnonymousUsePermissionReturn")]
        public bool addAnonymousUsePermission(string in0)
        {
            // A one-element array. Adding a parameter to the signature also requires adding it
            // here, in the same position, or the request no longer matches the metadata.
            var results = Invoke("addAnonymousUsePermission", new object[] {
                        in0});
            return ((bool)(results[0]));
        }
        
        public void addAnonymousUsePermissionAsync(string in0)
        {
            this.addAnonymousUsePermissionAsync(in0, null);
        }
        
        /// <summary>
        /// Starts the call without blocking. The result arrives later through
        /// addAnonymousUsePermissionCompleted, together with the userState given here.
        /// </summary>
        public void addAnonymousUsePermissionAsync(string in0, object userState)
        {
            if ((this.addAnonymousUsePermissionOperationCompleted == null))
            {
                this.addAnonymousUsePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAnonymousUsePermissionOperationCompleted);
            }
            this.InvokeAsync("addAnonymousUsePermission", new object[] {
                        in0}, this.addAnonymousUsePermissionOperationCompleted, userState);
        }
        
        /// <summary>
        /// If the event has no subscribers when the call ends, the bool result is lost. Later
        /// subscribers do not receive earlier completions.
        /// </summary>
        private void OnaddAnonymousUsePermissionOperationCompleted(object arg)
        {
            if ((this.addAnonymousUsePermissionCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addAnonymousUsePermissionCompleted(this, new addAnonymousUsePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The return element name follows the same naming pattern as the other operations, the
        /// operation name plus "Return", and the reply is matched by that name.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAnonymousViewUserProfilePermissionReturn")]
        public bool addAnonymousViewUserProfilePermission(string in0)
        {
            // Sends in0 as the sole parameter. Its result is read independently of the remove
            // counterpart below, since each operation has its own fields.
            var results = Invoke("addAnonymousViewUserProfilePermission", new object[] {
                        in0});
            return ((bool)(results[0]));
        }
        
        public void addAnonymousViewUserProfilePermissionAsync(string in0)
        {
            this.addAnonymousViewUserProfilePermissionAsync(in0, null);
        }
        
        /// <summary>
        /// Reuses addAnonymousViewUserProfilePermissionOperationCompleted once it has been set, so
        /// repeated async calls share one callback but still report separately through their own
        /// userState.
        /// </summary>
        public void addAnonymousViewUserProfilePermissionAsync(string in0, object userState)
        {
            if ((this.addAnonymousViewUserProfilePermissionOperationCompleted == null))
            {
                this.addAnonymousViewUserProfilePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAnonymousViewUserProfilePermissionOperationCompleted);
            }
            this.InvokeAsync("addAnonymousViewUserProfilePermission", new object[] {
                        in0}, this.addAnonymousViewUserProfilePermissionOperationCompleted, userState);
        }
        
        private void OnaddAnonymousViewUserProfilePermissionOperationCompleted(object arg)
        {
            if ((this.addAnonymousViewUserProfilePermissionCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addAnonymousViewUserProfilePermissionCompleted(this, new addAnonymousViewUserProfilePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Counterpart of the add operation above, with the same single-argument shape. Only the
        /// operation name and the return element name differ.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAnonymousViewUserProfilePermissionReturn")]
        public bool removeAnonymousViewUserProfilePermission(string in0)
        {
            // The name string alone selects which remote operation runs. Copying this block for a
            // new operation without updating the string would silently call the wrong one.
            var results = Invoke("removeAnonymousViewUserProfilePermission", new object[] {
                        in0});
            return ((bool)(results[0]));
        }
        
        public void removeAnonymousViewUserProfilePermissionAsync(string in0)
        {
            this.removeAnonymousViewUserProfilePermissionAsync(in0, null);
        }
        
        /// <summary>
        /// The completion callback field is dedicated to this operation, so its results are never
        /// delivered to the add operation's event.
        /// </summary>
        public void removeAnonymousViewUserProfilePermissionAsync(string in0, object userState)
        {
            if ((this.removeAnonymousViewUserProfilePermissionOperationCompleted == null))
            {
                this.removeAnonymousViewUserProfilePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveAnonymousViewUserProfilePermissionOperationCompleted);
            }
            this.InvokeAsync("removeAnonymousViewUserProfilePermission", new object[] {
                        in0}, this.removeAnonymousViewUserProfilePermissionOperationCompleted, userState);
        }
        
        private void OnremoveAnonymousViewUserProfilePermissionOperationCompleted(object arg)
        {
            if ((this.removeAnonymousViewUserProfilePermissionCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeAnonymousViewUserProfilePermissionCompleted(this, new removeAnonymousViewUserProfilePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes three single strings, like addGlobalPermission, and is read back as a bool from
        /// removeGlobalPermissionReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeGlobalPermissionReturn")]
        public bool removeGlobalPermission(string in0, string in1, string in2)
        {
            // Argument order is positional, so swapping in1 and in2 here without changing the
            // signature would send each value under the other's parameter.
            var results = Invoke("removeGlobalPermission", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void removeGlobalPermissionAsync(string in0, string in1, string in2)
        {
            this.removeGlobalPermissionAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// The three arguments are captured in a new array at call time. Changing the caller's
        /// variables after this returns does not alter the request.
        /// </summary>
        public void removeGlobalPermissionAsync(string in0, string in1, string in2, object userState)
        {
            if ((this.removeGlobalPermissionOperationCompleted == null))
            {
                this.removeGlobalPermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveGlobalPermissionOperationCompleted);
            }
            this.InvokeAsync("removeGlobalPermission", new object[] {
                        in0,
                        in1,
                        in2}, this.removeGlobalPermissionOperationCompleted, userState);
        }
        
        private void OnremoveGlobalPermissionOperationCompleted(object arg)
        {
            if ((this.removeGlobalPermissionCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeGlobalPermissionCompleted(this, new removeGlobalPermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes four arguments. in1 is a string array, serialized as an encoded SOAP array, while
        /// the others are plain strings.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addPermissionsToSpaceReturn")]
        public bool addPermissionsToSpace(string in0, string[] in1, string in2, string in3)
        {
            // The string array in1 sits at index 1 and must stay there. An empty array is sent as
            // an array with no items, which is different from sending null.
            var results = Invoke("addPermissionsToSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((bool)(results[0]));
        }
        
        public void addPermissionsToSpaceAsync(string in0, string[] in1, string in2, string in3)
        {
            this.addPermissionsToSpaceAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Same four arguments as the blocking form, plus userState. InvokeAsync reuses the
        /// blocking method's attributes, so in1 is encoded the same way in both forms.
        /// </summary>
        public void addPermissionsToSpaceAsync(string in0, string[] in1, string in2, string in3, object userState)
        {
            if ((this.addPermissionsToSpaceOperationCompleted == null))
            {
                this.addPermissionsToSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddPermissionsToSpaceOperationCompleted);
            }
            this.InvokeAsync("addPermissionsToSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.addPermissionsToSpaceOperationCompleted, userState);
        }
        
        private void OnaddPermissionsToSpaceOperationCompleted(object arg)
        {
            if ((this.addPermissionsToSpaceCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addPermissionsToSpaceCompleted(this, new addPermissionsToSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes four single strings. The singular name and the plain-string in1 separate it from
        /// addPermissionsToSpace, which takes an array.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removePermissionFromSpaceReturn")]
        public bool removePermissionFromSpace(string in0, string in1, string in2, string in3)
        {
            // Four values in signature order. The method name string is the only thing linking
            // this array to the parameter metadata.
            var results = Invoke("removePermissionFromSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((bool)(results[0]));
        }
        
        public void removePermissionFromSpaceAsync(string in0, string in1, string in2, string in3)
        {
            this.removePermissionFromSpaceAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Like the other operations, the callback is created lazily here and the call returns
        /// before the server replies.
        /// </summary>
        public void removePermissionFromSpaceAsync(string in0, string in1, string in2, string in3, object userState)
        {
            if ((this.removePermissionFromSpaceOperationCompleted == null))
            {
                this.removePermissionFromSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremovePermissionFromSpaceOperationCompleted);
            }
            this.InvokeAsync("removePermissionFromSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.removePermissionFromSpaceOperationCompleted, userState);
        }
        
        private void OnremovePermissionFromSpaceOperationCompleted(object arg)
        {
            if ((this.removePermissionFromSpaceCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removePermissionFromSpaceCompleted(this, new removePermissionFromSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// in1 is a RemoteUser object, written as an encoded structure whose members follow that
        /// type's serialization attributes. The reply is a plain bool.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("editUserReturn")]
        public bool editUser(string in0, RemoteUser in1)
        {
            // The RemoteUser instance is placed directly in the array and serialized when the
            // request is written. Fields left unset on it are sent in whatever state the object
            // holds.
            var results = Invoke("editUser", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }
        
        public void editUserAsync(string in0, RemoteUser in1)
        {
            this.editUserAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Serialization of in1 takes place on the request path after this method returns. Changing
        /// the RemoteUser object before the request is sent may therefore affect what is sent.
        /// </summary>
        public void editUserAsync(string in0, RemoteUser in1, object userState)
        {
            if ((this.editUserOperationCompleted == null))
            {
                this.editUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OneditUserOperationCompleted);
            }
            this.InvokeAsync("editUser", new object[] {
                        in0,
                        in1}, this.editUserOperationCompleted, userState);
        }
        
        private void OneditUserOperationCompleted(object arg)
        {
            if ((this.editUserCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.editUserCompleted(this, new editUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes three strings and returns a bool. It has the same shape as removeUserFromGroup
        /// below and differs only in operation name and return element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addUserToGroupReturn")]
        public bool addUserToGroup(string in0, string in1, string in2)
        {
            // Positional mapping means in1 and in2 must keep their order. Both are strings, so a
            // swap would still compile and send the values reversed.
            var results = Invoke("addUserToGroup", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void addUserToGroupAsync(string in0, string in1, string in2)
        {
            this.addUserToGroupAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Completions are reported through addUserToGroupCompleted, with userState identifying
        /// which of several concurrent calls finished.
        /// </summary>
        public void addUserToGroupAsync(string in0, string in1, string in2, object userState)
        {
            if ((this.addUserToGroupOperationCompleted == null))
            {
                this.addUserToGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddUserToGroupOperationCompleted);
            }
            this.InvokeAsync("addUserToGroup", new object[] {
                        in0,
                        in1,
                        in2}, this.addUserToGroupOperationCompleted, userState);
        }
        
        private void OnaddUserToGroupOperationCompleted(object arg)
        {
            if ((this.addUserToGroupCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addUserToGroupCompleted(this, new addUserToGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Mirror of addUserToGroup, with three strings in and a bool read from
        /// removeUserFromGroupReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeUserFromGroupReturn")]
        public bool removeUserFromGroup(string in0, string in1, string in2)
        {
            // Sent under the name removeUserFromGroup. Argument order must match the signature
            // exactly, as in addUserToGroup.
            var results = Invoke("removeUserFromGroup", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void removeUserFromGroupAsync(string in0, string in1, string in2)
        {
            this.removeUserFromGroupAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Reuses removeUserFromGroupOperationCompleted after its first creation. No other
        /// operation shares this field.
        /// </summary>
        public void removeUserFromGroupAsync(string in0, string in1, string in2, object userState)
        {
            if ((this.removeUserFromGroupOperationCompleted == null))
            {
                this.removeUserFromGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveUserFromGroupOperationCompleted);
            }
            this.InvokeAsync("removeUserFromGroup", new object[] {
                        in0,
                        in1,
                        in2}, this.removeUserFromGroupOperationCompleted, userState);
        }
        
        private void OnremoveUserFromGroupOperationCompleted(object arg)
        {
            if ((this.removeUserFromGroupCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeUserFromGroupCompleted(this, new removeUserFromGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns a string array rather than a bool. in1 is a bool, sent as an encoded boolean
        /// value.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getActiveUsersReturn")]
        public string[] getActiveUsers(string in0, bool in1)
        {
            // in1 is boxed into the object array. Invoke converts it back to its declared type
            // when writing the request.
            var results = Invoke("getActiveUsers", new object[] {
                        in0,
                        in1});
            // The first result element is cast to string[]. Any change to the declared return type
            // must also change this cast, or the call fails at run time.
            return ((string[])(results[0]));
        }
        
        public void getActiveUsersAsync(string in0, bool in1)
        {
            this.getActiveUsersAsync(in0, in1, null);
        }
        
        /// <summary>
        /// The async form delivers the string array through getActiveUsersCompleted rather than
        /// returning it.
        /// </summary>
        public void getActiveUsersAsync(string in0, bool in1, object userState)
        {
            if ((this.getActiveUsersOperationCompleted == null))
            {
                this.getActiveUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetActiveUsersOperationCompleted);
            }
            this.InvokeAsync("getActiveUsers", new object[] {
                        in0,
                        in1}, this.getActiveUsersOperationCompleted, userState);
        }
        
        /// <summary>
        /// Passes Results through unchanged, so the handler's args carry the array in their
        /// results.
        /// </summary>
        private void OngetActiveUsersOperationCompleted(object arg)
        {
            if ((this.getActiveUsersCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getActiveUsersCompleted(this, new getActiveUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Three strings in and a bool out. The arguments travel in the message body in the order
        /// shown.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("changeMyPasswordReturn")]
        public bool changeMyPassword(string in0, string in1, string in2)
        {
            // Values are sent positionally as in0, in1, in2. Mixing up the string arguments at the
            // call site cannot be caught by the compiler, since all three share a type.
            var results = Invoke("changeMyPassword", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void changeMyPasswordAsync(string in0, string in1, string in2)
        {
            this.changeMyPasswordAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Completion arrives on changeMyPasswordCompleted. With no subscriber, the bool outcome is
        /// never seen.
        /// </summary>
        public void changeMyPasswordAsync(string in0, string in1, string in2, object userState)
        {
            if ((this.changeMyPasswordOperationCompleted == null))
            {
                this.changeMyPasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnchangeMyPasswordOperationCompleted);
            }
            this.InvokeAsync("changeMyPassword", new object[] {
                        in0,
                        in1,
                        in2}, this.changeMyPasswordOperationCompleted, userState);
        }
        
        private void OnchangeMyPasswordOperationCompleted(object arg)
        {
            if ((this.changeMyPasswordCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.changeMyPasswordCompleted(this, new changeMyPasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same three-string shape as changeMyPassword but a separate remote operation, selected
        /// only by name and read from changeUserPasswordReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("changeUserPasswordReturn")]
        public bool changeUserPassword(string in0, string in1, string in2)
        {
            // The operation name string must stay "changeUserPassword". Reusing the block above
            // without changing it would run the other operation.
            var results = Invoke("changeUserPassword", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void changeUserPasswordAsync(string in0, string in1, string in2)
        {
            this.changeUserPasswordAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Keeps its own callback field and event, so its completions never reach changeMyPassword
        /// handlers.
        /// </summary>
        public void changeUserPasswordAsync(string in0, string in1, string in2, object userState)
        {
            if ((this.changeUserPasswordOperationCompleted == null))
            {
                this.changeUserPasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnchangeUserPasswordOperationCompleted);
            }
            this.InvokeAsync("changeUserPassword", new object[] {
                        in0,
                        in1,
                        in2}, this.changeUserPasswordOperationCompleted, userState);
        }
        
        private void OnchangeUserPasswordOperationCompleted(object arg)
        {
            if ((this.changeUserPasswordCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.changeUserPasswordCompleted(this, new changeUserPasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a RemoteUserInformation object as in1 and returns a bool. It is the write side of
        /// getUserInformation below.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("setUserInformationReturn")]
        public bool setUserInformation(string in0, RemoteUserInformation in1)
        {
            // The object is serialized from its current member values when the request is written.
            // Members left at their defaults are sent as such.
            var results = Invoke("setUserInformation", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }
        
        public void setUserInformationAsync(string in0, RemoteUserInformation in1)
        {
            this.setUserInformationAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Lazily creates the per-operation callback, then hands in0, in1 and userState to
        /// InvokeAsync.
        /// </summary>
        public void setUserInformationAsync(string in0, RemoteUserInformation in1, object userState)
        {
            if ((this.setUserInformationOperationCompleted == null))
            {
                this.setUserInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetUserInformationOperationCompleted);
            }
            this.InvokeAsync("setUserInformation", new object[] {
                        in0,
                        in1}, this.setUserInformationOperationCompleted, userState);
        }
        
        private void OnsetUserInformationOperationCompleted(object arg)
        {
            if ((this.setUserInformationCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setUserInformationCompleted(this, new setUserInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns a RemoteUserInformation read from getUserInformationReturn and deserialized into
        /// that type by the SOAP layer.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserInformationReturn")]
        public RemoteUserInformation getUserInformation(string in0, string in1)
        {
            // Two string arguments in signature order. in1 is a string here, unlike
            // setUserInformation, where in1 is an object.
            var results = Invoke("getUserInformation", new object[] {
                        in0,
                        in1});
            // Casts the first result to RemoteUserInformation. The cast must track the declared
            // return type.
            return ((RemoteUserInformation)(results[0]));
        }
        
        public void getUserInformationAsync(string in0, string in1)
        {
            this.getUserInformationAsync(in0, in1, null);
        }
        
        /// <summary>
        /// The fetched object reaches callers only through getUserInformationCompleted, paired with
        /// userState.
        /// </summary>
        public void getUserInformationAsync(string in0, string in1, object userState)
        {
            if ((this.getUserInformationOperationCompleted == null))
            {
                this.getUserInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserInformationOperationCompleted);
            }
            this.InvokeAsync("getUserInformation", new object[] {
                        in0,
                        in1}, this.getUserInformationOperationCompleted, userState);
        }
        
        private void OngetUserInformationOperationCompleted(object arg)
        {
            if ((this.getUserInformationCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserInformationCompleted(this, new getUserInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Two strings in and a bool out, read from hasGroupReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("hasGroupReturn")]
        public bool hasGroup(string in0, string in1)
        {
            // The name string and the argument order determine the request; nothing else ties this
            // array to the remote operation.
            var results = Invoke("hasGroup", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }
        
        public void hasGroupAsync(string in0, string in1)
        {
            this.hasGroupAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Uses the same lazy callback pattern, stored in hasGroupOperationCompleted.
        /// </summary>
        public void hasGroupAsync(string in0, string in1, object userState)
        {
            if ((this.hasGroupOperationCompleted == null))
            {
                this.hasGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhasGroupOperationCompleted);
            }
            this.InvokeAsync("hasGroup", new object[] {
                        in0,
                        in1}, this.hasGroupOperationCompleted, userState);
        }
        
        private void OnhasGroupOperationCompleted(object arg)
        {
            if ((this.hasGroupCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hasGroupCompleted(this, new hasGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// in4 carries the base64Binary data type, so the byte array is written as base64 text in
        /// the message. The async overloads lack this attribute but still use it, because
        /// InvokeAsync resolves this method by name.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addProfilePictureReturn")]
        public bool addProfilePicture(string in0, string in1, string in2, string in3, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in4)
        {
            // Five values in signature order. The byte array in4 goes last, where the parameter
            // metadata expects the base64 element.
            var results = Invoke("addProfilePicture", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            return ((bool)(results[0]));
        }
        
        public void addProfilePictureAsync(string in0, string in1, string in2, string in3, byte[] in4)
        {
            this.addProfilePictureAsync(in0, in1, in2, in3, in4, null);
        }
        
        /// <summary>
        /// Hands the byte array to InvokeAsync by reference; the bytes are encoded later, on the
        /// request path.
        /// </summary>
        public void addProfilePictureAsync(string in0, string in1, string in2, string in3, byte[] in4, object userState)
        {
            if ((this.addProfilePictureOperationCompleted == null))
            {
                this.addProfilePictureOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddProfilePictureOperationCompleted);
            }
            this.InvokeAsync("addProfilePicture", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.addProfilePictureOperationCompleted, userState);
        }
        
        private void OnaddProfilePictureOperationCompleted(object arg)
        {
            if ((this.addProfilePictureCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addProfilePictureCompleted(this, new addProfilePictureCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// in2 is an int, sent as an encoded integer, while the other three arguments are strings.
        /// The result is a RemoteBlogEntry object.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getBlogEntryByDayAndTitleReturn")]
        public RemoteBlogEntry getBlogEntryByDayAndTitle(string in0, string in1, int in2, string in3)
        {
            // The int in2 is boxed into the array at index 2. Its position must match the
            // signature, or the value is sent under a different parameter.
            var results = Invoke("getBlogEntryByDayAndTitle", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Casts the reply's first element to RemoteBlogEntry.
            return ((RemoteBlogEntry)(results[0]));
        }
        
        public void getBlogEntryByDayAndTitleAsync(string in0, string in1, int in2, string in3)
        {
            this.getBlogEntryByDayAndTitleAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Delivers the entry through getBlogEntryByDayAndTitleCompleted with the given userState.
        /// </summary>
        public void getBlogEntryByDayAndTitleAsync(string in0, string in1, int in2, string in3, object userState)
        {
            if ((this.getBlogEntryByDayAndTitleOperationCompleted == null))
            {
                this.getBlogEntryByDayAndTitleOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBlogEntryByDayAndTitleOperationCompleted);
            }
            this.InvokeAsync("getBlogEntryByDayAndTitle", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getBlogEntryByDayAndTitleOperationCompleted, userState);
        }
        
        private void OngetBlogEntryByDayAndTitleOperationCompleted(object arg)
        {
            if ((this.getBlogEntryByDayAndTitleCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getBlogEntryByDayAndTitleCompleted(this, new getBlogEntryByDayAndTitleCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// in1 is a long, sent as an encoded long integer, and the result is read as a
        /// RemoteBlogEntry from getBlogEntryReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getBlogEntryReturn")]
        public RemoteBlogEntry getBlogEntry(string in0, long in1)
        {
            // The long in1 is boxed at index 1. Passing an int variable still works, because the
            // parameter type widens it to long before boxing.
            var results = Invoke("getBlogEntry", new object[] {
                        in0,
                        in1});
            // Casts the first result to RemoteBlogEntry, the same type returned by
            // getBlogEntryByDayAndTitle.
            return ((RemoteBlogEntry)(results[0]));
        }
        
        public void getBlogEntryAsync(string in0, long in1)
        {
            this.getBlogEntryAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Creates getBlogEntryOperationCompleted on first use, then starts the call. The entry
        /// arrives later through getBlogEntryCompleted.
        /// </summary>
        public void getBlogEntryAsync(string in0, long in1, object userState)
        {
            if ((this.getBlogEntryOperationCompleted == null))
            {
                this.getBlogEntryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBlogEntryOperationCompleted);
            }
            this.InvokeAsync("getBlogEntry", new object[] {
                        in0,
                        in1}, this.getBlogEntryOperationCompleted, userState);
        }
        
        /// <summary>
        /// The last completion handler in the class, with the same rule as the rest: no subscriber
        /// means the result and any error are dropped.
        /// </summary>
        private void OngetBlogEntryOperationCompleted(object arg)
        {
            if ((this.getBlogEntryCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getBlogEntryCompleted(this, new getBlogEntryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
