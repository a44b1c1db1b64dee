namespace Talnelio.DE2.SPS2003.MetaData
{
	/// <summary>
	/// Internal names of the SharePoint fields the migration package creator reads or fixes.
	/// </summary>
	public static class Name
	{
		public const string Author = "Author";
		public const string Editor = "Editor";
		public const string ContentType = "ContentType";
		public const string MetaInfo = "MetaInfo";
		public const string TimeZone = "TimeZone";
		public const string Duration = "Duration";
		public const string EventType = "EventType";
		public const string XMLTZone = "XMLTZone";
		public const string RecurrenceData = "RecurrenceData";
	}

	/// <summary>
	/// SharePoint list template numbers (a list's ServerTemplate).
	/// </summary>
	public static class TemplateTypes
	{
		public static class TemplId
		{
			public const int CALENDAR = 106;
			public const int WIKI_PAGE_LIBRARY = 119;
		}
	}

	/// <summary>
	/// Names of the property sets (content types) the package creator tells apart.
	/// </summary>
	public static class PropertySetNames
	{
		public static class Document
		{
			public const string WikiPage = "Wiki Page";
		}
	}
}
