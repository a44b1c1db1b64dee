/*
 * Decompresses a stream through a loop that repeatedly asks InflaterStream for up to 4096 bytes at
 * a time. InflaterStream reads a block header, then either copies raw bytes or decodes Huffman
 * symbols from the tree pair that the header selected. Each emitted byte also goes into
 * OutputWindow, so later back-references can copy from recent output. BitReader supplies bits
 * least-significant first and raw bytes for stored blocks. Decoding state lives in fields, so a
 * match or block cut off by a full caller buffer resumes on the next Read.
 */
using System;
using System.IO;

/// <summary>
/// Inflates a deflate-style compressed stream.
/// </summary>
internal sealed class Inflater
{
	/// <summary>
	/// Decompress all data from <paramref name="input"/> into <paramref name="output"/>.
	/// </summary>
	/// <param name="input">The compressed source stream.</param>
	/// <param name="output">The stream receiving the decompressed data.</param>
	public static void Decompress(Stream input, Stream output)
	{
		byte[] buffer = new byte[4096];
		InflaterStream inflater = new InflaterStream(input);
		int read;
		// Read returns zero only once the final block is exhausted, so this loop ends exactly at
		// the end of the decoded data.
		while ( (read = inflater.Read(buffer, 0, buffer.Length)) > 0 ) {
			output.Write(buffer, 0, read);
		}
	}

	/// <summary>
	/// Reads decompressed data block by block from a compressed stream.
	/// </summary>
	public sealed class InflaterStream
	{
		#region Instance Fields

		BitReader reader_;

		/// <summary>
		/// The first tree decodes literal and length symbols and the second decodes distance
		/// symbols; stored blocks leave this null.
		/// </summary>
		NodePair trees_;

		/// <summary>
		/// This is set from the first header bit; the next header request after it is set ends the
		/// stream instead of reading more bits.
		/// </summary>
		bool finalBlock_;

		int storedRemaining_;

		bool endOfStream_;

		/// <summary>
		/// This holds the match bytes still owed when the caller's buffer filled mid-copy, and
		/// lastDistance_ keeps where they come from.
		/// </summary>
		int pendingLength_;

		bool blockDone_;

		/// <summary>
		/// Distances are rejected beyond this capacity and beyond the bytes written so far.
		/// </summary>
		OutputWindow window_ = new OutputWindow(32769);

		/// <summary>
		/// A value of -1 means a new block header must be read before any data.
		/// </summary>
		int blockType_ = -1;

		int lastDistance_ = -1;

		#endregion

		#region Constructors

		/// <summary>
		/// Initialise a new <see cref="InflaterStream"/> reading from the stream given.
		/// </summary>
		/// <param name="input">The compressed source stream.</param>
		public InflaterStream(Stream input)
		{
			reader_ = new BitReader(input);
		}

		#endregion

		/// <summary>
		/// Read decompressed bytes into a buffer.
		/// </summary>
		/// <param name="buffer">The buffer to fill.</param>
		/// <param name="offset">The offset in the buffer to start at.</param>
		/// <param name="count">The maximum number of bytes to read.</param>
		/// <returns>The number of bytes read, zero at the end of the data.</returns>
		public int Read(byte[] buffer, int offset, int count)
		{
			if ( count == 0 ) {
				return 0;
			}

			if ( endOfStream_ ) {
				return 0;
			}

			int total = 0;
			while ( total < count ) {
				// A block is finished when ReadBlock yields nothing, which resets blockType_ so
				// this branch reads the next header.
				if ( (blockType_ < 0) && !endOfStream_ ) {
					endOfStream_ = !ReadBlockHeader();
					continue;
				}

				if ( endOfStream_ ) {
					break;
				}

				int read = ReadBlock(buffer, offset + total, count - total);
				if ( read > 0 ) {
					total += read;
				}
				else {
					// A zero result means the current block produced no more bytes, because its
					// end symbol or stored length was reached.
					blockType_ = -1;
				}
			}
			return total;
		}

