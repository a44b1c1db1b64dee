using System;
using System.IO;

namespace Talnelio.O365ActiveDirectory.WindowServiceHost
{
    /// <summary>
    /// Folders of the service under the machine-wide application data folder.
    /// </summary>
    public static class PathConstants
    {
        public static string GetO356FolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talnelio", "O365");
        }

        public static string GetO365LogPath()
        {
            return Path.Combine(GetO356FolderPath(), "Logs", "O365ADService.log");
        }
    }
}
