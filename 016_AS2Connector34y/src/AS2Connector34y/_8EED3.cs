/*
 * Holds an in-memory EDI dictionary model. StringIndexer keys segment, element, composite,
 * composite-list and element-set definitions in hashtables, and each SegmentDefinition owns its
 * values and a list of CodeSet objects. A CodeSet builds its value list lazily from several
 * sources: the owner segment's values, a base code set found by id in the same owner, and its own
 * primary and secondary lists, after which exclusions are applied. The result is cached in an
 * inherited field, and attaching a code set through SegmentDefinition.AddCodeSet sets the owner
 * that the override path and the base-id lookup depend on. The other classes are plain holders of
 * names, lengths, indexes and flags.
 */
using System.Collections;
using nsoftware.Sys.Internal.Public;
namespace AS2Connector34y
{
	/// <summary>
	/// Keeps a segment's raw values, an expanded copy built on demand, and the code sets registered
	/// against it.
	/// </summary>
	internal sealed class SegmentDefinition : EdiNodeBase
	{
		private HeaderEntry name;
		private ContentSource values;
		/// <summary>
		/// Derived from values by GetValues, which only rebuilds it while its P() returns 0.
		/// </summary>
		private ContentSource expandedValues;
		private ProtocolClient.Holder codeSets;
		public SegmentDefinition(string segmentName)
		{
			name = new HeaderEntry();
			values = new ContentSource();
			expandedValues = new ContentSource();
			codeSets.Payload = new SegmentArrayList();
			name.L(segmentName);
		}
		public string GetName()
		{
			return name.b();
		}
		public void AddValue(string value)
		{
			values.H(value);
			expandedValues.V();
		}
		public ContentSource GetValues()
		{
			// Expansion runs only when expandedValues.P() is 0, so repeated calls hand back the
			// same object. Each raw value accepted by SocketProvider.s is passed to
			// SocketProvider.i together with the target list, and any other value is copied as-is,
			// keeping the original order.
			if (expandedValues.P() == 0)
			{
				for (int i = 0; i < values.P(); i++)
				{
					string value = values.A(i);
					if (SocketProvider.s(value))
					{
						SocketProvider.i(value, expandedValues);
					}
					else
					{
						expandedValues.H(value);
					}
				}
			}
			return expandedValues;
		}
		public void AddCodeSet(CodeSet codeSet)
		{
			// A null code set is ignored. Otherwise the owner is set before the set is registered,
			// because CodeSet.GetValues reads the owner for the override path and for base-id
			// lookup.
			if (codeSet != null)
			{
				codeSet.SetOwner(this);
				AdapterInfo.w<object, ArrayList>(codeSets.Payload, codeSet, 469, 422);
			}
		}
		public SegmentArrayList GetCodeSets()
		{
			return codeSets.Payload;
		}
		/// <summary>
		/// Linear scan in insertion order, so the first code set with a matching id wins. With sets
		/// 3 and 5 registered, asking for id 7 returns null.
		/// </summary>
		public CodeSet FindCodeSet(int id)
		{
			for (int i = 0; i < codeSets.Payload.CountItems(); i++)
			{
				CodeSet codeSet = (CodeSet)codeSets.Payload.Get(i);
				if (codeSet.GetId() == id)
				{
					return codeSet;
				}
			}
			return null;
		}
	}
	/// <summary>
	/// Describes one place where a code set applies. MatchesUsage reads Mode to choose between
	/// matching on the segment name plus element index, or on the element name; component and
	/// sub-index are compared in both cases.
	/// </summary>
	internal sealed class CodeSetUsage : EdiNodeBase
	{
		public int ElementIndex;
		public int ComponentIndex;
		public int SubIndex;
		/// <summary>
		/// 0 selects segment-name matching; any other value selects element-name matching.
		/// </summary>
		public int Mode;
		public HeaderEntry SegmentName = new HeaderEntry();
		public HeaderEntry ElementName = new HeaderEntry();
		public CodeSetUsage()
		{
			this.ElementIndex = 0;
			ComponentIndex = 0;
			SubIndex = 0;
			Mode = 0;
		}
	}
	internal sealed class CodeSet : EdiNodeBase
	{
		private SegmentDefinition owner;
		private int id;
		/// <summary>
		/// Primary, Secondary and Tertiary hold own values, extra values and exclusions, Context
		/// holds CodeSetUsage entries, and IsReady is the override flag written by SetOverride.
		/// </summary>
		private KeyState.KeyContext lists;
		public CodeSet()
		{
			lists.Primary = new ContentSource();
			lists.Secondary = new ContentSource();
			lists.Tertiary = new ContentSource();
			lists.Context = new SegmentArrayList();
			// base.P caches the assembled value list, and null means it has not been built yet.
			base.P = null;
			this.id = 0;
			// U holds the base code set id, and 0 means there is no base.
			U = 0;
			lists.IsReady = false;
			owner = null;
		}
		public int GetId()
		{
			return this.id;
		}
		public void SetOwner(SegmentDefinition segment)
		{
			owner = segment;
		}
		public void SetId(int value)
		{
			this.id = value;
		}
		/// <summary>
		/// Any id above 0 makes GetValues pull values from the owner's code set with that id, so
		/// this only has an effect once an owner is set.
		/// </summary>
		public void SetBaseId(int value)
		{
			U = value;
		}
		public void SetOverride(bool value)
		{
			lists.IsReady = value;
		}
		public void AddValue(string value, bool secondary)
		{
			if (secondary)
			{
				lists.Secondary.H(value);
			}
			else
			{
				lists.Primary.H(value);
			}
		}
		public void AddExclusion(string value)
		{
			lists.Tertiary.H(value);
		}
		public void AddUsage(CodeSetUsage usage)
		{
			AdapterInfo.w<object, ArrayList>(lists.Context, usage, 510, 397);
		}
		public ContentSource GetValues()
		{
			// Built once, so AddValue or AddExclusion calls made after the first GetValues do not
			// change the cached result.
			if (base.P == null)
			{
				base.P = new ContentSource();
				// With the override flag set, the owner segment's expanded values are appended
				// to the result first.
				if (lists.IsReady && owner != null)
				{
					this.AppendValues(base.P, owner.GetValues(), false);
				}
				if (U > 0 && owner != null)
				{
					// The base set runs its own GetValues, so its owner values, its own base chain
					// and its exclusions are already applied to what gets appended here.
					CodeSet parent = owner.FindCodeSet(U);
					if (parent != null)
					{
						this.AppendValues(base.P, parent.GetValues(), false);
					}
				}
				// With the override flag set, primary values are skipped and the owner's values
				// take their place. Secondary values are added in both cases.
				if (!lists.IsReady)
				{
					this.AppendValues(base.P, lists.Primary, true);
				}
				this.AppendValues(base.P, lists.Secondary, true);
				// RemoveValues runs last, against the fully merged list, so exclusions also reach
				// values that came from the owner and from the base set.
				RemoveValues(base.P, lists.Tertiary);
			}
			return base.P;
		}
		public bool MatchesUsage(string segmentName, string elementName, int elementIndex, int componentIndex, int subIndex)
		{
			// Returns on the first usage that matches, and an empty usage list yields false.
			for (int i = 0; i < lists.Context.CountItems(); i++)
			{
				CodeSetUsage usage = (CodeSetUsage)lists.Context.Get(i);
				if (usage.Mode == 0)
				{
					if (usage.SegmentName.b(segmentName) && usage.ElementIndex == elementIndex && usage.ComponentIndex == componentIndex && usage.SubIndex == subIndex)
					{
						return true;
					}
				}
				else
				{
					// Element-name mode ignores both the segment name and the element index.
					if (usage.ElementName.b(elementName) && usage.ComponentIndex == componentIndex && usage.SubIndex == subIndex)
					{
						return true;
					}
				}
			}
			return false;
		}
		private void AppendValues(ContentSource target, ContentSource source, bool expand)
		{
			for (int i = 0; i < source.P(); i++)
			{
				string value = source.A(i);
				// SocketProvider expansion is used only when expand is true. Owner and base values
				// arrive already expanded by their own GetValues, so they are copied as-is.
				if (expand && SocketProvider.s(value))
				{
					SocketProvider.i(value, target);
				}
				else
				{
					target.H(value);
				}
			}
		}
		private void RemoveValues(ContentSource target, ContentSource excluded)
		{
			for (int i = 0; i < excluded.P(); i++)
			{
				string value = excluded.A(i);
				// For each excluded value the inner scan stops at the first equal entry, so one
				// exclusion affects at most one entry; a value present twice needs two exclusions.
				for (int j = 0; j < target.P(); j++)
				{
					if (ConnectorBase.AreEqual<string, string>(value, target.A(j), 705, '˸'))
					{
						target.i(j);
						break;
					}
				}
			}
		}
	}
	/// <summary>
	/// Named composite with an inherited item list L, a component list and string references. Both
	/// constructors create the same empty lists, and only the second one also sets the name.
	/// </summary>
	internal sealed class CompositeDefinition : EdiNodeBase
	{
		private HeaderEntry name;
		private SegmentArrayList components;
		private ContentSource references;
		public CompositeDefinition()
		{
			name = new HeaderEntry();
			L = new SegmentArrayList();
			components = new SegmentArrayList();
			references = new ContentSource();
		}
		public CompositeDefinition(string compositeName)
		{
			name = new HeaderEntry();
			L = new SegmentArrayList();
			components = new SegmentArrayList();
			references = new ContentSource();
			name.L(compositeName);
		}
		public string GetName()
		{
			return name.b();
		}
		public SegmentArrayList GetItems()
		{
			return L;
		}
		public SegmentArrayList GetComponents()
		{
			return components;
		}
		public ContentSource GetReferences()
		{
			return references;
		}
		public void AddComponent(ComponentDefinition component)
		{
			AdapterInfo.w<object, ArrayList>(components, component, 579, 560);
		}
		public void AddReference(string value)
		{
			references.H(value);
		}
	}
	/// <summary>
	/// Element record with an id, a description held in inherited x, and min/max lengths. The
	/// default constructor uses id "0" and sets both lengths to 0.
	/// </summary>
	internal sealed class ElementDefinition2 : EdiNodeBase
	{
		private HeaderEntry id;
		private int maxLength;
		private CSystemTime.IntHolder minLength;
		public ElementDefinition2()
		{
			this.minLength = new CSystemTime.IntHolder();
			id = new HeaderEntry();
			base.x = new HeaderEntry();
			id.L("0");
			this.minLength.Value = 0;
			maxLength = 0;
		}
		public ElementDefinition2(string elementId, string description, int minimum, int maximum)
		{
			this.minLength = new CSystemTime.IntHolder();
			id = new HeaderEntry();
			base.x = new HeaderEntry();
			id.L(elementId);
			base.x.L(description);
			this.minLength.Value = minimum;
			maxLength = maximum;
		}
		public string GetId()
		{
			return id.b();
		}
		public string GetDescription()
		{
			return base.x.b();
		}
		public int GetMinLength()
		{
			return this.minLength.Value;
		}
		public int GetMaxLength()
		{
			return maxLength;
		}
	}
	/// <summary>
	/// Property bag for two chars, a text, a kind, an index, a sub-index and a count. Defaults are
	/// index and sub-index -1, count 1, kind 0 and both chars '\0'.
	/// </summary>
	internal sealed class ArrayHelper : EdiNodeBase
	{
		private char secondaryChar;
		private int kind;
		private int index;
		private KeyChecker.f state;
		public ArrayHelper()
		{
			this.state.C = new HeaderEntry();
			kind = 0;
			this.state.B = 1;
			this.index = -1;
			this.state.k = -1;
			this.state.d = '\0';
			this.secondaryChar = '\0';
		}
		public char GetPrimaryChar()
		{
			return this.state.d;
		}
		public void SetPrimaryChar(char value)
		{
			this.state.d = value;
		}
		public char GetSecondaryChar()
		{
			return this.secondaryChar;
		}
		public void SetSecondaryChar(char value)
		{
			this.secondaryChar = value;
		}
		public string GetText()
		{
			return this.state.C.b();
		}
		public void SetText(string value)
		{
			this.state.C.L(value);
		}
		public int GetKind()
		{
			return kind;
		}
		public void SetKind(int value)
		{
			kind = value;
		}
		public int GetIndex()
		{
			return this.index;
		}
		public void SetIndex(int value)
		{
			this.index = value;
		}
		public int GetSubIndex()
		{
			return this.state.k;
		}
		public void SetSubIndex(int value)
		{
			this.state.k = value;
		}
		public int GetCount()
		{
			return this.state.B;
		}
		public void SetCount(int value)
		{
			this.state.B = value;
		}
	}
	/// <summary>
	/// Dictionary root keyed by name: segments by GetName, elements by GetId, composites by
	/// GetName, and element sets and composite lists by their own keys. Adding an entry under an
	/// existing key goes through NetworkHelper.SetItem. The Find methods cast whatever
	/// NetworkHelper.GetItem returns for the key.
	/// </summary>
	internal sealed class StringIndexer : EdiNodeBase
	{
		private HeaderEntry name;
		private int standard;
		private HeaderEntry version;
		private Hashtable elementSets;
		private Hashtable compositeLists;
		private Hashtable elements;
		private Hashtable segments;
		private SegmentArrayList fields;
		private As2Client.ClientState composites;
		public StringIndexer()
		{
			this.composites = new As2Client.ClientState();
			name = new HeaderEntry();
			version = new HeaderEntry();
			elementSets = new Hashtable();
			compositeLists = new Hashtable();
			this.composites.properties = new Hashtable();
			elements = new Hashtable();
			this.segments = new Hashtable();
			this.fields = new SegmentArrayList();
			// Standard 0 is the default. SetStandard maps X to 0 and UN to 1, and leaves the value
			// unchanged for any other input.
			standard = 0;
		}
		public void SetName(string value)
		{
			name.L(value);
		}
		public int GetStandard()
		{
			return standard;
		}
		public void SetStandard(string value)
		{
			value = GetTaskCommand.TransformString<string>(value, 'Ƀ', 'ɹ');
			// Compares the transformed value, not the caller's original string.
			if (ConnectorBase.AreEqual<string, string>(value, "X", 974, 'Ϸ'))
			{
				standard = 0;
			}
			else if (ConnectorBase.AreEqual<string, string>(value, "UN", 648, 'ʱ'))
			{
				standard = 1;
			}
		}
		public string GetVersion()
		{
			return version.b();
		}
		/// <summary>
		/// Splits the value on a space into a version part and a release part. For standard 0,
		/// release.F(0, 2) is applied before the release is passed to version.F, so SetStandard has
		/// to be called before SetVersion for the standard to take effect.
		/// </summary>
		public void SetVersion(string value)
		{
			ContentSource parts = new ContentSource();
			HeaderEntry release = new HeaderEntry();
			EdiUtility.SplitInto(value, ' ', parts);
			version.L(parts.A(0));
			release.L(parts.A(1));
			if (standard == 0)
			{
				release.F(0, 2);
			}
			version.F(release.b());
		}
		public Hashtable GetElementSets()
		{
			return elementSets;
		}
		public void AddElementSet(ElementSet elementSet)
		{
			NetworkHelper.SetItem(elementSets, elementSet.V(), elementSet);
		}
		public void AddCompositeList(CompositeList compositeList)
		{
			NetworkHelper.SetItem(compositeLists, compositeList.W(), compositeList);
		}
		public CompositeList FindCompositeList(string key)
		{
			return (CompositeList)NetworkHelper.GetItem(compositeLists, key);
		}
		public void AddComposite(CompositeDefinition composite)
		{
			NetworkHelper.SetItem(this.composites.properties, composite.GetName(), composite);
		}
		public CompositeDefinition FindComposite(string key)
		{
			return (CompositeDefinition)NetworkHelper.GetItem(this.composites.properties, key);
		}
		public void AddElement(ElementDefinition2 element)
		{
			NetworkHelper.SetItem(elements, element.GetId(), element);
		}
		public ElementDefinition2 FindElement(string key)
		{
			return (ElementDefinition2)NetworkHelper.GetItem(elements, key);
		}
		public void AddSegment(SegmentDefinition segment)
		{
			NetworkHelper.SetItem(this.segments, segment.GetName(), segment);
		}
		public SegmentDefinition FindSegment(string key)
		{
			return (SegmentDefinition)NetworkHelper.GetItem(this.segments, key);
		}
		public void AddField(FieldDefinition field)
		{
			AdapterInfo.w<object, ArrayList>(this.fields, field, 979, 928);
		}
	}
	/// <summary>
	/// Field layout record. Usage counts, lengths, repeat and loop level default to -1 and the
	/// sequence defaults to 0. The strings are split between inherited G (requirement) and the text
	/// holder (id, name, description).
	/// </summary>
	internal sealed class FieldDefinition : EdiNodeBase
	{
		private int minLength;
		private int maxLength;
		private HeaderEntry dataType;
		private HeaderEntry codeSetId;
		private BearerAuthBuilder.TokenState text;
		public FieldDefinition()
		{
			text = new BearerAuthBuilder.TokenState();
			text.First = new HeaderEntry();
			text.Second = new HeaderEntry();
			dataType = new HeaderEntry();
			text.Third = new HeaderEntry();
			codeSetId = new HeaderEntry();
			base.G = new HeaderEntry();
			base.d = 0;
			k = -1;
			H = -1;
			minLength = -1;
			this.maxLength = -1;
			text.Length = -1;
			v = -1;
		}
		public void SetSequence(int value)
		{
			base.d = value;
		}
		public void SetId(string value)
		{
			text.First.L(value);
		}
		public void SetMinUsage(int value)
		{
			k = value;
		}
		public void SetMaxUsage(int value)
		{
			H = value;
		}
		public void SetMinLength(int value)
		{
			minLength = value;
		}
		public void SetName(string value)
		{
			text.Second.L(value);
		}
		public void SetMaxLength(int value)
		{
			this.maxLength = value;
		}
		public void SetRepeat(int value)
		{
			text.Length = value;
		}
		public void SetDataType(string value)
		{
			dataType.L(value);
		}
		public void SetDescription(string value)
		{
			text.Third.L(value);
		}
		public void SetCodeSet(string value)
		{
			codeSetId.L(value);
		}
		public void SetLoopLevel(int value)
		{
			v = value;
		}
		public void SetRequirement(string value)
		{
			base.G.L(value);
		}
	}
}
