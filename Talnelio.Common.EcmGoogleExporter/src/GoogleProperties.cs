/*
 * Builds one shared set of static `Property` descriptors for document, calendar event, photo and
 * album, contact and task items. Each descriptor pairs an identifier string and a display label
 * with a `PropertyType`, and choice descriptors also carry a value list. `InitializeProperties`
 * must run before any field is read, because the fields are null until it assigns them. The
 * `CustomOptions` it receives decide whether the photo-tag, photo-comment and contact address or
 * number fields are created and which type the tags use. The fields are process-wide state, so a
 * later call replaces them, and no branch ever assigns null back to a field.
 */
using System;
using System.Collections.Generic;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmGoogleExporter.CustomOptions;

namespace Talnelio.Common.EcmGoogleExporter
{
    /// <summary>
    /// Static holder, so every reader sees the instances from the most recent
    /// `InitializeProperties` call rather than per-export copies.
    /// </summary>
    internal static class GoogleProperties
    {
        /// <summary>
        /// Reading any of these fields before `InitializeProperties` has run yields null, and the
        /// option-dependent ones below can still be null after it.
        /// </summary>
        internal static Property TitleProperty;
        internal static Property IdProperty;
        internal static Property ParentDocumentIdProperty;
        internal static Property ItemTypeProperty;
        internal static Property ItemTypeIdProperty;
        internal static Property DocumentTypeProperty;
        internal static Property AlternateLinkProperty;
        internal static Property OwnerProperty;
        internal static Property KindProperty;
        internal static Property CategoriesProperty;
        internal static Property UpdatedProperty;
        internal static Property PublishedProperty;
        internal static Property LocationProperty;
        internal static Property DownloadUrlProperty;
        internal static Property SizeProperty;
        internal static Property CreatedByProperty;
        internal static Property ModifiedByProperty;
        internal static Property DocumentCommentProperty;
        internal static Property DescriptionProperty;
        internal static Property ColorProperty;
        internal static Property HiddenProperty;
        internal static Property TimeZoneProperty;
        internal static Property EditUrlProperty;
        internal static Property EventIdProperty;
        internal static Property TransparencyProperty;
        internal static Property VisibilityProperty;
        internal static Property LocationsProperty;
        internal static Property NotificationsProperty;
        internal static Property ParticipantsProperty;
        internal static Property EventStatusProperty;
        internal static Property ReccurenceProperty;
        internal static Property IsReccuringProperty;
        internal static Property AllDayEventProperty;
        /// <summary>
        /// Assigned as a Boolean under the identifier hasAttachments with the label Attachments.
        /// </summary>
        internal static Property HasAttachments;
        internal static Property BeginProperty;
        internal static Property EndProperty;
        internal static Property CalendarProperty;
        internal static Property CreatedDateProperty;
        internal static Property CommentingEnabledProperty;
        internal static Property LatitudeProperty;
        internal static Property LongitudeProperty;
        internal static Property AlbumAuthorProperty;
        internal static Property AlbumSummaryProperty;
        internal static Property NumPhotosProperty;
        internal static Property HeightProperty;
        internal static Property WidthProperty;
        internal static Property RotationProperty;
        internal static Property TimestampProperty;
        /// <summary>
        /// Assigned only when `ExportPhotoTags` is on, and `PhotoCommentProperty` only when
        /// `ExportPhotoComment` is on. Otherwise they keep their earlier value, which is null on
        /// the first call.
        /// </summary>
        internal static Property PhotoTagsProperty;
        internal static Property PhotoCommentProperty;
        /// <summary>
        /// These four primary-only fields are created only when the matching contact option is
        /// `SeparatePrimaryOnly`.
        /// </summary>
        internal static Property PrimaryEmailProperty;
        internal static Property PrimaryIMAddressProperty;
        internal static Property PrimaryPhoneNumberProperty;
        internal static Property PrimaryPostalAddressProperty;
        internal static Property OrganizationsProperty;
        internal static Property FirstNameProperty;
        internal static Property LastNameProperty;
        internal static Property MiddleNameProperty;
        internal static Property PrefixProperty;
        internal static Property SuffixProperty;
        internal static Property NickNameProperty;
        internal static Property BirthDayProperty;
        internal static Property AnniversaryProperty;
        internal static Property PhoneticFirstNameProperty;
        internal static Property PhoneticLastNameProperty;
        internal static Property ProfileURLProperty;
        internal static Property JobTitleProperty;
        /// <summary>
        /// These four list fields are created whenever the matching contact option is anything
        /// other than `Ignore`, which includes `SeparatePrimaryOnly`.
        /// </summary>
        internal static Property EmailsProperty;
        internal static Property IMAddressesProperty;
        internal static Property PhoneNumbersProperty;
        internal static Property PostalAddressesProperty;
        internal static Property BlogURLProperty;
        internal static Property HomePageURLProperty;
        internal static Property WorkURLProperty;
        internal static Property RelationSpouseProperty;
        internal static Property RelationsProperty;
        internal static Property NotesProperty;
        /// <summary>
        /// Task fields lack the Property suffix but are ordinary descriptors like the rest.
        /// </summary>
        internal static Property TaskDueDate;
        internal static Property TaskCompleted;
        internal static Property TaskStatus;
        internal static Property OriginalFileNameProperty;
        internal static Property UserContextProperty;
        internal static Property OrganizerProperty;

