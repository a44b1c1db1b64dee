/*
 * Holds a catalogue of Property descriptors for exported Confluence items as static fields, and
 * builds lowercase lookup lists of property ids and titles. InitializeProperties must run before
 * any of these fields is read, because each Property field stays null until that method assigns
 * it. StoreHardcodedPropertiesIdTitle reads ConfluencePropertySets.AllPropertySets, not the fields
 * declared here, so its lists hold only properties that some property set contains. Run it after
 * those sets are filled. The two lists are shared static state, and each call to that method
 * replaces both of them.
 */
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;


namespace Talnelio.Common.EcmConfluenceExporter
{
    internal static class ConfluenceProperties
    {
        /// <summary>
        /// Every Property field below is null until InitializeProperties runs. After that, every
        /// reader of the class shares the same instance.
        /// </summary>
        internal static Property KeyProperty;
        internal static Property SummaryTypeProperty;
        internal static Property ReporterTypeProperty;
        internal static Property ResolutionTypeProperty;
        internal static Property ExpandProperty;
        internal static Property FieldsProperty;
        internal static Property SelfProperty;
        internal static Property IssueTypeProperty;
        internal static Property ProjectKeyProperty;
        internal static Property IdProperty;
        internal static Property ParentPageIdProperty;
        internal static Property AnsistorIdsProperty;
        internal static Property ServerBuildIdProperty;
        internal static Property SpaceKeyProperty;
        internal static Property TitleProperty;
        internal static Property PostTitleProperty;
        internal static Property ItemUrlProperty;
        internal static Property SourceItemUrlProperty;
        internal static Property VersionProperty;
        internal static Property BodyProperty;
        internal static Property CreatedProperty;
        internal static Property CreatorProperty;
        internal static Property ModifiedProperty;
        internal static Property PublishedProperty;
        internal static Property ModifierProperty;
        internal static Property WikiFieldProperty;
        internal static Property CanvasContent1;
        internal static Property PageLayoutProperty;
        internal static Property PageContentProperty;
        internal static Property FileNameProperty;
        internal static Property CommentProperty;
        internal static Property KeywordsProperty;
        internal static Property DescriptionProperty;
        internal static Property HomePageProperty;
        internal static Property UrlProperty;
        internal static Property ItemTypeProperty;
        internal static Property PriorityProperty;
        internal static Property AssignedToProperty;
        internal static Property DueDateProperty;
        internal static Property StatusProperty;
        internal static Property DateStartedProperty;
        internal static Property CompletedProperty;
        internal static Property FileSizeProperty;
        internal static Property ParentNameProperty;
        internal static Property FolderPathProperty;
        internal static Property SenderProperty;
        internal static Property ReceivedProperty;
        internal static Property SubjectProperty;
        internal static Property ParentCommentIdProperty;
        internal static Property CommentIdProperty;
        internal static Property StartAtProperty;
        internal static Property EndAtProperty;
        internal static Property ParticipantsProperty;
        internal static Property AllDayEvent;
        internal static Property CalendarDescriptionTextProperty;
        internal static Property IsRecurring;
        internal static Property Category;
        internal static Property RecurrenceProperty;
        internal static Property IsLatestPageProperty;
        internal static Property DurationProperty;
        internal static Property CurrentVersionId;

        /// <summary>
        /// These hold the distinct lowercase titles and ids gathered by
        /// StoreHardcodedPropertiesIdTitle. They are null until that method has run once.
        /// </summary>
        internal static List<string> PropertiesTitles;
        internal static List<string> PropertiesIDs;
        /// <summary>
        /// These three fields are declared after the lists but are assigned at the end of
        /// InitializeProperties together with the rest.
        /// </summary>
        internal static Property HasTabMacro;
        internal static Property HasJiraMacro;
        internal static Property TaggedUserProperty;

