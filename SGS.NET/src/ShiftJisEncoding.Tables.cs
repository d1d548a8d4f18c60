using System.Text;

namespace Norvelio.SGS
{
	internal partial class ShiftJisEncoding
	{
		#region ' Construction '

		/// <summary>
		/// Fills the decoding and encoding tables from the platform's code page 932 codec. A mapping is only
		/// kept where the codec decodes the bytes to a character that it encodes back to the same bytes.
		/// </summary>
		static ShiftJisEncoding()
		{
			// Throws if the platform provides no code page 932.
			Encoding codec = Encoding.GetEncoding(932);
			DECODING_ARRAY = new int[0x100][];
			ENCODING_ARRAY = new int[0x10000];
			for (int i = 0; i < ENCODING_ARRAY.Length; i++)
			{
				ENCODING_ARRAY[i] = -1;
			}

			for (int lead = 0; lead < 0x100; lead++)
			{
				// Each lead byte gets a 0xC0-entry row indexed by trail - 0x40. Every other byte
				// gets a one-entry row.
				bool isLeadByte = (lead >= 0x81 && lead <= 0x9F) || (lead >= 0xE0 && lead <= 0xFC);
				if (!isLeadByte)
				{
					DECODING_ARRAY[lead] = new int[] { Map(codec, new byte[] { (byte)lead }, lead) };
					continue;
				}

				DECODING_ARRAY[lead] = new int[0xC0];
				for (int trail = 0x40; trail < 0x100; trail++)
				{
					DECODING_ARRAY[lead][trail - 0x40] = Map(codec, new byte[] { (byte)lead, (byte)trail }, (lead << 8) | trail);
				}
			}
		}

		#endregion

		private static int Map(Encoding codec, byte[] bytes, int encoded)
		{
			string decoded = codec.GetString(bytes);
			if (decoded.Length != 1)
				return '?';

			byte[] encodedBytes = codec.GetBytes(decoded);
			// Sequences are one or two bytes long, so comparing the first and last byte covers the
			// whole sequence.
			if (encodedBytes.Length != bytes.Length || encodedBytes[0] != bytes[0] || encodedBytes[encodedBytes.Length - 1] != bytes[bytes.Length - 1])
				return '?';

			// A char that several sequences decode to keeps the last one visited, which is the
			// highest lead and trail.
			ENCODING_ARRAY[decoded[0]] = encoded;
			return decoded[0];
		}
	}
}
