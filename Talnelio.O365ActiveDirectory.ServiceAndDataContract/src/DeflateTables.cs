/*
 * Holds the static tables and helpers for DEFLATE Huffman coding, filled once by the static
 * constructor. The fixed code tables feed two consumers: FixedTrees, a pair of bit-by-bit decoding
 * trees built by BuildTrees, and WeightedCost, which prices symbol counts under the fixed code.
 * For dynamic codes, CreateLengths turns symbol frequencies into length-limited code lengths
 * through the nested LengthComputer. CreateEntries then turns those lengths into canonical codes,
 * and EncodeLengths run-length packs a length list with the repeat symbols 16, 17 and 18. The
 * Lookup and GetLengthBase methods map match lengths and distances to and from their symbols and
 * extra bits.
 */
using System;

internal sealed class DeflateTables
{
    /// <summary>
    /// Fixed-code tables indexed by symbol, each entry holding a code value read from its most
    /// significant bit and the code's bit length. They are static and not readonly, so a write to
    /// them changes WeightedCost for every caller.
    /// </summary>
    internal static HuffmanEntry[] LiteralNodes;
    internal static HuffmanEntry[] DistanceNodes;
    /// <summary>
    /// Decoding trees for the fixed literal/length and distance codes, built once from the two
    /// tables above.
    /// </summary>
    internal static NodePair FixedTrees;
    /// <summary>
    /// Order in which the code lengths of the code-length alphabet are stored in a dynamic block
    /// header.
    /// </summary>
    internal static readonly int[] CodeLengthOrder;
    internal static readonly int[] LengthBase;
    internal static readonly int[] LengthExtraBits;
    internal static readonly int[] DistanceBase;
    internal static readonly int[] DistanceExtraBits;

