/*
 * Base UTF-32 decoder that carries an incomplete 4-byte group between GetChars calls in
 * pendingBytes, while subclasses supply the byte-order-specific DecodeChars.
 */
using System.Text;

internal abstract class Utf32Decoder : Decoder
{
	internal int pendingCount;

	internal byte[] pendingBytes = new byte[4];

	/// <summary>
	/// Counts whole groups including pending bytes, so 3 pending and 5 new bytes give 2.
	/// </summary>
	public override int GetCharCount(byte[] bytes, int index, int count)
	{
		return (count + pendingCount) / 4;
	}

	public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
	{
		int charsDecoded;
		// Tops up the pending group from the input and, if it is still short, stores the new count
		// and returns 0. Example: 2 pending plus 7 input bytes uses 2 to finish one group, decodes
		// one more group and keeps 1 byte pending.
		if (pendingCount > 0)
		{
			for (charsDecoded = pendingCount; charsDecoded < 4 && byteCount > 0; charsDecoded++)
			{
				pendingBytes[charsDecoded] = bytes[byteIndex];
				byteIndex++;
				byteCount--;
			}
			if (charsDecoded < 4)
			{
				pendingCount = charsDecoded;
				return 0;
			}
			charsDecoded = DecodeChars(pendingBytes, 0, 4, chars, charIndex);
			charIndex += charsDecoded;
		}
		else
		{
			charsDecoded = 0;
		}
		charsDecoded += DecodeChars(bytes, byteIndex, byteCount, chars, charIndex);
		int leftover = byteCount % 4;
		byteCount += byteIndex;
		byteIndex = byteCount - leftover;
		pendingCount = 0;
		if (byteIndex < 0)
		{
			return charsDecoded;
		}
		while (byteIndex < byteCount)
		{
			pendingBytes[pendingCount] = bytes[byteIndex];
			pendingCount++;
			byteIndex++;
		}
		return charsDecoded;
	}

	internal abstract int DecodeChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex);

	internal static char ToSurrogateChar(uint codePoint)
	{
		byte b = (byte)(0xD7C0u + (codePoint >> 10));
		return (char)(((byte)(0xDC00u | (codePoint & 0x3FFu)) << 8) | b);
	}
}
