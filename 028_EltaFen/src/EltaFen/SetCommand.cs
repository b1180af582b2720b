/*
 * Builds a set command from a config node: the constructor takes the "item" and "ns" attributes
 * plus the node's text body. Execute and Generate both reparse that body into SetNode objects on
 * every call through GetSetNodes. Execute applies those nodes to a BusContext, while Generate
 * writes their code. Each body line is read as name=value, and a value opened with triple quotes
 * can run over the lines that follow.
 */
using MelmeTro;

namespace EltaFen
{
	internal sealed class SetCommand : ExecutableNode
	{
		private string _ident;
		private string _BodyCode;
		private ConfigNode _node;
		private Utf8StringValue.ContentHolder _Ns = new Utf8StringValue.ContentHolder();

		public SetCommand(ConfigNode node)
		{
			_node = node;

			string item = null;
			string body = _node.GetText();
			string ns = null;

			ListCursor cursor = (ListCursor)_node.bindings.i();
			while (cursor.HasNext())
			{
				Cookie attr = (Cookie)cursor.Next();
				string attrName = attr.GetName() as string;
				string attrValue = attr.GetValue() as string;

				if (S3FileService.S3Location.StringEquals<string, string>(attrName, "item", 197, 191))
				{
					item = attrValue;
				}
				else if (S3FileService.S3Location.StringEquals<string, string>(attrName, "ns", 99, 25))
				{
					ns = attrValue;
				}
				else
				{
					// An attribute other than item or ns stops construction, and the node is
					// attached to the error for its location.
					throw new LocatedRsbException("rsb:setm",
						AttributeEncoder.JoinText<string, string, string>("Unknown attribute \"", attrName, "\".", '\u0399', 975), _node);
				}
			}

			Init(item, body, ns);
		}

		private void Init(string ident, string body, string ns)
		{
			_ident = ident;
			_BodyCode = body;
			_Ns.Content = ns;
		}

		public void Execute(BusContext context)
		{
			context.NotifyListener();
			// The node's line number is set on the context before any set runs.
			context.SetLevel(_node.lineNumber);

			ExecuteAll(this, context);
		}

		public static void ExecuteAll(SetCommand command, BusContext context)
		{
			ObjectList nodes = GetSetNodes(command);

			try
			{
				for (int i = 0; i < nodes.t(); i++)
					SetNode.ApplySet((SetNode)nodes.G(i), context);
			}
			catch (RSBException rsbex)
			{
				// A failing set is rethrown with the whole body text and this node attached. Sets
				// applied before it are left in place.
				throw new LocatedRsbException("rsb:setm",
					MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>("Failed to execute set code: \"", command._BodyCode, "\". Error: ",
					LogSettings.MT(rsbex), 757, '\u02FA'), command._node);
			}
		}

		private static ObjectList GetSetNodes(SetCommand command)
		{
			ObjectList nodes = new ObjectList();
			// The same separator both splits the body and rejoins continuation lines, so a
			// multi-line value keeps its line breaks.
			string separator = "\n";
			string[] lines = LogSettings.EE(command._BodyCode, separator) as string[];

			if (lines != null)
			{
				for (int i = 0; i < lines.Length; i++)
				{
					string line = lines[i];
					if (LogSettings.EX(line)) continue;

					int eq = ItemFilter.IndexOfChar<string>(line, '=', 801, 811);
					// This rejects a line where no '=' is found and a line starting with '=',
					// which would give an empty name.
					if (eq <= 0)
						throw new LocatedRsbException("rsb:setm",
							AttributeEncoder.JoinText<string, string, string>("Invalid set code: \"", line, "\".", '\u017F', 297), command._node);

					string name = AssemblyNames.M<string>(ByteConverter.SubstringRange(line, 0, eq), 541, 614) as string;
					string value = AssemblyNames.M<string>(ByteConverter.SubstringFrom(line, eq + 1), 726, 685) as string;

					// For example, the lines '''abc and def''' become "abc\ndef". The loop
					// advances i, so consumed lines are not parsed again. If the closing quotes
					// never appear, the value runs to the last line.
					if (CertificateCodec2.StartsWithText<string, string>(value, "'''", 572, 562))
					{
						value = ByteConverter.SubstringFrom(value, 3);
						while (!Matcher.R<string, string>(value, "'''", 764, 713) && i < lines.Length - 1)
							value = AttributeEncoder.JoinText<string, string, string>(value, separator, lines[++i], '\u038A', 988);

						if (Matcher.R<string, string>(value, "'''", 684, 665))
							value = ByteConverter.SubstringRange(value, 0, ConnectionBase.MeasureLength<string>(value, 604, '\u0248') - 3);
					}
					else if (CertificateCodec2.StartsWithText<string, string>(value, "\"", 433, 447))
					{
						value = ByteConverter.SubstringFrom(value, 1);
						// A leading quote is always stripped, but the trailing one only when
						// present: "x" becomes x.
						if (Matcher.R<string, string>(value, "\"", 18, 39))
							value = ByteConverter.SubstringRange(value, 0, ConnectionBase.MeasureLength<string>(value, 183, '\u00A3') - 1);
					}

					// Every SetNode shares this command's item and ns.
					nodes.Add(new SetNode(command._ident, name, value, command._Ns.Content, null));
				}
			}

			return nodes;
		}

		public void Generate(CodeWriter writer)
		{
			writer.WriteLocationComment(_node).NewLine();

			ObjectList nodes = GetSetNodes(this);

			for (int i = 0; i < nodes.t(); i++)
				((SetNode)nodes.G(i)).GenerateCode(writer);
		}
	}
}
