namespace MelmeTro.Formatters
{
	/// <summary>
	/// Summary description for mathsub.
	/// </summary>
	public class mathsub:subtract
	{
	}
}
