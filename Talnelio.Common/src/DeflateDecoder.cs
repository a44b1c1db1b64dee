/*
 * Decompresses a bit-packed stream made of stored, fixed-tree and dynamic-tree blocks, whose coded
 * symbols are literal bytes, an end-of-block marker or length/distance back-references. Decompress
 * pumps InflateReader.Read in 4 KB chunks into an output stream. Read parses a block header
 * whenever blockType is -1, then lets InflateBlock fill as much of the caller's buffer as the
 * block allows. BitReader hands out input bits least-significant first, and OutputWindow keeps the
 * last 32769 output bytes for back-references to copy from. Both persist between Read calls
 * together with pendingLength and distance, so a match cut off by a full buffer resumes on the
 * next call.
 */
using System;
using System.Text;

using System.IO;

internal sealed class DeflateDecoder
{
    /// <summary>
    /// Copies until Read returns 0, which happens once the last block is consumed. The output
    /// stream is written to but neither flushed nor closed here.
    /// </summary>
    public static void Decompress(Stream input, Stream output)
    {
        byte[] buffer = new byte[4096];
        InflateReader inflater = new InflateReader(input);
        int read;
        while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, read);
        }
    }

    public sealed class InflateReader
    {
        /// <summary>
        /// Block-type values as compared against the 3-bit field that follows the last-block bit.
        /// </summary>
        private const int StoredBlock = 6;
        private const int FixedBlock = 4;
        private const int DynamicBlock = 3;
        /// <summary>
        /// Literal/length symbol that ends a compressed block. Symbols below it are literal bytes,
        /// and 257–285 start a match.
        /// </summary>
        private const int EndOfBlockSymbol = 256;

        private BitReader reader;
        private HuffmanTrees trees;
        private bool lastBlock;
        /// <summary>
        /// Bytes still to copy from the current stored block; InflateBlock decrements it as it
        /// copies.
        /// </summary>
        private int storedRemaining;
        /// <summary>
        /// Bit offsets taken from BitReader.Position: where the current block header began, and
        /// where decoding stood after the last header or block step.
        /// </summary>
        private long blockStartPosition;
        private long bitPosition;
        private bool finished;
        /// <summary>
        /// Match bytes still owed to the output when a back-reference did not fit the caller's
        /// buffer. CopyMatch drains it, reusing distance, at the start of the next InflateBlock
        /// call.
        /// </summary>
        private int pendingLength;
        /// <summary>
        /// Set once the end-of-block symbol is decoded, so the next InflateBlock call returns 0 and
        /// Read moves on to the next header.
        /// </summary>
        private bool endOfBlock;
        /// <summary>
        /// History buffer for back-references; a match may reach back up to its full Size.
        /// </summary>
        private OutputWindow window = new OutputWindow(32769);
        /// <summary>
        /// -1 means no block is open, so Read calls ReadBlockHeader before decoding more.
        /// </summary>
        private int blockType = -1;
        /// <summary>
        /// Distance of the current or pending match, kept across calls for CopyMatch.
        /// </summary>
        private int distance = -1;

        public InflateReader(Stream input)
        {
            reader = new BitReader(input);
        }

        /// <summary>
        /// Fills up to count bytes and crosses block boundaries on the way. An InflateBlock result
        /// of 0 means the block is spent, so blockType is reset and the next loop pass reads a new
        /// header. Fewer than count bytes come back only when the data has ended.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            // A zero count returns 0 without touching the input. That is the same value that
            // signals end of data, so a loop like Decompress's would stop on it.
            if (count == 0)
            {
                return 0;
            }
            if (finished)
            {
                return 0;
            }
            int total = 0;
            while (total < count)
            {
                // finished becomes true when ReadBlockHeader refuses because the previous header
                // carried the last-block bit.
                while (blockType < 0 && !finished)
                {
                    finished = !ReadBlockHeader();
                }
                if (finished)
                {
                    break;
                }
                int read = InflateBlock(buffer, offset + total, count - total);
                if (read > 0)
                {
                    total += read;
                }
                else
                {
                    blockType = -1;
                }
            }
            return total;
        }

        /// <summary>
        /// Returns false without reading once the last-block flag has been seen. Otherwise it reads
        /// the flag and the 3-bit type and sets up the state InflateBlock needs for that type.
        /// </summary>
        private bool ReadBlockHeader()
        {
            if (lastBlock)
            {
                return false;
            }
            blockStartPosition = reader.Position;
            lastBlock = reader.ReadBits(1) > 0;
            blockType = reader.ReadBits(3);
            if (blockType == StoredBlock)
            {
                // A stored block's length starts on a byte boundary and its data is copied as raw
                // bytes, so the leftover bits of the current byte are dropped first.
                reader.AlignToByte();
                storedRemaining = reader.ReadBits(16) ^ 41223;
                // Stored data is not Huffman-coded, so no trees apply.
                trees = null;
                endOfBlock = false;
            }
            else if (blockType == FixedBlock)
            {
                storedRemaining = 0;
                // Fixed blocks share one prebuilt pair of trees instead of reading code lengths.
                trees = DeflateTables.Trees;
                endOfBlock = false;
            }
            else if (blockType == DynamicBlock)
            {
                CodeLength[] literalLengths;
                CodeLength[] distanceLengths;
                // Dynamic blocks carry their own code lengths, which are read and turned into
                // fresh trees before any symbol of the block is decoded.
                ReadDynamicTrees(reader, out literalLengths, out distanceLengths);
                storedRemaining = 0;
                trees = DeflateTables.BuildTrees(literalLengths, distanceLengths);
                endOfBlock = false;
            }
            bitPosition = reader.Position;
            return true;
        }

        /// <summary>
        /// Returns the number of bytes written at offset, and 0 tells Read the block has ended. A
        /// stored block copies min(count, storedRemaining) bytes straight from the input. It also
        /// mirrors them into the window so later blocks can reference them.
        /// </summary>
        private int InflateBlock(byte[] buffer, int offset, int count)
        {
            int start = offset;
            if (blockType == StoredBlock)
            {
                if (storedRemaining > 0)
                {
                    int length = Math.Min(count, storedRemaining);
                    reader.ReadBytes(buffer, offset, length);
                    window.Write(buffer, offset, length);
                    storedRemaining -= length;
                    count -= length;
                    offset += length;
                }
            }
            else if (!endOfBlock)
            {
                // Finishes a match left over from the previous call before decoding new symbols.
                if (pendingLength > 0)
                {
                    CopyMatch(buffer, ref offset, ref count);
                }
                // Each literal uses one byte of count. A match takes as much as count allows and
                // parks the rest in pendingLength, so the loop ends when count reaches 0 or the
                // block ends.
                while (count > 0)
                {
                    int symbol = DecodeSymbol(reader, trees.LiteralTree);
                    endOfBlock = symbol == EndOfBlockSymbol;
                    if (endOfBlock)
                    {
                        break;
                    }
                    if (symbol < 256)
                    {
                        buffer[offset++] = (byte)symbol;
                        window.WriteByte((byte)symbol);
                        count--;
                    }
                    else if (symbol <= 285)
                    {
                        int length = DecodeLength(reader, symbol);
                        distance = DecodeDistance(reader, trees.DistanceTree);
                        // A distance of 0, or one beyond the window's Size, is rejected before any
                        // copying.
                        if (distance < 1 || distance > window.Size)
                        {
                            throw new InvalidDataException("Invalid match distance in compressed data.");
                        }
                        pendingLength = length;
                        CopyMatch(buffer, ref offset, ref count);
                    }
                }
            }
            bitPosition = reader.Position;
            return offset - start;
        }

        /// <summary>
        /// Copies min(pendingLength, count) bytes of the match. The source is the last min(length,
        /// distance) window bytes, taken once and repeated, which reproduces an overlapping match.
        /// For example, distance 3 and length 7 over "abc" take the chunk "abc" and write abc, abc,
        /// a, giving "abcabca". Each piece also goes into the window so the history stays current.
        /// </summary>
        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {
            int length = Math.Min(pendingLength, count);
            byte[] chunk = window.GetBytes(distance, Math.Min(length, distance));
            count = count - length;
            pendingLength = pendingLength - length;
            while (length > chunk.Length)
            {
                Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                offset = offset + chunk.Length;
                length -= chunk.Length;
                window.Write(chunk, 0, chunk.Length);
            }
            Array.Copy(chunk, 0, buffer, offset, length);
            offset = offset + length;
            window.Write(chunk, 0, length);
        }

        /// <summary>
        /// Decompresses and discards up to count bytes in 1 KB steps. Returns true if all were
        /// skipped and false if the data ended first; a count of zero or less returns true at once.
        /// </summary>
        public bool Skip(int count)
        {
            byte[] buffer = new byte[1024];
            int read;
            while ((count > 0) && (read = Read(buffer, 0, Math.Min(1024, count))) > 0)
            {
                count -= read;
            }
            return (count <= 0);
        }

        /// <summary>
        /// Decodes and discards everything up to the end of the last block.
        /// </summary>
        public void SkipToEnd()
        {
            byte[] buffer = new byte[1024];
            while (Read(buffer, 0, 1024) > 0)
            {
            }
        }

        /// <summary>
        /// Walks from the root one input bit per level, following One on a 1 and Zero on a 0, until
        /// it reaches a leaf. A missing child means the bits form no valid code.
        /// </summary>
        private static int DecodeSymbol(BitReader bits, HuffmanNode node)
        {
            while (node != null && !node.IsLeaf)
            {
                if (bits.ReadBits(1) > 0)
                {
                    node = node.One;
                }
                else
                {
                    node = node.Zero;
                }
            }
            if (node == null)
            {
                throw new InvalidDataException("Invalid Huffman code in compressed data.");
            }
            return node.Symbol;
        }

        /// <summary>
        /// GetLengthInfo gives the base length and extra-bit count for a length symbol, and the
        /// extra bits are added to the base.
        /// </summary>
        private static int DecodeLength(BitReader bits, int symbol)
        {
            int baseLength;
            int extraBits;
            DeflateTables.GetLengthInfo(symbol, out baseLength, out extraBits);
            if (extraBits > 0)
            {
                return baseLength + bits.ReadBits(extraBits);
            }
            return baseLength;
        }

        /// <summary>
        /// The distance code is range-checked against both tables before indexing. Then its extra
        /// bits, if any, are added to the base distance.
        /// </summary>
        private static int DecodeDistance(BitReader bits, HuffmanNode tree)
        {
            int code = DecodeSymbol(bits, tree);
            if (code < 0 || code >= DeflateTables.DistanceBase.Length || code >= DeflateTables.DistanceExtraBits.Length)
            {
                throw new InvalidDataException("Invalid distance code in compressed data.");
            }
            int baseDistance = DeflateTables.DistanceBase[code];
            int extraBits = DeflateTables.DistanceExtraBits[code];
            if (extraBits <= 0)
            {
                return baseDistance;
            }
            return baseDistance + bits.ReadBits(extraBits);
        }

        /// <summary>
        /// Header counts: literal 257–288, distance 1–32, code-length codes 4–19, written in the
        /// permuted order from DeflateTables.CodeLengthOrder.
        /// </summary>
        private void ReadDynamicTrees(BitReader bits, out CodeLength[] literalLengths, out CodeLength[] distanceLengths)
        {
            int literalCount = bits.ReadBits(5) + 257;
            int distanceCount = bits.ReadBits(5) + 1;
            int codeLengthCount = bits.ReadBits(4) + 4;
            int[] order = DeflateTables.CodeLengthOrder;
            // Code-length codes that are not sent keep length 0, so those symbols get no code.
            int[] codeLengthLengths = new int[19];
            for (int i = 0; i < codeLengthCount; i++)
            {
                codeLengthLengths[order[i]] = bits.ReadBits(3);
            }
            HuffmanNode codeLengthTree = DeflateTables.BuildTree(DeflateTables.CreateCodeEntries(codeLengthLengths));
            // Literal and distance lengths are read as one run, so a repeat code may span from the
            // last literal lengths into the first distance lengths. The run is then split at
            // literalCount.
            int[] lengths = ReadCodeLengths(bits, codeLengthTree, literalCount + distanceCount);
            literalLengths = new CodeLength[literalCount];
            for (int i = 0; i < literalCount; i++)
            {
                literalLengths[i].Length = lengths[i];
            }
            DeflateTables.AssignCanonicalCodes(literalLengths);
            distanceLengths = new CodeLength[distanceCount];
            for (int i = 0; i < distanceCount; i++)
            {
                distanceLengths[i].Length = lengths[i + literalCount];
            }
            DeflateTables.AssignCanonicalCodes(distanceLengths);
        }

        /// <summary>
        /// Symbols 0–15 are lengths taken as they are. 16 repeats the previous length 3–6 times,
        /// and 17 and 18 give runs of 3–10 and 11–138 zeros. Zero runs only advance index, because
        /// the array starts zeroed. For example, 17 with extra bits 4 skips 7 entries.
        /// </summary>
        private static int[] ReadCodeLengths(BitReader bits, HuffmanNode tree, int count)
        {
            int[] lengths = new int[count];
            int index = 0;
            while (index < count)
            {
                int symbol = DecodeSymbol(bits, tree);
                if (symbol < 16)
                {
                    lengths[index] = symbol;
                }
                else if (symbol == 16)
                {
                    int repeat = bits.ReadBits(2) + 3;
                    // Symbol 16 needs a previous length, and no run may go past count.
                    if (index == 0 || index + repeat > count)
                    {
                        throw new InvalidDataException("Invalid code length repeat in compressed data.");
                    }
                    for (int i = 0; i < repeat; i++)
                    {
                        lengths[index + i] = lengths[index - 1];
                    }
                    // Advances one short because the index++ at the bottom of the loop supplies
                    // the last step.
                    index += repeat - 1;
                }
                else if (symbol == 17)
                {
                    int zeros = bits.ReadBits(3) + 3;
                    if (index + zeros > count)
                    {
                        throw new InvalidDataException("Invalid code length repeat in compressed data.");
                    }
                    index += zeros - 1;
                }
                else if (symbol == 18)
                {
                    int zeros = bits.ReadBits(7) + 11;
                    if (index + zeros > count)
                    {
                        throw new InvalidDataException("Invalid code length repeat in compressed data.");
                    }
                    index += zeros - 1;
                }
                index++;
            }
            return lengths;
        }
    }

    /// <summary>
    /// Serves bits least-significant first, refilling a 32-bit buffer one byte at a time. Position
    /// counts bits consumed, including those dropped by AlignToByte or read as whole bytes.
    /// </summary>
    private sealed class BitReader
    {
        private uint bitBuffer;
        private int bitsUsed;
        private int bitsAvailable;
        private Stream stream;
        internal long Position;

        internal BitReader(Stream input)
        {
            stream = input;
        }

        /// <summary>
        /// Example: with an empty buffer and next byte 0xB5 (10110101), ReadBits(3) returns 5
        /// (binary 101) and leaves 5 bits for later reads. After each call fewer than 8 bits stay
        /// unread and bitsUsed is under 8, so even a 16-bit read fits the buffer.
        /// </summary>
        internal int ReadBits(int count)
        {
            Position += count;
            int needed = count - (bitsAvailable - bitsUsed);
            while (needed > 0)
            {
                // At end of input ReadByte returns -1, and the checked cast then throws
                // OverflowException.
                bitBuffer = bitBuffer | checked((uint)stream.ReadByte()) << bitsAvailable;
                bitsAvailable += 8;
                needed -= 8;
            }
            int result = (int)(bitBuffer >> bitsUsed) & ((1 << count) - 1);
            bitsUsed += count;
            // When every loaded bit is consumed the buffer resets, which leaves it empty for
            // ReadBytes after a byte-aligned read.
            if (bitsAvailable == bitsUsed)
            {
                bitsAvailable = bitsUsed = 0;
                bitBuffer = 0;
                return result;
            }
            // Shifts out fully used bytes so bitsAvailable stays within the 32-bit buffer.
            if (bitsUsed >= 8)
            {
                bitBuffer >>= bitsUsed;
                bitsAvailable -= bitsUsed;
                bitsUsed = 0;
            }
            return result;
        }

        /// <summary>
        /// Unread bits are fewer than 8 and belong to the last byte loaded, so discarding them
        /// moves to the next byte boundary. Position still counts them as consumed.
        /// </summary>
        internal void AlignToByte()
        {
            if (bitsAvailable != bitsUsed)
            {
                Position += bitsAvailable - bitsUsed;
            }
            bitsAvailable = bitsUsed = 0;
            bitBuffer = 0;
        }

        /// <summary>
        /// Reads straight from the stream and bypasses the bit buffer. It therefore relies on
        /// AlignToByte and whole-byte reads having emptied the buffer, as the stored-block path
        /// does. It stops early if the stream ends, and Position grows by 8 bits per byte actually
        /// read.
        /// </summary>
        internal void ReadBytes(byte[] buffer, int offset, int count)
        {
            int total = 0;
            int read;
            while (total < count && (read = stream.Read(buffer, offset + total, count - total)) > 0)
            {
                total += read;
            }
            Position += total << 3;
        }
    }

    /// <summary>
    /// Circular history of the most recent Size output bytes. position is the next write slot and
    /// wraps to 0.
    /// </summary>
    private sealed class OutputWindow
    {
        private byte[] buffer;
        private int position;
        internal int Size;
        internal long TotalWritten;

        internal OutputWindow(int size)
        {
            Size = size;
            buffer = new byte[size];
        }

        internal void WriteByte(byte value)
        {
            buffer[position++] = value;
            if (position >= Size)
            {
                position = 0;
            }
            TotalWritten++;
        }

        /// <summary>
        /// Input of Size bytes or more keeps only its final Size bytes. Otherwise the copy is split
        /// at the end of the array when it wraps. Example: Size 10, position 8 and count 5 write 2
        /// bytes at 8–9 and 3 at 0–2, leaving position 3.
        /// </summary>
        internal void Write(byte[] data, int offset, int count)
        {
            TotalWritten += count;
            if (count >= Size)
            {
                Array.Copy(data, offset + count - Size, buffer, 0, Size);
                position = 0;
                return;
            }
            if ((position + count) > Size)
            {
                int firstPart = Size - position;
                int secondPart = (position + count) - Size;
                Array.Copy(data, offset, buffer, position, firstPart);
                Array.Copy(data, offset + firstPart, buffer, 0, secondPart);
                position = secondPart;
                return;
            }
            Array.Copy(data, offset, buffer, position, count);
            position += count;
            if (position == Size)
            {
                position = 0;
            }
        }

        /// <summary>
        /// Returns count bytes starting distance bytes back from the write slot, wrapping to the
        /// array's end when that start falls before index 0. Example: Size 10, position 2, distance
        /// 5 and count 4 give tail 3, so bytes 7–9 then byte 0. Callers pass a count no larger than
        /// distance, so every returned byte was already written.
        /// </summary>
        internal byte[] GetBytes(int distance, int count)
        {
            byte[] result = new byte[count];
            if (position < distance)
            {
                int tail = distance - position;
                if (tail < count)
                {
                    Array.Copy(buffer, Size - tail, result, 0, tail);
                    Array.Copy(buffer, 0, result, tail, count - tail);
                    return result;
                }
                Array.Copy(buffer, Size - tail, result, 0, count);
                return result;
            }
            Array.Copy(buffer, position - distance, result, 0, count);
            return result;
        }
    }
}