		bool ReadBlockHeader()
		{
			if ( finalBlock_ ) {
				return false;
			}

			finalBlock_ = reader_.ReadBits(1) > 0;
			blockType_ = reader_.ReadBits(3);

			// Stored blocks start on a byte boundary, so leftover bits of the current byte are
			// discarded before the 16-bit length.
			if ( blockType_ == 4 ) {
				reader_.AlignToByte();
				int length = reader_.ReadBits(16) ^ 0x8908;
				storedRemaining_ = length;
				trees_ = null;
				blockDone_ = true;
			}
			else if ( blockType_ == 6 ) {
				storedRemaining_ = 0;
				trees_ = DeflateTables.FixedTrees;
				blockDone_ = false;
			}
			else if ( blockType_ == 3 ) {
				HuffmanEntry[] literals;
				HuffmanEntry[] distances;
				// Dynamic blocks carry their own code lengths, which are turned into the tree pair
				// here.
				ReadDynamicTables(reader_, out literals, out distances);
				storedRemaining_ = 0;
				trees_ = DeflateTables.BuildTrees(literals, distances);
				blockDone_ = false;
			}
			return true;
		}

		int ReadBlock(byte[] buffer, int offset, int count)
		{
			int start = offset;

			if ( blockType_ == 4 ) {
				// When storedRemaining_ reaches zero nothing is copied, the method returns 0 and
				// Read moves to the next header.
				if ( storedRemaining_ > 0 ) {
					int length = Math.Min(count, storedRemaining_);
					reader_.FillBuffer(buffer, offset, length);
					// Stored bytes also enter the window, so later blocks may reference them.
					window_.Write(buffer, offset, length);
					storedRemaining_ -= length;
					offset += length;
				}
			}
			else if ( !blockDone_ ) {
				// This finishes a match left over from the previous call before any new symbol is
				// decoded.
				if ( pendingLength_ > 0 ) {
					CopyMatch(buffer, ref offset, ref count);
				}

				while ( count > 0 ) {
					int symbol = DecodeSymbol(reader_, trees_.first);
					// Symbol 256 ends the block; blockDone_ then stops further decoding until a
					// new header resets it.
					blockDone_ = symbol == 256;
					if ( blockDone_ ) {
						break;
					}

					if ( symbol < 256 ) {
						buffer[offset++] = (byte)symbol;
						window_.WriteByte((byte)symbol);
						count--;
					}
					else if ( symbol <= 285 ) {
						int length = DecodeLength(reader_, symbol);
						int distance = DecodeDistance(reader_, trees_.second);
						if ( (distance < 1) || (distance > window_.Capacity) || (distance > window_.TotalWritten) ) {
							throw new InvalidDataException("Invalid back-reference distance in compressed data.");
						}
						lastDistance_ = distance;
						pendingLength_ = length;
						// The copy may stop short when count runs out, leaving pendingLength_ for
						// the next call.
						CopyMatch(buffer, ref offset, ref count);
					}
				}
			}

			return offset - start;
		}

		void CopyMatch(byte[] buffer, ref int offset, ref int count)
		{
			int length = Math.Min(pendingLength_, count);
			// At most one distance worth of bytes can be fetched, because the bytes beyond it are
			// the ones this copy produces. With distance 2, length 5 and recent output "ab", the
			// chunk is "ab", the loop writes "ab" twice and the tail adds "a", giving "ababa".
			byte[] chunk = window_.GetRecent(lastDistance_, Math.Min(length, lastDistance_));
			count -= length;
			pendingLength_ -= length;

			while ( length > chunk.Length ) {
				Array.Copy(chunk, 0, buffer, offset, chunk.Length);
				offset += chunk.Length;
				length -= chunk.Length;
				// The window is updated per piece so it stays in step with the output.
				window_.Write(chunk, 0, chunk.Length);
			}

			Array.Copy(chunk, 0, buffer, offset, length);
			offset += length;
			window_.Write(chunk, 0, length);
		}

		/// <summary>
		/// Skip over decompressed bytes.
		/// </summary>
		/// <param name="count">The number of bytes to skip.</param>
		/// <returns>True if all bytes were skipped, false if the data ended first.</returns>
		public bool Skip(int count)
		{
			byte[] buffer = new byte[1024];
			int read;
			// Reads go in slices of at most 1024 bytes; a zero read means the data ended before
			// count reached zero.
			while ( (count > 0) && ((read = Read(buffer, 0, Math.Min(1024, count))) > 0) ) {
				count -= read;
			}
			return count <= 0;
		}

		/// <summary>
		/// Read and discard all remaining decompressed data.
		/// </summary>
		public void Drain()
		{
			byte[] buffer = new byte[1024];
			while ( Read(buffer, 0, 1024) > 0 ) {
			}
		}

