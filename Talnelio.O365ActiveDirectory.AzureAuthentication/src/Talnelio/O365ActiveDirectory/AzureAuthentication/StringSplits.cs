/*
 * Shared separator arrays for String.Split, TrimEnd and similar calls, so each call reuses one
 * static array instead of allocating a new one. Char arrays hold single-character separators.
 * String arrays hold multi-character tokens, which String.Split only treats as one unit through
 * its string[] overload.
 */
namespace Talnelio.O365ActiveDirectory.AzureAuthentication
{
    /// <summary>
    /// A class for all Dictionary and Regex splitter in application
    /// </summary>
    public static class StringSplits
    {
        /// <summary>
        /// The NUL character; Utils.DecryptString trims it from the end of decrypted text, where
        /// the unused tail of its read buffer stays zero.
        /// </summary>
        public static readonly char[] ZeroChar = new char[] { (char)0 };
        public static readonly char[] Colon = new char[] { ':' };
        public static readonly char[] SemiColon = new char[] { ';' };
        public static readonly char[] Period = new char[] { '.' };
        public static readonly char[] PeriodAndSpace = new char[] { '.', ' ' };
        public static readonly char[] Comma = new char[] { ',' };
        public static readonly char[] Space = new char[] { ' ' };
        public static readonly char[] Slash = new char[] { '/' };
        public static readonly char[] BackSlash = new char[] { '\\' };
        public static readonly char[] Slashes = new char[] { '/', '\\' };
        /// <summary>
        /// Splitting on either character breaks both backslash-separated and at-sign-separated
        /// names, so "a\b" and "b@c" each give two parts.
        /// </summary>
        public static readonly char[] UsernameParts = new char[] { '\\', '@' };
        public static readonly char[] Wildcards = new char[] { '*', '?' };
        public static readonly char[] NewLine = new char[] { '\n' };
        public static readonly char[] NewLineSpace = new char[] { '\n', ' ' };
        public static readonly char[] CarrierReturn = new char[] { '\r' };
        public static readonly char[] NewLineCarrierReturn = new char[] { '\n' , '\r' };
        public static readonly char[] NewLineCarrierReturnSpace = new char[] { '\n', '\r' , ' ' };
        public static readonly char[] Hash = new char[] { '#' };
        public static readonly char[] Pipe = new char[] { '|' };
        public static readonly char[] Tilda = new char[] { '~' };
        public static readonly char[] Underscore = new char[] { '_' };
        public static readonly char[] At = new char[] { '@' };
        public static readonly char[] Digits = new char[] { '0','1','2','3','4','5','6','7','8','9' };
        public static readonly char[] BracketsCurly = new char[] { '{', '}' };
        public static readonly char[] Parentheses = new char[] { '(', ')' };
        public static readonly char[] BracketsAngle = new char[] { '<', '>' };        
        public static readonly char[] ZuluTime = new char[] { 'z', 'Z' };        

        /// <summary>
        /// Passed with StringSplitOptions to String.Split, which matches the whole "##" rather than
        /// each '#' alone.
        /// </summary>
        public static readonly string[] DoubleHash = new string[] { "##" };
        public static readonly string[] LookupSplitter = new string[] { "#trzlookup#" };
        public static readonly string[] LookupDeployerSplitter = new string[] { "#trzlookupdeployer#" };
        /// <summary>
        /// Splits on either token. Neither token is a prefix of the other, since they differ right
        /// after "lookup" ('#' against 'd'), so a match on one never cuts the other short.
        /// </summary>
        public static readonly string[] LookupSplitters = new string[] { "#trzlookup#", "#trzlookupdeployer#" };

    }
}
