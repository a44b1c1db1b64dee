namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// The type of an info item property. Stored by name in the project database and in
	/// property mapping files, so a rename breaks both.
	/// </summary>
	public enum PropertyType
	{
		Boolean,
		Integer,
		FloatingPoint,
		DateTime,
		DateOnly,
		ShortText,
		LongText,
		Choice,
		MultipleChoice,
		User,
		UserMulti,
		Computed,
		Recurrence,
		RecurrenceData,
		Size,
		HyperLink,
		Lookup,
		LookUpMulti,
		Number,
		Currency,
		Counter,
		Guid,
		Note,
		Text,
		File,
		ModStat,
		OutcomeChoice,
		PageSeparator,
		Undefined,
		SecurityGroup,
		SecurityGroups,
		TaxonomyField,
		HTML,
		XML,
		Attachments,
		Geolocation,
		Thumbnail,
		PublishingImage,
		PublishingHyperLink,
		ThreadIndex,
		WorkflowEventType,
		SourceUrl,
		TargetUrl,
		OriginalSourceUrl,
		UserDefined1,
		UserDefined2,
		Lookup_SP2003,
		MultipleLookup_SP2003,
		Lookup_SP2013,
		MultipleLookup_SP2013,
		SPS2003RestrictedLookup,
		SPS2003MultiRestrictedLookup,
		SPS2003,
		Metadata,
		HandledByCaller,
		DocLinks,
		ContentTypeComputed,
		AdministrationOnly,
		ComboBoxTextField,
		Options,
		PT_USER_ID,
		UrlLookup,
		Lookup2007,
		EntityAttachment,
		WebPageBinary,
		FileOrLookup,
		WebPageOrLookup,
		// The members of an item's SharePoint permissions as text (002's find form treats it as text).
		SharePointPermissionMembers
	}

	/// <summary>
	/// What changed in a property when it raises Modified.
	/// </summary>
	public enum InfoItemPropertyModificationType
	{
		Other,
		ListValues,
		Added
	}
}

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Whether a date property holds the date only or the date and the time (kept in the
	/// property's "PropertyDateAndTimeEntry" extra data).
	/// </summary>
	public enum PropertyDateAndTime
	{
		DateTime,
		DateOnly
	}
}
