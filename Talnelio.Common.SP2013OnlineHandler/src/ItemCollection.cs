/*
 * Holds a list of Item objects and offers lookups that lazily yield each item matching an ID or
 * URL. The lookups iterate the list itself, so adding or removing items while enumerating their
 * results makes List<T> throw InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Talnelio.Common.SP2013OnlineHandler
{
    [Serializable]
    public class ItemCollection : List<Item>
    {
        public ItemCollection(Item item)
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

        #region Iteration stuff

        public IEnumerable<Item> GetItemsById(string id)
        {
            foreach(Item item in this)
            {
                if (item.Id == id)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Matches on IdAsInt, which is -1 when Id is not an integer, so searching for -1 also
        /// returns items whose Id is null or non-numeric.
        /// </summary>
        public IEnumerable<Item> GetItemsById(int id)
        {
            foreach (Item item in this)
            {
                if (item.IdAsInt == id)
                {
                    yield return item;
                }
            }
        }

        public IEnumerable<Item> GetItemsByUrl(string url)
        {
            foreach (Item item in this)
            {
                // A null url matches every item.
                if (url == null || url == item.Url)
                {
                    yield return item;
                }
            }
        }

        #endregion
    }
}
