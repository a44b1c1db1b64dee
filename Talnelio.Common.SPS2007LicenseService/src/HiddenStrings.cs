// The obfuscator's hidden-string helper (StringResources.ca) that the service calls. The hidden
// strings are not decoded here: each call returns the number it was given, as text.
internal static class StringResources
{
    internal static string ca(int n)
    {
        return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