        internal static void InitializeProperties()
        {
            // Each call creates new Property instances and overwrites the fields. A reference
            // taken before a repeated call is therefore no longer the same object as the field
            // after it.
            IssueTypeProperty = new Property("issuetype", "Issuetype", PropertyType.MultipleChoice);
            SummaryTypeProperty = new Property("summary", "Summary", PropertyType.MultipleChoice);
            ReporterTypeProperty = new Property("reporter", "Reporter", PropertyType.Choice);
            ResolutionTypeProperty = new Property("resolution", "Resolution", PropertyType.Choice);
            ExpandProperty = new Property("expand", "Expand", PropertyType.ShortText);
            FieldsProperty = new Property("fields", "Fields", PropertyType.ShortText);
            SelfProperty = new Property("self", "Self", PropertyType.HyperLink);
            KeyProperty = new Property("key", "Key", PropertyType.Integer);
            FileNameProperty = new Property("fileName", "File Name", PropertyType.Choice);
            ParentPageIdProperty = new Property("parentId", "Parent Id", PropertyType.Choice);
            IdProperty = new Property("Id", "ID", PropertyType.Integer);
            ServerBuildIdProperty = new Property("serverBuildId", "ServerBuildId", PropertyType.Choice);
            SpaceKeyProperty = new Property("spaceKey", "SpaceKey", PropertyType.Choice);
            ProjectKeyProperty = new Property("projectKey", "Projectkey", PropertyType.Choice);
            TitleProperty = new Property("title", "Title", PropertyType.Choice);
            PostTitleProperty = new Property("PostTitle","Post Title", PropertyType.Choice);
            SourceItemUrlProperty = new Property("sourceitemUrl", "SourceItemUrl", PropertyType.HyperLink);
            ItemUrlProperty = new Property("itemUrl", "ItemUrl", PropertyType.HyperLink);
            VersionProperty = new Property("version", "Version", PropertyType.Integer);
            BodyProperty = new Property("body", "Body", PropertyType.ShortText);
            CreatedProperty = new Property("created", "Created", PropertyType.DateTime);
            CreatorProperty =  new Property("createdBy", "Created By", PropertyType.User);
            WikiFieldProperty = new Property("wikiField", "WikiField", PropertyType.ShortText);
            CanvasContent1 = new Property("canvasContent1", "Canvas Content1", PropertyType.ShortText);
            PageLayoutProperty = new Property("pageLayout", "Page Layout", PropertyType.Choice);
            PageContentProperty = new Property("PublishingPageContent", "Page Content", PropertyType.ShortText);
            ModifiedProperty =  new Property("modified", "Modified", PropertyType.DateTime);
            PublishedProperty = new Property("PublishedDate", "Published", PropertyType.DateTime);
            ModifierProperty =  new Property("modifiedBy", "Modified By", PropertyType.User);
            CommentProperty = new Property("comments", "Comments", PropertyType.ShortText);
            KeywordsProperty = new Property("keyWords", "Keywords", PropertyType.MultipleChoice);
            DescriptionProperty = new Property("description", "Description", PropertyType.ShortText);
            HomePageProperty = new Property("isHomepage", "Is Homepage", PropertyType.Boolean);
            UrlProperty = new Property("url", "URL", PropertyType.HyperLink);
            AnsistorIdsProperty = new Property("ansistorIds", "Ansistor Ids", PropertyType.Choice);
            ItemTypeProperty = new Property("itemType", "ItemType", PropertyType.Choice);
            // Priority and Status are the only properties here given a fixed list of allowed
            // values, and both are marked Restricted. In each list, "None" is the last value.
            PriorityProperty = new Property("priority", "Priority", PropertyType.Choice, new[] { "Low", "Medium", "High", "None" }){Restricted = true};
            StatusProperty = new Property("status", "Status", PropertyType.Choice, new[] { "Canceled", "Completed", "Pending", "In Process", "Issue", "On Hold", "None" }){Restricted = true};
            DateStartedProperty = new Property("startDate", "Start Date", PropertyType.DateTime);
            DueDateProperty = new Property("DueDate", "Due Date", PropertyType.DateTime);
            AssignedToProperty = new Property("assignedTo", "Assigned To", PropertyType.MultipleChoice);
            CompletedProperty = new Property("completed", "%Completed", PropertyType.Integer);
            FileSizeProperty = new Property("fileSize", "FileSize", PropertyType.FloatingPoint);
            ParentNameProperty = new Property("parentName", "Parent Name", PropertyType.Choice);
            CurrentVersionId = new Property("currentVersionId", "Current Version Id", PropertyType.Integer);
            SenderProperty = new Property("sender", "Sender", PropertyType.Choice);
            ReceivedProperty = new Property("receivedTime", "Received", PropertyType.DateTime);
            SubjectProperty = new Property("subject", "Subject", PropertyType.Choice);
            ParentCommentIdProperty =  new Property("ParentCommentId", "ParentCommentID", PropertyType.Integer);
            CommentIdProperty = new Property("CommentId", "CommentID", PropertyType.Integer);
            AllDayEvent = new Property("fAllDayEvent", "Is All Day Event", PropertyType.Boolean);
            StartAtProperty = new Property("EventDate", "Start At", PropertyType.DateTime);
            EndAtProperty =  new Property("EndDate", "End At", PropertyType.DateTime);
            ParticipantsProperty = new Property("ParticipantsPicker", "Invitees", PropertyType.MultipleChoice);
            // This shares the label "Description" with DescriptionProperty, and its first string
            // differs from that one only in case. If both sit in property sets, the lowercasing in
            // StoreHardcodedPropertiesIdTitle turns them into one title entry and one id entry.
            CalendarDescriptionTextProperty = new Property("Description", "Description", PropertyType.MultipleChoice);
            IsRecurring = new Property("isRecurring", "IsRecurring", PropertyType.Boolean);
            Category = new Property("Category", "Category", PropertyType.Choice);
            RecurrenceProperty = new Property("reccurence", "Reccurence", PropertyType.ShortText);
            FolderPathProperty = new Property("folderpath", "Folder Path", PropertyType.HyperLink);

            // These flags and the counters below are assigned last. A reader that touches them
            // while this method is still running sees null.
            IsLatestPageProperty = new Property("isLatestPage", "IsLatestPage", PropertyType.Boolean);
            HasTabMacro = new Property("hasTabMacro", "HasTabMacro", PropertyType.Boolean);
            HasJiraMacro = new Property("hasJiraMacro", "HasJiraMacro", PropertyType.Boolean);
            DurationProperty = new Property("Duration", "Duration", PropertyType.Integer);
            TaggedUserProperty = new Property("taggedUsers", "TaggedUsers", PropertyType.MultipleChoice);
        }

