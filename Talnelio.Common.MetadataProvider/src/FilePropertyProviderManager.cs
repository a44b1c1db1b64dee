using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Talnelio.Common;
using System.Threading;

namespace Talnelio.Common.MetadataProvider
{
	public class FilePropertyProviderManager
	{
		private const int DEFAULT_TIME_OUT = 10000;
		private readonly List<ProviderInformation> _providers = new List<ProviderInformation>();

		public FilePropertyProviderManager()
		{
			InitializeExtensionToPropertiesProvider();
		}
		/// <summary>
		/// Gets the providers which are specified to handle files with the file file's extension.
		/// </summary>
		/// <param name="file">File.</param>
		/// <returns></returns>
		public List<IFilePropertyProvider> GetProviders(string file)
		{
			List<IFilePropertyProvider> providers = new List<IFilePropertyProvider>();
			// An empty list, from a failed or empty settings read, triggers a reread of the
			// settings file on each call.
			if (_providers.Count == 0)
			{
				InitializeExtensionToPropertiesProvider();
			}
			string ext = Path.GetExtension(file);
			if (string.IsNullOrEmpty(ext))
			{
				return providers;
			}
			// Path.GetExtension returns ".jpg"; the configured lists hold "jpg" without the
			// period.
			ext = ext.TrimStart(StringSplits.Period);
			foreach (ProviderInformation providerInfo in _providers)
			{
				if (providerInfo.HandleExtension(ext))
				{
					//if the current provider should handle the current file's extension
					//add it to the list of providers
					IFilePropertyProvider provider = providerInfo.Provider;
					//the InitializeProvider method could probably fail and return a null provider.
					if (provider != null)
					{
						providers.Add(provider);
					}
				}
			}

			return providers;
		}

		/// <summary>
		/// Read the XML and Initialize the FilePropertyProviderManager
		/// </summary>
		private void InitializeExtensionToPropertiesProvider()
		{
			// The file sits next to the executable; if it is missing, OpenRead throws outside the
			// try and the constructor fails.
			using (FileStream fs = File.OpenRead(Path.Combine(Utils.GetExeFilePath(), "PropertyProviders.xml")))
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					// No resolver, so external DTDs and entities in the settings file are not
					// fetched.
					doc.XmlResolver = null;
					doc.Load(fs);
					XmlNodeList nodeList = doc.GetElementsByTagName("PropertyProviders");
					// Zero or several PropertyProviders roots leave the list empty.
					if (nodeList.Count != 1)
					{
						return;
					}
					int timeout = GetTimeout(nodeList[0], DEFAULT_TIME_OUT);
					nodeList = doc.GetElementsByTagName("PropertyProvider");
					foreach (XmlNode node in nodeList)
					{
						string typeName = string.Empty;
						string assemblyName = string.Empty;
						// A node missing a required attribute is logged and skipped; the other
						// readers still load.
						try
						{
							typeName = node.Attributes["TypeName"].Value;
							assemblyName = node.Attributes["AssemblyName"].Value;

							IList<string> extensions = new List<string>();
							XmlNodeList extsNodeList = node.SelectNodes("Extensions//Extension");
							if (extsNodeList != null && extsNodeList.Count > 0)
							{
								foreach (XmlNode extNode in extsNodeList)
								{
									string ext = extNode.Attributes["extension"].Value;
									extensions.Add(ext.ToLower());
								}
							}

							IList<string> skipExtensions = new List<string>();
							XmlNodeList skipNodeList = node.SelectNodes("SkipExtensions//Extension");
							if (skipNodeList != null && skipNodeList.Count > 0)
							{
								foreach (XmlNode skipNode in skipNodeList)
								{
									string ext = skipNode.Attributes["extension"].Value;
									// This check uses the raw value but the list stores it
									// lowered, so "JPG" and "jpg" can both be added as "jpg"; only
									// matters for duplicates.
									if (skipExtensions.Contains(ext) == false)
										skipExtensions.Add(ext.ToLower());
								}
							}
							ProviderInformation provider = new 
								ProviderInformation(assemblyName, typeName, extensions, skipExtensions);

							//If the xml contain the property "Options"
							if (node["Options"] != null)
							{
								provider.Options = node["Options"];
							}
							// A reader's own Timeout attribute overrides the root's, which
							// overrides the 10000 ms default.
							int providerTimeout = GetTimeout(node, timeout);
							provider.Timeout = providerTimeout;
							//Adding to the List
							_providers.Add(provider);
						}
						catch (Exception ex)
						{
							Log.WriteLine(LogLevel.Error, this, "Failed to loading property provider '{0}, {1}'", assemblyName, typeName, ex);
						}
					}
				}
				catch (Exception ex)
				{
					Log.WriteLine(LogLevel.Error, this, "Failed to loading property providers", ex);
				}
			}
		}

		/// <summary>
		/// Gets the timeout.
		/// </summary>
		/// <param name="providersNode">The node of the providers.</param>
		/// <param name="defaultValue">The default value if not set by the user</param>
		/// <returns></returns>
		private static int GetTimeout(XmlNode providersNode, int defaultValue)
		{
			int value = defaultValue;
			if (providersNode.Attributes != null && providersNode.Attributes["Timeout"] != null)
			{
				string timeoutValue = providersNode.Attributes["Timeout"].Value;
				if (!string.IsNullOrEmpty(timeoutValue))
				{
					// TryParse writes 0 on failure, so the default has to be restored explicitly.
					if (!int.TryParse(timeoutValue, out value))
					{
						value = defaultValue;
					}
				}
			}
			return value;
		}
	}
}
