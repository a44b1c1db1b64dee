using System;
using System.Collections;
using System.Collections.Generic;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Walks a set of info items and all their descendants.
	/// </summary>
	public interface IInfoItemEnumerator : IEnumerator<InfoItem>
	{
		bool SkipBroken { get; set; }
		bool SkipDeleted { get; set; }
		bool SkipFiltered { get; set; }
		void SetItems(IEnumerable<InfoItem> items);
	}

	/// <summary>
	/// Walks the given items, each followed by its descendants (composites first, then their
	/// children, as CompositeInfoItem.AllDescendants gives them). Broken, deleted or filtered items
	/// are left out when asked. With EnumerateComposites off, only the given items are walked.
	/// </summary>
	public class ItemsEnumerator : IInfoItemEnumerator
	{
		private IEnumerable<InfoItem> _items = new InfoItem[0];
		private IEnumerator<InfoItem> _walk;

		public ItemsEnumerator()
		{
		}

		public ItemsEnumerator(IEnumerable<InfoItem> items)
		{
			SetItems(items);
		}

		public bool SkipBroken { get; set; }

		public bool SkipDeleted { get; set; }

		public bool SkipFiltered { get; set; }

		public bool EnumerateComposites { get; set; } = true;

		public void SetItems(IEnumerable<InfoItem> items)
		{
			_items = items ?? new InfoItem[0];
			Reset();
		}

		public InfoItem Current
		{
			get { return _walk == null ? null : _walk.Current; }
		}

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public bool MoveNext()
		{
			if (_walk == null)
				_walk = Walk().GetEnumerator();
			return _walk.MoveNext();
		}

		public void Reset()
		{
			if (_walk != null)
				_walk.Dispose();
			_walk = null;
		}

		public void Dispose()
		{
			Reset();
		}

		private IEnumerable<InfoItem> Walk()
		{
			foreach (InfoItem item in _items)
			{
				if (Skip(item))
					continue;
				yield return item;

				CompositeInfoItem composite = item as CompositeInfoItem;
				if (composite == null || !EnumerateComposites)
					continue;
				foreach (InfoItem descendant in composite.AllDescendants)
				{
					if (!Skip(descendant))
						yield return descendant;
				}
			}
		}

		private bool Skip(InfoItem item)
		{
			return item == null || (SkipBroken && item.IsBroken) || (SkipDeleted && item.IsDeleted) || (SkipFiltered && item.IsFiltered);
		}
	}
}
