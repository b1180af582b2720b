/*
 * Reuses isnumeric unchanged, so the test is Char.IsNumber under this name.
 */
namespace MelmeTro.Formatters
{
	public class isdigit: isnumeric
	{
	}
}
