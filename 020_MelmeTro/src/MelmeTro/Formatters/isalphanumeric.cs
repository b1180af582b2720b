/*
 * Reuses isalphanum unchanged; Info's title shows this name through GetType().Name.
 */
namespace MelmeTro.Formatters
{
	public class isalphanumeric: isalphanum
	{
	}
}
