/*
 * Event data carrying an InfoItemPropertySet; the constructor throws on a null set, so PropertySet
 * is never null.
 */
using System;

namespace Talnelio.DE2.BusinessLogic
{
	public class InfoItemPropertySetEventArgs : EventArgs
	{
		public readonly InfoItemPropertySet PropertySet;

		public InfoItemPropertySetEventArgs(InfoItemPropertySet propertySet)
		{
			if (propertySet == null)
			{
				throw new NullReferenceException("propertySet");
			}
			PropertySet = propertySet;
		}
	}
}
