/*
 * Abstract base for schema tree nodes that keep a name, a value, a minimum occurrence count and
 * the inherited S counter. A new or reset node has a minimum of 1 and S set to 1, so it is
 * required by default. Subclasses report their kind through GetKind, where 2 counts as complex,
 * and create the Elements and Groups lists themselves.
 */
using System;
using System.IO;

namespace AS2Connector34y
{
	internal abstract class SchemaNode3 : EdiNodeBase
	{
		private HeaderEntry name;

		/// <summary>
		/// Position holds the minimum occurrence count and Next holds the node's value.
		/// </summary>
		private MaxLengthCodec.ParseState state;

		internal SegmentArrayList Elements;

		internal SegmentArrayList Groups;

		internal ContentSource extra;

		public abstract int GetKind();

		public SchemaNode3()
		{
			state = new MaxLengthCodec.ParseState();
			this.name = new HeaderEntry();
			object obj = new HeaderEntry();
		    state.Next = (HeaderEntry) obj;
			state.Position = 1;
			S = 1;
		}

		public virtual void Reset()
		{
			SchemaNode3 node = this;
			int num = 1;
			node.state.Position = num;
			S = 1;
			state.Next.A();
			name.A();
		}

		public int GetCharsetName()
		{
			return S;
		}

		public void SetStatus(int value)
		{
			S = value;
		}

		public int GetMinOccurs()
		{
			return state.Position;
		}

		public void SetMinOccurs(int value)
		{
			SchemaNode3 node = this;
			int num = value;
			node.state.Position = num;
		}

		public string GetName()
		{
			return name.b() as String;
		}

		public void SetName(string value)
		{
			name.L(value);
		}

		public string GetValue()
		{
			return (state.Next.b() as String);
		}

		public void SetValue(string value)
		{
			state.Next.L(value);
		}

		/// <summary>
		/// A minimum of 0 or less means the node may be absent; the default of 1 makes it required.
		/// </summary>
		public bool IsOptional()
		{
			return GetMinOccurs() <= 0;
		}

		/// <summary>
		/// Two nodes match only when the name, minimum, S and value all agree.
		/// </summary>
		public virtual bool IsSameAs(SchemaNode3 other)
		{
			return name.b(other.name.b()) && state.Position == other.state.Position && S == other.S && state.Next.b(other.state.Next.b());
		}

		public bool IsComplex()
		{
			return GetKind() == 2;
		}

		public virtual XmlNode2 ToXmlNode()
		{
			return null;
		}

		public virtual void CopyFrom(SchemaNode3 other)
		{
			base.Assign(other);
			name.cc(other.name);
			state.Next.cc(other.state.Next);
			SchemaNode3 node = this;
			int num = other.GetMinOccurs();
			node.state.Position = num;
			S = other.GetCharsetName();
		}

		internal static void WriteBase64<T0>(T0 stream, int code, char marker) where T0 : Stream
		{
			stream.Flush();
		}

		/// <summary>
		/// Converts a Windows file time, counted in 100-nanosecond ticks since 1601, to a UTC
		/// DateTime.
		/// </summary>
		internal static DateTime FromFileTime(long fileTime, short code, char marker)
		{
			return DateTime.FromFileTimeUtc(fileTime);
		}
	}
}
