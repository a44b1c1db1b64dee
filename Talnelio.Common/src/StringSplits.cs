/*
 * Shared separator arrays for String.Split, IndexOfAny, Trim and similar calls, built once when
 * the class is first used so that callers do not allocate a new array on each call. Callers must
 * not write into them: readonly fixes only the field reference, and every caller shares the same
 * array.
 */
using System;

namespace Talnelio.Common
{
    public static class StringSplits
    {
        public static readonly char[] ZeroChar = { '\0' };
        public static readonly char[] Colon = { ':' };
        public static readonly char[] SemiColon = { ';' };
        public static readonly char[] Period = { '.' };
        /// <summary>
        /// Splitting on either character with default options leaves empty entries between adjacent
        /// separators, so "a. b" gives "a", "", "b".
        /// </summary>
        public static readonly char[] PeriodAndSpace = { '.', ' ' };
        public static readonly char[] Comma = { ',' };
        public static readonly char[] Space = { ' ' };
        public static readonly char[] Slash = { '/' };
        public static readonly char[] BackSlash = { '\\' };
        public static readonly char[] Slashes = { '/', '\\' };
        /// <summary>
        /// Splits on either character, so "x\y" and "x@y" both give "x" and "y".
        /// </summary>
        public static readonly char[] UsernameParts = { '\\', '@' };
        public static readonly char[] Wildcards = { '*', '?' };
        public static readonly char[] NewLine = { '\n' };
        public static readonly char[] NewLineSpace = { '\n', ' ' };
        public static readonly char[] CarrierReturn = { '\r' };
        public static readonly char[] NewLineCarrierReturn = { '\n', '\r' };
        public static readonly char[] NewLineCarrierReturnSpace = { '\n', '\r', ' ' };
        public static readonly char[] Hash = { '#' };
        public static readonly char[] Pipe = { '|' };
        public static readonly char[] Tilda = { '~' };
        public static readonly char[] Underscore = { '_' };
        public static readonly char[] At = { '@' };
        /// <summary>
        /// Only ASCII digits, so "abc12".IndexOfAny(Digits) returns 3.
        /// </summary>
        public static readonly char[] Digits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        public static readonly char[] BracketsCurly = { '{', '}' };
        public static readonly char[] Parentheses = { '(', ')' };
        public static readonly char[] BracketsAngle = { '<', '>' };
        public static readonly char[] ZuluTime = { 'z', 'Z' };
        /// <summary>
        /// The string arrays below suit String.Split(String[], StringSplitOptions), which matches
        /// each separator as a whole token, so "1;#a" split on LookupSplitter gives "1" and "a".
        /// </summary>
        public static readonly String[] DoubleHash = { "##" };
        public static readonly String[] LookupSplitter = { ";#" };
        public static readonly String[] LookupDeployerSplitter = { "#;" };
        public static readonly String[] LookupSplitters = { ";#", "#;" };
    }
}
