using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Talnelio.Common;
using Talnelio.DE2.Common;
using static Talnelio.DE2.Common.StringResource;

namespace Talnelio.DE2.BusinessLogic
{
	#region InfoItemFilteredStatusEventArgs class

	/// <summary>
	/// Event arguments passed with the event generated when an InfoItem is filtered or unfiltered.
	/// </summary>
	public class InfoItemFilteredStatusEventArgs : EventArgs
	{
		/// <summary>
		/// Constructs a new instance of the InfoItemFilteredStatusEventArgs class.
		/// </summary>
		/// <param name="item">The info item.</param>
		/// <param name="isFiltered">The item's new filtering status.</param>
		public InfoItemFilteredStatusEventArgs(InfoItem item, bool isFiltered)
		{
			Item = item;
			IsFiltered = isFiltered;
		}

		/// <summary>
		/// A read-only value specifying the InfoItem that has been filtered or unfiltered.
		/// </summary>
		public readonly InfoItem Item;
		/// <summary>
		/// A value specifying whether the item has been filtered or unfiltered.
		/// </summary>
		public readonly bool IsFiltered;
	}

	#endregion

	#region InfoItemModifiedEventArgs class

	/// <summary>
	/// Event arguments passed with the <see cref="InfoStore.InfoItemModified"/> event.
	/// </summary>
	public class InfoItemModifiedEventArgs : EventArgs
	{
		/// <summary>
		/// Constructs a new instance of the InfoItemModifiedEventArgs class.
		/// </summary>
		/// <param name="item">The modified item.</param>
		/// <param name="modifiedProperties">A collection of property names that have been modified.</param>
		public InfoItemModifiedEventArgs(InfoItem item, IList<string> modifiedProperties)
		{
			Item = item;
            
			if (modifiedProperties != null)
			{
				ModifiedProperties = new ReadOnlyCollection<string>(modifiedProperties);
			}
			else
			{
				ModifiedProperties = new ReadOnlyCollection<string>(new List<string>(0));
			}
		}
		/// <summary>
		/// Constructs a new instance of the InfoItemModifiedEventArgs class.
		/// </summary>
		/// <param name="item">The modified item.</param>
		/// <param name="modifiedProperty">The name of a modified property.</param>
		public InfoItemModifiedEventArgs(InfoItem item, string modifiedProperty)
			: this(item, new string[] { modifiedProperty })
		{
		}
		//INSTANCE fields ------------------------------------------------------------

		/// <summary>
		/// A coolection of names of the modifed properties.
		/// </summary>
		public readonly ReadOnlyCollection<string> ModifiedProperties;
		/// <summary>
		/// The modified item.
		/// </summary>
		public readonly InfoItem Item;
	} 

	#endregion

	#region InfoItemsEventArgs class

	/// <summary>
	/// Event arguments for a collection of InfoItems.
	/// </summary>
	public class InfoItemsEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a new instance of the InfoItemsEventArgs class.
		/// </summary>
		/// <param name="items">A collection of info items.</param>
		public InfoItemsEventArgs(InfoItemCollection items)
		{
			Items = items;
		}

