/*
 * Inherits ljust unchanged, so this name formats exactly like ljust.
 */
using MelmeTro;

namespace MelmeTro.Formatters
{
	public class LeftJustifyBuffers:ljust
	{}
}
