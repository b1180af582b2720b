namespace QuadeRix
{
	/// <summary>
	/// The role of the form-post component's wrapper (ConnectionSettings11, over
	/// PathAndCryptoSupport); nothing calls a member through it.
	/// </summary>
	internal interface SettingsBase
	{
	}
}
