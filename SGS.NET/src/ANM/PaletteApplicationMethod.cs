namespace Norvelio.SGS.ANM
{
	/// <summary>
	/// Specifies the method used when applying a palette to an indexed image.
	/// </summary>
	public enum PaletteApplicationMethod
	{
		/// <summary>
		/// Every available color is mapped to the closest-matching color.
		/// </summary>
		ClosestMatch = 0,

		/// <summary>
		/// Every color is mapped to a specific location in the target palette.
		/// </summary>
		KeepIndexes
	}
}
