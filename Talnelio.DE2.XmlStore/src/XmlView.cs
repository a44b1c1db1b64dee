using System;
using System.Collections.Generic;

namespace Talnelio.DE2.XmlStore
{
	/// <summary>
	/// Hold XML view information
	/// </summary>
	[Serializable]
	public class XmlView
	{
		public string Name = string.Empty;
		public string Id = string.Empty;
		public List<string> ViewProperties = new List<string>();
		public string GroupByProperty = string.Empty;
		public string GroupByProperty2 = string.Empty;
		public string SortByProperty = string.Empty;
		public string SortByProperty2 = string.Empty;
		public SortOrder SortOrder = SortOrder.Ascending;
		/// <summary>
		/// -1 means no row limit.
		/// </summary>
		public int RowLimit = -1;
		/// <summary>
		/// New views are the default view unless this is changed.
		/// </summary>
		public bool IsDefaultView = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlView"/> class.
		/// </summary>
		public XmlView()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlView"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="id">The id.</param>
		public XmlView(string name, string id)
		{
			Name = name;
			Id = id;
		}
	}
}
