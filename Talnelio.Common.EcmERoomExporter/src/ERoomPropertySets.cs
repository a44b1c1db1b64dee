/*
 * Assembles ten named property sets by adding Property fields from ERoomProperties to each new
 * PropertySet. Three sets (facility, eRoom, folder) are created with a third constructor argument
 * of true, and the other seven with false. InitializePropertySets reads ERoomProperties fields at
 * the moment it runs. ERoomProperties.InitializeProperties must therefore have run first, or every
 * AddProperty call receives null. Each call to InitializePropertySets builds new PropertySet
 * objects and overwrites all ten fields.
 */
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmERoomExporter
{
    /// <summary>
    /// Its fields share names with PropertySet fields declared in ERoomProperties, but they are
    /// separate fields. InitializePropertySets assigns only the ones declared here.
    /// </summary>
    static class ERoomPropertySets
    {
        internal static PropertySet FacilityPropertySet;
        internal static PropertySet ERoomPropertySet;
        internal static PropertySet FolderPropertySet;
        internal static PropertySet FilePropertySet;
        internal static PropertySet CalendarPropertySet;
        internal static PropertySet LinkPropertySet;
        internal static PropertySet NotePropertySet;
        internal static PropertySet MailPropertySet;
        internal static PropertySet TopicPropertySet;
        internal static PropertySet AnnouncementPropertySet;

        /// <summary>
        /// Builds each set by creating it and then adding properties one by one. The same
        /// ERoomProperties field is passed to many sets: Title, Url and Id go into all ten sets,
        /// and ItemType and Created go into all except the facility set. Moving any block does not
        /// change its contents, because no set reads another.
        /// </summary>
        internal static void InitializePropertySets()
        {
            // The facility set has seven properties and is the only set without ItemType, Created,
            // CreatedBy or Modified.
            FacilityPropertySet = new PropertySet("Facility Properties", "Properties of a facility", true);
            FacilityPropertySet.AddProperty(ERoomProperties.TitleProperty);
            FacilityPropertySet.AddProperty(ERoomProperties.DescriptionProperty);
            FacilityPropertySet.AddProperty(ERoomProperties.CommentsProperty);
            FacilityPropertySet.AddProperty(ERoomProperties.CommentsHtmlProperty);
            FacilityPropertySet.AddProperty(ERoomProperties.UrlProperty);
            FacilityPropertySet.AddProperty(ERoomProperties.IconTypeProperty);
            FacilityPropertySet.AddProperty(ERoomProperties.IdProperty);

            // The eRoom set has eleven properties. It records Created, CreatedBy and Modified, but
            // not ModifiedBy or Owner.
            ERoomPropertySet = new PropertySet("eRoom Properties", "Properties of an eRoom", true);
            ERoomPropertySet.AddProperty(ERoomProperties.ItemTypeProperty);
            ERoomPropertySet.AddProperty(ERoomProperties.TitleProperty);
            ERoomPropertySet.AddProperty(ERoomProperties.DescriptionProperty);
            ERoomPropertySet.AddProperty(ERoomProperties.CommentsProperty);
            ERoomPropertySet.AddProperty(ERoomProperties.CommentsHtmlProperty);
            ERoomPropertySet.AddProperty(ERoomProperties.UrlProperty);
            ERoomPropertySet.AddProperty(ERoomProperties.IconTypeProperty);
            ERoomPropertySet.AddProperty(ERoomProperties.CreatedProperty);
            ERoomPropertySet.AddProperty(ERoomProperties.CreatedByProperty);
            ERoomPropertySet.AddProperty(ERoomProperties.IdProperty);
            ERoomPropertySet.AddProperty(ERoomProperties.ModifiedProperty);

            // The folder set has fourteen properties. It is the only set that carries
            // DescriptionHtml next to Description, and the only true-flagged set with Owner and
            // ModifiedBy.
            FolderPropertySet = new PropertySet("Folder Properties", "Properties of a folder", true);
            FolderPropertySet.AddProperty(ERoomProperties.ItemTypeProperty);
            FolderPropertySet.AddProperty(ERoomProperties.TitleProperty);
            FolderPropertySet.AddProperty(ERoomProperties.DescriptionProperty);
            FolderPropertySet.AddProperty(ERoomProperties.DescriptionHtmlProperty);
            FolderPropertySet.AddProperty(ERoomProperties.CommentsProperty);
            FolderPropertySet.AddProperty(ERoomProperties.CommentsHtmlProperty);
            FolderPropertySet.AddProperty(ERoomProperties.UrlProperty);
            FolderPropertySet.AddProperty(ERoomProperties.IconTypeProperty);
            FolderPropertySet.AddProperty(ERoomProperties.CreatedProperty);
            FolderPropertySet.AddProperty(ERoomProperties.CreatedByProperty);
            FolderPropertySet.AddProperty(ERoomProperties.OwnerProperty);
            FolderPropertySet.AddProperty(ERoomProperties.IdProperty);
            FolderPropertySet.AddProperty(ERoomProperties.ModifiedProperty);
            FolderPropertySet.AddProperty(ERoomProperties.ModifiedByProperty);

            // The file set has fifteen properties and is the first created with false. Each of the
            // seven false sets ends with ItemPath and ParentFolderName, and none of the three true
            // sets has either.
            FilePropertySet = new PropertySet("File Properties", "Properties of a file", false);
            FilePropertySet.AddProperty(ERoomProperties.TitleProperty);
            FilePropertySet.AddProperty(ERoomProperties.ItemTypeProperty);
            FilePropertySet.AddProperty(ERoomProperties.CreatedProperty);
            FilePropertySet.AddProperty(ERoomProperties.ModifiedProperty);
            FilePropertySet.AddProperty(ERoomProperties.CreatedByProperty);
            FilePropertySet.AddProperty(ERoomProperties.OwnerProperty);
            FilePropertySet.AddProperty(ERoomProperties.ModifiedByProperty);
            // The file set takes both Comment (RichText) and Comments/CommentsHtml. The link set
            // below takes only Comment.
            FilePropertySet.AddProperty(ERoomProperties.CommentProperty);
            FilePropertySet.AddProperty(ERoomProperties.CommentsProperty);
            FilePropertySet.AddProperty(ERoomProperties.CommentsHtmlProperty);
            FilePropertySet.AddProperty(ERoomProperties.UrlProperty);
            FilePropertySet.AddProperty(ERoomProperties.IdProperty);
            FilePropertySet.AddProperty(ERoomProperties.ItemPath);
            // FileSize, typed as Size, is added only to the file set.
            FilePropertySet.AddProperty(ERoomProperties.FileSizeProperty);
            FilePropertySet.AddProperty(ERoomProperties.ParentFolderName);

            // The calendar set has twenty-two properties, the largest of the ten. It uses the
            // calendar-specific description pair in place of Description, and it includes
            // scheduling fields: StartAt, EndAt, Duration, IsRecurring and Recurrence.
            CalendarPropertySet = new PropertySet("Calendar Properties", "Properties of a calendar", false);
            CalendarPropertySet.AddProperty(ERoomProperties.ItemTypeProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.TitleProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.CreatedProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.ModifiedProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.CreatedByProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.ModifiedByProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.StartAtProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.EndAtProperty);
            // Participants is the multi-user field. OtherParticipants is LongText, so it holds
            // text rather than user values.
            CalendarPropertySet.AddProperty(ERoomProperties.ParticipantsProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.OtherParticipantsProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.CalendarDescriptionHtmlProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.CalendarDescriptionTextProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.CommentsProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.CommentsHtmlProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.DurationProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.UrlProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.IsRecurringProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.RecurrenceProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.HasAttachmentsProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.IdProperty);
            CalendarPropertySet.AddProperty(ERoomProperties.ItemPath);
            CalendarPropertySet.AddProperty(ERoomProperties.ParentFolderName);

            // The link set has thirteen properties. It is the only set with TargetUrl, and it has
            // Comment but neither Comments nor CommentsHtml.
            LinkPropertySet = new PropertySet("Link Properties", "Properties of a link", false);
            LinkPropertySet.AddProperty(ERoomProperties.ItemTypeProperty);
            LinkPropertySet.AddProperty(ERoomProperties.CreatedProperty);
            LinkPropertySet.AddProperty(ERoomProperties.ModifiedProperty);
            LinkPropertySet.AddProperty(ERoomProperties.CreatedByProperty);
            LinkPropertySet.AddProperty(ERoomProperties.OwnerProperty);
            LinkPropertySet.AddProperty(ERoomProperties.ModifiedByProperty);
            LinkPropertySet.AddProperty(ERoomProperties.CommentProperty);
            LinkPropertySet.AddProperty(ERoomProperties.TargetUrlProperty);
            LinkPropertySet.AddProperty(ERoomProperties.TitleProperty);
            LinkPropertySet.AddProperty(ERoomProperties.UrlProperty);
            LinkPropertySet.AddProperty(ERoomProperties.IdProperty);
            LinkPropertySet.AddProperty(ERoomProperties.ItemPath);
            LinkPropertySet.AddProperty(ERoomProperties.ParentFolderName);

            // The note set has sixteen properties: the body text and HTML pair, comments,
            // attachments flag and Owner.
            NotePropertySet = new PropertySet("Note Properties", "Properties of a note", false);
            NotePropertySet.AddProperty(ERoomProperties.ItemTypeProperty);
            NotePropertySet.AddProperty(ERoomProperties.TitleProperty);
            NotePropertySet.AddProperty(ERoomProperties.CreatedProperty);
            NotePropertySet.AddProperty(ERoomProperties.ModifiedProperty);
            NotePropertySet.AddProperty(ERoomProperties.CreatedByProperty);
            NotePropertySet.AddProperty(ERoomProperties.OwnerProperty);
            NotePropertySet.AddProperty(ERoomProperties.ModifiedByProperty);
            NotePropertySet.AddProperty(ERoomProperties.BodyTextProperty);
            NotePropertySet.AddProperty(ERoomProperties.BodyHtmlProperty);
            NotePropertySet.AddProperty(ERoomProperties.CommentsProperty);
            NotePropertySet.AddProperty(ERoomProperties.CommentsHtmlProperty);
            NotePropertySet.AddProperty(ERoomProperties.UrlProperty);
            NotePropertySet.AddProperty(ERoomProperties.HasAttachmentsProperty);
            NotePropertySet.AddProperty(ERoomProperties.IdProperty);
            NotePropertySet.AddProperty(ERoomProperties.ItemPath);
            NotePropertySet.AddProperty(ERoomProperties.ParentFolderName);

            // The mail set also has sixteen properties. It matches the note set except that Sender
            // (ShortText) takes the place of Owner.
            MailPropertySet = new PropertySet("Mail Properties", "Properties of a Mail", false);
            MailPropertySet.AddProperty(ERoomProperties.ItemTypeProperty);
            MailPropertySet.AddProperty(ERoomProperties.TitleProperty);
            MailPropertySet.AddProperty(ERoomProperties.CreatedProperty);
            MailPropertySet.AddProperty(ERoomProperties.ModifiedProperty);
            MailPropertySet.AddProperty(ERoomProperties.CreatedByProperty);
            MailPropertySet.AddProperty(ERoomProperties.ModifiedByProperty);
            // Sender is ShortText rather than a User type, so the sender is held as plain text.
            MailPropertySet.AddProperty(ERoomProperties.SenderProperty);
            MailPropertySet.AddProperty(ERoomProperties.BodyTextProperty);
            MailPropertySet.AddProperty(ERoomProperties.BodyHtmlProperty);
            MailPropertySet.AddProperty(ERoomProperties.CommentsProperty);
            MailPropertySet.AddProperty(ERoomProperties.CommentsHtmlProperty);
            MailPropertySet.AddProperty(ERoomProperties.UrlProperty);
            MailPropertySet.AddProperty(ERoomProperties.HasAttachmentsProperty);
            MailPropertySet.AddProperty(ERoomProperties.IdProperty);
            MailPropertySet.AddProperty(ERoomProperties.ItemPath);
            MailPropertySet.AddProperty(ERoomProperties.ParentFolderName);

            // The topic set has thirteen properties, with neither Comments nor Owner.
            TopicPropertySet = new PropertySet("Topic Properties", "Properties of a Topic", false);
            TopicPropertySet.AddProperty(ERoomProperties.ItemTypeProperty);
            TopicPropertySet.AddProperty(ERoomProperties.TitleProperty);
            TopicPropertySet.AddProperty(ERoomProperties.CreatedProperty);
            TopicPropertySet.AddProperty(ERoomProperties.ModifiedProperty);
            TopicPropertySet.AddProperty(ERoomProperties.CreatedByProperty);
            TopicPropertySet.AddProperty(ERoomProperties.ModifiedByProperty);
            TopicPropertySet.AddProperty(ERoomProperties.BodyTextProperty);
            TopicPropertySet.AddProperty(ERoomProperties.BodyHtmlProperty);
            TopicPropertySet.AddProperty(ERoomProperties.UrlProperty);
            TopicPropertySet.AddProperty(ERoomProperties.HasAttachmentsProperty);
            TopicPropertySet.AddProperty(ERoomProperties.IdProperty);
            TopicPropertySet.AddProperty(ERoomProperties.ItemPath);
            TopicPropertySet.AddProperty(ERoomProperties.ParentFolderName);

            // The announcement set has the same thirteen properties in the same order as the topic
            // set; only its name and description differ.
            AnnouncementPropertySet = new PropertySet("Announcement Properties", "Properties of an Announcement", false);
            AnnouncementPropertySet.AddProperty(ERoomProperties.ItemTypeProperty);
            AnnouncementPropertySet.AddProperty(ERoomProperties.TitleProperty);
            AnnouncementPropertySet.AddProperty(ERoomProperties.CreatedProperty);
            AnnouncementPropertySet.AddProperty(ERoomProperties.ModifiedProperty);
            AnnouncementPropertySet.AddProperty(ERoomProperties.CreatedByProperty);
            AnnouncementPropertySet.AddProperty(ERoomProperties.ModifiedByProperty);
            AnnouncementPropertySet.AddProperty(ERoomProperties.BodyTextProperty);
            AnnouncementPropertySet.AddProperty(ERoomProperties.BodyHtmlProperty);
            AnnouncementPropertySet.AddProperty(ERoomProperties.UrlProperty);
            AnnouncementPropertySet.AddProperty(ERoomProperties.HasAttachmentsProperty);
            AnnouncementPropertySet.AddProperty(ERoomProperties.IdProperty);
            AnnouncementPropertySet.AddProperty(ERoomProperties.ItemPath);
            AnnouncementPropertySet.AddProperty(ERoomProperties.ParentFolderName);
        }

    }
}
