namespace QuadeRix
{
	/// <summary>Holds the state records of the session wrappers.</summary>
	internal static class ChannelBase
	{
		/// <summary>The sink ConnectionSettings6 passes its engine's events to (null: none).</summary>
		internal sealed class ContextHolder
		{
			internal ISessionChannelSink context;
		}
	}
}