    static DeflateTables()
    {
        CodeLengthOrder = new int[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

        LengthBase = new int[]
        {
            3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
            35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
        };

        // Indexes 0 to 7 and index 28 stay 0. The loop raises the count at every fourth index from
        // 8, so indexes 8-11 get 1 bit, up to 5 bits at 24-27, and symbol 285 (length 258) needs
        // none.
        LengthExtraBits = new int[29];
        int extraBits = 0;
        for (int i = 8; i < 28; i++)
        {
            if (i % 4 == 0)
            {
                extraBits++;
            }
            LengthExtraBits[i] = extraBits;
        }

        DistanceBase = new int[]
        {
            1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
            257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
        };

        // Indexes 0 to 3 get no extra bits; from 4 the count rises at every second index, reaching
        // 13 bits at indexes 28 and 29.
        DistanceExtraBits = new int[30];
        extraBits = 0;
        for (int i = 4; i < 30; i++)
        {
            if (i % 2 == 0)
            {
                extraBits++;
            }
            DistanceExtraBits[i] = extraBits;
        }

        LiteralNodes = new HuffmanEntry[288];
        DistanceNodes = new HuffmanEntry[32];

        // The four ranges build the fixed code: 8-bit codes from 48 for symbols 0-143, 9-bit from
        // 400 for 144-255, 7-bit from 0 for 256-279 and 8-bit from 192 for 280-287. The 32
        // distance symbols each use their own index as a 5-bit code.
        for (int i = 0; i <= 143; i++)
        {
            LiteralNodes[i].code = 48 + i;
            LiteralNodes[i].length = 8;
        }
        for (int i = 144; i <= 255; i++)
        {
            LiteralNodes[i].code = 400 + i - 144;
            LiteralNodes[i].length = 9;
        }
        for (int i = 256; i <= 279; i++)
        {
            LiteralNodes[i].code = i - 256;
            LiteralNodes[i].length = 7;
        }
        for (int i = 280; i <= 287; i++)
        {
            LiteralNodes[i].code = 192 + i - 280;
            LiteralNodes[i].length = 8;
        }
        for (int i = 0; i <= 31; i++)
        {
            DistanceNodes[i].code = i;
            DistanceNodes[i].length = 5;
        }

        FixedTrees = BuildTrees(LiteralNodes, DistanceNodes);
    }

    /// <summary>
    /// Sums length times frequency per index, giving the bit cost of a code; frequencies must be at
    /// least as long as codeLengths.
    /// </summary>
    internal static int DotProduct(int[] codeLengths, int[] frequencies)
    {
        int result = 0;
        for (int index = 0; index < codeLengths.Length; index++)
        {
            result = result + codeLengths[index] * frequencies[index];
        }
        return result;
    }

    /// <summary>
    /// Bit cost of the counts under the fixed code, without extra bits; the arrays may be at most
    /// 288 and 32 long.
    /// </summary>
    internal static int WeightedCost(int[] literalFrequencies, int[] distanceFrequencies)
    {
        int result = 0;
        for (int index = 0; index < literalFrequencies.Length; index++)
        {
            result = result + literalFrequencies[index] * LiteralNodes[index].length;
        }
        for (int index = 0; index < distanceFrequencies.Length; index++)
        {
            result += distanceFrequencies[index] * DistanceNodes[index].length;
        }
        return result;
    }

    /// <summary>
    /// Builds entries from the lengths alone and lets AssignCodes fill in their codes canonically.
    /// </summary>
    internal static HuffmanEntry[] CreateEntries(int[] codeLengths)
    {
        HuffmanEntry[] nodes = new HuffmanEntry[codeLengths.Length];
        for (int index = 0; index < codeLengths.Length; index++)
        {
            nodes[index].length = codeLengths[index];
        }
        AssignCodes(nodes);
        return nodes;
    }

    /// <summary>
    /// Canonical assignment: codes of one length are consecutive in symbol order, and each length
    /// starts where the shorter ones ended, doubled. For lengths {2,1,3,3} the starts are 0, 2 and
    /// 6 for 1, 2 and 3 bits, so the symbols get 10, 0, 110 and 111. The array must be non-empty.
    /// </summary>
    internal static void AssignCodes(HuffmanEntry[] nodes)
    {
        int maxLength = nodes[0].length;
        for (int i = 1; i < nodes.Length; i++)
        {
            if (maxLength < nodes[i].length)
            {
                maxLength = nodes[i].length;
            }
        }

        int[] lengthCounts = new int[maxLength + 1];
        for (int i = 0; i < nodes.Length; i++)
        {
            lengthCounts[nodes[i].length]++;
        }

        int[] nextCodes = new int[maxLength + 1];
        int code = 0;
        // Unused symbols (length 0) were counted; clearing that count keeps them from shifting the
        // first codes.
        lengthCounts[0] = 0;
        for (int bits = 1; bits <= maxLength; bits++)
        {
            code = (code + lengthCounts[bits - 1]) << 1;
            nextCodes[bits] = code;
        }

        for (int i = 0; i < nodes.Length; i++)
        {
            int length = nodes[i].length;
            if (length != 0)
            {
                // Zero-length symbols keep their existing code and take no place in the code
                // space.
                nodes[i].code = nextCodes[length];
                nextCodes[length]++;
            }
        }
    }

    internal static NodePair BuildTrees(HuffmanEntry[] literalNodes, HuffmanEntry[] distanceNodes)
    {
        return new NodePair { first = BuildTree(literalNodes), second = BuildTree(distanceNodes) };
    }

    /// <summary>
    /// Only symbols with a non-zero length enter the tree; the root stands for the empty prefix at
    /// depth 0.
    /// </summary>
    internal static Node BuildTree(HuffmanEntry[] nodes)
    {
        TreeEntry[] entries = new TreeEntry[nodes.Length];
        int count = 0;
        for (int i = 0; i < nodes.Length; i++)
        {
            if (nodes[i].length > 0)
            {
                TreeEntry entry = default(TreeEntry);
                // Code holds the symbol index and Symbol holds the code and length, as
                // BuildSubtree reads them.
                entry.Code = (ushort)i;
                entry.Symbol = nodes[i];
                entries[count++] = entry;
            }
        }
        return BuildSubtree(entries, count, 0, 0);
    }

    /// <summary>
    /// Each call covers the codes that start with the depth-bit prefix. An entry whose whole code
    /// equals the prefix makes this node a leaf, with that symbol in splitchar. Otherwise the
    /// entries split by their next bit, 0 to the left and 1 to the right, and a child stays null
    /// when no entry goes that way. For fixed symbol 256 (code 0, 7 bits) the path is seven left
    /// steps.
    /// </summary>
    private static Node BuildSubtree(TreeEntry[] entries, int count, int prefix, int depth)
    {
        TreeEntry[] leftEntries = new TreeEntry[count];
        TreeEntry[] rightEntries = new TreeEntry[count];
        Node node = new Node();
        node.isLeaf = false;
        int rightCount = 0;
        int leftCount = 0;

        for (int i = 0; i < count; i++)
        {
            TreeEntry entry = entries[i];
            if (entry.Symbol.length == depth && entry.Symbol.code == prefix)
            {
                node.isLeaf = true;
                node.splitchar = entry.Code;
                continue;
            }

            // Selects bit number depth, counted from the most significant of the entry's length
            // bits, which is the bit read right after the prefix.
            if (((entry.Symbol.code >> (entry.Symbol.length - depth - 1)) & 1) != 0)
            {
                rightEntries[rightCount++] = entry;
            }
            else
            {
                leftEntries[leftCount++] = entry;
            }
        }

        if (node.isLeaf)
        {
            return node;
        }
        if (leftCount > 0)
        {
            node.left = BuildSubtree(leftEntries, leftCount, prefix << 1, depth + 1);
        }
        if (rightCount > 0)
        {
            node.right = BuildSubtree(rightEntries, rightCount, (prefix << 1) | 1, depth + 1);
        }
        return node;
    }

    /// <summary>
    /// Symbol must lie in 257-285; the table index is its offset from 257.
    /// </summary>
    internal static void GetLengthBase(int symbol, out int baseLength, out int extraBits)
    {
        baseLength = LengthBase[symbol - 257];
        extraBits = LengthExtraBits[symbol - 257];
    }

    /// <summary>
    /// Length must lie in 3-258. A missed search returns the complement of the insertion point, and
    /// one less than that is the largest base not above the length. For length 12 the insertion
    /// point is 10 (base 13), so index 9 gives symbol 266, base 11 and extra value 1 in 1 bit.
    /// </summary>
    internal static void LookupLength(int length, out int symbol, out int extraValue, out int extraBits)
    {
        int index = Array.BinarySearch<int>(LengthBase, length);
        if (index < 0)
        {
            index = ~index - 1;
        }
        symbol = index + 257;
        extraValue = length - LengthBase[index];
        extraBits = LengthExtraBits[index];
    }

    /// <summary>
    /// Same search over DistanceBase for distances 1 to 32768, with symbols starting at 0. Distance
    /// 100 lands at index 13 (base 97), so it becomes symbol 13 with extra value 3 in 5 bits.
    /// </summary>
    internal static void LookupDistance(int distance, out int symbol, out int extraValue, out int extraBits)
    {
        int index = Array.BinarySearch<int>(DistanceBase, distance);
        if (index < 0)
        {
            index = ~index - 1;
        }
        symbol = index;
        extraValue = distance - DistanceBase[index];
        extraBits = DistanceExtraBits[index];
    }

    internal static int[] CreateLengths(int[] frequencies, int maxBits)
    {
        return LengthComputer.ComputeLengths(frequencies, maxBits);
    }

    /// <summary>
    /// Limits codes to 15 bits.
    /// </summary>
    internal static int[] CreateDefaultLengths(int[] frequencies)
    {
        return LengthComputer.ComputeLengths(frequencies, 15);
    }

    /// <summary>
    /// Extra bits after each repeat symbol: 16 repeats the previous length 3-6 times, 17 writes
    /// 3-10 zeros and 18 writes 11-138 zeros.
    /// </summary>
    internal static int GetRepeatExtraBits(int symbol)
    {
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
    /// The output lists symbols in order, and each 16, 17 or 18 is followed by one element holding
    /// its extra-bit value. For {5,5,5,5,5} it gives 5, 16, 1; for 20 zeros it gives 18, 9.
    /// </summary>
    internal static int[] EncodeLengths(int[] lengths, int offset, int count)
    {
        IntList result = new IntList();
        int index = 0;
        while (index < count)
        {
            int value = lengths[offset + index];
            if (value == 0)
            {
                int run = 1;
                while (index + run < count && run < 138 && lengths[offset + index + run] == 0)
                {
                    run++;
                }

                // Runs of one or two zeros are written as plain zeros, since 17 covers at least 3.
                if (run < 3)
                {
                    if (run >= 1)
                    {
                        result.Add(0);
                    }
                    if (run >= 2)
                    {
                        result.Add(0);
                    }
                }
                else if (run < 11)
                {
                    result.Add(17);
                    result.Add(run - 3);
                }
                else
                {
                    result.Add(18);
                    result.Add(run - 11);
                }
                index += run;
            }
            else
            {
                // A non-zero length is written once before any repeat, because 16 copies the
                // previous length; up to 6 following copies are then counted.
                index++;
                result.Add(value);

                int repeat = 0;
                while (index + repeat < count && repeat < 6 && lengths[offset + index + repeat] == value)
                {
                    repeat++;
                }

                // Fewer than 3 copies are not consumed, so the loop writes them one at a time on
                // its next passes.
                if (repeat >= 3)
                {
                    result.Add(16);
                    result.Add(repeat - 3);
                    index += repeat;
                }
            }
        }
        return result.ToArray();
    }

    private sealed class LengthComputer
    {
        /// <summary>
        /// Returns one length per input symbol, with 0 wherever the frequency is 0.
        /// </summary>
        internal static int[] ComputeLengths(int[] frequencies, int maxBits)
        {
            int[] indices = new int[frequencies.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = i;
            }

            int[] sorted = new int[frequencies.Length];
            Array.Copy(frequencies, sorted, frequencies.Length);
            // Sorts the frequencies ascending while carrying their original indexes along, so the
            // lengths can be put back in symbol order afterwards.
            Array.Sort<int, int>(sorted, indices);

            int start = 0;
            while (start < sorted.Length && sorted[start] == 0)
            {
                start++;
            }

            int[] nonZero = new int[sorted.Length - start];
            Array.Copy(sorted, start, nonZero, 0, nonZero.Length);

            int[] lengths;
            if (nonZero.Length == 0)
            {
                lengths = new int[0];
            }
            else if (nonZero.Length == 1)
            {
                // A single used symbol still needs a 1-bit code.
                lengths = new int[] { 1 };
            }
            else
            {
                lengths = PackageMerge(nonZero, maxBits);
            }

            int[] result = new int[frequencies.Length];
            for (int i = 0; i < lengths.Length; i++)
            {
                result[indices[i + start]] = lengths[i];
            }
            return result;
        }

        /// <summary>
        /// Package-merge on ascending non-zero frequencies. Each level merges the originals with
        /// pairs of the level below. Then 2(n-1) items are taken from the top level, and each lower
        /// level takes twice as many items as packages were taken above; each taken original adds
        /// one bit to its symbol. For {1,1,2,4} with maxBits 3 the levels are [1,1,2,4],
        /// [1,1,2,2,4,6] and [1,1,2,2,4,4,10]. Taking 6, 4 and 2 items gives lengths {3,3,2,1}.
        /// </summary>
        private static int[] PackageMerge(int[] frequencies, int maxBits)
        {
            int symbolCount = frequencies.Length;
            int[][] levels = new int[maxBits][];
            levels[0] = frequencies;

            int[] packages = new int[frequencies.Length / 2];
            for (int i = 0; i < packages.Length; i++)
            {
                packages[i] = frequencies[i * 2] + frequencies[i * 2 + 1];
            }

            for (int level = 1; level < maxBits; level++)
            {
                int[] merged = MergeSorted(packages, frequencies);
                levels[level] = merged;
                packages = new int[merged.Length / 2];
                for (int i = 0; i < packages.Length; i++)
                {
                    packages[i] = merged[i * 2] + merged[i * 2 + 1];
                }
            }

            int[] lengths = new int[symbolCount];
            int take = symbolCount - 1;
            for (int level = maxBits - 1; level >= 0; level--)
            {
                int[] items = levels[level];
                int packageCount = 0;
                int symbol = 0;
                for (int i = 0; i < take * 2; i++)
                {
                    // An item counts as the next original when its value equals that symbol's
                    // frequency; MergeSorted places originals ahead of equal packages, and any
                    // other item counts as a package.
                    if (symbol < frequencies.Length && frequencies[symbol] == items[i])
                    {
                        lengths[symbol]++;
                        symbol++;
                    }
                    else
                    {
                        packageCount++;
                    }
                }
                take = packageCount;
            }
            return lengths;
        }

        /// <summary>
        /// Merges two ascending arrays; on equal values the element from second goes first.
        /// </summary>
        private static int[] MergeSorted(int[] first, int[] second)
        {
            int[] result = new int[first.Length + second.Length];
            int i = 0;
            int j = 0;
            int k = 0;
            while (i < first.Length && j < second.Length)
            {
                if (first[i] < second[j])
                {
                    result[k++] = first[i++];
                }
                else
                {
                    result[k++] = second[j++];
                }
            }
            while (i < first.Length)
            {
                result[k++] = first[i++];
            }
            while (j < second.Length)
            {
                result[k++] = second[j++];
            }
            return result;
        }
    }

    /// <summary>
    /// Pairs a code entry with its symbol index for tree building.
    /// </summary>
    private struct TreeEntry
    {
        internal HuffmanEntry Symbol;
        internal ushort Code;
    }
}
