/*
 * A typed list of ListItem objects with the usual List constructors; the single-item constructor
 * adds its argument only when it is not null.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2003Handler
{
	[Serializable]
	public class ListItemCollection : List<ListItem>
	{
		#region Constructor
		public ListItemCollection(ListItem item)
			: base()
		{
			if (item != null)
			{
				Add(item);
			}
		}
		public ListItemCollection(IEnumerable<ListItem> items)
			: base(items)
		{
		}

		public ListItemCollection(int capacity)
			: base(capacity)
		{
		}
		public ListItemCollection()
		{
		}
		#endregion //Constructor
	}
}
