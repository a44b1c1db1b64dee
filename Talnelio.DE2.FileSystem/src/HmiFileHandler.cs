/*
 * Reads HMI meta info files, which hold one "name=value" pair per line, into a dictionary of
 * attributes. Lines are parsed in order. Selected names are renamed and repeated names get a
 * numeric suffix. Technical attributes can be left out, and a language or configured prefix is
 * stripped from values. It also tells whether an ".hmi" path describes a file or a directory by
 * checking what exists under the same path without the extension.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Security.Permissions;
using Talnelio.Common;
using Talnelio.Common.LongPath;

namespace Talnelio.DE2.FileSystem
{
	class HmiFileHandler
	{
		public HmiFileHandler()
		{
		}

	    /// <summary>
	    /// Matched case-insensitively through the lowercase copy; any name starting with "HW_" also
	    /// counts as technical.
	    /// </summary>
	    public static string[] TechnicalAttaributes = new string[] {"GOid", "CollectionType", "DocumentType", "PresentationHints", "Subdocs"};
		private static string[] _technicalAttaributesLowerCase;
		static HmiFileHandler()
		{
			// Builds the lowercase lookup once, before IsTechnicalAttribute can be called.
			InitTechnicalAttributes();
		}

		/// <summary>
		/// Read info from meta info file.
		/// </summary>
		/// <param name="filename">HMI file</param>
		/// <param name="hideInternalProperties">true to hide internal properties</param>
		public static IDictionary GetFileAttributes(string filename, bool hideInternalProperties, bool hideExistingValues)
		{
			Dictionary<string, string> registry = new Dictionary<string, string>();
		    Dictionary<string, string> internalDictionary = new Dictionary<string, string>();
            // The reader may replace Encoding.Default with an encoding detected from a byte order
            // mark.
            using (TextReader reader = new StreamReader(filename, Encoding.Default, true))
			{
				String line;
				while ((line = reader.ReadLine()) != null)
				{
					String trimmedLine = line.Trim();
					if (0 == trimmedLine.Length)
						continue;
  
					int pos = trimmedLine.IndexOf('=');
					if (-1 == pos)
						continue;
  
					// The name comes from the trimmed line, but the value is cut from the
					// untrimmed line, so spaces after '=' are kept in the value.
					String attribute = trimmedLine.Substring(0, pos);
					String key = attribute;
					// HACK: Don't modify modification/creation date by HMM3.
					if (
						0 == String.Compare(attribute, "modified", StringComparison.InvariantCultureIgnoreCase)
						|| 0 == String.Compare(attribute, "created", StringComparison.InvariantCultureIgnoreCase)
						)
						key = "H_" + attribute;

					// Repeats get the plain name plus a counter: a second "Title" becomes "Title1"
					// and a third "Title2". A repeated "modified" becomes "modified1", not
					// "H_modified1".
					for (int i = 1; registry.ContainsKey(key); ++i)
						key = attribute + (i).ToString();
  
					String v = line.Substring(line.IndexOf('=') + 1);
  
                    if(!string.IsNullOrEmpty(v))
                    {
                        // When hiding, technical values never reach the registry.
                        if (IsTechnicalAttribute(attribute) && hideInternalProperties)
                        {
                            if (internalDictionary.ContainsKey(key))
                            {
                                string baseKey = key;
                                for (int i = 1; ; ++i)
                                {
                                    key = baseKey + (i).ToString();
                                    if (!internalDictionary.ContainsKey(key))
                                        break;
                                }
                                internalDictionary.Add(key, v);
                            }
                        }
                        else
                        {
                            registry.Add(key, v);
                        }

                        // HW_Version and HW_VersionComment are still put in the registry even when
                        // hidden as technical attributes, unless that key is already there.
                        if (attribute.CompareTo("HW_Version") == 0 || attribute.CompareTo("HW_VersionComment") == 0)
                        {
                            if (!registry.ContainsKey(key))
                                registry.Add(key, v);
                        }
                    }
					// else: About to set a property to a empty value. This
					// can happen for IXOS HMI files not (E)DLibAttributes
					// but FilenameProperties.
					// But we can't handle this anyway. So simply skip.
				}

				string prefix = string.Empty;
			
				string pp = Options.OptionRemovePropertiesPrefix;
				if (!string.IsNullOrEmpty(pp))
					prefix = pp;

			    string language;
				// The language overrides the configured prefix. With internal properties hidden,
				// HW_Language never enters the registry, so the configured prefix stays in force.
				if (registry.TryGetValue("HW_Language", out language))
					prefix = language + ":";

				if (!string.IsNullOrEmpty(prefix))
				{
                    Dictionary<string, string> r = new Dictionary<string, string>(registry.Count);
					foreach (KeyValuePair<string, string> ss in registry)
					{
						// For example, with HW_Language "en", the value "en:Report" becomes
						// "Report" and values without the prefix are copied unchanged.
						if (ss.Value != null && ss.Value.StartsWith(prefix))
						{
							r.Add(ss.Key, ss.Value.Substring(prefix.Length));
						}
						else
						{
							r.Add(ss.Key, ss.Value);
						}
					}
					return r;
				}
			}
			return registry;
		}

        private static void InitTechnicalAttributes()
		{
			if (_technicalAttaributesLowerCase != null)
				return;

			_technicalAttaributesLowerCase = new string[TechnicalAttaributes.Length];
			for (int i = 0; i < TechnicalAttaributes.Length; ++i)
				_technicalAttaributesLowerCase[i] = TechnicalAttaributes[i].ToLower();
		}

		private static bool IsTechnicalAttribute(string attributeName)
		{
			// The "HW_" test is case-sensitive, while the list lookup ignores case.
			return  attributeName.StartsWith("HW_") || Array.IndexOf(_technicalAttaributesLowerCase, attributeName.ToLower()) != -1;
		}

		public static HmiFileType GetHmiFileType(string url)
		{
			// For "a.txt.hmi" the last four characters are removed and "a.txt" is checked, first
			// as a file, then as a directory. If neither exists, or the extension differs, the
			// result is None.
			if (url.EndsWith(".hmi", StringComparison.InvariantCultureIgnoreCase))
				if (LongPathFile.Exists(url.Substring(0, url.Length - 4)))
					return HmiFileType.FileMetaInfo;
				else
					if (LongPathDirectory.Exists(url.Substring(0, url.Length - 4)))
						return HmiFileType.DirectoryMetaInfo;
			return HmiFileType.None;
		}

		/// <summary>
		/// Returns the enumerator type of the HMI file.
		/// </summary>
		/// <returns>enumerator type of the HMI file</returns>
		public static Type GetHmiEnumeratorType()
		{
			return typeof(HyperWaveTypes);
		}
	} // class HmiFileHandler

}
