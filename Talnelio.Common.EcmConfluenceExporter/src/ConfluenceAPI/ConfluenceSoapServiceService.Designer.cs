namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPI {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="confluenceservice-v1SoapBinding", Namespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemoteException))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Vector))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemotePermission))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemoteSearchResult))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemoteNodeStatus))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemotePageHistory))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemoteSpaceSummary))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(AbstractRemotePageSummary))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(RemoteContentPermission))]
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback getServerInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback addUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback getUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback loginOperationCompleted;
        
        private System.Threading.SendOrPostCallback isPluginEnabledOperationCompleted;
        
        private System.Threading.SendOrPostCallback installPluginOperationCompleted;
        
        private System.Threading.SendOrPostCallback getClusterInformationOperationCompleted;
        
        private System.Threading.SendOrPostCallback addCommentOperationCompleted;
        
        private System.Threading.SendOrPostCallback getCommentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getAttachmentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback addAttachmentOperationCompleted;
        
        private System.Threading.SendOrPostCallback addAttachment1OperationCompleted;
        
        private System.Threading.SendOrPostCallback removeAttachmentOperationCompleted;
        
        private System.Threading.SendOrPostCallback getContentPermissionSetOperationCompleted;
        
        private System.Threading.SendOrPostCallback getContentPermissionSetsOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeCommentOperationCompleted;
        
        private System.Threading.SendOrPostCallback getDescendentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getAncestorsOperationCompleted;
        
        private System.Threading.SendOrPostCallback logoutOperationCompleted;
        
        private System.Threading.SendOrPostCallback getAttachmentOperationCompleted;
        
        private System.Threading.SendOrPostCallback getRelatedLabelsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getSpacesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getSpaceGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback getSpaceGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback convertToPersonalSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback getPagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback setContentPermissionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback moveAttachmentOperationCompleted;
        
        private System.Threading.SendOrPostCallback editCommentOperationCompleted;
        
        private System.Threading.SendOrPostCallback getTopLevelPagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback getAttachmentDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback deactivateUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback reactivateUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback addSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback getRecentlyUsedLabelsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getRecentlyUsedLabelsInSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback getMostPopularLabelsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getMostPopularLabelsInSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback setEnableWysiwygOperationCompleted;
        
        private System.Threading.SendOrPostCallback addGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback getPermissionsForUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeAllPermissionsForGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeSpaceGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback getRelatedLabelsInSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback getSpacesContainingContentWithLabelOperationCompleted;
        
        private System.Threading.SendOrPostCallback getSpacesWithLabelOperationCompleted;
        
        private System.Threading.SendOrPostCallback getLabelsByDetailOperationCompleted;
        
        private System.Threading.SendOrPostCallback movePageToTopLevelOperationCompleted;
        
        private System.Threading.SendOrPostCallback movePageOperationCompleted;
        
        private System.Threading.SendOrPostCallback renderContentOperationCompleted;
        
        private System.Threading.SendOrPostCallback renderContent1OperationCompleted;
        
        private System.Threading.SendOrPostCallback exportSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback exportSpace1OperationCompleted;
        
        private System.Threading.SendOrPostCallback hasUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback getUserGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getPageHistoryOperationCompleted;
        
        private System.Threading.SendOrPostCallback removePageOperationCompleted;
        
        private System.Threading.SendOrPostCallback storePageOperationCompleted;
        
        private System.Threading.SendOrPostCallback updatePageOperationCompleted;
        
        private System.Threading.SendOrPostCallback getSpacesInGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback storeSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback addSpaceGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback addPersonalSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback getSpaceLevelPermissionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback addPermissionToSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback addGlobalPermissionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback addGlobalPermissionOperationCompleted;
        
        private System.Threading.SendOrPostCallback addAnonymousUsePermissionOperationCompleted;
        
        private System.Threading.SendOrPostCallback addAnonymousViewUserProfilePermissionOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeAnonymousViewUserProfilePermissionOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeGlobalPermissionOperationCompleted;
        
        private System.Threading.SendOrPostCallback addPermissionsToSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback removePermissionFromSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback editUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback addUserToGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeUserFromGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback getActiveUsersOperationCompleted;
        
        private System.Threading.SendOrPostCallback changeMyPasswordOperationCompleted;
        
        private System.Threading.SendOrPostCallback changeUserPasswordOperationCompleted;
        
        private System.Threading.SendOrPostCallback setUserInformationOperationCompleted;
        
        private System.Threading.SendOrPostCallback getUserInformationOperationCompleted;
        
        private System.Threading.SendOrPostCallback hasGroupOperationCompleted;
        
        private System.Threading.SendOrPostCallback addProfilePictureOperationCompleted;
        
        private System.Threading.SendOrPostCallback getBlogEntryByDayAndTitleOperationCompleted;
        
        private System.Threading.SendOrPostCallback getBlogEntryOperationCompleted;
        
        private System.Threading.SendOrPostCallback getBlogEntriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback storeBlogEntryOperationCompleted;
        
        private System.Threading.SendOrPostCallback exportSiteOperationCompleted;
        
        private System.Threading.SendOrPostCallback flushIndexQueueOperationCompleted;
        
        private System.Threading.SendOrPostCallback clearIndexQueueOperationCompleted;
        
        private System.Threading.SendOrPostCallback getClusterNodeStatusesOperationCompleted;
        
        private System.Threading.SendOrPostCallback importSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback setEnableAnonymousAccessOperationCompleted;
        
        private System.Threading.SendOrPostCallback getLabelsByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback getLabelContentByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback getLabelContentByNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback getLabelContentByObjectOperationCompleted;
        
        private System.Threading.SendOrPostCallback addLabelByNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback addLabelByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback addLabelByObjectOperationCompleted;
        
        private System.Threading.SendOrPostCallback addLabelByNameToSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeLabelByNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeLabelByIdOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeLabelByObjectOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeLabelByNameFromSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeAnonymousUsePermissionOperationCompleted;
        
        private System.Threading.SendOrPostCallback addAnonymousPermissionToSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback addAnonymousPermissionsToSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback removeAnonymousPermissionFromSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback getPagePermissionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback getPermissionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback searchOperationCompleted;
        
        private System.Threading.SendOrPostCallback search1OperationCompleted;
        
        private System.Threading.SendOrPostCallback getSpaceOperationCompleted;
        
        private System.Threading.SendOrPostCallback getCommentOperationCompleted;
        
        private System.Threading.SendOrPostCallback getPageOperationCompleted;
        private System.Threading.SendOrPostCallback getPage1OperationCompleted;
        private System.Threading.SendOrPostCallback getChildrenOperationCompleted;
        private bool useDefaultCredentialsSetExplicitly;
        
        public ConfluenceSoapServiceService() {
            this.Url = global::Talnelio.Common.EcmConfluenceExporter.Properties.Settings.Default.Talnelio_Common_EcmConfluenceExporter_ConfluenceAPI_ConfluenceSoapServiceService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event getServerInfoCompletedEventHandler getServerInfoCompleted;
        
        public event addUserCompletedEventHandler addUserCompleted;
        
        public event getUserCompletedEventHandler getUserCompleted;
        
        public event loginCompletedEventHandler loginCompleted;
        
        public event isPluginEnabledCompletedEventHandler isPluginEnabledCompleted;
        
        public event installPluginCompletedEventHandler installPluginCompleted;
        
        public event getClusterInformationCompletedEventHandler getClusterInformationCompleted;
        
        public event addCommentCompletedEventHandler addCommentCompleted;
        
        public event getCommentsCompletedEventHandler getCommentsCompleted;
        
        public event getAttachmentsCompletedEventHandler getAttachmentsCompleted;
        
        public event addAttachmentCompletedEventHandler addAttachmentCompleted;
        
        public event addAttachment1CompletedEventHandler addAttachment1Completed;
        
        public event removeAttachmentCompletedEventHandler removeAttachmentCompleted;
        
        public event getContentPermissionSetCompletedEventHandler getContentPermissionSetCompleted;
        
        public event getContentPermissionSetsCompletedEventHandler getContentPermissionSetsCompleted;
        
        public event removeCommentCompletedEventHandler removeCommentCompleted;
        
        public event getDescendentsCompletedEventHandler getDescendentsCompleted;
        
        public event getAncestorsCompletedEventHandler getAncestorsCompleted;
        
        public event logoutCompletedEventHandler logoutCompleted;
        
        public event getAttachmentCompletedEventHandler getAttachmentCompleted;
        
        public event getRelatedLabelsCompletedEventHandler getRelatedLabelsCompleted;
        
        public event getSpacesCompletedEventHandler getSpacesCompleted;
        
        public event getSpaceGroupCompletedEventHandler getSpaceGroupCompleted;
        
        public event getSpaceGroupsCompletedEventHandler getSpaceGroupsCompleted;
        
        public event removeSpaceCompletedEventHandler removeSpaceCompleted;
        
        public event convertToPersonalSpaceCompletedEventHandler convertToPersonalSpaceCompleted;
        
        public event getPagesCompletedEventHandler getPagesCompleted;
        
        public event getGroupsCompletedEventHandler getGroupsCompleted;
        
        public event setContentPermissionsCompletedEventHandler setContentPermissionsCompleted;
        
        public event moveAttachmentCompletedEventHandler moveAttachmentCompleted;
        
        public event editCommentCompletedEventHandler editCommentCompleted;
        
        public event getTopLevelPagesCompletedEventHandler getTopLevelPagesCompleted;
        
        public event getAttachmentDataCompletedEventHandler getAttachmentDataCompleted;
        
        public event removeUserCompletedEventHandler removeUserCompleted;
        
        public event deactivateUserCompletedEventHandler deactivateUserCompleted;
        
        public event reactivateUserCompletedEventHandler reactivateUserCompleted;
        
        public event removeGroupCompletedEventHandler removeGroupCompleted;
        
        public event addSpaceCompletedEventHandler addSpaceCompleted;
        
        public event getRecentlyUsedLabelsCompletedEventHandler getRecentlyUsedLabelsCompleted;
        
        public event getRecentlyUsedLabelsInSpaceCompletedEventHandler getRecentlyUsedLabelsInSpaceCompleted;
        
        public event getMostPopularLabelsCompletedEventHandler getMostPopularLabelsCompleted;
        
        public event getMostPopularLabelsInSpaceCompletedEventHandler getMostPopularLabelsInSpaceCompleted;
        
        public event setEnableWysiwygCompletedEventHandler setEnableWysiwygCompleted;
        
        public event addGroupCompletedEventHandler addGroupCompleted;
        
        public event getPermissionsForUserCompletedEventHandler getPermissionsForUserCompleted;
        
        public event removeAllPermissionsForGroupCompletedEventHandler removeAllPermissionsForGroupCompleted;
        
        public event removeSpaceGroupCompletedEventHandler removeSpaceGroupCompleted;
        
        public event getRelatedLabelsInSpaceCompletedEventHandler getRelatedLabelsInSpaceCompleted;
        
        public event getSpacesContainingContentWithLabelCompletedEventHandler getSpacesContainingContentWithLabelCompleted;
        
        public event getSpacesWithLabelCompletedEventHandler getSpacesWithLabelCompleted;
        
        public event getLabelsByDetailCompletedEventHandler getLabelsByDetailCompleted;
        
        public event movePageToTopLevelCompletedEventHandler movePageToTopLevelCompleted;
        
        public event movePageCompletedEventHandler movePageCompleted;
        
        public event renderContentCompletedEventHandler renderContentCompleted;
        
        public event renderContent1CompletedEventHandler renderContent1Completed;
        
        public event exportSpaceCompletedEventHandler exportSpaceCompleted;
        
        public event exportSpace1CompletedEventHandler exportSpace1Completed;
        
        public event hasUserCompletedEventHandler hasUserCompleted;
        
        public event getUserGroupsCompletedEventHandler getUserGroupsCompleted;
        
        public event getPageHistoryCompletedEventHandler getPageHistoryCompleted;
        
        public event removePageCompletedEventHandler removePageCompleted;
        
        public event storePageCompletedEventHandler storePageCompleted;
        
        public event updatePageCompletedEventHandler updatePageCompleted;
        
        public event getSpacesInGroupCompletedEventHandler getSpacesInGroupCompleted;
        
        public event storeSpaceCompletedEventHandler storeSpaceCompleted;
        
        public event addSpaceGroupCompletedEventHandler addSpaceGroupCompleted;
        
        public event addPersonalSpaceCompletedEventHandler addPersonalSpaceCompleted;
        
        public event getSpaceLevelPermissionsCompletedEventHandler getSpaceLevelPermissionsCompleted;
        
        public event addPermissionToSpaceCompletedEventHandler addPermissionToSpaceCompleted;
        
        public event addGlobalPermissionsCompletedEventHandler addGlobalPermissionsCompleted;
        
        public event addGlobalPermissionCompletedEventHandler addGlobalPermissionCompleted;
        
        public event addAnonymousUsePermissionCompletedEventHandler addAnonymousUsePermissionCompleted;
        
        public event addAnonymousViewUserProfilePermissionCompletedEventHandler addAnonymousViewUserProfilePermissionCompleted;
        
        public event removeAnonymousViewUserProfilePermissionCompletedEventHandler removeAnonymousViewUserProfilePermissionCompleted;
        
        public event removeGlobalPermissionCompletedEventHandler removeGlobalPermissionCompleted;
        
        public event addPermissionsToSpaceCompletedEventHandler addPermissionsToSpaceCompleted;
        
        public event removePermissionFromSpaceCompletedEventHandler removePermissionFromSpaceCompleted;
        
        public event editUserCompletedEventHandler editUserCompleted;
        
        public event addUserToGroupCompletedEventHandler addUserToGroupCompleted;
        
        public event removeUserFromGroupCompletedEventHandler removeUserFromGroupCompleted;
        
        public event getActiveUsersCompletedEventHandler getActiveUsersCompleted;
        
        public event changeMyPasswordCompletedEventHandler changeMyPasswordCompleted;
        
        public event changeUserPasswordCompletedEventHandler changeUserPasswordCompleted;
        
        public event setUserInformationCompletedEventHandler setUserInformationCompleted;
        
        public event getUserInformationCompletedEventHandler getUserInformationCompleted;
        
        public event hasGroupCompletedEventHandler hasGroupCompleted;
        
        public event addProfilePictureCompletedEventHandler addProfilePictureCompleted;
        
        public event getBlogEntryByDayAndTitleCompletedEventHandler getBlogEntryByDayAndTitleCompleted;
        
        public event getBlogEntryCompletedEventHandler getBlogEntryCompleted;
        
        public event getBlogEntriesCompletedEventHandler getBlogEntriesCompleted;
        
        public event storeBlogEntryCompletedEventHandler storeBlogEntryCompleted;
        
        public event exportSiteCompletedEventHandler exportSiteCompleted;
        
        public event flushIndexQueueCompletedEventHandler flushIndexQueueCompleted;
        
        public event clearIndexQueueCompletedEventHandler clearIndexQueueCompleted;
        
        public event getClusterNodeStatusesCompletedEventHandler getClusterNodeStatusesCompleted;
        
        public event importSpaceCompletedEventHandler importSpaceCompleted;
        
        public event setEnableAnonymousAccessCompletedEventHandler setEnableAnonymousAccessCompleted;
        
        public event getLabelsByIdCompletedEventHandler getLabelsByIdCompleted;
        
        public event getLabelContentByIdCompletedEventHandler getLabelContentByIdCompleted;
        
        public event getLabelContentByNameCompletedEventHandler getLabelContentByNameCompleted;
        
        public event getLabelContentByObjectCompletedEventHandler getLabelContentByObjectCompleted;
        
        public event addLabelByNameCompletedEventHandler addLabelByNameCompleted;
        
        public event addLabelByIdCompletedEventHandler addLabelByIdCompleted;
        
        public event addLabelByObjectCompletedEventHandler addLabelByObjectCompleted;
        
        public event addLabelByNameToSpaceCompletedEventHandler addLabelByNameToSpaceCompleted;
        
        public event removeLabelByNameCompletedEventHandler removeLabelByNameCompleted;
        
        public event removeLabelByIdCompletedEventHandler removeLabelByIdCompleted;
        
        public event removeLabelByObjectCompletedEventHandler removeLabelByObjectCompleted;
        
        public event removeLabelByNameFromSpaceCompletedEventHandler removeLabelByNameFromSpaceCompleted;
        
        public event removeAnonymousUsePermissionCompletedEventHandler removeAnonymousUsePermissionCompleted;
        
        public event addAnonymousPermissionToSpaceCompletedEventHandler addAnonymousPermissionToSpaceCompleted;
        
        public event addAnonymousPermissionsToSpaceCompletedEventHandler addAnonymousPermissionsToSpaceCompleted;
        
        public event removeAnonymousPermissionFromSpaceCompletedEventHandler removeAnonymousPermissionFromSpaceCompleted;
        
        public event getPagePermissionsCompletedEventHandler getPagePermissionsCompleted;
        
        public event getPermissionsCompletedEventHandler getPermissionsCompleted;
        
        public event searchCompletedEventHandler searchCompleted;
        
        public event search1CompletedEventHandler search1Completed;
        
        public event getSpaceCompletedEventHandler getSpaceCompleted;
        
        public event getCommentCompletedEventHandler getCommentCompleted;
        
        public event getPageCompletedEventHandler getPageCompleted;
        
        public event getPage1CompletedEventHandler getPage1Completed;
        
        public event getChildrenCompletedEventHandler getChildrenCompleted;

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getServerInfoReturn")]
        public RemoteServerInfo getServerInfo(string in0) {
            object[] results = this.Invoke("getServerInfo", new object[] { in0});
            return ((RemoteServerInfo)(results[0]));
        }

        public void getServerInfoAsync(string in0) {
            this.getServerInfoAsync(in0, null);
        }

        public void getServerInfoAsync(string in0, object userState) {
            if ((this.getServerInfoOperationCompleted == null)) {
                this.getServerInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetServerInfoOperationCompleted);
            }
            this.InvokeAsync("getServerInfo", new object[] { in0}, this.getServerInfoOperationCompleted, userState);
        }

        private void OngetServerInfoOperationCompleted(object arg) {
            if ((this.getServerInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getServerInfoCompleted(this, new getServerInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        public void addUser(string in0, RemoteUser in1, string in2) {
            this.Invoke("addUser", new object[] { in0, in1, in2});
        }

        public void addUserAsync(string in0, RemoteUser in1, string in2) {
            this.addUserAsync(in0, in1, in2, null);
        }

        public void addUserAsync(string in0, RemoteUser in1, string in2, object userState) {
            if ((this.addUserOperationCompleted == null)) {
                this.addUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddUserOperationCompleted);
            }
            this.InvokeAsync("addUser", new object[] { in0, in1, in2}, this.addUserOperationCompleted, userState);
        }

        private void OnaddUserOperationCompleted(object arg) {
            if ((this.addUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addUserCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserReturn")]
        public RemoteUser getUser(string in0, string in1) {
            object[] results = this.Invoke("getUser", new object[] { in0, in1});
            return ((RemoteUser)(results[0]));
        }

        public void getUserAsync(string in0, string in1) {
            this.getUserAsync(in0, in1, null);
        }

        public void getUserAsync(string in0, string in1, object userState) {
            if ((this.getUserOperationCompleted == null)) {
                this.getUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserOperationCompleted);
            }
            this.InvokeAsync("getUser", new object[] { in0, in1}, this.getUserOperationCompleted, userState);
        }

        private void OngetUserOperationCompleted(object arg) {
            if ((this.getUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserCompleted(this, new getUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("loginReturn")]
        public string login(string in0, string in1) {
            object[] results = this.Invoke("login", new object[] { in0, in1});
            return ((string)(results[0]));
        }

        public void loginAsync(string in0, string in1) {
            this.loginAsync(in0, in1, null);
        }

        public void loginAsync(string in0, string in1, object userState) {
            if ((this.loginOperationCompleted == null)) {
                this.loginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnloginOperationCompleted);
            }
            this.InvokeAsync("login", new object[] { in0, in1}, this.loginOperationCompleted, userState);
        }

        private void OnloginOperationCompleted(object arg) {
            if ((this.loginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.loginCompleted(this, new loginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("isPluginEnabledReturn")]
        public bool isPluginEnabled(string in0, string in1) {
            object[] results = this.Invoke("isPluginEnabled", new object[] { in0, in1});
            return ((bool)(results[0]));
        }

        public void isPluginEnabledAsync(string in0, string in1) {
            this.isPluginEnabledAsync(in0, in1, null);
        }

        public void isPluginEnabledAsync(string in0, string in1, object userState) {
            if ((this.isPluginEnabledOperationCompleted == null)) {
                this.isPluginEnabledOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisPluginEnabledOperationCompleted);
            }
            this.InvokeAsync("isPluginEnabled", new object[] { in0, in1}, this.isPluginEnabledOperationCompleted, userState);
        }

        private void OnisPluginEnabledOperationCompleted(object arg) {
            if ((this.isPluginEnabledCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.isPluginEnabledCompleted(this, new isPluginEnabledCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("installPluginReturn")]
        public bool installPlugin(string in0, string in1, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in2) {
            object[] results = this.Invoke("installPlugin", new object[] { in0, in1, in2});
            return ((bool)(results[0]));
        }

        public void installPluginAsync(string in0, string in1, byte[] in2) {
            this.installPluginAsync(in0, in1, in2, null);
        }

        public void installPluginAsync(string in0, string in1, byte[] in2, object userState) {
            if ((this.installPluginOperationCompleted == null)) {
                this.installPluginOperationCompleted = new System.Threading.SendOrPostCallback(this.OninstallPluginOperationCompleted);
            }
            this.InvokeAsync("installPlugin", new object[] { in0, in1, in2}, this.installPluginOperationCompleted, userState);
        }

        private void OninstallPluginOperationCompleted(object arg) {
            if ((this.installPluginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.installPluginCompleted(this, new installPluginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("getClusterInformationReturn")]
        public RemoteClusterInformation getClusterInformation(string in0) {
            object[] results = this.Invoke("getClusterInformation", new object[] { in0});
            return ((RemoteClusterInformation)(results[0]));
        }

        public void getClusterInformationAsync(string in0) {
            this.getClusterInformationAsync(in0, null);
        }

        public void getClusterInformationAsync(string in0, object userState) {
            if ((this.getClusterInformationOperationCompleted == null)) {
                this.getClusterInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetClusterInformationOperationCompleted);
            }
            this.InvokeAsync("getClusterInformation", new object[] { in0}, this.getClusterInformationOperationCompleted, userState);
        }

        private void OngetClusterInformationOperationCompleted(object arg) {
            if ((this.getClusterInformationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getClusterInformationCompleted(this, new getClusterInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        [return: System.Xml.Serialization.SoapElementAttribute("addCommentReturn")]
        public RemoteComment addComment(string in0, RemoteComment in1) {
            object[] results = this.Invoke("addComment", new object[] { in0, in1});
            return ((RemoteComment)(results[0]));
        }
    }
}
