/*
 * Checks that ANM animations keep their frames, palettes, positions and pixels across construction
 * from a GIF or bitmap, editing, saving with and without RLE, and reloading from a path, a stream
 * or bytes. Pixels are compared as row-major RGB values so alpha differences never fail a
 * comparison. Further cases cover palette application, odd frame widths, tall RLE frames and the
 * errors for corrupted data. The last case packs an animation into an SGS.DAT and drives the main
 * form to export each frame as an image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Norvelio.SGS.ANM;
using Xunit;

namespace Tests
{
	public class AnimationTests
	{
		// A two-frame 8x4 GIF: red with a green pixel at (1,1), then yellow with a red pixel at (2,3).
		private const string TwoFrameGif = "R0lGODlhCAAEAPEAAP8AAAD/AP///wAAACH5BAAKAAAAIf8LTkVUU0NBUEUyLjADAQAAACH/C0ltYWdlTWFnaWNrDWdhbW1hPTAuNDU0NTUALAAAAAAIAAQAAAIFhH+By10AIfkEAAoAAAAh/wtJbWFnZU1hZ2ljaw1nYW1tYT0wLjQ1NDU1ACwAAAAACAAEAIH//wD/AAD///8AAAACBYSPqRlZADs=";

		/// <summary>
		/// Decodes the embedded base64 GIF into an Image and builds a two-frame Animation from it.
		/// </summary>
		internal static Animation FromGif()
		{
			return new Animation(Image.FromStream(new MemoryStream(Convert.FromBase64String(TwoFrameGif))));
		}

		/// <summary>
		/// Row-major list of each pixel's RGB, with the alpha byte masked off by &amp; 0xFFFFFF.
		/// </summary>
		private static int[] Pixels(Bitmap bitmap)
		{
			List<int> pixels = new List<int>();
			for (int y = 0; y < bitmap.Height; y++)
				for (int x = 0; x < bitmap.Width; x++)
					pixels.Add(bitmap.GetPixel(x, y).ToArgb() & 0xFFFFFF);
			return pixels.ToArray();
		}

		private static Bitmap Filled(int width, int height, Color color)
		{
			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
				graphics.Clear(color);
			return bitmap;
		}

		[Fact]
		public void AnimationFromTwoFrameGifReadsBackPixelForPixelWithAndWithoutRle()
		{
			Animation animation = FromGif();
			Assert.Equal(2, animation.Frames.Count);
			Assert.Equal(new Size(8, 4), animation.Size);
			Assert.Equal(Color.Lime.ToArgb(), animation.Frames[0].Bitmap.GetPixel(1, 1).ToArgb());
			Assert.Equal(Color.Yellow.ToArgb(), animation.Frames[1].Bitmap.GetPixel(0, 0).ToArgb());

			// The same animation is saved and reloaded once with RLE on and once with it off.
			foreach (bool rle in new[] { true, false })
			{
				animation.RLE = rle;
				string path = Path.Combine(FormDriver.NewFolder(), "A.ANM");
				File.WriteAllBytes(path, animation.GetBytes());
				Animation fromFile = new Animation(path);
				// The stream constructor is given the byte length explicitly, taken from the file
				// size.
				Animation fromStream = new Animation(new FileStream(path, FileMode.Open, FileAccess.Read), (int)new FileInfo(path).Length);
				Assert.Equal(rle, fromFile.RLE);
				Assert.Equal(animation.Palette.Entries.Select(c => c.ToArgb() & 0xFFFFFF), fromStream.Palette.Entries.Select(c => c.ToArgb() & 0xFFFFFF));
				for (int i = 0; i < 2; i++)
				{
					Assert.Equal(Pixels(animation.Frames[i].Bitmap), Pixels(fromFile.Frames[i].Bitmap));
					Assert.Equal(Pixels(animation.Frames[i].Bitmap), Pixels(fromStream.Frames[i].Bitmap));
				}
			}
		}

		[Fact]
		public void FramesCanBeAddedInsertedMovedAndRemoved()
		{
			Animation animation = FromGif();
			// A 4x2 frame placed at (16, 8) grows the animation to 16 + 4 = 20 by 8 + 2 = 10.
			Frame added = animation.AddFrames(Filled(4, 2, Color.Lime), 16, 8);
			Assert.Equal(new Size(20, 10), animation.Size);
			Assert.Equal(16, added.Left);
			Assert.Equal(8, added.Top);
			// Order becomes red, GIF frame 0, GIF frame 1, lime; moving red to index 4 and
			// removing index 0 leaves yellow, lime, red, matching the assertions below.
			animation.InsertFrames(0, Filled(4, 4, Color.Red));
			animation.MoveFrame(0, 4);
			animation.RemoveFrame(0);

			Animation saved = new Animation(animation.GetBytes());
			Assert.Equal(new[] { Color.Yellow, Color.Lime, Color.Red }.Select(c => c.ToArgb()), saved.Frames.Select(f => f.Bitmap.GetPixel(0, 0).ToArgb()));
			Assert.Equal(new[] { 0, 16, 0 }, saved.Frames.Select(f => f.Left));
			Assert.Equal(new Size(20, 10), saved.Size);

			Animation single = new Animation(Filled(4, 4, Color.Red));
			// An animation with a single frame refuses to lose it.
			Assert.Throws<InvalidOperationException>(() => single.RemoveFrame(0));
		}

		[Fact]
		public void ApplyPaletteMatchesColorsOrKeepsIndexes()
		{
			Animation animation = FromGif();
			ColorPalette palette = animation.Palette;
			int red = Array.FindIndex(palette.Entries, c => c.ToArgb() == Color.Red.ToArgb());
			// The entry that held pure red becomes navy (0, 0, 128) and every other entry becomes
			// (250, 10, 10).
			for (int i = 0; i < palette.Entries.Length; i++)
				palette.Entries[i] = (i == red) ? Color.FromArgb(0, 0, 128) : Color.FromArgb(250, 10, 10);

			Animation kept = new Animation(animation.GetBytes());
			// KeepIndexes leaves pixel (0, 0), which used the red entry, on that index, so it now
			// shows navy.
			kept.ApplyPalette(palette, PaletteApplicationMethod.KeepIndexes);
			Assert.Equal(Color.FromArgb(0, 0, 128).ToArgb(), kept.Frames[0].Bitmap.GetPixel(0, 0).ToArgb());

			// ClosestMatch re-maps the red pixel to the nearest new color, and (250, 10, 10) is
			// far nearer to red than navy is.
			animation.ApplyPalette(palette, PaletteApplicationMethod.ClosestMatch);
			Assert.Equal(Color.FromArgb(250, 10, 10).ToArgb(), animation.Frames[0].Bitmap.GetPixel(0, 0).ToArgb());
		}

		[Fact]
		public void FramesWhoseWidthIsNoMultipleOf4KeepTheirPixels()
		{
			// Each of the 18 pixels gets a distinct color, so any misplaced pixel changes the
			// comparison.
			Bitmap image = new Bitmap(6, 3);
			for (int y = 0; y < 3; y++)
				for (int x = 0; x < 6; x++)
					image.SetPixel(x, y, Color.FromArgb(10 + 40 * x, 20 + 80 * y, 100));
			int[] expected = Pixels(image);
			Animation animation = new Animation(image);
			Assert.Equal(expected, Pixels(animation.Frames[0].Bitmap));

			ColorPalette reversed = animation.Palette;
			// Reversing the palette moves every color to a new index; ClosestMatch must still find
			// each exact color.
			Array.Reverse(reversed.Entries);
			animation.ApplyPalette(reversed, PaletteApplicationMethod.ClosestMatch);
			Assert.Equal(expected, Pixels(animation.Frames[0].Bitmap));

			foreach (bool rle in new[] { true, false })
			{
				animation.RLE = rle;
				Bitmap saved = new Animation(animation.GetBytes()).Frames[0].Bitmap;
				// With RLE the reloaded frame is 8 pixels wide and without it 6; only the first 6
				// columns are compared.
				Assert.Equal(rle ? 8 : 6, saved.Width);
				// i % 6 and i / 6 walk the 6x3 area row by row, skipping any extra columns.
				Assert.Equal(expected, Enumerable.Range(0, 18).Select(i => saved.GetPixel(i % 6, i / 6).ToArgb() & 0xFFFFFF));
			}
		}

		[Fact]
		public void RleRunsLongerThan255RowsReadBack()
		{
			// 700 identical rows make runs much longer than 255, with one lime pixel breaking them
			// at row 300.
			Bitmap tall = Filled(8, 700, Color.Red);
			tall.SetPixel(5, 300, Color.Lime);
			Animation animation = new Animation(tall);
			Animation saved = new Animation(animation.GetBytes());
			Assert.True(saved.RLE);
			Assert.Equal(Pixels(animation.Frames[0].Bitmap), Pixels(saved.Frames[0].Bitmap));
			Assert.Equal(Color.Lime.ToArgb(), saved.Frames[0].Bitmap.GetPixel(5, 300).ToArgb());
		}

		[Fact]
		public void MalformedAnimationsAreRejected()
		{
			byte[] bytes = FromGif().GetBytes();
			// Cutting the data in half must fail as a premature end rather than produce a partial
			// animation.
			Assert.StartsWith("Unexpected end of animation stream", Assert.Throws<ArgumentException>(() => new Animation(bytes.Take(bytes.Length / 2).ToArray())).Message);

			byte[] badOffset = (byte[])bytes.Clone();
			// A single changed byte must be reported as an invalid frame offset.
			badOffset[0x308] = 0x01;
			Assert.StartsWith("Invalid frame offset in animation stream.", Assert.Throws<ArgumentException>(() => new Animation(badOffset)).Message);

			byte[] noFrames = (byte[])bytes.Clone();
			// Zeroing this byte must be reported as an invalid frame count.
			noFrames[0x300] = 0;
			Assert.StartsWith("Invalid number of frames in animation stream.", Assert.Throws<ArgumentException>(() => new Animation(noFrames)).Message);
		}

		[Fact]
		public void DecomposeExportsEachFrameInTheChosenFormat()
		{
			Animation animation = FromGif();
			string dat = FormDriver.MakePackage(new Dictionary<string, byte[]> { { "TITLE.ANM", animation.GetBytes() } }, true);
			string folder = Path.GetDirectoryName(dat);

			foreach (string format in new[] { ".BMP", ".GIF", ".PNG" })
			{
				// The graphics-only profile is chosen and the export format is set through the
				// combo box text.
				List<string> log = FormDriver.Decompose(dat, "optProfileExportGraphicsOnly", form => FormDriver.Find<System.Windows.Forms.ComboBox>(form, "cboGraphicsFormat").Text = format);
				Assert.Contains("Exporting " + format + " file: TITLE_2" + format.ToLowerInvariant(), log);
				for (int i = 0; i < 2; i++)
				{
					using (Bitmap exported = new Bitmap(Path.Combine(folder, "TITLE_" + (i + 1) + format.ToLowerInvariant())))
						Assert.Equal(Pixels(animation.Frames[i].Bitmap), Pixels(exported));
				}
			}
			// A graphics-only export writes images but leaves no extracted ANM file behind.
			Assert.False(File.Exists(Path.Combine(folder, "TITLE.ANM")));
		}
	}
}
