namespace HttpOpsl
{
	/// <summary>
	/// Gives the translation of a message for a culture; ErrorFactory asks it when the current
	/// language is not the default one.
	/// </summary>
	public interface ResourceProvider
	{
		string Localize(string culture, string message);
	}
}
