/*
 * Builds the fixed catalogue of property sets the Confluence exporter uses to describe items.
 * There is one PropertySet for each item kind: server, space, folder, wiki page, blog page,
 * bookmark, comment, attachment, task, mail and calendar. Each set is filled from shared
 * definitions in ConfluenceProperties. InitializePropertySets creates every set, exposes each
 * through its own static field, and registers all eleven in AllPropertySets keyed by their Id. It
 * then calls ConfluenceProperties.StoreHardcodedPropertiesIdTitle. Nothing is built lazily, so
 * until that method has run every set field is null and the dictionary is empty; it has to be
 * called before any code reads them.
 */
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter
{
    /// <summary>
    /// Static holder with no instance state; its set fields are assigned only inside
    /// InitializePropertySets.
    /// </summary>
    internal static class ConfluencePropertySets
    {
        /// <summary>
        /// Each field holds one set built by InitializePropertySets and is null before that call.
        /// The same ConfluenceProperties member is added to several sets; for example,
        /// ItemTypeProperty goes into every one of them.
        /// </summary>
        internal static PropertySet ServerPropertySet;
        internal static PropertySet SpacePropertySet;
        internal static PropertySet FolderPropertySet;
        internal static PropertySet WikiPagePropertySet;
        internal static PropertySet BlogPagePropertySet;
        internal static PropertySet BookmarkPropertySet;
        internal static PropertySet CommentPropertySet;
        internal static PropertySet AttachmentPropertySet;
        internal static PropertySet TaskPropertySet;
        internal static PropertySet MailPropertySet;
        internal static PropertySet CalendarPropertySet;
        /// <summary>
        /// Initialize Property Sets
        /// </summary>
        internal static void InitializePropertySets()
        {
            // Server, Space and Folder are the only sets that pass true as the third constructor
            // argument, while every set after them passes false. These three are also the only
            // sets that carry FolderPathProperty.
            ServerPropertySet = new PropertySet("Confluence", "Properties of Confluence Server", true);
            ServerPropertySet.AddProperty(ConfluenceProperties.TitleProperty);
            ServerPropertySet.AddProperty(ConfluenceProperties.SourceItemUrlProperty);
            ServerPropertySet.AddProperty(ConfluenceProperties.ItemUrlProperty);
            ServerPropertySet.AddProperty(ConfluenceProperties.VersionProperty);
            ServerPropertySet.AddProperty(ConfluenceProperties.ServerBuildIdProperty);
            ServerPropertySet.AddProperty(ConfluenceProperties.ItemTypeProperty);
            ServerPropertySet.AddProperty(ConfluenceProperties.FolderPathProperty);

            // The Space set has six entries: the space key plus title, both URLs, item type and
            // folder path. Unlike the Server set, it has no version or build id.
            SpacePropertySet = new PropertySet("Space", "Properties of Space", true);
            SpacePropertySet.AddProperty(ConfluenceProperties.SpaceKeyProperty);
            SpacePropertySet.AddProperty(ConfluenceProperties.TitleProperty);
            SpacePropertySet.AddProperty(ConfluenceProperties.SourceItemUrlProperty);
            SpacePropertySet.AddProperty(ConfluenceProperties.ItemUrlProperty);
            SpacePropertySet.AddProperty(ConfluenceProperties.ItemTypeProperty);
            SpacePropertySet.AddProperty(ConfluenceProperties.FolderPathProperty);

            // Folders carry ParentPageIdProperty and ParentNameProperty, the same parent pair that
            // wiki pages and attachments use. They have ItemUrlProperty but no
            // SourceItemUrlProperty.
            FolderPropertySet = new PropertySet("Folder", "Properties of Folder", true);
            FolderPropertySet.AddProperty(ConfluenceProperties.TitleProperty);
            FolderPropertySet.AddProperty(ConfluenceProperties.ItemTypeProperty);
            FolderPropertySet.AddProperty(ConfluenceProperties.SpaceKeyProperty);
            FolderPropertySet.AddProperty(ConfluenceProperties.FolderPathProperty);
            FolderPropertySet.AddProperty(ConfluenceProperties.ItemUrlProperty);
            FolderPropertySet.AddProperty(ConfluenceProperties.ParentPageIdProperty);
            FolderPropertySet.AddProperty(ConfluenceProperties.ParentNameProperty);

            // Wiki pages get the widest set, twenty-three properties. These include Version,
            // IsLatestPageProperty and CurrentVersionId, the HasTabMacro and HasJiraMacro flags,
            // AnsistorIdsProperty, HomePageProperty and TaggedUserProperty.
            WikiPagePropertySet = new PropertySet("WikiPage", "Properties of Wiki Pages", false);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.IdProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.TitleProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.SpaceKeyProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.SourceItemUrlProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.ItemUrlProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.VersionProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.CreatorProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.BodyProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.ModifierProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.ModifiedProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.HomePageProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.KeywordsProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.ItemTypeProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.CreatedProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.ParentPageIdProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.FileSizeProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.ParentNameProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.IsLatestPageProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.HasTabMacro);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.HasJiraMacro);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.AnsistorIdsProperty);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.CurrentVersionId);
            WikiPagePropertySet.AddProperty(ConfluenceProperties.TaggedUserProperty);

            // Blog pages share the version fields and both macro flags with the wiki set. They use
            // PublishedProperty where wiki pages use CreatedProperty, and they have no modifier,
            // parent, file size, home page or tagged-user entries.
            BlogPagePropertySet = new PropertySet("BlogPage", "Properties of Blog Pages", false);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.IdProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.SpaceKeyProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.TitleProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.BodyProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.KeywordsProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.ItemUrlProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.SourceItemUrlProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.VersionProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.ItemTypeProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.CreatorProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.PublishedProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.ModifiedProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.HasTabMacro);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.HasJiraMacro);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.IsLatestPageProperty);
            BlogPagePropertySet.AddProperty(ConfluenceProperties.CurrentVersionId);

            // Bookmarks are the only set with DescriptionProperty and UrlProperty. UrlProperty is
            // kept separate from ItemUrlProperty and SourceItemUrlProperty, which the set also
            // carries.
            BookmarkPropertySet = new PropertySet("Bookmark", "Properties of Bookmarks", false);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.IdProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.TitleProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.DescriptionProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.ItemUrlProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.SourceItemUrlProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.VersionProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.CreatorProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.CreatedProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.ModifierProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.ModifiedProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.KeywordsProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.UrlProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.SpaceKeyProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.ItemTypeProperty);
            BookmarkPropertySet.AddProperty(ConfluenceProperties.ParentPageIdProperty);

            // Comments carry ParentPageIdProperty together with ParentCommentIdProperty and
            // CommentIdProperty, and no other set uses those last two. PostTitleProperty also
            // appears only here, and unlike pages, comments have no SpaceKeyProperty.
            CommentPropertySet = new PropertySet("Comment", "Properties of Comments", false);
            CommentPropertySet.AddProperty(ConfluenceProperties.IdProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.ParentPageIdProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.TitleProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.PostTitleProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.BodyProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.CreatedProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.CreatorProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.ModifiedProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.ModifierProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.ItemTypeProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.SourceItemUrlProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.ItemUrlProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.ParentCommentIdProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.CommentIdProperty);
            CommentPropertySet.AddProperty(ConfluenceProperties.TaggedUserProperty);

            // Attachments are the only set with FileNameProperty and CommentProperty.
            // CommentProperty is an entry on the attachment itself and is not related to
            // CommentPropertySet above.
            AttachmentPropertySet = new PropertySet("Attachment", "Properties of Attachment", false);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.IdProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.ParentPageIdProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.SpaceKeyProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.FileNameProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.TitleProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.CreatedProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.CreatorProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.SourceItemUrlProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.ItemUrlProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.CommentProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.ItemTypeProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.VersionProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.FileSizeProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.ParentNameProperty);
            AttachmentPropertySet.AddProperty(ConfluenceProperties.ModifiedProperty);

            // Tasks have no Id, URL, space or creator entries. Their scheduling fields
            // (AssignedTo, Priority, Status, DueDate, DateStarted, Completed) appear in no other
            // set.
            TaskPropertySet = new PropertySet("Task", "Properties of Task", false);
            TaskPropertySet.AddProperty(ConfluenceProperties.TitleProperty);
            TaskPropertySet.AddProperty(ConfluenceProperties.BodyProperty);
            TaskPropertySet.AddProperty(ConfluenceProperties.ItemTypeProperty);
            TaskPropertySet.AddProperty(ConfluenceProperties.CreatedProperty);
            TaskPropertySet.AddProperty(ConfluenceProperties.AssignedToProperty);
            TaskPropertySet.AddProperty(ConfluenceProperties.PriorityProperty);
            TaskPropertySet.AddProperty(ConfluenceProperties.StatusProperty);
            TaskPropertySet.AddProperty(ConfluenceProperties.DueDateProperty);
            TaskPropertySet.AddProperty(ConfluenceProperties.DateStartedProperty);
            TaskPropertySet.AddProperty(ConfluenceProperties.CompletedProperty);

            // The Mail set has six entries and is the only set without TitleProperty.
            // SubjectProperty, SenderProperty and ReceivedProperty appear nowhere else.
            MailPropertySet = new PropertySet("Mail", "Properties of a Mail", false);
            MailPropertySet.AddProperty(ConfluenceProperties.ItemTypeProperty);
            MailPropertySet.AddProperty(ConfluenceProperties.ReceivedProperty);
            MailPropertySet.AddProperty(ConfluenceProperties.IdProperty);
            MailPropertySet.AddProperty(ConfluenceProperties.SenderProperty);
            MailPropertySet.AddProperty(ConfluenceProperties.FileSizeProperty);
            MailPropertySet.AddProperty(ConfluenceProperties.SubjectProperty);

            // Calendar entries are the only set using AllDayEvent, Participants,
            // CalendarDescriptionText, StartAt, EndAt, Category, IsRecurring, Recurrence and
            // Duration. They share only the title, item type, created, modified and URL entries
            // with the other sets.
            CalendarPropertySet = new PropertySet("Calendar Properties", "Properties of a calendar", false);
            CalendarPropertySet.AddProperty(ConfluenceProperties.AllDayEvent);
            CalendarPropertySet.AddProperty(ConfluenceProperties.TitleProperty);
            CalendarPropertySet.AddProperty(ConfluenceProperties.ParticipantsProperty);
            CalendarPropertySet.AddProperty(ConfluenceProperties.CalendarDescriptionTextProperty);
            CalendarPropertySet.AddProperty(ConfluenceProperties.StartAtProperty);
            CalendarPropertySet.AddProperty(ConfluenceProperties.EndAtProperty);
            CalendarPropertySet.AddProperty(ConfluenceProperties.ItemTypeProperty);
            CalendarPropertySet.AddProperty(ConfluenceProperties.CreatedProperty);
            CalendarPropertySet.AddProperty(ConfluenceProperties.ModifiedProperty);
            CalendarPropertySet.AddProperty(ConfluenceProperties.ItemUrlProperty);
            CalendarPropertySet.AddProperty(ConfluenceProperties.SourceItemUrlProperty);
            CalendarPropertySet.AddProperty(ConfluenceProperties.Category);
            CalendarPropertySet.AddProperty(ConfluenceProperties.IsRecurring);
            CalendarPropertySet.AddProperty(ConfluenceProperties.RecurrenceProperty);
            CalendarPropertySet.AddProperty(ConfluenceProperties.DurationProperty);

            // Registration uses Dictionary.Add, which throws ArgumentException when a key is
            // already present. So the eleven Ids must be distinct, and this method must run only
            // once, because nothing here clears the dictionary between calls.
            AllPropertySets.Add(ServerPropertySet.Id, ServerPropertySet);
            AllPropertySets.Add(SpacePropertySet.Id, SpacePropertySet);
            AllPropertySets.Add(FolderPropertySet.Id, FolderPropertySet);
            AllPropertySets.Add(WikiPagePropertySet.Id, WikiPagePropertySet);
            AllPropertySets.Add(BlogPagePropertySet.Id, BlogPagePropertySet);
            AllPropertySets.Add(BookmarkPropertySet.Id, BookmarkPropertySet);
            AllPropertySets.Add(CommentPropertySet.Id, CommentPropertySet);
            AllPropertySets.Add(AttachmentPropertySet.Id, AttachmentPropertySet);
            AllPropertySets.Add(TaskPropertySet.Id, TaskPropertySet);
            AllPropertySets.Add(MailPropertySet.Id, MailPropertySet);
            AllPropertySets.Add(CalendarPropertySet.Id, CalendarPropertySet);
            // Runs only after all eleven sets are built and registered, so it sees every set field
            // and AllPropertySets fully populated.
            ConfluenceProperties.StoreHardcodedPropertiesIdTitle();
        }

        /// <summary>
        /// Keyed by each set's Id. The field initializer runs before any static member of the class
        /// is used, so the dictionary already exists when InitializePropertySets fills it, even
        /// though it is declared after that method.
        /// </summary>
        internal static Dictionary<string, PropertySet> AllPropertySets = new Dictionary<string, PropertySet>();
    }
}
