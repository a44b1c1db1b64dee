/*
 * Unpacks a solution package cabinet into a fresh temporary folder when the object is constructed,
 * loads its manifest.xml, and rejects the package unless the root element is Solution; Dispose
 * deletes that folder. getFeature scans every extracted feature.xml for elements whose local name
 * starts with a prefix chosen by element type, and returns element manifest paths derived from the
 * matching feature folders. The other public methods resolve the ElementManifest and ElementFile
 * Location attributes of a loaded feature document against the feature's folder and load the XML
 * they point to. All XPath queries share one namespace manager that maps the prefix ns to the
 * SharePoint namespace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Talnelio.Common.CabHandler;

namespace Talnelio.Common.SPS2007Handler
{
	public partial class WSPPackage : IDisposable
	{
		private string _wspFilePath;
		/// <summary>
		/// Unique folder under the temp path; every search runs inside it, and Dispose removes it
		/// recursively.
		/// </summary>
		private string _FolderOfExtractedContent;
		private XmlDocument _solutionManifest;
		private XmlNamespaceManager _WSPNamespaceMgr;

		/// <summary>
		/// Does disk work at construction time and throws if extraction fails or the manifest root
		/// is not Solution.
		/// </summary>
		public WSPPackage(string wspFilePath)
		{
			_wspFilePath = wspFilePath;
			extractWSP();
		}


		/// <returns>Paths of the element manifests of the matching features</returns>
		private string[] getFeature(WSPElementType di)
		{
			var featureNamespace = getFeatureNamespace(di);

			// Searches recursively, so every feature.xml at any depth of the package is
			// considered.
			var featuresPaths = Directory.GetFiles(_FolderOfExtractedContent, "feature.xml", SearchOption.AllDirectories);

			var featureElementTypes = new List<string>();

			var i = 0;
			while (i < featuresPaths.Length)
			{
				var featurePath = featuresPaths[i];

				// CHECK FEATURE XML
				XmlDocument xDocFeature;
				if (checkManifest(featurePath, featureNamespace, out xDocFeature))
				{
					// Example: "C:\T\g\MyFeat\feature.xml" gives the folder "C:\T\g\MyFeat" and
					// the manifest path "C:\T\g\MyFeat.xml", a sibling file named after that
					// folder.
					var featureFolder = featurePath.Substring(0, featurePath.LastIndexOf('\\'));

					var elementsPath = string.Format("{0}.xml", featureFolder);

					// A missing manifest is only logged; its path is still added to the result, so
					// callers must check that it exists.
					if (!File.Exists(elementsPath))
					{
						Log.WriteLine(LogLevel.Low, this, "Element manifest of feature {0} was not found: {1}", featurePath, elementsPath);
					}

					featureElementTypes.Add(elementsPath);

					// For list instances, only the first matching feature is returned.
					if (featureNamespace.Equals("listinstances"))
						break;
				}

				i++;
			}

			return featureElementTypes.ToArray();
		}

		public string[] GetFeature(WSPElementType featureType)
		{
			return getFeature(featureType);
		}

		private string getFeatureNamespace(WSPElementType di)
		{
			// Element types without a case here keep the empty prefix, and starts-with with an
			// empty prefix matches any element, so every feature.xml that loads is accepted.
			var returned = string.Empty;

			switch (di)
			{
				case WSPElementType.SiteDefinition:
					returned = "onet";
					break;
				case WSPElementType.ListInstance:
					returned = "listinstances";
					break;
				case WSPElementType.ContentType:
					returned = "ctypes";
					break;
				case WSPElementType.Field:
					returned = "fields";
					break;
			}

			return returned;
		}

		public XmlDocument LoadFeatureElementManifest(string featurePath, XmlDocument xDocFeature, string elementName)
		{
			string elementPath = null;
			XmlDocument xDoc = null;

			// Takes the first Location ending with elementName, compared case-insensitively, and
			// resolves it against the folder of featurePath; returns null when nothing matches.
			var elements = xDocFeature.DocumentElement.SelectNodes("//ns:ElementManifests/ns:ElementManifest/@Location", WSPNamespaceMgr);

			if (elements == null)
				return null;

			foreach (XmlNode element in elements)
			{
				var elementFile = XmlUtils.GetNodeAttrStr(element, "Location");

				if (elementFile.EndsWith(elementName, StringComparison.OrdinalIgnoreCase))
				{
					// Handle that specific element.
					var featureManifestFolder = Directory.GetParent(featurePath).FullName;
					elementPath = Path.Combine(featureManifestFolder, elementFile);

					xDoc = LoadAsXmlDocument(elementPath);
					break;
				}
			}

			return xDoc;
		}

		/// <summary>
		/// Returns every ElementManifest location, in document order, resolved against the folder
		/// of featurePath, without checking that the files exist.
		/// </summary>
		public string[] GetFeatureElementManifests(string featurePath, XmlDocument xDocFeature)
		{
			var elements = xDocFeature.DocumentElement.SelectNodes("//ns:ElementManifests/ns:ElementManifest/@Location", WSPNamespaceMgr); // Only node level.
			var returned = new List<string>(elements.Count);

			foreach (XmlNode element in elements)
			{
				var elementFile = XmlUtils.GetNodeAttrStr(element, "Location");

				// Handle that specific element.
				var featureManifestFolder = Directory.GetParent(featurePath).FullName;
				var elementPath = Path.Combine(featureManifestFolder, elementFile);

				returned.Add(elementPath);
			}

			return returned.ToArray();
		}

		/// <summary>
		/// Same resolution as GetFeatureElementManifests, applied to ElementFile locations.
		/// </summary>
		public string[] GetFeatureElementFiles(string featurePath, XmlDocument xDocFeature)
		{
			var elements = xDocFeature.DocumentElement.SelectNodes("//ns:ElementFiles/ns:ElementFile/@Location", WSPNamespaceMgr);

			var returned = new List<string>(elements.Count);

			foreach (XmlNode element in elements)
			{
				var elementFile = XmlUtils.GetNodeAttrStr(element, "Location");

				// Handle that specific element.
				var featureManifestFolder = Directory.GetParent(featurePath).FullName;
				var elementPath = Path.Combine(featureManifestFolder, elementFile);

				returned.Add(elementPath);
			}

			return returned.ToArray();
		}

		public XmlDocument LoadFeatureElementFile(string featurePath, XmlDocument xDocFeature, string elementFileName)
		{
			XmlDocument returned = null;
			try
			{
				if (File.Exists(featurePath))
				{
					var elements = xDocFeature.DocumentElement.SelectNodes("//ns:ElementFiles/ns:ElementFile/@Location", WSPNamespaceMgr);

					foreach (XmlNode element in elements)
					{
						var elementFile = XmlUtils.GetNodeAttrStr(element, "Location");

						// This branch matches the suffix case-sensitively, unlike the fallback
						// branch below.
						if (elementFile.EndsWith(elementFileName))
						{
							// Handle that specific element.
							var featureManifestFolder = Directory.GetParent(featurePath).FullName;
							var elementPath = Path.Combine(featureManifestFolder, elementFile);

							returned = LoadAsXmlDocument(elementPath);
							break;
						}
					}
				}
				else
				{
					// When featurePath does not exist, the feature is assumed to sit one folder
					// higher. Example: "C:\T\a\b\feature.xml" becomes "C:\T\a\feature.xml", so
					// locations resolve against "C:\T\a".
					var name = Path.GetFileName(featurePath);
					var newFeature = featurePath.Replace(@"\" + name, string.Empty);
					var i = newFeature.LastIndexOf('\\');
					var newPath = newFeature.Substring(0, i) + string.Format("\\{0}", name);

					var elements = xDocFeature.DocumentElement.SelectNodes("//ns:ElementFiles/ns:ElementFile/@Location", WSPNamespaceMgr);
					foreach (XmlNode element in elements)
					{
						var elementFile = XmlUtils.GetNodeAttrStr(element, "Location");

						if (elementFile.EndsWith(elementFileName, StringComparison.OrdinalIgnoreCase))
						{
							// Handle that specific element.
							var featureManifestFolder = Directory.GetParent(newPath).FullName;
							var elementPath = Path.Combine(featureManifestFolder, elementFile);

							returned = LoadAsXmlDocument(elementPath);
							break;
						}
					}
				}
			}
			catch
			{
				// Any failure, including an element file that fails to load, yields null rather
				// than an exception.
				returned = null;
			}

			return returned;
		}

		public XmlNamespaceManager WSPNamespaceMgr
		{
			get
			{
				// Built on first use from the solution manifest's name table, so it is available
				// only after extractWSP has loaded that manifest.
				if (_WSPNamespaceMgr == null)
					_WSPNamespaceMgr = createSPNamespaceMgr(_solutionManifest);

				return _WSPNamespaceMgr;
			}
		}

		private XmlNamespaceManager createSPNamespaceMgr(XmlDocument xDocFeature)
		{
			var nm = new XmlNamespaceManager(xDocFeature.NameTable);
			nm.AddNamespace("ns", "http://schemas.microsoft.com/sharepoint/");

			return nm;
		}

		private bool checkManifest(string manifestPath, string tags, out XmlDocument xDoc)
		{
			var returned = false;
			try
			{
				xDoc = new XmlDocument();

				xDoc.Load(manifestPath);
				// The query starts with //, so it searches the whole document, including the root,
				// for a local name with the given prefix.
				var elems = xDoc.DocumentElement.SelectNodes(string.Format("//*[starts-with(local-name(), '{0}')]", tags), WSPNamespaceMgr); // Only node level.
				returned = elems.Count > 0;
			}
			catch
			{
				xDoc = null;
				returned = false;
			}

			return returned;
		}

		/// <summary>
		/// Extracts the WSP to temporary location, in way that it can be processed.
		/// </summary>
		private void extractWSP()
		{
			var tempPath = Path.GetTempPath();
			// A new GUID names the folder, so separate packages never extract into the same place.
			_FolderOfExtractedContent = Path.Combine(tempPath, Guid.NewGuid().ToString());

			if (Directory.Exists(_FolderOfExtractedContent))
				Directory.Delete(_FolderOfExtractedContent);

			Directory.CreateDirectory(_FolderOfExtractedContent);

			try
			{
				// An extraction failure is logged with the package path and then rethrown to the
				// constructor's caller.
				CabFileExtractor.ExtractFilesUsingCabInfo(_wspFilePath, _FolderOfExtractedContent);
			}
			catch (Exception exc)
			{
				Log.WriteLine("Error extracting {0}. Message: {1}", _wspFilePath, exc);

				throw;
			}

			var solutionManifestFilePath = string.Format(Path.Combine(_FolderOfExtractedContent, "manifest.xml"), new object[0]);
			_solutionManifest = LoadAsXmlDocument(solutionManifestFilePath);

			if (!isGoodSolution)
				throw new TalnelioException("The file {0} is not a valid solution package", _wspFilePath);
		}

		/// <summary>
		/// Removes the folder the package was extracted to.
		/// </summary>
		public void Dispose()
		{
			if (_FolderOfExtractedContent != null && Directory.Exists(_FolderOfExtractedContent))
				Directory.Delete(_FolderOfExtractedContent, true);
		}

		public bool IsCustomSiteTemplate(XmlDocument xDocFeature)
		{
			var templates = xDocFeature.DocumentElement.SelectSingleNode("//ns:SiteDefinition", WSPNamespaceMgr);
			// Reads the first SiteDefinition anywhere in the document; a missing Customizable
			// attribute counts as 0, so only the value 1 returns true.
			var custom = XmlUtils.GetNodeAttrInt(templates, "Customizable", 0);

			return custom == 1;
		}

		public XmlDocument LoadAsXmlDocument(string xmlFilePath)
		{
			XmlDocument result = null;
			var xDoc = new XmlDocument();

			try
			{
				xDoc.Load(xmlFilePath);
				result = xDoc;
			}
			catch
			{
				// When the load fails, the method retries with the file moved up one folder.
				// Example: "C:\T\x\y\z.xml" becomes "C:\T\x\z.xml".
				var name = Path.GetFileName(xmlFilePath);

				var newFeature = xmlFilePath.Replace(@"\" + name, string.Empty);
				var i = newFeature.LastIndexOf('\\');
				var newPath = newFeature.Substring(0, i) + @"\" + name;

				// A failure here is not caught and propagates to the caller.
				xDoc.Load(newPath);
				result = xDoc;
			}

			return result;
		}

		private bool isGoodSolution
		{
			get
			{
				// The root name is compared case-insensitively, so "solution" is also accepted.
				if (String.Compare(_solutionManifest.DocumentElement.Name, "Solution", StringComparison.InvariantCultureIgnoreCase) != 0)
					return false;

				return true;
			}
		}
	}

	/// <summary>
	/// Plain holder of a feature path and its loaded document; ElementTypes is not initialized and
	/// starts as null.
	/// </summary>
	public class WSPFeature
	{
		private string _path;
		private XmlDocument _xDocument;

		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}

		public XmlDocument XmlDocument
		{
			get { return _xDocument; }
			set { _xDocument = value; }
		}

		public List<WSPElementType> ElementTypes;
	}
}
