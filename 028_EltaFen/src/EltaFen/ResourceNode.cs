/*
 * Keeps named nodes in a tree where each parent holds a doubly linked list of children and a child
 * count, and finds them by slash-separated paths with bracket selectors. Cookies and link.Target
 * hold a parent's first and last child, link.Source and Queries a node's next and previous
 * sibling, and Headers its parent. Append, InsertAt and Remove keep those links and ContentLength
 * in step. ResolvePath walks the list one path token at a time, recursing into the node each token
 * finds. Each node also carries a text buffer that copies and clones duplicate rather than share.
 */
using System.Collections;

namespace EltaFen
{
    internal sealed class ResourceNode : MessageBase
	{
		/// <summary>
		/// Holds the node's text; SetText empties it before appending the new value.
		/// </summary>
		internal TextBuffer Text = new TextBuffer();
		internal int Ordinal;
		internal int Marker;
		/// <summary>
		/// Label is the node's name, and Order is the number GetSegment shows when the name is
		/// empty; Target and Source hold the last child and the next sibling.
		/// </summary>
		private ItemFilter.ItemMapping link;

		public ResourceNode()
		{
			ContentLength = 0;
			link.Label = "";
			link.Order = 0;
		}

		public ResourceNode(ResourceNode parent, int ordinal) : this(parent, "", ordinal)
		{
		}

		/// <summary>
		/// Only sets Headers, so the node is not linked into the parent's child list or counted
		/// until Append or InsertAt is called on the parent.
		/// </summary>
		public ResourceNode(ResourceNode parent, string name, int ordinal)
		{
			ContentLength = 0;
			link.Label = "";
			link.Order = 0;
			link.Label = name;
			base.Headers = parent;
			Ordinal = ordinal;
		}

		public string GetName()
		{
			return link.Label;
		}

		public void SetName(string name)
		{
			link.Label = name;
		}

		/// <summary>
		/// A named node uses its label; an unnamed one falls back to its Order wrapped in brackets,
		/// which ResolvePath sets after a bracket selector finds it.
		/// </summary>
		private string GetSegment()
		{
			string segment;
			if (ConnectionBase.MeasureLength<string>(link.Label, 395, 'Ɵ') > 0)
			{
				segment = link.Label;
			}
			else
			{
				segment = SystemHelpers.ConcatValues<object, object, object>("[", link.Order, "]", 92, 59) as string;
			}
			return segment;
		}

		/// <summary>
		/// Recurses up through Headers to the root, so the path is built from the root down, one
		/// segment per ancestor.
		/// </summary>
		public string GetPath()
		{
			string path = "";
			if (base.Headers != null)
			{
				path = ((ResourceNode)base.Headers).GetPath();
			}
			return AttributeEncoder.JoinText<string, string, string>(path, "/", GetSegment(), '˘', 654) as string;
		}

		public int GetChildCount()
		{
			return ContentLength;
		}

		public ResourceNode GetFirstChild()
		{
			return Cookies as ResourceNode;
		}

		public ResourceNode GetLastChild()
		{
			return (ResourceNode)link.Target;
		}

		public ResourceNode GetNextSibling()
		{
			return link.Source as ResourceNode;
		}

		public ResourceNode GetPreviousSibling()
		{
			return (ResourceNode)Queries;
		}

		public ResourceNode GetParent()
		{
			return (ResourceNode)base.Headers;
		}

		public int GetChildTotal()
		{
			return ContentLength;
		}

		/// <summary>
		/// The copies have no parent or siblings and take only label, ordinal and text, so
		/// grandchildren are not copied.
		/// </summary>
		public ObjectList CopyChildren()
		{
			ObjectList list = new ObjectList(ContentLength);
			ResourceNode child = (ResourceNode)Cookies;
			while (child != null)
			{
				ResourceNode copy = new ResourceNode(null, child.link.Label, child.Ordinal);
				copy.SetText(child.ReadText());
				ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(list, copy, 535, 529);
				child = (ResourceNode)child.link.Source;
			}
			return list;
		}

		public int GetSiblingCount(string name)
		{
			int count;
			if (base.Headers != null)
			{
				count = base.Headers.ContentLength;
			}
			else
			{
				count = 0;
			}
			return count;
		}

		public ResourceNode GetChild(string path)
		{
			return FindByPath(new StringTokenizer(path, "/"));
		}

		public ResourceNode FindByPath(StringTokenizer tokens)
		{
			return ResolvePath(tokens, false, false);
		}

		public ResourceNode FindByPathOptional(StringTokenizer tokens, bool matchSelf)
		{
			return ResolvePath(tokens, matchSelf, false);
		}

