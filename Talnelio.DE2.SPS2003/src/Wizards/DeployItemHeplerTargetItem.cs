namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Where the migration database says a source item was deployed: the target item's id, name,
	/// url and parent, as DeployWizardPanelComposite caches them by source url.
	/// </summary>
	public class DeployItemHeplerTargetItem
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string URL { get; set; }
		public string ParentGuid { get; set; }
	}
}
