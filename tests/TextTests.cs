/*
 * Checks the TEXT resource loader and writer, its language detection and its errors, and how
 * compiled WIN programs store Shift-JIS text and ASCII file names. TextResource builds the
 * resource bytes the tests feed to StringResource. The last case packs resources and a program
 * into an SGS.DAT and checks the Unicode text files the game text export writes, with and without
 * graphics-change lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Norvelio.SGS.Text;
using Norvelio.SGS.WIN;
using Xunit;

namespace Tests
{
	public class TextTests
	{
		/// <summary>
		/// Code page 932 is Shift-JIS and 28591 is ISO-8859-1 (Latin-1).
		/// </summary>
		private static readonly Encoding ShiftJis = Encoding.GetEncoding(932);
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		/// <summary>
		/// A TEXT.xx file: font name, language byte, zero-terminated string pointers, zero-terminated strings.
		/// </summary>
		internal static byte[] TextResource(string font, byte language, Encoding encoding, params string[] strings)
		{
			List<byte> bytes = new List<byte>(Encoding.ASCII.GetBytes(font));
			// The font name is zero-padded to a 64-byte header; the language byte at 32 then
			// overwrites part of that padding.
			bytes.AddRange(new byte[64 - bytes.Count]);
			bytes[32] = language;
			// Strings start after the header and n + 1 four-byte pointers; for two strings that is
			// 64 + 12 = 76.
			int offset = 64 + 4 * (strings.Length + 1);
			foreach (string text in strings)
			{
				bytes.AddRange(BitConverter.GetBytes(offset));
				offset += encoding.GetByteCount(text) + 1;
			}
			// A zero pointer ends the pointer table.
			bytes.AddRange(new byte[4]);
			foreach (string text in strings)
			{
				bytes.AddRange(encoding.GetBytes(text));
				bytes.Add(0);
			}
			return bytes.ToArray();
		}

		[Fact]
		public void StringResourceLoadsAndSavesItsStringsAndLanguage()
		{
			byte[] japanese = TextResource("MS Gothic", 0x80, ShiftJis, "ゲームを始める", "Start \\(1)");
			StringResource fromBytes = new StringResource(japanese);
			Assert.Equal(new[] { "ゲームを始める", "Start \\(1)" }, fromBytes.Strings);
			Assert.Equal(Language.Japanese, fromBytes.Language);

			StringResource reloaded = new StringResource(new MemoryStream(fromBytes.GetBytes()));
			Assert.Equal(fromBytes.Strings, reloaded.Strings);
			Assert.Equal(Language.Japanese, reloaded.Language);

			string path = Path.Combine(FormDriver.NewFolder(), "TEXT.SP");
			File.WriteAllBytes(path, TextResource("Arial", 0, Latin1, "¿Jugar?"));
			StringResource spanish = new StringResource(path);
			Assert.Equal(Language.Spanish, spanish.Language);
			Assert.Equal(Language.Spanish, new StringResource(spanish.GetBytes()).Language);
		}

		[Theory]
		[InlineData("TEXT.DH", "Arial", 0x00, "Start", Language.German)]
		[InlineData("TEXT", "MS Goshic", 0x00, "Start", Language.Japanese)]
		[InlineData("TEXT", "Arial", 0xEE, "Start", Language.Spanish)]
		[InlineData("TEXT", "Arial", 0x00, "Señor", Language.Spanish)]
		[InlineData("TEXT", "Arial", 0x00, "Größe", Language.German)]
		[InlineData("TEXT", "Arial", 0x00, "Città", Language.Italian)]
		[InlineData("TEXT", "Arial", 0x00, "Start", Language.English)]
		public void LanguageIsDetectedByExtensionFontLanguageByteThenCharacters(string fileName, string font, byte language, string text, Language expected)
		{
			string path = Path.Combine(FormDriver.NewFolder(), fileName);
			File.WriteAllBytes(path, TextResource(font, language, Latin1, text));
			Assert.Equal(expected, new StringResource(path).Language);
		}

		[Fact]
		public void GivenLanguageWinsOverDetection()
		{
			Assert.Equal(Language.Italian, new StringResource(TextResource("MS Gothic", 0x80, ShiftJis, "はい"), Language.Italian).Language);
		}

		[Fact]
		public void MalformedStringResourcesAreRejected()
		{
			Assert.StartsWith("Invalid font name.", Assert.Throws<ArgumentException>(() => new StringResource(TextResource("Courier", 0, Latin1, "A"))).Message);
			byte[] badPointer = TextResource("Arial", 0, Latin1, "A");
			// Byte 64 is the low byte of the first pointer; 0x50 = 80 lies past the end of this
			// 74-byte resource.
			badPointer[64] = 0x50;
			Assert.StartsWith("Invalid string pointer.", Assert.Throws<ArgumentException>(() => new StringResource(badPointer)).Message);
			// 40 bytes end inside the 64-byte header.
			Assert.StartsWith("Unexpected end of stream.", Assert.Throws<ArgumentException>(() => new StringResource(TextResource("Arial", 0, Latin1, "A").Take(40).ToArray())).Message);
			// U+0100 cannot be encoded once the language is Japanese, so writing fails rather than
			// loading.
			Assert.Throws<InvalidOperationException>(() => new StringResource(TextResource("Arial", 0, Latin1, "A"), Language.Japanese) { Strings = { "\u0100" } }.GetBytes());
		}

		[Fact]
		public void WinStringsKeepShiftJisTextAndAsciiFileNamesByteForByte()
		{
			Program program = new Program("DISPLAY_TEXT \"「こんにちは」\\n\\\"ok\\\"\"\nLOAD_ANM 0 \"ANM\\TITLE.ANM\"");
			Assert.Empty(program.Errors);
			byte[] bytes = program.GetBytes();
			byte[] text = ShiftJis.GetBytes("「こんにちは」\\n\"ok\"");
			Assert.Equal(text, bytes.Skip(1).Take(text.Length).ToArray());
			Assert.Equal(Encoding.ASCII.GetBytes("ANM\\TITLE.ANM"), bytes.Skip(text.Length + 4).Take(13).ToArray());
			Assert.Equal(bytes, new Program(new Program(bytes).GetString()).GetBytes());
		}

		[Fact]
		public void StringsTheCharacterSetCanNotHoldFailTheCompile()
		{
			// Katakana cannot appear in a file name, which is stored as ASCII.
			GenericError error = Assert.Single(new Program("LOAD_ANM 0 \"タイトル.ANM\"").Errors);
			Assert.IsType<InvalidOperationException>(error.InnerException);
			// The euro sign has no Shift-JIS encoding.
			Assert.IsType<InvalidOperationException>(Assert.Single(new Program("DISPLAY_TEXT \"€\"").Errors).InnerException);
		}

		[Fact]
		public void DecomposeExportsGameTextFromTextResourcesAndPrograms()
		{
			byte[] story = new Program(
				"SET_TEXT_TOKEN 1 \"太郎\"\n" +
				"DISPLAY_TEXT \"\\(1)さん、こんにちは。\"\n" +
				"LOAD_ANM 0 \"TITLE.ANM\"\n" +
				"DISPLAY_HOT_ZONE_TEXT 5 100 200 20 3 (\"はい\", \"いいえ\", \"\\(1)\")\n" +
				"DRAW_BMP 0 0 \"BACK.BMP\"\n" +
				"DISPLAY_FREE_FLOATING_TEXT \"おわり\"").GetBytes();
			string dat = FormDriver.MakePackage(new Dictionary<string, byte[]>
			{
				{ "TEXT.US", TextResource("Arial", 0, Latin1, "Start", "Quit") },
				{ "TEXT.JP", TextResource("MS Gothic", 0x80, ShiftJis, "始める", "終了") },
				{ "STORY.WIN", story },
			}, true);
			string folder = Path.GetDirectoryName(dat);

			FormDriver.Decompose(dat, "optProfileExportGameText");
			Assert.Equal(new[] { "Start", "Quit" }, File.ReadAllLines(Path.Combine(folder, "TEXT_US.txt"), Encoding.Unicode));
			Assert.Equal(new[] { "始める", "終了" }, File.ReadAllLines(Path.Combine(folder, "TEXT_JP.txt"), Encoding.Unicode));
			// Each \(1) is replaced by the token text set by SET_TEXT_TOKEN, and the three hot
			// zone strings become separate lines.
			Assert.Equal(new[] { "太郎さん、こんにちは。", "はい", "いいえ", "太郎", "おわり" }, File.ReadAllLines(Path.Combine(folder, "STORY.txt"), Encoding.Unicode));
			Assert.False(File.Exists(Path.Combine(folder, "STORY.WIN")));

			FormDriver.Decompose(dat, "optProfileCustom", form =>
			{
				FormDriver.Find<System.Windows.Forms.CheckBox>(form, "chkOptionExportGameText").Checked = true;
				FormDriver.Find<System.Windows.Forms.CheckBox>(form, "chkOptionExportGameTextWithGraphicsChanges").Checked = true;
			});
			// With graphics changes on, ANM and BMP loads appear as "ANM:" and "BMP:" lines in
			// program order.
			Assert.Equal(new[] { "太郎さん、こんにちは。", "ANM: TITLE.ANM", "はい", "いいえ", "太郎", "BMP: BACK.BMP", "おわり" }, File.ReadAllLines(Path.Combine(folder, "STORY.txt"), Encoding.Unicode));
		}
	}
}
