/*
 * Makes getrootpath's behaviour available under the name rootpath.
 */
namespace MelmeTro.Formatters
{
	public class rootpath : getrootpath
	{
		public rootpath()
		{
		}
	}
}
