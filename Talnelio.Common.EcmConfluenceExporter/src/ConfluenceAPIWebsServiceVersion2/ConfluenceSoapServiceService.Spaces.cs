/*
 * Sends SOAP RPC calls over HTTP through a typed client built on the Invoke and InvokeAsync
 * members inherited from SoapHttpClientProtocol. Each remote operation gets a blocking method, two
 * asynchronous start methods and a private completion handler. A blocking call packs its arguments
 * into an object array in declaration order and sends them under the operation name. It then casts
 * the first slot of the reply back to the declared return type. An asynchronous call caches one
 * SendOrPostCallback per operation in a class field, and that callback later raises the
 * operation's Completed event with a typed event-args object, so the method, field, event and
 * handler names of each operation must stay in step.
 */
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
    public partial class ConfluenceSoapServiceService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Marks storePage as an RPC-style SOAP operation. The request body is written in
        /// RequestNamespace, the reply is read in ResponseNamespace, and SoapElement names the
        /// reply element that holds the return value. Invoke reads these attributes from the method
        /// whose name it is given, so they serve the blocking method and the async overloads alike.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("storePageReturn")]
        public RemotePage storePage(string in0, RemotePage in1)
        {
            // The string passed to Invoke must equal this method's name, because Invoke looks up
            // the attributed method by that name. The array holds in0 then in1 in declaration
            // order, and in RPC style the parameter names become the element names on the wire, so
            // renaming or reordering parameters changes the request. A SOAP fault from the server
            // surfaces as a SoapException thrown by Invoke.
            object[] results = Invoke("storePage", new object[] { in0, in1 });
            // Slot 0 holds the deserialized storePageReturn element, which is cast to RemotePage;
            // it is a fresh object built from the reply, not the in1 that was sent.
            return (RemotePage)results[0];
        }

        /// <summary>
        /// Starts the call with a null userState, so the Completed event cannot tell concurrent
        /// storePage calls apart by state.
        /// </summary>
        public void storePageAsync(string in0, RemotePage in1)
        {
            storePageAsync(in0, in1, null);
        }

        public void storePageAsync(string in0, RemotePage in1, object userState)
        {
            // The delegate is created on first use and kept in the field, so later calls reuse one
            // SendOrPostCallback instead of allocating one per request.
            if (storePageOperationCompleted == null)
            {
                storePageOperationCompleted = new SendOrPostCallback(OnstorePageOperationCompleted);
            }
            // InvokeAsync returns at once. The callback later runs through the
            // SynchronizationContext captured for this call, so in a UI application the Completed
            // handler runs on the thread that started it. userState travels with the call and is
            // the key CancelAsync takes to cancel this one pending call.
            InvokeAsync("storePage", new object[] { in0, in1 }, storePageOperationCompleted, userState);
        }

        private void OnstorePageOperationCompleted(object arg)
        {
            // If nothing subscribes to storePageCompleted, the outcome is discarded, including any
            // error. The check happens when the reply arrives, so handlers must be attached before
            // then.
            if (storePageCompleted != null)
            {
                // InvokeAsync hands its callback an InvokeCompletedEventArgs; the cast recovers
                // the outcome fields from the plain object argument.
                var args = (InvokeCompletedEventArgs)arg;
                // Results, Error, Cancelled and UserState are copied into an event-args type
                // specific to this operation, so a handler for storePage does not receive the
                // untyped base arguments.
                storePageCompleted(this, new storePageCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("purgeFromTrashReturn")]
        public bool purgeFromTrash(string in0, string in1, long in2)
        {
            // For example, purgeFromTrash("a", "b", 42) sends the array {"a", "b", 42L}. The third
            // slot is boxed as a long, matching the declared parameter type used for
            // serialization.
            object[] results = Invoke("purgeFromTrash", new object[] { in0, in1, in2 });
            // The purgeFromTrashReturn element is unboxed to bool. This is an unboxing conversion,
            // so the boxed value in slot 0 must be exactly a bool.
            return (bool)results[0];
        }

        public void purgeFromTrashAsync(string in0, string in1, long in2)
        {
            // The same convenience overload as the other operations: it forwards all three
            // arguments with a null userState.
            purgeFromTrashAsync(in0, in1, in2, null);
        }

        public void purgeFromTrashAsync(string in0, string in1, long in2, object userState)
        {
            // Null only before the first asynchronous purgeFromTrash call on this instance; after
            // that the cached delegate is reused.
            if (purgeFromTrashOperationCompleted == null)
            {
                purgeFromTrashOperationCompleted = new SendOrPostCallback(OnpurgeFromTrashOperationCompleted);
            }
            InvokeAsync("purgeFromTrash", new object[] { in0, in1, in2 }, purgeFromTrashOperationCompleted, userState);
        }

        private void OnpurgeFromTrashOperationCompleted(object arg)
        {
            if (purgeFromTrashCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                // The typed purgeFromTrash args carry the same four outcome values that every
                // handler in this class forwards.
                purgeFromTrashCompleted(this, new purgeFromTrashCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("watchPageReturn")]
        public bool watchPage(string in0, long in1)
        {
            // Here in1 is a long, so watchPage("t", 7) sends {"t", 7L}. An int argument still
            // compiles, because C# widens it to long before it is boxed into the array.
            object[] results = Invoke("watchPage", new object[] { in0, in1 });
            return (bool)results[0];
        }

        public void watchPageAsync(string in0, long in1)
        {
            // Forwards to the state-taking overload with null, so both entry points share one
            // callback field and one event.
            watchPageAsync(in0, in1, null);
        }

        public void watchPageAsync(string in0, long in1, object userState)
        {
            // The same lazy cache as the other operations: one delegate per operation, created the
            // first time watchPage is started asynchronously.
            if (watchPageOperationCompleted == null)
            {
                watchPageOperationCompleted = new SendOrPostCallback(OnwatchPageOperationCompleted);
            }
            InvokeAsync("watchPage", new object[] { in0, in1 }, watchPageOperationCompleted, userState);
        }

        private void OnwatchPageOperationCompleted(object arg)
        {
            // A handler attached after the reply has been posted never sees that reply; only
            // subscribers present when this callback runs are invoked.
            if (watchPageCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                watchPageCompleted(this, new watchPageCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("watchPageForUserReturn")]
        public bool watchPageForUser(string in0, long in1, string in2)
        {
            // The long sits between the two strings, so the array must keep the order in0
            // (string), in1 (long), in2 (string) to match the declared parameter list that the
            // serializer follows.
            object[] results = Invoke("watchPageForUser", new object[] { in0, in1, in2 });
            return (bool)results[0];
        }

        public void watchPageForUserAsync(string in0, long in1, string in2)
        {
            watchPageForUserAsync(in0, in1, in2, null);
        }

        /// <summary>
        /// userState is passed through unchanged and comes back as UserState in the event args,
        /// which lets one handler serve several outstanding calls.
        /// </summary>
        public void watchPageForUserAsync(string in0, long in1, string in2, object userState)
        {
            if (watchPageForUserOperationCompleted == null)
            {
                watchPageForUserOperationCompleted = new SendOrPostCallback(OnwatchPageForUserOperationCompleted);
            }
            InvokeAsync("watchPageForUser", new object[] { in0, in1, in2 }, watchPageForUserOperationCompleted, userState);
        }

        private void OnwatchPageForUserOperationCompleted(object arg)
        {
            if (watchPageForUserCompleted != null)
            {
                // Error is set instead of an exception being thrown here, so failures of the async
                // path reach the caller only through this event.
                var args = (InvokeCompletedEventArgs)arg;
                watchPageForUserCompleted(this, new watchPageForUserCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("watchSpaceReturn")]
        public bool watchSpace(string in0, string in1)
        {
            // Both parameters are strings, and nothing in this method checks them; a null is
            // handed to the serializer as it stands.
            object[] results = Invoke("watchSpace", new object[] { in0, in1 });
            return (bool)results[0];
        }

        public void watchSpaceAsync(string in0, string in1)
        {
            watchSpaceAsync(in0, in1, null);
        }

        public void watchSpaceAsync(string in0, string in1, object userState)
        {
            if (watchSpaceOperationCompleted == null)
            {
                watchSpaceOperationCompleted = new SendOrPostCallback(OnwatchSpaceOperationCompleted);
            }
            // Uses the watchSpace operation name and its own callback field, separate from the
            // page-watch operations above.
            InvokeAsync("watchSpace", new object[] { in0, in1 }, watchSpaceOperationCompleted, userState);
        }

        private void OnwatchSpaceOperationCompleted(object arg)
        {
            if (watchSpaceCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                watchSpaceCompleted(this, new watchSpaceCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("removePageWatchReturn")]
        public bool removePageWatch(string in0, long in1)
        {
            // It has the same shape as watchPage (string, long, returning bool); only the
            // operation name string and the reply element differ.
            object[] results = Invoke("removePageWatch", new object[] { in0, in1 });
            return (bool)results[0];
        }

        public void removePageWatchAsync(string in0, long in1)
        {
            removePageWatchAsync(in0, in1, null);
        }

        public void removePageWatchAsync(string in0, long in1, object userState)
        {
            if (removePageWatchOperationCompleted == null)
            {
                // Created on the first asynchronous removePageWatch call and reused by every later
                // one on this instance.
                removePageWatchOperationCompleted = new SendOrPostCallback(OnremovePageWatchOperationCompleted);
            }
            InvokeAsync("removePageWatch", new object[] { in0, in1 }, removePageWatchOperationCompleted, userState);
        }

        private void OnremovePageWatchOperationCompleted(object arg)
        {
            if (removePageWatchCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                // Results is the same object array the blocking path indexes at slot 0; here it is
                // forwarded without a cast.
                removePageWatchCompleted(this, new removePageWatchCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("removeSpaceWatchReturn")]
        public bool removeSpaceWatch(string in0, string in1)
        {
            // Sends {in0, in1} as two strings and unboxes slot 0 of the removeSpaceWatchReturn
            // reply to bool.
            object[] results = Invoke("removeSpaceWatch", new object[] { in0, in1 });
            return (bool)results[0];
        }

        public void removeSpaceWatchAsync(string in0, string in1)
        {
            removeSpaceWatchAsync(in0, in1, null);
        }

        public void removeSpaceWatchAsync(string in0, string in1, object userState)
        {
            // The null check and assignment run on the calling thread before the request is
            // queued.
            if (removeSpaceWatchOperationCompleted == null)
            {
                removeSpaceWatchOperationCompleted = new SendOrPostCallback(OnremoveSpaceWatchOperationCompleted);
            }
            InvokeAsync("removeSpaceWatch", new object[] { in0, in1 }, removeSpaceWatchOperationCompleted, userState);
        }

        private void OnremoveSpaceWatchOperationCompleted(object arg)
        {
            if (removeSpaceWatchCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                removeSpaceWatchCompleted(this, new removeSpaceWatchCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("removePageWatchForUserReturn")]
        public bool removePageWatchForUser(string in0, long in1, string in2)
        {
            // The argument order is string, long, string, matching watchPageForUser; the three
            // values must stay in this order in the array.
            object[] results = Invoke("removePageWatchForUser", new object[] { in0, in1, in2 });
            return (bool)results[0];
        }

        public void removePageWatchForUserAsync(string in0, long in1, string in2)
        {
            removePageWatchForUserAsync(in0, in1, in2, null);
        }

        public void removePageWatchForUserAsync(string in0, long in1, string in2, object userState)
        {
            if (removePageWatchForUserOperationCompleted == null)
            {
                removePageWatchForUserOperationCompleted = new SendOrPostCallback(OnremovePageWatchForUserOperationCompleted);
            }
            // Queues the call under the operation name; the callback fires once, on success,
            // failure or cancellation.
            InvokeAsync("removePageWatchForUser", new object[] { in0, in1, in2 }, removePageWatchForUserOperationCompleted, userState);
        }

        private void OnremovePageWatchForUserOperationCompleted(object arg)
        {
            if (removePageWatchForUserCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                removePageWatchForUserCompleted(this, new removePageWatchForUserCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("getWatchersForPageReturn")]
        public RemoteUser[] getWatchersForPage(string in0, long in1)
        {
            // Slot 0 is cast to RemoteUser[]. Invoke deserializes the reply using the declared
            // return type of this method, which is why the array cast holds.
            object[] results = Invoke("getWatchersForPage", new object[] { in0, in1 });
            // The array comes from the reply as deserialized, and this method adds no check or
            // copy of it.
            return (RemoteUser[])results[0];
        }

        public void getWatchersForPageAsync(string in0, long in1)
        {
            getWatchersForPageAsync(in0, in1, null);
        }

        public void getWatchersForPageAsync(string in0, long in1, object userState)
        {
            if (getWatchersForPageOperationCompleted == null)
            {
                getWatchersForPageOperationCompleted = new SendOrPostCallback(OngetWatchersForPageOperationCompleted);
            }
            InvokeAsync("getWatchersForPage", new object[] { in0, in1 }, getWatchersForPageOperationCompleted, userState);
        }

        private void OngetWatchersForPageOperationCompleted(object arg)
        {
            if (getWatchersForPageCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                getWatchersForPageCompleted(this, new getWatchersForPageCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("isWatchingSpaceForTypeReturn")]
        public bool isWatchingSpaceForType(string in0, string in1, string in2, string in3)
        {
            // Four string arguments go out as {in0, in1, in2, in3}. Because all four have the same
            // type, the compiler cannot catch swapped arguments.
            object[] results = Invoke("isWatchingSpaceForType", new object[] { in0, in1, in2, in3 });
            return (bool)results[0];
        }

        public void isWatchingSpaceForTypeAsync(string in0, string in1, string in2, string in3)
        {
            // Forwards all four strings with a null userState.
            isWatchingSpaceForTypeAsync(in0, in1, in2, in3, null);
        }

        public void isWatchingSpaceForTypeAsync(string in0, string in1, string in2, string in3, object userState)
        {
            if (isWatchingSpaceForTypeOperationCompleted == null)
            {
                isWatchingSpaceForTypeOperationCompleted = new SendOrPostCallback(OnisWatchingSpaceForTypeOperationCompleted);
            }
            // The array here must match the four-string order of the blocking method, since both
            // go to the same operation.
            InvokeAsync("isWatchingSpaceForType", new object[] { in0, in1, in2, in3 }, isWatchingSpaceForTypeOperationCompleted, userState);
        }

        private void OnisWatchingSpaceForTypeOperationCompleted(object arg)
        {
            if (isWatchingSpaceForTypeCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                isWatchingSpaceForTypeCompleted(this, new isWatchingSpaceForTypeCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("getWatchersForSpaceReturn")]
        public RemoteUser[] getWatchersForSpace(string in0, string in1)
        {
            // Same parameter shape as watchSpace, but slot 0 is cast to RemoteUser[] rather than
            // unboxed to bool.
            object[] results = Invoke("getWatchersForSpace", new object[] { in0, in1 });
            return (RemoteUser[])results[0];
        }

        public void getWatchersForSpaceAsync(string in0, string in1)
        {
            getWatchersForSpaceAsync(in0, in1, null);
        }

        public void getWatchersForSpaceAsync(string in0, string in1, object userState)
        {
            if (getWatchersForSpaceOperationCompleted == null)
            {
                getWatchersForSpaceOperationCompleted = new SendOrPostCallback(OngetWatchersForSpaceOperationCompleted);
            }
            InvokeAsync("getWatchersForSpace", new object[] { in0, in1 }, getWatchersForSpaceOperationCompleted, userState);
        }

        private void OngetWatchersForSpaceOperationCompleted(object arg)
        {
            if (getWatchersForSpaceCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                getWatchersForSpaceCompleted(this, new getWatchersForSpaceCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("getSpacePermissionSetsReturn")]
        public RemoteSpacePermissionSet[] getSpacePermissionSets(string in0, string in1)
        {
            // Slot 0 is cast to an array of RemoteSpacePermissionSet; compare
            // getSpacePermissionSet below, which returns one element.
            object[] results = Invoke("getSpacePermissionSets", new object[] { in0, in1 });
            return (RemoteSpacePermissionSet[])results[0];
        }

        public void getSpacePermissionSetsAsync(string in0, string in1)
        {
            getSpacePermissionSetsAsync(in0, in1, null);
        }

        public void getSpacePermissionSetsAsync(string in0, string in1, object userState)
        {
            if (getSpacePermissionSetsOperationCompleted == null)
            {
                getSpacePermissionSetsOperationCompleted = new SendOrPostCallback(OngetSpacePermissionSetsOperationCompleted);
            }
            // Starts getSpacePermissionSets with the shared cached callback; the typed event args
            // later carry the array reply.
            InvokeAsync("getSpacePermissionSets", new object[] { in0, in1 }, getSpacePermissionSetsOperationCompleted, userState);
        }

        private void OngetSpacePermissionSetsOperationCompleted(object arg)
        {
            if (getSpacePermissionSetsCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                getSpacePermissionSetsCompleted(this, new getSpacePermissionSetsCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("getSpacePermissionSetReturn")]
        public RemoteSpacePermissionSet getSpacePermissionSet(string in0, string in1, string in2)
        {
            // Returns a single RemoteSpacePermissionSet, unlike getSpacePermissionSets above,
            // which casts to an array. The two differ in operation name, in reply element and in
            // this cast, and also take three strings here instead of two.
            object[] results = Invoke("getSpacePermissionSet", new object[] { in0, in1, in2 });
            return (RemoteSpacePermissionSet)results[0];
        }

        public void getSpacePermissionSetAsync(string in0, string in1, string in2)
        {
            getSpacePermissionSetAsync(in0, in1, in2, null);
        }

        public void getSpacePermissionSetAsync(string in0, string in1, string in2, object userState)
        {
            if (getSpacePermissionSetOperationCompleted == null)
            {
                getSpacePermissionSetOperationCompleted = new SendOrPostCallback(OngetSpacePermissionSetOperationCompleted);
            }
            // The three strings go out in declaration order under the singular operation name.
            InvokeAsync("getSpacePermissionSet", new object[] { in0, in1, in2 }, getSpacePermissionSetOperationCompleted, userState);
        }

        private void OngetSpacePermissionSetOperationCompleted(object arg)
        {
            if (getSpacePermissionSetCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                getSpacePermissionSetCompleted(this, new getSpacePermissionSetCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addSpaceWithDefaultPermissionsReturn")]
        public RemoteSpace addSpaceWithDefaultPermissions(string in0, RemoteSpace in1)
        {
            // Sends a RemoteSpace object as in1; the serializer writes its members into the
            // request, and slot 0 of the reply is read back as a new RemoteSpace.
            object[] results = Invoke("addSpaceWithDefaultPermissions", new object[] { in0, in1 });
            return (RemoteSpace)results[0];
        }

        public void addSpaceWithDefaultPermissionsAsync(string in0, RemoteSpace in1)
        {
            addSpaceWithDefaultPermissionsAsync(in0, in1, null);
        }

        public void addSpaceWithDefaultPermissionsAsync(string in0, RemoteSpace in1, object userState)
        {
            // The field is specific to addSpaceWithDefaultPermissions, so its completions never
            // reach the storeSpace or addPersonalSpace events.
            if (addSpaceWithDefaultPermissionsOperationCompleted == null)
            {
                addSpaceWithDefaultPermissionsOperationCompleted = new SendOrPostCallback(OnaddSpaceWithDefaultPermissionsOperationCompleted);
            }
            InvokeAsync("addSpaceWithDefaultPermissions", new object[] { in0, in1 }, addSpaceWithDefaultPermissionsOperationCompleted, userState);
        }

        private void OnaddSpaceWithDefaultPermissionsOperationCompleted(object arg)
        {
            if (addSpaceWithDefaultPermissionsCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                addSpaceWithDefaultPermissionsCompleted(this, new addSpaceWithDefaultPermissionsCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("storeSpaceReturn")]
        public RemoteSpace storeSpace(string in0, RemoteSpace in1)
        {
            // It has the same signature as addSpaceWithDefaultPermissions; only the operation name
            // and reply element tell them apart, so the string here must stay "storeSpace".
            object[] results = Invoke("storeSpace", new object[] { in0, in1 });
            return (RemoteSpace)results[0];
        }

        public void storeSpaceAsync(string in0, RemoteSpace in1)
        {
            storeSpaceAsync(in0, in1, null);
        }

        public void storeSpaceAsync(string in0, RemoteSpace in1, object userState)
        {
            if (storeSpaceOperationCompleted == null)
            {
                storeSpaceOperationCompleted = new SendOrPostCallback(OnstoreSpaceOperationCompleted);
            }
            // Starts storeSpace with the cached callback; the RemoteSpace reply is delivered
            // through storeSpaceCompleted.
            InvokeAsync("storeSpace", new object[] { in0, in1 }, storeSpaceOperationCompleted, userState);
        }

        private void OnstoreSpaceOperationCompleted(object arg)
        {
            if (storeSpaceCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                storeSpaceCompleted(this, new storeSpaceCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addSpaceGroupReturn")]
        public RemoteSpaceGroup addSpaceGroup(string in0, RemoteSpaceGroup in1)
        {
            // Sends a RemoteSpaceGroup object and casts the addSpaceGroupReturn reply back to
            // RemoteSpaceGroup.
            object[] results = Invoke("addSpaceGroup", new object[] { in0, in1 });
            return (RemoteSpaceGroup)results[0];
        }

        public void addSpaceGroupAsync(string in0, RemoteSpaceGroup in1)
        {
            addSpaceGroupAsync(in0, in1, null);
        }

        public void addSpaceGroupAsync(string in0, RemoteSpaceGroup in1, object userState)
        {
            if (addSpaceGroupOperationCompleted == null)
            {
                addSpaceGroupOperationCompleted = new SendOrPostCallback(OnaddSpaceGroupOperationCompleted);
            }
            // The state-taking overload queues the call; the two-argument overload reaches this
            // code with userState null.
            InvokeAsync("addSpaceGroup", new object[] { in0, in1 }, addSpaceGroupOperationCompleted, userState);
        }

        private void OnaddSpaceGroupOperationCompleted(object arg)
        {
            if (addSpaceGroupCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                addSpaceGroupCompleted(this, new addSpaceGroupCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addPersonalSpaceWithDefaultPermissionsReturn")]
        public RemoteSpace addPersonalSpaceWithDefaultPermissions(string in0, RemoteSpace in1, string in2)
        {
            // The array is {in0, in1, in2} with the RemoteSpace object in the middle slot,
            // matching the declared parameter order.
            object[] results = Invoke("addPersonalSpaceWithDefaultPermissions", new object[] { in0, in1, in2 });
            return (RemoteSpace)results[0];
        }

        public void addPersonalSpaceWithDefaultPermissionsAsync(string in0, RemoteSpace in1, string in2)
        {
            addPersonalSpaceWithDefaultPermissionsAsync(in0, in1, in2, null);
        }

        public void addPersonalSpaceWithDefaultPermissionsAsync(string in0, RemoteSpace in1, string in2, object userState)
        {
            // Follows the same first-use caching as every other operation in this class.
            if (addPersonalSpaceWithDefaultPermissionsOperationCompleted == null)
            {
                addPersonalSpaceWithDefaultPermissionsOperationCompleted = new SendOrPostCallback(OnaddPersonalSpaceWithDefaultPermissionsOperationCompleted);
            }
            InvokeAsync("addPersonalSpaceWithDefaultPermissions", new object[] { in0, in1, in2 }, addPersonalSpaceWithDefaultPermissionsOperationCompleted, userState);
        }

        private void OnaddPersonalSpaceWithDefaultPermissionsOperationCompleted(object arg)
        {
            if (addPersonalSpaceWithDefaultPermissionsCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                addPersonalSpaceWithDefaultPermissionsCompleted(this, new addPersonalSpaceWithDefaultPermissionsCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addPersonalSpaceReturn")]
        public RemoteSpace addPersonalSpace(string in0, RemoteSpace in1, string in2)
        {
            // It has the same parameter shape as addPersonalSpaceWithDefaultPermissions; only the
            // operation name string and the reply element differ, so this string alone selects
            // which operation runs.
            object[] results = Invoke("addPersonalSpace", new object[] { in0, in1, in2 });
            return (RemoteSpace)results[0];
        }

        public void addPersonalSpaceAsync(string in0, RemoteSpace in1, string in2)
        {
            addPersonalSpaceAsync(in0, in1, in2, null);
        }

        public void addPersonalSpaceAsync(string in0, RemoteSpace in1, string in2, object userState)
        {
            if (addPersonalSpaceOperationCompleted == null)
            {
                addPersonalSpaceOperationCompleted = new SendOrPostCallback(OnaddPersonalSpaceOperationCompleted);
            }
            // Queues addPersonalSpace; its result reaches only addPersonalSpaceCompleted.
            InvokeAsync("addPersonalSpace", new object[] { in0, in1, in2 }, addPersonalSpaceOperationCompleted, userState);
        }

        private void OnaddPersonalSpaceOperationCompleted(object arg)
        {
            if (addPersonalSpaceCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                addPersonalSpaceCompleted(this, new addPersonalSpaceCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("getSpaceLevelPermissionsReturn")]
        public string[] getSpaceLevelPermissions(string in0)
        {
            // This is the only operation here with a single argument: the array holds just in0,
            // and slot 0 of the reply is cast to a string array.
            object[] results = Invoke("getSpaceLevelPermissions", new object[] { in0 });
            return (string[])results[0];
        }

        public void getSpaceLevelPermissionsAsync(string in0)
        {
            // With one real parameter, the short overload passes just in0 and a null userState.
            getSpaceLevelPermissionsAsync(in0, null);
        }

        public void getSpaceLevelPermissionsAsync(string in0, object userState)
        {
            if (getSpaceLevelPermissionsOperationCompleted == null)
            {
                getSpaceLevelPermissionsOperationCompleted = new SendOrPostCallback(OngetSpaceLevelPermissionsOperationCompleted);
            }
            // The one-element array must match the single parameter of the blocking method above.
            InvokeAsync("getSpaceLevelPermissions", new object[] { in0 }, getSpaceLevelPermissionsOperationCompleted, userState);
        }

        private void OngetSpaceLevelPermissionsOperationCompleted(object arg)
        {
            if (getSpaceLevelPermissionsCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                getSpaceLevelPermissionsCompleted(this, new getSpaceLevelPermissionsCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }

        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "http://confluence.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addPermissionToSpaceReturn")]
        public bool addPermissionToSpace(string in0, string in1, string in2, string in3)
        {
            // Four strings go out as {in0, in1, in2, in3} and slot 0 is unboxed to bool. As with
            // isWatchingSpaceForType, swapped string arguments still compile.
            object[] results = Invoke("addPermissionToSpace", new object[] { in0, in1, in2, in3 });
            return (bool)results[0];
        }

        public void addPermissionToSpaceAsync(string in0, string in1, string in2, string in3)
        {
            addPermissionToSpaceAsync(in0, in1, in2, in3, null);
        }

        public void addPermissionToSpaceAsync(string in0, string in1, string in2, string in3, object userState)
        {
            // Created on the first asynchronous addPermissionToSpace call and kept for later ones.
            if (addPermissionToSpaceOperationCompleted == null)
            {
                addPermissionToSpaceOperationCompleted = new SendOrPostCallback(OnaddPermissionToSpaceOperationCompleted);
            }
            InvokeAsync("addPermissionToSpace", new object[] { in0, in1, in2, in3 }, addPermissionToSpaceOperationCompleted, userState);
        }

        private void OnaddPermissionToSpaceOperationCompleted(object arg)
        {
            // As in every handler here, an outcome with no subscriber is dropped without any other
            // report.
            if (addPermissionToSpaceCompleted != null)
            {
                var args = (InvokeCompletedEventArgs)arg;
                // Passes the bool reply, any error, the cancel flag and the caller's state on in
                // addPermissionToSpace's own event-args type.
                addPermissionToSpaceCompleted(this, new addPermissionToSpaceCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
            }
        }
    }
}
