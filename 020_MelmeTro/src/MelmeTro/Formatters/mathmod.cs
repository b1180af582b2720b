namespace MelmeTro.Formatters
{
	/// <summary>
	/// Summary description for mathmod.
	/// </summary>
	public class mathmod:modulus
	{
	}
}
