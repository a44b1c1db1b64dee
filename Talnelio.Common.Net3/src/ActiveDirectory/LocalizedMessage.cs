namespace Talnelio.Common.ActiveDirectory
{
    /// <summary>
    /// The numbered message texts the directory reader calls, a hidden-string helper like 018's df.bxy.
    /// The texts are not decoded here: each call returns the number it was given, as text.
    /// </summary>
    internal static class LocalizedMessage
    {
        internal static string GetLocalizedMessage(int n)
        {
            return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
