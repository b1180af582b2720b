namespace DbOperations
{
	/// <summary>
	/// Errors the dialects raise by number.
	/// </summary>
	internal static class DbErrors
	{
		internal static MelmeTro.RSBException Create(int code)
		{
			return new MelmeTro.RSBException(code.ToString(), "The database operation failed with error " + code + ".");
		}
	}
}
