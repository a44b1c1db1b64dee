/*
 * Declares the shared property definitions that the exporter attaches to eRoom items, each built
 * from a key string, a display label and a PropertyType. InitializeProperties fills in the
 * Property fields. ERoomPropertySets.InitializePropertySets then reads those fields to assemble
 * per-item-type property sets. Until InitializeProperties runs, every Property field holds null,
 * so it must be called before InitializePropertySets. Calling it again replaces each field with a
 * freshly constructed Property.
 */
using System;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmERoomExporter
{
    /// <summary>
    /// Holds the definitions as static fields rather than instance members, so every part of the
    /// assembly reads the same field values after initialization.
    /// </summary>
    internal static class ERoomProperties
    {
        internal static Property HasAttachmentsProperty;
        internal static Property AttachementsFolderLinkProperty;
        internal static Property BodyHtmlProperty;
        internal static Property BodyTextProperty;
        internal static Property CalendarDescriptionHtmlProperty;
        internal static Property CalendarDescriptionTextProperty;
        internal static PropertySet CalendarPropertySet;
        internal static Property CommentProperty;
        internal static Property CommentsHtmlProperty;
        internal static Property CommentsProperty;
        /// <summary>
        /// A public member of an internal class is still reachable only inside this assembly, so
        /// the mix of public and internal fields here gives no wider access than internal.
        /// </summary>
        public static Property CreatedByProperty;
        internal static Property OwnerProperty;
        public static Property CreatedProperty;
        internal static Property DescriptionProperty;
        internal static Property DescriptionHtmlProperty;
        internal static Property DurationProperty;
        internal static Property EffectiveEndAtProperty;
        internal static Property EffectiveStartAtProperty;
        internal static Property EndAtProperty;
        internal static PropertySet ERoomPropertySet;
        internal static PropertySet[] ERoomPropertySets;
        internal static PropertySet FacilityPropertySet;
        internal static PropertySet FilePropertySet;
        internal static PropertySet FolderPropertySet;
        internal static Property IconTypeProperty;
        public static Property IdProperty;
        internal static Property IsMilestoneProperty;
        internal static Property IsRecurringProperty;
        public static Property ItemTypeProperty;
        internal static PropertySet LinkPropertySet;
        internal static PropertySet MailPropertySet;
        public static Property ModifiedByProperty;
        public static Property ModifiedProperty;
        internal static PropertySet NotePropertySet;
        internal static Property NotesProperty;
        internal static Property OtherParticipantsProperty;
        internal static Property ParticipantsProperty;
        internal static Property PredecessorsProperty;
        internal static Property ProgressDaysProperty;
        internal static Property ProgressPercentProperty;
        internal static Property RecurrenceProperty;
        internal static Property SenderProperty;
        internal static Property StartAtProperty;
        internal static Property StatusDaysProperty;
        internal static Property StatusPercentProperty;
        internal static Property StatusProperty;
        public static Property TargetUrlProperty;
        internal static Property ResourcesProperty;
        internal static Property HistoryProperty;
        internal static Property TitleProperty;
        internal static PropertySet TopicPropertySet;
        internal static Property ItemUrlProperty;
        internal static PropertySet AnnouncementPropertySet;
        public static Property UrlProperty;
        internal static Property LatestReportProperty;
        internal static Property OmitFromSummaries;
        public static Property ItemPath;
        internal static Property FileSizeProperty;
        internal static Property ParentFolderName;
        internal static Property DoneProperty;
        internal static Property TaskIdProperty;

        /// <summary>
        /// Assigns every Property field in one pass with no dependency between assignments, so
        /// their order here can change freely. The fields must be assigned before anything that
        /// reads them, ERoomPropertySets.InitializePropertySets in particular, runs.
        /// </summary>
        internal static void InitializeProperties()
        {
            // Each constructor call passes a key, a human-readable label and a PropertyType. Some
            // calls add a UserMultiType or a list of choices.
            ItemTypeProperty = new Property("itemType", "eRoom Item Type", PropertyType.ShortText);
            IconTypeProperty = new Property("iconType", "eRoom Icon", PropertyType.ShortText);
            UrlProperty = new Property("URL", "URL", PropertyType.HyperLink);
            ItemUrlProperty = new Property("itemUrl", "Item Url", PropertyType.HyperLink);
            IdProperty = new Property("Id", "ID", PropertyType.ShortText);
            TitleProperty = new Property("title", "Title", PropertyType.ShortText);
            DescriptionProperty = new Property("description", "Description", PropertyType.RichText);
            DescriptionHtmlProperty = new Property("descriptionHtml", "DescriptionHtml", PropertyType.RichText);
            // CreatedBy and ModifiedBy use the single-user type, while Owner, Participants and
            // Resources below use UserMulti with UserMultiType.Multiple.
            CreatedByProperty = new Property("createdBy", "Created By", PropertyType.User);
            OwnerProperty = new Property("owner", "Owner", PropertyType.UserMulti, UserMultiType.Multiple);
            ModifiedByProperty = new Property("modifiedBy", "Modified By", PropertyType.User);
            CreatedProperty = new Property("created", "Created", PropertyType.DateTime);
            ModifiedProperty = new Property("modified", "Modified", PropertyType.DateTime);
            CommentProperty = new Property("comment", "Comment", PropertyType.RichText);
            StartAtProperty = new Property("startAt", "Start At", PropertyType.DateTime);
            EndAtProperty = new Property("endAt", "End At", PropertyType.DateTime);
            // Comments is kept as LongText and CommentsHtml as RichText, so plain and HTML forms
            // of the same content are separate properties. Every set that includes one also
            // includes the other.
            CommentsProperty = new Property("comments", "Comments", PropertyType.LongText);
            CommentsHtmlProperty = new Property("commentsHtml", "Comments HTML", PropertyType.RichText);
            ParticipantsProperty = new Property("participants", "Participants", PropertyType.UserMulti, UserMultiType.Multiple);
            OtherParticipantsProperty = new Property("otherParticipants", "Other Participants", PropertyType.LongText);
            TargetUrlProperty = new Property("targetUrl", "Target Url", PropertyType.HyperLink);
            // The key "noteText" is not specific to notes in practice: the note, mail, topic and
            // announcement property sets all include this property.
            BodyTextProperty = new Property("noteText", "Body Text", PropertyType.LongText);
            BodyHtmlProperty = new Property("noteHtml", "Body HTML", PropertyType.RichText);
            CalendarDescriptionTextProperty = new Property("calDescriptionText", "Description Text", PropertyType.LongText);
            CalendarDescriptionHtmlProperty = new Property("calDescriptionHtml", "Description HTML", PropertyType.RichText);
            DurationProperty = new Property("duration", "Duration", PropertyType.Integer);
            EffectiveStartAtProperty = new Property("effectiveStartAt", "Effective Start At", PropertyType.DateTime);
            EffectiveEndAtProperty = new Property("effectiveEndAt", "Effective End At", PropertyType.DateTime);
            // The key is "attachments" and the type is Boolean, so the value records whether
            // attachments exist, not the attachments themselves.
            HasAttachmentsProperty = new Property("attachments", "Attachments", PropertyType.Boolean);
            AttachementsFolderLinkProperty = new Property("attachementsFolderLink", "Attachements Folder Link", PropertyType.HyperLink);
            IsMilestoneProperty = new Property("isMilestone", "IsMilestone", PropertyType.Boolean);
            StatusDaysProperty = new Property("statusDays", "Status Days", PropertyType.Integer);
            StatusPercentProperty = new Property("statusPercent", "Status Percent", PropertyType.Integer);
            ResourcesProperty = new Property("resources", "Resources", PropertyType.UserMulti, UserMultiType.Multiple);
            HistoryProperty = new Property("changeLog", "Change Log", PropertyType.RichText);
            ProgressDaysProperty = new Property("progressDays", "Progress Days", PropertyType.Integer);
            ProgressPercentProperty = new Property("progressPercent", "Progress Percent", PropertyType.Integer);
            NotesProperty = new Property("notes", "Notes", PropertyType.LongText);
            SenderProperty = new Property("sender", "Sender", PropertyType.ShortText);
            // Predecessors is the only property here typed as ECMobject.
            PredecessorsProperty = new Property("predecessors", "Predecessors", PropertyType.ECMobject);
            FileSizeProperty = new Property("fileSize", "FileSize", PropertyType.Size);
            ParentFolderName = new Property("parentFolderName", "ParentFolderName", PropertyType.ShortText);
            // Status is a Choice of nine fixed strings. Restricted is set by an object
            // initializer, which runs after the constructor has finished.
            StatusProperty = new Property("status", "Status", PropertyType.Choice, new string[]{
                "Ahead","Done","In Progress","No Status","Not Started","On Time","Overdue","Tardy","Milestone"}){Restricted=true};
            // The key strings are used exactly as written, including "reccurence" and
            // "isReccuring". Anything that looks properties up by key has to use the same
            // spelling.
            RecurrenceProperty = new Property("reccurence", "Reccurence", PropertyType.Recurrence);
            IsRecurringProperty = new Property("isReccuring", "IsReccuring", PropertyType.Boolean);
            // Keys are not all camelCase: "URL", "Id", "LatestReportDate" and "OmitFromSummaries"
            // differ in casing from the rest. Check every use before normalising them.
            LatestReportProperty = new Property("LatestReportDate", "Latest Report", PropertyType.DateTime);
            OmitFromSummaries = new Property("OmitFromSummaries", "Omit From Summaries", PropertyType.Boolean);
            ItemPath = new Property("itemPath", "Item Path", PropertyType.LongText);
            // Done is a restricted Choice with exactly two values, "Yes" and "No", rather than a
            // Boolean.
            DoneProperty = new Property("done", "Done", PropertyType.Choice, new string[] { "Yes", "No" }) { Restricted = true };
            TaskIdProperty = new Property("taskId", "Task ID", PropertyType.ShortText);
        }
    }
}
