using System.Collections.Generic;
using System.Xml;

namespace Talnelio.Common.MetadataProvider
{
	/// <summary>Interface for implementing file properties provider.</summary>
	public interface IFilePropertyProvider
	{
		/// <summary>
		/// Gets the properties of the file specified in the URL.
		/// </summary>
		///<param name="fileURL">The URL of the file.</param>
		IDictionary<Property, object> GetProperties(string fileURL);

		/// <summary>
		/// Sets the options for this provider.
		/// </summary>
		/// <param name="options">The options as specified in the configuration file for this provider.</param>
		void SetOptions(XmlNode options);

		/// <summary>
		/// Sets the timeout for this provider .
		/// </summary>
		/// <param name="value">The time as specified in the configuration file for this provider.</param>
		void SetTimeout(int value);
	}
}
