namespace QuadeRix
{
	/// <summary>
	/// Holds the EDI translator wrapper's handler (SolviTiaion2's ReadTableCommand, HandlerHolder).
	/// </summary>
	internal static class CallbackBase
	{
		internal sealed class HandlerHolder
		{
			internal ReadTableCommand Handler;
		}
	}
}
