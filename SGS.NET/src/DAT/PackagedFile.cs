/*
 * Holds one packaged file's stored bytes and restores its original contents. A file built from
 * disk keeps its bytes in memory, compressed if asked. A file built from a stream keeps only an
 * offset and reads on each request. GetOriginalBytes takes the stored bytes from GetStoredBytes
 * and runs Decompress on compressed ones. Compress writes the same flag-and-word format, using
 * Hash to find matches.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Norvelio.SGS.DAT
{
//----------
	/// <summary>
	/// A file stored in an SGS.DAT package, either read from a loaded package or added from disk.
	/// Compressed files use SGS.DAT's LZ format: a flag byte whose bits, read from the high bit down,
	/// tell for each following item whether it is one literal byte (0) or a little-endian word w (1)
	/// that copies (w &gt;&gt; 12) + 1 bytes from (w &amp; 0xFFF) bytes back in the output.
	/// </summary>
	public sealed class PackagedFile : IDisposable
	{
		/// <summary>
		/// A match word holds a 12-bit distance and length - 1 in 4 bits, so lengths run 3 to 16;
		/// MAX_CHAIN caps the candidates tried per position.
		/// </summary>
		private const int MAX_DISTANCE = 0xFFF;
		private const int MIN_LENGTH = 3;
		private const int MAX_LENGTH = 16;
		private const int MAX_CHAIN = 256;

		private string _fileName;
		private bool _compressed;
		private int _storedSize;
		private int _originalSize;
		private int _dataOffset;
		private Stream _stream;
		private byte[] _storedBytes;
		private bool _disposed = false;

	internal PackagedFile(string fileName, bool compress, string basePath)
	{
		byte[] originalBytes = File.ReadAllBytes((basePath + fileName).Replace('\\', Path.DirectorySeparatorChar));

		_fileName = fileName;
		_compressed = compress;
		_originalSize = originalBytes.Length;
		_storedBytes = compress ? Compress(originalBytes) : originalBytes;
		_storedSize = _storedBytes.Length;
	}

	/// <summary>
	/// Reads nothing yet; each GetStoredBytes call reads storedSize bytes at dataOffset.
	/// </summary>
	internal PackagedFile(string fileName, bool compressed, int storedSize, int originalSize, int dataOffset, Stream stream)
	{
		_fileName = fileName;
		_compressed = compressed;
		_storedSize = storedSize;
		_originalSize = originalSize;
		_dataOffset = dataOffset;
		_stream = stream;
	}

	public bool Compressed { get { return _compressed; } }

	public string FileName { get { return _fileName; } }

	public int OriginalSize { get { return _originalSize; } }

	public int StoredSize { get { return _storedSize; } }

	/// <summary>
	/// Drops references without closing the stream; later byte requests throw
	/// ObjectDisposedException.
	/// </summary>
	public void Dispose()
	{
		_disposed = true;
		_stream = null;
		_storedBytes = null;
	}

	public byte[] GetOriginalBytes()
	{
		byte[] storedBytes = this.GetStoredBytes();

		if(_compressed == false)
			return storedBytes;

		return Decompress(storedBytes, _originalSize);
	}

	public byte[] GetStoredBytes()
	{
		if(_disposed)
			throw new ObjectDisposedException("PackagedFile");

		if(_storedBytes != null)
			return (byte[])_storedBytes.Clone();

		byte[] ret = new byte[_storedSize];

		// Locking the stream keeps the Position set and the Read together; a short read becomes an
		// IOException.
		lock(_stream)
		{
			_stream.Position = _dataOffset;

			if(_stream.Read(ret, 0, _storedSize) != _storedSize)
				throw new IOException("Unexpected end of package stream.");
		}

		return ret;
	}

	private static byte[] Compress(byte[] bytes)
	{
		List<byte> ret = new List<byte>(bytes.Length);
		// head maps a hash to its newest position (-1 for none), and previous links each position
		// to the prior one with the same hash.
		int[] head = new int[0x10000];
		int[] previous = new int[bytes.Length];
		int flagIndex = 0;
		int flagBit = 0;

		for(int i = 0; i < head.Length; i++)
		{
			head[i] = -1;
		}

		int index = 0;

		while(index < bytes.Length)
		{
			if(flagBit == 0)
			{
				flagIndex = ret.Count;
				ret.Add(0);
				flagBit = 0x80;
			}

			int bestLength = 0;
			int bestDistance = 0;

			if(index + MIN_LENGTH <= bytes.Length)
			{
				int candidate = head[Hash(bytes, index)];

				// Candidates come newest first, so the walk stops at the first one more than 0xFFF
				// back. Example: in ABCABCABC at index 3, candidate 0 matches 6 bytes at distance
				// 3.
				for(int chain = 0; candidate >= 0 && index - candidate <= MAX_DISTANCE && chain < MAX_CHAIN; chain++)
				{
					int length = 0;

					while(length < MAX_LENGTH && index + length < bytes.Length && bytes[candidate + length] == bytes[index + length])
					{
						length++;
					}

					if(length > bestLength)
					{
						bestLength = length;
						bestDistance = index - candidate;

						if(length == MAX_LENGTH)
							break;
					}

					candidate = previous[candidate];
				}
			}

			int used = 1;

			if(bestLength >= MIN_LENGTH)
			{
				// Continuing: word (5 << 12) | 3 = 0x5003, written as 03 50; with three literals
				// before it the output is 10 41 42 43 03 50.
				int word = ((bestLength - 1) << 12) | bestDistance;
				ret[flagIndex] |= (byte)flagBit;
				ret.Add((byte)(word & 0xFF));
				ret.Add((byte)(word >> 8 & 0xFF));
				used = bestLength;
			}
			else
			{
				ret.Add(bytes[index]);
			}

			// Every covered position with three bytes ahead joins the chains, including those
			// inside a match.
			for(int end = index + used; index < end; index++)
			{
				if(index + MIN_LENGTH <= bytes.Length)
				{
					int hash = Hash(bytes, index);
					previous[index] = head[hash];
					head[hash] = index;
				}
			}

			flagBit >>= 1;
		}

		return ret.ToArray();
	}

	private static byte[] Decompress(byte[] bytes, int originalSize)
	{
		byte[] ret = new byte[originalSize];
		int index = 0;
		int outIndex = 0;

		try
		{
			while(outIndex < originalSize)
			{
				int flags = bytes[index++];

				for(int flagBit = 0x80; flagBit != 0 && outIndex < originalSize; flagBit >>= 1)
				{
					if((flags & flagBit) == 0)
					{
						ret[outIndex++] = bytes[index++];
						continue;
					}

					int word = bytes[index] + (bytes[index + 1] << 8);
					int distance = word & 0xFFF;
					index += 2;

					// A distance shorter than the length copies bytes just written, so 03 50 after
					// ABC yields ABCABCABC.
					if(distance == 0 || distance > outIndex)
						throw new ArgumentException("Compressed data refers to bytes before the start of the file.", "bytes");

					for(int length = (word >> 12) + 1; length > 0 && outIndex < originalSize; length--)
					{
						ret[outIndex] = ret[outIndex - distance];
						outIndex++;
					}
				}
			}
		}
		catch(IndexOutOfRangeException ex)
		{
			// Running past the end of the input is reported as an ArgumentException.
			throw new ArgumentException("Unexpected end of compressed data.", "bytes", ex);
		}

		return ret;
	}

	private static int Hash(byte[] bytes, int index)
	{
		return (bytes[index] << 8 ^ bytes[index + 1] << 4 ^ bytes[index + 2]) & 0xFFFF;
	}

	} // End of class PackagedFile
//----------
} // End of namespace Norvelio.SGS.DAT
