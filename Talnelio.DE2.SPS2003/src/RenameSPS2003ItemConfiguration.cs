/*
 * Names the item to rename in a store and its new name, keeping the item's URL and the resolved
 * item together. The URL overload looks the item up first, and assigning ItemUrl re-resolves Item
 * from the store.
 */
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public struct RenameSPS2003ItemConfiguration
	{
		public SPS2003InfoStore		InfoStore;
		private string				_itemUrl;
		public InfoItem				Item;
		public string				NewName;
		
		public RenameSPS2003ItemConfiguration( SPS2003InfoStore infoStore, string itemUrl, string newName ) : this( infoStore, infoStore[ itemUrl ], newName )
		{
			
		}

		public RenameSPS2003ItemConfiguration( SPS2003InfoStore infoStore, InfoItem item, string newName )
		{
			this.InfoStore = infoStore;
			this.NewName = newName;

			this._itemUrl = item.Url;
			this.Item = item;
		}

		public string ItemUrl
		{
			get
			{
				return this._itemUrl;
			}

			set
			{
				if ( value == this._itemUrl )
				{
					return;
				}
				
				this._itemUrl = value;
				this.Item = this.InfoStore[ this._itemUrl ];
			}
		}
	}
}