		/// <summary>
		/// Takes one token per call: "." stays on this node, ".." goes to the parent, and anything
		/// else is matched against the children, with an optional [n], [last()] or [last()-k]
		/// selector.
		/// </summary>
		public ResourceNode ResolvePath(StringTokenizer tokens, bool matchSelf, bool offsetIndex)
		{
			ResourceNode found = null;
			string name = tokens.NextToken();
			if (S3FileService.S3Location.StringEquals<string, string>(name, ".", 187, 193))
			{
				found = this;
			}
			else
			{
				if (S3FileService.S3Location.StringEquals<string, string>(name, "..", 992, 922))
				{
					found = base.Headers as ResourceNode;
				}
				else
				{
					int index = 0;
					int close = 0;
					string selector = "";
					int open;
					// For "item[2]" the selector becomes "2" and the name "item".
					if ((open = ItemFilter.IndexOfChar<string>(name, '[', 146, 152)) > -1)
					{
						close = RsbPanel.IndexOfChar<string>(name, ']', open, 'Ʒ', 'Ʈ');
						selector = AssemblyNames.M<string>(ByteConverter.SubstringRange(name, open + 1, close), 719, 692);
						name = AssemblyNames.M<string>(ByteConverter.SubstringRange(name, 0, open), 219, 160);
					}
					if (ConnectionBase.MeasureLength<string>(selector, 28, '\u0008') > 0 && Cookies != null)
					{
						// Counts down on each child whose name matches, so "item[2]" stops at the
						// second child named item and skips others between them; index is checked
						// against the total child count, not the count of matches.
						if (IsNumeric(selector))
						{
							index = ParseNumber(selector);
							if (offsetIndex)
								index++;
							if (index < 1 || index > ContentLength)
								return null;
							if (!matchSelf)
							{
								found = (ResourceNode)Cookies;
								while (found != null)
								{
									if (found.MatchesName(name))
										index--;
									if (index == 0)
										break;
									found = (ResourceNode)found.link.Source;
								}
								if (found != null)
								{
									// Saves the selector's own number, without the offsetIndex
									// increment, as the found node's Order.
									found.link.Order = ParseNumber(selector);
								}
							}
							else if (index != 1)
							{
								return null;
							}
						}
						else if (CertificateCodec2.StartsWithText<string, string>(selector, "last()", 481, 495))
						{
							// close becomes the k of "last()-k", or 0 when no "-" is present; a
							// non-numeric k fails the whole lookup.
							close = 0;
							if ((open = ItemFilter.IndexOfChar<string>(selector, '-', 844, 838)) > -1)
							{
								string offset = AssemblyNames.M<string>(ByteConverter.SubstringFrom(selector, open + 1), 76, 55);
								if (IsNumeric(offset))
								{
									close = ParseNumber(offset);
								}
								else
								{
									return null;
								}
							}
							// Walks backwards from the last child through Queries, so "last()-1"
							// lands on the second-to-last child with the matching name.
							found = (ResourceNode)link.Target;
							int order = found.Headers.ContentLength - close;
							while (found != null)
							{
								if (found.MatchesName(name))
								{
									if (close == 0)
										break;
									close--;
								}
								found = (ResourceNode)found.Queries;
							}
							if (found != null)
							{
								found.link.Order = order;
							}
						}
						else
						{
							return null;
						}
					}
					else if (!matchSelf)
					{
						// Without a selector, the first child whose name matches wins.
						found = (ResourceNode)Cookies;
						while (found != null && !found.MatchesName(name))
						{
							found = (ResourceNode)found.link.Source;
						}
					}
				}
			}
			// With matchSelf, this node itself is the result whenever its own name matches,
			// overriding the child search.
			if (matchSelf && MatchesName(name))
			{
				found = this;
			}
			// Later tokens always resolve against children, so matchSelf applies only to the first
			// token.
			if (tokens.HasMoreTokens() && found != null)
			{
				return found.ResolvePath(tokens, false, offsetIndex);
			}
			else
			{
				return found;
			}
		}

		/// <summary>
		/// An empty name or "*" matches every node; otherwise labels are compared ignoring case.
		/// </summary>
		public bool MatchesName(string name)
		{
			return (ConnectionBase.MeasureLength<string>(name, 905, 'Ν') == 0 || S3FileService.S3Location.StringEquals<string, string>(name, "*", 528, 618)) ? true : ByteConverter.EqualsIgnoreCase(link.Label, name);
		}

