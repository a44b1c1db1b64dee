using System.Diagnostics;

namespace Talnelio.Common.SPS2007Handler.ServiceTools
{
    /// <summary>
    /// Service registration helpers used by the installer.
    /// </summary>
    internal static class ServiceInstaller
    {
        /// <summary>
        /// Removes the registration of the named Windows service with the service control manager.
        /// </summary>
        internal static void Uninstall(string serviceName)
        {
            using (Process process = Process.Start(new ProcessStartInfo("sc.exe", "delete \"" + serviceName + "\"") { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
            }
        }
    }
}
