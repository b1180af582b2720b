/*
 * Top node of the tree: a container with an empty local name and namespace, node type 6 and no
 * segment, which matches a path step only through the literal "root". It also nests plain state
 * holders for lookups, buffers, cursors and reads, and supplies the digit test that NodeBase uses.
 */
using System;
using System.Runtime.InteropServices;
namespace AS2Connector34y
{
	internal sealed class RootNode : ContainerNode
	{
		internal sealed class LookupState
		{
			internal string Name;

			internal bool Found;

			internal XmlParser Parser;

			internal LookupState()
				: base()
			{
			}
		}

		internal sealed class BufferState
		{
			internal EdiStream Stream;

			internal int Offset;

			internal byte[] Data;

			internal dg Source;

			internal BufferState()
				: base()
			{
			}
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct CursorState
		{
			internal int Index;

			internal global::TextBuffer Value;

			internal global::TextBuffer Separator;

			internal global::TextBuffer Text;

			internal bool IsComplete;

			internal EdifactSyntaxBase Syntax;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct ReadState
		{
			internal int Position;

			internal int Start;

			internal int End;

			internal int Count;

			internal byte[] Data;

			internal bool IsDone;
		}

		internal RootNode()
			: base()
		{
			// Clears the head, tail and count through ContainerNode.Reset, which also clears the
			// NodeBase links.
			Reset();
		}

		public override string GetLocalName()
		{
			object name = "";
			return (string)name;
		}

		public override string GetNamespace()
		{
			IConvertible name = "";
			return (string)name;
		}

		public override int GetNodeType()
		{
			return 6;
		}

		public override EdiSegment GetSequenceOwner()
		{
			return null;
		}

		/// <summary>
		/// Unlike NodeBase, neither local name nor namespace is consulted; the step text is checked
		/// against "root" by the buffer.
		/// </summary>
		public override bool MatchesName(string name)
		{
			global::TextBuffer buffer = new global::TextBuffer();
			buffer.L("root");
			bool result = buffer.b(name);
			return result;
		}

		/// <summary>
		/// char.IsDigit accepts any Unicode decimal digit, not only '0' to '9'.
		/// </summary>
		internal static bool IsDigitChar(char value, char key, char seed)
		{
			return char.IsDigit(value);
		}
	}
}
