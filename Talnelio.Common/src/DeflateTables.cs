/*
 * Builds the fixed Deflate code tables and the length and distance base tables, and provides
 * Huffman helpers for both directions. Frequencies become code lengths through BuildCodeLengths
 * and HuffmanCodeBuilder's package-merge. Lengths become canonical codes through CreateCodeEntries
 * and AssignCanonicalCodes. Codes become a bit-by-bit decoding tree through BuildTree. Length
 * lists are shortened with repeat symbols by RunLengthEncode. The static constructor fills every
 * table and builds Trees from the fixed codes before any static member is used.
 */
using System;

/// <summary>
/// Fixed tables and Huffman code helpers used for Deflate compression.
/// </summary>
internal sealed class DeflateTables
{
	#region Tables
	/// <summary>
	/// Fixed codes for the literal/length alphabet (0..287)
	/// </summary>
	internal static CodeLength[] LiteralLengthCodes;

	/// <summary>
	/// Fixed codes for the distance alphabet (0..31)
	/// </summary>
	internal static CodeLength[] DistanceCodes;

	/// <summary>
	/// Decoding trees built from the fixed codes
	/// </summary>
	internal static HuffmanTrees Trees;

	/// <summary>
	/// Order of the bit length code lengths
	/// </summary>
	internal static readonly int[] CodeLengthOrder;

	/// <summary>
	/// Copy lengths for literal codes 257..285
	/// </summary>
	internal static readonly int[] LengthBase;

	/// <summary>
	/// Extra bits for literal codes 257..285
	/// </summary>
	internal static readonly int[] LengthExtraBits;

	/// <summary>
	/// Copy offsets for distance codes 0..29
	/// </summary>
	internal static readonly int[] DistanceBase;

	/// <summary>
	/// Extra bits for distance codes
	/// </summary>
	internal static readonly int[] DistanceExtraBits;
	#endregion

	static DeflateTables()
	{
		CodeLengthOrder = new int[] {
			16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15
		};

		LengthBase = new int[] {
			3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
			35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
		};

		// Indices 0..7 and 28 (length 258) stay zero; from index 8 the count rises by one every
		// four entries, so 8..11 get 1 and 24..27 get 5.
		LengthExtraBits = new int[29];
		int extraBits = 0;
		for (int i = 8; i < 28; i++)
		{
			if (i % 4 == 0)
				extraBits++;
			LengthExtraBits[i] = extraBits;
		}

		DistanceBase = new int[] {
			1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
			257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145,
			8193, 12289, 16385, 24577
		};

		// Indices 0..3 stay zero; from index 4 the count rises every two entries, so 4 and 5 get 1
		// and 28 and 29 get 13.
		DistanceExtraBits = new int[30];
		extraBits = 0;
		for (int i = 4; i < 30; i++)
		{
			if (i % 2 == 0)
				extraBits++;
			DistanceExtraBits[i] = extraBits;
		}

		LiteralLengthCodes = new CodeLength[288];
		DistanceCodes = new CodeLength[32];

		// Codes are values read from their most significant bit: 0..143 take 8-bit codes from 48
		// up, 144..255 take 9-bit codes from 400 up, 256..279 take 7-bit codes from 0 up, and
		// 280..287 take 8-bit codes from 192 up.
		for (int i = 0; i <= 143; i++)
		{
			LiteralLengthCodes[i].Code = 48 + i;
			LiteralLengthCodes[i].Length = 8;
		}
		for (int i = 144; i <= 255; i++)
		{
			LiteralLengthCodes[i].Code = 400 + i - 144;
			LiteralLengthCodes[i].Length = 9;
		}
		for (int i = 256; i <= 279; i++)
		{
			LiteralLengthCodes[i].Code = i - 256;
			LiteralLengthCodes[i].Length = 7;
		}
		for (int i = 280; i <= 287; i++)
		{
			LiteralLengthCodes[i].Code = 192 + i - 280;
			LiteralLengthCodes[i].Length = 8;
		}

		for (int i = 0; i <= 31; i++)
		{
			DistanceCodes[i].Code = i;
			DistanceCodes[i].Length = 5;
		}

		// Runs last because it reads both code arrays filled above.
		Trees = BuildTrees(LiteralLengthCodes, DistanceCodes);
	}

