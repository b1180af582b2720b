/*
 * Abstract base for schema and context nodes, deriving from ParserBase and cloneable. It carries a
 * wide set of internal fields for subclasses: EdiContext uses Depth and Children, and SchemaNode
 * uses Name, Code, Text, MaxOccurs and Size. Clone returns a shallow MemberwiseClone, so lists,
 * tables and entries are shared between a node and its copy. Equals and GetHashCode fall through
 * to object identity, and GetKeyText and Assign are empty defaults for subclasses to replace.
 */
using System;
using System.Collections;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using MelmeTro.As2connectorOps;
namespace AS2Connector34y
{
    internal abstract class EdiNodeBase : ParserBase, ICloneable
    {
        /// <summary>
        /// In EdiContext this is the spec selector: 0 for X12, 1 for any other agency.
        /// </summary>
        internal int Depth;
        internal SegmentArrayList Children;
        internal HeaderEntry Name;
        internal HeaderEntry Code;
        /// <summary>
        /// SchemaNode stores the maxOccurs attribute here, starting at 1, with -1 meaning
        /// unbounded.
        /// </summary>
        internal int MaxOccurs;
        internal int Size;
        internal HeaderEntry Text;
        internal SegmentArrayList Items;
        internal HeaderEntry Value;
        internal HX Link;
        internal Hashtable Table;
        internal int Count;
        internal int Offset;
        internal SegmentArrayList Entries;
        internal int Position;
        internal XmlParser Parser;
        internal HeaderEntry Buffer;
        internal byte[] Data;
        internal int Index;
        internal NodeBase CurrentNode;
        internal char Separator;
        internal char Delimiter;
        internal char Terminator;
        internal char Escape;
        internal bool Flag;
        internal SegmentArrayList Groups;
        internal HeaderEntry Label;
        internal HeaderEntry Prefix;
        internal ContentSource Source;
        internal HeaderEntry Key;
        internal int Status;
        internal ContentSource Lines;
        internal int Start;
        internal ContentSource Values;
        internal SegmentArrayList Segments;
        internal HeaderEntry Suffix;
        internal int Length;
        internal int Limit;
        internal int Mode;
        internal int Version;
        internal HeaderEntry Description;
        internal Hashtable Lookup;
        internal SegmentArrayList Elements;
        internal int Flags;
        internal string Id;
        internal int Result;

        protected EdiNodeBase()
        {
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public virtual string GetKeyText()
        {
            return (object)null as string;
        }

        public virtual void Assign(EdiNodeBase W)
        {
        }
    }
}
