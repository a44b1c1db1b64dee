/*
 * Declares status enums and a completion delegate for reading and caching directory data, then a
 * growable int list, the Huffman tree types and a streaming decompressor. Deflate.Inflate pulls
 * 4096-byte pieces from an Inflater and writes them to the target until a read returns zero. The
 * Inflater parses each block header through a BitInputStream, then either copies raw bytes or
 * decodes literal and length symbols by walking prefix trees. Back-references are resolved from an
 * OutputWindow ring buffer that also receives every produced byte. pendingLength and matchDistance
 * survive between Read calls, so a match can span several caller buffers.
 */
using System;
using System.Linq;
namespace Talnelio.Common.SPS2007Handler
{
    public enum ADCacheStatus
    {
        Cached,
        CachingInProgress,
        NotCached,
    };
    public enum ADReadStatus
    {
        NotStarted,
        Ongoing,
        Completed,
    }
    public delegate void ADReadingCompletedEventHandler(Object sender, EventArgs e);
}

/// <summary>
/// Append-only int list that starts with room for 16 values and grows by copying into a larger
/// array.
/// </summary>
internal class IntList
{
    /// <summary>
    /// Backing store; only the first count slots hold added values.
    /// </summary>
    private int[] items;
    private int count;
    public int Count
    {
        get
        {
            return count;
        }
    }
    public int this[int index]
    {
        get
        {
            return items[index];
        }
    }
    public IntList()
    {
        items = new int[16];
    }

    /// <summary>
    /// Add a symbol, and return the index.
    /// </summary>
    public int Add(int value)
    {
        // When full, capacity doubles (16, 32, 64, ...); it can never reach zero because it starts
        // at 16.
        if (count == items.Length)
        {
            int[] grown = new int[count * 2];
            System.Array.Copy(items, 0, grown, 0, count);
            items = grown;
        }
        items[count] = value;
        // Returns the index before the increment, so the first Add returns 0 and the n-th returns
        // n - 1.
        return count++;
    }

    /// <summary>
    /// Get the symbols.
    /// </summary>
    public int[] ToArray()
    {
        // Returns a new array trimmed to Count, so changing it leaves the list untouched.
        int[] result = new int[count];
        System.Array.Copy(items, 0, result, 0, count);
        return result;
    }
}

/// <summary>
/// Prefix tree node: inner nodes branch on one input bit (1 to Right, 0 to Left in DecodePrefix),
/// and leaves carry the decoded symbol in Value.
/// </summary>
internal sealed class HuffmanNode
{
    internal bool IsLeaf;
    internal ushort Value;
    internal HuffmanNode Left;
    internal HuffmanNode Right;
}

/// <summary>
/// Pairs the tree for literal and length symbols with the tree for distance codes; the Inflater
/// swaps these per block.
/// </summary>
internal sealed class HuffmanTables
{
    internal HuffmanNode LiteralTree;
    internal HuffmanNode DistanceTree;
}

///<summary>
///Decompresses a block-compressed stream.
///</summary>
internal sealed class Deflate
{

