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
        public static Property ID;
        public static Property Name;
        public static Property ItemType;
        public static Property IsVersionDocument;
        public static Property ParentDocId;
        public static Property RecordRelatedRecsHTML;
        internal static Property FileSizeProperty;
        /// <summary>
        /// Builds every field from scratch on each call. A second call replaces the instances, so
        /// references captured earlier are no longer the same objects as these fields.
        /// </summary>
        internal static void InitializeProperties()
        {
            // The record number is exposed under the key "Id". Code that looks fields up by key
            // must use this key, not the label.
            ID = new Property("Id", "RecordNumber", PropertyType.Number);
            Name = new Property("name", "Name", PropertyType.Number);
            // Long rather than Integer, so large byte counts fit.
            FileSizeProperty = new Property("fileSize", "FileSize", PropertyType.Long);

            RecordAccessionNumber = new Property("RecordAccessionNumber", "Accession Number", PropertyType.Integer);
            RecordAssignee = new Property("RecordAssignee", "Assignee", PropertyType.ID);
            RecordAuthor = new Property("RecordAuthor", "Author", PropertyType.ID);
            RecordClassification = new Property("RecordClassification", "Classification", PropertyType.Number);
            RecordClassOfRecord = new Property("RecordClassOfRecord", "Record Class", PropertyType.Number);
            ConsignmentNumber = new Property("ConsignmentNumber", "Number", PropertyType.Integer);
            RecordContainer = new Property("RecordContainer", "Record Container", PropertyType.Number);
            RecordDateClosed = new Property("RecordDateClosed", "Date Closed", PropertyType.Date);
            RecordDateCreated = new Property("RecordDateCreated", "Date Created", PropertyType.Date);
            RecordDateDue = new Property("RecordDateDue", "Date Due", PropertyType.Date);
            RecordDatePublished = new Property("RecordDatePublished", "Date Published", PropertyType.Date);
            RecordDateReceived = new Property("RecordDateReceived", "Date Received", PropertyType.Date);
            RecordEditor = new Property("RecordEditor", "Editor", PropertyType.ID);
            RecordExternalReference = new Property("RecordExternalReference", "External ID", PropertyType.Number);
            RecordLastActionDate = new Property("RecordLastActionDate", "Last Action Date", PropertyType.Date);
            RecordOwnerLocation = new Property("RecordOwnerLocation", "Owner", PropertyType.ID);
            RecordPriority = new Property("RecordPriority", "Priority", PropertyType.Number);
            RecordClient = new Property("RecordClient", "Client", PropertyType.Number);

            // The capacity of 2 is only a starting size. The list grows to however many members
            // RecordType has.
            List<string> enums = new List<string>(2);
            // Allowed values are the enum member names taken from ToString. Renaming or adding a
            // RecordType member changes what this field accepts.
            foreach (RecordType enumValue in System.Enum.GetValues(typeof(RecordType)))
                enums.Add(enumValue.ToString());
            // The Restricted flag is set in addition to the Restricted kind, so checks on either
            // one treat this field as a fixed list.
            RecordRecordType = new Property("RecordRecordType", "Record Type", PropertyType.Restricted, enums.ToArray()) { Restricted = true };
            RecordSeriesRecord = new Property("RecordSeriesRecord", "Series record", PropertyType.Number);
            RecordJurisdictions = new Property("RecordJurisdictions", "Jurisdictions", PropertyType.Number);
            RecordAction = new Property("RecordAction", "All Actions", PropertyType.Text);
            RecordAttachedKeywords = new Property("RecordAttachedKeywords", "Attached Thesaurus Terms", PropertyType.Number);

            RecordTitle = new Property("RecordTitle", "Title", PropertyType.Number);

            // A fresh list is needed here. Reusing the previous one would mix RecordType names
            // into the ItemType values.
            enums = new List<string>(3);
            // As with RecordType, the allowed values follow the ItemType member names, and the
            // capacity grows past 3 if needed.
            foreach (ItemType enumValue in System.Enum.GetValues(typeof(ItemType)))
                enums.Add(enumValue.ToString());
            // Assigning the public ItemType field here leaves the ItemType enum named in the loop
            // above unaffected.
            ItemType = new Property("itemType", "Item Type", PropertyType.Restricted, enums.ToArray()) { Restricted = true };
            RecordHistory = new Property("RecordHistory", "Audit Events", PropertyType.Text);
            // Together with ParentDocId, marks a version document and the document it belongs to.
            IsVersionDocument = new Property("isVersionDocument", "Is Version Document", PropertyType.Boolean);
            ParentDocId = new Property("parentDocId", "Parent Document Id", PropertyType.Number);

            RecordAllContacts = new Property("RecordAllContacts", "All contacts", PropertyType.Text);
            RecordAssigneeStatus = new Property("RecordAssigneeStatus", "Assignee Status", PropertyType.Number);
            RecordCheckedInBy = new Property("RecordCheckedInBy", "Checked In By", PropertyType.ID);
            RecordCreator = new Property("RecordCreator", "Creator", PropertyType.ID);
            RecordDateAssigned = new Property("RecordDateAssigned", "Date Assigned", PropertyType.Date);
            RecordDateFinalized = new Property("RecordDateFinalized", "Date Declared As Final", PropertyType.Date);
            DateLastUpdated = new Property("DateLastUpdated", "Date Last Updated", PropertyType.Date);
            RecordDateModified = new Property("RecordDateModified", "Date Modified", PropertyType.Date);
            RecordAccessControl = new Property("RecordAccessControl", "Access Control (As metadata)", PropertyType.Text);
            RecordDateRegistered = new Property("RecordDateRegistered", "Date Registered", PropertyType.Date);
            RecordAllParts = new Property("RecordAllParts", "All Parts", PropertyType.Number);
            RecordConversationId = new Property("RecordConversationId", "Email Conversation ID", PropertyType.Number);
            RecordContainerTitle = new Property("RecordContainerTitle", "Container Title", PropertyType.Number);
            RecordRequests = new Property("RecordRequests", "Current requests", PropertyType.Number);
            RecordHomeLocation = new Property("RecordHomeLocation", "Home", PropertyType.Number);
            RecordMediaType = new Property("RecordMediaType", "Internet Media Type", PropertyType.Number);
            RecordDateSuperseded = new Property("RecordDateSuperseded", "Date Superseded", PropertyType.Date);
            RecordDocumentDetails = new Property("RecordDocumentDetails", "Document Details", PropertyType.Text);
            RecordDocumentHash = new Property("RecordDocumentHash", "Document Hash", PropertyType.Number);
            RecordDocumentLastAccessedDate = new Property("RecordDocumentLastAccessedDate", "Document Last Accessed Date", PropertyType.Date);
            RecordDocumentType = new Property("RecordDocumentType", "Document Type", PropertyType.Number);
            LastUpdatedBy = new Property("LastUpdatedBy", "Last Updated By", PropertyType.ID);
            RecordRootPartRecord = new Property("RecordRootPartRecord", "First Part", PropertyType.Number);
            RecordCurrentVersion = new Property("RecordCurrentVersion", "Latest Finalized Version", PropertyType.Number);
            RecordHasEmailAttachments = new Property("RecordHasEmailAttachments", "Has Email Attachments", PropertyType.Boolean);
            RecordHomeLocationStatus = new Property("RecordHomeLocationStatus", "Home Status", PropertyType.Number);
            RecordIsContainer = new Property("RecordIsContainer", "Is a container", PropertyType.Boolean);
            RecordIsRootOfPartSeries = new Property("RecordIsRootOfPartSeries\u00A0", "Is First Part", PropertyType.Boolean);
            RecordIsInPartSeries = new Property("RecordIsInPartSeries", "Is Part", PropertyType.Boolean);
            RecordLastPartRecord = new Property("RecordLastPartRecord", "Latest Part", PropertyType.Number);
            RecordLatestVersion = new Property("RecordLatestVersion", "Latest Version", PropertyType.Number);
            RecordElinkedDocuments = new Property("RecordElinkedDocuments", "Linked Documents", PropertyType.Number);
            RecordNotes = new Property("RecordNotes", "Notes", PropertyType.NumberBoolean);

            RecordOtherContact = new Property("RecordOtherContact", "Other contact", PropertyType.ID);
            RecordMyAuthorizationComplete = new Property("RecordMyAuthorizationComplete", "My Authorization Complete", PropertyType.Boolean);
            RecordMyReviewComments = new Property("RecordMyReviewComments", "My Review Comments", PropertyType.Text);
            RecordMyReviewComplete = new Property("RecordMyReviewComplete", "My Review Complete", PropertyType.Boolean);
            RecordPrimaryContact = new Property("RecordPrimaryContact", "Primary contact", PropertyType.ID);
            RecordRelatedRecord = new Property("RecordRelatedRecord\u00A0", "Related record", PropertyType.Number);
            RecordRelatedTo = new Property("RecordRelatedTo", "Related ID", PropertyType.Number);
            RecordRelatedRecs = new Property("RecordRelatedRecs", "Related records", PropertyType.Text);

            RecordRelatedRecsHTML = new Property("RecordRelatedRecsHTML", "Related records HTML", PropertyType.NumberBoolean);

            RecordSuggestedFileName = new Property("RecordSuggestedFileName", "Suggested File Name", PropertyType.Number);
            RecordRepresentative = new Property("RecordRepresentative", "Representative", PropertyType.ID);
            RecordRevisionCount = new Property("RecordRevisionCount", "Revision Count", PropertyType.Integer);
            RecordSecurityLocks = new Property("RecordSecurityLocks", "Security Locks", PropertyType.Number);
            RecordIsSigned = new Property("RecordIsSigned", "Signature", PropertyType.Boolean);
            RecordDocumentSize = new Property("RecordDocumentSize", "Size", PropertyType.Number);

            LocationViewPaneId = new Property("LocationViewPaneId", "View Pane ID", PropertyType.Number);
            Url = new Property("Url", "Web URL", PropertyType.Number);
            Uri = new Property("Uri", "Unique Identifier", PropertyType.Number);
            RecordIsElectronic = new Property("RecordIsElectronic", "Is Electronic", PropertyType.Boolean);
            RecordExtension = new Property("RecordExtension", "Extention", PropertyType.Number);
            RecordMimeType = new Property("RecordMimeType", "Internet Media Type", PropertyType.Number);
            RecordESource = new Property("RecordESource ", "Source Document", PropertyType.Number);
        }
    }
}
