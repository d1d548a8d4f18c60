using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Norvelio.SGS.WIN;
using Xunit;

namespace Tests
{
	public class WinProgramTests
	{
		// One operation of each argument kind: frame array, boolean, byte, word, string, palette array,
		// string array, word array, the 0x5B and 0x64 arrays, and labels.
		private const string Listing =
			"start:  SET_BUFFER_PROPERTIES 1 10 20 0x00 0x01 2 0x00 (1:5, 2:5)\n" +
			"        PLAY_MIDI 1 3\n" +
			"        SET_VIEWPORT_POSITION LEFT=320 TOP=240   ; named arguments\n" +
			"        LOAD_ANM 0 \"TITLE.ANM\"\n" +
			"        MODIFY_PALETTE 2 (0:0x10:0x20:0x30, 1:0xFF:0x00:0x80)\n" +
			"        DISPLAY_HOT_ZONE_TEXT 5 100 200 20 3 (\"Yes; sure\", \"No, thanks\", \"Maybe\")\n" +
			"        DISPLAY_HOT_ZONE_TEXT_FROM_FILE 5 100 200 2 (10, 11)\n" +
			"        BUFFER_PROPERTIES_DOUBLE_WORD_ARRAY_OPERATION 0 2 (0x0001:0x0002, 0xFFFF:0x1234)\n" +
			"        PALETTE_SHIFT_OPERATION_64 1 [4:0x01:0x02:0x03]\n" +
			"        JUMP_IF_REGISTER_EQUAL 1 7 done\n" +
			"        JUMP start\n" +
			"done:   STOP\n";

		[Fact]
		public void ListingOfEveryArgumentKindCompilesDecompilesAndCompilesToTheSameBytes()
		{
			Program compiled = new Program(Listing);
			Assert.Empty(compiled.Errors);
			byte[] bytes = compiled.GetBytes();
			// The words 10 and 20 are written low byte first as 10,0 and 20,0. The frame array
			// (1:5, 2:5) becomes the pairs 1,5,2,5, and its element count comes from the earlier
			// argument 2.
			Assert.Equal(new byte[] { 0x0A, 1, 10, 0, 20, 0, 0x00, 0x01, 2, 0x00, 1, 5, 2, 5, 0 }, bytes.Take(15).ToArray());

			Program decompiled = new Program(bytes);
			Assert.Empty(decompiled.Errors);
			string listing = decompiled.GetString();
			Assert.Contains("LOAD_ANM 0 \"TITLE.ANM\"", listing);
			Assert.Contains("(\"Yes; sure\",\"No, thanks\",\"Maybe\")", listing);

			Program recompiled = new Program(listing);
			Assert.Empty(recompiled.Errors);
			// The recompiled listing has a different layout from the original, so only the bytes
			// are compared.
			Assert.Equal(bytes, recompiled.GetBytes());
		}

		[Fact]
		public void DecompileNamesEachAddressAndResolvesJumps()
		{
			// JUMP 0x0004; STOP; STOP; STOP
			Program program = new Program(new byte[] { 0x14, 0x04, 0x00, 0x00, 0x00 });
			Assert.Empty(program.Errors);
			string[] lines = program.GetString().Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
			// JUMP takes the opcode plus a two-byte address, so the next operation starts at
			// 0x0003. Every address is printed as a prefix, and the jump target 0x0004 is shown as
			// an address. Whitespace runs are collapsed before comparing.
			Assert.Equal(new[] { "0x0000: JUMP 0x0004", "0x0003: STOP", "0x0004: STOP" }, lines.Select(l => System.Text.RegularExpressions.Regex.Replace(l, @"\s+", " ")));
		}

		[Theory]
		[InlineData(new byte[] { 0x14, 0x40, 0x00, 0x00 }, "Jump address 0x0040 out of range")]
		[InlineData(new byte[] { 0x23, 0x02, 0x00 }, "Value 2 is outside the acceptable range of 8 to 128")]
		[InlineData(new byte[] { 0x13, 0x01 }, "Invalid value for argument HUNDREDTH_SECONDS of operation SLEEP")]
		[InlineData(new byte[] { 0x4A, 0x41, 0x42 }, "Invalid value for argument FILE of operation LOAD_WIN")]
		public void DecompileErrorsAreReportedNotThrown(byte[] bytes, string message)
		{
			// Each byte stream has a fault, such as the jump to 0x0040 in a four-byte program. The
			// constructor must finish and report the fault instead of throwing.
			Program program = new Program(bytes);
			Assert.Contains(program.Errors, e => e.Message.Contains(message));
		}

