// The obfuscator's hidden-string helper (StringDecoder.Decode) that the console calls. The hidden
// strings are not decoded here: each call returns the number it was given, as text.
internal static class StringDecoder
{
    internal static string Decode(int n)
    {
        return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
