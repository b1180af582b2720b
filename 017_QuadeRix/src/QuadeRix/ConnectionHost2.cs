namespace QuadeRix
{
	internal partial class ConnectionHost2
	{
		/// <summary>
		/// The script context that a service or settings item works in.
		/// </summary>
		internal struct ItemSettings
		{
			internal ScriptContext Context;

			internal ScriptContext R
			{
				get { return Context; }
				set { Context = value; }
			}
		}
	}
}