	/// <summary>
	/// Sum of the products of the two arrays
	/// </summary>
	internal static int ComputeWeightedCost(int[] frequencies, int[] lengths)
	{
		int total = 0;
		// lengths must be at least as long as frequencies; symbols with frequency 0 add nothing.
		for (int i = 0; i < frequencies.Length; i++)
			total += frequencies[i] * lengths[i];
		return total;
	}

	/// <summary>
	/// Number of bits needed to encode the frequencies with the fixed codes
	/// </summary>
	internal static int ComputeEncodedLength(int[] literalFrequencies, int[] distanceFrequencies)
	{
		int total = 0;
		for (int i = 0; i < literalFrequencies.Length; i++)
			total += literalFrequencies[i] * LiteralLengthCodes[i].Length;
		for (int i = 0; i < distanceFrequencies.Length; i++)
			total += distanceFrequencies[i] * DistanceCodes[i].Length;
		return total;
	}

	/// <summary>
	/// Creates canonical codes for the given code lengths
	/// </summary>
	internal static CodeLength[] CreateCodeEntries(int[] lengths)
	{
		CodeLength[] codes = new CodeLength[lengths.Length];
		for (int i = 0; i < lengths.Length; i++)
			codes[i].Length = lengths[i];
		AssignCanonicalCodes(codes);
		return codes;
	}

	/// <summary>
	/// Assigns canonical code values from the code lengths
	/// </summary>
	internal static void AssignCanonicalCodes(CodeLength[] codes)
	{
		// codes needs at least one entry; maxLength is the longest length present and sizes both
		// count arrays.
		int maxLength = codes[0].Length;
		for (int i = 1; i < codes.Length; i++)
		{
			if (maxLength < codes[i].Length)
				maxLength = codes[i].Length;
		}

		int[] lengthCounts = new int[maxLength + 1];
		for (int i = 0; i < codes.Length; i++)
			lengthCounts[codes[i].Length]++;

		int[] nextCode = new int[maxLength + 1];
		int code = 0;
		// Zero-length entries were counted at index 0 and are cleared here so they take no code
		// space.
		lengthCounts[0] = 0;
		for (int bits = 1; bits <= maxLength; bits++)
		{
			// This parses as (code + count) << 1, so each length's first code follows the shorter
			// lengths' codes. For lengths {2,1,3,3}, nextCode becomes 0, 2 and 6, giving codes 10,
			// 0, 110 and 111.
			code = code + lengthCounts[bits - 1] << 1;
			nextCode[bits] = code;
		}

		for (int i = 0; i < codes.Length; i++)
		{
			int length = codes[i].Length;
			// Equal-length symbols get consecutive codes in symbol order; zero-length symbols keep
			// Code 0.
			if (length != 0)
			{
				codes[i].Code = nextCode[length];
				nextCode[length]++;
			}
		}
	}

	internal static HuffmanTrees BuildTrees(CodeLength[] literalCodes, CodeLength[] distanceCodes)
	{
		return new HuffmanTrees() { LiteralTree = BuildTree(literalCodes), DistanceTree = BuildTree(distanceCodes) };
	}

	/// <summary>
	/// Builds a decoding tree from the codes with a length above zero
	/// </summary>
	internal static HuffmanNode BuildTree(CodeLength[] codes)
	{
		SymbolEntry[] entries = new SymbolEntry[codes.Length];
		int count = 0;
		// Only nonzero lengths enter the tree, so each entry keeps the symbol's original index.
		for (int i = 0; i < codes.Length; i++)
		{
			if (codes[i].Length > 0)
			{
				SymbolEntry entry = default(SymbolEntry);
				entry.Symbol = (ushort)i;
				entry.Code = codes[i];
				entries[count++] = entry;
			}
		}
		return BuildSubtree(entries, count, 0, 0);
	}

