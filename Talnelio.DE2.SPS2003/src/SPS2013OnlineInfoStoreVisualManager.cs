/*
 * Supplies the menu caption for an online SharePoint info store: the text reads Target or Source
 * according to the store's location, and any store type other than SPS2013Online throws
 * InvalidOperationException.
 */
using System;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public class SPS2013OnlineInfoStoreVisualManager : SPS2013InfoStoreVisualManager
	{
		public SPS2013OnlineInfoStoreVisualManager(SPS2013OnlineInfoStore infoStore) : base(infoStore) { }

		public override string MenuItemText
		{
			get
			{
				if (_infoStore.InfoStoreType == InfoStoreType.SPS2013Online)
				{
					if (InfoStore.Location != InfoStoreLocation.Source)
					{
						return "&Target SharePoint Online";
					}
					else
					{
						return "&Source SharePoint Online";
					};
				}
				else
				{
					throw new InvalidOperationException("Unknown SharePoint type");
				}

			}
		}
	}

}
