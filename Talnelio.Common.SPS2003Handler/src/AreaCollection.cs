/*
 * A typed list of Area objects that can be used wherever a SiteCollection is expected.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2003Handler
{
	[Serializable]
	public class AreaCollection : List<Area>
	{
		#region Constructor
		/// <summary>
		/// A null area gives an empty collection.
		/// </summary>
		public AreaCollection(Area area)
			: base()
		{
			if (area != null)
			{
				Add(area);
			}
		}

		public AreaCollection(IEnumerable<Area> areas)
			: base(areas)
		{
		}

		public AreaCollection(int capacity)
			: base(capacity)
		{
		}
		public AreaCollection()
		{
		}
		#endregion //Constructor

		#region Implicit Convertors
		/// <summary>
		/// ConvertAll builds a new list holding the same Area objects upcast to Site; a null
		/// areaCollection throws.
		/// </summary>
		public static implicit operator SiteCollection(AreaCollection areaCollection)
		{
			return new SiteCollection(areaCollection.ConvertAll<Site>(a => a));
		}
		#endregion
	}
}
