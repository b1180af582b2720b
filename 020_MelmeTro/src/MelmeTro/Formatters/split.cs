namespace MelmeTro.Formatters
{
	/// <summary>
	/// An alias for lsplit that adds no behaviour of its own.
	/// </summary>
	public class split : lsplit
	{
		public split()
		{
		}
	}
}
