// The obfuscator's hidden-string helpers (df.bxy, GooglCC.ii.bxy, Res.GetString and df's
// parameterless members) that the code calls. The hidden strings are not decoded here: a call
// with a number returns that number as text, a parameterless member returns an empty text.
internal static class df
{
    internal static string bxy(int n)
    {
        return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    internal static string ٳٰۮآ() { return string.Empty; }
    internal static string ٳٰۮت() { return string.Empty; }
    internal static string ٳٰۮخ() { return string.Empty; }
    internal static string ٳٰۮذ() { return string.Empty; }
    internal static string ٳٰۮگ() { return string.Empty; }
    internal static string ٳٰ۰ӯ() { return string.Empty; }
    internal static string ٳٰ۰ۮ() { return string.Empty; }
    internal static string ٳٰ۰ܮ() { return string.Empty; }
    internal static string ٳٰ۰ܯ() { return string.Empty; }
    internal static string ٳٰ۰ݯ() { return string.Empty; }
    internal static string ٳٰ۰ޯ() { return string.Empty; }
    internal static string ٳٰ۰߯() { return string.Empty; }
    internal static string ٳٰ۰߰() { return string.Empty; }
    internal static string ٳٰ۰߱() { return string.Empty; }
    internal static string ٳٰ݄߳() { return string.Empty; }
    internal static string ٳٰ߱ڬ() { return string.Empty; }
    internal static string ٳٰ߳۹() { return string.Empty; }
    internal static string ٳٰ߳ܩ() { return string.Empty; }
    internal static string ٳٰ߳ܬ() { return string.Empty; }
    internal static string ٳٰ߳ܭ() { return string.Empty; }
    internal static string ٳٰ߳ܮ() { return string.Empty; }
    internal static string ٳٰ߳߀() { return string.Empty; }
    internal static string ٳٰߴ۬() { return string.Empty; }
    internal static string ٳٰߴ߬() { return string.Empty; }
    internal static string ٳٰߴ߲() { return string.Empty; }
}

namespace Talnelio.Common
{
    internal static class Res
    {
        internal static string GetString(int n)
        {
            return global::df.bxy(n);
        }
    }
}

namespace dotfuscator
{
    internal static class df
    {
        internal static string bxy(int n)
        {
            return global::df.bxy(n);
        }
    }
}

namespace GooglCC
{
    internal static class ii
    {
        internal static string bxy(int n)
        {
            return global::df.bxy(n);
        }
    }
}
