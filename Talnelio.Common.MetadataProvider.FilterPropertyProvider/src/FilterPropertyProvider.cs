using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics;
using Talnelio.Common.MetadataProvider;

namespace Talnelio.Common.MetadataProvider.FilterPropertyProvider
{
	/// <summary>
	/// Provider for properties of Text Filterable objects.
	/// Reference: IFilter.
	/// </summary>
	///
	public class FilterPropertyProvider : IFilePropertyProvider
	{
		/// <summary>
		/// Passed to TextFilter.Timeout on every call; stays zero until SetTimeout is called, and
		/// BaseFile decides what zero means.
		/// </summary>
		int _timeout;

		#region IFilePropertyProvider Members

		/// <summary>
		/// Gets properties for a provided file.
		/// </summary>
		/// <param name="fileUrl">Document file URL.</param>
		/// <returns>List of properties (attributes).</returns>
		public IDictionary<Property, Object> GetProperties(string fileUrl)
		{
			// Checked here so a missing path fails with a clear message before LoadIFilter is
			// asked to open it.
			if (!File.Exists(fileUrl))
			{
				throw new FilePropertyProviderException(string.Format("File '{0}' does not exist.", fileUrl));
			}

			TextFilter filter = new TextFilter(fileUrl, true) { Timeout = _timeout }; // include OLE properties
			// Errors raised inside RunProcess are stored in _exception rather than thrown, so what
			// reaches the caller here depends on BaseFile.Process.
			filter.Process();

			return filter.Properties;
		}

		#endregion

		#region IProvider Members

		/// <summary>
		/// Sets provider options. The options are ignored.
		/// </summary>
		/// <param name="options">Options node.</param>
		public void SetOptions(XmlNode options)
		{
		}

		public void SetTimeout(int value)
		{
			_timeout = value;
		}
		#endregion
	}
}
