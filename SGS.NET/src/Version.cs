/*
 * Gives names to byte-sized codes, and many of them share a value: F40, V16, GuynarockR, M1 and
 * SGS98 are all 0x62. The SGS-prefixed members repeat codes that other names already use. The
 * define is needed because SuppressMessage is conditional on CODE_ANALYSIS and is dropped without
 * it.
 */
#define CODE_ANALYSIS

using System.Diagnostics.CodeAnalysis;

namespace Norvelio.SGS
{
	/// <summary>
	/// Since names share values, comparisons and switches cannot tell aliases apart, and ToString
	/// on a shared value may return any one of its names.
	/// </summary>
	public enum Version
	{
		Unrestricted = 0x00,
		V6 = 0x4B,
		V8 = 0x51,
		V10 = 0x54,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
		GTS = 0x58,
		V12 = 0x5A,
		F40 = 0x62,
		V16 = 0x62,
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly")]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
		GuynarockR = 0x62,
		M1 = 0x62,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
		CTR = 0x63,
		F50 = 0x65,
		M1International = 0x69,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
		GTB = 0x6C,
		V16International = 0x6C,
		GT1Demo = 0x6C,
		Typing = 0x76,
		M5 = 0x78,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
		RSR = 0x7A,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
		GTSLimitedEdition = 0x7B,
		V6R = 0x7B,
		V8R = 0x7B,
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly")]
		RSRDVD = 0x7B,
		SGS75 = 0x4B,
		SGS81 = 0x51,
		SGS84 = 0x54,
		SGS88 = 0x58,
		SGS90 = 0x5A,
		SGS98 = 0x62,
		SGS99 = 0x63,
		SGS101 = 0x65,
		SGS105 = 0x69,
		SGS108 = 0x6C,
		SGS118 = 0x76,
		SGS120 = 0x78,
		SGS122 = 0x7A,
		SGS123 = 0x7B
	}
}
