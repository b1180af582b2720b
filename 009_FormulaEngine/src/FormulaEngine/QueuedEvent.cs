namespace FormulaEngine
{
	/// <summary> This class is used to represent an event that is to be executed
	/// by the event processing module.
	/// </summary>
    internal sealed class QueuedEvent
    {
        /// <summary>
        /// stores the name of the event that is being thrown.
        /// </summary>
		public string eventName = "";
		
		public string scriptPath;
		
		public AttributeItem data;
		
		/// <summary>
		/// May be null; then no response is sent.
		/// </summary>
		public IEventHandler callback;
		
		/// <summary>
		/// scriptPath is the resolved file; eventName is compared with "log" to stop recursive
		/// logging.
		/// </summary>
		public QueuedEvent(string scriptPath, string eventName, AttributeItem data, IEventHandler callback)
		{
			this.scriptPath = scriptPath;
			this.data = data;
			this.eventName = eventName;
			this.callback = callback;
		}
	}
}
