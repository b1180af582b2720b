/*
 * Reuses implode unchanged, joining multiple values with a separator under this name.
 */
namespace MelmeTro.Formatters
{
	public class join: implode
	{
	}
}
