/*
 * Keeps a tree of named nodes and finds nodes in it by slash-separated paths in an XPath-like
 * style. Each parent holds a doubly linked list of its children and a child count. The links live
 * in inherited and nested fields: ReadBuffer is the parent, WriteBuffer the next sibling,
 * state.Owner the previous sibling, state.Name the name and ReadLength the child count. Path
 * lookup takes one token per ResolvePath call and recurses into the matched node, so one tokenizer
 * is consumed across levels. Inserts and removals go through InsertAfter, Prepend and Unlink,
 * which keep firstChild, lastChild and the count in step.
 */
namespace SyleNia
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	internal sealed class PathNode : RequestState
	{
		/// <summary>
		/// Ends of this node's child list: both are null when there are no children and the same
		/// node when there is one.
		/// </summary>
		private PathNode firstChild;

		private PathNode lastChild;

		internal StringBuilderWrapper text = new StringBuilderWrapper();

		internal int Index;

		internal int Rank;

		/// <summary>
		/// Holds this node's name and its previous sibling (Owner); Clone gives each copy its own
		/// instance.
		/// </summary>
		private TimestampValue.LoaderState state = new TimestampValue.LoaderState();

		static PathNode()
		{
			AsnResolverElement.RegisterResolver();
		}

		public PathNode()
		{
			base.ReadLength = 0;
			IComparable actual = "";
			state.Name = actual as string;
			ReadOffset = 0;
		}

		public PathNode(PathNode d, int j)
			: this(d, "", j)
		{
		}

		/// <summary>
		/// Sets only the parent link; the node is not in the parent's child list until AppendChild
		/// or InsertAt adds it.
		/// </summary>
		public PathNode(PathNode d, string j, int n)
		{
			base.ReadLength = 0;
			IConvertible toString = "";
			state.Name = toString as string;
			ReadOffset = 0;
			IEquatable<string> equatable = j;
			state.Name = equatable as string;
			ReadBuffer = d;
			Index = n;
		}

		public string Value()
		{
			ICloneable cloneable = state.Name;
			return cloneable as string;
		}

		public void SetValue(string d)
		{
			PathNode node = this;
			IEquatable<string> equatable = d;
			node.state.Name = equatable as string;
		}

		/// <summary>
		/// Uses the name when it has length, otherwise a bracketed position taken from ReadOffset,
		/// which ResolvePath sets on nodes it finds by index.
		/// </summary>
		private string GetSegment()
		{
			object result;
			if (CharReader.GetStringLength<string>(state.Name, 358, '\u0127') > 0)
			{
				result = state.Name;
			}
			else
			{
				result = SignerInfo.ConcatStrings<object, object, object>("[", ReadOffset, "]", '\u017C', 342);
			}
			return result as string;
		}

		/// <summary>
		/// Builds the path by recursing up to the root, with each level adding a slash and its
		/// segment: a root "r" gives "/r" and its child "c" gives "/r/c".
		/// </summary>
		public string GetQuoteText()
		{
			IEnumerable<char> enumerable = "";
			if (ReadBuffer != null)
			{
				enumerable = ReadBuffer.GetQuoteText();
			}
			IConvertible convertible = WideKeyCipher.ConcatThree<string, string, string>(enumerable as string, "/", GetSegment(), 774, '\u0349');
			return (string)convertible;
		}

		public int GetChildCount()
		{
			int count = base.ReadLength;
			return count;
		}

		public PathNode FirstChild()
		{
			object d = firstChild;
			return (PathNode)d;
		}

		public PathNode GetMajorVersion()
		{
			object d = lastChild;
			return d as PathNode;
		}

		public PathNode NextSibling()
		{
			object n = ((RequestState)this).WriteBuffer;
			return n as PathNode;
		}

		public PathNode PreviousSibling()
		{
			object @this = state.Owner;
			return (PathNode)@this;
		}

		public PathNode Parent()
		{
			object w = ReadBuffer;
			return w as PathNode;
		}

		public int GetChildTotal()
		{
			int count = base.ReadLength;
			return count;
		}

		/// <summary>
		/// Copies only the direct children, each as a parentless node with the same name, Index and
		/// text; grandchildren and sibling links are not copied.
		/// </summary>
		public ObjectList CopyChildren()
		{
			object obj = new ObjectList(base.ReadLength);
			object obj2 = firstChild;
			while (obj2 as PathNode != null)
			{
				object array = new PathNode(null, ((PathNode)obj2).state.Name, ((PathNode)obj2).Index);
				((PathNode)array).SetText(((PathNode)obj2).GetText());
				Md5HmacKey.AppendToList<ArrayList, object>((ObjectList)obj, array as PathNode, 282, 319);
				obj2 = ((RequestState)(PathNode)obj2).WriteBuffer;
			}
			ObjectList w = obj as ObjectList;
			return (ObjectList)w;
		}

		/// <summary>
		/// Ignores d and returns the parent's child count, which includes this node, or 0 at the
		/// root.
		/// </summary>
		public int GetSiblingCount(string d)
		{
			if (ReadBuffer != null)
			{
				return ((RequestState)ReadBuffer).ReadLength;
			}
			return 0;
		}

		public PathNode SelectNode(string d)
		{
			object d2 = Select(new StringTokenizer(d, "/"));
			return (PathNode)d2;
		}

		public PathNode Select(StringTokenizer d)
		{
			object w = ResolvePath(d, false, false);
			return w as PathNode;
		}

		public PathNode SelectMaybeCreate(StringTokenizer d, bool j)
		{
			RequestState array = ResolvePath(d, j, false);
			return (object)array as PathNode;
		}

		/// <summary>
		/// j makes the first token match this node itself rather than a child, and n raises numeric
		/// predicates by one so they count from zero. A bracket predicate is split off, so
		/// "item[2]" becomes the name "item" and the predicate "2".
		/// </summary>
		public PathNode ResolvePath(StringTokenizer d, bool j, bool n)
		{
			object obj = null;
			IComparable toString = d.NextToken();
			if (OidMatcher.E<string, string>(toString as string, ".", 44, 77))
			{
				obj = this;
			}
			else if (OidMatcher.E<string, string>(toString as string, "..", 699, 730))
			{
				obj = ReadBuffer;
			}
			else
			{
				int num = 0;
				int num2 = 0;
				IComparable comparable = "";
				if ((num = SerializerList.FindIndex<string>((string)toString, '[', 856, 851)) > -1)
				{
					num2 = IndexOfCharFrom.y<string>(toString as string, ']', num, 'Ζ', 940);
					comparable = ToStringValue.f<string>(TextCodec.Slice((string)toString, num + 1, num2), '\u02F4', 756);
					toString = ToStringValue.f<string>(TextCodec.Slice((string)toString, 0, num), '˭', 749);
				}
				// Predicates apply only when there are children; otherwise control falls to the
				// plain name search below, which finds nothing in an empty list.
				if (CharReader.GetStringLength<string>(comparable as string, 971, '\u038A') > 0 && firstChild != null)
				{
					if (IsNumber(comparable as string))
					{
						num = ParseNumber(comparable as string);
						if (n)
						{
							num++;
						}
						// The bound is the total child count, not the number of matching children;
						// if fewer children match, the loop below ends with obj null.
						if (num < 1 || num > base.ReadLength)
						{
							return null;
						}
						if (!j)
						{
							// Counts down on each name match: with children a, item, b, item and
							// "item[2]", num drops to 1 at the first item and to 0 at the second,
							// which is kept.
							for (obj = firstChild; obj != null; obj = ((RequestState)(PathNode)obj).WriteBuffer)
							{
								if (((PathNode)obj).MatchesName(toString as string))
								{
									num--;
								}
								if (num == 0)
								{
									break;
								}
							}
							// Stores the predicate as written, without the n adjustment.
							if (obj != null)
							{
								(obj as PathNode).ReadOffset = ParseNumber((string)comparable);
							}
						}
						else if (num != 1)
						{
							// In j mode only [1] is accepted; obj stays null, and the check after
							// the branches can still pick this node.
							return null;
						}
					}
					else if (MatchReader.StartsWithValue<string, string>(comparable as string, "last()", '\u0342', '\u0321'))
					{
						num2 = 0;
						// An optional "-k" suffix sets how many matches to skip from the end. A
						// non-numeric suffix fails, while an empty one counts as 0 because
						// IsNumber accepts empty strings.
						if ((num = SerializerList.FindIndex<string>(comparable as string, '-', 537, 530)) > -1)
						{
							IComparable comparable2 = ToStringValue.f<string>(TextCodec.SubstringFrom(comparable as string, num + 1), 'Ċ', 266);
							if (IsNumber(comparable2 as string))
							{
								num2 = ParseNumber(comparable2 as string);
							}
							else
							{
								return null;
							}
						}
						obj = lastChild;
						// The position is the parent's child count minus k, e.g. 4 - 1 = 3 for
						// last()-1 among four children.
						int position = ((RequestState)(obj as PathNode).ReadBuffer).ReadLength - num2;
						// Walks backward through previous-sibling links, skipping k matching nodes
						// and stopping on the next match.
						for (; obj != null; obj = (obj as PathNode).state.Owner)
						{
							if (((PathNode)obj).MatchesName((string)toString))
							{
								if (num2 == 0)
								{
									break;
								}
								num2--;
							}
						}
						if (obj != null)
						{
							(obj as PathNode).ReadOffset = position;
						}
					}
					else
					{
						// Any other predicate form makes the whole lookup fail.
						return null;
					}
				}
				else if (!j)
				{
					for (obj = firstChild; obj != null; obj = ((RequestState)(PathNode)obj).WriteBuffer)
					{
						if (((PathNode)obj).MatchesName(toString as string))
						{
							break;
						}
					}
				}
			}
			if (j && MatchesName(toString as string))
			{
				obj = this;
			}
			// Stops at the last token or on a miss; otherwise recurses with j cleared, so only the
			// first level can match this node itself.
			if (!d.HasMoreTokens() || obj == null)
			{
				return obj as PathNode;
			}
			return (obj as PathNode).ResolvePath(d, false, n) as PathNode;
		}

		public bool MatchesName(string d)
		{
			// An empty name or "*" acts as a wildcard; any other name is compared with this node's
			// name ignoring case.
			if (CharReader.GetStringLength<string>(d, 912, 'ϑ') == 0 || OidMatcher.E<string, string>(d, "*", 306, 339))
			{
				return true;
			}
			return TextCodec.EqualsIgnoreCase(state.Name, d);
		}

		private static bool IsNumber(string d)
		{
			// Returns true for an empty string, since the loop never runs.
			for (int num = 0; num < CharReader.GetStringLength<string>(d, 970, '\u038B'); num++)
			{
				if (!ConversionHelper.IsDigitChar(CharAt.K<string>(d, num, 772, '\u036C'), 48, 17))
				{
					return false;
				}
			}
			return true;
		}

		private static int ParseNumber(string d)
		{
			int num = 0;
			// Accumulates decimal digits from left to right: "42" gives 0*10+4 = 4, then 4*10+2 =
			// 42.
			for (int i = 0; i < CharReader.GetStringLength<string>(d, 84, '\u0015'); i++)
			{
				num = num * 10 + (CharAt.K<string>(d, i, 58, 'R') - 48);
			}
			int result = num;
			return result;
		}

		public void AppendChild(PathNode d)
		{
			d.ReadBuffer = this;
			InsertAfter(lastChild, d);
		}

		/// <summary>
		/// Places j right after d and counts it; with no anchor or an empty list, j goes to the
		/// front instead.
		/// </summary>
		private void InsertAfter(PathNode d, PathNode j)
		{
			((RequestState)this).ReadLength++;
			if (firstChild == null || lastChild == null || d == null)
			{
				Prepend(j);
				return;
			}
			// Splices j between d and d's old next sibling, fixing links in both directions; if d
			// was last, j becomes lastChild.
			object obj = ((RequestState)d).WriteBuffer;
			((RequestState)d).WriteBuffer = j;
			j.state.Owner = ((RequestState)d) as PathNode;
			((RequestState)j).WriteBuffer = obj as PathNode;
			if (obj as PathNode == null)
			{
				lastChild = j;
			}
			else
			{
				((PathNode)obj).state.Owner = j;
			}
		}

		/// <summary>
		/// In an empty list d becomes both first and last with no siblings; otherwise d is linked
		/// in front of the old first child.
		/// </summary>
		private void Prepend(PathNode d)
		{
			object obj = firstChild;
			if (obj as PathNode == null)
			{
				firstChild = (lastChild = d);
				d.state.Owner = null;
				((RequestState)d).WriteBuffer = null;
			}
			else
			{
				((RequestState)d).WriteBuffer = firstChild;
				firstChild.state.Owner = ((RequestState)d) as PathNode;
				firstChild = d;
			}
		}

		/// <summary>
		/// Unlink runs on this node, so a selected node is removed only if it is a direct child;
		/// deeper matches stay in place.
		/// </summary>
		public void RemoveByPath(string d)
		{
			object obj = SelectNode(d);
			if (obj as PathNode != null)
			{
				Unlink(obj as PathNode);
			}
		}

		public void Unlink(PathNode d)
		{
			// A node with another parent is ignored and the count is left unchanged.
			if (!object.ReferenceEquals(d.ReadBuffer, this))
			{
				return;
			}
			((RequestState)this).ReadLength--;
			object obj = d.state.Owner;
			object obj2 = ((RequestState)d).WriteBuffer;
			// Bridges the neighbours; a missing neighbour means d was at an end, so firstChild or
			// lastChild moves to the other neighbour.
			if (obj as PathNode == null)
			{
				firstChild = (obj2 as PathNode);
			}
			else
			{
				((RequestState)(PathNode)obj).WriteBuffer = (PathNode)obj2;
			}
			if (obj2 as PathNode == null)
			{
				lastChild = (obj as PathNode);
			}
			else
			{
				((PathNode)obj2).state.Owner = (PathNode)obj;
			}
		}

		public void RemoveAt(int d)
		{
			RequestState obj = GetChildAt(d);
			if ((PathNode)obj != null)
			{
				Unlink((PathNode)obj);
			}
		}

		public PathNode FindChild(string d)
		{
			for (RequestState obj = firstChild; obj != null; obj = ((RequestState)(PathNode)obj).WriteBuffer)
			{
				if (((PathNode)obj).MatchesName(d))
				{
					return (PathNode)obj;
				}
			}
			return null;
		}

		/// <summary>
		/// Steps d links from the first child. Zero or a negative value gives the first child, and
		/// an index past the end gives null.
		/// </summary>
		public PathNode GetChildAt(int d)
		{
			object obj = firstChild;
			while (d-- > 0 && obj as PathNode != null)
			{
				obj = ((RequestState)(PathNode)obj).WriteBuffer;
			}
			return obj as PathNode;
		}

		/// <summary>
		/// The new node goes after the child at index j, not at j: with a, b, c, InsertAt(x, 1)
		/// gives a, b, x, c, and an index past the end puts x first.
		/// </summary>
		public void InsertAt(PathNode d, int j)
		{
			d.ReadBuffer = this;
			object obj = GetChildAt(j);
			InsertAfter(obj as PathNode, d);
		}

		public void Insert(PathNode d, int j)
		{
			InsertAt(d, j);
		}

		public string GetText()
		{
			IEnumerable enumerable = OtherPrimeInfo.ToText<object>(text, 'ʠ', 720);
			return (string)enumerable;
		}

		public void SetText(string d)
		{
			text.g(0);
			text.AppendString(d);
		}

		/// <summary>
		/// The clone gets its own state and text but shares the original's parent, sibling and
		/// child references, so both see the same child nodes.
		/// </summary>
		public override object Clone()
		{
			object obj = MemberwiseClone();
			((PathNode)obj).state = new TimestampValue.LoaderState();
			((PathNode)obj).state.Name = state.Name;
			((PathNode)obj).state.Owner = state.Owner;
			((PathNode)obj).text = new StringBuilderWrapper();
			((PathNode)obj).text.AppendString(GetText());
			return obj;
		}

		/// <summary>
		/// Only clears the list; j and n are not used.
		/// </summary>
		internal static void ResetList<T0>(T0 d, int j, int n) where T0 : ArrayList
		{
			d.Clear();
		}

		/// <summary>
		/// Casts both arguments to string and searches from index n; q and r are not used.
		/// </summary>
		internal static int IndexOfFrom<T0, T1>(T0 d, T1 j, int n, char q, short r) where T0 : class where T1 : class
		{
			return ((string)(object)d).IndexOf((string)(object)j, n);
		}

		/// <summary>
		/// Returns d.Next(j), a value from 0 up to but not including j; n and q are not used.
		/// </summary>
		internal static int RandomNext<T0>(T0 d, int j, char n, int q) where T0 : Random
		{
			return d.Next(j);
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct Handle
		{
			internal IntPtr Address;
		}
	}
}
