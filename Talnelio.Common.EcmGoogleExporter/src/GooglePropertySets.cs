/*
 * Builds the property schemas that describe each kind of exported item: folders, calendars,
 * albums, documents, photos, events, contacts, task lists and task items. One call to
 * InitializePropertySets creates a fresh PropertySet for each kind, fills it with property objects
 * taken from GoogleProperties, and stores it in a static field that exporter code then reads.
 * These fields are process-wide shared state, so the call must come before any read. A later call
 * replaces every field, but any code still holding an earlier reference keeps using the old set.
 * Only the photo and contact sets change with CustomOptions; the other seven have fixed contents.
 */
namespace Talnelio.Common.EcmGoogleExporter
{
	/// <summary>
	/// Holds one shared property set per exported item kind. The fields are null until
	/// InitializePropertySets has run.
	/// </summary>
	internal static class GooglePropertySets
	{
		/// <summary>
		/// Must run before any exporter reads the static sets below. Calling it again builds new
		/// sets and drops the old ones. Which optional photo and contact properties get added
		/// depends on customOptions at the time of the call.
		/// </summary>
		internal static void InitializePropertySets(CustomOptions.CustomOptions customOptions)
		{
			// Folder, calendar, album and task-list sets pass true as the third argument.
			// Document, photo, event, contact and task-item sets pass false.
			FolderPropertySet = new EcmExporter.PropertySet("Folder Properties", "Properties of a folder", true);
			// Title, ItemType, ItemTypeId and UserContext are added to all nine sets, and Id to
			// every set except the event set, so exporters can read these from any item.
			FolderPropertySet.AddProperty(GoogleProperties.TitleProperty);
			FolderPropertySet.AddProperty(GoogleProperties.IdProperty);
			FolderPropertySet.AddProperty(GoogleProperties.DescriptionProperty);
			FolderPropertySet.AddProperty(GoogleProperties.ItemTypeProperty);
			FolderPropertySet.AddProperty(GoogleProperties.ItemTypeIdProperty);
			// Folder and document are the only sets that carry CreatedBy and ModifiedBy, and
			// folder is the only container set that also has Published and Updated.
			FolderPropertySet.AddProperty(GoogleProperties.PublishedProperty);
			FolderPropertySet.AddProperty(GoogleProperties.UpdatedProperty);
			FolderPropertySet.AddProperty(GoogleProperties.CreatedByProperty);
			FolderPropertySet.AddProperty(GoogleProperties.ModifiedByProperty);
			// Every set uses TitleProperty as its display name, so the title property is added to
			// each set.
			FolderPropertySet.DisplayNameProperty = GoogleProperties.TitleProperty;
			// UserContextProperty is added after the display name is assigned here, while in the
			// calendar set it comes before; both orders still leave it in the set.
			FolderPropertySet.AddProperty(GoogleProperties.UserContextProperty);

			// A calendar carries Color, Hidden, TimeZone and EditUrl on top of the identity
			// properties, but no timestamps or author properties.
			CalendarPropertySet = new EcmExporter.PropertySet("Calendar Properties", "Properties of a calendar", true);
			CalendarPropertySet.AddProperty(GoogleProperties.TitleProperty);
			CalendarPropertySet.AddProperty(GoogleProperties.IdProperty);
			CalendarPropertySet.AddProperty(GoogleProperties.ItemTypeProperty);
			CalendarPropertySet.AddProperty(GoogleProperties.ItemTypeIdProperty);
			CalendarPropertySet.AddProperty(GoogleProperties.DescriptionProperty);
			// Color, Hidden, TimeZone and EditUrl appear only in the calendar and task-list sets.
			CalendarPropertySet.AddProperty(GoogleProperties.ColorProperty);
			CalendarPropertySet.AddProperty(GoogleProperties.HiddenProperty);
			CalendarPropertySet.AddProperty(GoogleProperties.LocationProperty);
			CalendarPropertySet.AddProperty(GoogleProperties.TimeZoneProperty);
			CalendarPropertySet.AddProperty(GoogleProperties.EditUrlProperty);
			CalendarPropertySet.AddProperty(GoogleProperties.UserContextProperty);
			CalendarPropertySet.DisplayNameProperty = GoogleProperties.TitleProperty;

			// An album carries its own geo coordinates, commenting flag, author, summary and photo
			// count, and has no Published or Updated values.
			AlbumPropertySet = new EcmExporter.PropertySet("Album Properties", "Properties of an album", true);
			AlbumPropertySet.AddProperty(GoogleProperties.TitleProperty);
			AlbumPropertySet.AddProperty(GoogleProperties.IdProperty);
			AlbumPropertySet.AddProperty(GoogleProperties.ItemTypeProperty);
			AlbumPropertySet.AddProperty(GoogleProperties.ItemTypeIdProperty);
			AlbumPropertySet.AddProperty(GoogleProperties.DescriptionProperty);
			AlbumPropertySet.AddProperty(GoogleProperties.LocationProperty);
			AlbumPropertySet.AddProperty(GoogleProperties.AlbumAuthorProperty);
			AlbumPropertySet.AddProperty(GoogleProperties.AlbumSummaryProperty);
			AlbumPropertySet.AddProperty(GoogleProperties.UserContextProperty);
			// CommentingEnabled, Latitude and Longitude are shared with the photo set, so an album
			// and its photos expose the same names for these values.
			AlbumPropertySet.AddProperty(GoogleProperties.CommentingEnabledProperty);
			AlbumPropertySet.AddProperty(GoogleProperties.LatitudeProperty);
			AlbumPropertySet.AddProperty(GoogleProperties.LongitudeProperty);
			AlbumPropertySet.AddProperty(GoogleProperties.NumPhotosProperty);
			AlbumPropertySet.DisplayNameProperty = GoogleProperties.TitleProperty;

			// Documents carry their parent id, size and original file name, which the container
			// sets do not.
			DocumentPropertySet = new EcmExporter.PropertySet("Document Properties", "Properties of a document", false);
			DocumentPropertySet.AddProperty(GoogleProperties.TitleProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.IdProperty);
			// ParentDocumentId, DocumentType, DocumentComment and OriginalFileName appear in no
			// other set.
			DocumentPropertySet.AddProperty(GoogleProperties.ParentDocumentIdProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.ItemTypeProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.ItemTypeIdProperty);
			// AlternateLink, Kind and Categories are added to each of the five sets built with
			// false and to none of the four built with true.
			DocumentPropertySet.AddProperty(GoogleProperties.AlternateLinkProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.OwnerProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.KindProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.CategoriesProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.UpdatedProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.PublishedProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.DocumentTypeProperty);
			// Size is shared only with the photo set.
			DocumentPropertySet.AddProperty(GoogleProperties.SizeProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.CreatedByProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.ModifiedByProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.DocumentCommentProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.OriginalFileNameProperty);
			DocumentPropertySet.AddProperty(GoogleProperties.UserContextProperty);
			DocumentPropertySet.DisplayNameProperty = GoogleProperties.TitleProperty;

			// With both photo options off the set holds 21 properties; each enabled option adds
			// one more, up to 23.
			PhotoPropertySet = new EcmExporter.PropertySet("Photo Properties", "Properties of a photo", false);
			PhotoPropertySet.AddProperty(GoogleProperties.TitleProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.IdProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.ItemTypeProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.ItemTypeIdProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.AlternateLinkProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.OwnerProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.KindProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.CategoriesProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.UpdatedProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.PublishedProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.DescriptionProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.CommentingEnabledProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.LatitudeProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.LongitudeProperty);
			// Height, Width, Rotation, Timestamp and DownloadUrl describe the image itself and
			// appear in no other set.
			PhotoPropertySet.AddProperty(GoogleProperties.HeightProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.UserContextProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.WidthProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.RotationProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.SizeProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.TimestampProperty);
			PhotoPropertySet.AddProperty(GoogleProperties.DownloadUrlProperty);
			// Tags and comments are only declared when the options ask for them, so photo items
			// get those columns only on request.
			if (customOptions.ExportPhotoTags)
			{
				// ExportPhotoTags is read only at initialization, so changing it later has no
				// effect on the set until InitializePropertySets runs again.
				PhotoPropertySet.AddProperty(GoogleProperties.PhotoTagsProperty);
			}
			if (customOptions.ExportPhotoComment)
			{
				PhotoPropertySet.AddProperty(GoogleProperties.PhotoCommentProperty);
			}

			PhotoPropertySet.DisplayNameProperty = GoogleProperties.TitleProperty;

			// The event set carries begin, end, all-day and recurrence values. ReccurenceProperty
			// is meant to hold the XML built by RecurrenceEventUtility.GetRecurrencePattern.
			EventPropertySet = new EcmExporter.PropertySet("Event Properties", "Properties of an event", false);
			EventPropertySet.AddProperty(GoogleProperties.TitleProperty);
			EventPropertySet.AddProperty(GoogleProperties.ItemTypeProperty);
			EventPropertySet.AddProperty(GoogleProperties.ItemTypeIdProperty);
			EventPropertySet.AddProperty(GoogleProperties.AlternateLinkProperty);
			EventPropertySet.AddProperty(GoogleProperties.OwnerProperty);
			// CalendarProperty appears only here and links an event to the calendar it belongs to.
			EventPropertySet.AddProperty(GoogleProperties.CalendarProperty);
			EventPropertySet.AddProperty(GoogleProperties.KindProperty);
			EventPropertySet.AddProperty(GoogleProperties.CategoriesProperty);
			EventPropertySet.AddProperty(GoogleProperties.UpdatedProperty);
			EventPropertySet.AddProperty(GoogleProperties.CreatedDateProperty);
			EventPropertySet.AddProperty(GoogleProperties.EventIdProperty);
			EventPropertySet.AddProperty(GoogleProperties.TransparencyProperty);
			EventPropertySet.AddProperty(GoogleProperties.VisibilityProperty);
			// Notifications, Participants, Transparency, Visibility and EventStatus appear only in
			// the event set.
			EventPropertySet.AddProperty(GoogleProperties.NotificationsProperty);
			EventPropertySet.AddProperty(GoogleProperties.UserContextProperty);			
			EventPropertySet.AddProperty(GoogleProperties.LocationProperty);
			EventPropertySet.AddProperty(GoogleProperties.ParticipantsProperty);
			EventPropertySet.AddProperty(GoogleProperties.EventStatusProperty);
			// The display name is assigned partway through the adds; the description, attachment,
			// recurrence and timing properties are added after it and still belong to the set.
			EventPropertySet.DisplayNameProperty = GoogleProperties.TitleProperty;
			EventPropertySet.AddProperty(GoogleProperties.DescriptionProperty);
			EventPropertySet.AddProperty(GoogleProperties.HasAttachments);
			// IsReccuringProperty and ReccurenceProperty are spelled this way in GoogleProperties
			// and must be referenced with that spelling.
			EventPropertySet.AddProperty(GoogleProperties.IsReccuringProperty);
			EventPropertySet.AddProperty(GoogleProperties.ReccurenceProperty);
			// Begin, End and AllDayEvent are the event's own timing values, separate from the
			// recurrence rule held in ReccurenceProperty.
			EventPropertySet.AddProperty(GoogleProperties.BeginProperty);
			EventPropertySet.AddProperty(GoogleProperties.EndProperty);
			EventPropertySet.AddProperty(GoogleProperties.AllDayEventProperty);

			// The contact set always holds the 24 properties added unconditionally below, and
			// between zero and eight more depending on the four option groups.
			ContactPropertySet = new EcmExporter.PropertySet("Contact Properties", "Properties of a contact", false);
			ContactPropertySet.AddProperty(GoogleProperties.TitleProperty);
			ContactPropertySet.AddProperty(GoogleProperties.IdProperty);
			ContactPropertySet.AddProperty(GoogleProperties.ItemTypeProperty);
			ContactPropertySet.AddProperty(GoogleProperties.ItemTypeIdProperty);
			ContactPropertySet.AddProperty(GoogleProperties.AlternateLinkProperty);
			ContactPropertySet.AddProperty(GoogleProperties.OwnerProperty);
			ContactPropertySet.AddProperty(GoogleProperties.KindProperty);
			ContactPropertySet.AddProperty(GoogleProperties.CategoriesProperty);
			ContactPropertySet.AddProperty(GoogleProperties.UpdatedProperty);
			ContactPropertySet.AddProperty(GoogleProperties.PublishedProperty);
			ContactPropertySet.AddProperty(GoogleProperties.NotesProperty);
			ContactPropertySet.AddProperty(GoogleProperties.UserContextProperty);

			// Organization and job title are declared unconditionally. Only the e-mail, IM, phone
			// and postal groups below depend on options.
			ContactPropertySet.AddProperty(GoogleProperties.OrganizationsProperty);
			ContactPropertySet.AddProperty(GoogleProperties.JobTitleProperty);

			// The name parts, phonetic names, birthday, suffix and prefix are always added,
			// whatever the contact options are.
			ContactPropertySet.AddProperty(GoogleProperties.FirstNameProperty);
			ContactPropertySet.AddProperty(GoogleProperties.LastNameProperty);
			ContactPropertySet.AddProperty(GoogleProperties.MiddleNameProperty);
			ContactPropertySet.AddProperty(GoogleProperties.NickNameProperty);
			ContactPropertySet.AddProperty(GoogleProperties.PhoneticFirstNameProperty);
			ContactPropertySet.AddProperty(GoogleProperties.PhoneticLastNameProperty);
			ContactPropertySet.AddProperty(GoogleProperties.BirthDayProperty);
			ContactPropertySet.AddProperty(GoogleProperties.SuffixProperty);
			ContactPropertySet.AddProperty(GoogleProperties.PrefixProperty);

			// RelationsProperty is always added, even when every optional group is set to Skip.
			ContactPropertySet.AddProperty(GoogleProperties.RelationsProperty);

			// A Primary property is added only in SeparatePrimaryOnly mode. The null check skips a
			// property that GoogleProperties did not create.
			if (customOptions.ContactsEmails == CustomOptions.EmailAddresses.SeparatePrimaryOnly && GoogleProperties.PrimaryEmailProperty != null)
			{
				// Example for e-mail: Skip adds neither property, SeparatePrimaryOnly adds
				// PrimaryEmailProperty here and EmailsProperty below, and any other mode adds only
				// EmailsProperty.
				ContactPropertySet.AddProperty(GoogleProperties.PrimaryEmailProperty);
			}

			// Each of the four groups is tested on its own, so one group can be set to Skip while
			// another is set to SeparatePrimaryOnly.
			if (customOptions.ContactsIMs == CustomOptions.IMAddresses.SeparatePrimaryOnly && GoogleProperties.PrimaryIMAddressProperty != null)
			{
				ContactPropertySet.AddProperty(GoogleProperties.PrimaryIMAddressProperty);
			}

			if (customOptions.ContactsPhoneNumbers == CustomOptions.PhoneNumbers.SeparatePrimaryOnly && GoogleProperties.PrimaryPhoneNumberProperty != null)
			{
				// If PrimaryPhoneNumberProperty is null, SeparatePrimaryOnly still adds the full
				// list below but no primary column.
				ContactPropertySet.AddProperty(GoogleProperties.PrimaryPhoneNumberProperty);
			}

			if (customOptions.ContactsPostalAddresses == CustomOptions.PostalAddresses.SeparatePrimaryOnly && GoogleProperties.PrimaryPostalAddressProperty != null)
			{
				ContactPropertySet.AddProperty(GoogleProperties.PrimaryPostalAddressProperty);
			}

			// The full list is added in every mode except Skip. In SeparatePrimaryOnly mode a
			// contact therefore carries both the primary value and the full list.
			if (customOptions.ContactsEmails != CustomOptions.EmailAddresses.Skip && GoogleProperties.EmailsProperty != null)
			{
				// When EmailsProperty is null the e-mail group contributes nothing in any mode.
				ContactPropertySet.AddProperty(GoogleProperties.EmailsProperty);
			}

			if (customOptions.ContactsIMs != CustomOptions.IMAddresses.Skip && GoogleProperties.IMAddressesProperty != null)
			{
				ContactPropertySet.AddProperty(GoogleProperties.IMAddressesProperty);
			}

			if (customOptions.ContactsPhoneNumbers != CustomOptions.PhoneNumbers.Skip && GoogleProperties.PhoneNumbersProperty != null)
			{
				ContactPropertySet.AddProperty(GoogleProperties.PhoneNumbersProperty);
			}

			if (customOptions.ContactsPostalAddresses != CustomOptions.PostalAddresses.Skip && GoogleProperties.PostalAddressesProperty != null)
			{
				// Postal addresses follow the same rule as the other three groups: in every mode
				// except Skip the full list is added, provided the property exists.
				ContactPropertySet.AddProperty(GoogleProperties.PostalAddressesProperty);
			}



			// The display name is assigned after all optional adds, so it is set whichever options
			// are active.
			ContactPropertySet.DisplayNameProperty = GoogleProperties.TitleProperty;



			// The task-list set holds the same eleven properties as the calendar set and differs
			// only in its name, description and add order.
			TaskPropertySet = new EcmExporter.PropertySet("Task Properties", "Properties of a Task",true);
			TaskPropertySet.AddProperty(GoogleProperties.TitleProperty);
			TaskPropertySet.AddProperty(GoogleProperties.IdProperty);
			TaskPropertySet.AddProperty(GoogleProperties.ItemTypeProperty);
			TaskPropertySet.AddProperty(GoogleProperties.ItemTypeIdProperty);
			TaskPropertySet.AddProperty(GoogleProperties.DescriptionProperty);
			TaskPropertySet.AddProperty(GoogleProperties.ColorProperty);
			TaskPropertySet.AddProperty(GoogleProperties.HiddenProperty);
			TaskPropertySet.AddProperty(GoogleProperties.LocationProperty);
			TaskPropertySet.AddProperty(GoogleProperties.TimeZoneProperty);
			TaskPropertySet.AddProperty(GoogleProperties.EditUrlProperty);
			TaskPropertySet.DisplayNameProperty = GoogleProperties.TitleProperty;
			TaskPropertySet.AddProperty(GoogleProperties.UserContextProperty);

			// Task items add due date, completion and status on top of the common item properties.
			TaskItemPropertySet = new EcmExporter.PropertySet("TaskItem Properties", "Properties of an TaskItem", false);
			TaskItemPropertySet.AddProperty(GoogleProperties.TitleProperty);
			TaskItemPropertySet.AddProperty(GoogleProperties.IdProperty);
			TaskItemPropertySet.AddProperty(GoogleProperties.ItemTypeProperty);
			TaskItemPropertySet.AddProperty(GoogleProperties.ItemTypeIdProperty);
			TaskItemPropertySet.AddProperty(GoogleProperties.AlternateLinkProperty);
			TaskItemPropertySet.AddProperty(GoogleProperties.KindProperty);
			TaskItemPropertySet.AddProperty(GoogleProperties.CategoriesProperty);
			TaskItemPropertySet.AddProperty(GoogleProperties.UpdatedProperty);
			TaskItemPropertySet.AddProperty(GoogleProperties.DescriptionProperty);
			TaskItemPropertySet.AddProperty(GoogleProperties.UserContextProperty);

			// TaskDueDate, TaskCompleted and TaskStatus are referenced without the Property suffix
			// that most other GoogleProperties members use.
			TaskItemPropertySet.AddProperty(GoogleProperties.TaskDueDate);
			TaskItemPropertySet.AddProperty(GoogleProperties.TaskCompleted);
			TaskItemPropertySet.AddProperty(GoogleProperties.TaskStatus);
			TaskItemPropertySet.DisplayNameProperty = GoogleProperties.TitleProperty;

		}

