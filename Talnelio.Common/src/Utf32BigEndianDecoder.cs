/*
 * Decodes big-endian UTF-32 for Utf32Decoder: each whole 4-byte group becomes one char or a
 * surrogate pair, and a trailing partial group is left for the base class to carry.
 */
using System;

internal class Utf32BigEndianDecoder : Utf32Decoder
{
	internal override int DecodeChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
	{
		byteCount += byteIndex;
		int i = byteIndex;
		int j = charIndex;
		while (i + 3 < byteCount)
		{
			uint codePoint = (uint)((int)bytes[i] << 24 | (int)bytes[i + 1] << 16 | (int)bytes[i + 2] << 8 | bytes[i + 3]);
			if (codePoint > 1114111)
			{
				throw new Exception(df.bxy(25885) + codePoint.ToString(df.bxy(26777)) + df.bxy(25864));
			}
			if (codePoint > 65535)
			{
				// Example: bytes 00 01 F6 00 give 0x1F600, and minus 0x10000 that is 0xF600, so
				// the high surrogate is 0xD83D and the low one 0xDE00.
				codePoint -= 65536;
				chars[j] = (char)(55296 + (codePoint >> 10));
				j++;
				chars[j] = (char)(56320 + (codePoint & 1023));
			}
			else
			{
				if (codePoint >= 55296 && codePoint <= 57343)
				{
					throw new Exception(df.bxy(25885) + codePoint.ToString(df.bxy(26777)) + df.bxy(25864));
				}
				chars[j] = (char)codePoint;
			}
			j++;
			i += 4;
		}
		return j - charIndex;
	}
}
