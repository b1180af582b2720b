using MelmeTro;


namespace QuadeRix
{
	/// <summary>
	/// One queued script call; any of the three item sets may be null.
	/// </summary>
	internal sealed class ScriptEvent
	{
		internal sealed class EventOptions {
			internal IParamWriter writer;
		}
		internal sealed class EventTarget {
			internal IdentifierQuoter quoter;
			internal string[] assemblyPaths;
			internal string connectionString;
		}
		public ChannelInfo variables;
		public ChannelInfo parameters;
		public ChannelInfo options;
		public RSBCallback callback;
		public string scriptName = "";
		public ScriptEvent(string eventName, ChannelInfo variables, RSBCallback callback, ChannelInfo parameters, ChannelInfo options)
		{
			this.variables = variables;
			this.scriptName = eventName;
			this.callback = callback;
			this.parameters = parameters;
			this.options = options;
		}
	}
}
