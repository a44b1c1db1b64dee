/*
 * Little-endian counterpart of Utf32BigEndianDecoder, with the same range and surrogate checks but
 * the code point assembled from the group's bytes in reverse order.
 */
using System;

internal class Utf32LittleEndianDecoder : Utf32Decoder
{
	internal override int DecodeChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
	{
		byteCount += byteIndex;
		int i = byteIndex;
		int j = charIndex;
		while (i + 3 < byteCount)
		{
			// Bytes 00 F6 01 00 read as 0x1F600; values above 0x10FFFF or in the surrogate range
			// D800 to DFFF throw.
			uint codePoint = (uint)((int)bytes[i + 3] << 24 | (int)bytes[i + 2] << 16 | (int)bytes[i + 1] << 8 | bytes[i]);
			if (codePoint > 1114111)
			{
				throw new Exception(df.bxy(25885) + codePoint.ToString(df.bxy(26777)) + df.bxy(25864));
			}
			if (codePoint > 65535)
			{
				chars[j] = (char)(((codePoint - 65536) >> 10) + 55296);
				j++;
				chars[j] = (char)(((codePoint - 65536) & 1023) + 56320);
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
