#define CODE_ANALYSIS

using System.Diagnostics.CodeAnalysis;

namespace Norvelio.SGS.PCM
{
	/// <summary>
	/// Specifies a format used to encode 8-bit unsigned PCM sound data.
	/// </summary>
	public enum SoundFormat
	{
		/// <summary>
		/// The sound data is stored in raw PCM format (no header data).
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
		PCM = 0,

		/// <summary>
		/// The sound data is stored in WAV format (with a RIFF WAVE header).
		/// </summary>
		Waveform
	}
}
