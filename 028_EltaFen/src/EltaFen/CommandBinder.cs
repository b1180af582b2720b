/*
 * Holds a command name and a map from argument keys to Formatter values, filled from a config
 * node's bindings or from alternating key/value strings. Execute puts the node's line number into
 * the context. It then evaluates every Formatter into a fresh item, hands that item the popped
 * input, and invokes the command by its prefix. BuildExecCall writes the same prefix and key/value
 * pairs out as a call through a CodeWriter.
 */
namespace EltaFen
{
	internal sealed class CommandBinder : ExecutableNode
	{
		public CommandBinder(ConfigNode node)
		{
			holder.M = node;
			// The prefix comes from the shared map's lookup of the node's source text, and it is
			// reused in the error message below.
			prefix = (string)SolviTiaor.GetSharedMap().X(holder.M.GetSourceText());
			try
			{
				ListCursor cursor = (ListCursor)node.bindings.i();
				while (cursor.HasNext())
				{
					Cookie attribute = (Cookie)cursor.Next();
					string name = attribute.GetName();
					string value = attribute.GetValue();
					Entries.t(name, new Formatter(value, holder.M));
				}
			}
			catch (MelmeTro.RSBException ex)
			{
				// Any parse failure in the bindings is rethrown with the prefix and the node
				// attached, so the error carries the source location.
				throw new LocatedRsbException(EventDispatcher.JoinPair<string, string>("rsb:", prefix, 960, 900), EventDispatcher.JoinPair<string, string>("Unable to parse keyword: ", ProxyChannel.GetErrorMessage<MelmeTro.RSBException>(ex, 347, 270), 904, 972), holder.M);
			}
		}

		public CommandBinder(string name, params string[] values)
		{
			prefix = name;
			// Values are read as alternating key/value pairs: ("a","1","b","2") maps a to "1" and
			// b to "2".
			if (values != null && values.Length > 0)
			{
				int i = 0;
				while (i < values.Length)
				{
					Entries.t(values[i], new Formatter(values[i + 1], holder.M));
					i += 2;
				}
			}
		}

		public void Execute(BusContext context)
		{
			context.NotifyListener();
			context.SetLevel(holder.M.lineNumber);
			CommandBinder.WriteEntries(this, context);
		}

		public static void WriteEntries(CommandBinder command, BusContext context)
		{
			object input = context.PopItem();
			object output = context.CreateItem();
			ListCursor keys = (ListCursor)LogSettings.MG<string, Formatter>(command.Entries);
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				object formatter = command.Entries.t(key);
				((FeedData)output).yO(key, ((Formatter)formatter).EvaluateRuntime(context));
			}
			((FeedData)output).qg((FeedData)input);
			context.InvokeNamed(command.prefix, (FeedData)output, null, null, null);
		}

		public void BuildExecCall(CodeWriter writer)
		{
			string name = (string)LogSettings.Mj(this);
			int index = SocketConnection.FindLastIndexOfChar<string>(name, '.', 936, 'θ');
			// Only a dot after the first character trims the name, so "A.B.C" becomes "C".
			if (index > 0)
			{
				name = ByteConverter.SubstringFrom(name, index + 1);
			}
			// One slot holds the prefix and each entry takes two more, so two entries give five
			// arguments: prefix, key, value, key, value.
			object[] arguments = new object[Entries.t() * 2 + 1];
			arguments[0] = prefix;
			int j = 1;
			ListCursor keys = (ListCursor)LogSettings.MG<string, Formatter>(Entries);
			while (keys.HasNext())
			{
				string key = (string)keys.Next();
				string value = AesCounter.FormatValue<object>(Entries.t(key), 712, 653);
				arguments[j++] = key;
				arguments[j++] = value;
			}
			writer.Write(name).Write(".Exec(").WriteCall(name, arguments).Write(", ").Pop()
				.Write(")")
				.EndStatement();
		}

		protected internal PropertyMap<string, Formatter> Entries = new PropertyMap<string, Formatter>();

		protected internal string prefix = "";

		private ValueStack.ContextHolder holder = new ValueStack.ContextHolder();
	}
}
