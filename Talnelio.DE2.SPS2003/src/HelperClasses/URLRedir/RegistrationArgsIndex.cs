namespace Talnelio.DE2.SPS2003.HelperClasses.URLRedir
{
	/// <summary>
	/// Positions in the object arrays the committer queues for url registration: the
	/// registration type, the source item, the target item (or the urls to unregister) and the
	/// service client.
	/// </summary>
	public enum RegistrationArgsIndex
	{
		RegistrationType = 0,
		SourceItem = 1,
		TargetItem = 2,
		ServiceReference = 3
	}
}
