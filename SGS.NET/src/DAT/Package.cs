/*
 * Reads and writes a package file made of a 12-byte tag, a 32-bit little-endian file count, one
 * 32-byte entry per file, and then the stored bytes of each file in entry order. Each entry holds
 * a 19-byte name, a compressed flag byte, the stored size, the original size and the data offset.
 * AddFile takes files from disk relative to the directory of the first one added. Save writes the
 * table and the data, then reloads the entries from the new file and keeps that stream open until
 * Dispose or the next Save. AddFile, RemoveFile, Save, Dispose and Files all take the same lock.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Norvelio.SGS.DAT
{
//----------
	public sealed class Package : IDisposable
	{
		/// <summary>
		/// Entries in package order: Save writes them in this order, and RemoveFile(int) indexes
		/// into this list.
		/// </summary>
		private List<PackagedFile> _files = new List<PackagedFile>();
		/// <summary>
		/// Directory of the first added file, using backslashes and ending with a backslash; every
		/// later AddFile path must start with it.
		/// </summary>
		private string _basePath = null;
		/// <summary>
		/// Stream opened by the path constructor or by Save, closed by Dispose or by the next Save;
		/// a stream passed to the Stream constructor is never stored here.
		/// </summary>
		private Stream _internallyCreatedStream = null;
		private object _lockingObject = new object();

	public Package() {}

	public Package(string path)
	{
		if(path == null)
			throw new ArgumentNullException("path");

		if(File.Exists(path) == false)
			throw new ArgumentException("File not found.", "path");

		_internallyCreatedStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);

		try
		{
			LoadFromStream(_internallyCreatedStream);
		}
		catch
		{
			// Closes the file and disposes any entries loaded before the failure, then rethrows.
			Dispose();
			throw;
		}
	}

	public Package(Stream stream)
	{
		if(stream == null)
			throw new ArgumentNullException("stream");

		if(stream.CanRead == false)
			throw new ArgumentException("Can not read from stream.", "stream");

		LoadFromStream(stream);
	}

	/// <summary>
	/// AsReadOnly wraps the live list, so the result reflects later adds and removes.
	/// </summary>
	public ReadOnlyCollection<PackagedFile> Files { get { lock(_lockingObject) return _files.AsReadOnly(); } }

	public void AddFile(string path)
	{
		this.AddFile(path, false);
	}

	public void AddFile(string path, bool compress)
	{
		if(path == null)
			throw new ArgumentNullException("path");

		if(File.Exists(path) == false)
			throw new ArgumentException("File not found.", "path");

		lock(_lockingObject)
		{
			FileInfo fi = new FileInfo(path);
			string fileName;

			// For example, a first file C:\data\a.bin sets the base to C:\data\ and the name to
			// a.bin; a later C:\data\sub\b.bin becomes sub\b.bin.
			if(string.IsNullOrEmpty(_basePath))
			{
				_basePath = fi.DirectoryName.Replace('/', '\\');

				if(_basePath.EndsWith("\\", StringComparison.Ordinal) == false)
				{
					_basePath += "\\";
				}

				fileName = fi.Name.Replace('/', '\\');
			}
			else
			{
				path = fi.FullName.Replace('/', '\\');

				// The prefix test ignores case, so a path differing only in letter case still
				// counts as beneath the base.
				if(path.StartsWith(_basePath, StringComparison.OrdinalIgnoreCase))
				{
					fileName = path.Substring(_basePath.Length).Replace('/', '\\');

					if(fileName.StartsWith("\\", StringComparison.Ordinal))
					{
						fileName = fileName.Substring(1);
					}
				}
				else
				{
					throw new ArgumentException("File is not located in the same directory or a directory beneath the first added file.", "path");
				}
			}

			if(IsAscii(fileName) == false)
				throw new ArgumentException("Relative file name portion of path contains characters that can not be represented in the ASCII character set.", "path");

			// 19 is the width of the name field that Save writes.
			if(fileName.Length > 19)
				throw new ArgumentException("Relative file name portion of path exceeds the maximum allowable length of 19 characters.", "path");

			if(fi.Length == 0)
				throw new ArgumentException("File is zero bytes in size.", "path");

			bool exists = false;

			// A name already present, compared without regard to case, is skipped without an
			// error.
			foreach(PackagedFile pf in _files)
			{
				if(fileName.Equals(pf.FileName, StringComparison.OrdinalIgnoreCase))
				{
					exists = true;
					break;
				}
			}

			if(exists == false)
			{
				_files.Add(new PackagedFile(fileName, compress, _basePath));
			}
		}
	}

	public void Dispose()
	{
		lock(_lockingObject)
		{
			foreach(PackagedFile pf in _files)
			{
				pf.Dispose();
			}

			_files.Clear();

			if(_internallyCreatedStream != null)
			{
				_internallyCreatedStream.Close();
				_internallyCreatedStream = null;
			}
		}
	}

	public void RemoveFile(int index)
	{
		lock(_lockingObject)
		{
			// This runs before the range check, so a one-entry package throws
			// InvalidOperationException even for a bad index.
			if(_files.Count == 1)
				throw new InvalidOperationException("Can not remove a file if it is the only file in the package.");

			if(index < 0 || index >= _files.Count)
				throw new ArgumentOutOfRangeException("index", "Invalid file index.");

			_files.RemoveAt(index);
		}
	}

	public void RemoveFile(string fileName)
	{
		if(fileName == null)
			throw new ArgumentNullException("fileName");

		if(IsAscii(fileName) == false)
			throw new ArgumentException("fileName contains non-ASCII characters.", "fileName");

		lock(_lockingObject)
		{
			bool exists = false;
			int count = 0;

			// count ends as the index of the match; a name that is not found leaves the package
			// unchanged.
			foreach(PackagedFile pf in _files)
			{
				if(fileName.Equals(pf.FileName, StringComparison.OrdinalIgnoreCase))
				{
					exists = true;
					break;
				}

				count++;
			}

			if(exists)
			{
				if(_files.Count == 1)
					throw new InvalidOperationException("Can not remove a file if it is the only file in the package.");

				_files.RemoveAt(count);
			}
		}
	}

	public void Save(string path)
	{
		if(path == null)
			throw new ArgumentNullException("path");

		lock(_lockingObject)
		{
			if(_files.Count == 0)
				throw new InvalidOperationException("Can not save a package that holds no files.");

			FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read,
			                               32768, FileOptions.RandomAccess);

			try
			{
				WriteString(fs, "SGS.DAT 1.00", 12);
				WriteInt32(fs, _files.Count);

				// 16 header bytes (12-byte tag plus 4-byte count) plus 32 per entry; with 3 files
				// the first data starts at 16 + 96 = 112.
				int nextOffset = 16 + (32 * _files.Count); // Offset of file data

				foreach(PackagedFile pf in _files)
				{
					// A 19-character name fills the field with no zero byte, and ReadString then
					// reads all 19 bytes.
					WriteString(fs, pf.FileName, 19);

					if(pf.Compressed)
					{
						fs.WriteByte(1);
					}
					else
					{
						fs.WriteByte(0);
					}

					WriteInt32(fs, pf.StoredSize);
					WriteInt32(fs, pf.OriginalSize);
					WriteInt32(fs, nextOffset);
					nextOffset += pf.StoredSize;
				}

				foreach(PackagedFile pf in _files)
				{
					// Data is written in the same order as the entries, so each block lands at the
					// offset recorded above.
					fs.Write(pf.GetStoredBytes(), 0, pf.StoredSize);

					try
					{
						pf.Dispose();
					}
					catch(ObjectDisposedException) {}
				}

				fs.Flush();
				_files.Clear();
				// Rebuilds the entries from the new file so they refer to fs; LoadFromStream
				// rewinds the stream first.
				LoadFromStream(fs);
			}
			catch
			{
				fs.Close();
				throw;
			}

			// The previous stream is closed only after every entry has been written and reloaded
			// from fs.
			if(_internallyCreatedStream != null)
			{
				_internallyCreatedStream.Close();
			}

			_internallyCreatedStream = fs;
		} // End of lock
	}

	private static bool IsAscii(string value)
	{
		foreach(char c in value)
		{
			// Code 127 is rejected as well as everything above it.
			if(c >= 127)
				return false;
		}

		return true;
	}

	private void LoadFromStream(Stream stream)
	{
		try
		{
			// If seeking throws IOException, reading continues from the current position.
			stream.Position = 0;
		}
		catch(IOException) {}

		string tag = ReadString(stream, 12);

		if(tag != "SGS.DAT 1.00")
			throw new ArgumentException("Invalid file header.", "stream");

		int fileCount = ReadInt32(stream);

		// Rejects zero, negative counts and the -1 that ReadInt32 returns on a short read.
		if(fileCount <= 0)
			throw new ArgumentException("Invalid file count.", "stream");

		for(int i = 0; i < fileCount; i++)
		{
			string fileName = ReadString(stream, 19);
			bool compressed = !(stream.ReadByte() == 0);
			int dataLength = ReadInt32(stream);
			int originalSize = ReadInt32(stream);
			int dataOffset = ReadInt32(stream);

			if(string.IsNullOrEmpty(fileName) || dataLength <= 0 || originalSize <= 0 || dataOffset <= 0)
				throw new ArgumentException("Invalid file entry.", "stream");

			_files.Add(new PackagedFile(fileName, compressed, dataLength, originalSize, dataOffset, stream));
		}
	}

	private static int ReadInt32(Stream stream)
	{
		int b0 = stream.ReadByte();
		int b1 = stream.ReadByte();
		int b2 = stream.ReadByte();
		int b3 = stream.ReadByte();

		if(b0 < 0 || b1 < 0 || b2 < 0 || b3 < 0)
		{
			return -1;
		}
		else
		{
			// Little-endian; the top bit of the last byte is dropped, so results stay within 0 to
			// int.MaxValue and -1 only marks end of stream.
			return b0 + (b1 << 8) + (b2 << 16) + ((b3 & 0x7F) << 24);
		}
	}

	private static string ReadString(Stream stream, int count)
	{
		byte[] buffer = new byte[count];
		int bytesRead = stream.Read(buffer, 0, count);

		// A short read gives an empty string, which fails the tag comparison and the entry-name
		// check.
		if(bytesRead != count)
		{
			return string.Empty;
		}
		else
		{
			StringBuilder ret = new StringBuilder(count);

			for(int i = 0; i < count; i++)
			{
				// Each byte keeps only its low 7 bits, and the first zero ends the string.
				int b = buffer[i] & 0x7F;

				if(b == 0)
				{
					break;
				}

				ret.Append((char)b);
			}

			return ret.ToString();
		}
	}

	private static void WriteInt32(Stream stream, int value)
	{
		stream.WriteByte((byte)(value & 0xFF));
		stream.WriteByte((byte)(value >> 8 & 0xFF));
		stream.WriteByte((byte)(value >> 16 & 0xFF));
		stream.WriteByte((byte)(value >> 24 & 0xFF));
	}

	/// <summary>
	/// Always writes exactly count bytes: shorter encodings are padded with zeros, and longer ones
	/// are cut at count.
	/// </summary>
	private static void WriteString(Stream stream, string value, int count)
	{
		AsciiEncoding encoder = new AsciiEncoding();
		byte[] buffer = encoder.GetBytes(value);

		for(int i = 0; i < count; i++)
		{
			if(i < buffer.Length)
			{
				stream.WriteByte(buffer[i]);
			}
			else
			{
				stream.WriteByte(0);
			}
		}
	}

	} // End of class Package
//----------
} // End of namespace Norvelio.SGS.DAT
