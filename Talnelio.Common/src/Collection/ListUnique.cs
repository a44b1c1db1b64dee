/*
 * Provides a shared empty array per element type and a list that skips any item it already holds,
 * checking Contains before each add or insert. These methods hide the List<T> members with new, so
 * the check runs only when the call goes through a ListUnique<T> reference.
 */
using System.Collections.Generic;

namespace Talnelio.Common.Collection
{
    public static class EmptyArray<T>
    {
        public static readonly T[] Instance = new T[0];
    }

    public class ListUnique<T> : List<T>
    {
        public new void Add(T item)
        {
            if (Contains(item)) return;
            base.Add(item);
        }

        public new void AddRange(IEnumerable<T> items)
        {
            // A null sequence is ignored. Repeats inside the input are dropped too, because each
            // item is checked against the list as it grows.
            if (items == null) return;
            foreach (var itm in items)
            {
                if (Contains(itm)) continue;
                base.Add(itm);
            }
        }
        public new void Insert(int index, T item)
        {
            if (Contains(item)) return;
            base.Insert(index, item);
        }

        public new void InsertRange(int index, IEnumerable<T> items)
        {
            if (items == null) return;
            foreach (var itm in items)
            {
                if (Contains(itm)) continue;
                // Each item goes in after the previous one, so the accepted items keep their
                // order.
                base.Insert(index++, itm);
            }
        }
    }
}
