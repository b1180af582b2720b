/*
 * Inherits isless unchanged, so this name behaves exactly like isless.
 */
using MelmeTro;

namespace MelmeTro.Formatters
{
	public class lessthan:isless
	{}
}
