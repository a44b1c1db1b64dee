namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2 {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addGlobalPermissionsReturn")]
        public bool addGlobalPermissions(string in0, string[] in1, string in2) {
            object[] results = this.Invoke("addGlobalPermissions", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void addGlobalPermissionsAsync(string in0, string[] in1, string in2) {
            this.addGlobalPermissionsAsync(in0, in1, in2, null);
        }
        
        public void addGlobalPermissionsAsync(string in0, string[] in1, string in2, object userState) {
            if ((this.addGlobalPermissionsOperationCompleted == null)) {
                this.addGlobalPermissionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddGlobalPermissionsOperationCompleted);
            }
            this.InvokeAsync("addGlobalPermissions", new object[] {
                        in0,
                        in1,
                        in2}, this.addGlobalPermissionsOperationCompleted, userState);
        }
        
        private void OnaddGlobalPermissionsOperationCompleted(object arg) {
            if ((this.addGlobalPermissionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addGlobalPermissionsCompleted(this, new addGlobalPermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addGlobalPermissionReturn")]
        public bool addGlobalPermission(string in0, string in1, string in2) {
            object[] results = this.Invoke("addGlobalPermission", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void addGlobalPermissionAsync(string in0, string in1, string in2) {
            this.addGlobalPermissionAsync(in0, in1, in2, null);
        }
        
        public void addGlobalPermissionAsync(string in0, string in1, string in2, object userState) {
            if ((this.addGlobalPermissionOperationCompleted == null)) {
                this.addGlobalPermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddGlobalPermissionOperationCompleted);
            }
            this.InvokeAsync("addGlobalPermission", new object[] {
                        in0,
                        in1,
                        in2}, this.addGlobalPermissionOperationCompleted, userState);
        }
        
        private void OnaddGlobalPermissionOperationCompleted(object arg) {
            if ((this.addGlobalPermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addGlobalPermissionCompleted(this, new addGlobalPermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAnonymousUsePermissionReturn")]
        public bool addAnonymousUsePermission(string in0) {
            object[] results = this.Invoke("addAnonymousUsePermission", new object[] {
                        in0});
            return ((bool)(results[0]));
        }
        
        public void addAnonymousUsePermissionAsync(string in0) {
            this.addAnonymousUsePermissionAsync(in0, null);
        }
        
        public void addAnonymousUsePermissionAsync(string in0, object userState) {
            if ((this.addAnonymousUsePermissionOperationCompleted == null)) {
                this.addAnonymousUsePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAnonymousUsePermissionOperationCompleted);
            }
            this.InvokeAsync("addAnonymousUsePermission", new object[] {
                        in0}, this.addAnonymousUsePermissionOperationCompleted, userState);
        }
        
        private void OnaddAnonymousUsePermissionOperationCompleted(object arg) {
            if ((this.addAnonymousUsePermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addAnonymousUsePermissionCompleted(this, new addAnonymousUsePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAnonymousViewUserProfilePermissionReturn")]
        public bool addAnonymousViewUserProfilePermission(string in0) {
            object[] results = this.Invoke("addAnonymousViewUserProfilePermission", new object[] {
                        in0});
            return ((bool)(results[0]));
        }
        
        public void addAnonymousViewUserProfilePermissionAsync(string in0) {
            this.addAnonymousViewUserProfilePermissionAsync(in0, null);
        }
        
        public void addAnonymousViewUserProfilePermissionAsync(string in0, object userState) {
            if ((this.addAnonymousViewUserProfilePermissionOperationCompleted == null)) {
                this.addAnonymousViewUserProfilePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAnonymousViewUserProfilePermissionOperationCompleted);
            }
            this.InvokeAsync("addAnonymousViewUserProfilePermission", new object[] {
                        in0}, this.addAnonymousViewUserProfilePermissionOperationCompleted, userState);
        }
        
        private void OnaddAnonymousViewUserProfilePermissionOperationCompleted(object arg) {
            if ((this.addAnonymousViewUserProfilePermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addAnonymousViewUserProfilePermissionCompleted(this, new addAnonymousViewUserProfilePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAnonymousViewUserProfilePermissionReturn")]
        public bool removeAnonymousViewUserProfilePermission(string in0) {
            object[] results = this.Invoke("removeAnonymousViewUserProfilePermission", new object[] {
                        in0});
            return ((bool)(results[0]));
        }
        
        public void removeAnonymousViewUserProfilePermissionAsync(string in0) {
            this.removeAnonymousViewUserProfilePermissionAsync(in0, null);
        }
        
        public void removeAnonymousViewUserProfilePermissionAsync(string in0, object userState) {
            if ((this.removeAnonymousViewUserProfilePermissionOperationCompleted == null)) {
                this.removeAnonymousViewUserProfilePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveAnonymousViewUserProfilePermissionOperationCompleted);
            }
            this.InvokeAsync("removeAnonymousViewUserProfilePermission", new object[] {
                        in0}, this.removeAnonymousViewUserProfilePermissionOperationCompleted, userState);
        }
        
        private void OnremoveAnonymousViewUserProfilePermissionOperationCompleted(object arg) {
            if ((this.removeAnonymousViewUserProfilePermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeAnonymousViewUserProfilePermissionCompleted(this, new removeAnonymousViewUserProfilePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeGlobalPermissionReturn")]
        public bool removeGlobalPermission(string in0, string in1, string in2) {
            object[] results = this.Invoke("removeGlobalPermission", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void removeGlobalPermissionAsync(string in0, string in1, string in2) {
            this.removeGlobalPermissionAsync(in0, in1, in2, null);
        }
        
        public void removeGlobalPermissionAsync(string in0, string in1, string in2, object userState) {
            if ((this.removeGlobalPermissionOperationCompleted == null)) {
                this.removeGlobalPermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveGlobalPermissionOperationCompleted);
            }
            this.InvokeAsync("removeGlobalPermission", new object[] {
                        in0,
                        in1,
                        in2}, this.removeGlobalPermissionOperationCompleted, userState);
        }
        
        private void OnremoveGlobalPermissionOperationCompleted(object arg) {
            if ((this.removeGlobalPermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeGlobalPermissionCompleted(this, new removeGlobalPermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addPermissionsToSpaceReturn")]
        public bool addPermissionsToSpace(string in0, string[] in1, string in2, string in3) {
            object[] results = this.Invoke("addPermissionsToSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((bool)(results[0]));
        }
        
        public void addPermissionsToSpaceAsync(string in0, string[] in1, string in2, string in3) {
            this.addPermissionsToSpaceAsync(in0, in1, in2, in3, null);
        }
        
        public void addPermissionsToSpaceAsync(string in0, string[] in1, string in2, string in3, object userState) {
            if ((this.addPermissionsToSpaceOperationCompleted == null)) {
                this.addPermissionsToSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddPermissionsToSpaceOperationCompleted);
            }
            this.InvokeAsync("addPermissionsToSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.addPermissionsToSpaceOperationCompleted, userState);
        }

        private void OnaddPermissionsToSpaceOperationCompleted(object arg) {
            if ((this.addPermissionsToSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addPermissionsToSpaceCompleted(this, new addPermissionsToSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removePermissionFromSpaceReturn")]
        public bool removePermissionFromSpace(string in0, string in1, string in2, string in3) {
            object[] results = this.Invoke("removePermissionFromSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((bool)(results[0]));
        }
        
        public void removePermissionFromSpaceAsync(string in0, string in1, string in2, string in3) {
            this.removePermissionFromSpaceAsync(in0, in1, in2, in3, null);
        }
        
        public void removePermissionFromSpaceAsync(string in0, string in1, string in2, string in3, object userState) {
            if ((this.removePermissionFromSpaceOperationCompleted == null)) {
                this.removePermissionFromSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremovePermissionFromSpaceOperationCompleted);
            }
            this.InvokeAsync("removePermissionFromSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.removePermissionFromSpaceOperationCompleted, userState);
        }
        
        private void OnremovePermissionFromSpaceOperationCompleted(object arg) {
            if ((this.removePermissionFromSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removePermissionFromSpaceCompleted(this, new removePermissionFromSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAnonymousUsePermissionReturn")]
        public bool removeAnonymousUsePermission(string in0) {
            object[] results = this.Invoke("removeAnonymousUsePermission", new object[] {
                        in0});
            return ((bool)(results[0]));
        }
        
        public void removeAnonymousUsePermissionAsync(string in0) {
            this.removeAnonymousUsePermissionAsync(in0, null);
        }
        
        public void removeAnonymousUsePermissionAsync(string in0, object userState) {
            if ((this.removeAnonymousUsePermissionOperationCompleted == null)) {
                this.removeAnonymousUsePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveAnonymousUsePermissionOperationCompleted);
            }
            this.InvokeAsync("removeAnonymousUsePermission", new object[] {
                        in0}, this.removeAnonymousUsePermissionOperationCompleted, userState);
        }
        
        private void OnremoveAnonymousUsePermissionOperationCompleted(object arg) {
            if ((this.removeAnonymousUsePermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeAnonymousUsePermissionCompleted(this, new removeAnonymousUsePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAnonymousPermissionToSpaceReturn")]
        public bool addAnonymousPermissionToSpace(string in0, string in1, string in2) {
            object[] results = this.Invoke("addAnonymousPermissionToSpace", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void addAnonymousPermissionToSpaceAsync(string in0, string in1, string in2) {
            this.addAnonymousPermissionToSpaceAsync(in0, in1, in2, null);
        }
        
        public void addAnonymousPermissionToSpaceAsync(string in0, string in1, string in2, object userState) {
            if ((this.addAnonymousPermissionToSpaceOperationCompleted == null)) {
                this.addAnonymousPermissionToSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAnonymousPermissionToSpaceOperationCompleted);
            }
            this.InvokeAsync("addAnonymousPermissionToSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.addAnonymousPermissionToSpaceOperationCompleted, userState);
        }
        
        private void OnaddAnonymousPermissionToSpaceOperationCompleted(object arg) {
            if ((this.addAnonymousPermissionToSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addAnonymousPermissionToSpaceCompleted(this, new addAnonymousPermissionToSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAnonymousPermissionsToSpaceReturn")]
        public bool addAnonymousPermissionsToSpace(string in0, string[] in1, string in2) {
            object[] results = this.Invoke("addAnonymousPermissionsToSpace", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void addAnonymousPermissionsToSpaceAsync(string in0, string[] in1, string in2) {
            this.addAnonymousPermissionsToSpaceAsync(in0, in1, in2, null);
        }
        
        public void addAnonymousPermissionsToSpaceAsync(string in0, string[] in1, string in2, object userState) {
            if ((this.addAnonymousPermissionsToSpaceOperationCompleted == null)) {
                this.addAnonymousPermissionsToSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAnonymousPermissionsToSpaceOperationCompleted);
            }
            this.InvokeAsync("addAnonymousPermissionsToSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.addAnonymousPermissionsToSpaceOperationCompleted, userState);
        }
        
        private void OnaddAnonymousPermissionsToSpaceOperationCompleted(object arg) {
            if ((this.addAnonymousPermissionsToSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addAnonymousPermissionsToSpaceCompleted(this, new addAnonymousPermissionsToSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAnonymousPermissionFromSpaceReturn")]
        public bool removeAnonymousPermissionFromSpace(string in0, string in1, string in2) {
            object[] results = this.Invoke("removeAnonymousPermissionFromSpace", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void removeAnonymousPermissionFromSpaceAsync(string in0, string in1, string in2) {
            this.removeAnonymousPermissionFromSpaceAsync(in0, in1, in2, null);
        }
        
        public void removeAnonymousPermissionFromSpaceAsync(string in0, string in1, string in2, object userState) {
            if ((this.removeAnonymousPermissionFromSpaceOperationCompleted == null)) {
                this.removeAnonymousPermissionFromSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveAnonymousPermissionFromSpaceOperationCompleted);
            }
            this.InvokeAsync("removeAnonymousPermissionFromSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.removeAnonymousPermissionFromSpaceOperationCompleted, userState);
        }
        
        private void OnremoveAnonymousPermissionFromSpaceOperationCompleted(object arg) {
            if ((this.removeAnonymousPermissionFromSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeAnonymousPermissionFromSpaceCompleted(this, new removeAnonymousPermissionFromSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("convertWikiToStorageFormatReturn")]
        public string convertWikiToStorageFormat(string in0, string in1) {
            object[] results = this.Invoke("convertWikiToStorageFormat", new object[] {
                        in0,
                        in1});
            return ((string)(results[0]));
        }
        
        public void convertWikiToStorageFormatAsync(string in0, string in1) {
            this.convertWikiToStorageFormatAsync(in0, in1, null);
        }
        
        public void convertWikiToStorageFormatAsync(string in0, string in1, object userState) {
            if ((this.convertWikiToStorageFormatOperationCompleted == null)) {
                this.convertWikiToStorageFormatOperationCompleted = new System.Threading.SendOrPostCallback(this.OnconvertWikiToStorageFormatOperationCompleted);
            }
            this.InvokeAsync("convertWikiToStorageFormat", new object[] {
                        in0,
                        in1}, this.convertWikiToStorageFormatOperationCompleted, userState);
        }
        
        private void OnconvertWikiToStorageFormatOperationCompleted(object arg) {
            if ((this.convertWikiToStorageFormatCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.convertWikiToStorageFormatCompleted(this, new convertWikiToStorageFormatCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removePageVersionByIdReturn")]
        public bool removePageVersionById(string in0, long in1) {
            object[] results = this.Invoke("removePageVersionById", new object[] {
                        in0,
                        in1});
            return ((bool)(results[0]));
        }
        
        public void removePageVersionByIdAsync(string in0, long in1) {
            this.removePageVersionByIdAsync(in0, in1, null);
        }
        
        public void removePageVersionByIdAsync(string in0, long in1, object userState) {
            if ((this.removePageVersionByIdOperationCompleted == null)) {
                this.removePageVersionByIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremovePageVersionByIdOperationCompleted);
            }
            this.InvokeAsync("removePageVersionById", new object[] {
                        in0,
                        in1}, this.removePageVersionByIdOperationCompleted, userState);
        }
        
        private void OnremovePageVersionByIdOperationCompleted(object arg) {
            if ((this.removePageVersionByIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removePageVersionByIdCompleted(this, new removePageVersionByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://soaphost.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removePageVersionByVersionReturn")]
        public bool removePageVersionByVersion(string in0, long in1, int in2) {
            object[] results = this.Invoke("removePageVersionByVersion", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void removePageVersionByVersionAsync(string in0, long in1, int in2) {
            this.removePageVersionByVersionAsync(in0, in1, in2, null);
        }
        
        public void removePageVersionByVersionAsync(string in0, long in1, int in2, object userState) {
            if ((this.removePageVersionByVersionOperationCompleted == null)) {
                this.removePageVersionByVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremovePageVersionByVersionOperationCompleted);
            }
            this.InvokeAsync("removePageVersionByVersion", new object[] {
                        in0,
                        in1,
                        in2}, this.removePageVersionByVersionOperationCompleted, userState);
        }
        
        private void OnremovePageVersionByVersionOperationCompleted(object arg) {
            if ((this.removePageVersionByVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removePageVersionByVersionCompleted(this, new removePageVersionByVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://xml.apache.org/xml-soap")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Map {
        
        private mapItem[] itemField;
        
        public mapItem[] item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://xml.apache.org/xml-soap")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class mapItem {
        
        private object keyField;
        
        private object valueField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public object key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public object value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://rpc.confluence.atlassian.com")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(NotPermittedException))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(AuthenticationFailedException))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(VersionMismatchException))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(AlreadyExistsException))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(InvalidSessionException))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class RemoteException {
    }
    
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://rpc.confluence.atlassian.com")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class NotPermittedException : RemoteException {
    }
    
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://rpc.confluence.atlassian.com")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AuthenticationFailedException : RemoteException {
    }
    
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://rpc.confluence.atlassian.com")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class VersionMismatchException : RemoteException {
    }
    
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://rpc.confluence.atlassian.com")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AlreadyExistsException : RemoteException {
    }
}
