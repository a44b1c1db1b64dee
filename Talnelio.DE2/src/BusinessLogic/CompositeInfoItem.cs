using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Talnelio.Common;
using Talnelio.DE2.Common;
using static Talnelio.DE2.Common.StringResource;

namespace Talnelio.DE2.BusinessLogic
{
	#region CompositeInfoItem implementation.

	/// <summary>
	/// A composite is one that holds other InfoItems.
	/// CompositeInfoItems delegate most of its operations to its children.
	/// </summary>
	public abstract partial class CompositeInfoItem
	{
		#region Fields.
		protected int _numDescendants;
		protected int _numComposite;
		protected int _numFilteredDescendants;
		protected int _numFilteredComposite;
		private int _numDeployedDescendants;
		private int _numDeployedComposite;
		protected int _numNewDescendants;
		protected InfoItemPropertySetCollection _childrenPropertySets;
		#endregion

		#region Constants.
		/// <summary>
		/// The name of the children property in the CompositeInfoItem class.
		/// </summary>
		public  const string ChildrenProperty = "Children";

		public  const string ChildrenPropertySetProperty = "ChildrenPropertySet";
		#endregion

		#region Abstract/Virtual methods.

		/// <summary>
		/// Each subclass holds a different InfoItem. This method is called when an item is to be added.
		/// It checks if the item's type is the type the subClass supports.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		protected abstract bool IsValidChildItemTypes(Type type);

		#endregion

		#region Constructors.
		/// <summary>
		/// Constructs the InfoItem with the specified url.
		/// </summary>
		/// <param name="url">The url of this CompositeItem and serves as a relative root url for its children.</param>
		protected CompositeInfoItem(InfoStore infoStore, CompositeInfoItem parent, 
						string url = null, string name = null, InfoItemPropertySet propertySet = null)
			: this(infoStore, parent, url, name, null, propertySet)
		{
		}

		protected readonly InfoItemCollection _children = new InfoItemCollection();
		protected readonly Dictionary<string, InfoItem> _nameToChild = 
										new Dictionary<string, InfoItem>(StringComparer.InvariantCultureIgnoreCase);
		protected CompositeInfoItem(InfoStore infoStore, CompositeInfoItem parent, 
						string url, string name, CompositeInfoItem deploySource, 
						InfoItemPropertySet propertySet)
			: base(infoStore, parent, url, name, deploySource, propertySet, false)
		{
			this._childrenPropertySets = new InfoItemPropertySetCollection(propertySet);

			if (this is IRootCompositeInfoItem)
			{
				infoStore.AddRoot(this);
			}
		}
		
		#endregion

		#region ICollection implementation.
		int ICollection.Count
		{
			get { return _children.Count; }
		}

		bool ICollection.IsSynchronized
		{
			get { return _children.IsSynchronized; }
		}

		object ICollection.SyncRoot
		{
			get { return _children.SyncRoot; }
		}

		void ICollection.CopyTo(Array array, int index)
		{
			for (int i = 0; i < array.Length; i++)
			{
				array.SetValue(_children[i], i);
			}
		}
		#endregion

		#region IEnumerable implementation.
		IEnumerator IEnumerable.GetEnumerator()
		{
			return Children.GetEnumerator();
		}
		#endregion

		#region Indexer.

		/// <summary>
		/// Gets the Children item at the specified index
		/// </summary>
		public InfoItem this[int index]
		{
			get { return _children[index]; }
		}


		/// <summary>
		/// Gets, with the help of a hash, the InfoItem with the specified name.
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public InfoItem this[string url]
		{
			get
			{
				InfoItem answer;
				// The name index holds only the newest non-deleted version of each name, keyed by
				// the possibly lower-cased name, so a miss here falls back to a linear scan
				// comparing Url exactly and case-sensitively.
				if (_nameToChild.TryGetValue(GetNameForHash(url), out answer))	// Expecting an exact match..
				{
					return answer;
				}

				// The hash is aware of chaged names. Check if actual URL is ok.
				InfoItem result = null;
				foreach (InfoItem item in this.Children)
				{
					if (item.Url == url)
					{
						if (result == null)
						{
							result = item;
						}
						else if (result.IsDeleted && !item.IsDeleted)
						{
							result = item;
						}
					}
				}
				return result;
			}
		}
		#endregion


