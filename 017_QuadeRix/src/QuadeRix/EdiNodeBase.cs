/*
 * Serves as the common base for schema tree nodes, adding a large set of internal fields (text
 * buffers, lookup tables, child lists, occurrence limits) on top of the constants class. Cloning
 * is shallow, equality is by reference, and GetCharSequence and CopyFrom are empty defaults for
 * derived classes to override.
 */
using System;

namespace QuadeRix
{
	internal abstract class EdiNodeBase : EdiConstants2, ICloneable
	{
		internal int Position;

		internal TextBuffer2 Current;

		internal System.Collections.Hashtable ItemsById;

		internal System.Collections.Hashtable ItemsByName;

		internal int Level;

		internal ElementList Children;

		internal int Ordinal;

		internal char Delimiter;

		internal int Index;

		internal int Repeat;

		internal TextBuffer2 Data;

		internal ElementList Groups;

		internal TextBuffer2 Tag;

		internal TextBuffer2 Name;

		internal ElementList Segments;

		internal int MinOccurs;

		internal int MaxOccurs;

		internal TextBuffer2 Version;

		internal int Counter;

		internal byte[] Raw;

		internal string Label;

		internal int Size;

		internal string Kind;

		internal string Code;

		internal string Title;

		internal string Description;

		internal string Reference;

		internal string Prefix;

		internal string Suffix;

		internal bool IsRequired;

		internal SchemaFacet Context;

		internal TextBuffer2 Release;

		internal TextBuffer2 Agency;

		internal bool IsOpen;

		internal char Separator;

		internal bool IsMandatory;

		internal ElementList Options;

		internal int Limit;

		internal System.Collections.Hashtable Lookup;

		internal TextBuffer2 Subtype;

		internal TextBuffer2 Qualifier;

		internal TextBuffer2 Note;

		internal TextBuffer2 Comment;

		internal int Sequence;

		internal TextBuffer2 Alias;

		internal TextBuffer2 Source;

		internal TextBuffer2 Target;

		internal int Width;

		internal bool IsValid;

		internal int Phase;

		internal int Flag;

		public virtual object Clone()
		{
			// MemberwiseClone copies fields one by one, so the copy shares the original's
			// Hashtables, ElementLists and TextBuffer2 instances; a change made to one of them
			// through the copy also shows up in the original.
			object copy = MemberwiseClone();
			return copy;
		}

		public override bool Equals(object other)
		{
			// No class in this chain overrides Equals, so this is reference equality: two nodes
			// with identical field values still compare unequal.
			bool equal = base.Equals(other);
			return equal;
		}

		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			return hash;
		}

		public virtual string GetCharSequence()
		{
			// The default has no text to offer and returns null, so callers must handle null
			// unless the derived type overrides this.
			return null;
		}

		/// <summary>
		/// The default does nothing, so for a node type that does not override it, calling CopyFrom
		/// leaves this node unchanged.
		/// </summary>
		public virtual void CopyFrom(EdiNodeBase other)
		{
		}

		protected EdiNodeBase()
		{
		}
		/// <summary>
		/// Only element is forwarded to GetNextChainElem; key and check have no effect on the
		/// result.
		/// </summary>
		internal static nint GetNextChainElement(nint element, char key, int check) { return nsoftware.Sys.Internal.Public.CertMgrLib.GetNextChainElem(element); }
	}
}
