/*
 * Checks the SGS.DAT package reader, writer and decompressor against a hand-built file, round
 * trips, and the rules for adding and removing files. HandMadePackage lays out a 16-byte header
 * and count, one 32-byte entry per file, then the stored data in entry order. Other cases corrupt
 * the header or compressed data and expect ArgumentException with the given message prefix. The
 * final cases build packages with FormDriver and run the main form's profiles to check which files
 * are extracted, whether they come out stored or decompressed, and how a missing or invalid path
 * is logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Norvelio.SGS.DAT;
using Xunit;

namespace Tests
{
	public class PackageTests
	{
		/// <summary>
		/// An SGS.DAT written by hand: header, file count, 32-byte entries, then the stored data.
		/// </summary>
		private static byte[] HandMadePackage(params Tuple<string, bool, byte[], int>[] files)
		{
			// The 12-character header plus the 4-byte count fill the first 16 bytes.
			List<byte> bytes = new List<byte>(Encoding.ASCII.GetBytes("SGS.DAT 1.00"));
			bytes.AddRange(BitConverter.GetBytes(files.Length));
			// Data begins after the header and every entry; for two files that is 16 + 64 = 80.
			int offset = 16 + 32 * files.Length;
			foreach (Tuple<string, bool, byte[], int> file in files)
			{
				// Each entry is a 19-byte zero-padded name, a compressed flag, stored size,
				// original size and data offset: 19 + 1 + 4 + 4 + 4 = 32 bytes.
				byte[] name = new byte[19];
				Encoding.ASCII.GetBytes(file.Item1).CopyTo(name, 0);
				bytes.AddRange(name);
				bytes.Add((byte)(file.Item2 ? 1 : 0));
				bytes.AddRange(BitConverter.GetBytes(file.Item3.Length));
				bytes.AddRange(BitConverter.GetBytes(file.Item4));
				bytes.AddRange(BitConverter.GetBytes(offset));
				// Each file's data follows the previous one, so its offset is the running sum of
				// earlier stored sizes.
				offset += file.Item3.Length;
			}
			foreach (Tuple<string, bool, byte[], int> file in files)
				bytes.AddRange(file.Item3);
			return bytes.ToArray();
		}

		[Fact]
		public void OpenListsFilesAndDecompressesOverlappingCopies()
		{
			// Flags 0x10: three literals, then a copy of 9 bytes from 3 back (reaching into itself), then a literal.
			byte[] compressed = { 0x10, (byte)'a', (byte)'b', (byte)'c', 0x03, 0x80, (byte)'X' };
			byte[] plain = Encoding.ASCII.GetBytes("plain");
			// The fourth tuple item is the original size: 3 literals + 9 copied + 1 literal = 13.
			byte[] bytes = HandMadePackage(Tuple.Create("ANM\\A.ANM", true, compressed, 13), Tuple.Create("B.PCM", false, plain, 5));

			using (Package package = new Package(new MemoryStream(bytes)))
			{
				Assert.Equal(new[] { "ANM\\A.ANM", "B.PCM" }, package.Files.Select(f => f.FileName));
				PackagedFile a = package.Files[0];
				Assert.True(a.Compressed);
				Assert.Equal(7, a.StoredSize);
				Assert.Equal(13, a.OriginalSize);
				Assert.Equal(compressed, a.GetStoredBytes());
				Assert.Equal("abcabcabcabcX", Encoding.ASCII.GetString(a.GetOriginalBytes()));
				Assert.False(package.Files[1].Compressed);
				Assert.Equal(plain, package.Files[1].GetOriginalBytes());
			}
		}

		[Fact]
		public void MalformedPackagesAndCompressedDataAreRejected()
		{
			byte[] bytes = HandMadePackage(Tuple.Create("A.BIN", true, new byte[] { 0x40, (byte)'a', 0x02, 0x10 }, 3));
			using (Package package = new Package(new MemoryStream(bytes)))
			{
				// The copy reaches 2 bytes back when only 1 byte has been written.
				Assert.Throws<ArgumentException>(() => package.Files[0].GetOriginalBytes());
			}

			byte[] badHeader = (byte[])bytes.Clone();
			// Byte 8 falls inside the version text of the header, turning "1.00" into "2.00".
			badHeader[8] = (byte)'2';
			Assert.StartsWith("Invalid file header.", Assert.Throws<ArgumentException>(() => new Package(new MemoryStream(badHeader))).Message);
			byte[] noFiles = bytes.Take(16).ToArray();
			// With a single file the count's low byte is 1, so zeroing it makes the count 0.
			noFiles[12] = 0;
			Assert.StartsWith("Invalid file count.", Assert.Throws<ArgumentException>(() => new Package(new MemoryStream(noFiles))).Message);
		}

		[Fact]
		public void BuiltPackageReopensWithEveryFileByteForByte()
		{
			// A fixed seed keeps the noise identical on every run.
			Random random = new Random(7);
			byte[] noise = new byte[20000];
			random.NextBytes(noise);
			// 1000 repetitions of one line give data the compressor should shrink far below its
			// size.
			byte[] repetitive = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("DISPLAY_TEXT \"Hello\"\n", 1000)));
			string folder = FormDriver.NewFolder();
			Directory.CreateDirectory(Path.Combine(folder, "ANM"));
			File.WriteAllBytes(Path.Combine(folder, "START.WIN"), repetitive);
			File.WriteAllBytes(Path.Combine(folder, "ANM", "NOISE.ANM"), noise);
			File.WriteAllBytes(Path.Combine(folder, "ANM", "RAW.ANM"), repetitive);
			File.WriteAllBytes(Path.Combine(folder, "EXTRA.BIN"), noise);

			using (Package package = new Package())
			{
				package.AddFile(Path.Combine(folder, "START.WIN"), true);
				package.AddFile(Path.Combine(folder, "ANM", "NOISE.ANM"), true);
				package.AddFile(Path.Combine(folder, "ANM", "RAW.ANM"));
				package.AddFile(Path.Combine(folder, "EXTRA.BIN"));
				package.RemoveFile(3);
				package.RemoveFile("anm\\raw.anm");
				package.Save(Path.Combine(folder, "SGS.DAT"));
			}
			// Dispose has released what Save wrote.
			File.Open(Path.Combine(folder, "SGS.DAT"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

			using (Package package = new Package(Path.Combine(folder, "SGS.DAT")))
			{
				Assert.Equal(new[] { "START.WIN", "ANM\\NOISE.ANM" }, package.Files.Select(f => f.FileName));
				// Only the two files added with compression survive the removals.
				Assert.True(package.Files.All(f => f.Compressed));
				Assert.Equal(repetitive, package.Files[0].GetOriginalBytes());
				// The repeated text must be stored in under a fifth of its original length.
				Assert.True(package.Files[0].StoredSize < repetitive.Length / 5);
				Assert.Equal(noise, package.Files[1].GetOriginalBytes());
			}
		}

		[Fact]
		public void AddAndRemoveKeepTheirRules()
		{
			string folder = FormDriver.NewFolder();
			string other = FormDriver.NewFolder();
			File.WriteAllBytes(Path.Combine(folder, "A.BIN"), new byte[] { 1 });
			File.WriteAllBytes(Path.Combine(folder, "EMPTY.BIN"), new byte[0]);
			// This name is 21 characters, longer than the 19-byte name field of the entry layout.
			File.WriteAllBytes(Path.Combine(folder, "TWENTY_CHARACTERS.BIN"), new byte[] { 1 });
			File.WriteAllBytes(Path.Combine(other, "B.BIN"), new byte[] { 1 });

			using (Package package = new Package())
			{
				package.AddFile(Path.Combine(folder, "A.BIN"));
				Assert.StartsWith("Relative file name portion of path exceeds", Assert.Throws<ArgumentException>(() => package.AddFile(Path.Combine(folder, "TWENTY_CHARACTERS.BIN"))).Message);
				Assert.StartsWith("File is zero bytes in size.", Assert.Throws<ArgumentException>(() => package.AddFile(Path.Combine(folder, "EMPTY.BIN"))).Message);
				// A file outside the folder of the first added file is refused.
				Assert.StartsWith("File is not located in the same directory", Assert.Throws<ArgumentException>(() => package.AddFile(Path.Combine(other, "B.BIN"))).Message);
				// The only remaining file cannot be removed, and the failed adds leave just A.BIN.
				Assert.Throws<InvalidOperationException>(() => package.RemoveFile(0));
				Assert.Single(package.Files);
			}
		}

		[Fact]
		public void DecomposeExtractsStoredOrDecompressedFilesIntoTheirFolders()
		{
			byte[] anm = Encoding.ASCII.GetBytes(new string('a', 3000));
			byte[] pcm = Encoding.ASCII.GetBytes(new string('p', 3000));
			byte[] other = Encoding.ASCII.GetBytes(new string('o', 3000));
			string dat = FormDriver.MakePackage(new Dictionary<string, byte[]> { { "OTHER.BIN", other }, { "ANM\\A.ANM", anm }, { "B.PCM", pcm } }, true);
			string folder = Path.GetDirectoryName(dat);
			byte[] stored;
			using (Package package = new Package(dat))
				stored = package.Files[1].GetStoredBytes();

			List<string> log = FormDriver.Decompose(dat, "optProfileExtractOnly");
			// Extract-only writes the stored, still compressed bytes.
			Assert.Equal(stored, File.ReadAllBytes(Path.Combine(folder, "ANM", "A.ANM")));
			Assert.Contains("Processing completed sucessfully.", log);

			FormDriver.Decompose(dat, "optProfileExtractAndDecompress");
			Assert.Equal(anm, File.ReadAllBytes(Path.Combine(folder, "ANM", "A.ANM")));
			Assert.Equal(pcm, File.ReadAllBytes(Path.Combine(folder, "B.PCM")));
			Assert.Equal(other, File.ReadAllBytes(Path.Combine(folder, "OTHER.BIN")));

			// Deleting these two files first makes the next run show whether it recreates them.
			File.Delete(Path.Combine(folder, "B.PCM"));
			File.Delete(Path.Combine(folder, "OTHER.BIN"));
			FormDriver.Decompose(dat, "optProfileCustom", form =>
			{
				FormDriver.Find<System.Windows.Forms.CheckBox>(form, "chkOptionExtractPCM").Checked = false;
				FormDriver.Find<System.Windows.Forms.CheckBox>(form, "chkOptionExtractOther").Checked = false;
			});
			Assert.False(File.Exists(Path.Combine(folder, "B.PCM")));
			Assert.False(File.Exists(Path.Combine(folder, "OTHER.BIN")));
		}

		[Fact]
		public void DecomposeLogsAMissingPathOrAFileThatIsNoPackage()
		{
			string folder = FormDriver.NewFolder();
			string missing = Path.Combine(folder, "SGS.DAT");
			Assert.Contains("ERROR: File not found: " + missing, FormDriver.Decompose(missing, "optProfileExtractAndDecompress"));

			File.WriteAllText(missing, "not a package");
			Assert.Contains("ERROR: Invalid file format: " + missing, FormDriver.Decompose(missing, "optProfileExtractAndDecompress"));
			// Opening the file exclusively proves the form released its handle after the failed
			// run.
			File.Open(missing, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
		}
	}
}
