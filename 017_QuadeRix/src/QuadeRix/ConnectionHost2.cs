namespace QuadeRix
{
	internal sealed class ConnectionHost2
	{
		/// <summary>
		/// The script context that a service or settings item works in.
		/// </summary>
		internal struct ItemSettings
		{
			internal ScriptContext Context;
		}
	}
}
