/*
 * Represents a document library list that acts as its own parent list. It adds one copy
 * restriction for meeting sites and returns no open URL while its GUID is empty. It reads and
 * writes its description through the property set and throws if that property is not defined
 * there.
 */
using System;
using System.Runtime.InteropServices;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2003DocumentLibrary : SPS2003BaseList
    {
        public SPS2003DocumentLibrary(ListCreationParamsStruct parameters) : base(parameters)
        {
        }

        public override bool CanAcceptCopyOfItem(InfoItem item)
        {
            // Copying is refused only when the list is not a catalog, its site is a meeting site
            // and MultipleDataList is true; otherwise the base rules decide.
            return (IsCatalog || !GetParentSite().IsMeetingSite || !MultipleDataList) && base.CanAcceptCopyOfItem(item);
        }

        public override SPS2003BaseList GetParentList()
        {
            return this;
        }

        public override string UrlForOpenCommand
        {
            get
            {
                if (Guid == Guid.Empty)
                    return null;

                return base.UrlForOpenCommand;
            }
        }

        public override string Description
        {
            get
            {
                var propertyDefinition = PropertySet[SPS2003InfoStore.DescriptionProperty.Name];
                if (propertyDefinition == null)
                {
                    throw new DEUnexpectedException("DescriptionProperty");
                }
                return (string) Properties[SPS2003InfoStore.DescriptionProperty.Name];
            }
            set
            {
                var propertyDefinition = PropertySet[SPS2003InfoStore.DescriptionProperty.Name];
                if (propertyDefinition == null)
                {
                    throw new DEUnexpectedException("DescriptionProperty");
                }
                object descriptionValue = Properties[SPS2003InfoStore.DescriptionProperty.Name];
                // The description is written only when the stored value is null or differs, and a
                // null value is stored as an empty string.
                if (descriptionValue == null || (string)descriptionValue != value)
                {
                    SetPropertyValue(SPS2003InfoStore.DescriptionProperty.Name, value ?? string.Empty);
                }
            }
        }
    }
}