    ///<summary>
    ///Decompresses the source stream.
    ///The decompressed data is written to the targeted stream.
    ///</summary>
    public static void Inflate(System.IO.Stream source, System.IO.Stream target)
    {
        // The loop ends on the first zero-length read, which Inflater.Read returns only once no
        // further header can be parsed.
        byte[] buffer = new byte[4096];
        var inflater = new Inflater(source);
        int read;
        while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0)
            target.Write(buffer, 0, read);
    }

    ///<summary>
    ///Implements the decompression of a compressed stream, block by block.
    ///</summary>
    public sealed class Inflater
    {
        /// <summary>
        /// Block type values compared with the four bits read after the final-block flag in
        /// ParseHeader.
        /// </summary>
        const int StoredBlock = 10;
        const int FixedBlock = 7;
        const int DynamicBlock = 1;
        /// <summary>
        /// XORed with the 16-bit length read at the start of a stored block to give
        /// storedRemaining.
        /// </summary>
        const int StoredLengthMask = 8630;
        /// <summary>
        /// Symbol 256 ends a block; symbols from 257 through MaxLengthSymbol start a length and
        /// distance match.
        /// </summary>
        const int EndOfBlockSymbol = 256;
        const int MaxLengthSymbol = 285;

        private BitInputStream input;
        private HuffmanTables tables;
        /// <summary>
        /// Once set, the next ParseHeader call returns false, which ends the stream.
        /// </summary>
        private bool isFinalBlock;
        /// <summary>
        /// Raw bytes of the current stored block that have not yet been copied out.
        /// </summary>
        private int storedRemaining;
        /// <summary>
        /// Bit positions taken from input.Position at the header and after each step.
        /// </summary>
        private long blockStart;
        private long position;
        private bool endOfStream;
        /// <summary>
        /// Bytes of the current match that did not fit in the caller's buffer; InflateInternal
        /// copies these before decoding new symbols.
        /// </summary>
        private int pendingLength;
        /// <summary>
        /// True after the end symbol is decoded; stored blocks set it at the header so the
        /// prefix-decoding branch never runs for them.
        /// </summary>
        private bool endOfBlock;

        const int DEFLATE_STREAM_BUFFER_SIZE = 32769;
        /// <summary>
        /// Its Size caps the match distances accepted in InflateInternal.
        /// </summary>
        private OutputWindow window = new OutputWindow(DEFLATE_STREAM_BUFFER_SIZE);

        /// <summary>
        /// -1 means no block is active, so Read parses a header before inflating.
        /// </summary>
        private int blockType = -1;
        /// <summary>
        /// Distance of the match being copied, kept with pendingLength so CopyMatch can resume it.
        /// </summary>
        private int matchDistance = -1;

        public Inflater(System.IO.Stream source)
        {
            input = new BitInputStream(source);
        }

        /// <summary>
        /// Fills the buffer across block boundaries and returns fewer than count bytes only when no
        /// more blocks remain.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            // A zero count or an already finished stream returns 0 without touching the input.
            if (count == 0 || endOfStream)
            {
                return 0;
            }
            int total = 0;
            while (total < count)
            {
                // ParseHeader returning false marks end of stream and stops the loop.
                while (blockType < 0 && !endOfStream)
                {
                    endOfStream = !ParseHeader();
                }
                if (endOfStream)
                {
                    break;
                }
                int inflated = InflateInternal(buffer, offset + total, count - total);
                if (inflated > 0)
                {
                    total += inflated;
                }
                else
                {
                    // Zero output means the block is exhausted (no stored bytes left, or end
                    // symbol seen), so the next pass reads a new header.
                    blockType = -1;
                }
            }
            return total;
        }

        /// <summary>
        /// Returns false only when the block just finished was marked final; otherwise it reads the
        /// flag and the type and sets up the state for that type.
        /// </summary>
        private bool ParseHeader()
        {
            if (isFinalBlock)
            {
                return false;
            }
            blockStart = input.Position;
            isFinalBlock = input.ReadBits(1) > 0;
            blockType = input.ReadBits(4);
            if (blockType == StoredBlock)
            {
                // Drops the unread bits of the current byte so the stored length starts on a byte
                // boundary.
                input.AlignToByte();
                storedRemaining = input.ReadBits(16) ^ StoredLengthMask;
                tables = null;
                endOfBlock = true;
            }
            else if (blockType == FixedBlock)
            {
                storedRemaining = 0;
                tables = bv.aab;
                endOfBlock = false;
            }
            else if (blockType == DynamicBlock)
            {
                CodeEntry[] literalCodes, distanceCodes;
                // The dynamic tables come from the stream right after the header and before any
                // data symbols.
                ReadDynamicTables(input, out literalCodes, out distanceCodes);
                storedRemaining = 0;
                tables = bv.aal(literalCodes, distanceCodes);
                endOfBlock = false;
            }
            position = input.Position;
            return true;
        }

        /// <summary>
        /// Returns the number of bytes written at offset. Stored blocks copy min(count,
        /// storedRemaining) raw bytes. Huffman blocks finish any pending match first, then decode
        /// until count reaches 0 or the end symbol appears.
        /// </summary>
        private int InflateInternal(byte[] buffer, int offset, int count)
        {
            int start = offset;
            if (blockType == StoredBlock)
            {
                if (storedRemaining > 0)
                {
                    int length = Math.Min(count, storedRemaining);
                    input.ReadRawBytes(buffer, offset, length);
                    // Stored bytes also go into the window so that later blocks can refer back to
                    // them.
                    window.Write(buffer, offset, length);
                    storedRemaining -= length;
                    count -= length;
                    offset += length;
                }
            }
            else if (!endOfBlock)
            {
                // Resumes a match that the previous call cut short when the caller's buffer
                // filled.
                if (pendingLength > 0)
                {
                    CopyMatch(buffer, ref offset, ref count);
                }
                while (count > 0)
                {
                    int symbol = DecodePrefix(input, tables.LiteralTree);
                    // endOfBlock stays true, so later calls return 0 and Read moves on to the next
                    // header.
                    endOfBlock = symbol == EndOfBlockSymbol;
                    if (endOfBlock)
                    {
                        break;
                    }
                    if (symbol < 256)
                    {
                        buffer[offset++] = (byte)symbol;
                        window.WriteByte((byte)symbol);
                        count -= 1;
                    }
                    else if (symbol <= MaxLengthSymbol)
                    {
                        int length = ReadLength(input, symbol);
                        int distance = ReadDistance(input, tables.DistanceTree);
                        // A distance must fit both the window and the output produced so far; for
                        // example, after 10 bytes of output a distance of 11 is rejected.
                        if (length < 0 || distance <= 0 || distance > window.Size || distance > window.TotalWritten)
                        {
                            throw new System.IO.InvalidDataException("Invalid match distance in compressed data.");
                        }
                        matchDistance = distance;
                        pendingLength = length;
                        // If count is smaller than the match length, the rest stays in
                        // pendingLength for the next call.
                        CopyMatch(buffer, ref offset, ref count);
                    }
                }
            }
            position = input.Position;
            return offset - start;
        }

        /// <summary>
        /// Copies min(pendingLength, count) bytes by fetching one chunk of at most matchDistance
        /// bytes and repeating it, which reproduces overlapping matches. With distance 3 over "abc"
        /// and length 7 it writes abc, abc, a, giving abcabca. Each piece is also written to the
        /// window.
        /// </summary>
        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {
            int remaining = Math.Min(pendingLength, count);
            byte[] chunk = window.GetLastBytes(matchDistance, Math.Min(remaining, matchDistance));
            // count and pendingLength are reduced by the full amount before copying, since every
            // remaining byte is written below.
            count = count - remaining;
            pendingLength = pendingLength - remaining;
            while (remaining > chunk.Length)
            {
                Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                offset = offset + chunk.Length;
                remaining -= chunk.Length;
                window.Write(chunk, 0, chunk.Length);
            }
            Array.Copy(chunk, 0, buffer, offset, remaining);
            offset = offset + remaining;
            window.Write(chunk, 0, remaining);
        }

        /// <summary>
        /// Discards up to count bytes in pieces of 1024; returns false if the stream ends first,
        /// and true at once if count is zero or less.
        /// </summary>
        public bool Skip(int count)
        {
            byte[] buffer = new byte[1024];
            int read;
            while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0)
            {
                count = count - read;
            }
            return count <= 0;
        }

        /// <summary>
        /// Reads and discards everything up to the end of the final block.
        /// </summary>
        public void Drain()
        {
            byte[] buffer = new byte[1024];
            while (Read(buffer, 0, 1024) > 0)
            {
            }
        }

        ///<summary>
        ///Walks the tree bit by bit until a leaf is reached and returns its value.
        ///</summary>
        private static int DecodePrefix(BitInputStream source, HuffmanNode node)
        {
            while (node != null && !node.IsLeaf)
            {
                node = source.ReadBits(1) > 0 ? node.Right : node.Left;
            }
            // A null node means the bits led to a missing branch, or the tree was null; both raise
            // InvalidDataException.
            if (node == null)
            {
                throw new System.IO.InvalidDataException("Invalid prefix code in compressed data.");
            }
            return node.Value;
        }

        /// <summary>
        /// The base and the extra-bit count come from bv.aao for the symbol, and the extra bits are
        /// added to the base, so n extra bits give values from base through base + 2^n - 1.
        /// </summary>
        private static int ReadLength(BitInputStream source, int symbol)
        {
            int baseLength, extraBits;
            bv.aao(symbol, out baseLength, out extraBits);
            if (extraBits > 0)
            {
                return baseLength + source.ReadBits(extraBits);
            }
            return baseLength;
        }

        /// <summary>
        /// Decodes a code from the distance tree and uses it as an index into bv.aaf for the base
        /// and into bv.aag for the extra-bit count.
        /// </summary>
        private static int ReadDistance(BitInputStream source, HuffmanNode tree)
        {
            int code = DecodePrefix(source, tree);
            int baseDistance = bv.aaf[code];
            int extraBits = bv.aag[code];
            if (extraBits <= 0)
            {
                return baseDistance;
            }
            return baseDistance + source.ReadBits(extraBits);
        }

        /// <summary>
        /// The header gives 257 to 288 literal lengths (5 bits + 257), 1 to 32 distance lengths and
        /// 4 to 19 code-length lengths. The code-length lengths are stored in the order given by
        /// bv.aac, and unread entries stay 0. One combined run of lengths is then split into the
        /// two arrays, each stored in Code before bv.aak processes it.
        /// </summary>
        private void ReadDynamicTables(BitInputStream source, out CodeEntry[] literalCodes, out CodeEntry[] distanceCodes)
        {
            int literalCount = source.ReadBits(5) + 257;
            int distanceCount = source.ReadBits(5) + 1;
            int codeLengthCount = source.ReadBits(4) + 4;
            int[] order = bv.aac;
            int[] codeLengths = new int[19];
            for (int i = 0; i < codeLengthCount; i++)
            {
                codeLengths[order[i]] = source.ReadBits(3);
            }
            HuffmanNode codeTree = bv.aam(bv.aaj(codeLengths));
            // Read as one sequence, so a repeat code can run from the literal part into the
            // distance part.
            int[] lengths = ReadCodeLengths(source, codeTree, literalCount + distanceCount);
            literalCodes = new CodeEntry[literalCount];
            for (int i = 0; i < literalCount; i++)
            {
                literalCodes[i].Code = lengths[i];
            }
            bv.aak(literalCodes);
            distanceCodes = new CodeEntry[distanceCount];
            for (int i = 0; i < distanceCount; i++)
            {
                distanceCodes[i].Code = lengths[i + literalCount];
            }
            bv.aak(distanceCodes);
        }

        ///<summary>
        ///Reads the code lengths; 16 repeats the previous length 3-6 times,
        ///17 skips 3-10 zero lengths and 18 skips 11-138 zero lengths.
        ///</summary>
        private static int[] ReadCodeLengths(BitInputStream source, HuffmanNode tree, int count)
        {
            // The array starts zeroed, so codes 17 and 18 only advance the index. Adding repeat -
            // 1 accounts for the loop's own increment: at index 5, code 17 with extra bits 2
            // covers indices 5 to 9, and the next symbol goes to 10.
            int[] lengths = new int[count];
            for (int index = 0; index < count; index++)
            {
                int symbol = DecodePrefix(source, tree);
                if (symbol < 16)
                {
                    lengths[index] = symbol;
                }
                else if (symbol == 16)
                {
                    int repeat = source.ReadBits(2) + 3;
                    // Code 16 at index 0 has no previous length to repeat, and no run may extend
                    // past count.
                    if (index == 0 || index + repeat > count)
                    {
                        throw new System.IO.InvalidDataException("Invalid code length repeat in compressed data.");
                    }
                    for (int i = 0; i < repeat; i++)
                    {
                        lengths[index + i] = lengths[index - 1];
                    }
                    index += repeat - 1;
                }
                else if (symbol == 17)
                {
                    int zeros = source.ReadBits(3) + 3;
                    if (index + zeros > count)
                    {
                        throw new System.IO.InvalidDataException("Invalid code length repeat in compressed data.");
                    }
                    index += zeros - 1;
                }
                else if (symbol == 18)
                {
                    int zeros = source.ReadBits(7) + 11;
                    if (index + zeros > count)
                    {
                        throw new System.IO.InvalidDataException("Invalid code length repeat in compressed data.");
                    }
                    index += zeros - 1;
                }
            }
            return lengths;
        }
    }

    /// <summary>
    /// Reads values least-significant bit first from a byte stream. buffer holds loaded bits,
    /// bitOffset marks the next unread bit, and Position counts bits consumed.
    /// </summary>
    private sealed class BitInputStream
    {
        private uint buffer;
        private int bitOffset;
        private int bitCount;
        private System.IO.Stream stream;
        internal long Position;

        internal BitInputStream(System.IO.Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Loads whole bytes until enough bits are available, then masks off count bits. From
        /// empty, ReadBits(3) loads one byte and returns bits 0 to 2; ReadBits(5) then returns bits
        /// 3 to 7 and resets the buffer because bitOffset equals bitCount.
        /// </summary>
        internal int ReadBits(int count)
        {
            Position = Position + count;
            int needed = count - (bitCount - bitOffset);
            while (needed > 0)
            {
                // ReadByte returns -1 at end of stream, and the checked cast to uint then throws
                // OverflowException.
                buffer = buffer | checked((uint)stream.ReadByte()) << bitCount;
                bitCount += 8;
                needed -= 8;
            }
            int returnValue = (int)(buffer >> bitOffset) & ((1 << count) - 1);
            bitOffset += count;
            if (bitCount == bitOffset)
            {
                bitCount = bitOffset = 0;
                buffer = 0U;
                return returnValue;
            }
            // Shifting out consumed bytes keeps fewer than 8 unread bits buffered after each call,
            // so new bytes fit in the 32-bit buffer.
            if (bitOffset >= 8)
            {
                buffer >>= bitOffset;
                bitCount -= bitOffset;
                bitOffset = 0;
            }
            return returnValue;
        }

        /// <summary>
        /// Discards the rest of the partly read byte and advances Position by the number of bits
        /// dropped.
        /// </summary>
        internal void AlignToByte()
        {
            if (bitCount != bitOffset)
            {
                Position += bitCount - bitOffset;
            }
            bitCount = bitOffset = 0;
            buffer = 0U;
        }

        /// <summary>
        /// Reads straight from the stream, bypassing the bit buffer. In the stored-block flow that
        /// buffer is empty here, because the 16-bit length read right after alignment ends on a
        /// byte boundary.
        /// </summary>
        internal void ReadRawBytes(byte[] data, int offset, int count)
        {
            int bytesRead = 0;
            while (bytesRead < count)
            {
                int read = stream.Read(data, offset + bytesRead, count - bytesRead);
                if (read <= 0)
                {
                    throw new System.IO.EndOfStreamException("Unexpected end of compressed data.");
                }
                bytesRead += read;
            }
            // Position counts bits, so each byte adds 8.
            Position += bytesRead << 3;
        }
    }

    ///<summary>
    ///Circular buffer holding the most recently written output.
    ///</summary>
    private sealed class OutputWindow
    {
        private byte[] buffer;
        /// <summary>
        /// Index of the next write, which is also the point that distances count back from.
        /// </summary>
        private int position;
        internal int Size;
        /// <summary>
        /// Counts every byte ever written, not capped at Size, so it can reject distances that
        /// reach before the start of the output.
        /// </summary>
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
        /// With Size 10, position 8 and count 5, two bytes go to slots 8 and 9 and three to slots 0
        /// to 2, leaving position at 3.
        /// </summary>
        internal void Write(byte[] data, int offset, int count)
        {
            TotalWritten = TotalWritten + count;
            // Only the last Size bytes matter, so they fill the whole buffer and position restarts
            // at 0, the oldest slot.
            if (count >= Size)
            {
                Array.Copy(data, offset + count - Size, buffer, 0, Size);
                position = 0;
                return;
            }
            if (position + count > Size)
            {
                int firstPart = Size - position;
                int secondPart = position + count - Size;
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
        /// Returns length bytes starting distance bytes behind position. With Size 10, position 2,
        /// distance 5 and length 4, it takes slots 7 to 9, then slot 0. CopyMatch keeps length no
        /// larger than distance.
        /// </summary>
        internal byte[] GetLastBytes(int distance, int length)
        {
            byte[] result = new byte[length];
            if (position < distance)
            {
                int wrapped = distance - position;
                if (wrapped < length)
                {
                    Array.Copy(buffer, Size - wrapped, result, 0, wrapped);
                    Array.Copy(buffer, 0, result, wrapped, length - wrapped);
                }
                else
                {
                    Array.Copy(buffer, Size - wrapped, result, 0, length);
                }
            }
            else
            {
                Array.Copy(buffer, position - distance, result, 0, length);
            }
            return result;
        }
    }
}