		private static bool IsNumeric(string text)
		{
			for (int i = 0; i < ConnectionBase.MeasureLength<string>(text, 948, 'Π'); i++)
			{
				if (!HuffmanNode.IsDigitChar(CharAccessor.V<string>(text, i, '\u001B', 80), '\u038B', 1002))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads digits only, with no sign: "42" gives 0*10+4 = 4, then 4*10+2 = 42; callers check
		/// IsNumeric first.
		/// </summary>
		private static int ParseNumber(string text)
		{
			int value = 0;
			for (int i = 0; i < ConnectionBase.MeasureLength<string>(text, 67, 'W'); i++)
			{
				value = value * 10 + (CharAccessor.V<string>(text, i, '\u0300', 843) - 48);
			}
			return value;
		}

		public void Append(ResourceNode child)
		{
			child.Headers = this;
			InsertAfter((ResourceNode)link.Target, child);
		}

		/// <summary>
		/// The count rises here before either branch, so Prepend never needs to change it.
		/// </summary>
		private void InsertAfter(ResourceNode after, ResourceNode child)
		{
			ContentLength++;
			// A null after means insert at the front, which is how InsertAt places index 0 first.
			if (Cookies == null || link.Target == null || after == null)
			{
				Prepend(child);
			}
			else
			{
				ResourceNode next = (ResourceNode)after.link.Source;
				after.link.Source = child;
				child.Queries = after;
				child.link.Source = next;
				if (next == null)
				{
					link.Target = child;
				}
				else
				{
					next.Queries = child;
				}
			}
		}

		/// <summary>
		/// On an empty list the child becomes both first and last, and its sibling links are
		/// cleared.
		/// </summary>
		private void Prepend(ResourceNode child)
		{
			if (Cookies == null)
			{
				link.Target = child;
				Cookies = child;
				child.link.Source = null;
				child.Queries = null;
			}
			else
			{
				child.link.Source = (ResourceNode)Cookies;
				Cookies.Queries = child;
				Cookies = child;
			}
		}

		public void RemoveByPath(string path)
		{
			ResourceNode child = GetChild(path);
			Remove(child);
		}

		/// <summary>
		/// Ignores null or a node with another parent; the removed node keeps its own sibling
		/// links.
		/// </summary>
		public void Remove(ResourceNode child)
		{
			if (child == null || child.Headers != this)
			{
				return;
			}
			ContentLength--;
			ResourceNode previous = (ResourceNode)child.Queries;
			ResourceNode next = child.link.Source as ResourceNode;
			if (previous == null)
			{
				Cookies = next;
			}
			else
			{
				previous.link.Source = next;
			}
			if (next == null)
			{
				link.Target = previous;
			}
			else
			{
				next.Queries = previous;
			}
		}

		public void RemoveAt(int index)
		{
			ResourceNode child = GetAt(index);
			if (child != null)
			{
				Remove(child);
			}
		}

		public ResourceNode FindChildByName(string name)
		{
			for (ResourceNode child = Cookies as ResourceNode; child != null; child = child.link.Source as ResourceNode)
			{
				if (child.MatchesName(name))
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// Steps index times along next-sibling links, so a negative index returns the first child
		/// and an index at or past the end returns null.
		/// </summary>
		public ResourceNode GetAt(int index)
		{
			ResourceNode child = Cookies as ResourceNode;
			while (index-- > 0 && child != null)
			{
				child = child.link.Source as ResourceNode;
			}
			return child;
		}

		/// <summary>
		/// Inserts the child at the index, so index 0 places it first; an index past the end
		/// places it last.
		/// </summary>
		public void InsertAt(ResourceNode child, int index)
		{
			child.Headers = this;
			// Index 3 in a list of five uses GetAt(2) as the node to follow, so the child becomes
			// the fourth.
			ResourceNode after = index <= 0 ? null : (index >= ContentLength ? (ResourceNode)link.Target : GetAt(index - 1));
			InsertAfter(after, child);
		}

		public void Insert(ResourceNode child, int index)
		{
			InsertAt(child, index);
		}

		public string ReadText()
		{
			return AesCounter.FormatValue<object>(Text, 570, 639) as string;
		}

		public void SetText(string text)
		{
			Text.SetLength(0);
			Text.Append(text);
		}

		/// <summary>
		/// MemberwiseClone copies the Text reference, so a new buffer is filled to keep the two
		/// nodes' text independent.
		/// </summary>
		public override object Clone()
		{
			ResourceNode copy = (ResourceNode)MemberwiseClone();
			copy.Text = new TextBuffer();
			copy.SetText(ReadText());
			return copy;
		}

		internal sealed class Snapshot
		{
			internal TextBuffer Text;
			internal Box<string> Label;
			internal Snapshot()
			{
			}
		}
	}
}
