namespace Norvelio.SGS.Text
{
	/// <summary>
	/// Specifies a language available to song titles, story text, and announcer text.
	/// </summary>
	public enum Language
	{
		/// <summary>
		/// Japanese is zero, so it is this enum's default value.
		/// </summary>
		Japanese = 0,
		English,
		Italian,
		German,
		Spanish
	}
}
