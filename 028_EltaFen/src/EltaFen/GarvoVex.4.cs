/*
 * Provides a map step, a match step and two name resolvers for scripts. MapElement parses a map
 * string into pairs, finds an input item and makes sure an output item exists, then copies each
 * source attribute's values into numbered target attributes. MatchElement tests a value against a
 * pattern by exact, glob or regex matching, then runs either its child nodes or an else branch.
 * Both elements can also write a call to generated code. LibraryImport resolves a name by alias,
 * then through its libraries in the order they were added, then through its parent loader;
 * ReflectionImport asks an owner reference first and then its type source.
 */
namespace EltaFen {
	/// <summary>
	/// The three formatters in attributes hold the input item name, the output item name and the
	/// map text; Outputs and MapText cache the parsed map between runs.
	/// </summary>
	internal sealed class MapElement : ExecutableNode {
		private ConfigNode node;
		internal ArgumentTable Outputs = null;
		internal string MapText = null;
		private ContinueStatement.ContinueLabels attributes = new ContinueStatement.ContinueLabels();
		public MapElement(ConfigNode node) {
			this.node = node;
			ListCursor cursor = (ListCursor)this.node.bindings.i();
			for (; cursor.HasNext(); ) {
				Cookie attribute = (Cookie)cursor.Next();
				string name = attribute.GetName();
				string value = attribute.GetValue();
				// An attribute named exactly "from", or any name for which StartsWithText reports
				// a match with "in", sets the input item. The "to" and "out" branch below works
				// the same way for the output item.
				if (S3FileService.S3Location.StringEquals<string, string>(name, "from", 397, 503) || CertificateCodec2.StartsWithText<string, string>(name, "in", 935, 937)) {
					attributes.BeginLabel = new Formatter(value, this.node);
				} else if (S3FileService.S3Location.StringEquals<string, string>(name, "to", 615, 541) || CertificateCodec2.StartsWithText<string, string>(name, "out", 194, 204)) {
					attributes.EndLabel = new Formatter(value, this.node);
				} else if (S3FileService.S3Location.StringEquals<string, string>(name, "map", 431, 469)) {
					attributes.ContinueLabel = new Formatter(value, this.node);
				} else {
					throw new LocatedRsbException("rsb:map", AttributeEncoder.JoinText<string, string, string>("Unknown attribute \"", name, "\".", 'Ϩ', 958), this.node);
				}
			}
			// The check runs after every attribute has been read, so the order of the attributes
			// does not matter. It does not run for the string constructor.
			if (attributes.BeginLabel == null || attributes.EndLabel == null || attributes.ContinueLabel == null) {
				throw new LocatedRsbException("rsb:map", "The \"from\", \"to\" and \"map\" attributes must be specified.", this.node);
			}
		}
		private static void CopyValues(string source, string target, FeedData input, FeedData output) {
			// Nothing is copied unless yw returns an ObjectList.
			System.Collections.ArrayList values = input.yw(source, true);
			if ((values as ObjectList) == null) {
				return;
			}
			for (int index = 0; index < ((ObjectList)values).t(); index++) {
				// Values are numbered from 1. For example, two values under the source with target
				// "bar:x" become "bar:x#1" and "bar:x#2".
				output.yO(SystemHelpers.ConcatValues<object, object, object>(target, "#", (object)(index + 1), 406, 497), (string)((ObjectList)values).v(index));
			}
		}
		public void Write(BusContext context) {
			context.NotifyListener();
			context.SetLevel(node.lineNumber);
			ApplyMappings(this, context);
		}
		public static void ApplyMappings(MapElement element, BusContext context) {
			FeedData input = (FeedData)context.FindItem(element.attributes.BeginLabel.EvaluateRuntime(context));
			if (input == null) {
				throw new LocatedRsbException("rsb:map", AttributeEncoder.JoinText<string, string, string>("The input item ", element.attributes.BeginLabel.EvaluateRuntime(context), " could not be found.", 'ƞ', 456), element.node);
			}
			FeedData output = (FeedData)context.EnsureItem(element.attributes.EndLabel.EvaluateRuntime(context));
			// The map is parsed on first use. It is parsed again only when the map formatter
			// reports formatters. A constant map is therefore parsed once, and Outputs is reused
			// on later runs.
			if (element.MapText == null || element.attributes.ContinueLabel.HasFormatters()) {
				element.MapText = element.attributes.ContinueLabel.EvaluateRuntime(context);
				element.Outputs = new ArgumentTable();
				string first = null;
				string token = "";
				int expectFirst = 1;
				int expectSecond = 2;
				// state switches between expecting the first and the second token of a pair. Every
				// character outside the token set ends the current token. For example, "a:b ->
				// c:d" gives the tokens "a:b" and "c:d", because the space, '-' and '>' are
				// separators.
				int state = 1;
				for (int position = 0; position < ConnectionBase.MeasureLength<string>(element.MapText, 1015, 'ϣ'); position++) {
					char c = CharAccessor.V<string>(element.MapText, position, 'ȋ', 576);
					if (!(c < 'A' || c > 'Z') || !(c < 'a' || c > 'z') || !(c < '0' || c > '9') || c == ':' || c == '@' || c == '#' || c == '_' || c == '*') {
						token = RandomAccessFile.ConcatStrings<object, object>(token, (object)c, '\u0301', 879);
					} else if (!S3FileService.S3Location.StringEquals<string, string>(token, "", 871, 797)) {
						if (state == expectFirst) {
							state = expectSecond;
							first = (string)AesCounter.FormatValue<object>(token, 629, 560);
							token = "";
						} else {
							state = expectFirst;
							// The pair is stored with p(first, token). The loop below reads each
							// key as the target and the value from X as the source.
							element.Outputs.p(first, token);
							token = "";
						}
					}
				}
				// A token still open at the end must complete a pair. An odd number of tokens,
				// whether ending on a pending first token or leaving a stray one, is rejected as
				// invalid.
				if (!S3FileService.S3Location.StringEquals<string, string>(token, "", 478, 420)) {
					if (state != expectSecond) {
						throw new LocatedRsbException("rsb:map", "Invalid map string.", element.node);
					}
					element.Outputs.p(first, token);
				} else if (state == expectSecond) {
					throw new LocatedRsbException("rsb:map", "Invalid map string.", element.node);
				}
			}
			bool aggregate = false;
			ListCursor keys = (ListCursor)element.Outputs.i();
			for (; keys.HasNext(); ) {
				// The check sits at the top of the next pass, so any mapping that comes after an
				// aggregate mapping is rejected. A mapping that comes before it is not.
				if (aggregate) {
					throw new LocatedRsbException("rsb:map", "The map can have only one mapping if an aggregate map (foo:* -> bar:*) is used.", element.node);
				}
				string target = (string)keys.Next();
				string source = (string)element.Outputs.X(target);
				int targetStar = ItemFilter.IndexOfChar<string>(target, '*', 568, 562);
				int sourceStar = ItemFilter.IndexOfChar<string>(source, '*', 341, 351);
				if (sourceStar != -1) {
					aggregate = true;
					if (targetStar == -1) {
						throw new LocatedRsbException("rsb:map", "If the source maps to more than one attribute, the destination cannot be a single attribute.", element.node);
					}
					// Each name returned for the starred source is renamed by keeping the target's
					// text before its star and adding the name's text from the source star's
					// position. For example, target "bar:*", source "foo:*" and name "foo:x" give
					// "bar:x".
					ObjectList names = (ObjectList)input.a(source);
					for (int index = 0; index < names.t(); index++) {
						string newTarget = "";
						newTarget = (string)EventDispatcher.JoinPair<string, string>(newTarget, ByteConverter.SubstringRange(target, 0, targetStar), 487, 419);
						string name = (string)names.v(index);
						newTarget = (string)EventDispatcher.JoinPair<string, string>(newTarget, ByteConverter.SubstringFrom(name, sourceStar), 551, 611);
						CopyValues(name, newTarget, input, output);
					}
				} else {
					CopyValues(source, target, input, output);
				}
			}
		}
		/// <summary>
		/// Builds the element without a config node. It sets only the arguments that are not null
		/// and does no validation.
		/// </summary>
		public MapElement(string from, string to, string map) {
			if (from != null) {
				attributes.BeginLabel = new Formatter(from, (ConfigNode)null);
			}
			if (to != null) {
				attributes.EndLabel = new Formatter(to, (ConfigNode)null);
			}
			if (map != null) {
				attributes.ContinueLabel = new Formatter(map, (ConfigNode)null);
			}
		}
		public void EmitCode(CodeWriter writer) {
			// A location comment is written only when the element came from a config node.
			if (node != null) {
				writer.WriteLocationComment(node).NewLine();
			}
			// Passes the three formatters as the arguments of the emitted RSBMapKeyWord.Exec call.
			writer.Write("RSBMapKeyWord.Exec(").WriteCall("RSBMapKeyWord", new object[] {attributes.BeginLabel, attributes.EndLabel, attributes.ContinueLabel}).Write(", ").Pop().Write(")").EndStatement();
		}
	}
	internal sealed class MatchElement : ExecutableNode, IExecutable {
		private const int MatchExact = 0;
		private const int MatchGlob = 1;
		private const int MatchRegex = 2;
		private Formatter pattern;
		private ConfigNode node;
		private ExecutableNode elseBranch;
		/// <summary>
		/// w holds the match mode in M, the value formatter in n, and the cached Regex in h.
		/// </summary>
		private DecryptingStream.PatternState w;
		public MatchElement(ConfigNode node) {
			w = new DecryptingStream.PatternState();
			w.M = MatchExact;
			this.node = node;
			elseBranch = null;
			// When there is no "type" attribute, exact matching is used.
			string type = "exact";
			ListCursor cursor = (ListCursor)this.node.bindings.i();
			for (; cursor.HasNext(); ) {
				Cookie attribute = (Cookie)cursor.Next();
				string name = attribute.GetName();
				string value = attribute.GetValue();
				// Attribute names are compared here ignoring case. The type value is checked
				// further down with StringEquals.
				if (ByteConverter.EqualsIgnoreCase(name, "pattern")) {
					pattern = new Formatter(value, this.node);
				} else if (ByteConverter.EqualsIgnoreCase(name, "type")) {
					type = value;
				} else if (ByteConverter.EqualsIgnoreCase(name, "value")) {
					w.n = new Formatter(value, this.node);
				} else {
					throw new LocatedRsbException("rsb:match", AttributeEncoder.JoinText<string, string, string>("Unknown attribute ", name, ".", '\u030B', 861), this.node);
				}
			}
			if (w.n == null || pattern == null) {
				throw new LocatedRsbException("rsb:match", "The attribute 'value' & 'pattern' must be specified for a rsb:match.", this.node);
			}
			if (S3FileService.S3Location.StringEquals<string, string>(type, "exact", 175, 213)) {
				w.M = MatchExact;
			} else if (S3FileService.S3Location.StringEquals<string, string>(type, "glob", 1018, 896)) {
				w.M = MatchGlob;
			} else if (S3FileService.S3Location.StringEquals<string, string>(type, "regex", 806, 860)) {
				w.M = MatchRegex;
			} else {
				throw new LocatedRsbException("rsb:match", "The attribute 'type' can only be 'exact', 'glob' or 'regex'.", this.node);
			}
		}
		public void Write(BusContext context) {
			context.NotifyListener();
			context.SetLevel(node.lineNumber);
			if (Matches(this, context)) {
				ObjectList children = (ObjectList)node.ListChildren();
				ListCursor cursor = (ListCursor)children.i();
				for (; cursor.HasNext(); ) {
					// Child nodes whose tag is null are skipped.
					ExecutableNode child = (ExecutableNode)((ConfigNode)cursor.Next()).tag;
					if (child != null) {
						child.Write(context);
					}
				}
			} else {
				if (elseBranch != null) {
					elseBranch.Write(context);
				}
			}
		}
		public static bool Matches(MatchElement element, BusContext context) {
			bool matched = false;
			string value = element.w.n.EvaluateRuntime(context);
			string patternText = element.pattern.EvaluateRuntime(context);
			switch (element.w.M) {
			case MatchExact:
				if (S3FileService.S3Location.StringEquals<string, string>(patternText, value, 869, 799)) {
					matched = true;
				}
				break;
			case MatchGlob:
				if (WildcardMatcher2.MatchCore(value, patternText)) {
					matched = true;
				}
				break;
			case MatchRegex:
				// The Regex is built on the first regex match. It is rebuilt only when the pattern
				// has formatters and so may change between runs.
				if (element.w.h == null || element.pattern.HasFormatters()) {
					element.w.h = new System.Text.RegularExpressions.Regex(patternText);
				}
				object match = ValueFilter.MatchPattern<string, System.Text.RegularExpressions.Regex>(element.w.h, value, 425, 410);
				// The match only counts when IsGroupSuccessful reports success for the Match
				// object.
				if (CryptoApiException.IsGroupSuccessful<System.Text.RegularExpressions.Group>(match as System.Text.RegularExpressions.Match, 'q', ';')) {
					matched = true;
				}
				break;
			}
			return matched;
		}
		public void SetElseBranch(ConfigNode branch) {
			// The else node is removed from the children, so that Write and EmitCode run it only
			// as the else branch and not also as a child. Nodes of any other kind are ignored.
			if (branch.tag is ElseElement) {
				node.RemoveChild(branch);
				elseBranch = (ElseElement)branch.tag;
			}
		}
		/// <summary>
		/// type is stored without a range check. A value other than 0, 1 or 2 matches no case in
		/// Matches, so Matches returns false.
		/// </summary>
		public MatchElement(string pattern, int type, string value) {
			w = new DecryptingStream.PatternState();
			if (pattern != null) {
				this.pattern = new Formatter(pattern, (ConfigNode)null);
			}
			w.M = type;
			if (value != null) {
				w.n = new Formatter(value, (ConfigNode)null);
			}
		}
		public void EmitCode(CodeWriter writer) {
			if (node != null) {
				writer.WriteLocationComment(node).NewLine();
			}
			writer.Write("if (RSBMatchKeyWord.Exec(").WriteCall("RSBMatchKeyWord", new object[] {pattern, w.M, w.n}).Write(", ").Pop().Write(")) {").NewLine().Indent();
			// Without a config node there are no children to emit, so the emitted if block is
			// empty.
			ObjectList children = node != null ? (ObjectList)node.ListChildren() : new ObjectList();
			ListCursor cursor = (ListCursor)children.i();
			for (; cursor.HasNext(); ) {
				ExecutableNode child = (ExecutableNode)((ConfigNode)cursor.Next()).tag;
				if (child != null) {
					child.EmitCode(writer);
				}
			}
			if (elseBranch != null) {
				// The "} else {" is written one level out so that it lines up with the if, and the
				// else body is indented again.
				writer.Outdent().Write("} else {").NewLine().Indent();
				elseBranch.EmitCode(writer);
			}
			writer.Outdent().Write("}").NewLine();
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct CipherState {
			internal uint[] Words;
			internal byte[] Buffer;
			internal uint Low;
			internal uint High;
		}
	}
	internal sealed class ReflectionImport : IScriptLoader {
		private OwnerReference owner;
		private MelmeTro.FeedOps.FeedOp.ContextHolder holder = new MelmeTro.FeedOps.FeedOp.ContextHolder();
		public ReflectionImport(ITypeSource source) {
			holder.Target = source;
		}
		public ReflectionImport(ITypeSource source, OwnerReference owner) {
			holder.Target = source;
			this.owner = owner;
		}
		public void Register(string name, string prefix, string alias) {
		}
		public MethodResolver ResolveTypeInfo(string name, int argCount) {
			if (owner != null) {
				// When an owner is set, it is asked first, with the name passed through
				// LogSettings.EA. A result that is not null is wrapped as the resolver's target
				// type.
				System.Reflection.MemberInfo member = owner.T(LogSettings.EA(name));
				if ((object)(System.Type)(object)member != null) {
					MethodResolver resolver = new MethodResolver();
					resolver.TargetType = (System.Type)(object)member;
					return resolver;
				}
			}
			// Without an owner, or when the owner finds nothing, resolution falls through to the
			// type source.
			return (MethodResolver)holder.Target.lj(name, argCount);
		}
	}
	internal sealed class LibraryImport : IScriptLoader {
		private ObjectList libraries;
		private ObjectList aliases;
		private ContentEnvelope.SignerState links = new ContentEnvelope.SignerState();
		public LibraryImport(IScriptLoader parent, ITypeSource source) {
			aliases = new ObjectList();
			libraries = new ObjectList();
			links.Recipient = parent;
			links.Signer = source;
		}
		public void AddLibrary(string name, string prefix, string alias) {
			// The library is looked up through the type source. A name that gives no ITypeSource
			// raises an RSBException.
			ITypeSource library = links.Signer.Tr(name) as ITypeSource;
			if (library == null) {
				throw new MelmeTro.RSBException("rsb:import", AttributeEncoder.JoinText<string, string, string>("Could not find the library '", name, "'.", '\u0307', 849));
			}
			ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(libraries, library, 655, 649);
			// A null alias becomes "". An unqualified name then matches this entry in FindByAlias.
			if (alias == null) {
				alias = "";
			}
			// An alias entry is added only when ValueConverter.b reports false for the prefix. The
			// library is added to the search list either way.
			if (!ValueConverter.b(prefix)) {
				aliases.Add((object)new LibraryImport.AliasEntry(alias, prefix, library));
			}
		}
		private MethodResolver FindInLibraries(string name, int argCount) {
			// Libraries are searched in the order they were added, and the first resolver that is
			// not null wins.
			for (int index = 0; index < libraries.t(); index++) {
				ITypeSource library = (ITypeSource)libraries.G(index);
				MethodResolver resolver = (MethodResolver)library.lj(name, argCount);
				if (resolver != null) {
					return resolver;
				}
			}
			return null;
		}
		public MethodResolver ResolveType(string name, int argCount) {
			MethodResolver resolver = null;
			string alias = "";
			string member = name;
			// The name is split at its first dot only when that dot is not at position 0. For
			// example, "util.Trim" gives the alias "util" and the member "Trim", while a name with
			// no dot keeps the alias "".
			int dot = ItemFilter.IndexOfChar<string>(name, '.', 561, 571);
			if (dot > 0) {
				alias = ByteConverter.SubstringRange(name, 0, dot);
				member = ByteConverter.SubstringFrom(name, dot + 1);
			}
			if (alias != null) {
				resolver = FindByAlias(alias, member, argCount);
			}
			if (resolver == null) {
				// The lookup through the libraries uses the full name, dot included, not the split
				// member.
				resolver = FindInLibraries(name, argCount);
			}
			if (resolver == null) {
				// The parent loader is the last resort, and its result is returned even when it is
				// null.
				resolver = links.Recipient.ResolveType(name, argCount);
			}
			return resolver;
		}
		private MethodResolver FindByAlias(string alias, string member, int argCount) {
			// Entries are scanned newest first, so a later alias overrides an earlier one with the
			// same alias. A matching entry joins its prefix and the member with a dot, so prefix
			// "Text" and member "Trim" become "Text.Trim".
			for (int index = aliases.t() - 1; index >= 0; index--) {
				LibraryImport.AliasEntry entry = (LibraryImport.AliasEntry)aliases.G(index);
				if (S3FileService.S3Location.StringEquals<string, string>(entry.Alias, alias, 858, 800)) {
					string qualified = AttributeEncoder.JoinText<string, string, string>(entry.Prefix, ".", member, 'ȿ', 617);
					MethodResolver resolver = (MethodResolver)entry.Library.lj(qualified, argCount);
					if (resolver != null) {
						return resolver;
					}
				}
			}
			return null;
		}
		internal sealed class AliasEntry {
			public ITypeSource Library;
			public string Prefix;
			public string Alias;
			public AliasEntry(string alias, string prefix, ITypeSource library) {
				Alias = alias;
				Prefix = prefix;
				Library = library;
			}
		}
	}
}