		public InfoItem GetChildByUrl(string url, bool returnComposites)
		{
			foreach (InfoItem item in _children)
			{
				// Non-composites always pass this filter; composites pass only when
				// returnComposites is true.
				if (!(item is CompositeInfoItem && !returnComposites))
				{
					if (string.Compare(item.Url, url, true) == 0)
					{
						return item;
					}
				}
			}
			return null;
		}


		public InfoItem GetChildByNameAndVersion(string name, string version, bool returnComposites = false)
		{
			InfoItem item;
			// The index entry is the newest version; the loop below walks PrevVersion links down
			// to older ones. A missing name leaves item null and the method returns null.
			_nameToChild.TryGetValue(GetNameForHash(name), out item);

			if (item is CompositeInfoItem && returnComposites)
			{
				return item;
			}
			// Search for the requested version in the previous versions list
			for (InfoItem prevVersion = item; prevVersion != null; prevVersion = prevVersion.PrevVersion)
			{
				if (prevVersion.Version == version)
				{
					return prevVersion;
				}
			}
			return null;
		}
		#region Private helper methods.



		#region Notificiation methods. Dictionary index handling.


		internal void NotifyChildDeletedStateChanged(InfoItem child)
		{
			if (child.IsDeleted)
			{
				_nameToChild.Remove(GetNameForHash(child.Name));
			} 
			else
			{
				// Dictionary.Add throws if another child is already indexed under the same name,
				// so restoring a deleted item requires its name slot to be free.
				_nameToChild.Add(GetNameForHash(child.Name), child);
			}
		}

		internal void NotifyChildNameChanged (InfoItem child, string oldName)
		{
			// Verify the child is really ours (base class notifies everyone..)
			if (!_children.Contains(child))
			{
				return;
			}

			InfoItem foundInfoItem;
			// The lookup runs before the null check below; GetNameForHash lower-cases its argument
			// when checks are case-insensitive, so a null oldName throws there.
			_nameToChild.TryGetValue(GetNameForHash(oldName), out foundInfoItem);

			// Verify our child was entered under that name..
			if (foundInfoItem != child)
			{
				return;
			}

			if (oldName != null)
			{
				_nameToChild.Remove(GetNameForHash(oldName));
			}

			// If another instance exists with the same name, defer to the new item.
			_nameToChild.TryGetValue(GetNameForHash(child.Name), out foundInfoItem);
			// A different child already indexed under the new name is evicted so that Add below
			// cannot throw on a duplicate key.
			if (foundInfoItem != null)
			{
				_nameToChild.Remove(GetNameForHash(child.Name));
			}

			_nameToChild.Add(GetNameForHash(child.Name), child);
		}

		public void NotifyChildUrlChanged(InfoItem child, string oldUrl)
		{
			// Verify the child is really ours (base class notifies everyone..)
			if (!_children.Contains(child))
			{
				return;
			}

			InfoItem foundInfoItem;
			// The index is keyed by name, so this lookup and the re-add by child.Url only line up
			// when the Url and name hash to the same key.
			_nameToChild.TryGetValue(GetNameForHash(oldUrl), out foundInfoItem);

			// Verify our child was entered under that name..
			if (foundInfoItem != child)
			{
				return;
			}

			if (oldUrl != null)
			{
				_nameToChild.Remove(GetNameForHash(oldUrl));
			}

			_nameToChild.Add(GetNameForHash(child.Url), child);
		}

		#endregion
		#endregion
	}

	#endregion CompositeInfoItem implementation

	#region CompositeInfoItem internal methods.
	public abstract partial class CompositeInfoItem
	{
		#region Internal methods for oubtupdating the class' numDescendants, numDeployed and numNew.

		#region Internal version for adding/removing child from the left pane. External methods are prohibited.

		public virtual bool CanAcceptCopyOfItem(InfoItem item)
		{
			return false;
		}

		#region Internal Do methods to be invoked on removevalidate state.

		protected virtual bool CanAdd(InfoItem item)
		{
			Type t = item.GetType();

			if (!IsValidChildItemTypes(t))
			{
				return false;
			}

			if (item.Name != null)
			{
				// Get all the item versions from the dictionary.
				InfoItem items;
				// Walks every version chained from the indexed newest item; a matching Version
				// means a duplicate name and version pair and rejects the add. The index is read under the
				// lock Insert writes it under, as children may be added from several threads at once.
				lock (this) _nameToChild.TryGetValue(GetNameForHash(item.Name), out items);

				while (items != null)
				{
					if (item.Version == items.Version)
					{
						// An InfoItem with the same name and version already exists in the children InfoItemCollection
						return false;
					}
					items = items.PrevVersion;
				}
			}
			return true;
		}