		static int DecodeSymbol(BitReader reader, Node node)
		{
			// Each bit picks a child, 1 going right, until a leaf is reached.
			while ( (node != null) && !node.isLeaf ) {
				node = reader.ReadBits(1) > 0 ? node.right : node.left;
			}
			return node.splitchar;
		}

		static int DecodeLength(BitReader reader, int symbol)
		{
			int baseLength;
			int extraBits;
			DeflateTables.GetLengthBase(symbol, out baseLength, out extraBits);
			if ( extraBits > 0 ) {
				// Extra bits are added to the table base; for example a base of 13 with two extra
				// bits reading 3 gives 16.
				return baseLength + reader.ReadBits(extraBits);
			}
			return baseLength;
		}

		static int DecodeDistance(BitReader reader, Node node)
		{
			int symbol = DecodeSymbol(reader, node);
			int baseDistance = DeflateTables.DistanceBase[symbol];
			int extraBits = DeflateTables.DistanceExtraBits[symbol];
			if ( extraBits <= 0 ) {
				return baseDistance;
			}
			return baseDistance + reader.ReadBits(extraBits);
		}

		void ReadDynamicTables(BitReader reader, out HuffmanEntry[] literals, out HuffmanEntry[] distances)
		{
			// The header gives literal, distance and code-length counts with fixed offsets added,
			// so the counts range over 257–288, 1–32 and 4–19.
			int literalCount = reader.ReadBits(5) + 257;
			int distanceCount = reader.ReadBits(5) + 1;
			int codeLengthCount = reader.ReadBits(4) + 4;

			int[] order = DeflateTables.CodeLengthOrder;
			int[] codeLengths = new int[19];
			// Code lengths arrive in the table's fixed order; entries not sent stay zero.
			for ( int i = 0; i < codeLengthCount; i++ ) {
				codeLengths[order[i]] = reader.ReadBits(3);
			}

			Node codeLengthTree = DeflateTables.BuildTree(DeflateTables.CreateEntries(codeLengths));
			// Literal and distance lengths are read as one sequence, because repeat codes may run
			// across the boundary, and are split afterwards.
			int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);

			literals = new HuffmanEntry[literalCount];
			for ( int i = 0; i < literalCount; i++ ) {
				literals[i].length = lengths[i];
			}
			DeflateTables.AssignCodes(literals);

			distances = new HuffmanEntry[distanceCount];
			for ( int i = 0; i < distanceCount; i++ ) {
				distances[i].length = lengths[i + literalCount];
			}
			DeflateTables.AssignCodes(distances);
		}

