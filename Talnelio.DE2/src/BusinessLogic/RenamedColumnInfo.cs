/*
 * Holds one renamed column as settable properties: list name, content type name, old and new name,
 * and property type.
 */
namespace Talnelio.DE2.BusinessLogic
{
	public class RenamedColumnInfo
	{
		public string ListName
		{ get; set; }
		public string ContentTypeName
		{ get; set; }
		public string OldName
		{ get; set; }
		public string NewName
		{ get; set; }
		public PropertyType Type
		{ get; set; }
	}
}
