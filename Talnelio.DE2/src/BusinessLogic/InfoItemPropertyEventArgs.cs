/*
 * Event data for a change to an InfoItemProperty: it holds the property and the kind of change,
 * which defaults to Other, and exposes the property's set. A null property is rejected with an
 * exception.
 */
using System;

namespace Talnelio.DE2.BusinessLogic
{
	public class InfoItemPropertyEventArgs : EventArgs
	{
		public readonly InfoItemProperty Property;
		public readonly InfoItemPropertyModificationType ModificationType;

		public InfoItemPropertyEventArgs(InfoItemProperty property) : this(property, InfoItemPropertyModificationType.Other)
		{
		}

		public InfoItemPropertyEventArgs(InfoItemProperty property, InfoItemPropertyModificationType modificationType)
		{
			if (property == null)
			{
				throw new NullReferenceException("property");
			}
			Property = property;
			ModificationType = modificationType;
		}

		public InfoItemPropertySet PropertySet
		{
			get { return Property.InfoItemPropertySet; }
		}
	}
}
