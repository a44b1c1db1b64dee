using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Talnelio.Common.MetadataProvider
{
	/// <summary>
	/// One configured reader: where to load it from, which extensions it takes or skips, and its
	/// options and timeout.
	/// </summary>
	internal class ProviderInformation
	{
		#region Members
		private IFilePropertyProvider _provider;
		private readonly bool _handleAllExtensions = false;
		private readonly IList<string> _extensions;
		private readonly IList<string> _skipExtensions;

		#endregion

		#region Properties
		public string AssemblyName { get; private set; }
		public string TypeName { get; private set; }
		public XmlNode Options { get; set; }
		public int Timeout { get; set; }
		#endregion

		/// <summary>
		/// Gets the provider. The provider is initialized during the first usage
		/// </summary>
		/// <value>The provider.</value>
		public IFilePropertyProvider Provider 
        {
            get
            {
				// A failed load leaves _provider null, so each later access retries the assembly
				// load and logs again.
				if (_provider == null)
				{
					//if provider is null, try to initialize it
					InitializeProvider();
				}
                return _provider;
            }
        }

		/// <summary>
		/// Initializes the provider. Catches all exceptions and write to Log.
		/// </summary>
		public void InitializeProvider()
		{
			try
			{
				Assembly asm = Assembly.Load(AssemblyName);
				Type type = asm.GetType(TypeName);
				// An unknown type name yields null here and leaves the provider unset without an
				// exception or log entry.
				if (type != null)
				{
					_provider = (IFilePropertyProvider)Activator.CreateInstance(type);
				}
				if (_provider != null)
				{
					// Timeout must be set before this getter first runs, since it is pushed to the
					// reader only once at creation.
					_provider.SetTimeout(Timeout);
					if (Options != null)
					{
						_provider.SetOptions(Options);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(LogLevel.Error, this, "Failed to initialize property provider '{0}, {1}' for file '{2}'", AssemblyName, TypeName, ex);
			}
		}

		#region C'tor
		public ProviderInformation(string assemblyName, string typeName, IList<string> extensions, IList<string> skipExtensions) :
			this(assemblyName, typeName, extensions, skipExtensions, null)
		{
		}

		public ProviderInformation(string assemblyName, string typeName, 
			IList<string> extensions, IList<string> skipExtensions, XmlNode options)
		{
			AssemblyName = assemblyName;
			TypeName = typeName;
			_extensions = extensions;
			_skipExtensions = skipExtensions;
			Options = options;
			// A "*" entry makes the reader take every extension except those in the skip list.
			foreach (string extension in _extensions)
			{
				if (extension == "*")
				{
					_handleAllExtensions = true;
					break;
				}
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Determines whether the specified extension is handled by this provider.
		/// </summary>
		/// <param name="extension">The extension.</param>
		/// <returns>
		/// 	<c>true</c> if the specified extension is handled by this provider; otherwise, <c>false</c>.
		/// </returns>
		public bool HandleExtension(string extension)
		{
			// Lists are expected to hold lower-case entries, so the incoming extension is lowered
			// to match; "JPG" matches "jpg".
			if (_handleAllExtensions && !_skipExtensions.Contains(extension.ToLower()))
				return true;

			return _extensions.Contains(extension.ToLower()) && !_skipExtensions.Contains(extension.ToLower());
		}

		/// <summary>
		/// Identity is assembly plus type, ignoring case. GetHashCode is not overridden to match.
		/// </summary>
		public override bool Equals(object obj)
		{
			ProviderInformation item = obj as ProviderInformation;
			if (item == null)
				return false;

			return string.Compare(item.AssemblyName, AssemblyName, true) == 0 &&
				string.Compare(item.TypeName, TypeName, true) == 0;
		}
		#endregion
	}
}
