/*
 * Identifies the item that a delete operation removes from a given store, kept both as a URL and
 * as the resolved item. Assigning ItemUrl looks the item up again, so the two stay in step.
 */
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public struct DeleteSPS2003ItemConfiguration
	{
		public SPS2003InfoStore	InfoStore;
		private string			_itemUrl;
		public InfoItem			Item;

		public DeleteSPS2003ItemConfiguration( SPS2003InfoStore infoStore, string itemUrl) : this( infoStore, infoStore[itemUrl] )
		{
			
		}

		public DeleteSPS2003ItemConfiguration( SPS2003InfoStore infoStore, InfoItem item )
		{
			this.InfoStore = infoStore;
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
				if ( this._itemUrl == value )
				{
					return;
				}

				this._itemUrl = value;
				this.Item = this.InfoStore[ this._itemUrl ];
			}
		}
	}
}
