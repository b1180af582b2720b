/*
 * NodeCursor walks the children of a ValidationSegment definition by index and decides whether
 * incoming Segments fit the current position. It keeps a per-position occurrence count and a
 * parent link, so nested cursors form a chain that FindMatch walks upward. Descend opens a child
 * cursor at index 0, and GetParent returns to the enclosing one. The other types here hold schema
 * data and build value lists: SchemaFacet stores length bounds and enumerated items and emits an
 * "sde" node, and ValueHolder and ItemNode merge value lists into a cached allowed-value list.
 * ResourceNode and KeyValueEntry are containers, and FileOpener groups code constants with a
 * stream opener.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	/// <summary>
	/// A cursor is only meaningful while index lies in 0..segment.GetChildCount()-1; every accessor
	/// checks that range and returns a neutral default ("", false, 0, -1 or null) outside it.
	/// </summary>
	internal sealed class NodeCursor : EdiNodeBase
	{
		/// <summary>
		/// The definition whose children are walked; every accessor dereferences it, so it must be
		/// set before any query.
		/// </summary>
		private ValidationSegment segment;

		/// <summary>
		/// Position among segment's children; it may run one past the last child after
		/// GetFrameworkLabel or stay put after a failed MoveToNextSibling.
		/// </summary>
		private int index;

		/// <summary>
		/// Null for a root cursor; FindMatch follows this chain to see whether an enclosing level
		/// would take the segment instead.
		/// </summary>
		private NodeCursor parent;

		/// <summary>
		/// Count is the number of IncrementCount calls since the cursor last moved; every move and
		/// every Reset sets it back to 0.
		/// </summary>
		private MacData.MacState state = new MacData.MacState();

		/// <summary>
		/// Leaves segment null, so this cursor needs Reset before any accessor or move is called.
		/// </summary>
		public NodeCursor()
		{
			parent = null;
			segment = null;
			index = 0;
			state.Count = 0;
		}

		public NodeCursor(NodeCursor parentCursor, ValidationSegment segmentDefinition)
		{
			parent = parentCursor;
			segment = segmentDefinition;
			index = 0;
			state.Count = 0;
		}

		public NodeCursor(NodeCursor parentCursor, ValidationSegment segmentDefinition, int startIndex)
		{
			parent = parentCursor;
			segment = segmentDefinition;
			index = startIndex;
			state.Count = 0;
		}

		/// <summary>
		/// Reuses this object in place with the same effect as the three-argument constructor,
		/// including clearing the count.
		/// </summary>
		public void Reset(NodeCursor parentCursor, ValidationSegment segmentDefinition, int startIndex)
		{
			segment = segmentDefinition;
			index = startIndex;
			parent = parentCursor;
			state.Count = 0;
		}

		/// <summary>
		/// Steps to the next child without skipping anything; with 3 children, index 2 becomes 3
		/// and the result is false.
		/// </summary>
		public bool GetFrameworkLabel()
		{
			index++;
			state.Count = 0;
			return index < segment.GetChildCount();
		}

		/// <summary>
		/// Kind 2 is the kind that CountErrorsAt treats as a ChildElementDefinition, and FindMatch
		/// applies its occurrence limit only for it.
		/// </summary>
		public bool IsSequenceType()
		{
			return segment.GetKind() == 2;
		}

		/// <summary>
		/// Matches compares this tag with the incoming segment's text.
		/// </summary>
		public string CurrentText()
		{
			return (index >= 0 && index < segment.GetChildCount()) ? ((string)((ValidationSegment)segment.GetChild(index)).GetTag())
				: "";
		}

		/// <summary>
		/// Returns the current child's IsUnused() result, which MoveToNextSibling and
		/// FindMatchingIndex use to skip children.
		/// </summary>
		public bool CurrentHasValue()
		{
			return (index >= 0 && index < segment.GetChildCount()) ? ((ValidationSegment)segment.GetChild(index)).IsUnused()
				: false;
		}

		/// <summary>
		/// Returns the child's GetMaxOccurs(); FindMatch treats 0 as no limit.
		/// </summary>
		public int CurrentIntValue()
		{
			return (index >= 0 && index < segment.GetChildCount()) ? ((ValidationSegment)segment.GetChild(index)).GetMaxOccurs()
				: 0;
		}

		/// <summary>
		/// Returns the child's GetMinOccurs().
		/// </summary>
		public int GetOsMajorVersion()
		{
			return (index >= 0 && index < segment.GetChildCount()) ? ((ValidationSegment)segment.GetChild(index)).GetMinOccurs()
				: 0;
		}

		/// <summary>
		/// Returns the child's GetPosition(); -1 here also marks an out-of-range index, and
		/// FindMatch then skips the sibling search.
		/// </summary>
		public int CurrentKind()
		{
			return (index >= 0 && index < segment.GetChildCount()) ? ((ValidationSegment)segment.GetChild(index)).GetPosition()
				: -1;
		}

		/// <summary>
		/// Builds a fresh TextBuffer2 for each call, so repeated matching allocates each time; the
		/// result is whatever dn returns for the tag against name.
		/// </summary>
		public bool Matches(string name)
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.Set(CurrentText());
			return buffer.dn(name);
		}

		/// <summary>
		/// Reads from GetLoop(index) rather than GetChild(index) and casts it to
		/// ChildElementDefinition, so a loop entry of another type throws.
		/// </summary>
		public string CurrentName()
		{
			return (index >= 0 && index < segment.GetChildCount()) ? ((string)((ChildElementDefinition)segment.GetLoop(index)).GetName())
				: "";
		}

		public bool CurrentFlag()
		{
			return (index < 0 || index >= segment.GetChildCount()) ? false
				: segment.IsLoop(index);
		}

		/// <summary>
		/// Uses "as", so a first segment that is not a SegmentRef yields null here, while
		/// CurrentElementRef throws InvalidCastException for the same case.
		/// </summary>
		public SegmentRef CurrentElement()
		{
			return (index < 0 || index >= segment.GetChildCount()) ? null
				: (segment.GetFirstSegment(index) as SegmentRef);
		}

		public SegmentRef CurrentElementRef()
		{
			return (index < 0 || index >= segment.GetChildCount()) ? null
				: ((SegmentRef)segment.GetFirstSegment(index));
		}

		/// <summary>
		/// False both for optional children and for an out-of-range index.
		/// </summary>
		public bool IsNotOptional()
		{
			return (index >= 0 && index < segment.GetChildCount()) ? (!((ValidationSegment)segment.GetChild(index)).IsOptional())
				: false;
		}

		/// <summary>
		/// Callers count each accepted occurrence here; ApplyValue and ApplyOrSkip read the total
		/// before the next move clears it.
		/// </summary>
		public void IncrementCount()
		{
			state.Count = state.Count + 1;
		}

		public int GetCount()
		{
			return state.Count;
		}

		/// <summary>
		/// Hands the current count to the child's ReportTooMany; whether anything is reported is
		/// decided there, and out of range nothing happens.
		/// </summary>
		public void ApplyValue(IDetailSink sink, int code, string text)
		{
			if (index >= 0 && index < segment.GetChildCount())
			{
				((ValidationSegment)segment.GetChild(index)).ReportTooMany(sink, state.Count, code, text);
			}
		}

		/// <summary>
		/// Reports through ReportMissing(sink, ...) only for a child that is not optional (IsOptional()) and was never counted at
		/// this position, which means a required entry that never occurred.
		/// </summary>
		public void ApplyOrSkip(IDetailSink sink, int code, Segment current)
		{
			if (index >= 0 && index < segment.GetChildCount())
			{
				EdiNodeBase node = segment.GetChild(index);
				// A null current still reports, with null passed as the display text.
				if (!(node as ValidationSegment).IsOptional() && state.Count <= 0)
				{
					(node as ValidationSegment).ReportMissing(sink, code, (current == null) ? null : current.GetDisplayText());
				}
			}
		}

		/// <summary>
		/// The child cursor starts at index 0 with a zero count and this cursor as parent; this
		/// cursor's own index and count are untouched.
		/// </summary>
		public NodeCursor Descend()
		{
			return (index < 0 || index >= segment.GetChildCount()) ? null
				: new NodeCursor(this, (ValidationSegment)segment.GetChild(index), 0);
		}

		public NodeCursor GetParent()
		{
			// Null for a root cursor, which ends any upward walk.
			return parent as NodeCursor;
		}

		/// <summary>
		/// The count is cleared before the range test, so even a false result resets it.
		/// </summary>
		public bool MoveToNextSibling()
		{
			state.Count = 0;
			if (index < 0 || index >= segment.GetChildCount())
			{
				return false;
			}
			// Skips children whose IsUnused() is true; when the current position is -1 the next
			// used child is taken, otherwise only one with a greater position. Positions [1,1,2]
			// from index 0 skip index 1 and land on index 2.
			int level = ((ValidationSegment)segment.GetChild(index)).GetPosition();
			int next = index + 1;
			while (next < segment.GetChildCount())
			{
				EdiNodeBase node = segment.GetChild(next);
				if (!(node as ValidationSegment).IsUnused())
				{
					if (level == -1)
					{
						index = next;
						return true;
					}
					if (((ValidationSegment)node).GetPosition() > level)
					{
						index = next;
						return true;
					}
				}
				next++;
			}
			return false;
		}

		/// <summary>
		/// Order of checks: range, tag match, sequence occurrence limit, then a same-position
		/// search here and in each ancestor.
		/// </summary>
		public bool FindMatch(Segment current)
		{
			if (index < 0 || index >= segment.GetChildCount())
			{
				return false;
			}
			if (!Matches(current.GetTextBuffer()))
			{
				return false;
			}
			// Applies only to the first child of a kind-2 definition with a positive max: with max
			// 1 and count 1, the segment is refused so it cannot repeat past the limit.
			if (segment.GetKind() == 2 && index == 0 && CurrentIntValue() > 0 && GetCount() >= CurrentIntValue())
			{
				return false;
			}
			int kind = CurrentKind();
			if (kind != -1)
			{
				// A found index can differ from the current one, so the cursor moves to the
				// sibling that validated with no errors.
				int found = FindMatchingIndex(this, kind, current);
				if (found >= 0)
				{
					index = found;
					return true;
				}
				// Nothing validated cleanly here; if any ancestor's current position would take
				// the segment, returning false leaves it unmatched at this level.
				EdiNodeBase ancestor = this.parent;
				while (ancestor as NodeCursor != null)
				{
					if (FindMatchingIndex((NodeCursor)ancestor, kind, current) >= 0)
					{
						return false;
					}
					ancestor = (ancestor as NodeCursor).parent;
				}
			}
			// Reached when the position is -1 or no cursor in the chain found an error-free child;
			// it repeats the tag comparison made at the top.
			return Matches(current.GetTextBuffer());
		}

		/// <summary>
		/// Tries the cursor's current child first, then the used children after it and then before
		/// it, as long as they share its position. Unused children are skipped, and the first used
		/// child with a different position ends that direction. The result is the index of the
		/// first tag match that validates with zero errors, or -1.
		/// </summary>
		private static int FindMatchingIndex(NodeCursor cursor, int kind, Segment current)
		{
			if (cursor.index < 0 || cursor.index >= cursor.segment.GetChildCount())
			{
				return -1;
			}
			if (!cursor.Matches(current.GetTextBuffer()))
			{
				return -1;
			}
			// Zero errors from ValidateAgainst is the only acceptance test; any positive count
			// sends the search to neighbouring children.
			if (cursor.CountErrorsAt(cursor.index, current) == 0)
			{
				return cursor.index;
			}
			int currentKind = cursor.CurrentKind();
			for (int i = cursor.index + 1; i < cursor.segment.GetChildCount(); i++)
			{
				EdiNodeBase node = cursor.segment.GetChild(i);
				if (!(node as ValidationSegment).IsUnused())
				{
					if ((node as ValidationSegment).GetPosition() == currentKind)
					{
						TextBuffer2 buffer = new TextBuffer2();
						buffer.Set((node as ValidationSegment).GetTag());
						if (buffer.dn(current.GetTextBuffer()) && cursor.CountErrorsAt(i, current) == 0)
						{
							return i;
						}
						// A same-position child whose tag or validation fails does not end the
						// search.
						continue;
					}
					// A used child with a different position ends the run of alternatives in this
					// direction.
					break;
				}
			}
			for (int i = cursor.index - 1; i >= 0; i--)
			{
				EdiNodeBase node = cursor.segment.GetChild(i);
				if (!(node as ValidationSegment).IsUnused())
				{
					if (((ValidationSegment)node).GetPosition() == currentKind)
					{
						TextBuffer2 buffer = new TextBuffer2();
						buffer.Set(((ValidationSegment)node).GetTag());
						if (buffer.dn(current.GetTextBuffer()) && cursor.CountErrorsAt(i, current) == 0)
						{
							return i;
						}
						continue;
					}
					break;
				}
			}
			return -1;
		}

		/// <summary>
		/// Validates current against the SegmentRef behind the child at position and returns the
		/// error total; every call uses a new ErrorCounter.
		/// </summary>
		private int CountErrorsAt(int position, Segment current)
		{
			EdiNodeBase node = segment.GetChild(position);
			ErrorCounter counter = new ErrorCounter();
			ValidationSegment element = null;
			if (((ValidationSegment)node).GetKind() == 2)
			{
				// For kind 2, the first segment of the child definition is validated instead of
				// the child itself.
				element = (ChildElementDefinition)(ValidationSegment)node;
				element = ((ChildElementDefinition)element).GetFirstSegment(0);
			}
			else if (((ValidationSegment)node).GetKind() == 1)
			{
				element = (SegmentRef)(ValidationSegment)node;
			}
			if ((SegmentRef)element != null)
			{
				current.ValidateAgainst((SegmentRef)element, counter);
				return counter.GetErrorCount();
			}
			// Kinds other than 1 and 2 yield 10000, which fails every == 0 test in the callers.
			return 10000;
		}
	}
	/// <summary>
	/// Holds no state; CreateCursor gives the same result as calling the three-argument NodeCursor
	/// constructor.
	/// </summary>
	internal sealed class CursorFactory : EdiNodeBase
	{
		public CursorFactory()
		{
		}

		public void Initialize()
		{
		}

		public NodeCursor CreateCursor(NodeCursor parent, ValidationSegment segment, int index)
		{
			EdiNodeBase node = new NodeCursor(parent, segment, index);
			return (NodeCursor)node;
		}
		/// <summary>
		/// Both int arguments are ignored; the bytes come straight from CertLib.GetParamBuff for
		/// the given key info.
		/// </summary>
		internal static byte[] ReadParamBytes(nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO keyInfo, int key, int check) { return nsoftware.Sys.Internal.Public.CertLib.GetParamBuff(keyInfo); }
	}
	/// <summary>
	/// GetKind returns 1, which IsEqualTo requires of the other element before comparing fields.
	/// </summary>
	internal sealed class SchemaFacet : ElementBase
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct PackedInfo
		{
			internal long packedValue;

			internal bool packedFlag;

			internal string packedText;
		}

		/// <summary>
		/// Created on the first AddAttribute call, so GetAttribute must handle it being null.
		/// </summary>
		private Hashtable attributes;

		/// <summary>
		/// Read by GetItemCount, set by SetItemCount and written as "minLen" by BuildNode.
		/// </summary>
		private int minLength;

		/// <summary>
		/// Enumerated values; ContainsItem checks against them and BuildNode writes them as the
		/// "enum" field.
		/// </summary>
		private StringList items = new StringList();

		/// <summary>
		/// itemCount starts at -1 and is written as "maxLen", while base.maxDepth is written as
		/// "type".
		/// </summary>
		public SchemaFacet()
		{
			base.maxDepth = 0;
			minLength = 0;
			itemCount = -1;
		}

		/// <summary>
		/// Puts back the constructor defaults and keeps the attributes table object, handing it to
		/// ClearTable instead of dropping it.
		/// </summary>
		public void Reset(string name)
		{
			base.Reset();
			SetName(name);
			items.w();
			base.maxDepth = 0;
			minLength = 0;
			itemCount = -1;
			if (attributes != null)
			{
				TripleDesHelper.ClearTable<Hashtable>(attributes, 208, 'ñ');
			}
		}

		public override int GetKind()
		{
			return 1;
		}

		/// <summary>
		/// Returns itemCount, the value SetMinOccurs stores and BuildNode emits as "maxLen".
		/// </summary>
		public int GetFlagIndex()
		{
			return itemCount;
		}

		public void SetMinOccurs(int value)
		{
			itemCount = value;
		}

		public int GetItemCount()
		{
			return minLength;
		}

		public void SetItemCount(int value)
		{
			minLength = value;
		}

		public int GetBaseIndex()
		{
			return base.maxDepth;
		}

		public void SetBaseIndex(int value)
		{
			base.maxDepth = value;
		}

		public void CopyItems(StringList source)
		{
			items.w();
			for (int i = 0; i < source.S(); i++)
			{
				items.q(source.G(i));
			}
		}

		public void AddItem(string item)
		{
			items.q(item);
		}

		/// <summary>
		/// The name always goes into items, so ContainsItem sees it even when no value is stored;
		/// the value is stored only when it is non-null and GetStringLength reports more than zero.
		/// </summary>
		public void AddAttribute(string name, string value)
		{
			if (attributes == null)
			{
				attributes = new Hashtable();
			}
			items.q(name);
			if (value == null || EncodeStream.GetStringLength<string>(value, 278, 289) <= 0)
			{
				return;
			}
			NetworkHelper.SetDictionaryValue(attributes, name, value);
		}

		/// <summary>
		/// Returns "" when no table exists or it is empty; otherwise the stored entry is cast to
		/// string.
		/// </summary>
		public string GetAttribute(string name)
		{
			if (attributes == null || NetworkHelper.GetDictionaryCount(attributes) <= 0)
			{
				return "";
			}
			return (string)NetworkHelper.GetDictionaryValue(attributes, name);
		}

		public void WriteItems(TextBuffer2 target)
		{
			WriteItemsSeparated(',', target);
		}

		/// <summary>
		/// The separator follows every item, including the last: items a and b with ',' give
		/// "a,b,".
		/// </summary>
		public void WriteItemsSeparated(char separator, TextBuffer2 target)
		{
			target.Reset();
			for (int i = 0; i < items.S(); i++)
			{
				target.Append(items.G(i));
				target.Append(separator);
			}
		}

		/// <summary>
		/// True when at least one item exists, which ContainsItem uses to choose between a
		/// membership test and allowing any value.
		/// </summary>
		public bool GetName()
		{
			return items.S() > 0;
		}

		/// <summary>
		/// With no items any value is accepted; with items, value must equal one of them by
		/// EdiHelpers.AreEqual.
		/// </summary>
		public bool ContainsItem(string value)
		{
			if (IsEmpty() && EdiHelpers.IsNullOrEmpty(value))
			{
				return true;
			}
			if (GetName())
			{
				for (int i = 0; i < items.S(); i++)
				{
					if (EdiHelpers.AreEqual(value, items.G(i)))
					{
						return true;
					}
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Splits on '\0', the same separator BuildNode uses when writing the enum field; null or
		/// empty text adds nothing.
		/// </summary>
		public void AddItemsFromText(string text, int length)
		{
			if (EdiHelpers.IsNullOrEmpty(text))
			{
				return;
			}
			TextBuffer2 buffer = new TextBuffer2();
			buffer.k(text, length);
			StringList parts = new StringList();
			EdiHelpers.SplitElements(buffer.GetText(), '\0', parts);
			for (int i = 0; i < parts.S(); i++)
			{
				AddItem(parts.G(i));
			}
		}

		/// <summary>
		/// Items are compared only by count, so two facets with different values but the same
		/// number of items compare equal here.
		/// </summary>
		public override bool IsEqualTo(ElementBase other)
		{
			if (other.GetKind() != 1)
			{
				return false;
			}
			if (!base.IsEqualTo(other))
			{
				return false;
			}
			SchemaFacet facet = (SchemaFacet)other;
			return base.maxDepth == facet.maxDepth && minLength == facet.minLength && itemCount == facet.itemCount && items.S() == facet.items.S();
		}

		/// <summary>
		/// Fields are emitted in a fixed order, name, type, minLen, maxLen, minOccurs and
		/// maxOccurs, with enum appended last, all wrapped in an "sde" node.
		/// </summary>
		public override XmlNode BuildNode()
		{
			ArrayList arrayList = new ElementList();
			SessionHandler.CollectState<ArrayList, object>(arrayList, NodeFactory.CreateField("name", base.GetName()), 859, 830);
			SessionHandler.CollectState<ArrayList, object>(arrayList, NodeFactory.CreateIntField("type", GetBaseIndex()), 94, 59);
			SessionHandler.CollectState<ArrayList, object>(arrayList, NodeFactory.CreateIntField("minLen", GetItemCount()), 614, 515);
			SessionHandler.CollectState<ArrayList, object>(arrayList, NodeFactory.CreateIntField("maxLen", GetFlagIndex()), 856, 829);
			SessionHandler.CollectState<ArrayList, object>(arrayList, NodeFactory.CreateIntField("minOccurs", GetMinOccurs()), 403, 502);
			SessionHandler.CollectState<ArrayList, object>(arrayList, NodeFactory.CreateIntField("maxOccurs", GetFrameworkLabel()), 1022, 923);
			TextBuffer2 buffer = new TextBuffer2();
			WriteItemsSeparated('\0', buffer);
			arrayList.Add(NodeFactory.CreateField("enum", buffer.GetText()));
			return NodeFactory.CreateNode("sde", (ElementList)arrayList, "") as XmlNode;
		}
	}
	/// <summary>
	/// Holds a name, raw values, a cached expansion of them in cache.Buffer, and the ItemNode
	/// children in cache.Count.
	/// </summary>
	internal sealed class ValueHolder : EdiNodeBase
	{
		private TextBuffer2 text;

		private StringList values;

		private DayFunction.DateState cache;

		public ValueHolder(string name)
		{
			cache = new DayFunction.DateState();
			text = new TextBuffer2();
			values = new StringList();
			cache.Buffer = new StringList();
			cache.Count = new ElementList();
			text.Set(name);
		}

		public string GetText()
		{
			return (string)text.GetText();
		}

		/// <summary>
		/// The cached buffer has w called on it; GetDistinctValues rebuilds only while the buffer's
		/// S() is 0.
		/// </summary>
		public void AddValue(string value)
		{
			values.q(value);
			cache.Buffer.w();
		}

		/// <summary>
		/// Values for which gI.IsCodeRange is true go to gI.AddCodeRange with the buffer; others
		/// are copied as they are and in order.
		/// </summary>
		public StringList GetDistinctValues()
		{
			if (cache.Buffer.S() == 0)
			{
				for (int i = 0; i < values.S(); i++)
				{
					string value = values.G(i);
					if (gI.IsCodeRange(value))
					{
						gI.AddCodeRange(value, cache.Buffer);
					}
					else
					{
						cache.Buffer.q(value);
					}
				}
			}
			return cache.Buffer;
		}

		/// <summary>
		/// A null child is ignored; the owner link lets the child's BuildValues reach this holder's
		/// values and siblings.
		/// </summary>
		public void AddChild(ItemNode child)
		{
			if (child != null)
			{
				child.SetOwner(this);
				SessionHandler.CollectState<ArrayList, object>(cache.Count, child, 969, 940);
			}
		}

		public ElementList GetChildren()
		{
			return (ElementList)cache.Count;
		}

		/// <summary>
		/// Returns the first child whose kind, set by SetKind, equals kind, or null when none does.
		/// </summary>
		public ItemNode FindChildByKind(int kind)
		{
			for (int i = 0; i < cache.Count.GetCount(); i++)
			{
				EdiNodeBase node = (ItemNode)cache.Count.GetItem(i);
				if (((ItemNode)node).GetDotNetLabelText() == kind)
				{
					return (ItemNode)node;
				}
			}
			return null;
		}
	}
	/// <summary>
	/// A plain record read by ItemNode.HasMatchingItem; isAttribute 0 selects a match on nameText,
	/// any other value a match on valueText.
	/// </summary>
	internal sealed class ItemInfo : EdiNodeBase
	{
		public int minValue;

		public int maxValue;

		public int kindCode;

		public int isAttribute;

		public TextBuffer2 nameText = new TextBuffer2();

		public TextBuffer2 valueText = new TextBuffer2();

		public ItemInfo()
		{
			minValue = 0;
			maxValue = 0;
			kindCode = 0;
			isAttribute = 0;
		}
	}
	/// <summary>
	/// Collects value lists whose merge is cached in lists.Divisor: Numerator and Fraction hold
	/// added text, excluded lists values to take out, c holds ItemInfo records, and Index is the
	/// kind.
	/// </summary>
	internal sealed class ItemNode : EdiNodeBase
	{
		private ValueHolder owner;

		private int occurrence;

		private bool nillable;

		private StringList excluded;

		private AsinFunction.AngleState lists;

		public ItemNode()
		{
			lists = new AsinFunction.AngleState();
			lists.Numerator = new StringList();
			lists.Fraction = new StringList();
			excluded = new StringList();
			lists.c = new ElementList();
			lists.Divisor = null;
			lists.Index = 0;
			occurrence = 0;
			nillable = false;
			owner = null;
		}

		public ValueHolder GetLookupText()
		{
			return owner;
		}

		public int GetDotNetLabelText()
		{
			return lists.Index;
		}

		public int GetFrameworkLabel()
		{
			return occurrence;
		}

		public bool GetOsMajorVersion()
		{
			return nillable;
		}

		public void SetOwner(ValueHolder value)
		{
			owner = value;
		}

		public void SetKind(int value)
		{
			lists.Index = value;
		}

		public void SetOccurrence(int value)
		{
			occurrence = value;
		}

		public void SetNillable(bool value)
		{
			nillable = value;
		}

		/// <summary>
		/// Secondary text always reaches BuildValues, while primary text is dropped when nillable
		/// is set.
		/// </summary>
		public void AddText(string text, bool secondary)
		{
			if (secondary)
			{
				lists.Fraction.q(text);
			}
			else
			{
				lists.Numerator.q(text);
			}
		}

		public void AddTextValue(string text)
		{
			excluded.q(text);
		}

		public void AddItemInfo(ItemInfo info)
		{
			SessionHandler.CollectState<ArrayList, object>(lists.c, info, 215, 178);
		}

		public ElementList GetItemInfos()
		{
			return lists.c as ElementList;
		}

		/// <summary>
		/// Builds the allowed value list once and caches it in Divisor; later changes to the lists
		/// are not seen until Divisor is reset. Order: the owner's distinct values when nillable,
		/// then the inherited list from the child whose kind equals occurrence, then Numerator
		/// unless nillable, then Fraction, and finally the excluded values removed.
		/// </summary>
		public StringList BuildValues()
		{
			if (lists.Divisor == null)
			{
				lists.Divisor = new StringList();
				if (nillable && owner != null)
				{
					// When nillable, the owner's distinct values are added to the result first.
					AppendValues(lists.Divisor, owner.GetDistinctValues(), false);
				}
				if (occurrence > 0 && owner != null)
				{
					// The sibling's own BuildValues runs, so its cached list is built on demand.
					EdiNodeBase node = owner.FindChildByKind(occurrence);
					if ((ItemNode)node != null)
					{
						AppendValues(lists.Divisor, ((ItemNode)node).BuildValues(), false);
					}
				}
				if (!nillable)
				{
					// Numerator and Fraction entries pass through gI expansion, while owner and
					// inherited lists are copied unchanged.
					AppendValues(lists.Divisor, lists.Numerator, true);
				}
				AppendValues(lists.Divisor, lists.Fraction, true);
				RemoveValues(lists.Divisor, excluded);
			}
			return lists.Divisor;
		}

		/// <summary>
		/// Records with isAttribute 0 match on name, min, max and kind; other records match on
		/// value, max and kind, and min is not compared for them.
		/// </summary>
		public bool HasMatchingItem(string name, string value, int min, int max, int kind)
		{
			if (lists.c.GetCount() == 0)
			{
				return false;
			}
			for (int i = 0; i < lists.c.GetCount(); i++)
			{
				EdiNodeBase node = (ItemInfo)lists.c.GetItem(i);
				if (((ItemInfo)node).isAttribute == 0)
				{
					if (((ItemInfo)node).nameText.dn(name) && ((ItemInfo)node).minValue == min && ((ItemInfo)node).maxValue == max && ((ItemInfo)node).kindCode == kind)
					{
						return true;
					}
				}
				else if (((ItemInfo)node).valueText.dn(value) && (node as ItemInfo).maxValue == max && (node as ItemInfo).kindCode == kind)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With expand set, entries that gI.IsCodeRange accepts are expanded into target by gI.AddCodeRange; all other
		/// entries are copied as they are.
		/// </summary>
		private void AppendValues(StringList target, StringList source, bool expand)
		{
			int i;
			if (expand)
			{
				for (i = 0; i < source.S(); i++)
				{
					string text = source.G(i);
					if (gI.IsCodeRange(text))
					{
						gI.AddCodeRange(text, target);
					}
					else
					{
						target.q(text);
					}
				}
			}
			else
			{
				for (i = 0; i < source.S(); i++)
				{
					string item = source.G(i);
					target.q(item);
				}
			}
		}

		/// <summary>
		/// For each removal, F is called on the first entry TextHelper2.Matches accepts and the
		/// inner loop stops, so duplicates beyond the first are left: target [A,B,A] with removal A
		/// keeps B and the second A.
		/// </summary>
		private void RemoveValues(StringList target, StringList removals)
		{
			for (int i = 0; i < removals.S(); i++)
			{
				string text = removals.G(i);
				for (int j = 0; j < target.S(); j++)
				{
					if (TextHelper2.Matches<string, string>(text, target.G(j), 255, 200))
					{
						target.F(j);
						break;
					}
				}
			}
		}
	}
	/// <summary>
	/// Stores a name in content.Handle, TranslationSettings entries in content.Options,
	/// CompositeTerm children in extraNodes and strings in content.Context.
	/// </summary>
	internal sealed class ResourceNode : EdiNodeBase
	{
		private ElementList extraNodes;

		private DsaPrivateKeySpec2.DsaKeyBundle content;

		public ResourceNode()
		{
			content = new DsaPrivateKeySpec2.DsaKeyBundle();
			content.Handle = new TextBuffer2();
			content.Options = new ElementList();
			extraNodes = new ElementList();
			content.Context = new StringList();
		}

		/// <summary>
		/// Same setup as the parameterless constructor, plus the name set in the handle.
		/// </summary>
		public ResourceNode(string name)
		{
			content = new DsaPrivateKeySpec2.DsaKeyBundle();
			content.Handle = new TextBuffer2();
			content.Options = new ElementList();
			extraNodes = new ElementList();
			content.Context = new StringList();
			content.Handle.Set(name);
		}

		public string GetName()
		{
			return (string)content.Handle.GetText();
		}

		public void SetName(string name)
		{
			content.Handle.Set(name);
		}

		public ElementList GetChildNodes()
		{
			return (ElementList)content.Options;
		}

		public ElementList GetExtraNodes()
		{
			return extraNodes;
		}

		public StringList GetValues()
		{
			return content.Context;
		}

		/// <summary>
		/// Entries go into content.Options, the list GetChildNodes returns.
		/// </summary>
		public void AddEntry(TranslationSettings entry)
		{
			SessionHandler.CollectState<ArrayList, object>(content.Options, entry, 635, 542);
		}

		public void AddChild(CompositeTerm child)
		{
			SessionHandler.CollectState<ArrayList, object>(extraNodes, child, 673, 708);
		}

		public void AddValue(string value)
		{
			content.Context.q(value);
		}
	}
	/// <summary>
	/// Several names share one value: Period and Dot are both '.', DollarSign and Dollar '$',
	/// Hyphen and Dash '-', and Ampersand and AndSign '&amp;'.
	/// </summary>
	internal sealed class FileOpener
	{
		public const char NullChar = '\0';

		public const char MandatoryCode = 'M';

		public const char OptionalCode = 'O';

		public const char ConditionalCode = 'C';

		public const char NotUsedCode = 'X';

		public const char ExclamationMark = '!';

		public const char Period = '.';

		public const char DollarSign = '$';

		public const char Hyphen = '-';

		public const char Ampersand = '&';

		public const char Dot = '.';

		public const char NumberSign = '#';

		public const char AtSign = '@';

		public const char Dollar = '$';

		public const char Dash = '-';

		public const char AndSign = '&';

		public const char PlusSign = '+';

		public const int ModeRead = 1;

		public const int ModeTwo = 2;

		public const int ModeCreate = 3;

		public const int ModeFour = 4;

		public const int ModeFive = 5;

		public const int ModeSix = 6;

		public const int ModeSeven = 7;

		public const int Off = 0;

		public const int On = 1;

		public const int LevelZero = 0;

		public const int LevelOne = 1;

		public const int LevelTwo = 2;

		public const int LevelThree = 3;

		/// <summary>
		/// NotSpecified is -2, distinct from the -1 that NodeCursor and SchemaFacet use for an
		/// absent position or unset bound.
		/// </summary>
		public const int NotSpecified = -2;

		/// <summary>
		/// Unbounded is int.MaxValue, so it compares as larger than any real count.
		/// </summary>
		public const int Unbounded = int.MaxValue;

		public const int FirstIndex = 0;

		public const int SecondIndex = 1;
		/// <summary>Opens the file for reading; keys 11 (their exclusive or) make a new file, as the database file is made.</summary>
		internal static System.IO.Stream OpenFile<T0>(T0 path, int key1, int key2) where T0 : class { return (key1 ^ key2) == 11 ? new System.IO.FileStream(path as string, System.IO.FileMode.Create, System.IO.FileAccess.Write) : new System.IO.FileStream(path as string, System.IO.FileMode.Open, System.IO.FileAccess.Read); }
	}
	/// <summary>
	/// Keeps the value in holder.d and the flags in the inherited Limit, alongside a name and an
	/// order.
	/// </summary>
	internal sealed class KeyValueEntry : EdiNodeBase
	{
		/// <summary>Frees a native block; the last two arguments are not used.</summary>
		internal static void FreeNative(System.IntPtr block, int check1, int check2)
		{
			// Marshal.FreeHGlobal expects a block from Marshal.AllocHGlobal.
			System.Runtime.InteropServices.Marshal.FreeHGlobal(block);
		}

		internal sealed class ByteBox
		{
			internal byte[] bytes;

			internal ElementList items;

			internal ByteBox()
			{
			}
		}

		private TextBuffer2 entryName;

		private int entryOrder;

		private BusMessageBase.ConnectionHolder holder;

		/// <summary>
		/// The default entry is named "0" with order and flags at 0; Set is not called on the value
		/// buffer.
		/// </summary>
		public KeyValueEntry()
		{
			holder = new BusMessageBase.ConnectionHolder();
			entryName = new TextBuffer2();
			holder.d = new TextBuffer2();
			entryName.Set("0");
			entryOrder = 0;
			Limit = 0;
		}

		/// <summary>
		/// flags is stored in Limit and returned by GetEntryFlags.
		/// </summary>
		public KeyValueEntry(string name, string value, int order, int flags)
		{
			holder = new BusMessageBase.ConnectionHolder();
			entryName = new TextBuffer2();
			holder.d = new TextBuffer2();
			entryName.Set(name);
			holder.d.Set(value);
			entryOrder = order;
			Limit = flags;
		}

		public string GetEntryName()
		{
			return (string)entryName.GetText();
		}

		public string GetEntryValue()
		{
			return (string)holder.d.GetText();
		}

		public int GetEntryOrder()
		{
			return entryOrder;
		}

		public int GetEntryFlags()
		{
			return Limit;
		}
	}
}
