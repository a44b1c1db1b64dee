// The obfuscator's hidden-string helper (d.nr) that the code calls. The hidden strings are not
// decoded here: a call with a number returns that number as text.
internal static class d
{
    internal static string nr(int n)
    {
        return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
