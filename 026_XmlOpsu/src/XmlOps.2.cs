/*
 * Models a parsed XML tree and a path-style lookup over it: attribute records with name, prefix,
 * URI and value; tree nodes that keep parent, sibling, first-child and last-child links plus
 * attribute and namespace lists; and namespace declarations pairing a URI with a prefix. Select
 * takes one token at a time from a StringTokenizer. It handles "." and "..", resolves a prefix
 * through LookupNamespace up the parent chain, applies an optional bracket predicate (a number,
 * @attribute or last()), then continues on the chosen node while tokens remain. Children must be
 * added through AppendChild, which keeps ChildCount, Child and Last in step, because Select's
 * index checks and backward walks read them.
 */
using System;

namespace XmlOpsu
{
	internal sealed class XmlAttribute : SecurityHelperBase
	{
		/// <summary>
		/// Holds the local part. MatchesName compares a query without a colon against this alone,
		/// and a prefixed query against Prefix, a colon and this field joined.
		/// </summary>
		internal string Name;
		internal string Prefix;
		/// <summary>
		/// HasAttribute on XPathNode compares the part of a query before the colon with this field,
		/// not with Prefix.
		/// </summary>
		internal string Uri;
		internal string Value;
		public XmlAttribute(string tName, string tPrefix, string tUri, string tValue)
		{
			this.Name = tName;
			this.Prefix = tPrefix;
			this.Uri = tUri;
			this.Value = tValue;
		}
		/// <summary>
		/// Every field starts as an empty string, so the getters return non-null values for
		/// attributes built this way.
		/// </summary>
		public XmlAttribute()
		{
			this.Name = "";
			this.Prefix = "";
			this.Uri = "";
			this.Value = "";
		}
		public string GetName()
		{
			string result = this.Name;
			return result;
		}
		public string GetPrefix()
		{
			string result = this.Prefix;
			return result;
		}
		public string GetUri()
		{
			string result = this.Uri;
			return result;
		}
		public string GetValue()
		{
			string result = this.Value;
			return result;
		}
		public bool MatchesName(string Name)
		{
			bool result;
			// A search result of zero or less takes the plain-name branch, so a query whose colon
			// search gives zero is compared as a whole against Name.
			if (StringFinder.x(Name, ":", 594, 555) <= 0)
			{
				result = Name.Equals(this.Name);
			}
			else
			{
				result = HmacSha1.StringsEqual(Name, NoMoreElementsException.ConcatStrings(this.Prefix, ":", this.Name, 66, 122), 385, 459);
			}
			return result;
		}
		/// <summary>
		/// String arguments go to MatchesName. For another attribute only Prefix and Name are
		/// compared, so two attributes differing only in Value or Uri count as equal.
		/// </summary>
		public override bool Equals(object Other)
		{
			XmlAttribute temp;
			bool result;
			if (Other is string)
			{
				result = MatchesName((string)Other);
			}
			else if (Other is XmlAttribute)
			{
				temp = (XmlAttribute)Other;
				result = HmacSha1.StringsEqual(this.Prefix, temp.Prefix, 95, 21) && HmacSha1.StringsEqual(this.Name, temp.Name, 565, 639);
			}
			else
			{
				result = base.Equals(Other);
			}
			return result;
		}
		public override int GetHashCode()
		{
			int result = base.GetHashCode();
			return result;
		}
		/// <summary>
		/// Prefix text is added only when Prefix is non-empty. The delimiter is a single quote when
		/// the double-quote search in Value gives a result above zero, otherwise a double quote.
		/// </summary>
		public override string ToString()
		{
			CharBuffer return_value = new CharBuffer();
			if (CryptoProvider.GetStringLength(this.Prefix, 499, 400) > 0)
			{
				return_value.hR(MessageFormatter.w(this.Prefix, ":", 184, 145));
			}
			char delimiter = StringFinder.x(this.Value, "\"", 305, 328) > 0 ? '\'' : '"';
			return_value.hR(string.Concat(new object[] { this.Name, "=", delimiter, this.Value, delimiter }));
			string result = return_value.hS();
			return result;
		}
		/// <summary>
		/// MemberwiseClone makes a shallow copy; the four string fields are shared, which is
		/// harmless since strings are immutable.
		/// </summary>
		public override object Clone()
		{
			object return_value = this.MemberwiseClone();
			return return_value;
		}
		/// <summary>
		/// Passes level, name and value straight to Socket.SetSocketOption, so that method's
		/// exceptions reach the caller unchanged.
		/// </summary>
		internal static void ApplySocketOption(System.Net.Sockets.Socket socket, System.Net.Sockets.SocketOptionLevel level, System.Net.Sockets.SocketOptionName name, object value, int key1, int key2)
		{
			socket.SetSocketOption(level, name, value);
		}
		internal static System.Net.HttpStatusCode GetStatusCode(System.Net.HttpWebResponse response, int key1, int key2)
		{
			return response.StatusCode;
		}
	}
	internal sealed class XPathNode : SecurityHelperBase
	{
		/// <summary>
		/// Parent plus Prev, Next, Child and Last form a doubly linked child list: Child is the
		/// first child, Last the final one. Select walks forward from Child and backward from Last.
		/// </summary>
		private XPathNode Parent;
		private XPathNode Prev;
		private XPathNode Next;
		private XPathNode Child;
		private XPathNode Last;
		internal ObjectList Namespaces;
		internal ObjectList Attributes;
		internal int Type;
		internal int Column;
		internal int Position;
		internal int Depth;
		/// <summary>
		/// Raised by InsertAfter on every insertion. GetChildren sizes its list with it, and Select
		/// rejects numeric indexes above it.
		/// </summary>
		private int ChildCount;
		/// <summary>
		/// True only for nodes made by the parameterless constructor, which serves as the tree
		/// root.
		/// </summary>
		private bool Document;
		private PathMatcher Node;
		internal CharBuffer Builder = new CharBuffer(16);
		/// <summary>
		/// Root constructor: Parent stays null, which ends the recursion in GetPath and
		/// LookupNamespace.
		/// </summary>
		public XPathNode()
		{
			this.Namespaces = new ObjectList();
			this.Attributes = new ObjectList();
			this.Node = new PathMatcher();
			this.Document = true;
		}
		/// <summary>
		/// The lists are stored as given, not copied. Setting Parent here does not link the node
		/// into the parent's child list; AppendChild does that.
		/// </summary>
		internal XPathNode(XPathNode tParent, PathMatcher tNode, ObjectList tAttributes, ObjectList tNamespaces, int tType, int tPosition)
		{
			this.Parent = tParent;
			this.Node = tNode;
			this.Document = false;
			this.Attributes = tAttributes;
			this.Namespaces = tNamespaces;
			this.Type = tType;
			this.Position = tPosition;
		}
		public string GetLocalName()
		{
			string result = this.Node.Target;
			return result;
		}
		public string GetNamespaceUri()
		{
			string result = this.Node.BasePath;
			return result;
		}
		public string GetPrefix()
		{
			string result = this.Node.Label;
			return result;
		}
		/// <summary>
		/// Builds the path from the root down. A parent path "/a" and local name "b" give "/a/b".
		/// </summary>
		public string GetPath()
		{
			string result = "";
			XPathNode ptr = this.Parent;
			if (ptr != null)
			{
				result = ptr.GetPath();
			}
			string str = NoMoreElementsException.ConcatStrings(result, "/", GetLocalName(), 427, 403);
			return str;
		}
		public XPathNode GetParent()
		{
			XPathNode return_value = this.Parent;
			return return_value;
		}
		public ObjectList GetChildren()
		{
			ObjectList return_value = new ObjectList(this.ChildCount);
			for (XPathNode tNodeTmp = this.Child; tNodeTmp != null; tNodeTmp = tNodeTmp.Next)
			{
				SetOfAttributeValues.AddItem(return_value, tNodeTmp, 476, 422);
			}
			return return_value;
		}
		/// <summary>
		/// A declaration matches when either its prefix or its URI equals Name, and its URI is
		/// returned. The nearest ancestor wins. An empty result means not found, which Select
		/// treats as failure.
		/// </summary>
		public string LookupNamespace(string Name)
		{
			for (int i = 0; i < this.Namespaces.ItemCount(); i++)
			{
				NamespaceDeclaration Node = (NamespaceDeclaration)this.Namespaces.ItemAt(i);
				if (HmacSha1.StringsEqual(Node.GetPrefix(), Name, 881, 827) || HmacSha1.StringsEqual(Node.GetUri(), Name, 301, 359))
				{
					return Node.GetUri();
				}
			}
			string result = this.Parent != null ? this.Parent.LookupNamespace(Name) : "";
			return result;
		}
		/// <summary>
		/// Recursive decides whether the token is tested against this node itself rather than its
		/// children. When tokens remain and a node was found, selection continues on that node with
		/// Recursive false, so later steps search children.
		/// </summary>
		public XPathNode Select(StringTokenizer Paths, bool Recursive)
		{
			XPathNode return_value = null;
			string Path = Paths.NextToken();
			if (HmacSha1.StringsEqual(Path, ".", 332, 262))
			{
				return_value = this;
			}
			else if (HmacSha1.StringsEqual(Path, "..", 610, 552))
			{
				// At the root Parent is null, so ".." there ends the selection with null.
				return_value = this.Parent;
			}
			else
			{
				int Start = 0;
				int End = 0;
				string Index = "";
				// Index is taken from the text between the bracket positions and Path from the
				// text before the opening bracket, both trimmed.
				if ((Start = StringFinder.x(Path, "[", 922, 995)) > -1)
				{
					End = ObjectList2.IndexOfText(Path, "]", Start, 843, 833);
					Index = AssemblyMetadataAttribute.TrimText(CertificateEncoder.A(Path, Start + 1, End), 223, 177);
					Path = AssemblyMetadataAttribute.TrimText(CertificateEncoder.A(Path, 0, Start), 172, 194);
				}
				if ((Start = StringFinder.x(Path, ":", 487, 414)) != -1)
				{
					// A prefix that LookupNamespace cannot resolve makes the whole selection
					// return null. Otherwise Path is rebuilt by MessageFormatter.w from the
					// resolved URI and the text after the colon.
					string Prefix = LookupNamespace(AssemblyMetadataAttribute.TrimText(CertificateEncoder.A(Path, 0, Start), 1020, 914));
					if (CryptoProvider.GetStringLength(Prefix, 422, 453) == 0)
					{
						return null;
					}
					if (!StringMatchHelper.MatchSuffixOrContains(Prefix, "/", 921, 1004))
					{
						Prefix = MessageFormatter.w(Prefix, "/", 759, 734);
					}
					Path = MessageFormatter.w(Prefix, AssemblyMetadataAttribute.TrimText(CertificateEncoder.wP(Path, Start + 1), 675, 717), 1016, 977);
				}
				// In recursive mode a non-empty name that this node does not match rejects the
				// step.
				if (CryptoProvider.GetStringLength(Path, 333, 302) > 0 && Recursive && !this.IsMatch(Path))
				{
					return null;
				}
				// Predicates apply only when there are children. A childless node with an index
				// skips to the plain-name branch, whose loop finds nothing, giving null unless
				// Recursive.
				if (CryptoProvider.GetStringLength(Index, 189, 222) > 0 && this.Child != null)
				{
					if (IsNumeric(Index))
					{
						// The index is 1-based among matching children, but the range check counts
						// all children. With children a, b, a and "a[2]", NextNum goes 2→1 at the
						// first a, stays 1 at b and reaches 0 at the second a. If fewer children
						// match, the loop runs off the end and yields null. Recursive mode accepts
						// only 1.
						int NextNum = ParseNumber(Index);
						if (NextNum < 1 || NextNum > this.ChildCount)
						{
							return null;
						}
						if (!Recursive)
						{
							for (return_value = this.Child; return_value != null; return_value = return_value.Next)
							{
								if (return_value.IsMatch(Path))
								{
									NextNum--;
								}
								if (NextNum == 0)
								{
									break;
								}
							}
						}
						else if (NextNum != 1)
						{
							return null;
						}
					}
					else if (StreamWrapper.StartsWithText(Index, "@", 462, 411))
					{
						string AttributeName = "";
						string AttributeValue = "";
						// If an equals sign is found past position 1, name and value are split.
						// When the final character is a quote, leading and then trailing runs of
						// that same character are skipped. Without an equals sign, the value stays
						// empty, so HasAttribute needs an attribute whose value equals the empty
						// string.
						if ((Start = ObjectList2.IndexOfText(Index, "=", 1, 654, 644)) > 1)
						{
							AttributeName = AssemblyMetadataAttribute.TrimText(CertificateEncoder.A(Index, 1, Start), 490, 388);
							Start++;
							End = CryptoProvider.GetStringLength(Index, 401, 498) - 1;
							char Quote = NoMoreElementsException.GetCharAt(Index, End, 443, 387);
							if (Quote == '"' || Quote == '\'')
							{
								while (NoMoreElementsException.GetCharAt(Index, Start, 315, 259) == Quote)
								{
									Start++;
								}
							}
							Quote = NoMoreElementsException.GetCharAt(Index, End, 690, 650);
							if (Quote == '"' || Quote == '\'')
							{
								while (NoMoreElementsException.GetCharAt(Index, End, 790, 814) == Quote)
								{
									End--;
								}
							}
							AttributeValue = AssemblyMetadataAttribute.TrimText(CertificateEncoder.A(Index, Start, End + 1), 387, 493);
						}
						else
						{
							AttributeName = AssemblyMetadataAttribute.TrimText(CertificateEncoder.wP(Index, 1), 487, 393);
						}
						if (!Recursive)
						{
							for (return_value = this.Child; return_value != null; return_value = return_value.Next)
							{
								if (return_value.IsMatch(Path) && return_value.HasAttribute(AttributeName, AttributeValue))
								{
									break;
								}
							}
						}
						else if (!this.HasAttribute(AttributeName, AttributeValue))
						{
							return null;
						}
					}
					else if (StreamWrapper.StartsWithText(Index, "last()", 944, 997))
					{
						int Pos = 0;
						// "last()-n" counts n matching children back from Last, so "last()-1"
						// picks the second-to-last match. "last()-" leaves an empty number, which
						// IsNumeric accepts and ParseNumber turns into 0, acting like plain
						// last().
						if ((Start = StringFinder.x(Index, "-", 496, 393)) > -1)
						{
							string contextNum = AssemblyMetadataAttribute.TrimText(CertificateEncoder.wP(Index, Start + 1), 776, 870);
							if (IsNumeric(contextNum))
							{
								Pos = ParseNumber(contextNum);
							}
							else
							{
								return null;
							}
						}
						for (return_value = this.Last; return_value != null; return_value = return_value.Prev)
						{
							if (return_value.IsMatch(Path))
							{
								if (Pos == 0)
								{
									break;
								}
								Pos--;
							}
						}
					}
					else
					{
						// Any other predicate form rejects the step.
						return null;
					}
				}
				else if (!Recursive)
				{
					// Without a predicate, the first child matching Path is chosen.
					for (return_value = this.Child; return_value != null; return_value = return_value.Next)
					{
						if (return_value.IsMatch(Path))
						{
							break;
						}
					}
				}
			}
			if (Recursive)
			{
				// In recursive mode this node is always the step's result. Only the early returns
				// above can reject it.
				return_value = this;
			}
			XPathNode result;
			if (Paths.HasMoreTokens() && return_value != null)
			{
				result = return_value.Select(Paths, false);
			}
			else
			{
				result = return_value;
			}
			return result;
		}
		public bool IsMatch(string Name)
		{
			bool result;
			// An empty name or "*" matches any node; other names go to PathMatcher.Matches.
			if (CryptoProvider.GetStringLength(Name, 1000, 907) == 0 || HmacSha1.StringsEqual(Name, "*", 43, 97))
			{
				result = true;
			}
			else
			{
				result = this.Node.Matches(Name);
			}
			return result;
		}
		private static bool IsNumeric(string Value)
		{
			// An empty string passes, since the loop body never runs.
			for (int i = 0; i < CryptoProvider.GetStringLength(Value, 26, 121); i++)
			{
				if (!CharClassifier.w(NoMoreElementsException.GetCharAt(Value, i, 511, 455), 162, 168))
				{
					return false;
				}
			}
			return true;
		}
		private static int ParseNumber(string Value)
		{
			int return_value = 0;
			for (int i = 0; i < CryptoProvider.GetStringLength(Value, 546, 577); i++)
			{
				// Subtracts the code of '0' from each character. "12" gives 0*10+1 = 1, then
				// 1*10+2 = 12.
				return_value = return_value * 10 + (NoMoreElementsException.GetCharAt(Value, i, 276, 300) - 48);
			}
			return return_value;
		}
		public bool HasAttribute(string Name, string Value)
		{
			string Prefix = "";
			// The text before the colon is compared with each attribute's Uri, and an empty prefix
			// accepts any Uri. Both name and value must then be equal for a match.
			int Start = StringFinder.x(Name, ":", 352, 281);
			if (Start >= 0)
			{
				Prefix = CertificateEncoder.A(Name, 0, Start);
				Name = CertificateEncoder.wP(Name, Start + 1);
			}
			for (int i = 0; i < this.Attributes.ItemCount(); i++)
			{
				XmlAttribute tnode = (XmlAttribute)this.Attributes.GetAt(i);
				if (CryptoProvider.GetStringLength(Prefix, 175, 204) <= 0 || HmacSha1.StringsEqual(tnode.GetUri(), Prefix, 943, 997))
				{
					if (HmacSha1.StringsEqual(tnode.GetName(), Name, 336, 282) && HmacSha1.StringsEqual(tnode.GetValue(), Value, 445, 503))
					{
						return true;
					}
				}
			}
			return false;
		}
		public void AppendChild(XPathNode Item)
		{
			// Parent is set before insertion. The node is not removed from any list it was already
			// in.
			Item.Parent = this;
			this.InsertAfter(this.Last, Item);
		}
		private void InsertAfter(XPathNode PrevNode, XPathNode Item)
		{
			// The count grows before either branch runs. A non-empty list with a given PrevNode
			// splices Item after it and moves Last when PrevNode was the tail. Otherwise Item goes
			// to the front through AddFirst.
			this.ChildCount++;
			XPathNode oldNext;
			if (this.Child != null && this.Last != null && PrevNode != null)
			{
				oldNext = PrevNode.Next;
				PrevNode.Next = Item;
				Item.Prev = PrevNode;
				Item.Next = oldNext;
				if (oldNext == null)
				{
					this.Last = Item;
				}
			}
			else
			{
				this.AddFirst(Item);
			}
		}
		private void AddFirst(XPathNode Item)
		{
			XPathNode old = this.Child;
			// On an empty list the item becomes both Child and Last with cleared sibling links.
			if (old == null)
			{
				this.Child = this.Last = Item;
				Item.Next = null;
				Item.Prev = null;
			}
			else
			{
				Item.Next = old;
				old.Prev = Item;
				this.Child = Item;
			}
		}
		public string ReadText()
		{
			string result = this.Builder.hS();
			return result;
		}
		/// <summary>
		/// Shallow copy: the clone shares Parent, sibling links, the attribute and namespace lists
		/// and Builder with the original.
		/// </summary>
		public override object Clone()
		{
			object return_value = this.MemberwiseClone();
			return return_value;
		}
	}
	internal sealed class NamespaceDeclaration : SecurityHelperBase
	{
		private string Uri;
		private string Prefix;
		public NamespaceDeclaration() : this("", "")
		{
		}
		public NamespaceDeclaration(string tUri, string tPrefix)
		{
			this.Uri = tUri;
			this.Prefix = tPrefix;
		}
		public string GetUri()
		{
			string result = this.Uri;
			return result;
		}
		public string GetPrefix()
		{
			string result = this.Prefix;
			return result;
		}
		/// <summary>
		/// Strings whose colon search gives a result above zero are compared as Prefix, colon and
		/// the string against Prefix, colon and Uri. Other strings are compared directly with Uri,
		/// and non-strings fall back to base.Equals.
		/// </summary>
		public override bool Equals(object Other)
		{
			bool result;
			if (Other is string)
			{
				string tmp = (string)Other;
				if (StringFinder.x(tmp, ":", 427, 466) > 0)
				{
					result = HmacSha1.StringsEqual(NoMoreElementsException.ConcatStrings(this.Prefix, ":", tmp, 476, 484), NoMoreElementsException.ConcatStrings(this.Prefix, ":", this.Uri, 881, 841), 301, 359);
				}
				else
				{
					result = tmp.Equals(this.Uri);
				}
			}
			else
			{
				result = base.Equals(Other);
			}
			return result;
		}
		public override int GetHashCode()
		{
			int return_value = base.GetHashCode();
			return return_value;
		}
		public override string ToString()
		{
			CharBuffer return_value = new CharBuffer();
			return_value.hR("");
			// The prefix part is skipped when Prefix is "xmlns"; the URI is then written in double
			// quotes after an equals sign.
			if (!HmacSha1.StringsEqual(this.Prefix, "xmlns", 332, 262))
			{
				return_value.hR(MessageFormatter.w(":", this.Prefix, 610, 587));
			}
			return_value.hR(NoMoreElementsException.ConcatStrings("=\"", this.Uri, "\"", 922, 930));
			string result = return_value.hS();
			return result;
		}
		public override object Clone()
		{
			object return_value = this.MemberwiseClone();
			return return_value;
		}
		/// <summary>
		/// long.Parse throws on null, on text that is not an integer and on values outside the long
		/// range.
		/// </summary>
		internal static long ParseInt64(string value, int key1, int key2)
		{
			return long.Parse(value);
		}
	}
}
