using System;
using System.Collections.Generic;
using System.Text;

namespace Norvelio.SGS.PCM
{
	/// <summary>
	/// Represents 8-bit unsigned mono PCM sound data (22050 Hz), as a raw .PCM file or as a WAV file.
	/// </summary>
	public sealed class Sound
	{
		/// <summary>
		/// The only rate that is accepted on read and written in headers.
		/// </summary>
		private const int SAMPLE_RATE = 22050;

		private byte[] _samples;
		private SoundFormat _format;

		#region ' Construction '

		/// <summary>
		/// Initializes a new instance of the <see cref="Sound"/> class from the bytes of a .PCM or WAV file.
		/// </summary>
		/// <exception cref="ArgumentException">The bytes are empty, or hold a RIFF header that can not be read or is not 8-bit mono 22050 Hz PCM.</exception>
		public Sound(byte[] bytes, Version version)
		{
			if (bytes == null)
				throw new ArgumentNullException("bytes");
			if (bytes.Length == 0)
				throw new ArgumentException("Sound data is empty.", "bytes");

			// Data starting with "RIFF" is parsed as WAV, and everything else is taken as raw
			// samples.
			if (bytes.Length >= 4 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF")
			{
				_format = SoundFormat.Waveform;
				_samples = ReadWaveformSamples(bytes);
			}
			else
			{
				_format = SoundFormat.PCM;
				_samples = (byte[])bytes.Clone();
			}
		}

		private Sound(byte[] samples, SoundFormat format)
		{
			_samples = samples;
			_format = format;
		}

		#endregion

		/// <summary>
		/// Returns a new <see cref="Sound"/> holding the same samples in the specified format.
		/// </summary>
		public Sound Convert(SoundFormat format, Version version)
		{
			// The new instance shares this sample array. GetBytes still returns a copy for PCM.
			return new Sound(_samples, format);
		}

		public byte[] GetBytes()
		{
			if (_format == SoundFormat.PCM)
				return (byte[])_samples.Clone();

			List<byte> bytes = new List<byte>(44 + _samples.Length);
			bytes.AddRange(Encoding.ASCII.GetBytes("RIFF"));
			// 4 bytes for "WAVE", 24 for the fmt chunk and 8 for the data header make 36. For 1000
			// samples this gives 1036, in a 1044-byte file.
			bytes.AddRange(BitConverter.GetBytes(36 + _samples.Length));
			bytes.AddRange(Encoding.ASCII.GetBytes("WAVEfmt "));
			bytes.AddRange(BitConverter.GetBytes(16));
			bytes.AddRange(BitConverter.GetBytes((short)1)); // PCM
			bytes.AddRange(BitConverter.GetBytes((short)1)); // Mono
			bytes.AddRange(BitConverter.GetBytes(SAMPLE_RATE));
			bytes.AddRange(BitConverter.GetBytes(SAMPLE_RATE)); // Bytes per second
			bytes.AddRange(BitConverter.GetBytes((short)1)); // Block alignment
			bytes.AddRange(BitConverter.GetBytes((short)8)); // Bits per sample
			bytes.AddRange(Encoding.ASCII.GetBytes("data"));
			bytes.AddRange(BitConverter.GetBytes(_samples.Length));
			bytes.AddRange(_samples);
			return bytes.ToArray();
		}

		private static byte[] ReadWaveformSamples(byte[] bytes)
		{
			if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
				throw new ArgumentException("Invalid RIFF header.", "bytes");

			bool hasFormat = false;
			int index = 12;
			while (index + 8 <= bytes.Length)
			{
				string chunkId = Encoding.ASCII.GetString(bytes, index, 4);
				// The size is read as signed. A negative size, or one running past the end, is
				// rejected.
				int chunkSize = BitConverter.ToInt32(bytes, index + 4);
				index += 8;
				if (chunkSize < 0 || chunkSize > bytes.Length - index)
					throw new ArgumentException("Invalid RIFF chunk size.", "bytes");

				if (chunkId == "fmt ")
				{
					// Reads the format tag at offset 0, channels at 2, sample rate at 4 and bits
					// per sample at 14.
					if (chunkSize < 16 || BitConverter.ToInt16(bytes, index) != 1 || BitConverter.ToInt16(bytes, index + 2) != 1 || BitConverter.ToInt32(bytes, index + 4) != SAMPLE_RATE || BitConverter.ToInt16(bytes, index + 14) != 8)
						throw new ArgumentException("Only 8-bit mono PCM sound data at 22050 Hz is supported.", "bytes");
					hasFormat = true;
				}
				else if (chunkId == "data" && hasFormat)
				{
					byte[] samples = new byte[chunkSize];
					Array.Copy(bytes, index, samples, 0, chunkSize);
					return samples;
				}

				// Chunks are padded to an even size.
				index += chunkSize + (chunkSize & 1);
			}

			// Reached when no data chunk follows a valid fmt chunk.
			throw new ArgumentException("Invalid RIFF header.", "bytes");
		}
	}
}
