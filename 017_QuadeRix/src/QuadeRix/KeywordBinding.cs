/*
 * Binds keyword attributes to expressions and runs an operation with them. Bindings maps each
 * attribute name to a FormatParser. It is filled either from a parsed node's namespace entries or
 * from flat name/value pairs. WriteBindings evaluates the bindings into a new item and executes
 * Prefix with it. Compile emits a call to the class's Exec with Prefix and the same pairs.
 */
namespace QuadeRix {
	internal sealed class KeywordBinding : ISyntaxVisitor {
		private XPathNode node;

		protected internal TypedTable<string, FormatParser> Bindings = new TypedTable<string, FormatParser>();

		protected internal string Prefix = "";

		public KeywordBinding(XPathNode a) {
			this.node = a;
			// Prefix is looked up in the operation settings by the node's qualified name. A parse
			// failure while reading the namespaces is rethrown as a script error tagged rsb: plus
			// Prefix.
			this.Prefix = (string)RsbConnection2.GetOperationSettings().k(this.node.GetQualifiedName());
			try {
				object obj = a.Namespaces.GetIterator();
				while ((obj as ListCursor).HasNext()) {
					ServerEntry entry = (ServerEntry)(obj as ListCursor).Next();
					string key = (string)entry.GetKey();
					string value = (string)entry.GetExtra();
					this.Bindings.Put(key, new FormatParser(value, this.node));
				}
			}
			catch (MelmeTro.RSBException rSBException) {
				throw new RsbScriptException(PathAndCryptoSupport.JoinPaths<string, string>("rsb:", this.Prefix, 419, 388), PathAndCryptoSupport.JoinPaths<string, string>("Unable to parse keyword: ", TarArchiveComponent.GetExceptionMessage<MelmeTro.RSBException>(rSBException, 362, 355), 561, 534), this.node);
			}
		}

		/// <summary>
		/// c holds alternating names and values: c[0] is a name, c[1] is its value, and so on.
		/// </summary>
		public KeywordBinding(string a, params string[] c) {
			this.Prefix = a;
			if (c != null && c.Length > 0) {
				for (int num = 0; num < c.Length; num += 2) {
					this.Bindings.Put(c[num], new FormatParser(c[num + 1], this.node));
				}
			}
		}

		public void WriteTo(ScriptContext a) {
			a.Finish();
			a.SetLevel(this.node.Position);
			KeywordBinding.WriteBindings(this, a);
		}

		public static void WriteBindings(KeywordBinding a, ScriptContext c) {
			object parent = c.PeekPrimaryItem();
			object item = c.CreateBlankItem();
			// Each binding's parser is evaluated with the context, and the result is stored as an
			// attribute on the new item.
			object keys = FileUtils.CopyMap<string, FormatParser>(a.Bindings);
			while (((ListCursor)keys).HasNext()) {
				string key = (string)(keys as ListCursor).Next();
				object parser = a.Bindings.Get(key);
				((ChannelInfo)item).AddAttribute(key, (parser as FormatParser).EvaluateRequired(c));
			}
			(item as ChannelInfo).RemoveChild(parent as ChannelInfo);
			c.Execute(a.Prefix, item as ChannelInfo, (IItemReporter)null, (ChannelInfo)null, (ChannelInfo)null);
		}

		public void Compile(CodeWriter a) {
			string className = FileUtils.ToStringOrBlank(this);
			int num = OpeningParenToken.FindLastIndex<string>(className, '.', 975, '\u038B');
			if (num > 0) {
				className = TextCodec.TailOfString(className, num + 1);
			}
			// The array holds Prefix followed by name/value pairs, so n bindings need 2n+1 slots.
			// This is the same layout the pairs constructor reads. className keeps only the text
			// after its last dot.
			object[] objArray = new object[this.Bindings.CountEntries() * 2 + 1];
			objArray[0] = this.Prefix;
			int num1 = 1;
			object keys = FileUtils.CopyMap<string, FormatParser>(this.Bindings);
			while (((ListCursor)keys).HasNext()) {
				string key = (string)(keys as ListCursor).Next();
				string value = EdiHelpers.FormatAsString<object>(this.Bindings.Get(key), '\u0305', 835);
				objArray[num1++] = key;
				objArray[num1++] = value;
			}
			a.Write(className).Write(".Exec(").q(className, objArray).Write(", ").S().Write(")").EndStatement();
		}
	}
}
