using System.Runtime.InteropServices;

namespace Talnelio.Common
{
    /// <summary>
    /// The user32 calls the popup blocker uses to find and close windows.
    /// </summary>
    internal static class ComAllowWindow
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(int hWnd);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(int hWnd, uint msg, int wParam, int lParam);
    }
}