		internal void Add(InfoItem item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item",
					String.Format("Null item to add in {0} : '{1}'", GetType().Name, Url));
			}

			if (!CanAdd(item))
			{
				throw new ArgumentException(
					String.Format("Item invalid or duplicate: {0} : '{1}' in {2} : '{3}'", 
									item.GetType().Name, item.Url, GetType().Name, Url));
			}
			// Insert runs before the event subscriptions below, so ChildAdded is raised before
			// this composite listens to the new child.
			Insert(item, _children.Count);

			if (item is CompositeInfoItem)
			{
				CompositeInfoItem compositeItem = (item as CompositeInfoItem);

				compositeItem.ChildAdded += OnChildAdded;
				compositeItem.ChildModified += OnChildModified;
				compositeItem.ChildRemoved += OnChildRemoved;

				compositeItem.ChildDeployed += OnChildDeployed;

				compositeItem.ChildFilteredStatusChanged += OnChildFilteredStatusChanged;
			}

			else
			{
				// Only non-composites receive this composite's filter directly.
				item.SetFilter(InfoStore.GetFilter(this));
			}

			item.InfoItemModified += OnChildModified; //base class raise/subscribe.
			item.InfoItemDeployed += OnChildDeployed;
			item.InfoItemFilterStatusChanged += OnChildFilteredStatusChanged;
		}

		#endregion

		#endregion

		private void Insert(InfoItem item, int index)
		{
			if (index < 0 || index > _children.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			// Root containers accept any item; others require a non-composite's property set to be
			// one of ChildrenPropertySets, checked before the lock is taken.
			if (! (item is CompositeInfoItem) && 
				!(this is IRootCompositeInfoItem) && 
				!ChildrenPropertySets.Contains(item.PropertySet))
			{
				throw new DEUnexpectedException("Cannot add non-composite item if its property set is not recognized.");
			}

			// The lock covers only the duplicate check and the collection and index update; the
			// events below are raised outside it.
			lock (this)
			{
				if (_children.Contains(item))	// Add only new items. Use SetFilter() for updates.
				{
					throw new ArgumentException(StringResourceManager.Instance[Strings.ErrItemAlreadyExists], "item");
				}

				ConcreteInsertItem(item);
			}

			// NOTE: The raising of the event pertains to both this item and each parent item up the tree. 

			RaiseChildAdded(this, new InfoItemModifiedEventArgs(item, ChildrenProperty));

			// Inform client that the rootitem is modified.
			// Each node addition modifies one of its children, but we dont need to inform the root item
			// for each of these child modifications, because it effects it too.

			if (Parent == null) // I am a root:

			{
				// Only the root raises its own modified event here, once per insertion; parents
				// receive the change through the ChildAdded chain.
				RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, ChildrenProperty));
			}
		}

		/// <summary>
		/// Called just before the real insertion. Updates statistics/index on CompositeItem (this)..
		/// </summary>
		/// <param name="item"></param>
		protected virtual void ConcreteInsertItem(InfoItem item)
		{
			if (!String.IsNullOrEmpty(item.Name))
			{
				InfoItem items;
				// A name already indexed means this item is another version, so it goes into the
				// version chain and the counters are left unchanged.
				if (_nameToChild.TryGetValue(GetNameForHash(item.Name), out items))
				{     // We already have items with that name. Update the version info.

					if (item.IsDeleted)
					{
						// A deleted version is kept in the children list but linked into no chain
						// and indexed nowhere.
						_children.Add(item);
						return;
					}
					else 
					{
						// Find the right place for the new item (the last item is the smallest)
						InfoItem lastItem = items;
						// Walks from the newest version toward older ones while the older
						// neighbour is still greater, stopping where the new version belongs.
						while ((lastItem.PrevVersion != null) &&
							Talnelio.DE2.Common.Util.CompareVersions(lastItem.PrevVersion.Version, item.Version) > 0)
						{
							lastItem = lastItem.PrevVersion;
						}
						if (Talnelio.DE2.Common.Util.CompareVersions(lastItem.Version, item.Version) > 0)
						{
							// Found the place: between lastItem and its PrevVersion
							InfoItem prevVersion = lastItem.PrevVersion;
							lastItem.PrevVersion = item;
							item.NextVersion = lastItem;
							item.PrevVersion = prevVersion;
							if (prevVersion != null)
							{
								prevVersion.NextVersion = item;
							}
						}
						// Else, this version is the biggest
						else if(lastItem.NextVersion == null)
						{
							_children.Remove(lastItem);
							_children.Add(item);
							item.PrevVersion = lastItem;
							lastItem.NextVersion = item;
							_nameToChild.Remove(GetNameForHash(lastItem.Name));
							_nameToChild.Add(GetNameForHash(item.Name), item);
						}
						else
						{
							// Reached only when the walk stopped at a node that already has a
							// newer version yet is not greater than the new one.
							throw new DEUnexpectedException("item");
						}
					}
				}
				else // We don't have any items with that name.
				{
					if (!item.IsDeleted)
					{
						_nameToChild.Add(GetNameForHash(item.Name), item);
					}
					if (item is CompositeInfoItem == false && !item.IsDeleted)
					{
						Interlocked.Increment(ref _numDescendants);

						// The filtered counters count items that are visible, incremented only
						// when the item is not filtered and this container has no filter of its
						// own.
						if (!item.IsFiltered && InfoStore.GetFilter(this) == null)
						{
							Interlocked.Increment(ref _numFilteredDescendants);
						}

						if (item.DeploySource != null)
						{
							// A non-null DeploySource marks the item as new for NumNewDescendants.
							Interlocked.Increment(ref _numNewDescendants);
						}

						RootItem.RaiseInfoItemModified(this,
												new InfoItemModifiedEventArgs(this, DummyModifiedPropertyForGui));
					}
					else if (!item.IsDeleted)
					{
						Interlocked.Increment(ref _numComposite);

						if (!item.IsFiltered && InfoStore.GetFilter(this) == null)
						{
							Interlocked.Increment(ref _numFilteredComposite);
						}
						// No need to raise RootItem modified event to gui. This event is raised for every single subsubsubitem. No need for composites.
					}
					_children.Add(item);
				}
			}
		}

		/// <summary>
		/// Unhooks events and adjusts counters while IsDeleted is still false; setting the flag
		/// afterwards keeps the counter branches in RemoveTracesOfItem active.
		/// </summary>
		protected internal void MarkItemAsDeleted(InfoItem item)
		{
			if (!_children.ContainsVersions(item))
			{
				throw new ArgumentException(StringResourceManager.Instance[Strings.ErrItemNotFound], "item");
			}

			RemoveTracesOfItem(item);
			item.IsDeleted = true;
		}

		protected internal void Remove(InfoItem item)
		{
			if (!_children.ContainsVersions(item))
			{
				throw new ArgumentException(StringResourceManager.Instance[Strings.ErrItemNotFound], "item");
			}

			// Removal from the list and index comes first; counters are then adjusted by
			// RemoveTracesOfItem.
			ConcreteRemoveItem(item);
			RemoveTracesOfItem(item);
		}

		/// <summary>
		/// Actual concrete removal as opposed to abstract declared removal.
		/// </summary>
		/// <param name="item"></param>
		protected virtual void ConcreteRemoveItem(InfoItem item)
		{
			_children.Remove(item);

			InfoItem items;
			// The index entry is removed only when it points to this exact instance, so removing
			// an older version leaves the newest indexed.
			if (_nameToChild.TryGetValue(GetNameForHash(item.Name), out items) && items == item)
			{
				_nameToChild.Remove(GetNameForHash(item.Name));
			}
		}

		private void RemoveTracesOfItem(InfoItem item)
		{
			if (item is CompositeInfoItem)
			{
				CompositeInfoItem ci = (item as CompositeInfoItem);
				ci.ChildAdded -= OnChildAdded;
				ci.ChildModified -= OnChildModified;
				ci.ChildRemoved -= OnChildRemoved;

				ci.ChildDeployed -= OnChildDeployed;

				ci.ChildFilteredStatusChanged -= OnChildFilteredStatusChanged;
			}

			item.InfoItemModified -= OnChildModified;
			item.InfoItemDeployed -= OnChildDeployed;
			item.InfoItemFilterStatusChanged -= OnChildFilteredStatusChanged;

			// At last update any subscribers..
			RaiseChildRemoved(this, new InfoItemModifiedEventArgs(item, ChildrenProperty));

			if (!item.IsDeleted && !(item is CompositeInfoItem))
			{
				// Only the last version carries the counts, so removing an older version of a file
				// leaves the descendant counters unchanged.
				if (item.IsLastVersion)
				{
					Interlocked.Decrement(ref _numDescendants);
					if (!item.IsFiltered && InfoStore.GetFilter(this) == null)
					{
						Interlocked.Decrement(ref _numFilteredDescendants);
					}

					if (item.DeploySource != null)
					{
						Interlocked.Decrement(ref _numNewDescendants);
					}

					RootItem.RaiseInfoItemModified(this, 
						new InfoItemModifiedEventArgs(this, DummyModifiedPropertyForGui));
				}
			}
			else if (item is CompositeInfoItem && !item.IsDeleted)
			{
				// A removed composite takes its whole subtree's totals with it, then the composite
				// itself is subtracted below.
				Interlocked.Add(ref _numDescendants, -1 * ((CompositeInfoItem)item)._numDescendants);
				Interlocked.Add(ref _numNewDescendants, -1 * ((CompositeInfoItem)item)._numNewDescendants);
				Interlocked.Add(ref _numDeployedDescendants, -1 * ((CompositeInfoItem)item)._numDeployedDescendants);
				Interlocked.Add(ref _numFilteredDescendants, -1 * ((CompositeInfoItem)item)._numFilteredDescendants);
				Interlocked.Add(ref _numComposite, -1 * ((CompositeInfoItem)item)._numComposite);
				Interlocked.Add(ref _numFilteredComposite, -1 * ((CompositeInfoItem)item)._numFilteredComposite);
				Interlocked.Add(ref _numDeployedComposite, -1 * ((CompositeInfoItem)item)._numDeployedComposite);

				Interlocked.Decrement(ref _numComposite);

				if (item.DeployTargets != null && item.DeployTargets.Count > 0)
				{
					Interlocked.Decrement(ref _numDeployedComposite);
				}


				if (!item.IsFiltered && InfoStore.GetFilter(this) == null)
				{
					Interlocked.Decrement(ref _numFilteredComposite);
				}
				RootItem.RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, DummyModifiedPropertyForGui));
			}
		}

		private void OnChildAdded(object sender, InfoItemModifiedEventArgs e)
		{
			// Counts a file only on its first version; later versions of the same name do not add
			// a descendant.
			if (!(e.Item is CompositeInfoItem) && e.Item.NumVersions == 1 && !e.Item.IsDeleted)
			{
				Interlocked.Increment(ref _numDescendants);
				if (e.Item.DeploySource != null)
				{
					Interlocked.Increment(ref _numNewDescendants);
				}

				if ((!e.Item.IsFiltered) && InfoStore.GetFilter(this) == null)
				{
					Interlocked.Increment(ref _numFilteredDescendants);
				}

			}
			else if ((e.Item is CompositeInfoItem) && !e.Item.IsDeleted)
			{
				Interlocked.Increment(ref _numComposite);
				if ((!e.Item.IsFiltered) && InfoStore.GetFilter(this) == null)
				{
					Interlocked.Increment(ref _numFilteredComposite);
				}
			}


			//sub property update. send down
			RootItem.RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, DummyModifiedPropertyForGui));
			// Forwards the original sender so the event keeps bubbling toward the root, each
			// ancestor updating its own counters on the way.
			RaiseChildAdded(sender, e);
		}

		protected virtual void OnChildRemoved(object sender, InfoItemModifiedEventArgs e)
		{
			if (!(e.Item is CompositeInfoItem) && !e.Item.IsDeleted)
			{
				if (e.Item.IsLastVersion)
				{
					Interlocked.Decrement(ref _numDescendants);
					if (e.Item.DeploySource != null)
					{
						Interlocked.Decrement(ref _numNewDescendants);
					}
					if (!e.Item.IsFiltered && InfoStore.GetFilter(this) == null)
					{
						Interlocked.Decrement(ref _numFilteredDescendants);
					}
					//sub property update. send down
					RootItem.RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, DummyModifiedPropertyForGui));
				}
			}
			else if (e.Item is CompositeInfoItem && !e.Item.IsDeleted)
			{
				Interlocked.Add(ref _numDescendants, -1*((CompositeInfoItem)(e.Item))._numDescendants);
				Interlocked.Add(ref _numNewDescendants, -1*((CompositeInfoItem)(e.Item))._numNewDescendants);
				Interlocked.Add(ref _numDeployedDescendants, -1*((CompositeInfoItem)(e.Item))._numDeployedDescendants);
				Interlocked.Add(ref _numFilteredDescendants, -1*((CompositeInfoItem)(e.Item))._numFilteredDescendants);
				Interlocked.Add(ref _numComposite, -1*((CompositeInfoItem)(e.Item))._numComposite);
				Interlocked.Add(ref _numFilteredComposite, -1 * ((CompositeInfoItem)(e.Item))._numFilteredComposite);
				Interlocked.Add(ref _numDeployedComposite, -1*((CompositeInfoItem)(e.Item))._numDeployedComposite);

				if (e.Item.DeployTargets != null && e.Item.DeployTargets.Count > 0)
				{
					Interlocked.Decrement(ref _numDeployedComposite);
				}

				Interlocked.Decrement(ref _numComposite);
				if (!e.Item.IsFiltered && InfoStore.GetFilter(this) == null)
				{
					Interlocked.Decrement(ref _numFilteredComposite);
				}
				RootItem.RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, DummyModifiedPropertyForGui));
			}
			RaiseChildRemoved(sender, e);
		}


		protected virtual void OnChildModified(object sender, InfoItemModifiedEventArgs e)
		{
			// Only changes whose first listed property is DeployTargets on a non-composite touch
			// the new-item counter.
			if (e.ModifiedProperties != null && e.ModifiedProperties.Count > 0 &&
			    e.ModifiedProperties[0] == DeployTargetsProperty && !(e.Item is CompositeInfoItem))
			{
				bool firstChange = false;
				if (InfoStore.Location == InfoStoreLocation.Source)
				{
					// item got "deployable/not deployable"
					if (e.Item.DeployTargets != null && e.Item.DeployTargets.Count <= 1)
					{
						firstChange = true;
					}
					if (firstChange)
					{
						if (e.Item.DeployTargets != null && e.Item.DeployTargets.Count > 0)
						{
							Interlocked.Increment(ref _numNewDescendants);
						}
						else
						{
							Interlocked.Decrement(ref _numNewDescendants);
						}
					}
				}
				// for target loading or deploy we handle NumNewDescendents = DeployedTargets.
				// for commit we handle numdeployed same and hope numnew is true
				else if (InfoStore.Location == InfoStoreLocation.Target)
				{
					// Item got first version deployed
					if ((InfoStore.IsLoading || InfoStore.IsDeploying) && e.Item.NumVersions == 1)
					{
						firstChange = true;
					}
					// Item received new version
					if (InfoStore.IsCommitting && e.Item.IsLastVersion)
					{
						firstChange = true;
					}
					if (firstChange)
					{
						if (e.Item.DeploySource != null)
						{
							Interlocked.Increment(ref _numNewDescendants);
						}
						else
						{
							Interlocked.Decrement(ref _numNewDescendants);
						}
					}
				}
				//sub property update. send down
				RootItem.RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, DummyModifiedPropertyForGui));
			}
			RaiseChildModified(sender, e);
		}

		private void OnChildFilteredStatusChanged(object sender, InfoItemFilteredStatusEventArgs e)
		{
			if (!(e.Item is CompositeInfoItem))
			{
				if (!e.IsFiltered)
				{
					Interlocked.Increment(ref _numFilteredDescendants);
				}
				else
				{
					Interlocked.Decrement(ref _numFilteredDescendants);
				}
			}
			else
			{
				if (!e.IsFiltered)
				{
					Interlocked.Increment(ref _numFilteredComposite);
				}
				else
				{
					Interlocked.Decrement(ref _numFilteredComposite);
				}
			}
			RootItem.RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, DummyModifiedPropertyForGui));

			if (ChildFilteredStatusChanged != null)
			{
				ChildFilteredStatusChanged.Invoke(sender, e);
			}
		}

		private void OnChildDeployed(object sender, InfoItemModifiedEventArgs e)
		{
			if (!(e.Item is CompositeInfoItem))
			{
				// A file counts as deployed when its first version is deployed and stops counting
				// when no versions are deployed; other changes leave the counter unchanged.
				if (e.Item.DeployTargets.Count > 0 && e.Item.NumVersionsDeployed == 1)
				{
					Interlocked.Increment(ref _numDeployedDescendants);
				}
				else if (e.Item.NumVersionsDeployed == 0)
				{
					Interlocked.Decrement(ref _numDeployedDescendants);
				}
			}
			else
			{
				if (e.Item.DeployTargets.Count > 0)
				{
					Interlocked.Increment(ref _numDeployedComposite);
				}
				else
				{
					Interlocked.Decrement(ref _numDeployedComposite);
				}
			}
			if (ChildDeployed != null)
			{
				// Raised with this container as sender, unlike the other handlers, which forward
				// the original sender.
				ChildDeployed.Invoke(this, e);
			}
		}

		#region Events and raisers.

		public event EventHandler<InfoItemModifiedEventArgs> ChildAdded;
		public event EventHandler<InfoItemModifiedEventArgs> ChildRemoved;
		public event EventHandler<InfoItemModifiedEventArgs> ChildModified;
		public event EventHandler<InfoItemModifiedEventArgs> ChildDeployed;
		public event EventHandler<InfoItemFilteredStatusEventArgs> ChildFilteredStatusChanged;

		private void RaiseChildRemoved(object sender, InfoItemModifiedEventArgs args)
		{
			if (ChildRemoved != null)
			{
				ChildRemoved.Invoke(sender, args);
			}
		}

		private void RaiseChildAdded(object sender, InfoItemModifiedEventArgs args)
		{
			if (ChildAdded != null)
			{
				ChildAdded.Invoke(sender, args);
			}
		}

		private void RaiseChildModified(object sender, InfoItemModifiedEventArgs args)
		{
			if (ChildModified != null)
			{
				ChildModified.Invoke(sender, args);
			}
		}

		#endregion

		#endregion
	}

	#endregion CompositeInfoItem internal methods

	#region CompositeInfoItem IDocument Group
	public abstract partial class CompositeInfoItem : InfoItem, ICollection, IEnumerable
	{
		#region Properties.

		public override bool IsDataItem	
		{
			get
			{
				return false;
			}
		}

		public virtual bool SupportsAssignFolderMetadata
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Breadth-first, lazy walk of all descendants, including composites and filtered items;
		/// changing a child collection during enumeration can fail.
		/// </summary>
		public IEnumerable<InfoItem> AllDescendants
		{
			get
			{
				Queue<CompositeInfoItem> compositesToHandle = new Queue<CompositeInfoItem>();
				CompositeInfoItem currentItem = this;

				while (currentItem != null)
				{
					foreach (InfoItem item in currentItem)
					{
						yield return item;
						if (item is CompositeInfoItem)
						{
							compositesToHandle.Enqueue((CompositeInfoItem) item);
						}
					}

					if (compositesToHandle.Count > 0)
					{
						currentItem = compositesToHandle.Dequeue();
					}
					else
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Despite the name, this counts every descendant, filtered or not, composites included.
		/// </summary>
		public int AllDescendantsCountNoFiltered
		{
			get
			{
				int total = 0;
				Queue<CompositeInfoItem> compositesToHandle = new Queue<CompositeInfoItem>();
				CompositeInfoItem currentItem = this;

				while (currentItem != null)
				{
					foreach (InfoItem item in currentItem)
					{
						total++;
						if (item is CompositeInfoItem)
						{
							compositesToHandle.Enqueue((CompositeInfoItem) item);
						}
					}

					if (compositesToHandle.Count > 0)
					{
						currentItem = compositesToHandle.Dequeue();
					}
					else//count 0
					{
						break;
					}
				}
				return total;
			}
		}

		public IEnumerable<InfoItem> AllNonCompositeDescendants
		{
			get
			{
				Queue<CompositeInfoItem> compositesToHandle = new Queue<CompositeInfoItem>();
				CompositeInfoItem currentItem = this;

				while (currentItem != null)
				{
					foreach (InfoItem item in currentItem)
					{
						if (item is CompositeInfoItem)
						{
							compositesToHandle.Enqueue((CompositeInfoItem) item);
						}
						else
						{
							yield return item;
						}
					}

					if (compositesToHandle.Count > 0)
					{
						currentItem = compositesToHandle.Dequeue();
					}
					else
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Counts non-composite descendants that are not filtered; composites are traversed but
		/// never counted.
		/// </summary>
		public int AllNonCompositeDescendantsCountNoFiltered
		{
			get
			{
				int total = 0;
				Queue<CompositeInfoItem> compositesToHandle = new Queue<CompositeInfoItem>();
				CompositeInfoItem currentItem = this;

				while (currentItem != null)
				{
					foreach (InfoItem item in currentItem)
					{
						if (item is CompositeInfoItem)
						{
							compositesToHandle.Enqueue((CompositeInfoItem) item);
						}
						else if (!item.IsFiltered)
						{
							total++;
						}
					}

					if (compositesToHandle.Count > 0)
					{
						currentItem = compositesToHandle.Dequeue();
					}
					else
					{
						break;
					}
				}
				return total;
			}
		}

		public IEnumerable<CompositeInfoItem> AllCompositeDescendants
		{
			get
			{
				Queue<CompositeInfoItem> compositesToHandle = new Queue<CompositeInfoItem>();
				CompositeInfoItem currentItem = this;

				while (currentItem != null)
				{
					foreach (InfoItem item in currentItem)
					{
						if (item is CompositeInfoItem)
						{
							compositesToHandle.Enqueue((CompositeInfoItem) item);
							yield return item as CompositeInfoItem;
						}
					}

					if (compositesToHandle.Count > 0)
					{
						currentItem = compositesToHandle.Dequeue();
					}
					else
					{
						break;
					}
				}
			}
		}

		public int NumDescendants
		{
			get { return _numDescendants; }
		}

		public int NumComposites
		{
			get { return _numComposite; }
		}

		public int NumDeployedDescendants
		{
			get
			{
				return _numDeployedDescendants;
			}
		}

		public int NumDeployedComposite
		{
			get { return _numDeployedComposite; }
		}

		public int NumNewDescendants
		{
			get
			{
				return _numNewDescendants;
			}
		}

		public int NumFilteredDescendants
		{
			get { return _numFilteredDescendants; }
		}

		public int NumFilteredComposites
		{
			get { return _numFilteredComposite; }
		}
		
		public int ChildCount
		{
			get { return _children.Count; }
		}

		public int ChildCountNoFiltered
		{
			get
			{
				// Each of these counts scans the direct children only, on every call, with PLINQ.
				return (from i in _children.AsParallel() where i.IsFiltered == false select i).Count();
			}
		}

		public int NonCompositeChildrenCount
		{
			get
			{
				return (from i in _children.AsParallel() where !(i is CompositeInfoItem) select i).Count();
			}
		}

		public int NonCompositeChildrenCountNoFiltered
		{
			get
			{
				return (from i in _children.AsParallel() where !(i is CompositeInfoItem) && !i.IsFiltered select i).Count();
			}
		}
		public InfoItemCollection Children
		{
			// A read-only wrapper; mutation goes through Add, Insert and Remove so the counters
			// and name index stay consistent.
			get { return InfoItemCollection.ReadOnly(_children); }
		}

		public virtual InfoItemPropertySetCollection ChildrenPropertySets
		{
			get { return _childrenPropertySets; }
			set { SetChildrenPropertySets(value, false); }
		}

		public InfoItemPropertySetCollection NonFilteredItemsPropertySets
		{
			get
			{
				Queue<CompositeInfoItem> compositesToHandle = new Queue<CompositeInfoItem>();
				InfoItemPropertySetCollection answer = new InfoItemPropertySetCollection();
				CompositeInfoItem currentItem = this;

				while (currentItem != null)
				{
					foreach (InfoItem item in currentItem)
					{
						if (item is CompositeInfoItem)
						{
							compositesToHandle.Enqueue((CompositeInfoItem) item);
						}
						else
						{
							if (!item.IsFiltered && (!answer.Contains(item.PropertySet)))
							{
								answer.Add(item.PropertySet);
							}
						}
					}

					if (compositesToHandle.Count > 0)
					{
						currentItem = compositesToHandle.Dequeue();
					}
					else
					{
						break;
					}
				}
				return answer;
			}
		}

		protected void SetChildrenPropertySets(InfoItemPropertySetCollection propertySets,
												bool retainValues = false)
		{
			// The event is raised only after the derived class has applied the sets; the base
			// implementation throws NotSupportedException.
			ConcreteSetChildrenPropertySets(propertySets, retainValues);
			
			// Raise event.
			RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, ChildrenPropertySetProperty));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Derivations implement this method.
		/// </summary>
		/// <param name="propertySets"></param>
		/// <param name="retainValues"></param>
		protected virtual void ConcreteSetChildrenPropertySets(InfoItemPropertySetCollection propertySets, 
																bool retainValues)
		{
			throw new NotSupportedException("SetChildrenPropertySet");
		}
		#endregion

		#region Private helper methods.

		///<remarks>
		/// When attempting to reference items in the collection by names (either in self hash dictionary,
		/// or constructing the source item collection - all names are enumerated based on ordinanl
		/// string comparison, whereas items in the target are enumerated based on case-insensitive
		/// comparison). So when looking for source items in the target dictionary -q
		/// we must remember to search for the 'ToLower()' string..
		/// </remarks>
		protected string GetNameForHash(string name)
		{
			// With case-insensitive checks, names differing only in case share one key; a null
			// name throws here unless checks are case-sensitive.
			return InfoStore.DuplicateFileCheckIsCaseSensitive ? name : name.ToLower();
		}
		#endregion
	}
	#endregion
}
