// The obfuscator's hidden-string helpers (bi.arm, Arm.Lbl, Fonts.GetLanguageText, u.uf) that the
// code calls, written like 018's df.bxy. The hidden strings are not decoded here: each call returns
// the number it was given, as text.
internal static class bi
{
    internal static string arm(int n)
    {
        return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

internal static class Arm
{
    internal static string Lbl(long n)
    {
        return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

internal static class Fonts
{
    internal static string GetLanguageText(int n)
    {
        return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

internal static class u
{
    internal static string uf(int n)
    {
        return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
