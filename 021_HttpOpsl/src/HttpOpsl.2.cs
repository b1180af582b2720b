/*
 * Holds an in-memory element tree with a small path query language, plus the name, attribute and
 * namespace-declaration records it reads and a stack of namespace scopes. Each TreeNode keeps its
 * children as a doubly linked list, keeps the last child and the child count in its info slot, and
 * caches a BracketList of the children that every insertion discards. SelectNode walks a tokenized
 * path one step at a time. At each step it resolves prefixes through XmlNamespace entries up the
 * parent chain, matches names through NodeContext, and tests attribute predicates against
 * QueryParameter entries. NamespaceScopes stacks one list of XmlNamespace entries per nesting
 * level, creates a level's list only when its first entry arrives, and resolves a prefix from the
 * innermost level outward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl
{
	/// <summary>
	/// A name/value record with an optional prefix held in Path and a Domain; TreeNode.HasAttribute
	/// reads these from a node's namespaces list and uses Path as the prefix to match.
	/// </summary>
	sealed class QueryParameter : EncodedValueBase
	{
		internal string Name2;
		internal string Domain;
		internal string Path;
		internal string Value;

		public QueryParameter(string name, string domain, string path, string value)
		{
			this.Name2 = name;
			this.Domain = domain;
			this.Path = path;
			this.Value = value;
		}

		public QueryParameter()
		{
			this.Name2 = "";
			this.Domain = "";
			this.Path = "";
			this.Value = "";
		}

		public string GetName()
		{
			System.Collections.IEnumerable name = this.Name2;
			return (string)name;
		}

		public string GetDomain()
		{
			System.IConvertible domain = this.Domain;
			return (string)domain;
		}

		public void SetDomain(string domain)
		{
			this.Domain = domain;
		}

		public string GetVersionTag()
		{
			System.IConvertible path = this.Path;
			return (string)path;
		}

		public string GetValue()
		{
			System.IComparable<string> value = this.Value;
			return (string)value;
		}

		/// <summary>
		/// A string with a colon after its first character is compared exactly to "Path:Name2", and
		/// any other string to the bare name. With Path "x" and Name2 "id", both "x:id" and "id"
		/// match, but ":id" is compared to the bare name and fails.
		/// </summary>
		public bool Matches(string value)
		{
			if (!(0 < value.IndexOf(":")))
			{
				return value.Equals(this.Name2);
			}
			return value.Equals((this.Path + ":") + this.Name2);
		}

		/// <summary>
		/// A string goes through Matches, and another QueryParameter is equal when Domain and Name2
		/// match, so Path and Value play no part. Anything else falls back to the base comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			QueryParameter other;
			if (!(!(obj is string)))
			{
				return this.Matches((string)obj);
			}
			else if (!(!(obj is QueryParameter)))
			{
				other = (QueryParameter)obj;
				return this.Domain.Equals(other.Domain) && this.Name2.Equals(((QueryParameter)obj).Name2);
			}
			else
			{
				return base.Equals(obj);
			}
		}

		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			return hash;
		}

		public override string ToString()
		{
			object builder = (object)new TextBuilder2();
			char quote;
			System.IConvertible result;
			if (0 < this.Path.Length)
			{
				((TextBuilder2)builder).Append(this.Path + ":");
			}
			// Uses double quotes unless the value already holds one, in which case it uses single
			// quotes; Path "p", Name2 "a" and value x give p:a="x".
			quote = this.Value.IndexOf("\"") <= -1 ? '\"' : '\'';
			((TextBuilder2)builder).Append(((this.Name2 + "=") + quote + this.Value) + quote);
			result = ((TextBuilder2)builder).ToText();
			return (string)result;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, and since every field is an immutable string the
		/// copy does not change with the original.
		/// </summary>
		public override object Clone()
		{
			object copy = this.MemberwiseClone();
			return copy;
		}
	}

	/// <summary>
	/// A tree node whose children form a doubly linked list from firstChild through nextSibling and
	/// previousSibling; info.Identifier holds the last child and info.Length the child count, both
	/// kept current by InsertAfter and InsertFirst.
	/// </summary>
	sealed class TreeNode : EncodedValueBase
	{
		private TreeNode parent;
		private TreeNode previousSibling;
		private TreeNode nextSibling;
		private TreeNode firstChild;
		/// <summary>
		/// ResolveNamespace reads the entries of this list as XmlNamespace declarations.
		/// </summary>
		internal BracketList attributes;
		/// <summary>
		/// HasAttribute reads the entries of this list as QueryParameter name/value records.
		/// </summary>
		internal BracketList namespaces;
		/// <summary>
		/// GetChildren builds this lazily, and every insertion sets it to null so it is rebuilt
		/// from the linked list.
		/// </summary>
		internal BracketList childCache;
		internal string text;
		internal int Depth2;
		internal int Column;
		internal int Position;
		internal int Level;
		bool isRoot;
		private AttributeListCodec.AttributeSlot info;

		public TreeNode()
		{
			this.attributes = new BracketList();
			this.namespaces = new BracketList();
			this.info.Value = new NodeContext();
			this.isRoot = true;
			this.text = "";
		}

		/// <summary>
		/// Shares the given lists rather than copying them; this does not link the node into the
		/// parent's child list, which AppendChild does.
		/// </summary>
		internal TreeNode(TreeNode parent, NodeContext context, BracketList namespaces, BracketList attributes, int depth, int position)
		{
			this.parent = parent;
			this.info.Value = context;
			this.isRoot = false;
			this.namespaces = namespaces;
			this.attributes = attributes;
			this.Depth2 = depth;
			this.Position = position;
			this.text = "";
		}

		public string GetLocalName()
		{
			System.IComparable<string> name = this.info.Value.Uri;
			return (string)name;
		}

		public string GetNamespace()
		{
			System.IEquatable<string> ns = this.info.Value.BasePath;
			return (string)ns;
		}

		public string GetBaseUri()
		{
			string uri = this.info.Value.Prefix;
			return uri;
		}

		/// <summary>
		/// Recurses up to the root, so a root named "a" with a child "b" gives "/a/b"; each level's
		/// name is its context's Uri field.
		/// </summary>
		public string GetFullPath()
		{
			string path = "";
			if (!(this.parent == null))
			{
				path = this.parent.GetFullPath();
			}
			return path + "/" + this.GetLocalName();
		}

		public TreeNode GetParent()
		{
			return this.parent;
		}

		public int GetCounter()
		{
			int count = this.info.Length;
			return count;
		}

		/// <summary>
		/// Built once by walking the linked list in order, then returned as the same list until an
		/// insertion clears it.
		/// </summary>
		public BracketList GetChildren()
		{
			if (!(this.childCache != null))
			{
				this.childCache = new BracketList(this.info.Length);
				TreeNode node = this.firstChild;
				while (!(node == null))
				{
					SequencePipeline.AddUnique<object, ArrayList>(this.childCache, node, 682, 'ʉ');
					node = node.nextSibling;
				}
			}
			return this.childCache;
		}

		/// <summary>
		/// Returns the URI of the first declaration on this node whose prefix or URI equals the
		/// argument, then tries each ancestor in turn; it returns an empty string if the root has
		/// none.
		/// </summary>
		public string ResolveNamespace(string prefix)
		{
			for (int i = 0; i < this.attributes.GetCount(); i++)
			{
				XmlNamespace ns = (XmlNamespace)this.attributes.GetItem(i);
				if (ns.GetPrefix().Equals(prefix) || ns.GetUri().Equals(prefix))
				{
					return ns.GetUri();
				}
			}
			return (this.parent == null ? "" : this.parent.ResolveNamespace(prefix));
		}

		public TreeNode SelectNode(StringTokenizer tokens, bool isCurrent)
		{
			TreeNode node = null;
			string step = tokens.NextToken();
			if (step.Equals("."))
			{
				node = this;
			}
			else if (step.Equals(".."))
			{
				node = this.parent;
			}
			else
			{
				int start;
				int end = 0;
				string predicate = "";
				// Splits a step such as "item[2]" into step "item" and predicate "2".
				if (-1 < (start = step.IndexOf("[")))
				{
					end = step.IndexOf("]", start);
					predicate = ByteBuffer.DecodeOrTrim<string>(CertificateCodec.Substring(step, start + 1, end), 108, 107);
					step = ByteBuffer.DecodeOrTrim<string>(CertificateCodec.Substring(step, 0, start), 97, 102);
				}
				// A prefixed step "p:item" becomes the resolved URI plus "/" plus "item", the form
				// NodeContext.BuildPath makes from BasePath and Namespace; an unknown prefix fails
				// the whole selection.
				if (-1 != (start = step.IndexOf(":")))
				{
					string uri = this.ResolveNamespace(ByteBuffer.DecodeOrTrim<string>(CertificateCodec.Substring(step, 0, start), 992, 999));
					if (uri.Length == 0)
					{
						return null;
					}
					if (!uri.EndsWith("/"))
					{
						uri = uri + "/";
					}
					step = uri + ByteBuffer.DecodeOrTrim<string>(CertificateCodec.SubstringFrom(step, start + 1), 308, 307);
				}
				if (isCurrent && step.Length > 0 && !this.MatchesName(step))
				{
					return null;
				}
				// Predicates apply only when this node has children; otherwise control takes the
				// plain-name branch, which leaves node null for a child step.
				if (0 < predicate.Length && this.firstChild != null)
				{
					if (IsNumeric(predicate))
					{
						// The index is 1-based and is checked against the total child count, not
						// the number of children with this name.
						start = ParseNumber(predicate);
						if (!(1 <= start && start <= this.info.Length))
						{
							return null;
						}
						if (!isCurrent)
						{
							if (step.Length == 0)
							{
								node = (TreeNode)this.GetChildren().GetItem(start - 1);
							}
							else
							{
								node = this.firstChild;
								// Counts down at each child whose name matches, so for children a,
								// item, item and "item[2]" the count goes 2, 1, 0 and stops at the
								// second item; with fewer matches node ends null.
								while (!(node == null))
								{
									if (node.MatchesName(step))
									{
										start--;
									}
									if (start == 0)
									{
										break;
									}
									node = node.nextSibling;
								}
							}
						}
						else if (start != 1)
						{
							// For the current node only index 1 is accepted.
							return null;
						}
					}
					else if (predicate.StartsWith("@"))
					{
						string attributeName = "";
						string attributeValue = "";
						// For "@id='x'" the name is "id", matching quotes are skipped at both ends
						// and the value is "x". Without "=" the value stays empty, so only
						// attributes with an empty value match.
						if (1 < (start = predicate.IndexOf("=", 1)))
						{
							attributeName = ByteBuffer.DecodeOrTrim<string>(CertificateCodec.Substring(predicate, 1, start), 962, 965);
							start++;
							end = predicate.Length - 1;
							char quote = predicate[end];
							if (quote == '\"' || quote == '\'')
							{
								while (predicate[start] == quote)
								{
									start++;
								}
							}
							quote = predicate[end];
							if (quote == '\"' || quote == '\'')
							{
								while (predicate[end] == quote)
								{
									end--;
								}
							}
							attributeValue = ByteBuffer.DecodeOrTrim<string>(CertificateCodec.Substring(predicate, start, end + 1), 143, 136);
						}
						else
						{
							attributeName = ByteBuffer.DecodeOrTrim<string>(CertificateCodec.SubstringFrom(predicate, 1), 991, 984);
						}
						if (!isCurrent)
						{
							node = this.firstChild;
							while (!(node == null))
							{
								if (node.MatchesName(step) && node.HasAttribute(attributeName, attributeValue))
								{
									break;
								}
								node = node.nextSibling;
							}
						}
						else if (!this.HasAttribute(attributeName, attributeValue))
						{
							return null;
						}
					}
					else if (predicate.StartsWith("last()"))
					{
						// Walks backward from the last child counting matching names: last() stops
						// at the last match and last()-1 at the one before it. An offset that
						// IsNumeric rejects fails the step.
						end = 0;
						if (-1 < (start = predicate.IndexOf("-")))
						{
							string offset = ByteBuffer.DecodeOrTrim<string>(CertificateCodec.SubstringFrom(predicate, start + 1), 744, 751);
							if (IsNumeric(offset))
							{
								end = ParseNumber(offset);
							}
							else
							{
								return null;
							}
						}
						node = (TreeNode)this.info.Identifier;
						while (!(node == null))
						{
							if (node.MatchesName(step))
							{
								if (end == 0)
								{
									break;
								}
								end--;
							}
							node = node.previousSibling;
						}
					}
					else
					{
						// Any other predicate form fails the selection.
						return null;
					}
				}
				else if (!isCurrent)
				{
					// With no predicate, the first child with a matching name is chosen.
					node = this.firstChild;
					while (!(node == null))
					{
						if (node.MatchesName(step))
						{
							break;
						}
						node = node.nextSibling;
					}
				}
			}
			// For the current node the result is this node, whatever the predicate branches set.
			if (isCurrent)
			{
				node = this;
			}
			// Each remaining token is resolved against the node just chosen, with isCurrent false.
			if (tokens.HasMoreTokens() && node != null)
			{
				return node.SelectNode(tokens, false);
			}
			return node;
		}

		/// <summary>
		/// An empty name or "*" matches any node; otherwise the name is tested against the
		/// context's Uri, its Namespace and its built path.
		/// </summary>
		public bool MatchesName(string name)
		{
			bool matches;
			if (name.Length == 0 || name.Equals("*"))
			{
				matches = true;
			}
			else
			{
				matches = this.info.Value.IsMatch(name);
			}
			return matches;
		}

		/// <summary>
		/// Accepts only strings whose every character passes PairEncoder.IsValidIdentifier; an
		/// empty string passes.
		/// </summary>
		private static bool IsNumeric(string value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				if (!PairEncoder.IsValidIdentifier(value[i], 41, 120))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Builds the number digit by digit from the left, so "12" gives 1*10+2 = 12; callers run
		/// IsNumeric first.
		/// </summary>
		private static int ParseNumber(string value)
		{
			int number = 0;
			for (int i = 0; i < value.Length; i++)
			{
				number = number * 10 + (value[i] - '0');
			}
			return number;
		}

		/// <summary>
		/// A "p:name" argument restricts the search to entries whose Path equals "p"; without a
		/// prefix, any entry of that name qualifies. Name and value must both match exactly.
		/// </summary>
		public bool HasAttribute(string name, string value)
		{
			string prefix = "";
			int colon = name.IndexOf(":");
			if (-1 < colon)
			{
				prefix = CertificateCodec.Substring(name, 0, colon);
				name = CertificateCodec.SubstringFrom(name, colon + 1);
			}
			for (int i = 0; i < this.namespaces.GetCount(); i++)
			{
				QueryParameter attribute = (QueryParameter)this.namespaces.ElementAt(i);
				if (0 < prefix.Length && !(attribute.GetVersionTag().Equals(prefix)))
				{
					continue;
				}
				if (attribute.GetName().Equals(name) && attribute.GetValue().Equals(value))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sets the parent link and inserts after the current last child, so children keep the
		/// order in which they were added.
		/// </summary>
		public void AppendChild(TreeNode child)
		{
			child.parent = this;
			this.InsertAfter((TreeNode)this.info.Identifier, child);
		}

		/// <summary>
		/// Raises the count before linking. If the list is empty or after is null, InsertFirst puts
		/// the child at the front. Otherwise the child goes in after 'after' and becomes the last
		/// child if 'after' was last. The parent link is not set here.
		/// </summary>
		void InsertAfter(TreeNode after, TreeNode child)
		{
			TreeNode self = this;
			TreeNode next;
			bool linked;
			int count = self.info.Length + 1;
			self.info.Length = count;
			linked = this.firstChild != null && this.info.Identifier != null && after != null;
			if (!linked)
			{
				InsertFirst(child);
			}
			else
			{
				next = after.nextSibling;
				after.nextSibling = child;
				child.previousSibling = after;
				child.nextSibling = next;
				if (next == null)
				{
					this.info.Identifier = child;
				}
				this.childCache = null;
			}
		}

		/// <summary>
		/// On an empty list the child becomes both the first and the last child; otherwise it is
		/// put at the front and the last child stays.
		/// </summary>
		void InsertFirst(TreeNode child)
		{
			if (this.firstChild == null)
			{
				this.info.Identifier = child;
				this.firstChild = child;
				child.nextSibling = null;
				child.previousSibling = null;
			}
			else
			{
				child.nextSibling = this.firstChild;
				this.firstChild.previousSibling = child;
				this.firstChild = child;
			}
			this.childCache = null;
		}

		public TreeNode FindChild(string name)
		{
			TreeNode node = this.firstChild;
			while (!(node == null))
			{
				if (node.MatchesName(name))
				{
					return node;
				}
				node = node.nextSibling;
			}
			return null;
		}

		/// <summary>
		/// Walks the siblings from a zero-based index; an index past the end gives null, and a
		/// negative index gives the first child.
		/// </summary>
		public TreeNode GetChildAt(int index)
		{
			TreeNode node = this.firstChild;
			while (index-- > 0 && node != null)
			{
				node = node.nextSibling;
			}
			return node;
		}

		public string GetLabel()
		{
			string label = LegacyKeyDecoder.ToText<object>(this.text, 973, 1022);
			return label;
		}

		public void SetText(string value)
		{
			this.text = value;
		}

		/// <summary>
		/// Shallow copy: the clone shares the parent, sibling and child links and the same lists,
		/// so it is not a separate subtree.
		/// </summary>
		public override object Clone()
		{
			object copy = this.MemberwiseClone();
			return copy;
		}
	}

	/// <summary>
	/// A namespace declaration pairing a URI with a prefix; TreeNode.ResolveNamespace reads it and
	/// NamespaceScopes stores it by level.
	/// </summary>
	sealed class XmlNamespace : EncodedValueBase
	{
		string uri;
		string prefix;

		public XmlNamespace() : this("", "") {}

		public XmlNamespace(string uri, string prefix)
		{
			this.uri = uri;
			this.prefix = prefix;
		}

		public string GetUri()
		{
			string value = this.uri;
			return value;
		}

		public string GetPrefix()
		{
			System.Collections.Generic.IEnumerable<char> value = this.prefix;
			return (string)value;
		}

		/// <summary>
		/// For a string, both branches end up comparing it with the URI; the colon branch only adds
		/// the same prefix to both sides.
		/// </summary>
		public override bool Equals(object obj)
		{
			System.IComparable text;
			bool equal;
			if (!(!(obj is string)))
			{
				text = (string)obj;
				if (0 < ((string)text).IndexOf(":"))
				{
					equal = (this.prefix + ":" + ((string)text)).Equals(this.prefix + ":" + this.uri);
				}
				else
				{
					equal = ((string)text).Equals(this.uri);
				}
			}
			else
			{
				equal = base.Equals(obj);
			}
			return equal;
		}

		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Prefix "p" with URI "u" gives xmlns:p="u"; the prefix "xmlns" marks the default
		/// declaration and gives xmlns="u".
		/// </summary>
		public override string ToString()
		{
			object builder = (object)new TextBuilder2();
			((TextBuilder2)builder).Append("xmlns");
			System.IEquatable<string> result;
			if (!this.prefix.Equals("xmlns"))
			{
				((TextBuilder2)builder).Append(":" + this.prefix);
			}
			((TextBuilder2)builder).Append("=\"" + this.uri + "\"");
			result = ((TextBuilder2)builder).ToText();
			return (string)result;
		}

		public override object Clone()
		{
			object copy = this.MemberwiseClone();
			return copy;
		}

		/// <summary>
		/// Sets the key size on any SymmetricAlgorithm, and a size the algorithm does not support
		/// throws CryptographicException; the last two parameters are not read.
		/// </summary>
		internal static void SetKeySize<T0>(T0 algorithm, int keySize, short unused1, char unused2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			algorithm.KeySize = keySize;
		}

		/// <summary>
		/// Both reference arguments are cast to string, so any other non-null type throws
		/// InvalidCastException.
		/// </summary>
		internal static void SetCertificateProperty<T0, T1>(T0 store, T1 subject, uint propertyId, int flags, IntPtr data, short unused1, char unused2) where T0 : class where T1 : class
		{
			CertMgrLib.CertSetCertificateContextProperty((string)(object)store, (string)(object)subject, propertyId, flags, data);
		}

		/// <summary>
		/// Passes both structures by reference and returns the conversion's result flag; the last
		/// two parameters are not read.
		/// </summary>
		internal static bool ConvertSystemTime(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime, int unused1, char unused2)
		{
			bool converted = RtlLib.SystemTimeToFileTime(ref systemTime, ref fileTime);
			return converted;
		}
	}

	/// <summary>
	/// Naming data for a node; IsMatch compares a name with Uri, with Namespace, and with BasePath
	/// joined to Namespace.
	/// </summary>
	sealed class NodeContext
	{
		public string Namespace;
		public string Prefix;
		public string BasePath;
		public string Uri;

		public NodeContext()
		{
			this.Namespace = "";
			this.Prefix = "";
			this.BasePath = "";
			this.Uri = "";
		}

		/// <summary>
		/// A plain name fills both Namespace and Uri, so IsMatch accepts it by either field.
		/// </summary>
		public NodeContext(string name)
		{
			this.Namespace = name;
			this.Prefix = "";
			this.BasePath = "";
			this.Uri = name;
		}

		public NodeContext(string prefix, string ns, string basePath, string uri)
		{
			this.Namespace = ns;
			this.Prefix = prefix;
			this.BasePath = basePath;
			this.Uri = uri;
		}

		public string BuildPath()
		{
			System.IConvertible path = this.Namespace;
			System.IComparable<string> result;
			if (!(this.BasePath.Length <= 0 || this.BasePath.EndsWith("/")))
			{
				path = "/" + (string)path;
			}
			path = this.BasePath + (string)path;
			result = (string)path;
			return (string)result;
		}

		/// <summary>
		/// One match among the three comparisons is enough.
		/// </summary>
		public bool IsMatch(string name)
		{
			bool matches = CertificateCodec.EqualsIgnoreCase(this.Uri, name) || CertificateCodec.EqualsIgnoreCase(this.Namespace, name) || CertificateCodec.EqualsIgnoreCase(name, this.BuildPath());
			return matches;
		}

		/// <summary>
		/// ToLower uses the current culture's casing rules.
		/// </summary>
		internal static string NormalizeCase<T0>(T0 value, char unused1, char unused2) where T0 : class
		{
			string lowered = ((string)(object)value).ToLower();
			return lowered;
		}
	}

	/// <summary>
	/// A stack of namespace scopes in scopes.s with one list per nesting level; a level with no
	/// declarations holds a null entry or has no entry yet.
	/// </summary>
	sealed class NamespaceScopes
	{
		List<XmlNamespace> currentScope;
		/// <summary>
		/// Counts PushScope calls that have no list yet since the last level was created; AddEntry
		/// turns them into entries.
		/// </summary>
		private int pendingScopes;
		gl.r scopes;

		public List<XmlNamespace> GetCurrentScope()
		{
			object scope = this.currentScope;
			return (List<XmlNamespace>)scope;
		}

		/// <summary>
		/// Returns the object to its state just after construction, with an empty scope list.
		/// </summary>
		public void ClearAll()
		{
			this.scopes.s.Clear();
			this.currentScope = null;
			this.pendingScopes = 0;
		}

		/// <summary>
		/// Creates the current level's list on first use. After three pushes with no entries, the
		/// first AddEntry adds two null placeholders and a new list for the innermost level. The
		/// stack depth then matches the push count, so PopScope removes one entry per level.
		/// </summary>
		public void AddEntry(XmlNamespace entry)
		{
			if (this.currentScope == null)
			{
				if (0 < this.pendingScopes)
				{
					for (int i = 0; i < this.pendingScopes - 1; i++)
					{
						this.scopes.s.Add(null);
					}
					this.pendingScopes = 0;
				}
				this.currentScope = new List<XmlNamespace>();
				this.scopes.s.Add(this.currentScope);
			}
			this.currentScope.Add(entry);
		}

		/// <summary>
		/// Puts off creating the level's list until AddEntry needs it.
		/// </summary>
		public void PushScope()
		{
			this.currentScope = null;
			this.pendingScopes++;
		}

		/// <summary>
		/// While pushes are pending, a pop only cancels one of them, and cancelling the last one
		/// removes nothing but makes the top list current again. Otherwise the top entry is removed
		/// and the one below becomes current, possibly a null placeholder. On an empty stack the
		/// current scope becomes null.
		/// </summary>
		public void PopScope()
		{
			bool wasPending = false;
			int count;
			if (0 < this.pendingScopes)
			{
				this.pendingScopes--;
				if (this.pendingScopes != 0)
				{
					return;
				}
				wasPending = true;
			}
			count = this.scopes.s.Count;
			if (!wasPending && 0 < count)
			{
				count--;
				this.scopes.s.RemoveAt(count);
			}
			this.currentScope = 0 < count ? (List<XmlNamespace>)this.scopes.s[count - 1] : null;
		}

		/// <summary>
		/// A null prefix counts as empty. Levels are searched from innermost outward, skipping null
		/// placeholders, so an inner declaration hides an outer one with the same prefix; null
		/// means no level declares it.
		/// </summary>
		public XmlNamespace FindEntry(string prefix)
		{
			if (prefix == null)
			{
				prefix = "";
			}
			for (int i = this.scopes.s.Count - 1; 0 <= i; i--)
			{
				List<XmlNamespace> scope = this.scopes.s[i] as List<XmlNamespace>;
				if (scope != null)
				{
					for (int j = 0; j < scope.Count; j++)
					{
						XmlNamespace entry = scope[j];
						if (prefix.Equals(entry.GetPrefix()))
						{
							return entry;
						}
					}
				}
			}
			return null;
		}

		public NamespaceScopes()
		{
			this.scopes.s = new List<List<XmlNamespace>>();
			this.pendingScopes = 0;
		}

		/// <summary>
		/// Joins the arguments in the order first, second, third, whatever the order of the type
		/// parameters; each must be a string or null, and null counts as empty.
		/// </summary>
		internal static string JoinStrings<T0, T1, T2>(T0 first, T2 second, T1 third, short unused1, int unused2) where T0 : class where T1 : class where T2 : class
		{
			string joined = string.Concat((string)(object)first, (string)(object)second, (string)(object)third);
			return joined;
		}
	}
}
