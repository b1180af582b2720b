namespace QuadeRix
{
	/// <summary>
	/// Builds the engine's errors: the code, and the message with its arguments filled in.
	/// </summary>
	internal static class ErrorFactory2
	{
		internal static MelmeTro.RSBException Create(string code, string format, object[] args)
		{
			return new MelmeTro.RSBException(code, string.Format(format, args));
		}
	}
}
