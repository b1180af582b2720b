/*
 * Returns the inherited ToArray2 result under the name ReadBytes.
 */
namespace FormulaEngine
{
	internal sealed class StreamContentReader : StreamWrapper3
	{
		public byte[] ReadBytes()
		{
			byte[] result = this.ToArray2();
			return result;
		}
	}
}
