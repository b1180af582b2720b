namespace MelmeTro.Formatters
{
	/// <summary>
	/// Summary description for mathpow.
	/// </summary>
	public class mathpow:PowerFormatter
	{
	}
}