        /// <summary>
        /// Rebuilds PropertiesTitles and PropertiesIDs from every property in every set of
        /// ConfluencePropertySets.AllPropertySets. Values are lowercased so that entries differing
        /// only in case count as one. For example, properties titled "Title" and "TITLE" together
        /// add only "title".
        /// </summary>
        public static void StoreHardcodedPropertiesIdTitle()
        {
            // New lists replace the old ones rather than being merged into them, so entries from
            // an earlier call are dropped. This holds even if a property set has since been
            // removed.
            PropertiesTitles = new List<string>();
            PropertiesIDs = new List<string>();

            // Locking on the AllPropertySets object keeps any other code that locks on that same
            // object from running while its Values are enumerated. Code that changes the sets
            // without taking this lock is not held off.
            lock (ConfluencePropertySets.AllPropertySets)
            {

                foreach (var curPropSet in ConfluencePropertySets.AllPropertySets.Values)
                {
                    foreach (var curProp in curPropSet.Properties)
                    {

                        // ToLowerInvariant gives the same result whatever the machine's culture,
                        // so the lists do not vary with locale. A property with a null Title
                        // throws here and leaves both lists only partly filled.
                        string curTitle = curProp.Title.ToLowerInvariant();
                        // Contains is a linear scan, so building the list grows with the square of
                        // the number of properties. The first occurrence of a title fixes its
                        // position, so the list keeps the order in which titles are first met.
                        if (!PropertiesTitles.Contains(curTitle))
                            PropertiesTitles.Add(curTitle);

                        // Ids are deduplicated separately from titles, so the two lists can differ
                        // in length. Index i in one list need not belong to the same property as
                        // index i in the other.
                        string curID = curProp.Id.ToLowerInvariant();
                        if (!PropertiesIDs.Contains(curID))
                            PropertiesIDs.Add(curID);
                    }
                }
            }

        }
    }
}
