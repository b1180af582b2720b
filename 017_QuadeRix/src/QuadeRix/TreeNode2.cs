/*
 * Keeps a named tree in which each node holds its children as a doubly linked list and a text
 * value in nameBuffer, and lets callers address nodes by slash-separated paths. A node's
 * firstChild is the head of that list, links.Secondary the tail and links.Count the child count,
 * while links.Primary and the base PreviousSibling chain it to its siblings. AddChild, InsertAt
 * and RemoveChild keep these together, and SelectFrom walks them to resolve one path token per
 * call, recursing for the rest. A constructor that sets ParentNode does not link the node into its
 * parent's list; an insert method must do that.
 */
namespace QuadeRix
{
	using System;
	using System.Collections;

	using MelmeTro;

	internal sealed class TreeNode2:NodeBase2
	{
		/// <summary>
		/// Head of this node's child list; null when links.Count is 0.
		/// </summary>
		private TreeNode2 firstChild;
		internal TextBuilder nameBuffer;
		internal int index;
		internal int ordinal;
		private int position;
		/// <summary>
		/// Count holds this node's number of children, Secondary its last child and Primary its
		/// next sibling.
		/// </summary>
		private Hash384Algorithm.WorkState links;
		public TreeNode2()
		{
			this.links = new Hash384Algorithm.WorkState();
			this.nameBuffer = new TextBuilder();
			int num = 0;
			this.links.Count = num;
			base.nodeName = "";
			this.position = 0;
        }
        public TreeNode2(TreeNode2 par, int max) : this(par, "", max)
        {

        }
		/// <summary>
		/// Sets the parent reference only, so the parent's links.Count and list are unchanged until
		/// AddChild or InsertAt is called on it.
		/// </summary>
		public TreeNode2(TreeNode2 par, string eName, int max)
		{
			this.links = new Hash384Algorithm.WorkState();
			this.nameBuffer = new TextBuilder();
			int num = 0;
			this.links.Count = num;
			base.nodeName = "";
			this.position = 0;
			base.nodeName = eName;
			base.ParentNode = par;
			this.index = max;
		}
		public string GetName()
		{
			return (string)base.nodeName;
		}
		public void SetName(string NewName)
		{
			base.nodeName = NewName;
		}
		/// <summary>
		/// An unnamed node shows as its bracketed position, which stays 0 until SelectFrom resolves
		/// it by index.
		/// </summary>
		private string GetPathSegment()
		{
			object result;
			if (EncodeStream.GetStringLength<string>(base.nodeName, 314, 269) > 0)
			{
				result = base.nodeName;
			}
			else
			{
				result = Asn1BitString.JoinValues<object, object, object>("[", this.position, "]", 195, 163);
			}
			return (string)result;
		}
		/// <summary>
		/// Recurses to the root, so a root's own path builds on an empty string.
		/// </summary>
		public string GetPath()
		{
			object param = "";
			if (base.ParentNode != null)
			{
				param = base.ParentNode.GetPath();
			}
			object path = TransferPump.ReplaceText<string, string, string>(param as string, "/", this.GetPathSegment(), '˞', '˕');
			return path as string;
		}
		/// <summary>
		/// Returns the child count, the same value as GetSize, not a node.
		/// </summary>
		public int GetFirstChild()
		{
			int c = this.links.Count;
			return c;
		}
		public TreeNode2 GetNamespaceUri()
		{
			NodeBase2 wp = this.firstChild;
			return wp as TreeNode2;
		}
		public new TreeNode2 GetLastChild()
		{
			NodeBase2 wp = this.links.Secondary;
			return (TreeNode2)wp;
		}
		public new TreeNode2 GetNextSibling()
		{
			NodeBase2 wp = this.links.Primary;
			return wp as TreeNode2;
		}
		public new TreeNode2 GetPreviousSibling()
		{
			NodeBase2 wp = base.PreviousSibling;
			return wp as TreeNode2;
		}
		public new TreeNode2 GetParent()
		{
			object obj = base.ParentNode;
			return obj as TreeNode2;
		}
		public int GetSize()
		{
			int c = this.links.Count;
			return c;
		}
		/// <summary>
		/// Each copy gets the child's name, index and buffer text but a null parent and no children
		/// of its own, so editing the copies leaves this tree untouched.
		/// </summary>
		public UntypedList ToNodeList()
		{
			object obj = new UntypedList(this.links.Count);
			object obj2 = this.firstChild;
			while (obj2 != null)
			{
				object obj3 = new TreeNode2(null, ((NodeBase2)(TreeNode2)obj2).nodeName, ((TreeNode2)obj2).index);
				(obj3 as TreeNode2).SetBufferText((obj2 as TreeNode2).GetBufferText());
				SessionHandler.CollectState<ArrayList, object>(obj as UntypedList, obj3 as TreeNode2, 521, 620);
				obj2 = ((TreeNode2)obj2).links.Primary;
			}
			return obj as UntypedList;
		}
		/// <summary>
		/// The argument is not read; a root gives 0, any other node its parent's child count, which
		/// includes itself.
		/// </summary>
		public int GetSiblingCount(string a)
		{
			int c;
			if (base.ParentNode != null)
			{
				c = base.ParentNode.links.Count;
			}
			else
			{
				c = 0;
			}
			return c;
		}
		public TreeNode2 SelectNode(string aPath)
		{
			object obj = this.SelectFirst(new StringTokenizer(aPath, "/"));
			return obj as TreeNode2;
		}
		public TreeNode2 SelectFirst(StringTokenizer aPath)
		{
			object result = this.SelectFrom(aPath, false, false);
			return (TreeNode2)result;
		}
		public TreeNode2 SelectOrNull(StringTokenizer aPath, bool create)
		{
			object obj = this.SelectFrom(aPath, create, false);
			return obj as TreeNode2;
		}
		public new TreeNode2 SelectFrom(StringTokenizer aPath, bool create, bool ignElemNotFnd)
		{
			object wp = null;

			// Consumes exactly one token; any tokens left are handled by the recursive call at the
			// end.
			object obj = aPath.NextToken();
			if (TextHelper2.Matches<string, string>(obj as string, ".", 385, 438))
			{
				wp = this;
			}
			else if (TextHelper2.Matches<string, string>(obj as string, "..", 441, 398))
			{
				wp = base.ParentNode;
			}
			else
			{
				int num = 0;
				int num2 = 0;
				string text = "";
				// For a token such as "item[2]" the name becomes "item" and the bracket text "2".
				if ((num = SocketSupport.IndexOfChar<string>(obj as string, '[', 529, 599)) > -1)
				{
					num2 = SearchHelper.FindIndex<string>(obj as string, ']', num, 121, 33);
					text = EnumParser.TrimText<string>(TextCodec.Substring(obj as string, num + 1, num2), 320, 330);
					obj = EnumParser.TrimText<string>(TextCodec.Substring(obj as string, 0, num), 775, 781);
				}
				// A bracket on a node with no children skips this branch and, since firstChild is
				// null, leaves wp null.
				if (EncodeStream.GetStringLength<string>(text, 435, 388) > 0 && this.firstChild != null)
				{
					// Positions are 1-based and count only children whose name matches; with
					// children a, b, a and "a[2]", num goes 2, 1 at the first a, 0 at the third
					// child, which is returned.
					if (TreeNode2.IsNumeric(text))
					{
						num = TreeNode2.ParsePosition(text);
						// This flag shifts the requested position up by one.
						if (ignElemNotFnd)
						{
							num++;
						}
						// Checked against all children, not only those with a matching name, so an
						// index past the matches still walks off the list and yields null.
						if (num < 1 || num > this.links.Count)
						{
							return null;
						}
						if (!create)
						{
							wp = this.firstChild;
							while (wp != null)
							{
								if ((wp as TreeNode2).MatchesName(obj as string))
								{
									num--;
								}
								if (num == 0)
								{
									break;
								}
								wp = ((TreeNode2)wp).links.Primary;
							}
							if (wp != null)
							{
								(wp as TreeNode2).position = TreeNode2.ParsePosition(text);
							}
						}
						else if (num != 1)
						{
							return null;
						}
					}
					else if (TextHelper2.Matches<string, string>(text, "last()", 530, 554))
					{
						int num3 = 0;
						if ((num = SocketSupport.IndexOfChar<string>(text, '-', 106, 44)) > -1)
						{
							object obj2 = EnumParser.TrimText<string>(TextCodec.TailOfString(text, num + 1), 421, 431);
							if (TreeNode2.IsNumeric(obj2 as string))
							{
								num3 = TreeNode2.ParsePosition(obj2 as string);
							}
							else
							{
								return null;
							}
						}
						// Walks backward from the last child, passing num3 matching siblings
						// before stopping, and records the position as child count minus num3.
						wp = this.links.Secondary;
						int num4 = (((NodeBase2)(wp as TreeNode2)).ParentNode.links.Count - num3);
						while (wp != null)
						{
							if ((wp as TreeNode2).MatchesName(obj as string) && num3-- <= 0)
							{
								break;
							}
							wp = ((NodeBase2)(TreeNode2)wp).PreviousSibling;
						}
						if (wp != null)
						{
							(wp as TreeNode2).position = num4;
						}
					}
					else
					{
						return null;
					}
				}
				else if (!create)
				{
					wp = this.firstChild;
					while (wp != null)
					{
						if ((wp as TreeNode2).MatchesName(obj as string))
						{
							break;
						}
						wp = (wp as TreeNode2).links.Primary;
					}
				}
			}
			// In create mode the node matches itself by name rather than searching its children.
			if (create && this.MatchesName(obj as string))
			{
				wp = this;
			}
			object wp2;
			if (aPath.HasMoreTokens() && wp as TreeNode2 != null)
			{
				// Deeper levels always search without create, whatever was passed in.
				wp2 = (wp as TreeNode2).SelectFrom(aPath, false, ignElemNotFnd);
			}
			else
			{
				wp2 = wp as TreeNode2;
			}
			return wp2 as TreeNode2;
		}
		public bool MatchesName(string EName)
		{
			bool result;
			// An empty name or "*" matches any node; otherwise the comparison ignores case.
			if (EncodeStream.GetStringLength<string>(EName, 53, 2) == 0 || TextHelper2.Matches<string, string>(EName, "*", 694, 641))
			{
				result = true;
			}
			else
			{
				result = TextCodec.EqualsIgnoreCase(base.nodeName, EName);
			}
			return result;
		}
		/// <summary>
		/// An empty string counts as numeric because the loop never runs.
		/// </summary>
		private static bool IsNumeric(string aList)
		{
			int i = 0;
			while (i < EncodeStream.GetStringLength<string>(aList, 189, 138))
			{
				if (!MelmeTro.ScpportOps.WebStart.IsDigitCheck(DotStuffedReader.CharAt<string>(aList, i, '͜', 844), 742, 691))
				{
					return false;
				}
				i++;
			}
			return true;
		}
		private static int ParsePosition(string aPos)
		{
			int num = 0;
			int i = 0;
			while (i < EncodeStream.GetStringLength<string>(aPos, 803, 788))
			{
				// Builds the number digit by digit; "12" gives 0*10+1 = 1, then 1*10+2 = 12.
				num = num * 10 + (DotStuffedReader.CharAt<string>(aPos, i, '̼', 812) - '0');
				i++;
			}
			return num;
		}
		public void AddChild(TreeNode2 A_1)
		{
			((NodeBase2)A_1).ParentNode = this;
			// Appends by inserting after the current last child; with no children it falls back to
			// PrependChild.
			this.InsertAfter(this.links.Secondary, A_1);
		}
		private void InsertAfter(TreeNode2 A_1, TreeNode2 A_2)
		{
			// The count is raised before linking, so both branches below leave it correct.
			int num = this.links.Count + 1;
			this.links.Count = num;
			// A null anchor or an empty list makes the new node the first child.
			if (!(this.firstChild != null && this.links.Secondary != null && A_1 != null))
			{
				this.PrependChild(A_2);
			}
			else
			{
				object obj = A_1.links.Primary;
				A_1.links.Primary = (A_2 as TreeNode2);
				((NodeBase2)A_2).PreviousSibling = A_1;
				A_2.links.Primary = (TreeNode2)(obj as TreeNode2);
				// When the anchor was the tail, the new node becomes the new tail.
				if (!(obj as TreeNode2 != null))
				{
					this.links.Secondary = (A_2 as TreeNode2);
				}
				else
				{
					((NodeBase2)(obj as TreeNode2)).PreviousSibling = A_2;
				}
			}
		}
		private void PrependChild(TreeNode2 A_1)
		{
			object obj = this.firstChild;
			if (!(obj as TreeNode2 != null))
			{
				// Into an empty list the node becomes both head and tail with no siblings.
				this.firstChild = (this.links.Secondary = (A_1 as TreeNode2));
				(A_1 as TreeNode2).links.Primary = null;
				((NodeBase2)A_1).PreviousSibling =null;
			}
			else
			{
				A_1.links.Primary = (TreeNode2)this.firstChild;
				((NodeBase2)this.firstChild).PreviousSibling = A_1;
				this.firstChild = A_1;
			}
		}
		public void RemoveByPath(string aPath)
		{
			object obj = this.SelectNode(aPath);
			this.RemoveChild(obj as TreeNode2);
		}
		public void RemoveChild(TreeNode2 A_1)
		{
			// Ignores null and nodes whose parent is a different node, so the count never drops
			// for a foreign node.
			if (A_1 == null || ((NodeBase2)A_1).ParentNode != this)
			{
				return;
			}
			int num = this.links.Count - 1;
			this.links.Count = num;
			object obj = ((NodeBase2)A_1).PreviousSibling;
			object obj2 = A_1.links.Primary;
			// Bypasses the node from both sides, moving head or tail when it was at an end; the
			// removed node keeps its own parent and sibling references.
			if (!(obj as TreeNode2 != null))
			{
				this.firstChild = (obj2 as TreeNode2);
			}
			else
			{
				(obj as TreeNode2).links.Primary = (obj2 as TreeNode2);
			}
			if (!(obj2 as TreeNode2 != null))
			{
				this.links.Secondary = (TreeNode2)obj;
			}
			else
			{
				((NodeBase2)(obj2 as TreeNode2)).PreviousSibling = obj as TreeNode2;
			}
		}
		public void RemoveAt(int aPos)
		{
			object obj = this.GetChildAt(aPos);
			if (obj as TreeNode2 != null)
			{
				this.RemoveChild(obj as TreeNode2);
			}
		}
		public TreeNode2 FindChild(string AName)
		{
			object obj = this.firstChild;
			while (obj as TreeNode2 != null)
			{
				if ((obj as TreeNode2).MatchesName(AName))
				{
					return obj as TreeNode2;
				}
				obj = ((TreeNode2)obj).links.Primary;
			}
			return null;
		}
		/// <summary>
		/// Zero-based; 0 or a negative value gives the first child, and a value at or past the
		/// count gives null.
		/// </summary>
		public TreeNode2 GetChildAt(int aPos)
		{
			object obj = this.firstChild;
			while (obj != null && aPos-- > 0)
			{
				obj = ((TreeNode2)obj).links.Primary;
			}
			return obj as TreeNode2;
		}
		public void InsertAt(TreeNode2 NewItem, int aPos)
		{
			// The new node goes after the child at aPos.
			((NodeBase2)NewItem).ParentNode = this;
			// A null result from an out-of-range aPos makes InsertAfter prepend, so NewItem then
			// becomes the first child.
			object obj = this.GetChildAt(aPos);
			InsertAfter((obj as TreeNode2), NewItem);
		}
		public void Insert(TreeNode2 NewItem, int aPos)
		{
			this.InsertAt(NewItem, aPos);
		}
		public string GetBufferText()
		{
			object obj = EdiHelpers.FormatAsString<object>(this.nameBuffer, 'Ĵ', 370);
			return obj as string;
		}
		public void SetBufferText(string NewValue)
		{
			// Clears the buffer first so the new text replaces rather than extends the old.
			this.nameBuffer.SetLength(0);
			this.nameBuffer.Append(NewValue);
		}
		public override object Clone()
		{
			// A shallow copy: the clone refers to the same firstChild, parent and sibling nodes as
			// the original, and none of them points back to it.
			object result = base.MemberwiseClone();
			return result;
		}
	}
}
