/*
 * Records which properties name, describe and display a property set, plus its template flag, as
 * plain fields for serialization; a null set leaves every field at its default.
 */
using System;

using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.DataAccess
{
    [Serializable]
    public class InfoItemPropertySetExtraData
    {
        public string NameProperty;
        public string DescriptionProperty;
        public string DisplayNameProperty;
        public bool IsTemplate;

        public InfoItemPropertySetExtraData()
        {
        }

        public InfoItemPropertySetExtraData(InfoItemPropertySet propertySet)
        {

            if (propertySet != null)
            {
                // Only the display property's Name is kept, and with no display property
                // DisplayNameProperty stays null.
                if (propertySet.DisplayNameProperty != null)
                {
                    DisplayNameProperty = propertySet.DisplayNameProperty.Name;
                }

                NameProperty = propertySet.Name;
                DescriptionProperty = propertySet.Description;

                IsTemplate = propertySet.IsTemplate;
            }
        }
    }
}
