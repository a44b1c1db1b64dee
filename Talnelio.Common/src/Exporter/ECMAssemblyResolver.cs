/*
 * Supplies the exporter's assembly when the runtime asks for it by name. The handler filters on
 * the name and then searches three places in turn: a folder read from the local machine registry,
 * a fixed default path with %PROGRAMFILES% expanded, and an etc folder relative to the running
 * program. It loads the first file found. Registry failures are swallowed so the search falls
 * through, and the load throws if no candidate exists.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Talnelio.Common.Exporter
{
	public class ECMAssemblyResolver
	{
		public static System.Reflection.Assembly ERoom_AssemblyResolve(object sender, System.ResolveEventArgs args)
		{
			// Any other name returns null, which a ResolveEventArgs handler uses to leave the name
			// unresolved.
			if (args.Name.StartsWith("TalnelioERoomXMLExporter"))
			{
				return LoadAssemblyFromRegistryWhenNeeded(sender, args);
			}
			return null;
		}
		private static Assembly LoadAssemblyFromRegistryWhenNeeded(object sender, ResolveEventArgs args)
		{
			const string rootRegistrySubkey = @"SOFTWARE\Talnelio\ERoomXMLExporter\Apps";
			const string rootAppDirRegistrySubkey = @"SOFTWARE\Talnelio\ERoomXMLExporter\Apps\{0}";
			const string assembleyFileName = "Talnelio.ERoomXMLExporter.MigrationWithGUI.exe";
			const string defaultAssemblyFilePath = "DEFAULT_ASSEMBLY_FILE_PATH";
			Log.WriteLine(rootRegistrySubkey, "Talnelio E-Room XML Exporter installation folder was found in registry at '{0}'.");
			bool isFounded = false;
			string assemblyFilePath = string.Empty;
			try
			{
				var companyName = "Talnelio";
				// A missing key makes OpenSubKey return null, and a missing "path" value makes
				// GetValue return null, so the next call throws. The empty catch turns that, or
				// any other failure here, into a fall-through to the default path.
				var reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE")
					.OpenSubKey(companyName)
					.OpenSubKey(@"ERoomXMLExporter")
					.OpenSubKey(@"Apps");
				string apppPath = reg.GetValue("path").ToString();
				if (System.IO.Directory.Exists(apppPath))
				{
					apppPath = System.IO.Path.Combine(apppPath, assembleyFileName);
					if (System.IO.File.Exists(apppPath))
					{
						isFounded = true;
						assemblyFilePath = apppPath;
						Log.WriteLine(rootRegistrySubkey, "Talnelio E-Room XML Exporter assembly was found at '{0}'.", apppPath);
					}
				}
			}
			catch
			{

			}
			if (!isFounded)
			{
				Log.WriteLine(rootRegistrySubkey, "Talnelio E-Room XML Exporter assembly wasn't found in the environment path. Trying to find default Talnelio E-Room XML Exporter installation path.");
				// Any %PROGRAMFILES% token in the constant becomes the Program Files folder path
				// before the existence check.
				assemblyFilePath = defaultAssemblyFilePath;
				var programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				assemblyFilePath = assemblyFilePath.Replace(@"%PROGRAMFILES%", programFilesPath);
				if (string.IsNullOrEmpty(assemblyFilePath) || !System.IO.File.Exists(assemblyFilePath))
				{
					// The trailing backslash in the relative part makes GetDirectoryName drop only
					// the empty last segment, so the exporter folder itself is kept before the
					// file name is appended.
					Log.WriteLine(rootRegistrySubkey, "Couldn't find Talnelio E-Room XML Exporter assembly at the default path. Loading assembly from current folder.");
					// Resolves ..\etc\Talnelio.ERoomXMLExporter relative to the exe path, then
					// appends the file name.
					assemblyFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), @"..\etc\Talnelio.ERoomXMLExporter\")), assembleyFileName);
					if (System.IO.File.Exists(assemblyFilePath))
					{
						Log.WriteLine(rootRegistrySubkey, "Couldn't find Talnelio E-Room XML Exporter assembly at '{0}'.", assemblyFilePath);
					}
				}
			}

			// at the last moment, we check this path again.
			if (System.IO.File.Exists(assemblyFilePath))
			{
				// LoadFile loads exactly this file, and the assembly is returned as the resolution
				// result.
				Assembly assembly = Assembly.LoadFile(assemblyFilePath);
				Log.WriteLine(rootAppDirRegistrySubkey, "Talnelio E-Room XML Exporter assembly has been loaded. Assembly location = " + assembly.FullName);
				return assembly;
			}
			// This is reached when none of the candidates exists, so the failure surfaces from the
			// resolve event instead of as a null result.
			throw TalnelioException.CreateAndLog(rootRegistrySubkey, null, "Couldn't load Talnelio E-Room XML Exporter's assembly file.");
		}
	}
}
