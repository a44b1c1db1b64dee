/*
 * Holds one static Property object per record metadata field and builds them all in a single pass.
 * Each field is created from a key, a label and a PropertyType. The two choice fields also get an
 * allowed-value array copied from an enum's member names and are marked Restricted. The fields
 * have no initializers, so they stay null until InitializeProperties runs. After it returns, every
 * declared field, internal or public, holds an instance. The RecordType and ItemType enums are the
 * only other types the choice lists depend on.
 */
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmHPEContentExporter
{
    /// <summary>
    /// Fixed catalogue of record metadata fields the exporter offers. Each has an internal key, a
    /// display label and a value kind. InitializeProperties must run before any field is used;
    /// until then all fields are null, including the public ones.
    /// </summary>
    public static class HPEContentProperties
    {
        //hard coded only
        internal static Property RecordAccessionNumber, RecordAssignee, RecordAuthor, RecordClassification, RecordClassOfRecord, ConsignmentNumber, RecordContainer, RecordDateClosed, RecordDateCreated, RecordDateDue, RecordDatePublished, RecordDateReceived, RecordEditor, RecordExternalReference, RecordLastActionDate, RecordOwnerLocation, RecordPriority, RecordRecordType, RecordJurisdictions, RecordSeriesRecord, RecordTitle, RecordHistory, RecordClient,
            RecordAction, RecordAttachedKeywords, RecordAllContacts,
            RecordAssigneeStatus, RecordCheckedInBy, RecordCreator, RecordDateAssigned, RecordDateFinalized, DateLastUpdated,
            RecordDateModified, RecordAccessControl, RecordDateRegistered, RecordAllParts, RecordConversationId, RecordContainerTitle, RecordRequests, RecordHomeLocation, RecordMediaType, RecordDateSuperseded, RecordDocumentDetails, RecordDocumentHash, RecordDocumentLastAccessedDate, RecordDocumentType, LastUpdatedBy,
            RecordRootPartRecord, RecordCurrentVersion, RecordHasEmailAttachments, RecordHomeLocationStatus, RecordIsContainer, RecordIsRootOfPartSeries, RecordIsInPartSeries, RecordLastPartRecord, RecordLatestVersion, RecordElinkedDocuments, RecordNotes, RecordOtherContact, RecordMyAuthorizationComplete,
            RecordMyReviewComments, RecordMyReviewComplete, RecordPrimaryContact, RecordRelatedRecord, RecordRelatedTo, RecordRelatedRecs, RecordSuggestedFileName, RecordRepresentative, RecordRevisionCount, RecordSecurityLocks, RecordIsSigned, RecordDocumentSize,
            LocationViewPaneId, Url, Uri,
            RecordIsElectronic, RecordExtension, RecordMimeType, RecordESource;
        /// <summary>
        /// ID, Name, ItemType, IsVersionDocument, ParentDocId and RecordRelatedRecsHTML are the
        /// only fields visible outside this assembly, and every other field is internal. Exposing
        /// another field means changing its declaration, while its construction stays in
        /// InitializeProperties.
        /// </summary>
        public static Property ID;
        public static Property Name;
        public static Property ItemType;
        public static Property IsVersionDocument;
        public static Property ParentDocId;
        public static Property RecordRelatedRecsHTML;
        /// <summary>
        /// Declared apart from the internal batch but built in the same method, so it has the same
        /// null-until-initialized lifetime. With RecordDocumentSize it is one of two size fields,
        /// each with its own key and kind.
        /// </summary>
        internal static Property FileSizeProperty;
        /// <summary>
        /// Builds every field from scratch on each call. A second call replaces the instances, so
        /// references captured earlier are no longer the same objects as these fields.
        /// </summary>
        internal static void InitializeProperties()
        {
            // The record number is exposed under the key "Id". Code that looks fields up by key
            // must use this key, not the label.
            ID = new Property("Id", "RecordNumber", PropertyType.FloatingPoint);
            // The key "name" and the label "Name" differ only in case, so a case-sensitive lookup
            // by key must use the lower-case form.
            Name = new Property("name", "Name", PropertyType.FloatingPoint);
            // Long rather than Integer, so large byte counts fit.
            FileSizeProperty = new Property("fileSize", "FileSize", PropertyType.Integer);

            // From here on most keys repeat the field name. This differs from the lower-case keys
            // of Name, FileSizeProperty, ItemType, IsVersionDocument and ParentDocId.
            RecordAccessionNumber = new Property("RecordAccessionNumber", "Accession Number", PropertyType.Integer);
            // People fields such as assignee, author, editor, owner, creator, checked-in-by,
            // last-updated-by, representative, primary contact and other contact use the User
            // kind. RecordAllContacts is the exception and is LongText.
            RecordAssignee = new Property("RecordAssignee", "Assignee", PropertyType.User);
            RecordAuthor = new Property("RecordAuthor", "Author", PropertyType.User);
            RecordClassification = new Property("RecordClassification", "Classification", PropertyType.FloatingPoint);
            RecordClassOfRecord = new Property("RecordClassOfRecord", "Record Class", PropertyType.FloatingPoint);
            // The label "Number" is bare, so the key is the only place where this field is named
            // in full. Every constructor call takes the key first and the label second.
            ConsignmentNumber = new Property("ConsignmentNumber", "Number", PropertyType.Integer);
            RecordContainer = new Property("RecordContainer", "Record Container", PropertyType.FloatingPoint);
            // Every field whose label names a date is built with DateOnly, from here through
            // RecordDocumentLastAccessedDate, so none of them uses a different date or time kind.
            RecordDateClosed = new Property("RecordDateClosed", "Date Closed", PropertyType.DateOnly);
            RecordDateCreated = new Property("RecordDateCreated", "Date Created", PropertyType.DateOnly);
            RecordDateDue = new Property("RecordDateDue", "Date Due", PropertyType.DateOnly);
            RecordDatePublished = new Property("RecordDatePublished", "Date Published", PropertyType.DateOnly);
            RecordDateReceived = new Property("RecordDateReceived", "Date Received", PropertyType.DateOnly);
            RecordEditor = new Property("RecordEditor", "Editor", PropertyType.User);
            RecordExternalReference = new Property("RecordExternalReference", "External ID", PropertyType.FloatingPoint);
            RecordLastActionDate = new Property("RecordLastActionDate", "Last Action Date", PropertyType.DateOnly);
            RecordOwnerLocation = new Property("RecordOwnerLocation", "Owner", PropertyType.User);
            RecordPriority = new Property("RecordPriority", "Priority", PropertyType.FloatingPoint);
            RecordClient = new Property("RecordClient", "Client", PropertyType.FloatingPoint);

            // The capacity of 2 is only a starting size. The list grows to however many members
            // RecordType has.
            List<string> enums = new List<string>(2);
            // Allowed values are the enum member names taken from ToString. Renaming or adding a
            // RecordType member changes what this field accepts.
            foreach (RecordType enumValue in System.Enum.GetValues(typeof(RecordType)))
                enums.Add(enumValue.ToString());
            // The Restricted flag is set in addition to the Restricted kind, so checks on either
            // one treat this field as a fixed list.
            RecordRecordType = new Property("RecordRecordType", "Record Type", PropertyType.Choice, enums.ToArray()) { Restricted = true };
            RecordSeriesRecord = new Property("RecordSeriesRecord", "Series record", PropertyType.FloatingPoint);
            RecordJurisdictions = new Property("RecordJurisdictions", "Jurisdictions", PropertyType.FloatingPoint);
            // LongText is used by RecordAction, RecordTitle, RecordHistory, RecordAllContacts,
            // RecordAccessControl, RecordDocumentDetails, RecordMyReviewComments and
            // RecordRelatedRecs. Code that switches on the kind sees all of them as the same kind.
            RecordAction = new Property("RecordAction", "All Actions", PropertyType.LongText);
            RecordAttachedKeywords = new Property("RecordAttachedKeywords", "Attached Thesaurus Terms", PropertyType.FloatingPoint);

            RecordTitle = new Property("RecordTitle", "Title", PropertyType.LongText);

            // A fresh list is needed here. Reusing the previous one would mix RecordType names
            // into the ItemType values.
            enums = new List<string>(3);
            // As with RecordType, the allowed values follow the ItemType member names, and the
            // capacity grows past 3 if needed.
            foreach (ItemType enumValue in System.Enum.GetValues(typeof(ItemType)))
                enums.Add(enumValue.ToString());
            // Assigning the public ItemType field here leaves the ItemType enum named in the loop
            // above unaffected.
            ItemType = new Property("itemType", "Item Type", PropertyType.Choice, enums.ToArray()) { Restricted = true };
            RecordHistory = new Property("RecordHistory", "Audit Events", PropertyType.LongText);
            // Together with ParentDocId, marks a version document and the document it belongs to.
            IsVersionDocument = new Property("isVersionDocument", "Is Version Document", PropertyType.Boolean);
            // Uses the same FloatingPoint kind as ID, so a parent reference and a record number
            // have the same type.
            ParentDocId = new Property("parentDocId", "Parent Document Id", PropertyType.FloatingPoint);

            RecordAllContacts = new Property("RecordAllContacts", "All contacts", PropertyType.LongText);
            RecordAssigneeStatus = new Property("RecordAssigneeStatus", "Assignee Status", PropertyType.FloatingPoint);
            RecordCheckedInBy = new Property("RecordCheckedInBy", "Checked In By", PropertyType.User);
            RecordCreator = new Property("RecordCreator", "Creator", PropertyType.User);
            RecordDateAssigned = new Property("RecordDateAssigned", "Date Assigned", PropertyType.DateOnly);
            RecordDateFinalized = new Property("RecordDateFinalized", "Date Declared As Final", PropertyType.DateOnly);
            DateLastUpdated = new Property("DateLastUpdated", "Date Last Updated", PropertyType.DateOnly);
            RecordDateModified = new Property("RecordDateModified", "Date Modified", PropertyType.DateOnly);
            RecordAccessControl = new Property("RecordAccessControl", "Access Control (As metadata)", PropertyType.LongText);
            RecordDateRegistered = new Property("RecordDateRegistered", "Date Registered", PropertyType.DateOnly);
            RecordAllParts = new Property("RecordAllParts", "All Parts", PropertyType.FloatingPoint);
            RecordConversationId = new Property("RecordConversationId", "Email Conversation ID", PropertyType.FloatingPoint);
            RecordContainerTitle = new Property("RecordContainerTitle", "Container Title", PropertyType.FloatingPoint);
            RecordRequests = new Property("RecordRequests", "Current requests", PropertyType.FloatingPoint);
            RecordHomeLocation = new Property("RecordHomeLocation", "Home", PropertyType.FloatingPoint);
            RecordMediaType = new Property("RecordMediaType", "Internet Media Type", PropertyType.FloatingPoint);
            RecordDateSuperseded = new Property("RecordDateSuperseded", "Date Superseded", PropertyType.DateOnly);
            RecordDocumentDetails = new Property("RecordDocumentDetails", "Document Details", PropertyType.LongText);
            RecordDocumentHash = new Property("RecordDocumentHash", "Document Hash", PropertyType.FloatingPoint);
            RecordDocumentLastAccessedDate = new Property("RecordDocumentLastAccessedDate", "Document Last Accessed Date", PropertyType.DateOnly);
            RecordDocumentType = new Property("RecordDocumentType", "Document Type", PropertyType.FloatingPoint);
            LastUpdatedBy = new Property("LastUpdatedBy", "Last Updated By", PropertyType.User);
            RecordRootPartRecord = new Property("RecordRootPartRecord", "First Part", PropertyType.FloatingPoint);
            RecordCurrentVersion = new Property("RecordCurrentVersion", "Latest Finalized Version", PropertyType.FloatingPoint);
            // The Boolean fields are RecordHasEmailAttachments, RecordIsContainer,
            // RecordIsRootOfPartSeries, RecordIsInPartSeries, RecordMyAuthorizationComplete,
            // RecordMyReviewComplete, RecordIsSigned, RecordIsElectronic and the public
            // IsVersionDocument.
            RecordHasEmailAttachments = new Property("RecordHasEmailAttachments", "Has Email Attachments", PropertyType.Boolean);
            RecordHomeLocationStatus = new Property("RecordHomeLocationStatus", "Home Status", PropertyType.FloatingPoint);
            RecordIsContainer = new Property("RecordIsContainer", "Is a container", PropertyType.Boolean);
            RecordIsRootOfPartSeries = new Property("RecordIsRootOfPartSeries", "Is First Part", PropertyType.Boolean);
            RecordIsInPartSeries = new Property("RecordIsInPartSeries", "Is Part", PropertyType.Boolean);
            RecordLastPartRecord = new Property("RecordLastPartRecord", "Latest Part", PropertyType.FloatingPoint);
            RecordLatestVersion = new Property("RecordLatestVersion", "Latest Version", PropertyType.FloatingPoint);
            RecordElinkedDocuments = new Property("RecordElinkedDocuments", "Linked Documents", PropertyType.FloatingPoint);
            // RecordNotes and RecordRelatedRecsHTML are the only RichText fields in the catalogue.
            RecordNotes = new Property("RecordNotes", "Notes", PropertyType.RichText);

            RecordOtherContact = new Property("RecordOtherContact", "Other contact", PropertyType.User);
            RecordMyAuthorizationComplete = new Property("RecordMyAuthorizationComplete", "My Authorization Complete", PropertyType.Boolean);
            RecordMyReviewComments = new Property("RecordMyReviewComments", "My Review Comments", PropertyType.LongText);
            RecordMyReviewComplete = new Property("RecordMyReviewComplete", "My Review Complete", PropertyType.Boolean);
            RecordPrimaryContact = new Property("RecordPrimaryContact", "Primary contact", PropertyType.User);
            RecordRelatedRecord = new Property("RecordRelatedRecord", "Related record", PropertyType.FloatingPoint);
            RecordRelatedTo = new Property("RecordRelatedTo", "Related ID", PropertyType.FloatingPoint);
            RecordRelatedRecs = new Property("RecordRelatedRecs", "Related records", PropertyType.LongText);

            // Pairs with RecordRelatedRecs above but has its own key, the RichText kind and public
            // visibility. Outside code can reach this form, while the LongText form stays
            // internal.
            RecordRelatedRecsHTML = new Property("RecordRelatedRecsHTML", "Related records HTML", PropertyType.RichText);

            RecordSuggestedFileName = new Property("RecordSuggestedFileName", "Suggested File Name", PropertyType.FloatingPoint);
            RecordRepresentative = new Property("RecordRepresentative", "Representative", PropertyType.User);
            // Integer is used only by RecordAccessionNumber, ConsignmentNumber,
            // RecordRevisionCount and FileSizeProperty. All other numeric-looking fields, such as
            // RecordDocumentSize, are FloatingPoint.
            RecordRevisionCount = new Property("RecordRevisionCount", "Revision Count", PropertyType.Integer);
            RecordSecurityLocks = new Property("RecordSecurityLocks", "Security Locks", PropertyType.FloatingPoint);
            RecordIsSigned = new Property("RecordIsSigned", "Signature", PropertyType.Boolean);
            // Kept separate from FileSizeProperty. This field has key "RecordDocumentSize" and the
            // FloatingPoint kind, while that one has key "fileSize" and the Integer kind, so the
            // two never match each other by key.
            RecordDocumentSize = new Property("RecordDocumentSize", "Size", PropertyType.FloatingPoint);

            // These fields, like ConsignmentNumber, DateLastUpdated and LastUpdatedBy, lack the
            // Record prefix, so a prefix test on keys does not select the whole catalogue.
            LocationViewPaneId = new Property("LocationViewPaneId", "View Pane ID", PropertyType.FloatingPoint);
            Url = new Property("Url", "Web URL", PropertyType.FloatingPoint);
            Uri = new Property("Uri", "Unique Identifier", PropertyType.FloatingPoint);
            RecordIsElectronic = new Property("RecordIsElectronic", "Is Electronic", PropertyType.Boolean);
            RecordExtension = new Property("RecordExtension", "Extention", PropertyType.FloatingPoint);
            // Shares the label "Internet Media Type" with RecordMediaType, so labels are not
            // unique and only the key tells these two fields apart.
            RecordMimeType = new Property("RecordMimeType", "Internet Media Type", PropertyType.FloatingPoint);
            RecordESource = new Property("RecordESource ", "Source Document", PropertyType.FloatingPoint);
        }
    }
}
