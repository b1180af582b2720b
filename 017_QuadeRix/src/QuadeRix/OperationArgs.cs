namespace QuadeRix
{
	/// <summary>
	/// The inputs of an operation, copied from the context's input item so that an operation can
	/// set values on them and hand them on to the operations it calls.
	/// </summary>
	internal partial class OperationArgs
	{
		private MelmeTro.RSBItem item;

		public OperationArgs()
		{
		}

		public OperationArgs(MelmeTro.RSBContext context)
		{
			this.item = context.CreateItem();
			this.item.CopyFrom(context.GetInputItem());
		}

		public string Get(string name)
		{
			return this.item.GetAttr(name);
		}

		public void Set(string name, string value)
		{
			this.item.SetAttr(name, value);
		}

		public bool GetBool(string name, bool defaultValue)
		{
			return FileUtils.ParseBool(Get(name), defaultValue);
		}

		public int GetInt(string name, int defaultValue)
		{
			return FileUtils.ParseIntOrDefault(Get(name), defaultValue);
		}

		public bool IsTrue(string name)
		{
			return FileUtils.ParseBool(Get(name), false);
		}

		public MelmeTro.RSBItem GetItem()
		{
			return this.item;
		}

		// The other names its callers use for the members above.

		public string q(string name) { return Get(name); }
		public void uuW(string name, string value) { Set(name, value); }
		public bool uua(string name, bool defaultValue) { return GetBool(name, defaultValue); }
		public int v(string name) { return GetInt(name, 0); }
		public MelmeTro.RSBItem y() { return GetItem(); }

		/// <summary>
		/// A running count: bytes written, seconds to live, or the next sequence number.
		/// </summary>
		internal sealed class CounterState
		{
			internal long i;
		}
	}
}
