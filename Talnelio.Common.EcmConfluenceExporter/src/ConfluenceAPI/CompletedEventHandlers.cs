using System.CodeDom.Compiler;
using System.ComponentModel;

namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPI
{
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addAnonymousPermissionToSpaceCompletedEventHandler(object sender, addAnonymousPermissionToSpaceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addAnonymousPermissionsToSpaceCompletedEventHandler(object sender, addAnonymousPermissionsToSpaceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addAnonymousUsePermissionCompletedEventHandler(object sender, addAnonymousUsePermissionCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addAnonymousViewUserProfilePermissionCompletedEventHandler(object sender, addAnonymousViewUserProfilePermissionCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addAttachment1CompletedEventHandler(object sender, addAttachment1CompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addAttachmentCompletedEventHandler(object sender, addAttachmentCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addCommentCompletedEventHandler(object sender, addCommentCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addGlobalPermissionCompletedEventHandler(object sender, addGlobalPermissionCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addGlobalPermissionsCompletedEventHandler(object sender, addGlobalPermissionsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addGroupCompletedEventHandler(object sender, addGroupCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addLabelByIdCompletedEventHandler(object sender, addLabelByIdCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addLabelByNameCompletedEventHandler(object sender, addLabelByNameCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addLabelByNameToSpaceCompletedEventHandler(object sender, addLabelByNameToSpaceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addLabelByObjectCompletedEventHandler(object sender, addLabelByObjectCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addPermissionToSpaceCompletedEventHandler(object sender, addPermissionToSpaceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addPermissionsToSpaceCompletedEventHandler(object sender, addPermissionsToSpaceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addPersonalSpaceCompletedEventHandler(object sender, addPersonalSpaceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addProfilePictureCompletedEventHandler(object sender, addProfilePictureCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addSpaceCompletedEventHandler(object sender, addSpaceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addSpaceGroupCompletedEventHandler(object sender, addSpaceGroupCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addUserCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void addUserToGroupCompletedEventHandler(object sender, addUserToGroupCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void changeMyPasswordCompletedEventHandler(object sender, changeMyPasswordCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void changeUserPasswordCompletedEventHandler(object sender, changeUserPasswordCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void clearIndexQueueCompletedEventHandler(object sender, clearIndexQueueCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void convertToPersonalSpaceCompletedEventHandler(object sender, convertToPersonalSpaceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void deactivateUserCompletedEventHandler(object sender, deactivateUserCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void editCommentCompletedEventHandler(object sender, editCommentCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void editUserCompletedEventHandler(object sender, editUserCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void exportSiteCompletedEventHandler(object sender, exportSiteCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void exportSpace1CompletedEventHandler(object sender, exportSpace1CompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void exportSpaceCompletedEventHandler(object sender, exportSpaceCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void flushIndexQueueCompletedEventHandler(object sender, flushIndexQueueCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getActiveUsersCompletedEventHandler(object sender, getActiveUsersCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getAncestorsCompletedEventHandler(object sender, getAncestorsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getAttachmentCompletedEventHandler(object sender, getAttachmentCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getAttachmentDataCompletedEventHandler(object sender, getAttachmentDataCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getAttachmentsCompletedEventHandler(object sender, getAttachmentsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getBlogEntriesCompletedEventHandler(object sender, getBlogEntriesCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getBlogEntryByDayAndTitleCompletedEventHandler(object sender, getBlogEntryByDayAndTitleCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getBlogEntryCompletedEventHandler(object sender, getBlogEntryCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getChildrenCompletedEventHandler(object sender, getChildrenCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getClusterInformationCompletedEventHandler(object sender, getClusterInformationCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getClusterNodeStatusesCompletedEventHandler(object sender, getClusterNodeStatusesCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getCommentCompletedEventHandler(object sender, getCommentCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getCommentsCompletedEventHandler(object sender, getCommentsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getContentPermissionSetCompletedEventHandler(object sender, getContentPermissionSetCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getContentPermissionSetsCompletedEventHandler(object sender, getContentPermissionSetsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getDescendentsCompletedEventHandler(object sender, getDescendentsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getGroupsCompletedEventHandler(object sender, getGroupsCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getLabelContentByIdCompletedEventHandler(object sender, getLabelContentByIdCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getLabelContentByNameCompletedEventHandler(object sender, getLabelContentByNameCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getLabelContentByObjectCompletedEventHandler(object sender, getLabelContentByObjectCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getLabelsByDetailCompletedEventHandler(object sender, getLabelsByDetailCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getLabelsByIdCompletedEventHandler(object sender, getLabelsByIdCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void getMostPopularLabelsCompletedEventHandler(object sender, getMostPopularLabelsCompletedEventArgs e);
}