		/// <summary>
		/// A collection of info items.
		/// </summary>
		public readonly InfoItemCollection Items;
	} 

	#endregion

	/// <summary>
	/// Provides a strongly-typed collection of infostore items and their properties.
	/// </summary>
	public class InfoItemCollection : List<InfoItem>
	{
		#region Constructors

		/// <summary>
		/// Constructs a new empty info item collection.
		/// </summary>
		public InfoItemCollection()
			: base()
		{
		}

		/// <summary>
		/// Construct a new item collection with a specified item.
		/// </summary>
		/// <param name="infoItem">An info store item.</param>
		public InfoItemCollection(InfoItem infoItem)
		{
			// A null item gives an empty collection rather than an exception. The implicit
			// conversion from InfoItem depends on this for null items.
			if (infoItem != null)
			{
				if (infoItem is CompositeInfoItem)
				{
					_countComposites++;
				}

				base.Add(infoItem);

				InfoItemsHash.Add(infoItem);
			}
		}

		/// <summary>
		/// Constructs a new info item collection with the contents of an <see cref="InfoItem"/> IEnumerable.
		/// </summary>
		/// <param name="infoItems">An IEnumerable of <see cref="InfoItem"/>s.</param>
		public InfoItemCollection(IEnumerable<InfoItem> infoItems)
		{
			foreach (InfoItem infoItem in infoItems)
			{
				// A duplicate in the source sequence throws partway through, after the earlier
				// items have already been added to this half-built instance.
				if (InfoItemsHash.Contains(infoItem))
				{
					throw new ArgumentException(
                        StringResourceManager.Instance[Strings.ErrItemAlreadyExists],
						"infoItems");
				}

				if (infoItem is CompositeInfoItem)
				{
					_countComposites++;
				}

				base.Add(infoItem);

				InfoItemsHash.Add(infoItem);
			}
		}
		#endregion

		#region Add and AddRange

		/// <summary>
		/// Adds a new item to the collection.
		/// </summary>
		/// <param name="infoItem">An info item.</param>
		/// <exception cref="ArgumentNullException">
		/// infoItem is <b>null</b>.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// This collection contains infoItem already.
		/// </exception>
		public new void Add(InfoItem infoItem)
		{
			// Every mutator checks the read-only flag first, so a copy made by ReadOnly rejects
			// changes before any argument is examined.
			if (_readOnly)
			{
				throw new InvalidOperationException("Cannot add an item to a read-only info item collection.");
			}

			if (infoItem == null)
			{
				throw new ArgumentNullException("infoItem");
			}

			// The hash set mirrors the list and is what makes lookups fast, so a duplicate is
			// rejected before either the list or the composite counter is touched.
			if (InfoItemsHash.Contains(infoItem))
			{
				throw new ArgumentException(
					StringResourceManager.Instance[Strings.ErrItemAlreadyExists],
					"infoItem");
			}

			// The composite counter is kept by hand on every add, insert and remove.
			// CountNonComposites, the hierarchy counts and Equals all rely on it matching the
			// list.
			if (infoItem is CompositeInfoItem)
			{
				_countComposites++;
			}

			base.Add(infoItem);

			// The item goes into the list before the hash set. Both must always hold the same
			// items.
			InfoItemsHash.Add(infoItem);
		}

		/// <summary>
		/// Inserts an item at a specified index.
		/// </summary>
		/// <param name="index">Specifies the index at which the item is inserted.</param>
		/// <param name="infoItem">An infoitem.</param>
		/// <exception cref="ArgumentNullException">
		/// infoItem is <b>null</b>.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// This collection contains infoItem already.
		/// </exception>
		public new void Insert(int index, InfoItem infoItem)
		{
			if (_readOnly)
			{
				throw new InvalidOperationException("Cannot insert an item in a read-only info item collection.");
			}

			if (infoItem == null)
			{
				throw new ArgumentNullException("infoItem");
			}

			if (InfoItemsHash.Contains(infoItem))
			{
				throw new ArgumentException(
					StringResourceManager.Instance[Strings.ErrItemAlreadyExists],
					"infoItem");
			}

			if (infoItem is CompositeInfoItem)
			{
				_countComposites++;
			}

			base.Insert(index, infoItem);

			InfoItemsHash.Add(infoItem);
		}

		/// <summary>
		/// Inserts an item at a specified index.
		/// </summary>
		/// <param name="index">Specifies the index at which the item is inserted.</param>
		/// <param name="infoItem">An infoitem.</param>
		/// <param name="ignoreDuplicates">Specifies whether to raise an exception in case inserted item is a duplicate.</param>
		/// <exception cref="ArgumentNullException">
		/// infoItem is <b>null</b>.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// This collection contains infoItem already.
		/// </exception>
		public void Insert(int index, InfoItem infoItem, bool ignoreDuplicates)
		{
			if (_readOnly)
			{
				throw new InvalidOperationException("Cannot inset an item in a read-only info item collection.");
			}

			if (infoItem == null)
			{
				throw new ArgumentNullException("infoItem");
			}

			// With ignoreDuplicates set, an item already present is skipped silently. The list,
			// the hash set and the composite counter stay unchanged.
			if (InfoItemsHash.Contains(infoItem))
			{
				if (ignoreDuplicates)
				{
					return;
				}

				throw new ArgumentException(
					StringResourceManager.Instance[Strings.ErrItemAlreadyExists],
					"infoItem");
			}

			if (infoItem is CompositeInfoItem)
			{
				_countComposites++;
			}

			base.Insert(index, infoItem);

			InfoItemsHash.Add(infoItem);
		}


		/// <summary>
		/// Appends all items from the given infoitem collection to this collection.
		/// </summary>
		/// <param name="infoItemCollection">An instance of <see cref="InfoItemCollection"/>.</param>
		public void AddRange(InfoItemCollection infoItemCollection)
		{
			// Read-only is checked after the null argument here, the reverse of Add and Insert.
			if (infoItemCollection == null)
			{
				throw new ArgumentNullException("infoItemCollection");
			}
			if (_readOnly)
			{
				throw new InvalidOperationException("Cannot add items to a read-only info item collection.");
			}

			// Each item is checked and added one at a time. A null or duplicate item throws after
			// the earlier items in the source are already in this collection.
			foreach (InfoItem infoItem in infoItemCollection)
			{
				if (infoItem == null)
				{
					throw new ArgumentNullException("infoItemCollection");
				}
				if (InfoItemsHash.Contains(infoItem))
				{
					throw new ArgumentException(
						StringResourceManager.Instance[Strings.ErrItemAlreadyExists],
						"infoItemCollection");
				}
				if (infoItem is CompositeInfoItem)
				{
					_countComposites++;
				}

				base.Add(infoItem);

				InfoItemsHash.Add(infoItem);
			}
		}

		/// <summary>
		/// Adds a collection of infoitems at the specified index.
		/// </summary>
		/// <param name="index">Specifies the index at which the items are inserted.</param>
		/// <param name="collection">The collection of infoitems.</param>
		/// <exception cref="InvalidOperationException">
		/// This collection as well as infoItems are read-only.
		/// </exception>
		public void InsertRange(int index, IEnumerable<InfoItem> collection)
		{
			InsertRange(index, collection, false);
		}

		/// <summary>
		/// Adds a collection of infoitems at the specified index.
		/// </summary>
		/// <param name="index">Specifies the index at which the items are inserted.</param>
		/// <param name="infoItemCollection">The collection of infoitems.</param>
		/// <param name="ignoreDuplicates">Specifies whether to raise an exception in case inserted item is a duplicate.</param>
		/// <exception cref="InvalidOperationException">
		/// This collection as well as infoItems are read-only.
		/// </exception>
		public void InsertRange(int index, IEnumerable<InfoItem> infoItemCollection, bool ignoreDuplicates)
		{
			if (infoItemCollection == null)
			{
				throw new ArgumentNullException("infoItemCollection");
			}
			if (_readOnly)
			{
				throw new InvalidOperationException("Cannot insert items in a read-only info item collection.");
			}

			// The index goes up after every call, so the inserted items keep their source order.
			// For example, inserting [a, b] at 2 puts a at 2 and b at 3.
			foreach (InfoItem infoItem in infoItemCollection)
			{
				Insert(index++, infoItem, ignoreDuplicates);
			}
		} 
		#endregion

		#region Remove, Contains, ContainsAny

		/// <summary>
		/// Removes an item from the collection.
		/// </summary>
		/// <param name="infoItem">An infoitem.</param>
		/// <exception cref="InvalidOperationException">
		/// The collection is read-only.
		/// </exception>
		public new void Remove(InfoItem infoItem)
		{
			if (_readOnly)
			{
				throw new InvalidOperationException("Cannot remove an item from a read-only info item collection.");
			}

			// The counter is adjusted only for a composite item that is present, before the list
			// removal is attempted.
			if (infoItem is CompositeInfoItem && InfoItemsHash.Contains(infoItem))
			{
				_countComposites--;
			}

			base.Remove(infoItem);

			InfoItemsHash.Remove(infoItem);
		}

		/// <summary>
		/// Determines whether this collection contains infoItem.
		/// </summary>
		/// <param name="item">An infoitem.</param>
		/// <returns>True if the item is found, False otherwise.</returns>
		public new bool Contains(InfoItem item)
		{
			// A null item is reported as absent instead of being passed to the hash set.
			if (item == null)
			{
				return false;
			}
			return InfoItemsHash.Contains(item);
		}

		/// <summary>
		/// Determines whether this collection contains item or any of its versions.
		/// </summary>
		/// <param name="item">An infoitem.</param>
		/// <returns>True if the item is found, False otherwise.</returns>
		public bool ContainsVersions(InfoItem item)
		{
			// The check is made against item.Versions. Whether the item itself is counted depends
			// on what Versions returns.
			return ContainsAny(item.Versions);
		}

		/// <summary>
		/// Determines whether this collection contains any of the items in a given collection.
		/// </summary>
		/// <param name="items">An infoitem collection.</param>
		/// <returns>True if any of the item is found, False otherwise.</returns>
		public bool ContainsAny(IEnumerable<InfoItem> items)
		{
			// This stops at the first match. The parallel query only reads the hash set.
			return items.AsParallel().Any(item => InfoItemsHash.Contains(item));
		} 
		#endregion

		#region Properties 

		/// <summary>
		/// Returns the number of composite items this collection contains.
		/// </summary>
		public int CountComposites
		{
			get { return _countComposites; }
		}

		/// <summary>
		/// Returns the total number of all versions of the items in the collection. 
		/// </summary>
		public int CountVersions
		{
			// This adds up NumVersions for the top-level items only. Items nested inside
			// composites are not visited.
			get { return this.AsParallel().Sum(item => item.NumVersions); }
		}

		/// <summary>
		/// Returns the number of non-composite items this collection contains. 
		/// </summary>
		public int CountNonComposites
		{
			// This is worked out from the maintained counter, so it costs nothing but is only
			// right while _countComposites is kept in step.
			get { return Count - CountComposites; }
		}

		/// <summary>
		/// Returns the number of non-composite items this collection contains in all of its item hierarchy.
		/// </summary>
		public int CountNonCompositesHierarchy
		{
			get { return GetCountNonCompositeHierarchy(); }
		}

		/// <summary>
		/// Returns the number of composite items this collection contains in all of its item hierarchy.
		/// </summary>
		public int CountCompositesHierarchy
		{
			get { return GetCountCompositeHierarchy();}
		} 

		#endregion

		private int GetCountNonCompositeHierarchy()
		{
			// Breadth-first walk over every nested composite, starting from the top-level ones.
			// Each folder adds its own direct non-composite children. For example, 3 top-level
			// files, plus folder A with 4 files and subfolder B with 2 files, gives 3 + 4 + 2 = 9.
			Queue<CompositeInfoItem> subFolders = new Queue<CompositeInfoItem>(this.OfType<CompositeInfoItem>());
			// The count starts from the top-level non-composites, because the walk only adds
			// counts found inside folders.
			int nonCompositeCount = CountNonComposites;

			while (subFolders.Count > 0)
			{
				CompositeInfoItem folder = subFolders.Dequeue();
				foreach (CompositeInfoItem item in folder.OfType<CompositeInfoItem>())
				{
					subFolders.Enqueue(item);
				}
				nonCompositeCount += folder.NonCompositeChildrenCount;
			}
			return nonCompositeCount;
		}

		private int GetCountCompositeHierarchy()
		{
			// This is the same breadth-first walk as GetCountNonCompositeHierarchy, but it sums
			// the composite count of each folder's children. With 2 top-level folders, one holding
			// 1 subfolder, the total is 2 + 1 = 3.
			Queue<CompositeInfoItem> subFolders = new Queue<CompositeInfoItem>();
			foreach (CompositeInfoItem item in this.OfType<CompositeInfoItem>())
			{
				subFolders.Enqueue(item);
			}

			int compositeCount = CountComposites;

			while (subFolders.Count > 0)
			{
				CompositeInfoItem folder = subFolders.Dequeue();

				foreach (CompositeInfoItem item in folder.OfType<CompositeInfoItem>())
				{
					subFolders.Enqueue(item);
				}

				// Each folder adds only its direct child composites. Deeper levels are added when
				// those children are dequeued, so nothing is counted twice.
				compositeCount += folder.Children.CountComposites;
			}

			return compositeCount;
		}

		/// <summary>
		/// Gets all of the items and its children hierarchy.
		/// </summary>
		/// <returns>An enumerable of <see cref="InfoItem"/>s .</returns>
		public IEnumerable<InfoItem> GetItemsHierarchy()
		{
			// The enumerator is disposed even if the caller stops iterating early, because the
			// using block runs when the iterator is disposed.
			using (var itemsEnum = new ItemsEnumerator(this))
			{
				while (itemsEnum.MoveNext())
				{
					yield return itemsEnum.Current;
				}
			}
		}

		//METHODS ----------------------------------------------------------------------
		/// <summary>
		/// Returns the types of the item present in this collection.
		/// </summary>
		/// <returns>The types of items in this collection.</returns>
		public Type[] GetItemTypes()
		{			
			// Distinct removes repeated types, so each concrete type appears once. Their order is
			// not defined because the query runs in parallel.
			return this.AsParallel().Select(i => i.GetType()).Distinct().ToList().ToArray();
		}

		/// <summary>
		/// Returns a clone of this collection.
		/// </summary>
		/// <returns>A shallow copy of this collection.</returns>
		public object Clone()
		{
			// MemberwiseClone copies the fields of this object, including the reference to the
			// hash set, so the clone and the original share that set.
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Creates a read-only copy of the given collection.
		/// </summary>
		/// <param name="items">An instance of <see cref="InfoItemCollection"/>.</param>
		/// <returns>A read-only copy of the given collection.</returns>
		public static InfoItemCollection ReadOnly(InfoItemCollection items)
		{
			if (items == null)
			{
				// A null input gives back null instead of throwing.
				return null;
			}

			// Only the copy gets the read-only flag. The collection passed in stays writable.
			InfoItemCollection copy = new InfoItemCollection(items);
			copy._readOnly = true;
			return copy;
		}

		/// <summary>
		/// Serves as a hash key for the current object.
		/// </summary>
		/// <returns>A hash code for the current object.</returns>
		public override int GetHashCode()
		{
			// This is overridden together with Equals but keeps the base hash. Two collections
			// that compare equal can therefore have different hash codes.
			return base.GetHashCode();
		}

		/// <summary>
		/// Translates an infoitem into an infoitem collection object.
		/// </summary>
		/// <param name="item">An infoitem.</param>
		/// <returns>An instance of this class that contains the given item.</returns>
		public static implicit operator InfoItemCollection(InfoItem item)
		{
			return new InfoItemCollection(item);
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object
		/// (compares individually all of the items in the two collections)
		/// </summary>
		/// <param name="obj">The specified object to compare</param>
		/// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// Equality needs the same count and the same number of composites. After that, every
			// item here must either be the same reference at the same index or be present anywhere
			// in the other collection, so order does not matter.
			if (!(obj is InfoItemCollection))
			{
				return false;
			}

			InfoItemCollection items = (InfoItemCollection)obj;
			if (items.Count != Count)
			{
				return false;
			}
			if (items.CountComposites != CountComposites)
			{
				return false;
			}

			bool result = false;
			int i = 0;
			while (i < Count)
			{
				// The reference comparison at the same index is tried first, because it avoids a
				// hash lookup whenever the order matches.
				if (!ReferenceEquals(items[i], this[i]) && !items.InfoItemsHash.Contains(this[i]))
				{
					result = true;
					break;
				}
				i++;
			}
			return !result;
		}

		/// <summary>
		/// Gets the synchoronization root of this collection
		/// (returns the current one)
		/// </summary>
		public object SyncRoot
		{
			get { return this; }
		}

		/// <summary>
		/// Determines whether this collection is synchposized and always returns false.
		/// </summary>
		public bool IsSynchronized
		{
			get { return false; }
		}

		/// <summary>
		/// Accesses an infoitem in this collection using a URL
		/// </summary>
		/// <param name="url">The URL of the infoitem to return</param>
		/// <returns>The infoitem with the given URL, or null otherwise.</returns>
		public InfoItem this[string url]
		{
			get
			{
				// The first match is by either Url or Name. Because the query runs in parallel,
				// FirstOrDefault still returns the earliest match in list order. If nothing
				// matches, the result is null.
				return this.AsParallel().FirstOrDefault(infoItem => infoItem.Url == url ||
					infoItem.Name == url);
			}
		}

		/// <summary>
		/// Gets a value specifying whether this collection is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return _readOnly; }
		}

		private int _countComposites;

        public HashSet<InfoItem> InfoItemsHash
        {
            get { return _infoItemsHash; }
        }
        /// <summary>
        /// The hash set uses InfoItem's own equality, so "duplicate" here means whatever
        /// InfoItem.Equals and GetHashCode decide.
        /// </summary>
        private readonly HashSet<InfoItem> _infoItemsHash = new HashSet<InfoItem>();
		private bool _readOnly;
	}
}