		#region Property Sets

		/// <summary>
		/// The fields are assigned one at a time with no locking, so a reader running during
		/// InitializePropertySets can see a mix of new and old sets.
		/// </summary>
		internal static EcmExporter.PropertySet FolderPropertySet;
		internal static EcmExporter.PropertySet CalendarPropertySet;
		internal static EcmExporter.PropertySet AlbumPropertySet;
        internal static EcmExporter.PropertySet TaskPropertySet;
		/// <summary>
		/// Assigned before the photo set in InitializePropertySets, though declared after the task
		/// fields here.
		/// </summary>
		internal static EcmExporter.PropertySet DocumentPropertySet;
        internal static EcmExporter.PropertySet TaskItemPropertySet;
		/// <summary>
		/// Contents depend on ExportPhotoTags and ExportPhotoComment as they were at the most
		/// recent initialization.
		/// </summary>
		internal static EcmExporter.PropertySet PhotoPropertySet;
		/// <summary>
		/// Exporters reading an event's identifier must use EventIdProperty, because this set does
		/// not contain IdProperty.
		/// </summary>
		internal static EcmExporter.PropertySet EventPropertySet;
		/// <summary>
		/// Its size ranges from 24 to 32 properties depending on the contact options passed to the
		/// most recent call.
		/// </summary>
		internal static EcmExporter.PropertySet ContactPropertySet;

		#endregion
	}
}
