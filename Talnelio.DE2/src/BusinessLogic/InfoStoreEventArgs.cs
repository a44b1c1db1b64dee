/*
 * Event data naming the InfoStore just added to or removed from a project; null is not rejected.
 */
using System;

namespace Talnelio.DE2.BusinessLogic
{
	public class InfoStoreEventArgs : EventArgs
	{
		private readonly InfoStore _infoStore;
		public InfoStoreEventArgs(InfoStore infoStore)
		{
			this._infoStore = infoStore;
		}

		public InfoStore InfoStore
		{
			get { return this._infoStore; }
		}
	}
}
