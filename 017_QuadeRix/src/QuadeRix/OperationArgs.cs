namespace QuadeRix
{
	internal partial class OperationArgs
	{
		/// <summary>
		/// A running count: bytes written, seconds to live, or the next sequence number.
		/// </summary>
		internal sealed class CounterState
		{
			internal long i;
		}
	}
}
