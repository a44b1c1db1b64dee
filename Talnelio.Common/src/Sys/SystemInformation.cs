/*
 * Collects hardware and operating-system details of a local or remote Windows machine over WMI and
 * turns them into text lines for logging. An instance connects once in Get to the host's
 * Root\CIMV2 namespace, then fills its private fields through GetBIOSInfo, GetNetworkAdapters and
 * GetLogicalDrives. The read-only properties only expose what those calls stored, so they hold
 * default values until Get succeeds. The static helpers each build a fresh instance:
 * GetComputerSysInfo formats its fields into lines, the Dump methods join those lines,
 * DumpRemoteComputerSysInfo runs the work through ThreadHelper with a wait limit, and Is64BitOS
 * caches a per-host answer drawn from the system type string.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;
using System.Management;
using System.Net;
using Talnelio.Common.Threading;
using System.Runtime.InteropServices;

namespace Talnelio.Common.Sys
{
	public class SystemInformation
	{
		/// <summary>
		/// Result of Get; which failure value is returned depends on the type of exception thrown
		/// by the connect step.
		/// </summary>
		public enum Status
		{
			Success = 0,
			AuthenticateFailure = 1,
			UnauthorizedAccess = 2,
			RPCServicesUnavailable = 3,
		}
		/// <summary>
		/// Filled from Win32_OperatingSystem; Major and Minor come from the first two pieces of the
		/// Version string.
		/// </summary>
		public struct OperatingSystemVersion
		{
			public uint ServicePackMajor;
			public uint ServicePackMinor;
			public uint Major;
			public uint Minor;
			public uint Type;
			public uint Build;
			public string Description;
		}
		/// <summary>
		/// Values are cast straight from the numeric DriveType that WMI reports, so the order must
		/// stay 0 Unknown through 6 RamDisk.
		/// </summary>
		public enum DriveTypes
		{
			Unknown = 0,
			NoRootDirectory,
			RemovableDisk,
			LocalDisk,
			NetworkDrive,
			CompactDisc,
			RamDisk
		}
		public struct LogicalDrive
		{
			public string Name;
			public DriveTypes DriveType;
			public ulong Size;
			public ulong FreeSpace;
			public string FileSystem;
		}
		/// <summary>
		/// One address/subnet pair of an adapter; IPAddress.None stands in where WMI gave an empty
		/// string.
		/// </summary>
		public struct IPAddresses
		{
			public System.Net.IPAddress Address;
			public System.Net.IPAddress Subnet;
		}
		public struct NetworkAdapter
		{
			public IPAddresses[] NetworkAddress;
			public bool DHCPEnabled;
			public string Name;
			public string DatabasePath;
		}
		public struct TimezoneInfo
		{
			public string StandardName;
			/// <summary>
			/// Minutes from UTC as reported by CurrentTimeZone, for example -300 for five hours
			/// behind.
			/// </summary>
			public int MinOffset;
		}
		public struct Processor
		{
			public string Name;
			public uint Speed;
			public string Architecture;
		}

		/// <summary>
		/// Signature that lets DumpRemoteComputerSysInfoThread be handed to ThreadHelper.
		/// </summary>
		private delegate string SysInfoThreadHandler(string computerName, NetworkCredential credential);

		/// <summary>
		/// Error code of the last failed connect; Get sets it to 0 on success and on unauthorized
		/// access.
		/// </summary>
		private int extended_error;
		/// <summary>
		/// Target of ERR; while null, error messages are dropped.
		/// </summary>
		private System.IO.Stream errstrm;
		private SystemInformation.NetworkAdapter[] network_adapter_list;
		private string bios_sif;
		private string operating_system;
		private string manufacturer;
		private SystemInformation.OperatingSystemVersion os_version;
		private string locale;
		private string windows_directory;
		private ulong physical_free;
		private ulong physical_total;
		private ulong virtual_free;
		private ulong virtual_total;
		private ulong pagefile_size;
		private SystemInformation.TimezoneInfo tzinfo;
		private string computer_name;
		private string domain;
		private string system_manufacturer;
		private string system_model;
		private string system_type;
		private uint processor_count;
		private SystemInformation.Processor[] processor_list;
		private SystemInformation.LogicalDrive[] logical_drives;

		public int ExtendedError { get { return this.extended_error; } }
		public System.IO.Stream StdErr
		{
			get { return this.errstrm; }
			// Null or non-writable streams are ignored and the previous stream is kept.
			set { if (null != value && value.CanWrite) this.errstrm = value; }
		}
		public SystemInformation.LogicalDrive[] LogicalDrives { get { return this.logical_drives; } }
		public string Bios { get { return this.bios_sif; } }
		public SystemInformation.NetworkAdapter[] Adapters { get { return this.network_adapter_list; } }
		public string OSName { get { return this.operating_system; } }
		public string OSManufacturer { get { return this.manufacturer; } }
		public SystemInformation.OperatingSystemVersion OSVersion { get { return this.os_version; } }
		public string Locale { get { return this.locale; } }
		public string WindowsDirectory { get { return this.windows_directory; } }
		public ulong FreePhysicalMemory { get { return this.physical_free; } }
		public ulong TotalPhysicalMemory { get { return this.physical_total; } }
		public ulong FreeVirtualMemory { get { return this.virtual_free; } }
		public ulong TotalVirtualMemory { get { return this.virtual_total; } }
		public ulong PageFileSize { get { return this.pagefile_size; } }
		public SystemInformation.TimezoneInfo Timezone { get { return this.tzinfo; } }
		public string ComputerName { get { return this.computer_name; } }
		public string Domain { get { return this.domain; } }
		public string SystemManufacturer { get { return this.system_manufacturer; } }
		public string SystemModel { get { return this.system_model; } }
		public string SystemType { get { return this.system_type; } }
		public uint NumberOfProcessors { get { return this.processor_count; } }
		public SystemInformation.Processor[] Processors { get { return this.processor_list; } }

		public SystemInformation()
		{
		}

		public SystemInformation(System.IO.Stream errstrm)
		{
			// Goes through the property so the same null and CanWrite checks apply.
			this.StdErr = errstrm;

		}

		public Status Get(string host)
		{
			return Get(host, null, null);
		}

		public Status Get(string host, string username, string password)
		{
			// An empty username also clears the password, so the connection is made without
			// explicit credentials.
			if (String.IsNullOrEmpty(username)) { username = null; password = null; }

			System.Management.ConnectionOptions opts = new System.Management.ConnectionOptions();
			opts.Username = username;
			opts.Password = password;

			// For host "srv01" the path is \\srv01\Root\CIMV2.
			System.Management.ManagementScope ms = new System.Management.ManagementScope(
				new System.Management.ManagementPath(String.Format(@"\\{0}\Root\CIMV2", host))
				, opts
			);

			// Only the connect is guarded; on any of these failures the method returns before
			// collecting anything. ManagementException keeps its WMI ErrorCode and COMException
			// its HRESULT.
			try
			{
				ms.Connect();
			}
			catch (System.Management.ManagementException me)
			{
				this.ERR("Error: " + me.Message);
				extended_error = (int)me.ErrorCode;
				return Status.AuthenticateFailure;
			}
			catch (System.Runtime.InteropServices.COMException coe)
			{
				this.ERR("Error: " + coe.Message);
				extended_error = coe.ErrorCode;
				return Status.RPCServicesUnavailable;
			}
			catch (System.UnauthorizedAccessException uae)
			{
				this.ERR("Error: " + uae.Message);
				extended_error = 0;
				return Status.UnauthorizedAccess;
			}

			// These run outside the try, so an exception from a missing or unparsable WMI property
			// reaches the caller instead of becoming a Status.
			this.GetBIOSInfo(ms);
			this.GetNetworkAdapters(ms);
			this.GetLogicalDrives(ms);

			extended_error = 0;
			return Status.Success;
		}


		/// <summary>
		/// The text is encoded as ASCII and no line break is added, so successive messages run
		/// together in the stream.
		/// </summary>
		private void ERR(string str)
		{
			if (null != this.errstrm && this.errstrm.CanWrite)
			{
				byte[] buf = System.Text.Encoding.ASCII.GetBytes(str);
				this.errstrm.Write(buf, 0, buf.Length);
			}
		}


		/// <summary>
		/// Returns the Display value of the Time Zones registry key, falling back to Std, and a
		/// fixed failure text when both are empty.
		/// </summary>
		private static string GetRegistryValue(int MinOffSet)
		{
			if (MinOffSet != 0)
			{
				int tempCalculate;
				int minutes;
				string stand_name;

				tempCalculate = System.Math.Abs(MinOffSet) / 60;
				minutes = System.Math.Abs(MinOffSet) % 60;
				if (MinOffSet >= 0)
				{
					stand_name = "+";
				}
				else
				{
					stand_name = "-";
				}
				string.Format(@"UTC{0}{1}:{2}", stand_name, tempCalculate, minutes);
			}
			// This reads the registry of the machine running the code, whatever host was queried
			// over WMI.
			Microsoft.Win32.RegistryKey rkreg_object = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones", true);
			try
			{
				object RegVal = rkreg_object.GetValue("Display");
				string localTimeZoneName;
				if (RegVal != null)
				{
					localTimeZoneName = RegVal.ToString();
				}
				else
				{
					// Convert.ToString of a missing value gives an empty string, which leads to
					// the failure text below.
					localTimeZoneName = Convert.ToString(rkreg_object.GetValue("Std"));
				}
				if (!string.IsNullOrEmpty(localTimeZoneName))
				{
					return localTimeZoneName;
				}
			}
			finally
			{
				if (rkreg_object != null)
					rkreg_object.Dispose();
			}
			return "Time Zone Operation Failed";

		}

		/// <summary>
		/// Sizes the array from the query's Count and fills it in enumeration order, advancing i
		/// only after a drive's fields are all stored.
		/// </summary>
		private void GetLogicalDrives(System.Management.ManagementScope ms)
		{
			int i;

			System.Management.ObjectQuery olq = new System.Management.ObjectQuery("SELECT Caption, Description, DeviceID, DriveType, Size, FileSystem, FreeSpace, Name FROM Win32_LogicalDisk");
			System.Management.ManagementObjectSearcher olo = new System.Management.ManagementObjectSearcher(ms, olq);

			try
			{
				using (var obc = olo.Get())
				{
					this.logical_drives = new LogicalDrive[obc.Count];
					i = 0;

					using (var fo = obc.GetEnumerator())
					{
						while (fo.MoveNext())
						{
							using (var _o = (ManagementObject)fo.Current)
							{
								// The numeric type is parsed and cast, so 3 becomes LocalDisk.
								logical_drives[i].DriveType = (DriveTypes)int.Parse(_o["DriveType"].ToString());

								// A drive lacking FileSystem, FreeSpace or Size is logged and i is
								// not advanced, so the next drive is written into the same slot.
								if (null == _o["FileSystem"])
								{
									Log.WriteLine("Error: {0}", "null FileSystem for {0}", _o["Name"].ToString());
									continue;
								}
								if (null == _o["FreeSpace"])
								{
									Log.WriteLine("Error: {0}", "null FreeSpace for {0}", _o["Name"].ToString());
									continue;
								}
								if (null == _o["Size"])
								{
									Log.WriteLine("Error: {0}", "null Size for {0}", _o["Name"].ToString());
									continue;
								}

								this.logical_drives[i].FileSystem = _o["FileSystem"].ToString();
								this.logical_drives[i].Size = ulong.Parse(_o["Size"].ToString());
								this.logical_drives[i].FreeSpace = ulong.Parse(_o["FreeSpace"].ToString());
								this.logical_drives[i].Name = _o["Name"].ToString();
								i = i + 1;
							}
						}
					}
				}

			}
			finally
			{
				if (olo != null)
					olo.Dispose();
			}
		}

		/// <summary>
		/// Reads four WMI classes in turn; for the first three only the first instance is used
		/// (break). Each ManagementClass is disposed in its finally before the variable is reused.
		/// </summary>
		private void GetBIOSInfo(System.Management.ManagementScope ms)
		{
			string[] version_strings;

			System.Management.ManagementClass mc = new System.Management.ManagementClass(ms, new System.Management.ManagementPath("Win32_BIOS"), null);

			try
			{
				foreach (ManagementObject m in mc.GetInstances())
				{
					using (m)
					{
						this.bios_sif = m["Version"].ToString();
						break;
					}
				}
			}
			finally
			{
				if (mc != null)
					mc.Dispose();
			}

			mc = new System.Management.ManagementClass(ms, new System.Management.ManagementPath("Win32_OperatingSystem"), null);

			try
			{
				foreach (System.Management.ManagementObject m in mc.GetInstances())
				{
					using (m)
					{
						this.os_version.Build = uint.Parse(m["BuildNumber"].ToString());
						// With Version "6.1.7601", CSDVersion "Service Pack 1" and BuildNumber
						// "7601" this gives "6.1.7601 Service Pack 1 (Build 7601)"; a null
						// CSDVersion leaves an empty slot.
						this.os_version.Description = string.Format("{0} {1} (Build {2})", m["Version"], m["CSDVersion"], m["BuildNumber"]);

						this.os_version.ServicePackMajor = uint.Parse(m["ServicePackMajorVersion"].ToString());
						this.os_version.ServicePackMinor = uint.Parse(m["ServicePackMinorVersion"].ToString());
						this.os_version.Type = uint.Parse(m["OSType"].ToString());

						// Major and Minor take the first two pieces after splitting Version on
						// StringSplits.Period.
						version_strings = m["Version"].ToString().Split(StringSplits.Period);
						this.os_version.Major = uint.Parse(version_strings[0]);
						this.os_version.Minor = uint.Parse(version_strings[1]);

						// Only the first piece after splitting Name on StringSplits.Pipe is kept.
						this.operating_system = m["Name"].ToString().Split(StringSplits.Pipe)[0];
						this.manufacturer = m["Manufacturer"].ToString();
						this.locale = m["Locale"].ToString();
						this.windows_directory = m["WindowsDirectory"].ToString();
						// Win32_OperatingSystem reports these sizes in kilobytes, which is why
						// FormatMemory labels them KB.
						this.virtual_free = ulong.Parse(m["FreeVirtualMemory"].ToString());
						this.virtual_total = ulong.Parse(m["TotalVirtualMemorySize"].ToString());
						this.physical_free = ulong.Parse(m["FreePhysicalMemory"].ToString());
						this.physical_total = ulong.Parse(m["TotalVisibleMemorySize"].ToString());
						this.pagefile_size = ulong.Parse(m["SizeStoredInPagingFiles"].ToString());
						this.computer_name = m["CSName"].ToString();
						this.tzinfo.MinOffset = int.Parse(m["CurrentTimeZone"].ToString());
						// The offset stored just above is passed on to produce the time zone
						// display name.
						this.tzinfo.StandardName = GetRegistryValue(this.tzinfo.MinOffset);
						break;
					}
				}
			}
			finally
			{
				if (mc != null)
					mc.Dispose();
			}
			mc = new System.Management.ManagementClass(ms, new System.Management.ManagementPath("Win32_ComputerSystem"), null);

			try
			{
				foreach (ManagementObject m in mc.GetInstances())
				{
					using (m)
					{
						this.system_manufacturer = m["Manufacturer"].ToString();
						this.system_model = m["Model"].ToString();
						this.system_type = m["SystemType"].ToString();
						this.domain = m["Domain"].ToString();
						// GetComputerSysInfo indexes Processors up to this count, while
						// processor_list is sized from Win32_Processor below, so the two counts
						// must agree.
						this.processor_count = uint.Parse(m["NumberOfProcessors"].ToString());
						break;
					}
				}
			}
			finally
			{
				if (mc != null)
					mc.Dispose();
			}

			System.Management.ObjectQuery olq = new System.Management.ObjectQuery("SELECT Architecture, CurrentClockSpeed, Name FROM Win32_Processor");
			System.Management.ManagementObjectSearcher olo = new System.Management.ManagementObjectSearcher(ms, olq);

			try
			{
				using (var obc = olo.Get())
				{
					// One slot per Win32_Processor instance, filled in enumeration order.
					this.processor_list = new Processor[obc.Count];
					int i = 0;
					using (var fo = obc.GetEnumerator())
					{
						while (fo.MoveNext())
						{
							using (var _o = (ManagementObject)fo.Current)
							{
								// Name is trimmed of surrounding whitespace; CurrentClockSpeed is
								// in MHz.
								this.processor_list[i].Name = _o["Name"].ToString().Trim();
								this.processor_list[i].Architecture = _o["Architecture"].ToString();
								this.processor_list[i].Speed = uint.Parse(_o["CurrentClockSpeed"].ToString());
								i++;
							}
						}
					}
				}
			}
			finally
			{
				if (olo != null)
					olo.Dispose();
			}
		}

		/// <summary>
		/// Queries only IP-enabled adapter configurations. The nested try/finally blocks dispose,
		/// from inner to outer, each object, the enumerator, the collection and the searcher.
		/// </summary>
		private void GetNetworkAdapters(System.Management.ManagementScope ms)
		{
			int k;

			System.Management.ObjectQuery oq = new System.Management.ObjectQuery("SELECT IPAddress, IPSubnet, DefaultIPGateway, DHCPEnabled, Description, DNSHostName, DatabasePath, MACAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled=True");
			System.Management.ManagementObjectSearcher mos = new System.Management.ManagementObjectSearcher(ms, oq);

			try
			{
				System.Management.ManagementObjectCollection moc = mos.Get();

				try
				{
					this.network_adapter_list = new NetworkAdapter[moc.Count];
					int i = 0;

					System.Management.ManagementObjectCollection.ManagementObjectEnumerator _l = moc.GetEnumerator();
					try
					{
						while (_l.MoveNext())
						{
							System.Management.ManagementObject m = (System.Management.ManagementObject)_l.Current;

							try
							{
								this.network_adapter_list[i].Name = m["Description"].ToString();
								this.network_adapter_list[i].DHCPEnabled = bool.Parse(m["DHCPEnabled"].ToString());
								this.network_adapter_list[i].DatabasePath = m["DatabasePath"].ToString();

								// An adapter without IPAddress keeps a null NetworkAddress array.
								if (null != m["IPAddress"])
								{
									this.network_adapter_list[i].NetworkAddress = new IPAddresses[((string[])m["IPAddress"]).Length];
									k = 0;

									while (k < ((string[])m["IPAddress"]).Length)
									{
										// Addresses and subnets are paired by index, so
										// IPAddress[k] goes with IPSubnet[k]; an empty entry
										// becomes IPAddress.None.
										string sz_un = ((string[])m.Properties["IPAddress"].Value)[k];
										string sb_net;

										if (string.IsNullOrEmpty(sz_un))
											this.network_adapter_list[i].NetworkAddress[k].Address = IPAddress.None;
										else
											this.network_adapter_list[i].NetworkAddress[k].Address = System.Net.IPAddress.Parse(sz_un);

										sb_net = ((string[])m.Properties["IPSubnet"].Value)[k];
										if (string.IsNullOrEmpty(sb_net))
											this.network_adapter_list[i].NetworkAddress[k].Subnet = IPAddress.None;
										else
											this.network_adapter_list[i].NetworkAddress[k].Subnet = System.Net.IPAddress.Parse(sb_net);
										++k;
									}
								}
							}
							finally
							{
								m.Dispose();
								// i advances in the finally, after m is disposed, so each adapter
								// gets its own slot.
								i = i + 1;
							}
						}
					}
					finally
					{
						if (_l != null)
							_l.Dispose();
					}
				}
				finally
				{
					if (moc != null)
						moc.Dispose();
				}
			}
			finally
			{
				if (mos != null)
					mos.Dispose();
			}

		}

		/// <summary>
		/// The value is printed as given with a KB suffix; no unit conversion is done.
		/// </summary>
		private static string FormatMemory(ulong bytes)
		{
			// en-US is fixed so the digit grouping is always a comma, whatever the thread culture.
			// For example, 8388608 gives "8,388,608 KB".
			NumberFormatInfo numFormat = new CultureInfo("en-US", false).NumberFormat;
			numFormat.NumberDecimalDigits = 0;
			return bytes.ToString("#,##0", numFormat) + " KB";
		}

		public static string DumpCurrentComputerSysInfo()
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				foreach (string s in GetComputerSysInfo("127.0.0.1", null, null))
				{
					sb.AppendFormat("{0}\r\n", s);
				}
				return sb.ToString();
			}
			catch (Exception e)
			{
				return "Exception caught:" + e.Message;
			}
		}


		/// <summary>
		/// Get current machine and migration connection information as a single (appropriately) text blob.
		/// </summary>
		/// <returns></returns>
		public static string GetConnectionDetails()
		{
			// Joins the entries of GetConnectionDetailss with CRLF; any exception is returned as
			// message text.
			try
			{
				StringBuilder sb = new StringBuilder();
				foreach (string s in GetConnectionDetailss())
				{
					sb.AppendFormat("{0}\r\n", s);
				}
				return sb.ToString();
			}
			catch (Exception e)
			{
				return "Exception caught:" + e.Message;
			}
		}

		/// <summary>
		/// Get current machine and migration connection information as an enumerated collection.
		/// </summary>
		/// <returns></returns>
		public static List<string> GetConnectionDetailss()
		{
			// Get strings of settings, useful for logging, etc.
			List<string> rtn = new List<string>();
			// Collects the separator and node names, added as one multi-line entry after the
			// target line.
			StringBuilder logText = new StringBuilder();

			// Append selected target version
			bool isOnline = Options.OptionGetSelectedTargetSharePoint == "Online";
			if (isOnline)
			{
				if (Options.OptionIsTargetOnPremiseAsOnline)
				{
					rtn.Add("On-Premises target is used as Online");
				}
				else if (!Options.OptionIsTargetOnPremiseAsOnline)
				{
					// The Migration API flag is only looked at when the target is Online and not
					// on-premises used as Online.
					if (Options.OptionMigrationApi_IsUsing)
					{
						rtn.Add("Target is Online (Migration API)");
					}
					else
					{
						rtn.Add("Target is Online");
					}
				}
			}
			else
			{
				// Any selection other than "Online" produces a realm line naming the selected
				// value.
				rtn.Add("  realm: " + Options.OptionGetSelectedTargetSharePoint + " (accounts.accesscontrol.windows.net)");
			}
			logText.AppendLine("....................................................................");

			// Append targets
			foreach (string s in Options.OptionSelectedNodeIDName)
			{
				logText.AppendLine(s);
			}

			rtn.Add(logText.ToString());
			return rtn;
		}



		/// <summary>
		/// Get the "target" info and log it as configured
		/// </summary>
		/// <returns></returns>
		public static void LogRemoteComputerSysInfo(string computerName, NetworkCredential credential)
		{
			// Writes the whole text, including timeout or exception text, as one log entry.
			string sRtn = DumpRemoteComputerSysInfo(computerName, credential);
			Log.WriteLine("{0}", sRtn);
		}


		/// <summary>
		/// Get the "target" info on a worker thread, giving up after a time-out
		/// </summary>
		/// <returns></returns>
		public static string DumpRemoteComputerSysInfo(string computerName, NetworkCredential credential)
		{
			try
			{
				// The same credential is passed in two argument positions to ThreadHelper.
				ThreadHelper tdThreadHelper = new ThreadHelper(new SysInfoThreadHandler(DumpRemoteComputerSysInfoThread), credential, computerName, credential);
				tdThreadHelper.Start();

				// When WaitForThread(5000) returns false, the timeout text is returned and the
				// thread's Output is not read.
				if (false == tdThreadHelper.WaitForThread(5 * 1000))
				{
					return "Error: TIMED OUT";
				}

				return tdThreadHelper.Output.ToString();
			}
			catch (Exception e)
			{
				Log.WriteLine("Exception caught for {0}: {1}", "d", computerName, e);
				return "Exception caught:" + e.Message;
			}
		}

		private static string DumpRemoteComputerSysInfoThread(string computerName, NetworkCredential credential)
		{
			try
			{
				StringBuilder logText = new StringBuilder();

				string userName = null;
				string password = null;

				if (null != credential && !string.IsNullOrEmpty(credential.UserName))
				{
					if (credential.Domain.Length > 0)
					{
						userName = credential.Domain + @"\";
					}
					userName += credential.UserName;
					password = credential.Password;
				}

				string host = computerName;
				if (String.IsNullOrEmpty(host))
					host = "127.0.0.1";

				foreach (string s in GetComputerSysInfo(host, userName, password))
				{
					logText.AppendFormat("{0}\r\n", s);
				}

				return logText.ToString();
			}
			catch (Exception e)
			{
				return string.Format("Exception caught for {0}: {1}", computerName, e.Message);
			}
		}



		/// <summary>
		/// Get system information of the given computer as a list of text lines
		/// </summary>
		/// <param name="computerName"></param>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public static List<string> GetComputerSysInfo(string computerName, string userName, string password)
		{
			// Error messages from Get are captured through StdErr into the MemoryStream.
			List<string> rtn = new List<string>();
			SystemInformation sys_info = new SystemInformation();
			System.IO.MemoryStream ms = new System.IO.MemoryStream();

			try
			{
				sys_info.StdErr = ms;

				int processorNumber = 0;
				SystemInformation.Status status = sys_info.Get(computerName, userName, password);
				// On failure the error text is added, but the lines below are still appended with
				// whatever values the fields hold.
				if (Status.Success != status)
				{
					rtn.Add("Error: Unable to get information");
					// Decoding the ASCII bytes as UTF-8 gives the same text, since ASCII is a
					// subset of UTF-8.
					rtn.Add(System.Text.Encoding.UTF8.GetString(ms.ToArray()));
				}
				rtn.Add("BIOS Version: " + sys_info.Bios);
				rtn.Add("Operating System: " + sys_info.OSName);
				rtn.Add("OS Version: " + sys_info.OSVersion.Description);
				rtn.Add("OS Manufacturer: " + sys_info.OSManufacturer);
				rtn.Add("Computer Name: " + sys_info.ComputerName);
				rtn.Add("Timezone: " + sys_info.Timezone.StandardName);
				rtn.Add("Windows Directory: " + sys_info.WindowsDirectory);
				rtn.Add("Total Physical Memory: " + FormatMemory(sys_info.TotalPhysicalMemory));
				rtn.Add("Free Physical Memory: " + FormatMemory(sys_info.FreePhysicalMemory));
				rtn.Add("Total Virtual Memory: " + FormatMemory(sys_info.TotalVirtualMemory));
				rtn.Add("Free Virtual Memory: " + FormatMemory(sys_info.FreeVirtualMemory));
				rtn.Add("Page file Size: " + FormatMemory(sys_info.PageFileSize));
				rtn.Add("System Manufacturer: " + sys_info.SystemManufacturer);
				rtn.Add("System Model: " + sys_info.SystemModel);
				rtn.Add("System Type: " + sys_info.SystemType);
				rtn.Add("Domain: " + sys_info.Domain);

				// Lists one tab-indented name for each of the NumberOfProcessors processors.
				while (processorNumber < sys_info.NumberOfProcessors)
				{
					rtn.Add("\t* " + sys_info.Processors[processorNumber].Name);
					processorNumber++;
				}
			}
			finally
			{
				if (ms != null)
					ms.Dispose();
			}
			return rtn;
		}



		public static Dictionary<string, bool> x64Cache = new Dictionary<string, bool>();


		/// <summary>
		/// Is 64bit operating system on the server
		/// 
		/// NOTE - returns false if the user cannot query the server via WMI - in other words,
		/// no pass, no fetch
		/// </summary>
		/// <param name="computerName"></param>
		/// <param name="credential"></param>
		/// <returns></returns>
		public static bool Is64BitOS(string computerName, NetworkCredential credential)
		{
			try
			{
				string key = computerName;
				if (key == null) key = "127.0.0.1";

				if (x64Cache.ContainsKey(key))
				{
					return x64Cache[key];
				}

				// The false entry is stored before the query, so a failed query stays cached as
				// false and later calls return it without querying again.
				x64Cache.Add(key, false);		// nb true/false replaces default

				// An empty username is turned into null by Get, so both the password and the
				// username are dropped there.
				string userName = String.Empty;
				string password = null;

				if (null != credential && !String.IsNullOrEmpty(credential.UserName))
				{
					if (credential.Domain.Length > 0) { userName = credential.Domain + @"\"; }
					userName += credential.UserName;
					password = credential.Password;
				}

				string host = computerName;
				if (String.IsNullOrEmpty(host)) host = "127.0.0.1";

				SystemInformation sys_info = new SystemInformation();

				// Get returns 0 on success
				if (SystemInformation.Status.Success != sys_info.Get(host, userName, password))
				{
					throw new TalnelioException("Error: Unable to get information");
				}

				// A SystemType such as "x64-based PC" contains "64" and gives true; only a true
				// result overwrites the cached false.
				if (sys_info.SystemType.ToLower().Contains("64"))
				{
					x64Cache[key] = true;
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception e)
			{
				// Any exception, including the failed Get above, is logged and answered with
				// false.
				Log.WriteLine("Exception caught checking 64 bitness for {0}: {1}", "d", computerName, e);
				return false;
			}
		}


	}

}
