/*
 * Event data for a property set being assigned or removed; it adds nothing to its base class.
 */
namespace Talnelio.DE2.BusinessLogic
{
	public class InfoItemPropertySetAssignedOrRemovedEventArgs : InfoItemPropertySetEventArgs
	{
		public InfoItemPropertySetAssignedOrRemovedEventArgs(InfoItemPropertySet propertySet) : base(propertySet)
		{
		}
	}
}
