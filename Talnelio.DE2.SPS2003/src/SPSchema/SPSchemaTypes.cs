namespace Talnelio.Common.SPS2003Handler.SPSchema
{
	/// <summary>
	/// Type numbers of SharePoint's list schema as the source handler compares them with a
	/// list's BaseType.
	/// </summary>
	public static class SPSchemaTypes
	{
		public enum BaseTypes
		{
			GenericList = 0,
			DocumentLibrary = 1,
			Unused = 2,
			DiscussionBoard = 3,
			Survey = 4,
			Issue = 5,
			WebPageLibrary = 119
		}
	}
}