	/// <summary>
	/// Handles the entries whose top depth bits equal prefix. It makes a leaf when an entry is
	/// exactly that prefix; otherwise it splits the rest by their next bit into Zero and One
	/// children. With no entries, it returns a non-leaf node with no children.
	/// </summary>
	private static HuffmanNode BuildSubtree(SymbolEntry[] entries, int count, int prefix, int depth)
	{
		SymbolEntry[] zeroEntries = new SymbolEntry[count];
		SymbolEntry[] oneEntries = new SymbolEntry[count];
		HuffmanNode node = new HuffmanNode();
		node.IsLeaf = false;
		int oneCount = 0, zeroCount = 0;

		for (int i = 0; i < count; i++)
		{
			SymbolEntry entry = entries[i];
			if (entry.Code.Length == depth && entry.Code.Code == prefix)
			{
				node.IsLeaf = true;
				node.Symbol = entry.Symbol;
				continue;
			}

			// This parses as (Code >> (Length - depth - 1)) & 1, which picks the bit just below
			// the current prefix, counted from the code's top bit.
			if ((entry.Code.Code >> entry.Code.Length - depth - 1 & 1) != 0)
				oneEntries[oneCount++] = entry;
			else
				zeroEntries[zeroCount++] = entry;
		}

		// Once a leaf matches, the other entries in this call are dropped.
		if (node.IsLeaf)
			return node;

		if (zeroCount > 0)
			node.Zero = BuildSubtree(zeroEntries, zeroCount, prefix << 1, depth + 1);
		if (oneCount > 0)
			node.One = BuildSubtree(oneEntries, oneCount, prefix << 1 | 1, depth + 1);

		return node;
	}

	internal static void GetLengthInfo(int symbol, out int baseLength, out int extraBits)
	{
		// symbol must be a length symbol from 257 to 285.
		baseLength = LengthBase[symbol - 257];
		extraBits = LengthExtraBits[symbol - 257];
	}

	internal static void GetLengthSymbol(int length, out int symbol, out int extraValue, out int extraBits)
	{
		// An exact hit gives the base's index; otherwise ~index is the insertion point, and one
		// less picks the largest base not above length. Length 12 falls between 11 and 13, giving
		// symbol 265 with extra value 1 in 1 bit. Length 258 hits index 28, giving symbol 285 with
		// no extra bits.
		int index = Array.BinarySearch<int>(LengthBase, length);
		if (index < 0)
			index = ~index - 1;
		symbol = index + 257;
		extraValue = length - LengthBase[index];
		extraBits = LengthExtraBits[index];
	}

	internal static void GetDistanceSymbol(int distance, out int symbol, out int extraValue, out int extraBits)
	{
		// Uses the same search over distance bases: distance 6 picks base 5 at index 4, giving
		// symbol 4 with extra value 1 in 1 bit.
		int index = Array.BinarySearch<int>(DistanceBase, distance);
		if (index < 0)
			index = ~index - 1;
		symbol = index;
		extraValue = distance - DistanceBase[index];
		extraBits = DistanceExtraBits[index];
	}

	internal static int[] BuildCodeLengthsWithLimit(int[] frequencies, int maxBits)
	{
		return HuffmanCodeBuilder.BuildCodes(frequencies, maxBits);
	}

	internal static int[] BuildCodeLengths(int[] frequencies)
	{
		return HuffmanCodeBuilder.BuildCodes(frequencies, 15);
	}

