/*
 * A list kind that accepts copies only under fixed rules and reports that it does not support
 * assigning folder metadata.
 */
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
	public class SPS2003AreaListing : SPS2003BaseList
	{
		public SPS2003AreaListing( ListCreationParamsStruct listCreationParams ) : base( listCreationParams )
		{
		}
		
		public override bool CanAcceptCopyOfItem( InfoItem item )
		{
			// A file is accepted only when it is copied from a local store into a remote one and
			// its parent list is compatible; any other data item is accepted.
			if ( item is SPS2003File )
			{
				return
				(
					item.InfoStore.Location == InfoStoreLocation.Local &&
					this.InfoStore.Location == InfoStoreLocation.Remote &&
					this.GetParentList().IsCompatibleList( ( (SPS2003File)item ).GetParentList() )
				);
			}

			if ( item.IsDataItem )
			{
				return true;
			}

			return false;
		}

		public override bool SupportsAssignFolderMetadata
		{
			get
			{
				return false;
			}
		}
	}
}
