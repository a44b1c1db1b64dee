/*
 * Holds one registered browser's display name, executable path, icon path and file version.
 */
namespace Talnelio.DE2.Models
{
    internal class Browser
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public string IconPath { get; set; }

        public string Version { get; set; }
    }
}
