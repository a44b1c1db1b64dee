using System;

namespace Talnelio.DE2.XmlStore
{
	/// <summary>
	/// Template inside a view
	/// </summary>
	[Serializable]
	public class XmlTemplate
	{
		/// <summary>
		/// Fields start as empty strings so serialized templates never hold null unless it is
		/// assigned; Description is not set by the constructor.
		/// </summary>
		public string Id = string.Empty;
		public string Title = string.Empty;
		public string Description = string.Empty;
		public string PhysicalPath = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlTemplate"/> class.
		/// </summary>
		public XmlTemplate()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlTemplate"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="title">The title.</param>
		/// <param name="physicalPath">The physical path.</param>
		public XmlTemplate(string id, string title, string physicalPath)
		{
			Id = id;
			Title = title;
			PhysicalPath = physicalPath;
		}
	}

}
