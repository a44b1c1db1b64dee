/*
 * Queries the registry and WMI for version and install information. The three framework checks use
 * OnWindows to return fixed answers on other platforms, and DotNet3Installed depends on
 * DotNet2Installed; nothing else is shared. Every public method catches its own exceptions and
 * returns a fallback (empty string, null or false) instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;

namespace Talnelio.Common.Sys
{
	public class EnvironmentUtils
	{
		/// <summary>
		/// Walks three nested LocalMachine subkeys and returns one value as text; any missing key
		/// or value throws inside the try, giving an empty string.
		/// </summary>
		public static string GetIEVersion()
		{
			try
			{
				using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(df.bxy(25919)))
				{
					using (RegistryKey registryKey2 = registryKey.OpenSubKey(df.bxy(22195)))
					{
						using (RegistryKey registryKey3 = registryKey2.OpenSubKey(df.bxy(25894)))
						{
							return registryKey3.GetValue(df.bxy(27600)).ToString();
						}
					}
				}
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Shares its first two subkey levels with GetIEVersion; only the third key and the value
		/// name differ.
		/// </summary>
		public static string GetMDACVerstion()
		{
			try
			{
				using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(df.bxy(25919)))
				{
					using (RegistryKey registryKey2 = registryKey.OpenSubKey(df.bxy(22195)))
					{
						using (RegistryKey registryKey3 = registryKey2.OpenSubKey(df.bxy(25808)))
						{
							return registryKey3.GetValue(df.bxy(25797)).ToString();
						}
					}
				}
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Keeps the ClassesRoot subkey name with the given prefix that sorts last by
		/// culture-sensitive CompareTo, and returns what follows the prefix: names P3.0 and P6.0
		/// give 6.0. The order is textual, not numeric. Null means no name matched, and an empty
		/// string means the read threw.
		/// </summary>
		public static string GetMSXMLVersion()
		{
			try
			{
				string[] subKeyNames = Registry.ClassesRoot.GetSubKeyNames();
				string latestKeyName = string.Empty;
				for (int i = 0; i < subKeyNames.Length; i++)
				{
					string keyName = subKeyNames[i];
					if (keyName.StartsWith(df.bxy(25802)) && keyName.CompareTo(latestKeyName) > 0)
					{
						latestKeyName = keyName;
					}
				}
				if (latestKeyName.StartsWith(df.bxy(25802)))
				{
					return latestKeyName.Substring(df.bxy(25802).Length);
				}
				return null;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Outside Windows no registry records the framework: the runtime that runs this code
		/// (Mono) serves the 2.0, 3.0 and 4.x libraries.
		/// </summary>
		private static bool OnWindows
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
		}

		/// <summary>
		/// Off Windows it uses the running runtime's major version. On Windows a version value must
		/// have major 4 ("4.0.30319" gives true); without that value, an integer flag must equal 1.
		/// A missing key, an empty or unparsable version, or an absent or non-int flag yields
		/// false.
		/// </summary>
		public static bool DotNet4Installed()
		{
			if (!OnWindows)
				return Environment.Version.Major == 4;
			string versionText;
			try
			{
				using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(df.bxy(25830)))
				{
					if (registryKey == null)
					{
						return false;
					}
					object value = registryKey.GetValue(df.bxy(27600));
					if (value != null)
					{
						versionText = value.ToString();
						if (!string.IsNullOrEmpty(versionText))
						{
							Version version = new Version(versionText);
							return version.Major == 4;
						}
					}
					else if ((int)registryKey.GetValue(df.bxy(25779)) == 1)
					{
						return true;
					}
				}
				return false;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Returns false unless DotNet2Installed is true, then applies the same version-or-flag
		/// test with major 3.
		/// </summary>
		public static bool DotNet3Installed()
		{
			if (!OnWindows)
				return true;
			try
			{
				string versionText;
				if (!DotNet2Installed())
				{
					return false;
				}
				using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(df.bxy(25760)))
				{
					if (registryKey == null)
					{
						return false;
					}
					object value = registryKey.GetValue(df.bxy(27600));
					if (value != null)
					{
						versionText = value.ToString();
						if (!string.IsNullOrEmpty(versionText))
						{
							Version version = new Version(versionText);
							return version.Major == 3;
						}
					}
					else if ((int)registryKey.GetValue(df.bxy(25779)) == 1)
					{
						return true;
					}
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Same version-or-flag test with major 2, reading its flag under a different value name.
		/// </summary>
		public static bool DotNet2Installed()
		{
			if (!OnWindows)
				return true;
			string versionText;
			try
			{
				using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(df.bxy(25726)))
				{
					if (registryKey == null)
					{
						return false;
					}
					object value = registryKey.GetValue(df.bxy(27600));
					if (value != null)
					{
						versionText = value.ToString();
						if (!string.IsNullOrEmpty(versionText))
						{
							Version version = new Version(versionText);
							return version.Major == 2;
						}
					}
					else if ((int)registryKey.GetValue(df.bxy(27643)) == 1)
					{
						return true;
					}
				}
				return false;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Connects to a WMI scope, runs one query and collects one property of every result as
		/// text, disposing each object after reading it. Any failure, including a null property,
		/// returns null rather than a partial list.
		/// </summary>
		public static List<string> GetAllServicePacks()
		{
			try
			{
				ConnectionOptions options = new ConnectionOptions();
				ManagementScope scope = new ManagementScope(new ManagementPath(string.Format(df.bxy(36469), df.bxy(25652))), options);
				scope.Connect();
				ObjectQuery query = new ObjectQuery(df.bxy(25662));
				ManagementObjectCollection managementObjectCollection;
				using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(scope, query))
				{
					managementObjectCollection = managementObjectSearcher.Get();
				}
				List<string> list = new List<string>();
				using (ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = managementObjectCollection.GetEnumerator())
				{
					while (managementObjectEnumerator.MoveNext())
					{
						using (ManagementObject managementObject = (ManagementObject)managementObjectEnumerator.Current)
						{
							list.Add(managementObject[df.bxy(31695)].ToString());
						}
					}
				}
				return list;
			}
			catch
			{
				return null;
			}
		}
	}
}
