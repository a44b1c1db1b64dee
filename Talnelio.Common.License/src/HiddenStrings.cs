// The obfuscator's hidden-string helper (a.ci) that LicenseRes calls. The hidden strings are not
// decoded here: each call returns the number it was given, as text.
internal static class a
{
    internal static string ci(int n)
    {
        return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
