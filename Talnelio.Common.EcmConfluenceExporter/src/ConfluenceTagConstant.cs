/*
 * Holds string constants for element names in Confluence page markup and placeholder tokens used
 * in export targets. Most values mirror storage-format names such as ac:structured-macro and
 * ri:attachment, with the colon written as a hyphen. All members are const, so their values are
 * compiled into calling assemblies. Changing one here needs those callers rebuilt.
 */
namespace Talnelio.Common.EcmConfluenceExporter
{
    public static class ConfluenceTagConstant
    {
        /// <summary>
        /// The ac- prefix marks macro and layout names; the ri- prefix marks resource identifiers
        /// such as pages, users and attachments.
        /// </summary>
        public const string Macro = "ac-macro";
        public const string Name = "ac-name";
        public const string Parameter = "ac-parameter";
        public const string RichTextBody = "ac-rich-text-body";
        public const string PlainTextBody = "ac-plain-text-body";
        public const string Image = "ac-image";
        public const string Attachment = "ri-attachment";
        public const string FileName = "ri-filename";
        public const string BlogPost = "ri-blog-post";
        public const string Layout = "ac-layout";
        public const string LayoutSection = "ac-layout-section";
        public const string StructuredMacro = "ac-structured-macro";
        public const string Space = "ri-space";
        public const string SpaceKey = "ri-space-key";
        public const string User = "ri-user";
        public const string UserKey = "ri-userkey";
        public const string Link = "ac-link";
        public const string Page = "ri-page";
        public const string ContentTitle = "ri-content-title";
        public const string PostingDay = "ri-posting-day";
        public const string PlainTextLinkBody = "ac-plain-text-link-body";
        public const string LinkBody = "ac-link-body";
        public const string Url = "ri-url";
        /// <summary>
        /// PageName has the same value as ContentTitle, so either constant matches the same tag.
        /// </summary>
        public const string PageName = "ri-content-title";
        public const string Anchor = "ac-anchor";
        public const string Value = "ri-value";
        public const string Width = "ac-width";
        public const string Thumbnail = "ac-thumbnail";
        /// <summary>
        /// This value and Time below carry no ac- or ri- prefix, unlike the neighbouring names.
        /// </summary>
        public const string BookMarkUrl = "bookmark-url";
        public const string DefaultParameter = "ac-default-parameter";
        public const string Emoticon = "ac-emoticon";
        public const string Height = "ac-height";
        public const string Type = "ac-type";
        public const string LayoutCell = "ac-layout-cell";
        public const string TaskList = "ac-task-list";
        public const string Task = "ac-task";
        public const string TaskStatus = "ac-task-status";
        public const string TaskBody = "ac-task-body";
        public const string TaskId = "ac-task-id";
        public const string Border = "ac-border";
        public const string Time = "time";
        /// <summary>
        /// These four are layout cell type values rather than element names.
        /// </summary>
        public const string SidebarColumn = "side";
        public const string LargeColumn = "large";
        public const string Half3Column = "3half";
        public const string Halft2Column = "2half";

        /// <summary>
        /// The brace-and-hash tokens are literal text, and any exact match or replacement against
        /// them depends on this exact spelling.
        /// </summary>
        public const string TargetSiteUrl = "{#SITE:URL}";
        public const string TargetListUrl = "{#LIST:URL}";
        public const string TargetSpaceName = "{#SpaceName}";
        public const string TargetPageTitle = "{#PageTitle}";
        /// <summary>
        /// These are display names for folders or libraries, not markup names.
        /// </summary>
        public const string WikiPages = "Wiki Pages";
        public const string BlogPages = "Blog Pages";
        public const string WikiPagesAttachmentFolder = "Wiki Pages Attachments";
        public const string BlogPagesAttachmentFolder = "Blog Pages Attachments";
    }
}
