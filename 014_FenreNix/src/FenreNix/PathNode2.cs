/*
 * A named tree node whose children form a doubly linked list: the parent keeps firstChild,
 * lastChild and childCount, and each child's nodeData keeps its previous (primary) and next
 * (secondary) sibling. Children must be attached through AppendChild or InsertAt, which set parent
 * before linking, because path lookups and RemoveChild rely on it. FindNode resolves "/"-separated
 * paths one step per level through ResolvePathRecursive, handling ".", "..", "*", names compared
 * without case, numeric positions, and last() with an optional offset. Each node keeps its value
 * text in its own TextBuilder.
 */
using System.Collections;
using System.Security;

namespace FenreNix
{
	internal sealed class PathNode2 : NodeBase
	{
		private PathNode2 parent;
		internal TextBuilder valueBuffer;
		internal int indexValue;
		internal int siblingIndex;
		private BufferPacket.Descriptor nodeData;
		public PathNode2()
		{
			this.nodeData = new BufferPacket.Descriptor();
			this.valueBuffer = new TextBuilder();
			base.childCount = 0;
			this.nodeData.label = "";
			base.position = 0;
		}
		public PathNode2(PathNode2 parent, int index) : this(parent, "", index)
		{
		}
		public PathNode2(PathNode2 parent, string name, int index)
		{
			this.nodeData = new BufferPacket.Descriptor();
			this.valueBuffer = new TextBuilder();
			base.childCount = 0;
			this.nodeData.label = "";
			base.position = 0;
			this.nodeData.label = name;
			this.parent = parent;
			this.indexValue = index;
		}
		public string GetName()
		{
			return this.nodeData.label;
		}
		public void SetName(string name)
		{
			this.nodeData.label = name;
		}
		private string GetPathSegment()
		{
			string result;
			// Named nodes use their label; unnamed ones use "[position]", where position is set
			// only when ResolvePathRecursive reaches the node through an indexed or last() step.
			if (ConfigurationRecord.GetHeaderIndex<string>(this.nodeData.label, 955, 945) > 0)
			{
				result = this.nodeData.label;
			}
			else
			{
				result = RsaPrivateKey.ConcatValues<object, object, object>("[", base.position, "]", 'a', '\u0010');
			}
			return result;
		}
		public string GetFullPath()
		{
			// Builds the path by recursing to the root and appending "/segment" at each level; for
			// example, root "r" with child "a" gives "/r/a".
			string result = "";
			if (this.parent != null)
			{
				result = this.parent.GetFullPath();
			}
			return RsaRawKey.ConcatStrings<string, string, string>(result, "/", this.GetPathSegment(), 'F', 93);
		}
		public int GetDepth()
		{
			// Returns the number of direct children, the same value as GetChildCount.
			return base.childCount;
		}
		public PathNode2 GetFirstChild()
		{
			return this.firstChild;
		}
		public PathNode2 GetLastChild()
		{
			return this.lastChild;
		}
		public PathNode2 GetOsMajorVersion()
		{
			// Returns the next sibling (secondary), as GetChildrenList and the lookup loops use
			// it.
			return this.nodeData.secondary;
		}
		public PathNode2 GetPrevSibling()
		{
			return this.nodeData.primary;
		}
		public PathNode2 GetParent()
		{
			return this.parent;
		}
		public int GetChildCount()
		{
			return base.childCount;
		}
		public TrackedArrayList GetChildrenList()
		{
			// Each entry is a new detached PathNode2 with the child's name, indexValue and value
			// text but no parent, links or children, so editing the entries leaves the tree
			// unchanged.
			TrackedArrayList children = new TrackedArrayList(base.childCount);
			PathNode2 child = this.firstChild;
			while (child != null)
			{
				PathNode2 copy = new PathNode2(null, child.nodeData.label, child.indexValue);
				copy.SetValueText(child.GetValueText());
				CollectionHelper.K<ArrayList, object>(children, copy, 329, 314);
				child = child.nodeData.secondary;
			}
			return children;
		}
		public int GetParentChildCount(string name)
		{
			int result;
			if (this.parent != null)
			{
				result = this.parent.childCount;
			}
			else
			{
				result = 0;
			}
			return result;
		}
		public PathNode2 FindNode(string path)
		{
			return this.FindNodeByPath(new CharTableA(path, "/"));
		}
		public PathNode2 FindNodeByPath(CharTableA path)
		{
			return this.ResolvePathRecursive(path, false, false);
		}
		public PathNode2 ResolvePath(CharTableA path, bool includeSelf)
		{
			return this.ResolvePathRecursive(path, includeSelf, false);
		}
		public PathNode2 ResolvePathRecursive(CharTableA path, bool includeSelf, bool nextPosition)
		{
			// Takes one step from path per call: "." stays here, ".." goes to the parent, and
			// anything else is a child name with an optional bracket predicate. When path.P() is
			// true and a node was found, the same path object goes to that node, so each level
			// consumes the next step. Deeper levels always use includeSelf false but keep
			// nextPosition.
			PathNode2 node = null;
			string step = (string) path.N();
			if (StringMatcher.StringEquals<string, string>(step, ".", 'ͳ', 'ͧ'))
			{
				node = this;
			}
			else
			{
				if (StringMatcher.StringEquals<string, string>(step, "..", 'ʻ', 'ʯ'))
				{
					node = this.parent;
				}
				else
				{
					int bracketStart = 0;
					int bracketEnd = 0;
					string predicate = "";
					// Splits "name[pred]" into the name before '[' and the predicate text after
					// it, passing both through NormalizeText.
					if ((bracketStart = CertificateStore4.FindCharIndex<string>(step, '[', 'Ɯ', 'Ɣ')) > -1)
					{
						bracketEnd = BracketFinder.v<string>(step, ']', bracketStart, 982, 'ε');
						predicate = SignerInfoHandler.NormalizeText<string>(TextConverter.Substring(step, bracketStart + 1, bracketEnd), 273, 330);
						step = SignerInfoHandler.NormalizeText<string>(TextConverter.Substring(step, 0, bracketStart), 12, 87);
					}
					if (ConfigurationRecord.GetHeaderIndex<string>(predicate, 1012, 1022) > 0 && this.firstChild != null)
					{
						// Numeric predicate: a 1-based count over children whose name matches,
						// first bounded by the childCount of all children; nextPosition adds one.
						// Example: with children a, b, a, "a[2]" counts the first a (1 left),
						// skips b, counts the third (0) and stops there, setting its position to
						// 2. "a[3]" passes the bound but runs out of matches and gives null.
						if (PathNode2.IsNumeric(predicate))
						{
							int index = PathNode2.ParseNumber(predicate);
							if (nextPosition)
							{
								index++;
							}
							if (index >= 1 && index <= base.childCount)
							{
								if (!includeSelf)
								{
									node = this.firstChild;
									while (node != null)
									{
										if (node.MatchesName(step))
										{
											index--;
										}
										if (index == 0)
										{
											break;
										}
										node = node.nodeData.secondary;
									}
									if (node != null)
									{
										node.position = PathNode2.ParseNumber(predicate);
									}
								}
								else
								{
									// With includeSelf only [1] is accepted; node stays null here,
									// and the self-match further down may supply this node.
									if (index != 1)
									{
										return null;
									}
								}
							}
							else
							{
								return null;
							}
						}
						else
						{
							// A non-numeric predicate must match last(); any other form returns
							// null.
							if (!AsyncResultBase.MatchPrefix<string, string>(predicate, "last()", '?', 58))
							{
								return null;
							}
							// An optional "-k" after last() must be all digits, and it skips k
							// matching children while walking back from lastChild. Example: with
							// children a, b, a, "a[last()-1]" uses up k on the third a, skips b,
							// and returns the first a with position 3 − 1 = 2.
							int offset = 0;
							if ((bracketStart = CertificateStore4.FindCharIndex<string>(predicate, '-', '´', '¼')) > -1)
							{
								string offsetText = SignerInfoHandler.NormalizeText<string>(TextConverter.TailOf(predicate, bracketStart + 1), 254, 165);
								if (PathNode2.IsNumeric(offsetText))
								{
									offset = PathNode2.ParseNumber(offsetText);
								}
								else
								{
									return null;
								}
							}
							node = this.lastChild;
							// node.parent is this node when the children were attached through
							// AppendChild or InsertAt.
							int lastPosition = node.parent.childCount - offset;
							while (node != null)
							{
								if (node.MatchesName(step))
								{
									if (offset == 0)
									{
										break;
									}
									offset--;
								}
								node = node.nodeData.primary;
							}
							if (node != null)
							{
								node.position = lastPosition;
							}
						}
					}
					else
					{
						// With no predicate, the first child whose name matches is chosen, so "*"
						// gives firstChild.
						if (!includeSelf)
						{
							node = this.firstChild;
							while (node != null)
							{
								if (node.MatchesName(step))
								{
									break;
								}
								node = node.nodeData.secondary;
							}
						}
					}
				}
			}
			// With includeSelf, a matching name selects this node and overrides any child found
			// above.
			if (includeSelf && this.MatchesName(step))
			{
				node = this;
			}
			PathNode2 result;
			if (path.P() && node != null)
			{
				result = node.ResolvePathRecursive(path, false, nextPosition);
			}
			else
			{
				result = node;
			}
			return result;
		}
		public bool MatchesName(string name)
		{
			bool result;
			// The wildcard "*" matches any node; otherwise labels are compared with
			// EqualsIgnoreCase.
			if (ConfigurationRecord.GetHeaderIndex<string>(name, 262, 268) == 0 || StringMatcher.StringEquals<string, string>(name, "*", 'þ', 'ê'))
			{
				result = true;
			}
			else
			{
				result = TextConverter.EqualsIgnoreCase(this.nodeData.label, name);
			}
			return result;
		}
		private static bool IsNumeric(string s)
		{
			for (int i = 0; i < ConfigurationRecord.GetHeaderIndex<string>(s, 801, 811); i++)
			{
				if (!PrimitiveElement.IsDigitChar(ByteSink.D<string>(s, i, 569, 'Ȳ'), 901, 1007))
				{
					return false;
				}
			}
			return true;
		}
		private static int ParseNumber(string s)
		{
			// Decimal digits are accumulated left to right: "12" → 0×10+1 = 1, then 1×10+2 = 12.
			// Callers check IsNumeric first.
			int num = 0;
			int i = 0;
			while (i < ConfigurationRecord.GetHeaderIndex<string>(s, 536, 530))
			{
				num = num * 10 + (ByteSink.D<string>(s, i, 143, '\u0084') - 48);
				i++;
			}
			return num;
		}
		public void AppendChild(PathNode2 inChild)
		{
			inChild.parent = this;
			this.InsertAfter(this.lastChild, inChild);
		}
		private void InsertAfter(PathNode2 sibling, PathNode2 inChild)
		{
			// childCount grows before linking. An empty list or a null sibling sends the child to
			// the front; otherwise it is linked after sibling, and it becomes lastChild when
			// sibling was last.
			base.childCount++;
			if (this.firstChild == null || this.lastChild == null || sibling == null)
			{
				this.PrependChild(inChild);
				return;
			}
			PathNode2 next = sibling.nodeData.secondary;
			sibling.nodeData.secondary = inChild;
			inChild.nodeData.primary = sibling;
			inChild.nodeData.secondary = next;
			if (next == null)
			{
				this.lastChild = inChild;
			}
			else
			{
				next.nodeData.primary = inChild;
			}
		}
		private void PrependChild(PathNode2 child)
		{
			if (this.firstChild == null)
			{
				this.firstChild = child;
				this.lastChild = child;
				child.nodeData.secondary = child.nodeData.primary = null;
				return;
			}
			child.nodeData.secondary = this.firstChild;
			this.firstChild.nodeData.primary = child;
			this.firstChild = child;
		}
		public void RemoveByName(string name)
		{
			// name is a path resolved from this node, so predicates work; a match that isn't a
			// direct child stays in place, because RemoveChild checks parent.
			PathNode2 child = this.FindNode(name);
			if (child != null)
			{
				this.RemoveChild(child);
			}
		}
		public void RemoveChild(PathNode2 child)
		{
			// Nodes whose parent isn't this node are ignored. Unlinking joins previous and next,
			// and moves firstChild or lastChild when the child sat at an end.
			if (child.parent != this)
			{
				return;
			}
			base.childCount--;
			PathNode2 previous = child.nodeData.primary;
			PathNode2 next = child.nodeData.secondary;
			if (previous == null)
			{
				this.firstChild = next;
			}
			else
			{
				previous.nodeData.secondary = next;
			}
			if (next == null)
			{
				this.lastChild = previous;
				return;
			}
			next.nodeData.primary = previous;
		}
		public void RemoveAt(int index)
		{
			PathNode2 child = this.GetChildAt(index);
			if (child != null)
			{
				this.RemoveChild(child);
			}
		}
		public PathNode2 FindChildByName(string name)
		{
			PathNode2 child = this.firstChild;
			while (child != null)
			{
				if (child.MatchesName(name))
				{
					return child;
				}
				child = child.nodeData.secondary;
			}
			return null;
		}
		public PathNode2 GetChildAt(int index)
		{
			// A zero-based walk from firstChild: an index past the end gives null, and a negative
			// index gives firstChild because the loop never runs.
			PathNode2 child = this.firstChild;
			while (index-- > 0 && child != null)
			{
				child = child.nodeData.secondary;
			}
			return child;
		}
		public void InsertAt(PathNode2 child, int index)
		{
			child.parent = this;
			// An index of 0 or less inserts at the front, an index of childCount or more inserts
			// after the last child, and anything else inserts after child index−1. Example: with 3
			// children, index 1 links after child 0, so the new node becomes child 1.
			PathNode2 sibling = index <= 0 ? null : (index >= base.childCount ? this.lastChild : this.GetChildAt(index - 1));
			this.InsertAfter(sibling, child);
		}
		public void AddAt(PathNode2 child, int index)
		{
			this.InsertAt(child, index);
		}
		public string GetValueText()
		{
			return DeflaterEngine.E<object>(this.valueBuffer, '´', 212);
		}
		public void SetValueText(string text)
		{
			this.valueBuffer.SetLength(0);
			this.valueBuffer.Append(text);
		}
		public override object Clone()
		{
			// MemberwiseClone would share valueBuffer, so the copy gets a new TextBuilder filled
			// with the same text; other fields, including parent and nodeData, are copied as
			// MemberwiseClone copies them.
			PathNode2 copy = (PathNode2) MemberwiseClone();
			copy.valueBuffer = new TextBuilder();
			copy.SetValueText(this.GetValueText());
			return copy;
		}
	}
}
