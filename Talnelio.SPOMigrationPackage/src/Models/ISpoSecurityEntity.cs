namespace Talnelio.SPOMigrationPackage.Models
{
	/// <summary>
	/// A user or a group that can be given permissions or be the value of a person field; SpsId is
	/// its id in the source.
	/// </summary>
	public interface ISpoSecurityEntity
	{
		string SpsId { get; set; }
	}
}