        /// <summary>
        /// Reads `ExportPhotoTags`, `PhotoTags`, `ExportPhotoComment` and the four contact options
        /// from `customOptions`. The first dereference comes only after dozens of unconditional
        /// assignments, so a null argument throws `NullReferenceException` with those earlier
        /// fields already replaced. Assignment order does not matter to the result, because no
        /// descriptor refers to another.
        /// </summary>
        internal static void InitializeProperties(CustomOptions.CustomOptions customOptions)
        {
            // The first string is the identifier form and the second the label form. Identifiers
            // are passed verbatim with mixed casing (for example "Originalfilename",
            // "UserContext", "IMs", "Phonenumbers"), so any match against them must use the exact
            // string.
            TitleProperty = new Property("title", "Title",
                                         PropertyType.ShortText);
            IdProperty = new Property("id", "Id",
                                      PropertyType.ShortText);
            // Integer-typed although `IdProperty` is `ShortText`, so a parent id must be numeric
            // while an item id need not be.
            ParentDocumentIdProperty = new Property(
                "parentDocumentId", "ParentDocumentId",
                PropertyType.Integer);
            // Twenty-two is only the starting capacity. If `ItemType` has more members, the list
            // grows, and fewer leaves unused slots, so the value need not track the enum.
            var items = new List<string>(22);

            // `Enum.GetValues` returns the members in ascending order of their underlying values,
            // so the choices follow that numeric order. Adding an `ItemType` member adds a choice
            // with no change here. Two names sharing one value would both format through
            // `ToString` to a single name and appear twice.
            foreach(ItemType t in Enum.GetValues(typeof(ItemType)))
            {
                items.Add(t.ToString());
            }

            // `Restricted` is set on every Choice descriptor built here: item type, document type,
            // transparency, visibility and event status. It is not set on `CategoriesProperty` or
            // the multiple-choice tags, which are built with no value list.
            ItemTypeProperty = new Property("itemType", "Item Type",
                                            PropertyType.Choice, items.ToArray()) {Restricted = true};
            ItemTypeIdProperty = new Property("itemTypeId",
                                              "Item Type Id", PropertyType.Integer);
            // A fixed four-entry list. Unlike item type, it does not follow any enum, so a new
            // document kind needs an entry added by hand.
            DocumentTypeProperty = new Property("documentType",
                                                "Document Type", PropertyType.Choice, new[] {"Document",
                                                "Presentation", "Spreadsheet", "PDF"}) {Restricted = true};
            AlternateLinkProperty = new Property("alternateLink",
                                                 "Alternate Link", PropertyType.HyperLink);
            OwnerProperty = new Property("owner", "Owner",
                                         PropertyType.User);
            KindProperty = new Property("kind", "Kind",
                                        PropertyType.ShortText);
            // MultipleChoice with no value list, so the choices are not fixed by this descriptor.
            CategoriesProperty = new Property("categories",
                                              "Categories", PropertyType.MultipleChoice);
            UpdatedProperty = new Property("updated", "Updated",
                                           PropertyType.DateTime);
            PublishedProperty = new Property("published", "Published",
                                             PropertyType.DateTime);
            LocationProperty = new Property("location", "Location",
                                            PropertyType.ShortText);
            DownloadUrlProperty = new Property("downloadUrl",
                                               "DownloadUrl", PropertyType.ShortText);
            // `RichText`, whereas `DocumentCommentProperty` below is `LongText`.
            DescriptionProperty = new Property("description",
                                               "Description", PropertyType.RichText);
            CreatedByProperty = new Property("createdBy",
                                             "CreatedBy", PropertyType.User);
            ModifiedByProperty = new Property("modifiedBy",
                                              "ModifiedBy", PropertyType.User);
            DocumentCommentProperty = new Property(
                "documentComment", "Document Comment",
                PropertyType.LongText);
            OriginalFileNameProperty = new Property(
                "Originalfilename", "Original File Name",
                PropertyType.ShortText);
            UserContextProperty = new Property("UserContext",
                                               "User Context", PropertyType.ShortText);
            ColorProperty = new Property("color", "Color",
                                         PropertyType.ShortText);
            HiddenProperty = new Property("hidden", "Hidden",
                                          PropertyType.Boolean);
            TimeZoneProperty = new Property("timeZone", "Time Zone",
                                            PropertyType.ShortText);
            EditUrlProperty = new Property("editUrl", "Edit Url",
                                           PropertyType.HyperLink);
            CreatedDateProperty = new Property("created",
                                               "Created", PropertyType.DateTime);
            // The object initializer spans several lines but sets only `Restricted`, exactly as
            // the single-line initializers elsewhere do.
            TransparencyProperty = new Property("transparency",
                                                "Transparency", PropertyType.Choice, new[] {"opaque", "transparent"})
                                       {
                                           Restricted
                                               = true
                                       };
            VisibilityProperty = new Property("visibility",
                                              "Visibility", PropertyType.Choice, new[] {"confidential", "default",
                                              "private", "public"}) {Restricted = true};
            HasAttachments = new Property("hasAttachments", "Attachments",
                                          PropertyType.Boolean);
            EventIdProperty = new Property("eventId", "EventId",
                                           PropertyType.ShortText);
            NotificationsProperty = new Property("notifications",
                                                 "Notifications", PropertyType.LongText);
            ParticipantsProperty = new Property("participants",
                                                "Participants", PropertyType.LongText);
            // Identifier eventStatus but label Status, so the label alone does not reveal that it
            // is event-specific.
            EventStatusProperty = new Property("eventStatus",
                                               "Status", PropertyType.Choice, new[] {"canceled", "confirmed",
                                               "tentative"}) {Restricted = true};
            // Recurrence uses two descriptors. This one carries the `RecurrenceData` type, while
            // `IsReccuringProperty` below uses the separate `Recurrence` type rather than
            // `Boolean`.
            ReccurenceProperty = new Property("recurrenceData",
                                              "RecurrenceData", PropertyType.RecurrenceData);
            // Begin and End use the identifiers eventDate and endDate, which differ from their
            // labels, so matching by label and by identifier give different strings.
            BeginProperty = new Property("eventDate", "Begin",
                                         PropertyType.DateTime);
            EndProperty = new Property("endDate", "End",
                                       PropertyType.DateTime);
            AllDayEventProperty = new Property("allDayEvent",
                                               "All Day Event", PropertyType.Boolean);
            IsReccuringProperty = new Property("isRecurring",
                                               "IsRecurring", PropertyType.Recurrence);
            OrganizerProperty = new Property("organizer",
                                               "Organizer", PropertyType.User);
            CalendarProperty = new Property("calendar", "Calendar",
                                            PropertyType.ShortText);
            AlbumAuthorProperty = new Property("albumAuthor",
                                               "Album Author", PropertyType.ShortText);
            AlbumSummaryProperty = new Property("albumSummary",
                                                "Album Summary", PropertyType.RichText);
            CommentingEnabledProperty = new Property(
                "commentingEnabled", "Commenting Enabled",
                PropertyType.Boolean);
            // Latitude and longitude are `FloatingPoint`, while the photo dimensions and rotation
            // below are `Integer`.
            LatitudeProperty = new Property("latitude", "Latitude",
                                            PropertyType.FloatingPoint);
            LongitudeProperty = new Property("longitude", "Longitude",
                                             PropertyType.FloatingPoint);
            NumPhotosProperty = new Property("numPhotos",
                                             "Num Photos", PropertyType.Integer);
            HeightProperty = new Property("height", "Height",
                                          PropertyType.Integer);
            WidthProperty = new Property("width", "Width",
                                         PropertyType.Integer);
            RotationProperty = new Property("rotation", "Rotation",
                                            PropertyType.Integer);
            // Uses the dedicated `Size` type rather than `Integer`.
            SizeProperty = new Property("size", "Size",
                                        PropertyType.Size);
            TimestampProperty = new Property("timestamp",
                                             "TimeStamp", PropertyType.DateTime);
            // Tag export has two levels. With `ExportPhotoTags` off, no tag descriptor is made.
            // With it on, `FreeText` gives a `ShortText` descriptor and any other `Tags` value
            // gives `MultipleChoice`. For example, `ExportPhotoTags` true with `PhotoTags` =
            // `FreeText` yields `ShortText`.
            if(customOptions.ExportPhotoTags)
            {
                // Only `FreeText` is tested, so every other current or future `Tags` member lands
                // in the `MultipleChoice` branch.
                if(customOptions.PhotoTags == Tags.FreeText)
                {
                    PhotoTagsProperty = new Property("photoTags",
                                                     "Tags", PropertyType.ShortText);
                }
                else
                {
                    PhotoTagsProperty = new Property("photoTags",
                                                     "Tags", PropertyType.MultipleChoice);
                }
            }
            // Created only when `ExportPhotoComment` is on, independently of the tag settings
            // above.
            if(customOptions.ExportPhotoComment)
            {
                PhotoCommentProperty = new Property("photoComment",
                                                    "Photo Comment", PropertyType.LongText);
            }

            // Contact descriptors start here. Name parts, dates and relations are all `ShortText`,
            // so birthday and anniversary are text rather than `DateTime`.
            OrganizationsProperty = new Property("organizations",
                                                 "Organizations", PropertyType.ShortText);
            JobTitleProperty = new Property("jobTitle", "Job Title",
                                            PropertyType.ShortText);
            FirstNameProperty = new Property("firstName",
                                             "First Name", PropertyType.ShortText);
            LastNameProperty = new Property("lastName", "Last Name",
                                            PropertyType.ShortText);
            MiddleNameProperty = new Property("middleName",
                                              "Middle Name", PropertyType.ShortText);
            PrefixProperty = new Property("prefix", "Prefix",
                                          PropertyType.ShortText);
            SuffixProperty = new Property("suffix", "Suffix",
                                          PropertyType.ShortText);
            NickNameProperty = new Property("nickName", "Nick Name",
                                            PropertyType.ShortText);
            BirthDayProperty = new Property("birthDay", "BirthDay",
                                            PropertyType.ShortText);
            AnniversaryProperty = new Property("anniversary",
                                               "Anniversary", PropertyType.ShortText);
            PhoneticFirstNameProperty = new Property(
                "phoneticFirstName", "Phonetic First Name",
                PropertyType.ShortText);
            PhoneticLastNameProperty = new Property("phonometicLastName",
                                                    "Phonetic Last Name", PropertyType.ShortText);
            // Profile, blog, home page and work addresses are `HyperLink`. The `Relations` and
            // `RelationSpouse` descriptors are plain text.
            ProfileURLProperty = new Property("ProfileURL",
                                              "Profile URL", PropertyType.HyperLink);
            RelationsProperty = new Property("relations", "Relations",
                                             PropertyType.ShortText);

            // Paired with the `!= Ignore` check further down. `SeparatePrimaryOnly` creates both
            // `PrimaryEmailProperty` and `EmailsProperty`, `Ignore` creates neither, and any other
            // value creates only `EmailsProperty`. The IM, phone and postal blocks below follow
            // the same rule with their own options.
            if(customOptions.ContactsEmails == EmailAddresses.SeparatePrimaryOnly)
            {
                PrimaryEmailProperty = new Property("primaryEmail",
                                                    "Email", PropertyType.ShortText);
            }

            // Same pattern as email, driven by `ContactsIMs`.
            if(customOptions.ContactsIMs == IMAddresses.SeparatePrimaryOnly)
            {
                PrimaryIMAddressProperty = new Property(
                    "primaryIMAddress", "IM Address",
                    PropertyType.ShortText);
            }

            // Label PhoneNumber (no space) for the primary field versus PhoneNumbers for the list
            // field below. The two descriptors are distinguished by their identifiers
            // primaryPhoneNumber and Phonenumbers.
            if(customOptions.ContactsPhoneNumbers == PhoneNumbers.SeparatePrimaryOnly)
            {
                PrimaryPhoneNumberProperty = new Property(
                    "primaryPhoneNumber", "PhoneNumber",
                    PropertyType.ShortText);
            }

            // Same pattern, driven by `ContactsPostalAddresses`.
            if(customOptions.ContactsPostalAddresses == PostalAddresses.SeparatePrimaryOnly)
            {
                PrimaryPostalAddressProperty = new Property(
                    "primaryPostalAddress", "Postal Address",
                    PropertyType.ShortText);
            }

            // Shares `ContactsEmails` with the primary-only check above, so the two blocks must be
            // kept consistent when a new `EmailAddresses` member is added.
            if(customOptions.ContactsEmails != EmailAddresses.Ignore)
            {
                EmailsProperty = new Property("emails", "Emails",
                                              PropertyType.ShortText);
            }

            // The identifier is "IMs" while the label is "IM Addresses".
            if(customOptions.ContactsIMs != IMAddresses.Ignore)
            {
                IMAddressesProperty = new Property("IMs",
                                                   "IM Addresses", PropertyType.ShortText);
            }

            if(customOptions.ContactsPhoneNumbers != PhoneNumbers.Ignore)
            {
                PhoneNumbersProperty = new Property("Phonenumbers",
                                                    "PhoneNumbers", PropertyType.ShortText);
            }

            if(customOptions.ContactsPostalAddresses != PostalAddresses.Ignore)
            {
                PostalAddressesProperty = new Property(
                    "postalAddresses", "PostalAddresses",
                    PropertyType.ShortText);
            }

            // These three URL descriptors are created unconditionally, unlike the address lists
            // above.
            BlogURLProperty = new Property("BlogURL", "Blog URL",
                                           PropertyType.HyperLink);
            HomePageURLProperty = new Property("HomePageURL",
                                               "HomePage URL", PropertyType.HyperLink);
            WorkURLProperty = new Property("WorkURL", "Work URL",
                                           PropertyType.HyperLink);
            RelationSpouseProperty = new Property("RelationSpouse",
                                                  "Relation Spouse", PropertyType.ShortText);
            NotesProperty = new Property("Notes", "Notes",
                                         PropertyType.ShortText);

            // Identifier DueDate with label Task Due Date. It is a `DateTime`, like the event
            // begin and end.
            TaskDueDate = new Property("DueDate", "Task Due Date",
                                       PropertyType.DateTime);

            // `DateTime`, not `Boolean`, so it holds when a task was completed rather than a
            // yes/no flag.
            TaskCompleted = new Property("taskCompleted", "Task Completed",
                                       PropertyType.DateTime);
            // Free `ShortText`, whereas `EventStatusProperty` is a restricted Choice, so task
            // status values are not checked against a list here.
            TaskStatus = new Property("taskStatus", "Task Status",
                                       PropertyType.ShortText);
        }
    }
}
