namespace MelmeTro.Formatters 
{
	/// <summary>
	/// Summary description for mathround.
	/// </summary>
	public class mathround:round
	{
	}
}
