namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// The server template numbers this part gives its own list kinds, which no SharePoint list
	/// template holds: SPSReader and SPS2003DbHandler pass them to SPS2003List.CreateList for area
	/// listings and list templates.
	/// </summary>
	public enum BuiltInListTemplates
	{
		SharePointAreaListing = -2,
		Base = -3
	}
}
