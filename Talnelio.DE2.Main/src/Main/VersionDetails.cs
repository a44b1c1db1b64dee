using System.IO;
using System.Reflection;
using System;
using Talnelio.DE2.Main.Db;

namespace Talnelio.DE2.Main
{
    /// <summary>
    /// Contains details of the DE version.
    /// </summary>
	public class VersionDetails
    {
        /// <summary>
        /// Gets a version number based on the latest write time of the dlls in the application folder.
        /// </summary>
		public static string Version
		{
			get
			{
                DateTime latest = DateTime.MinValue;
                try
                {
                    // The newest write time of the application's DLLs, except those whose name
                    // contains "common.runtime", makes up the build part of the version.
                    foreach (var file in new FileInfo(typeof(VersionDetails).Assembly.Location).Directory.EnumerateFiles())
                    {
                        if (file.Name.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (file.Name.IndexOf("common.runtime", StringComparison.InvariantCultureIgnoreCase) == -1 &&
                                file.LastWriteTime > latest)
                            {
                                latest = file.LastWriteTime;
                            }
                        }
                    }
                }
                catch
                {
                    // If the folder cannot be read, a fixed time is used so the version string is
                    // still produced.
                    latest = new DateTime(2000, 12, 31, 23, 0, 0);
                }
				// Format is month, day and hour, e.g. a DLL written 5 March at 14:00 gives
				// "2.8.030514".
				return "2.8." + latest.ToString("MMddHH");
			}
		}

        /// <summary>
        /// Updates the version details in the given project database.
        /// </summary>
		public static void UpdateProjectVersion(string filename)
		{
            // The convertor is disposed right after the version is written, so the database file
            // is not held open.
            using (InfoStoreDbConvertor convertor = new InfoStoreDbConvertor(filename))
            {
                convertor.WriteDbVersion();
            }
		}
	}
}
