/*
 * Checks conversion of raw 8-bit PCM to a RIFF wave and back, rejection of empty, truncated or
 * stereo wave data, and the form's export of each packaged PCM as a .wav file alongside a logged
 * error for an unreadable one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Norvelio.SGS.PCM;
using Xunit;
using Version = Norvelio.SGS.Version;

namespace Tests
{
	public class SoundTests
	{
		// One second of a 441 Hz square wave, 8-bit unsigned.
		private static readonly byte[] Tone = Enumerable.Range(0, 22050).Select(i => (byte)((i / 25) % 2 == 0 ? 0xC0 : 0x40)).ToArray();

		[Fact]
		public void PcmConvertsToWaveAndBack()
		{
			byte[] wave = new Sound(Tone, Version.V6).Convert(SoundFormat.Waveform, Version.Unrestricted).GetBytes();
			Assert.Equal("RIFF", Encoding.ASCII.GetString(wave, 0, 4));
			Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(wave, 8, 8));
			// Canonical wave header fields: format 1 at offset 22, sample rate at 24, bits per
			// sample at 34, data length at 40, samples from 44.
			Assert.Equal(1, BitConverter.ToInt16(wave, 22));
			Assert.Equal(22050, BitConverter.ToInt32(wave, 24));
			Assert.Equal(8, BitConverter.ToInt16(wave, 34));
			Assert.Equal(Tone.Length, BitConverter.ToInt32(wave, 40));
			Assert.Equal(Tone, wave.Skip(44).ToArray());

			Assert.Equal(Tone, new Sound(wave, Version.V6).Convert(SoundFormat.PCM, Version.V6).GetBytes());
		}

		[Fact]
		public void EmptyOrUnreadableRiffDataIsRejected()
		{
			Assert.Throws<ArgumentException>(() => new Sound(new byte[0], Version.V6));
			byte[] wave = new Sound(Tone, Version.V6).Convert(SoundFormat.Waveform, Version.V6).GetBytes();
			// 30 bytes stop partway through the format header.
			Assert.Throws<ArgumentException>(() => new Sound(wave.Take(30).ToArray(), Version.V6));
			byte[] stereo = (byte[])wave.Clone();
			// Setting the channel count to 2 must be refused.
			stereo[22] = 2;
			Assert.Throws<ArgumentException>(() => new Sound(stereo, Version.V6));
		}

		[Fact]
		public void DecomposeExportsEachPcmAsWave()
		{
			string dat = FormDriver.MakePackage(new Dictionary<string, byte[]> { { "TONE.PCM", Tone }, { "RIFF.PCM", Encoding.ASCII.GetBytes("RIFF....") } }, true);

			List<string> log = FormDriver.Decompose(dat, "optProfileExportGraphicsAndSounds", form => FormDriver.Find<System.Windows.Forms.ComboBox>(form, "cboVersion").SelectedIndex = 13);

			byte[] wave = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(dat), "TONE.wav"));
			Assert.Equal(Tone, wave.Skip(44).ToArray());
			// A file that starts with "RIFF" but holds no valid wave is logged as an error while
			// the other file is still exported.
			Assert.Contains("ERROR: Invalid .PCM file format: RIFF.PCM", log);
			Assert.Contains("1 error occured during processing.", log);
		}
	}
}
