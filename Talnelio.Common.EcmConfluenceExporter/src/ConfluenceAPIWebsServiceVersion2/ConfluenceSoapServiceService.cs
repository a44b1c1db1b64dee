#pragma warning disable 1591

namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2 {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="confluenceservice-v2SoapBinding", Namespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemoteException))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Vector))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemotePageHistory))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemoteNodeStatus))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemoteContentSummary))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemotePermission))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemoteContentPermission))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(AbstractRemotePageSummary))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemoteSpaceSummary))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemoteSearchResult))]
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback search1OperationCompleted;
        
        private System.Threading.SendOrPostCallback getSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback getCommentOperationCompleted;
        
        private System.Threading.SendOrPostCallback getServerInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback loginOperationCompleted;
        
        private System.Threading.SendOrPostCallback logoutOperationCompleted;
        
        private System.Threading.SendOrPostCallback getChildrenOperationCompleted;
        
        private System.Threading.SendOrPostCallback renameUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback getUserByNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback getUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback getUserByKeyOperationCompleted;
        
        private System.Threading.SendOrPostCallback addUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback addUser1OperationCompleted;
        
        private System.Threading.SendOrPostCallback getGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback addGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback deactivateUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback reactivateUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback setEnableWysiwygOperationCompleted;
        
        private System.Threading.SendOrPostCallback getLabelsByDetailOperationCompleted;
        
        private System.Threading.SendOrPostCallback getMostPopularLabelsOperationCompleted;
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="search1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("searchReturn")]
        public RemoteSearchResult[] search(string in0, string in1, int in2) {
            object[] results = this.Invoke("search1", new object[] {
                        in0,
                        in1,
                        in2});
            return ((RemoteSearchResult[])(results[0]));
        }
        
        /// <remarks/>
        public void search1Async(string in0, string in1, int in2) {
            this.search1Async(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void search1Async(string in0, string in1, int in2, object userState) {
            if ((this.search1OperationCompleted == null)) {
                this.search1OperationCompleted = new System.Threading.SendOrPostCallback(this.Onsearch1OperationCompleted);
            }
            this.InvokeAsync("search1", new object[] {
                        in0,
                        in1,
                        in2}, this.search1OperationCompleted, userState);
        }
        
        private void Onsearch1OperationCompleted(object arg) {
            if ((this.search1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.search1Completed(this, new search1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpaceReturn")]
        public RemoteSpace getSpace(string in0, string in1) {
            object[] results = this.Invoke("getSpace", new object[] {
                        in0,
                        in1});
            return ((RemoteSpace)(results[0]));
        }
        
        /// <remarks/>
        public void getSpaceAsync(string in0, string in1) {
            this.getSpaceAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getSpaceAsync(string in0, string in1, object userState) {
            if ((this.getSpaceOperationCompleted == null)) {
                this.getSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpaceOperationCompleted);
            }
            this.InvokeAsync("getSpace", new object[] {
                        in0,
                        in1}, this.getSpaceOperationCompleted, userState);
        }
        
        private void OngetSpaceOperationCompleted(object arg) {
            if ((this.getSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSpaceCompleted(this, new getSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCommentReturn")]
        public RemoteComment getComment(string in0, long in1) {
            object[] results = this.Invoke("getComment", new object[] {
                        in0,
                        in1});
            return ((RemoteComment)(results[0]));
        }
        
        /// <remarks/>
        public void getCommentAsync(string in0, long in1) {
            this.getCommentAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getCommentAsync(string in0, long in1, object userState) {
            if ((this.getCommentOperationCompleted == null)) {
                this.getCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCommentOperationCompleted);
            }
            this.InvokeAsync("getComment", new object[] {
                        in0,
                        in1}, this.getCommentOperationCompleted, userState);
        }
        
        private void OngetCommentOperationCompleted(object arg) {
            if ((this.getCommentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getCommentCompleted(this, new getCommentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getServerInfoReturn")]
        public RemoteServerInfo getServerInfo(string in0) {
            object[] results = this.Invoke("getServerInfo", new object[] {
                        in0});
            return ((RemoteServerInfo)(results[0]));
        }
        
        /// <remarks/>
        public void getServerInfoAsync(string in0) {
            this.getServerInfoAsync(in0, null);
        }
        
        /// <remarks/>
        public void getServerInfoAsync(string in0, object userState) {
            if ((this.getServerInfoOperationCompleted == null)) {
                this.getServerInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetServerInfoOperationCompleted);
            }
            this.InvokeAsync("getServerInfo", new object[] {
                        in0}, this.getServerInfoOperationCompleted, userState);
        }
        
        private void OngetServerInfoOperationCompleted(object arg) {
            if ((this.getServerInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getServerInfoCompleted(this, new getServerInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("loginReturn")]
        public string login(string in0, string in1) {
            object[] results = this.Invoke("login", new object[] {
                        in0,
                        in1});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void loginAsync(string in0, string in1) {
            this.loginAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void loginAsync(string in0, string in1, object userState) {
            if ((this.loginOperationCompleted == null)) {
                this.loginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnloginOperationCompleted);
            }
            this.InvokeAsync("login", new object[] {
                        in0,
                        in1}, this.loginOperationCompleted, userState);
        }
        
        private void OnloginOperationCompleted(object arg) {
            if ((this.loginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.loginCompleted(this, new loginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("logoutReturn")]
        public bool logout(string in0) {
            object[] results = this.Invoke("logout", new object[] {
                        in0});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void logoutAsync(string in0) {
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
                this.logoutCompleted(this, new logoutCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getChildrenReturn")]
        public RemotePageSummary[] getChildren(string in0, long in1) {
            object[] results = this.Invoke("getChildren", new object[] {
                        in0,
                        in1});
            return ((RemotePageSummary[])(results[0]));
        }
        
        /// <remarks/>
        public void getChildrenAsync(string in0, long in1) {
            this.getChildrenAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getChildrenAsync(string in0, long in1, object userState) {
            if ((this.getChildrenOperationCompleted == null)) {
                this.getChildrenOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetChildrenOperationCompleted);
            }
            this.InvokeAsync("getChildren", new object[] {
                        in0,
                        in1}, this.getChildrenOperationCompleted, userState);
        }
        
        private void OngetChildrenOperationCompleted(object arg) {
            if ((this.getChildrenCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getChildrenCompleted(this, new getChildrenCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("renameUserReturn")]
        public bool renameUser(string in0, string in1, string in2) {
            object[] results = this.Invoke("renameUser", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void renameUserAsync(string in0, string in1, string in2) {
            this.renameUserAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void renameUserAsync(string in0, string in1, string in2, object userState) {
            if ((this.renameUserOperationCompleted == null)) {
                this.renameUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrenameUserOperationCompleted);
            }
            this.InvokeAsync("renameUser", new object[] {
                        in0,
                        in1,
                        in2}, this.renameUserOperationCompleted, userState);
        }
        
        private void OnrenameUserOperationCompleted(object arg) {
            if ((this.renameUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.renameUserCompleted(this, new renameUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserByNameReturn")]
        public RemoteConfluenceUser getUserByName(string in0, string in1) {
            object[] results = this.Invoke("getUserByName", new object[] {
                        in0,
                        in1});
            return ((RemoteConfluenceUser)(results[0]));
        }
        
        /// <remarks/>
        public void getUserByNameAsync(string in0, string in1) {
            this.getUserByNameAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getUserByNameAsync(string in0, string in1, object userState) {
            if ((this.getUserByNameOperationCompleted == null)) {
                this.getUserByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserByNameOperationCompleted);
            }
            this.InvokeAsync("getUserByName", new object[] {
                        in0,
                        in1}, this.getUserByNameOperationCompleted, userState);
        }
        
        private void OngetUserByNameOperationCompleted(object arg) {
            if ((this.getUserByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserByNameCompleted(this, new getUserByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserReturn")]
        public RemoteUser getUser(string in0, string in1) {
            object[] results = this.Invoke("getUser", new object[] {
                        in0,
                        in1});
            return ((RemoteUser)(results[0]));
        }
        
        /// <remarks/>
        public void getUserAsync(string in0, string in1) {
            this.getUserAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getUserAsync(string in0, string in1, object userState) {
            if ((this.getUserOperationCompleted == null)) {
                this.getUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserOperationCompleted);
            }
            this.InvokeAsync("getUser", new object[] {
                        in0,
                        in1}, this.getUserOperationCompleted, userState);
        }
        
        private void OngetUserOperationCompleted(object arg) {
            if ((this.getUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserCompleted(this, new getUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserByKeyReturn")]
        public RemoteConfluenceUser getUserByKey(string in0, string in1) {
            object[] results = this.Invoke("getUserByKey", new object[] {
                        in0,
                        in1});
            return ((RemoteConfluenceUser)(results[0]));
        }
        
        /// <remarks/>
        public void getUserByKeyAsync(string in0, string in1) {
            this.getUserByKeyAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getUserByKeyAsync(string in0, string in1, object userState) {
            if ((this.getUserByKeyOperationCompleted == null)) {
                this.getUserByKeyOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserByKeyOperationCompleted);
            }
            this.InvokeAsync("getUserByKey", new object[] {
                        in0,
                        in1}, this.getUserByKeyOperationCompleted, userState);
        }
        
        private void OngetUserByKeyOperationCompleted(object arg) {
            if ((this.getUserByKeyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserByKeyCompleted(this, new getUserByKeyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        public void addUser(string in0, RemoteUser in1, string in2) {
            this.Invoke("addUser", new object[] {
                        in0,
                        in1,
                        in2});
        }
        
        /// <remarks/>
        public void addUserAsync(string in0, RemoteUser in1, string in2) {
            this.addUserAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void addUserAsync(string in0, RemoteUser in1, string in2, object userState) {
            if ((this.addUserOperationCompleted == null)) {
                this.addUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddUserOperationCompleted);
            }
            this.InvokeAsync("addUser", new object[] {
                        in0,
                        in1,
                        in2}, this.addUserOperationCompleted, userState);
        }
        
        private void OnaddUserOperationCompleted(object arg) {
            if ((this.addUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addUserCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.WebMethodAttribute(MessageName="addUser1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        public void addUser(string in0, RemoteUser in1, string in2, bool in3) {
            this.Invoke("addUser1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
        }
        
        /// <remarks/>
        public void addUser1Async(string in0, RemoteUser in1, string in2, bool in3) {
            this.addUser1Async(in0, in1, in2, in3, null);
        }
        
        /// <remarks/>
        public void addUser1Async(string in0, RemoteUser in1, string in2, bool in3, object userState) {
            if ((this.addUser1OperationCompleted == null)) {
                this.addUser1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddUser1OperationCompleted);
            }
            this.InvokeAsync("addUser1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.addUser1OperationCompleted, userState);
        }
        
        private void OnaddUser1OperationCompleted(object arg) {
            if ((this.addUser1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addUser1Completed(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getGroupsReturn")]
        public string[] getGroups(string in0) {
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
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addGroupReturn")]
        public bool addGroup(string in0, string in1) {
            object[] results = this.Invoke("addGroup", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void addGroupAsync(string in0, string in1) {
            this.addGroupAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void addGroupAsync(string in0, string in1, object userState) {
            if ((this.addGroupOperationCompleted == null)) {
                this.addGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddGroupOperationCompleted);
            }
            this.InvokeAsync("addGroup", new object[] {
                        in0,
                        in1}, this.addGroupOperationCompleted, userState);
        }
        
        private void OnaddGroupOperationCompleted(object arg) {
            if ((this.addGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addGroupCompleted(this, new addGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeGroupReturn")]
        public bool removeGroup(string in0, string in1, string in2) {
            object[] results = this.Invoke("removeGroup", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeGroupAsync(string in0, string in1, string in2) {
            this.removeGroupAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void removeGroupAsync(string in0, string in1, string in2, object userState) {
            if ((this.removeGroupOperationCompleted == null)) {
                this.removeGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveGroupOperationCompleted);
            }
            this.InvokeAsync("removeGroup", new object[] {
                        in0,
                        in1,
                        in2}, this.removeGroupOperationCompleted, userState);
        }
        
        private void OnremoveGroupOperationCompleted(object arg) {
            if ((this.removeGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeGroupCompleted(this, new removeGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeUserReturn")]
        public bool removeUser(string in0, string in1) {
            object[] results = this.Invoke("removeUser", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeUserAsync(string in0, string in1) {
            this.removeUserAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void removeUserAsync(string in0, string in1, object userState) {
            if ((this.removeUserOperationCompleted == null)) {
                this.removeUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveUserOperationCompleted);
            }
            this.InvokeAsync("removeUser", new object[] {
                        in0,
                        in1}, this.removeUserOperationCompleted, userState);
        }
        
        private void OnremoveUserOperationCompleted(object arg) {
            if ((this.removeUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeUserCompleted(this, new removeUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("deactivateUserReturn")]
        public bool deactivateUser(string in0, string in1) {
            object[] results = this.Invoke("deactivateUser", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void deactivateUserAsync(string in0, string in1) {
            this.deactivateUserAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void deactivateUserAsync(string in0, string in1, object userState) {
            if ((this.deactivateUserOperationCompleted == null)) {
                this.deactivateUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeactivateUserOperationCompleted);
            }
            this.InvokeAsync("deactivateUser", new object[] {
                        in0,
                        in1}, this.deactivateUserOperationCompleted, userState);
        }
        
        private void OndeactivateUserOperationCompleted(object arg) {
            if ((this.deactivateUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deactivateUserCompleted(this, new deactivateUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("reactivateUserReturn")]
        public bool reactivateUser(string in0, string in1) {
            object[] results = this.Invoke("reactivateUser", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void reactivateUserAsync(string in0, string in1) {
            this.reactivateUserAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void reactivateUserAsync(string in0, string in1, object userState) {
            if ((this.reactivateUserOperationCompleted == null)) {
                this.reactivateUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnreactivateUserOperationCompleted);
            }
            this.InvokeAsync("reactivateUser", new object[] {
                        in0,
                        in1}, this.reactivateUserOperationCompleted, userState);
        }
        
        private void OnreactivateUserOperationCompleted(object arg) {
            if ((this.reactivateUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.reactivateUserCompleted(this, new reactivateUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setEnableWysiwygReturn")]
        public bool setEnableWysiwyg(string in0, bool in1) {
            object[] results = this.Invoke("setEnableWysiwyg", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void setEnableWysiwygAsync(string in0, bool in1) {
            this.setEnableWysiwygAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void setEnableWysiwygAsync(string in0, bool in1, object userState) {
            if ((this.setEnableWysiwygOperationCompleted == null)) {
                this.setEnableWysiwygOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetEnableWysiwygOperationCompleted);
            }
            this.InvokeAsync("setEnableWysiwyg", new object[] {
                        in0,
                        in1}, this.setEnableWysiwygOperationCompleted, userState);
        }
        
        private void OnsetEnableWysiwygOperationCompleted(object arg) {
            if ((this.setEnableWysiwygCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setEnableWysiwygCompleted(this, new setEnableWysiwygCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelsByDetailReturn")]
        public RemoteLabel[] getLabelsByDetail(string in0, string in1, string in2, string in3, string in4) {
            object[] results = this.Invoke("getLabelsByDetail", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getLabelsByDetailAsync(string in0, string in1, string in2, string in3, string in4) {
            this.getLabelsByDetailAsync(in0, in1, in2, in3, in4, null);
        }
        
        /// <remarks/>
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
        
        private void OngetLabelsByDetailOperationCompleted(object arg) {
            if ((this.getLabelsByDetailCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getLabelsByDetailCompleted(this, new getLabelsByDetailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getMostPopularLabelsReturn")]
        public RemoteLabel[] getMostPopularLabels(string in0, int in1) {
            object[] results = this.Invoke("getMostPopularLabels", new object[] {
                        in0,
                        in1});
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getMostPopularLabelsAsync(string in0, int in1) {
            this.getMostPopularLabelsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getMostPopularLabelsAsync(string in0, int in1, object userState) {
            if ((this.getMostPopularLabelsOperationCompleted == null)) {
                this.getMostPopularLabelsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetMostPopularLabelsOperationCompleted);
            }
            this.InvokeAsync("getMostPopularLabels", new object[] {
                        in0,
                        in1}, this.getMostPopularLabelsOperationCompleted, userState);
        }
        
        private void OngetMostPopularLabelsOperationCompleted(object arg) {
            if ((this.getMostPopularLabelsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getMostPopularLabelsCompleted(this, new getMostPopularLabelsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://confluence-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getMostPopularLabelsInSpaceReturn")]
        public RemoteLabel[] getMostPopularLabelsInSpace(string in0, string in1, int in2) {
            object[] results = this.Invoke("getMostPopularLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2});
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getMostPopularLabelsInSpaceAsync(string in0, string in1, int in2) {
            this.getMostPopularLabelsInSpaceAsync(in0, in1, in2, null);
        }
    }
}

#pragma warning restore 1591