		static int[] ReadCodeLengths(BitReader reader, Node tree, int total)
		{
			int[] lengths = new int[total];
			for ( int i = 0; i < total; i++ ) {
				int symbol = DecodeSymbol(reader, tree);
				if ( symbol < 16 ) {
					lengths[i] = symbol;
				}
				else if ( symbol == 16 ) {
					int repeat = reader.ReadBits(2) + 3;
					// Symbol 16 repeats the previous length 3–6 times, so it cannot come first or
					// run past the total.
					if ( (i == 0) || (i + repeat > total) ) {
						throw new InvalidDataException("Invalid code length repeat in compressed data.");
					}
					for ( int j = 0; j < repeat; j++ ) {
						lengths[i + j] = lengths[i - 1];
					}
					// The loop's own increment adds the last one, so i advances by repeat minus
					// one.
					i += repeat - 1;
				}
				else if ( symbol == 17 ) {
					int zeros = reader.ReadBits(3) + 3;
					if ( i + zeros > total ) {
						throw new InvalidDataException("Invalid code length repeat in compressed data.");
					}
					// Symbols 17 and 18 mean runs of zeros, 3–10 and 11–138 long, which the
					// zero-filled array already holds, so only the index moves. For example i = 5
					// with a run of 5 leaves positions 5–9 at zero and the next symbol goes to 10.
					i += zeros - 1;
				}
				else if ( symbol == 18 ) {
					int zeros = reader.ReadBits(7) + 11;
					if ( i + zeros > total ) {
						throw new InvalidDataException("Invalid code length repeat in compressed data.");
					}
					i += zeros - 1;
				}
			}
			return lengths;
		}
	}

	/// <summary>
	/// Reads single bits and raw bytes from a stream.
	/// </summary>
	sealed class BitReader
	{
		/// <summary>
		/// Unconsumed input bits sit here starting at bit consumed_, and available_ counts the bits
		/// loaded so far.
		/// </summary>
		uint bits_;
		int consumed_;
		int available_;
		Stream stream_;

		/// <summary>
		/// This counts bits taken from the stream, including ones skipped by alignment.
		/// </summary>
		internal long BitPosition;

		internal BitReader(Stream stream)
		{
			stream_ = stream;
		}

		internal int ReadBits(int count)
		{
			BitPosition += count;

			int needed = count - (available_ - consumed_);
			while ( needed > 0 ) {
				// Whole bytes are appended above the bits already held. At end of stream ReadByte
				// gives -1, which the checked cast turns into an OverflowException.
				bits_ |= checked((uint)stream_.ReadByte()) << available_;
				available_ += 8;
				needed -= 8;
			}

			// For example, from an empty state ReadBits(3) loads one byte and returns its low
			// three bits, leaving five for the next call.
			int result = (int)(bits_ >> consumed_) & ((1 << count) - 1);
			consumed_ += count;

			// When every loaded bit is used, the state resets fully so the next call starts from a
			// clean byte boundary.
			if ( available_ == consumed_ ) {
				available_ = consumed_ = 0;
				bits_ = 0u;
				return result;
			}

			// Whole consumed bytes are shifted out so that the bits held stay within the 32-bit
			// field.
			if ( consumed_ >= 8 ) {
				bits_ >>= consumed_;
				available_ -= consumed_;
				consumed_ = 0;
			}
			return result;
		}

		internal void AlignToByte()
		{
			if ( available_ != consumed_ ) {
				BitPosition += available_ - consumed_;
			}
			available_ = consumed_ = 0;
			bits_ = 0u;
		}

		internal void FillBuffer(byte[] buffer, int offset, int count)
		{
			// A stream may return fewer bytes than asked, so reading repeats until count bytes are
			// in; the end of the stream inside a stored block throws like ReadBits does.
			int total = 0;
			while ( total < count ) {
				int read = stream_.Read(buffer, offset + total, count - total);
				if ( read <= 0 ) {
					throw new EndOfStreamException("Unexpected end of compressed data.");
				}
				total += read;
			}
			BitPosition += total << 3;
		}
	}

	/// <summary>
	/// Circular buffer holding the most recently written bytes.
	/// </summary>
	sealed class OutputWindow
	{
		byte[] buffer_;
		/// <summary>
		/// This is the index of the next write, so the most recent byte is just before it, wrapping
		/// at Capacity.
		/// </summary>
		int position_;

		internal int Capacity;

		internal long TotalWritten;

		internal OutputWindow(int capacity)
		{
			Capacity = capacity;
			buffer_ = new byte[capacity];
		}

		internal void WriteByte(byte value)
		{
			buffer_[position_++] = value;
			if ( position_ >= Capacity ) {
				position_ = 0;
			}
			TotalWritten++;
		}

		internal void Write(byte[] data, int offset, int count)
		{
			TotalWritten += count;

			if ( count >= Capacity ) {
				Array.Copy(data, offset, buffer_, 0, Capacity);
				position_ = 0;
				return;
			}

			if ( position_ + count <= Capacity ) {
				Array.Copy(data, offset, buffer_, position_, count);
				position_ += count;
				if ( position_ == Capacity ) {
					position_ = 0;
				}
			}
			else {
				// When a write crosses the end, it is split; the part beyond the end goes to the
				// start and position_ ends after it.
				int first = Capacity - position_;
				int rest = position_ + count - Capacity;
				Array.Copy(data, offset, buffer_, position_, first);
				Array.Copy(data, offset + first, buffer_, 0, rest);
				position_ = rest;
			}
		}

		internal byte[] GetRecent(int distance, int length)
		{
			byte[] result = new byte[length];

			// A distance larger than position_ reaches back past index 0, so the copy starts near
			// the end of the array. With capacity 10, position 2, distance 5 and length 4, tail is
			// 3, giving indices 7, 8, 9 and then 0.
			if ( position_ < distance ) {
				int tail = distance - position_;
				if ( tail < length ) {
					Array.Copy(buffer_, Capacity - tail, result, 0, tail);
					Array.Copy(buffer_, 0, result, tail, length - tail);
				}
				else {
					Array.Copy(buffer_, Capacity - tail, result, 0, length);
				}
			}
			else {
				Array.Copy(buffer_, position_ - distance, result, 0, length);
			}
			return result;
		}
	}
}
