using MelmeTro;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Implements the mathadd formatter which adds the attribute value to the value supplied.
	/// </summary>
	public class mathadd: AddBase
	{}
}
