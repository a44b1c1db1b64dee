using System;
using System.Text.RegularExpressions;
using System.Text;
using Talnelio.Common.Interop.WinApi;

namespace Talnelio.Common
{
	public static class TextUtils
	{
		/// <summary>
		/// Gets a shortened version of a url with the elipsis (...) to incidate incompleteness
		/// </summary>
		/// <param name="url">Url to evaluate</param>
		/// <param name="maxLength">Maximum length of the shortened version</param>
		/// <returns>Shortened version of the url</returns>
		public static string GetShortUrl(string url, int maxLength)
		{
			StringBuilder destPath;
			string ret;
			try
			{
				Uri u = new Uri(url);
				destPath = new StringBuilder(maxLength+1);
				// Buffer and length get one extra char for the terminating null; only the path is
				// compacted, and the host is put back in front.
				ShlwApiDll.PathCompactPathEx(destPath, u.LocalPath, maxLength+1, 0);
				ret = u.Authority + destPath.ToString();
			}
			catch (Exception)
			{
				// Inputs that are not absolute URIs are just cut to maxLength with no ellipsis; a
				// null url throws here.
				if (url.Length > maxLength)
					ret = url.Substring(0, maxLength);
				else
					ret = url;
			}
			return ret;
		}

		/// <summary>
		/// Strips html tags from a text block by matching the elements then replacing them with
		/// String.Empty
		/// </summary>
		/// <param name="html">string containing html</param>
		/// <returns>string without html tags</returns>
		public static string StripHtmlTags(string html)
		{
			// The lazy match ends each tag at the first '>', and (.|\n) lets a tag span line
			// breaks.
			return Regex.Replace(html, @"<(.|\n)*?>", string.Empty, RegexOptions.Multiline);
		}

		public static string EscapeCurlyBraces(string text)
		{
			// Doubling braces makes text safe to use as a String.Format format string.
			if (text.Contains("{") || text.Contains("}"))
				return text.Replace("{", "{{").Replace("}", "}}");
			return text;
		}
	}
}
