/*
 * Keeps every 2016 icon choice and changes only the menu caption. The caption reads Target or
 * Source SharePoint 2019 by the store's location, and any store type other than SPS2019 throws
 * InvalidOperationException.
 */
using System;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2019InfoStoreVisualManager : SPS2016InfoStoreVisualManager
    {
        public SPS2019InfoStoreVisualManager(SPS2019InfoStore infoStore) : base(infoStore) { }

        public override string MenuItemText
        {
            get
            {
                if (_infoStore.InfoStoreType == InfoStoreType.SPS2019)
                {
                    if (InfoStore.Location != InfoStoreLocation.Source)
                    {
                        return "&Target SharePoint 2019";
                    }

                    return "&Source SharePoint 2019";
                }

                throw new InvalidOperationException("Unknown SharePoint type");
            }
        }

    }
}
