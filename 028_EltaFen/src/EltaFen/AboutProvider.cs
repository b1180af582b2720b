/*
 * Serves a fixed, read-only set of environment attributes under the name "_about". GetAttr
 * compares the requested name against the seven names the constructor puts in Entries, and reads
 * each value from the bus context's Options or from static helpers. GetEmptyList hands back those
 * names. WithKey yields a new instance bound to the same context, and SetAttr accepts writes
 * without any effect.
 */
using EltaFen;



namespace EltaFen
{
	internal sealed class AboutProvider : AttributeAccessor
	{
		public const string ProviderName = "_about";
		
		
		/// <summary>
		/// Bus context whose Options supply sno, approot and appbin; WithKey passes it on to each
		/// keyed copy.
		/// </summary>
		private BusContext context = null;
		public string Key = "*";
		internal ObjectList Entries = new ObjectList();
		
		public AboutProvider(BusContext conn)
		{
			
		
			DynamicTempName = ProviderName;
			
			context = conn;
			
			Entries.Add("nodeid");
			Entries.Add("ec2nodeid");
			Entries.Add("ec2instanceid");
			Entries.Add("sno");
			Entries.Add("approot");
			Entries.Add("appbin");
			Entries.Add("env");
		}
		
		
		
		
		
		
		
		public override FeedData WithKey(string key, bool flag)
		{
			object provider = new AboutProvider(context);
			(provider as AboutProvider).Key = key;
			object result = provider;
			return (FeedData)result;
		}
		
		
		public override string GetAttr(string name, bool flag)
		{
			object b;
			
			// A name outside the seven branches falls through to null. Null values become "" in
			// every branch except ec2instanceid, which returns BufferSink.t() unchanged.
			if (ByteConverter.EqualsIgnoreCase(name, "nodeid"))
			  {
			  	b = (EltaFen.g.L() == null) ? "" : EltaFen.g.L();
			  }
			  else if (ByteConverter.EqualsIgnoreCase(name, "sno"))
			  {
			  	b = (context.Options.boa == null) ? "" : context.Options.boa;
			  }
			  else if (ByteConverter.EqualsIgnoreCase(name, "approot"))
			  {
			  	b = (context.Options.C == null) ? "" : context.Options.C;
			  }
			  else if (ByteConverter.EqualsIgnoreCase(name, "appbin"))
			  {
			  	b = (context.Options.P == null) ? "" : context.Options.P;
			  }
			  else if (ByteConverter.EqualsIgnoreCase(name, "env"))
			  {
			  	b = (BufferSink.l == null) ? "" : BufferSink.l;
			  }
			  else if (ByteConverter.EqualsIgnoreCase(name, "ec2nodeid"))
			  {
			  	string instanceId = null;
			  	instanceId = BufferSink.t();
			  	// When ValueConverter.b accepts the instance id, ec2nodeid is ""; otherwise it is
			  	// g.L applied to that id.
			  	if (ValueConverter.b(instanceId))
			  		b = "";
			  	else
			  		b = EltaFen.g.L(instanceId);
			  }
			  else if (ByteConverter.EqualsIgnoreCase(name, "ec2instanceid"))
			  {
			  	b = BufferSink.t();
			  }
			  else
			  {
			  	b = null;
			  }
			return (string)b;
		}
		
		
		
		
		
		public override ObjectList GetEmptyList(string filter, bool flag)
		{
			object s;
			if (filter == null)
				filter = "*";
			
			// The list returned is this instance's own Entries object, so any change a caller
			// makes to it stays in the provider.
			s = Entries;
			
			
			return (ObjectList)s;
		}
		
		
		
		
		public override void SetAttr(string name, string value)
		{
		}
		
		internal sealed class ResponseHolder
		{
			internal System.Net.HttpWebResponse response;
		}
	}
}