	internal static int GetRepeatExtraBits(int symbol)
	{
		// 16 repeats the previous length, and 17 and 18 repeat zeros; the returned width belongs
		// to the value that follows each of them in RunLengthEncode's output.
		switch (symbol)
		{
			case 16:
				return 2;
			case 17:
				return 3;
			case 18:
				return 7;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Run-length encodes code lengths with the repeat symbols 16, 17 and 18
	/// </summary>
	internal static int[] RunLengthEncode(int[] lengths, int offset, int count)
	{
		// Output is a flat list: plain lengths stand alone, and each 16, 17 or 18 is followed by
		// its extra value.
		IntList result = new IntList();
		int index = 0;

		while (index < count)
		{
			if (lengths[offset + index] == 0)
			{
				// Counts the zero run, capped at 138, the most that one 18 can carry.
				int zeros = 0;
				do
				{
					zeros++;
				}
				while (index + zeros < count && zeros < 138 && lengths[offset + index + zeros] == 0);

				// Runs of 1 or 2 zeros are written as plain zeros; 3..10 become 17 with run-3, and
				// 11..138 become 18 with run-11, so 20 zeros give 18, 9.
				if (zeros < 3)
				{
					if (zeros >= 1)
						result.Add(0);
					if (zeros >= 2)
						result.Add(0);
				}
				else if (zeros < 11)
				{
					result.Add(17);
					result.Add(zeros - 3);
				}
				else
				{
					result.Add(18);
					result.Add(zeros - 11);
				}
				index += zeros;
			}
			else
			{
				// A nonzero length is written once itself; only up to six copies after it can go
				// into a 16.
				int value = lengths[offset + index++];
				result.Add(value);

				int repeats = 0;
				while (index + repeats < count && repeats < 6 && lengths[offset + index + repeats] == value)
					repeats++;

				// With fewer than three copies nothing is skipped, and later passes write them one
				// by one; five 5s become 5, 16, 1.
				if (repeats >= 3)
				{
					result.Add(16);
					result.Add(repeats - 3);
					index += repeats;
				}
			}
		}

		return result.ToArray();
	}

	private sealed class HuffmanCodeBuilder
	{
		/// <summary>
		/// Computes length-limited code lengths for the given frequencies
		/// </summary>
		internal static int[] BuildCodes(int[] frequencies, int maxBits)
		{
			// Sorts the frequencies ascending with their indices carried along, so each result can
			// be mapped back to its symbol.
			int[] indices = new int[frequencies.Length];
			int[] sorted = new int[frequencies.Length];
			for (int i = 0; i < indices.Length; i++)
				indices[i] = i;

			Array.Copy(frequencies, sorted, frequencies.Length);
			Array.Sort<int, int>(sorted, indices);

			// Zero frequencies sort first and are skipped, so those symbols keep length 0.
			int firstUsed = 0;
			while (firstUsed < sorted.Length && sorted[firstUsed] == 0)
				firstUsed++;

			int[] used = new int[sorted.Length - firstUsed];
			Array.Copy(sorted, firstUsed, used, 0, used.Length);

			int[] usedLengths;
			// With no used symbols all lengths stay 0; a single used symbol gets length 1, since a
			// code needs at least one bit.
			if (used.Length == 0)
				usedLengths = new int[0];
			else if (used.Length == 1)
				usedLengths = new int[] { 1 };
			else
				usedLengths = PackageMerge(used, maxBits);

			int[] lengths = new int[frequencies.Length];
			for (int i = 0; i < usedLengths.Length; i++)
				lengths[indices[i + firstUsed]] = usedLengths[i];

			return lengths;
		}

		/// <summary>
		/// Takes ascending frequencies. Level 0 holds the leaves, and each higher level merges the
		/// leaves with pairwise sums (packages) of the level below. Backtracking from the top level
		/// takes 2*(count-1) items; each leaf found adds one bit to its length, and the packages
		/// found set how many items the next lower level supplies.
		/// </summary>
		private static int[] PackageMerge(int[] frequencies, int maxBits)
		{
			int count = frequencies.Length;
			int[][] levels = new int[maxBits][];
			levels[0] = frequencies;

			int[] packages = new int[frequencies.Length / 2];
			for (int i = 0; i < packages.Length; i++)
				packages[i] = frequencies[i * 2] + frequencies[i * 2 + 1];

			for (int level = 1; level < maxBits; level++)
			{
				int[] merged = Merge(packages, frequencies);
				levels[level] = merged;

				packages = new int[merged.Length / 2];
				for (int i = 0; i < packages.Length; i++)
					packages[i] = merged[i * 2] + merged[i * 2 + 1];
			}

			int[] lengths = new int[count];
			int active = count - 1;

			// For frequencies {1,1,2,4} with maxBits 3, the passes take 6, 4 and 2 items and yield
			// lengths {3,3,2,1}.
			for (int level = maxBits - 1; level >= 0; level--)
			{
				int[] items = levels[level];
				int packageCount = 0;
				int leaf = 0;

				for (int i = 0; i < active * 2; i++)
				{
					// Merge puts leaves before a package of equal value, so matching against the
					// next leaf's frequency tells leaves from packages.
					if (leaf < frequencies.Length && frequencies[leaf] == items[i])
					{
						lengths[leaf]++;
						leaf++;
					}
					else
					{
						packageCount++;
					}
				}

				active = packageCount;
			}

			return lengths;
		}

		private static int[] Merge(int[] first, int[] second)
		{
			int[] result = new int[first.Length + second.Length];
			int i = 0, j = 0, k = 0;

			while (i < first.Length && j < second.Length)
			{
				// The comparison is strict, so on equal values the element from second is taken
				// first.
				if (first[i] < second[j])
					result[k++] = first[i++];
				else
					result[k++] = second[j++];
			}

			while (i < first.Length)
				result[k++] = first[i++];

			while (j < second.Length)
				result[k++] = second[j++];

			return result;
		}
	}

	/// <summary>
	/// Pairs a code with its symbol index, which BuildTree would otherwise lose when it skips
	/// zero-length symbols.
	/// </summary>
	private struct SymbolEntry
	{
		internal CodeLength Code;
		internal ushort Symbol;
	}
}