		[Theory]
		[InlineData("FLY 1", "Unknown operation \"FLY\" encountered at line 1.")]
		[InlineData("SLEEP 1 2", "1 arguments expected but 2 arguments encountered at line 1.")]
		[InlineData("SLEEP", "Argument 0 (HUNDREDTH_SECONDS) not specified at line 1.")]
		[InlineData("SET_FONT_SIZE 200", "Argument 0 (HEIGHT) value (200) is outside the acceptable range of 8 to 128 at line 1.")]
		[InlineData("FADE_IN 0x100 5", "Argument 0 (COLOR) value (0x100) is outside the acceptable range of 0x00 to 0xFF at line 1.")]
		[InlineData("MODIFY_PALETTE 2 (0:0x10:0x20:0x30)", "Argument 1 (PALETTE) does not contain the correct number of elements (2) as specified by argument 0 (COLORS) at line 1.")]
		[InlineData("JUMP nowhere", "Undefined label \"nowhere\" at line 1.")]
		[InlineData("here: STOP\nhere: STOP", "Attempt to redefine label \"here\" at line 2.")]
		[InlineData("SET_BUFFER_PROPERTIES 1 2 3 0 0 1 0 (1:1", "Unmatched '(' encountered at line 1.")]
		[InlineData("SET_BUFFER_PROPERTIES 1 2 3 0 0 1 0 (1:1]", "Unmatched '[' encountered at line 1.")]
		public void CompileErrorsNameTheLineAndTheFault(string code, string message)
		{
			Program program = new Program(code);
			CompileError error = Assert.IsType<CompileError>(Assert.Single(program.Errors));
			Assert.Equal(message, error.Message);
			Assert.True(error.IsError);
			// When compilation fails, GetBytes returns only the single byte 0x00.
			Assert.Equal(new byte[] { 0x00 }, program.GetBytes());
		}

		[Fact]
		public void OperationNewerThanTheVersionCompilesWithAWarning()
		{
			// Compiling for V6 an operation the version does not support gives a warning, with
			// IsError false, rather than an error.
			Program program = new Program("DRAW_BMP 0 0 \"BACK.BMP\"", Norvelio.SGS.Version.V6);
			CompileError warning = (CompileError)Assert.Single(program.Errors);
			Assert.False(warning.IsError);
			Assert.StartsWith("Operation \"DRAW_BMP\" not supported", warning.Message);
			// The unsupported operation is still written, with its opcode 0x7B first.
			Assert.Equal(0x7B, program.GetBytes()[0]);
		}

		[Fact]
		public void ByteArrayItemRefusesWhatIsNoByteWithoutThrowing()
		{
			ByteArrayArgumentItem item = new ByteArrayArgumentItem(7);
			Assert.False(item.TrySetValue("seven"));
			// Neither a non-numeric string nor a value of 2^40, far above a byte's range, is
			// accepted, and both leave the constructor's value of 7 in place.
			Assert.False(item.TrySetValue(1L << 40));
			Assert.Equal(7, item.Value);
		}

		[Fact]
		public void DecomposeWritesACodeListingForEachWin()
		{
			byte[] win = new Program("SET_FONT_SIZE 16\nDISPLAY_TEXT \"Hello\"").GetBytes();
			string dat = FormDriver.MakePackage(new Dictionary<string, byte[]> { { "START.WIN", win } }, true);

			// The custom profile is chosen, with WIN extraction turned off and code export turned
			// on.
			List<string> log = FormDriver.Decompose(dat, "optProfileCustom", form =>
			{
				FormDriver.Find<System.Windows.Forms.CheckBox>(form, "chkOptionExtractWIN").Checked = false;
				FormDriver.Find<System.Windows.Forms.CheckBox>(form, "chkOptionExportCode").Checked = true;
			});

			Assert.Contains("Exporting .CODE file: START.code", log);
			// The .code file is written as UTF-16 text next to the package.
			string code = File.ReadAllText(Path.Combine(Path.GetDirectoryName(dat), "START.code"), Encoding.Unicode);
			Assert.Equal(win, new Program(code).GetBytes());
			// Because WIN extraction was off, no START.WIN file may appear beside the package.
			Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(dat), "START.WIN")));
		}
	}
}
