using System;
using System.Collections;
using System.Security.Principal;
using System.Security.Permissions;
using Talnelio.Common.Sys;

namespace Talnelio.Common
{
	/// <summary>
	/// A cache that attempts to intelligently decide what elements to keep in memory
	/// based on actual memory usage of the process and total capacity
	/// </summary>
	public class SmartCache
	{
		/// <summary>
		/// Maximum allowed capacity
		/// </summary>
		protected UInt32 _maxCapacity = UInt32.MaxValue;
		/// <summary>
		/// Current used capacity
		/// </summary>
		protected UInt32 _currCapacity = 0;

		/// <summary>
		/// Stores the cached values
		/// </summary>
		protected Hashtable _hashValues	= new Hashtable();
		/// <summary>
		/// Stores the sizes of the cached values in memory
		/// </summary>
		protected Hashtable _hashSizes	= new Hashtable();
		/// <summary>
		/// A sorted list of time vs key for the last usage of a cached item
		/// </summary>
		protected SortedList _timeToKey = new SortedList();
		/// <summary>
		/// Contains the last usage time for each key
		/// </summary>
		protected Hashtable _lastUsage	= new Hashtable();

		/// <summary>
		/// Default Constructor
		/// </summary>
		public SmartCache() : this(UInt32.MaxValue)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="maxMemCapacity">Upper limit on the memory used by the cache in bytes</param>
		public SmartCache(UInt32 maxMemCapacity)
		{
			// No lower bound is enforced; with a capacity of zero every Add first evicts the whole
			// cache and then stores the new entry anyway.
			_maxCapacity = maxMemCapacity;
		}

		/// <summary>
		/// Gets the maximum capacity of the cache in bytes
		/// </summary>
		public UInt32 MaxCapacity { get {return _maxCapacity;} }

		/// <summary>
		/// Adds a new entry to the cache, calculating the size of the value heuristically
		/// </summary>
		/// <param name="key">Key to set</param>
		/// <param name="value">Value to set</param>
		public void Add(object key, object value)
		{
			// Try guessing the length
			if (value is string)
				Add(key, value, (UInt32)((string)value).Length*2);
			else
				Add(key, value, sizeof(Int32));
		}

		/// <summary>
		/// Adds a new entry to the cache
		/// </summary>
		/// <param name="key">Key to set</param>
		/// <param name="value">Value to set</param>
		/// <param name="size">Size of the value in bytes</param>
		public void Add(object key, object value, UInt32 size)
		{
			if (value == null)
				return;

			lock (_hashValues)
			{

				// Replacing an existing key first removes its old entry, so the space check
				// below only counts the net growth.
				if (_hashValues[key] != null)
					Remove(key);

				// Try removing some items if we don't have enough space
				IEnumerator e = new ArrayList(_timeToKey).GetEnumerator();
				// Evicts oldest-first from a snapshot of the time list, because Remove changes
				// _timeToKey while it is being walked; the loop also stops when the snapshot runs
				// out, so an entry bigger than the limit is still stored.
				while (_currCapacity + size > _maxCapacity && _hashValues.Count > 0 && e.MoveNext())
				{
					DictionaryEntry entry = (DictionaryEntry)e.Current;
					Remove(entry.Value);
				}

				// Add values
				_hashValues[key] = value;
				// Sizes are stored boxed as UInt32 and read back with a direct unboxing cast, so
				// they must stay UInt32.
				_hashSizes[key] = size;

				// Update capacity
				_currCapacity += size;

				Int64 currentTime = HighResClock.NowTicks;
				_lastUsage[key] = currentTime;
				// The clock tick is the key of the sorted list, so two uses in the same tick would
				// share one slot and the earlier key's time entry is overwritten.
				_timeToKey[currentTime] = key;
			}
		}

		/// <summary>
		/// Removes an item from the cache
		/// </summary>
		/// <param name="key">Key to remove</param>
		public void Remove(object key)
		{
			lock(_hashValues)
			{
				// This check runs inside the lock, so another thread cannot remove the key in
				// between.
				if (_hashValues[key] == null)
					return;

				// Remove the value from the capacaity
				UInt32 size = (UInt32)_hashSizes[key];
				// The stored usage time is what links this key to its slot in _timeToKey; both
				// must be removed together.
				Int64 usageTime = (Int64)_lastUsage[key];

				// Modify the defined values
				_currCapacity			-= size;
				_timeToKey.Remove(usageTime);
				_lastUsage.Remove(key);
				_hashSizes.Remove(key);
				_hashValues.Remove(key);
			}
		}

		/// <summary>
		/// Gets a value from the cache
		/// </summary>
		/// <param name="key">Key to retrieve</param>
		/// <returns>Value retrieved</returns>
		public object Get(object key)
		{
            lock (_hashValues)
            {
                object value = _hashValues[key];

                if (value != null)
                {
                    Int64 usageTime = (Int64)_lastUsage[key];

                    // Moving the key to the newest time makes it the last candidate for eviction.
                    _timeToKey.Remove(usageTime);

                    Int64 currentTime = HighResClock.NowTicks;

                    // Uses the indexer assignment as in Add, so a tick that is already a key is
                    // overwritten instead of throwing.
                    _timeToKey[currentTime] = key;
                    _lastUsage[key] = currentTime;
                }

                return value;
            }
		}

		/// <summary>
		/// Indexer replaces the Get and Add methods from above
		/// </summary>
		public object this[object key]
		{
			get {return Get(key);}
			// The setter goes through the heuristic Add, so non-string values count as four bytes.
			set {Add(key, value);}
		}

	}

	
}
