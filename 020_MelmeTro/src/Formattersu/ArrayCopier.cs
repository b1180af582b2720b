/*
 * Passes a source range, destination offset and length, plus fixed key values, to a shared helper.
 */
namespace Formattersu 
{
	using System;

	internal sealed class ArrayCopier
	{
		internal static void CopyArray(System.Array src, int sIndex, System.Array dst, int dIndex, int len)
		{
			MelmeTro.Formatters.tofiletime.I<System.Array, System.Array>(src, sIndex, dst, dIndex, len, 985, '\u0380');
		}
	}
}
