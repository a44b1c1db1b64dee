/*
 * A list of Item objects with lookups by string id, numeric id or URL. Each lookup returns a lazy
 * PLINQ query, so results are computed when enumerated and come back in no guaranteed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.SPS2003Handler
{
	[Serializable]
	public class ItemCollection : List<Item>
	{
		#region Constructor
		/// <summary>
		/// A null item gives an empty collection.
		/// </summary>
		public ItemCollection(Item item)
			: base()
		{
			if (item != null)
			{
				Add(item);
			}
		}
		public ItemCollection(IEnumerable<Item> items)
			: base(items)
		{
		}

		public ItemCollection(int capacity)
			: base(capacity)
		{
		}
		public ItemCollection()
		{
		}
		#endregion //Constructor

        public IEnumerable<Item> GetItemsById(string id)
        {
            return this.AsParallel().Where(item => item.Id == id);
        }
        public IEnumerable<Item> GetItemsById(int id)
        {
            return this.AsParallel().Where(item => item.IdAsInt == id);
        }

        public IEnumerable<Item> GetItemsByUrl(string url)
        {
            // A null url matches every item.
            return this.AsParallel().Where(item => url == null || url == item.Url);
        }

	}
}
