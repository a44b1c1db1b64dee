using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;

#pragma warning disable 1591

namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "confluenceservice-v2SoapBinding", Namespace = "http://wiki-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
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
        
        private System.Threading.SendOrPostCallback getPermissionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback searchOperationCompleted;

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

        private System.Threading.SendOrPostCallback getMostPopularLabelsInSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback getRecentlyUsedLabelsOperationCompleted;

        private System.Threading.SendOrPostCallback getRecentlyUsedLabelsInSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback getRelatedLabelsOperationCompleted;

        private System.Threading.SendOrPostCallback getRelatedLabelsInSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback getSpacesContainingContentWithLabelOperationCompleted;

        private System.Threading.SendOrPostCallback getSpacesWithLabelOperationCompleted;

        private System.Threading.SendOrPostCallback updatePageOperationCompleted;

        private System.Threading.SendOrPostCallback getPageOperationCompleted;

        private System.Threading.SendOrPostCallback getPage1OperationCompleted;

        private System.Threading.SendOrPostCallback isPluginEnabledOperationCompleted;

        private System.Threading.SendOrPostCallback getClusterInformationOperationCompleted;

        private System.Threading.SendOrPostCallback addAttachmentOperationCompleted;

        private System.Threading.SendOrPostCallback addAttachment1OperationCompleted;

        private System.Threading.SendOrPostCallback removeAttachmentOperationCompleted;

        private System.Threading.SendOrPostCallback getContentPermissionSetOperationCompleted;

        private System.Threading.SendOrPostCallback getContentPermissionSetsOperationCompleted;

        private System.Threading.SendOrPostCallback getCommentsOperationCompleted;

        private System.Threading.SendOrPostCallback addCommentOperationCompleted;

        private System.Threading.SendOrPostCallback removeCommentOperationCompleted;

        private System.Threading.SendOrPostCallback getDescendentsOperationCompleted;

        private System.Threading.SendOrPostCallback getAncestorsOperationCompleted;

        private System.Threading.SendOrPostCallback getAttachmentsOperationCompleted;

        private System.Threading.SendOrPostCallback getAttachmentOperationCompleted;

        private System.Threading.SendOrPostCallback getSpaceStatusOperationCompleted;

        private System.Threading.SendOrPostCallback getPagesOperationCompleted;

        private System.Threading.SendOrPostCallback getPagePermissionsOperationCompleted;

        private System.Threading.SendOrPostCallback getSpacesOperationCompleted;

        private System.Threading.SendOrPostCallback setContentPermissionsOperationCompleted;

        private System.Threading.SendOrPostCallback moveAttachmentOperationCompleted;

        private System.Threading.SendOrPostCallback getTopLevelPagesOperationCompleted;

        private System.Threading.SendOrPostCallback getAttachmentDataOperationCompleted;

        private System.Threading.SendOrPostCallback editCommentOperationCompleted;

        private System.Threading.SendOrPostCallback isWatchingSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback isWatchingPageOperationCompleted;

        private System.Threading.SendOrPostCallback emptyTrashOperationCompleted;

        private System.Threading.SendOrPostCallback getTrashContentsOperationCompleted;

        private System.Threading.SendOrPostCallback removeSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback addUserToGroupOperationCompleted;

        private System.Threading.SendOrPostCallback installPluginOperationCompleted;

        private System.Threading.SendOrPostCallback getSpaceGroupOperationCompleted;

        private System.Threading.SendOrPostCallback setSpaceStatusOperationCompleted;

        private System.Threading.SendOrPostCallback getPermissionsForUserOperationCompleted;

        private System.Threading.SendOrPostCallback removeSpaceGroupOperationCompleted;

        private System.Threading.SendOrPostCallback getSpaceGroupsOperationCompleted;

        private System.Threading.SendOrPostCallback removeAllPermissionsForGroupOperationCompleted;

        private System.Threading.SendOrPostCallback renderContentOperationCompleted;

        private System.Threading.SendOrPostCallback renderContent1OperationCompleted;

        private System.Threading.SendOrPostCallback movePageToTopLevelOperationCompleted;

        private System.Threading.SendOrPostCallback isDarkFeatureEnabledOperationCompleted;

        private System.Threading.SendOrPostCallback hasGroupOperationCompleted;

        private System.Threading.SendOrPostCallback exportSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback exportSpace1OperationCompleted;

        private System.Threading.SendOrPostCallback removeUserFromGroupOperationCompleted;

        private System.Threading.SendOrPostCallback getUserGroupsOperationCompleted;

        private System.Threading.SendOrPostCallback addSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback hasUserOperationCompleted;

        private System.Threading.SendOrPostCallback editUserOperationCompleted;

        private System.Threading.SendOrPostCallback isActiveUserOperationCompleted;

        private System.Threading.SendOrPostCallback getActiveUsersOperationCompleted;

        private System.Threading.SendOrPostCallback changeMyPasswordOperationCompleted;

        private System.Threading.SendOrPostCallback changeUserPasswordOperationCompleted;

        private System.Threading.SendOrPostCallback setUserInformationOperationCompleted;

        private System.Threading.SendOrPostCallback getUserInformationOperationCompleted;

        private System.Threading.SendOrPostCallback setUserPreferenceBooleanOperationCompleted;

        private System.Threading.SendOrPostCallback getUserPreferenceBooleanOperationCompleted;

        private System.Threading.SendOrPostCallback setUserPreferenceLongOperationCompleted;

        private System.Threading.SendOrPostCallback getUserPreferenceLongOperationCompleted;

        private System.Threading.SendOrPostCallback setUserPreferenceStringOperationCompleted;

        private System.Threading.SendOrPostCallback getUserPreferenceStringOperationCompleted;

        private System.Threading.SendOrPostCallback addProfilePictureOperationCompleted;

        private System.Threading.SendOrPostCallback renameUsersOperationCompleted;

        private System.Threading.SendOrPostCallback getSpacesInGroupOperationCompleted;

        private System.Threading.SendOrPostCallback exportSiteOperationCompleted;

        private System.Threading.SendOrPostCallback performBackupOperationCompleted;

        private System.Threading.SendOrPostCallback flushIndexQueueOperationCompleted;

        private System.Threading.SendOrPostCallback clearIndexQueueOperationCompleted;

        private System.Threading.SendOrPostCallback getClusterNodeStatusesOperationCompleted;

        private System.Threading.SendOrPostCallback importSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback isPluginInstalledOperationCompleted;

        private System.Threading.SendOrPostCallback setEnableAnonymousAccessOperationCompleted;

        private System.Threading.SendOrPostCallback getLabelsByIdOperationCompleted;

        private System.Threading.SendOrPostCallback getLabelContentByIdOperationCompleted;

        private System.Threading.SendOrPostCallback getLabelContentByNameOperationCompleted;

        private System.Threading.SendOrPostCallback getLabelContentByObjectOperationCompleted;

        private System.Threading.SendOrPostCallback getBlogEntryByDayAndTitleOperationCompleted;

        private System.Threading.SendOrPostCallback getBlogEntryByDateAndTitleOperationCompleted;

        private System.Threading.SendOrPostCallback getBlogEntryOperationCompleted;

        private System.Threading.SendOrPostCallback getBlogEntriesOperationCompleted;

        private System.Threading.SendOrPostCallback storeBlogEntryOperationCompleted;

        private System.Threading.SendOrPostCallback addLabelByNameOperationCompleted;

        private System.Threading.SendOrPostCallback addLabelByIdOperationCompleted;

        private System.Threading.SendOrPostCallback addLabelByObjectOperationCompleted;

        private System.Threading.SendOrPostCallback addLabelByNameToSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback removeLabelByNameOperationCompleted;

        private System.Threading.SendOrPostCallback removeLabelByIdOperationCompleted;

        private System.Threading.SendOrPostCallback removeLabelByObjectOperationCompleted;

        private System.Threading.SendOrPostCallback removeLabelByNameFromSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback getPageSummaryOperationCompleted;

        private System.Threading.SendOrPostCallback getPageSummary1OperationCompleted;

        private System.Threading.SendOrPostCallback getPageHistoryOperationCompleted;

        private System.Threading.SendOrPostCallback movePageOperationCompleted;

        private System.Threading.SendOrPostCallback removePageOperationCompleted;

        private System.Threading.SendOrPostCallback storePageOperationCompleted;

        private System.Threading.SendOrPostCallback purgeFromTrashOperationCompleted;

        private System.Threading.SendOrPostCallback watchPageOperationCompleted;

        private System.Threading.SendOrPostCallback watchPageForUserOperationCompleted;

        private System.Threading.SendOrPostCallback watchSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback removePageWatchOperationCompleted;

        private System.Threading.SendOrPostCallback removeSpaceWatchOperationCompleted;

        private System.Threading.SendOrPostCallback removePageWatchForUserOperationCompleted;

        private System.Threading.SendOrPostCallback getWatchersForPageOperationCompleted;

        private System.Threading.SendOrPostCallback isWatchingSpaceForTypeOperationCompleted;

        private System.Threading.SendOrPostCallback getWatchersForSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback getSpacePermissionSetsOperationCompleted;

        private System.Threading.SendOrPostCallback getSpacePermissionSetOperationCompleted;

        private System.Threading.SendOrPostCallback addSpaceWithDefaultPermissionsOperationCompleted;

        private System.Threading.SendOrPostCallback storeSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback addSpaceGroupOperationCompleted;

        private System.Threading.SendOrPostCallback addPersonalSpaceWithDefaultPermissionsOperationCompleted;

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

        private System.Threading.SendOrPostCallback removeAnonymousUsePermissionOperationCompleted;

        private System.Threading.SendOrPostCallback addAnonymousPermissionToSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback addAnonymousPermissionsToSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback removeAnonymousPermissionFromSpaceOperationCompleted;

        private System.Threading.SendOrPostCallback convertWikiToStorageFormatOperationCompleted;

        private System.Threading.SendOrPostCallback removePageVersionByIdOperationCompleted;

        private System.Threading.SendOrPostCallback removePageVersionByVersionOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;
        
        public ConfluenceSoapServiceService() {
            this.Url = global::Talnelio.Common.EcmConfluenceExporter.Properties.Settings.Default.Talnelio_Common_EcmConfluenceExporter_ConfluenceAPIWebsServiceVersion2_ConfluenceSoapServiceService;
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
        
        public event getPermissionsCompletedEventHandler getPermissionsCompleted;
        
        public event searchCompletedEventHandler searchCompleted;

        public event search1CompletedEventHandler search1Completed;

        public event getSpaceCompletedEventHandler getSpaceCompleted;

        public event getCommentCompletedEventHandler getCommentCompleted;

        public event getServerInfoCompletedEventHandler getServerInfoCompleted;

        public event loginCompletedEventHandler loginCompleted;

        public event logoutCompletedEventHandler logoutCompleted;

        public event getChildrenCompletedEventHandler getChildrenCompleted;

        public event renameUserCompletedEventHandler renameUserCompleted;

        public event getUserByNameCompletedEventHandler getUserByNameCompleted;

        public event getUserCompletedEventHandler getUserCompleted;

        public event getUserByKeyCompletedEventHandler getUserByKeyCompleted;

        public event addUserCompletedEventHandler addUserCompleted;

        public event addUser1CompletedEventHandler addUser1Completed;

        public event getGroupsCompletedEventHandler getGroupsCompleted;

        public event addGroupCompletedEventHandler addGroupCompleted;

        public event removeGroupCompletedEventHandler removeGroupCompleted;

        public event removeUserCompletedEventHandler removeUserCompleted;

        public event deactivateUserCompletedEventHandler deactivateUserCompleted;

        public event reactivateUserCompletedEventHandler reactivateUserCompleted;

        public event setEnableWysiwygCompletedEventHandler setEnableWysiwygCompleted;

        public event getLabelsByDetailCompletedEventHandler getLabelsByDetailCompleted;

        public event getMostPopularLabelsCompletedEventHandler getMostPopularLabelsCompleted;

        public event getMostPopularLabelsInSpaceCompletedEventHandler getMostPopularLabelsInSpaceCompleted;

        public event getRecentlyUsedLabelsCompletedEventHandler getRecentlyUsedLabelsCompleted;

        public event getRecentlyUsedLabelsInSpaceCompletedEventHandler getRecentlyUsedLabelsInSpaceCompleted;

        public event getRelatedLabelsCompletedEventHandler getRelatedLabelsCompleted;

        public event getRelatedLabelsInSpaceCompletedEventHandler getRelatedLabelsInSpaceCompleted;

        public event getSpacesContainingContentWithLabelCompletedEventHandler getSpacesContainingContentWithLabelCompleted;

        public event getSpacesWithLabelCompletedEventHandler getSpacesWithLabelCompleted;

        public event updatePageCompletedEventHandler updatePageCompleted;

        public event getPageCompletedEventHandler getPageCompleted;

        public event getPage1CompletedEventHandler getPage1Completed;

        public event isPluginEnabledCompletedEventHandler isPluginEnabledCompleted;

        public event getClusterInformationCompletedEventHandler getClusterInformationCompleted;

        public event addAttachmentCompletedEventHandler addAttachmentCompleted;

        public event addAttachment1CompletedEventHandler addAttachment1Completed;

        public event removeAttachmentCompletedEventHandler removeAttachmentCompleted;

        public event getContentPermissionSetCompletedEventHandler getContentPermissionSetCompleted;

        public event getContentPermissionSetsCompletedEventHandler getContentPermissionSetsCompleted;

        public event getCommentsCompletedEventHandler getCommentsCompleted;

        public event addCommentCompletedEventHandler addCommentCompleted;

        public event removeCommentCompletedEventHandler removeCommentCompleted;

        public event getDescendentsCompletedEventHandler getDescendentsCompleted;

        public event getAncestorsCompletedEventHandler getAncestorsCompleted;

        public event getAttachmentsCompletedEventHandler getAttachmentsCompleted;

        public event getAttachmentCompletedEventHandler getAttachmentCompleted;

        public event getSpaceStatusCompletedEventHandler getSpaceStatusCompleted;

        public event getPagesCompletedEventHandler getPagesCompleted;

        public event getPagePermissionsCompletedEventHandler getPagePermissionsCompleted;

        public event getSpacesCompletedEventHandler getSpacesCompleted;

        public event setContentPermissionsCompletedEventHandler setContentPermissionsCompleted;

        public event moveAttachmentCompletedEventHandler moveAttachmentCompleted;

        public event getTopLevelPagesCompletedEventHandler getTopLevelPagesCompleted;

        public event getAttachmentDataCompletedEventHandler getAttachmentDataCompleted;

        public event editCommentCompletedEventHandler editCommentCompleted;

        public event isWatchingSpaceCompletedEventHandler isWatchingSpaceCompleted;

        public event isWatchingPageCompletedEventHandler isWatchingPageCompleted;

        public event emptyTrashCompletedEventHandler emptyTrashCompleted;

        public event getTrashContentsCompletedEventHandler getTrashContentsCompleted;

        public event removeSpaceCompletedEventHandler removeSpaceCompleted;

        public event addUserToGroupCompletedEventHandler addUserToGroupCompleted;

        public event installPluginCompletedEventHandler installPluginCompleted;

        public event getSpaceGroupCompletedEventHandler getSpaceGroupCompleted;

        public event setSpaceStatusCompletedEventHandler setSpaceStatusCompleted;

        public event getPermissionsForUserCompletedEventHandler getPermissionsForUserCompleted;

        public event removeSpaceGroupCompletedEventHandler removeSpaceGroupCompleted;

        public event getSpaceGroupsCompletedEventHandler getSpaceGroupsCompleted;

        public event removeAllPermissionsForGroupCompletedEventHandler removeAllPermissionsForGroupCompleted;

        public event renderContentCompletedEventHandler renderContentCompleted;

        public event renderContent1CompletedEventHandler renderContent1Completed;

        public event movePageToTopLevelCompletedEventHandler movePageToTopLevelCompleted;

        public event isDarkFeatureEnabledCompletedEventHandler isDarkFeatureEnabledCompleted;

        public event hasGroupCompletedEventHandler hasGroupCompleted;

        public event exportSpaceCompletedEventHandler exportSpaceCompleted;

        public event exportSpace1CompletedEventHandler exportSpace1Completed;

        public event removeUserFromGroupCompletedEventHandler removeUserFromGroupCompleted;

        public event getUserGroupsCompletedEventHandler getUserGroupsCompleted;

        public event addSpaceCompletedEventHandler addSpaceCompleted;

        public event hasUserCompletedEventHandler hasUserCompleted;

        public event editUserCompletedEventHandler editUserCompleted;

        public event isActiveUserCompletedEventHandler isActiveUserCompleted;

        public event getActiveUsersCompletedEventHandler getActiveUsersCompleted;

        public event changeMyPasswordCompletedEventHandler changeMyPasswordCompleted;

        public event changeUserPasswordCompletedEventHandler changeUserPasswordCompleted;

        public event setUserInformationCompletedEventHandler setUserInformationCompleted;

        public event getUserInformationCompletedEventHandler getUserInformationCompleted;

        public event setUserPreferenceBooleanCompletedEventHandler setUserPreferenceBooleanCompleted;

        public event getUserPreferenceBooleanCompletedEventHandler getUserPreferenceBooleanCompleted;

        public event setUserPreferenceLongCompletedEventHandler setUserPreferenceLongCompleted;

        public event getUserPreferenceLongCompletedEventHandler getUserPreferenceLongCompleted;

        public event setUserPreferenceStringCompletedEventHandler setUserPreferenceStringCompleted;

        public event getUserPreferenceStringCompletedEventHandler getUserPreferenceStringCompleted;

        public event addProfilePictureCompletedEventHandler addProfilePictureCompleted;

        public event renameUsersCompletedEventHandler renameUsersCompleted;

        public event getSpacesInGroupCompletedEventHandler getSpacesInGroupCompleted;

        public event exportSiteCompletedEventHandler exportSiteCompleted;

        public event performBackupCompletedEventHandler performBackupCompleted;

        public event flushIndexQueueCompletedEventHandler flushIndexQueueCompleted;

        public event clearIndexQueueCompletedEventHandler clearIndexQueueCompleted;

        public event getClusterNodeStatusesCompletedEventHandler getClusterNodeStatusesCompleted;

        public event importSpaceCompletedEventHandler importSpaceCompleted;

        public event isPluginInstalledCompletedEventHandler isPluginInstalledCompleted;

        public event setEnableAnonymousAccessCompletedEventHandler setEnableAnonymousAccessCompleted;

        public event getLabelsByIdCompletedEventHandler getLabelsByIdCompleted;

        public event getLabelContentByIdCompletedEventHandler getLabelContentByIdCompleted;

        public event getLabelContentByNameCompletedEventHandler getLabelContentByNameCompleted;

        public event getLabelContentByObjectCompletedEventHandler getLabelContentByObjectCompleted;

        public event getBlogEntryByDayAndTitleCompletedEventHandler getBlogEntryByDayAndTitleCompleted;

        public event getBlogEntryByDateAndTitleCompletedEventHandler getBlogEntryByDateAndTitleCompleted;

        public event getBlogEntryCompletedEventHandler getBlogEntryCompleted;

        public event getBlogEntriesCompletedEventHandler getBlogEntriesCompleted;

        public event storeBlogEntryCompletedEventHandler storeBlogEntryCompleted;

        public event addLabelByNameCompletedEventHandler addLabelByNameCompleted;

        public event addLabelByIdCompletedEventHandler addLabelByIdCompleted;

        public event addLabelByObjectCompletedEventHandler addLabelByObjectCompleted;

        public event addLabelByNameToSpaceCompletedEventHandler addLabelByNameToSpaceCompleted;

        public event removeLabelByNameCompletedEventHandler removeLabelByNameCompleted;

        public event removeLabelByIdCompletedEventHandler removeLabelByIdCompleted;

        public event removeLabelByObjectCompletedEventHandler removeLabelByObjectCompleted;

        public event removeLabelByNameFromSpaceCompletedEventHandler removeLabelByNameFromSpaceCompleted;

        public event getPageSummaryCompletedEventHandler getPageSummaryCompleted;

        public event getPageSummary1CompletedEventHandler getPageSummary1Completed;

        public event getPageHistoryCompletedEventHandler getPageHistoryCompleted;

        public event movePageCompletedEventHandler movePageCompleted;

        public event removePageCompletedEventHandler removePageCompleted;

        public event storePageCompletedEventHandler storePageCompleted;

        public event purgeFromTrashCompletedEventHandler purgeFromTrashCompleted;

        public event watchPageCompletedEventHandler watchPageCompleted;

        public event watchPageForUserCompletedEventHandler watchPageForUserCompleted;

        public event watchSpaceCompletedEventHandler watchSpaceCompleted;

        public event removePageWatchCompletedEventHandler removePageWatchCompleted;

        public event removeSpaceWatchCompletedEventHandler removeSpaceWatchCompleted;

        public event removePageWatchForUserCompletedEventHandler removePageWatchForUserCompleted;

        public event getWatchersForPageCompletedEventHandler getWatchersForPageCompleted;

        public event isWatchingSpaceForTypeCompletedEventHandler isWatchingSpaceForTypeCompleted;

        public event getWatchersForSpaceCompletedEventHandler getWatchersForSpaceCompleted;

        public event getSpacePermissionSetsCompletedEventHandler getSpacePermissionSetsCompleted;

        public event getSpacePermissionSetCompletedEventHandler getSpacePermissionSetCompleted;

        public event addSpaceWithDefaultPermissionsCompletedEventHandler addSpaceWithDefaultPermissionsCompleted;

        public event storeSpaceCompletedEventHandler storeSpaceCompleted;

        public event addSpaceGroupCompletedEventHandler addSpaceGroupCompleted;

        public event addPersonalSpaceWithDefaultPermissionsCompletedEventHandler addPersonalSpaceWithDefaultPermissionsCompleted;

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

        public event removeAnonymousUsePermissionCompletedEventHandler removeAnonymousUsePermissionCompleted;

        public event addAnonymousPermissionToSpaceCompletedEventHandler addAnonymousPermissionToSpaceCompleted;

        public event addAnonymousPermissionsToSpaceCompletedEventHandler addAnonymousPermissionsToSpaceCompleted;

        public event removeAnonymousPermissionFromSpaceCompletedEventHandler removeAnonymousPermissionFromSpaceCompleted;

        public event convertWikiToStorageFormatCompletedEventHandler convertWikiToStorageFormatCompleted;

        public event removePageVersionByIdCompletedEventHandler removePageVersionByIdCompleted;

        public event removePageVersionByVersionCompletedEventHandler removePageVersionByVersionCompleted;

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPermissionsReturn")]
        public string[] getPermissions(string in0, string in1) {
            object[] results = this.Invoke("getPermissions", new object[] {
                        in0,
                        in1});
            return ((string[])(results[0]));
        }
        
        public void getPermissionsAsync(string in0, string in1) {
            this.getPermissionsAsync(in0, in1, null);
        }
        
        public void getPermissionsAsync(string in0, string in1, object userState) {
            if ((this.getPermissionsOperationCompleted == null)) {
                this.getPermissionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPermissionsOperationCompleted);
            }
            this.InvokeAsync("getPermissions", new object[] {
                        in0,
                        in1}, this.getPermissionsOperationCompleted, userState);
        }
        
        private void OngetPermissionsOperationCompleted(object arg) {
            if ((this.getPermissionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPermissionsCompleted(this, new getPermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="http://wiki-host.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("searchReturn")]
        public RemoteSearchResult[] search(string in0, string in1, Map in2, int in3) {
            object[] results = this.Invoke("search", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            return ((RemoteSearchResult[])(results[0]));
        }
        
        public void searchAsync(string in0, string in1, Map in2, int in3) {
            this.searchAsync(in0, in1, in2, in3, null);
        }
        
        public void searchAsync(string in0, string in1, Map in2, int in3, object userState) {
            if ((this.searchOperationCompleted == null)) {
                this.searchOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsearchOperationCompleted);
            }
            this.InvokeAsync("search", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.searchOperationCompleted, userState);
        }
        
        private void OnsearchOperationCompleted(object arg) {
            if ((this.searchCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.searchCompleted(this, new searchCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

    }
}

#pragma warning restore 1591
