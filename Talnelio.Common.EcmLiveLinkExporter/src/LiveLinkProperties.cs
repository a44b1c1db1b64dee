/*
 * Holds the shared Property definitions used to describe LiveLink items, such as type, dates,
 * users, task fields, news fields and categories. All fields are static and stay null until
 * InitializeProperties runs, so it must be called before any field is read. Each definition has an
 * internal name, a display name and a PropertyType. Choice properties also carry a list of allowed
 * values. The item-type choice list is built at runtime from the LiveLinkType enum via
 * LLUtils.GetSubtypeText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    internal static class LiveLinkProperties
    {
        /// <summary>
        /// InitializeProperties replaces this with a new empty list, so anything added to it before
        /// a repeated call is lost.
        /// </summary>
        internal static List<Property> SystemProperties { get; private set; }
        
        // NOTICE: Do not add new System Properties here, add them as hidden Property attribute to LiveLinkItem class. See DiscussionForum for example. These properties are also added to SystemProperties (to exclude then from Search and other when needed)
        internal static Property VolIdProperty;
        /// <summary>
        /// Holds the numeric LiveLink subtype as an Integer property.
        /// LiveLinkImages.GetImageListIconIndex(Item) unboxes this value to pick an icon.
        /// </summary>
        internal static Property ItemTypeProperty;
        /// <summary>
        /// A restricted choice property whose allowed values are the distinct subtype texts
        /// gathered from the LiveLinkType enum.
        /// </summary>
        internal static Property ItemTypeTextProperty;
        internal static Property TitleProperty;
        internal static Property FilenameProperty;
        internal static Property ModifiedProperty;
        internal static Property CreatedProperty;
        internal static Property LastVersionDate; // LastVersionDate/LastVersionYear for recognizing archived documents vs deleted based on Volume ID
        internal static Property LastVersionYear;

        internal static Property IdProperty;
        internal static Property VersionIdProperty;
        internal static Property VersionNumberProperty;
        internal static Property DownloadUrlProperty;
        internal static Property SizeProperty;
        internal static Property CreatedByProperty;
        internal static Property ModifiedByProperty;
        internal static Property ContentProperty;
        internal static Property UrlProperty;
        internal static Property OriginalUrlProperty;

        internal static Property AssignedToProperty;
        internal static Property StatusProperty;
        internal static Property PriorityProperty;
        internal static Property CommentsProperty;
        internal static Property InstructionsProperty;
        internal static Property DateDueProperty;
        internal static Property DateStartProperty;
        internal static Property DateCompleteProperty;
        internal static Property IsMilestoneProperty;
        internal static Property MilestoneProperty;
        internal static Property TasksCountProperty;

        internal static Property DateEffectiveProperty;
        internal static Property DateExpirationProperty;
        internal static Property HeadlineProperty;
        internal static Property StoryProperty;

        internal static Property DescriptionProperty;
        internal static Property DescriptionHTMLProperty;
        internal static Property OwnedByProperty;
        internal static Property OriginDataID;
        internal static Property OrderingProperty;

        internal static Property AttachmentsProperty;
        internal static Property AnswerProperty;
        internal static Property BlogPublishedProperty;

        internal static Property ToProperty;

        internal static Property LiveLinkAttachmentProperty;
        internal static Property ImageProperty;



        internal static Property FileSizeProperty;
        internal static Property ParentFolderNameProperty;
        internal static Property FolderPathProperty;

        internal static Property CategoryProperty;
        internal static Property CategoriesProperty;
        internal static Property ParentIdProperty;

        internal static Property AuditTrailProperty;

        internal static Property RenditionOf;


        internal static Property VersionCreatedDateProperty;

        /// <summary>
        /// Creates every definition in one pass, and the fields can be read in any order
        /// afterwards. A repeated call creates new Property instances, so references held from an
        /// earlier call point to different objects than the fields do.
        /// </summary>
        internal static void InitializeProperties()
        {
            SystemProperties = new List<Property>();
            // Created before the type-text property, so both type properties exist once the enum
            // loop finishes.
            ItemTypeProperty = new Property("itemType", "LiveLink Item Type", PropertyType.Integer);

            // The capacity of 22 is only an initial allocation, and the list grows as needed if
            // the enum produces more texts.
            var list = new List<String>(22);

            // Enum.GetValues returns the values sorted by their underlying number, so the choice
            // list follows numeric subtype order. A text is added only the first time it appears.
            // For example, if two subtypes both map to the same text, that text appears once, at
            // the position of the lower subtype.
            foreach (LiveLinkType item in Enum.GetValues(typeof (LiveLinkType)))
            {
                var text = LLUtils.GetSubtypeText((int)item);
                if (!list.Contains(text)) list.Add(text);
            }

            // ToArray<Object> turns the string list into an object array for the choices argument.
            // Restricted is set so that only the collected texts are allowed as values.
            ItemTypeTextProperty = new Property("itemTypeText", "LiveLink Item Type Text", PropertyType.Choice, list.ToArray<Object>()) { Restricted = true };

            TitleProperty = new Property("title", "Title", PropertyType.LongText);

            DescriptionProperty = new Property("description", "Description", PropertyType.LongText);
            DescriptionHTMLProperty = new Property("descriptionHTML", "Description HTML", PropertyType.LongText);
            OwnedByProperty = new Property("ownedBy", "Owned By", PropertyType.User);

            AttachmentsProperty = new Property("attachments", "Attachments", PropertyType.Boolean);

            FilenameProperty = new Property("filename", "Filename", PropertyType.LongText);
            ModifiedProperty = new Property("modified", "Modified", PropertyType.DateTime);
            CreatedProperty = new Property("created", "Created", PropertyType.DateTime);
            VersionCreatedDateProperty = new Property("versionCreatedDate", "Version Created Date", PropertyType.DateTime);

            IdProperty = new Property("liveLinkId", "LiveLink Id", PropertyType.Integer);
            VersionIdProperty = new Property("liveLinkVersionId", "LiveLink Version Id", PropertyType.Integer);
            VersionNumberProperty = new Property("versionNumber", "Version Number", PropertyType.Integer);
            VolIdProperty = new Property("liveLinkVolId", "LiveLink Volume Id", PropertyType.Integer);
            DownloadUrlProperty = new Property("downloadUrl", "Download Url", PropertyType.LongText);
            SizeProperty = new Property("size", "Size", PropertyType.Size);
            CreatedByProperty = new Property("createdBy", "Created By", PropertyType.User);
            ModifiedByProperty = new Property("modifiedBy", "Modified By", PropertyType.User);
            ContentProperty = new Property("body", "Body", PropertyType.LongText);
            UrlProperty = new Property("url", "Url", PropertyType.HyperLink);
            OriginalUrlProperty = new Property("originalUrl", "Original Url", PropertyType.HyperLink);

            AssignedToProperty = new Property("assignedTo", "Assigned To", PropertyType.User);
            CommentsProperty = new Property("comments", "Comments", PropertyType.LongText);
            InstructionsProperty = new Property("instructions", "Instructions", PropertyType.LongText);
            // A restricted choice limited to these four values, including "None".
            PriorityProperty = new Property("priority", "Priority", PropertyType.Choice,
                                            new[] {"Low", "Medium", "High", "None"}) { Restricted = true };
            // A restricted choice limited to these seven status values, with "None" listed last.
            StatusProperty = new Property("status", "Status", PropertyType.Choice,
                                          new[] { "Cancelled", "Completed", "Pending", "In Process", "Issue", "On Hold", "None" }) { Restricted = true };
            // These three date properties each use a combined display name, for example
            // "Due/Current Date", so one property holds two kinds of date.
            DateDueProperty = new Property("dateDue", "Due/Current Date", PropertyType.DateTime);
            DateStartProperty = new Property("dateStart", "Start/Original Date", PropertyType.DateTime);
            DateCompleteProperty = new Property("dateCompletion", "Completion/Actual Date", PropertyType.DateTime);
            TasksCountProperty = new Property("tasksCount", "Tasks Count", PropertyType.Integer);
            IsMilestoneProperty = new Property("isMilestone", "IsMilestone", PropertyType.Boolean);

            DateEffectiveProperty = new Property("dateEffective", "Effective Date", PropertyType.DateTime);
            DateExpirationProperty = new Property("dateExpiration", "Expiration Date", PropertyType.DateTime);
            HeadlineProperty = new Property("headline", "Headline", PropertyType.LongText);
            StoryProperty = new Property("story", "Story", PropertyType.LongText);

            OriginDataID = new Property("originDataID", "Original Data ID", PropertyType.Integer);
            OrderingProperty = new Property("ordering", "Ordering", PropertyType.Integer);

            // AnswerProperty and ToProperty pass an extra true argument to the constructor.
            // FolderPathProperty and AuditTrailProperty are also MultipleChoice but use the
            // three-argument form.
            AnswerProperty = new Property("answer", "Answer", PropertyType.MultipleChoice, true);
            BlogPublishedProperty = new Property("published", "Published", PropertyType.Boolean);
            ToProperty = new Property("to", "To", PropertyType.MultipleChoice, true);

            LiveLinkAttachmentProperty = new Property("livelinkAttachment", "LiveLink Attachment", PropertyType.HyperLink);
            ImageProperty = new Property("image", "Image", PropertyType.HyperLink);

            FileSizeProperty = new Property("fileSize", "FileSize", PropertyType.Size);
            ParentFolderNameProperty = new Property("parentFolderName", "Parent Folder Name", PropertyType.LongText);
            // MultipleChoice, created without the extra flag given to Answer and To.
            FolderPathProperty = new Property("folderPath", "Folder Path", PropertyType.MultipleChoice);

            CategoryProperty = new Property("category", "LiveLink Category", PropertyType.LongText);
            // Categories use the Dictionary type, while the single category above is plain
            // LongText.
            CategoriesProperty = new Property("categories", "LiveLink Categories", PropertyType.Dictionary);

            // Its internal name starts with an uppercase letter, unlike the camelCase names used
            // elsewhere, so any lookup by name must use this exact spelling.
            ParentIdProperty = new Property("ParentId", "Parent Id", PropertyType.Integer);

            AuditTrailProperty = new Property("auditTrail", "Audit Trail", PropertyType.MultipleChoice);

            // Both the date and the year of the last version are kept, as a DateTime and as an
            // Integer respectively.
            LastVersionDate = new Property("lastVersionDate", "Last Version Created Date", PropertyType.DateTime);
            LastVersionYear = new Property("lastVersionYear", "Last Version Created Year", PropertyType.Integer);

            // An Integer property, so it holds a numeric value rather than a link or a text.
            RenditionOf = new Property("renditionOf", "Rendition Of", PropertyType.Integer);
        }
    }
}
