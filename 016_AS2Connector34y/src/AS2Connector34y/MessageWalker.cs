/*
 * Walks an XML schema through XmlParser callbacks and turns its segment, composite and data
 * elements into SchemaNode trees. A data or composite start tag pushes the current parent on
 * parents, makes the current node the parent, and opens a new node filled from the tag's
 * attributes. The matching end tag attaches that node to its parent, or passes it to
 * HelperStream.n when it carries a name value, and then restores the previous pair. A finished
 * top-level segment goes to HelperStream.G. SetText resets all of this state before each parse.
 */
using nsoftware.Sys.Internal.Public;
using System.IO;
using nsoftware.Sys;
using nsoftware;
using nsoftware.async;
using MelmeTro;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.Remoting;

namespace AS2Connector34y
{
	internal sealed class MessageWalker : XmlParser
	{
		/// <summary>
		/// parentHolder.KeySchedule is the parent of the node being built in SecondaryBuffer, and
		/// it is null while a segment node itself is current.
		/// </summary>
		private XteaEncryptTransform.KeyState parentHolder;
		private System.Collections.Generic.Stack<SchemaNode> parents = new System.Collections.Generic.Stack<SchemaNode>();
		/// <summary>
		/// Counts segment start tags met while GetDoubleByteFlag was not 0, so that the same number
		/// of segment end tags are ignored.
		/// </summary>
		private int skippedSegments;

		/// <summary>
		/// Clears the current node, parent, stack and skip count and sets state 0 before parsing a,
		/// so state left by an earlier or failed parse does not carry over.
		/// </summary>
		public void SetText(string a)
		{
			SecondaryBuffer = null;
			parentHolder.KeySchedule = null;
			parents.Clear();
			skippedSegments = 0;
			ContentProvider.V();
			SetState(0);
			Restart();
			SetDomMode(false);
			ParseFile(a);
		}

		/// <summary>
		/// Returns ContentProvider.Q at index P() - 1, or 0 when P() is 0.
		/// </summary>
		public int GetDoubleByteFlag()
		{
			int result;
			if (!(ContentProvider.P() == 0))
			{
				result = ContentProvider.Q(ContentProvider.P() - 1);
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public void SetState(int a)
		{
			ContentProvider.j(a);
		}

		public void Reset()
		{
			ContentProvider.t();
		}

		/// <summary>
		/// Copies each recognised attribute of the current tag onto SecondaryBuffer through the
		/// setter paired with it here, and ignores all other attributes. A maxOccurs of "unbounded"
		/// is stored as -1, and any other value is parsed as an int.
		/// </summary>
		private void ApplyAttributes()
		{
			int index = 0;
			while (index < Attributes.CountItems())
			{
				EdiNodeBase attribute = (HeaderParameter2)Attributes.Get(index);
				if (((HeaderParameter2)attribute).Matches("name"))
				{
					SecondaryBuffer.SetNameValue(((HeaderParameter2)attribute).GetDnName());
				}
				else if (((HeaderParameter2)attribute).Matches("info"))
				{
					SecondaryBuffer.SetText(((HeaderParameter2)attribute).GetDnName());
				}
				else if (((HeaderParameter2)attribute).Matches("type"))
				{
					SecondaryBuffer.SetTag(((HeaderParameter2)attribute).GetDnName());
				}
				else if (((HeaderParameter2)attribute).Matches("minLength"))
				{
					SecondaryBuffer.SetMaxOccurs(EdiUtility.ParseInt(((HeaderParameter2)attribute).GetDnName()));
				}
				else if (((HeaderParameter2)attribute).Matches("maxLength"))
				{
					SecondaryBuffer.SetRepeatCount(EdiUtility.ParseInt(((HeaderParameter2)attribute).GetDnName()));
				}
				else if (((HeaderParameter2)attribute).Matches("ref"))
				{
					SecondaryBuffer.SetCodeValue((attribute as HeaderParameter2).GetDnName());
				}
				else if (((HeaderParameter2)attribute).Matches("nodeName"))
				{
					SecondaryBuffer.SetDescription(((HeaderParameter2)attribute).GetDnName());
				}
				else if (((HeaderParameter2)attribute).Matches("mergedEntries"))
				{
					SecondaryBuffer.SetSequenceValue(EdiUtility.ParseInt(((HeaderParameter2)attribute).GetDnName()));
				}
				else if (((HeaderParameter2)attribute).Matches("minOccurs"))
				{
					SecondaryBuffer.SetLevel(EdiUtility.ParseInt(((HeaderParameter2)attribute).GetDnName()));
				}
				else if (((HeaderParameter2)attribute).Matches("maxOccurs"))
				{
					object buffer = new TextBuffer();
					(buffer as TextBuffer).L(((HeaderParameter2)attribute).GetDnName());
					(buffer as TextBuffer).V();
					if ((buffer as TextBuffer).b("unbounded"))
					{
						SecondaryBuffer.SetMinOccurs(-1);
					}
					else
					{
						SecondaryBuffer.SetMinOccurs(EdiUtility.ParseInt(((TextBuffer)buffer).b()));
					}
				}
				index++;
			}
		}

		public override void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool empty)
		{
			object nameBuffer = new TextBuffer();
			// This is read before the branches below call SetState, so a segment tag is judged by
			// the state in force when it opened.
			int state = GetDoubleByteFlag();
			(nameBuffer as TextBuffer).L(localName);
			(nameBuffer as TextBuffer).V();
			if ((nameBuffer as TextBuffer).b("data"))
			{
				parents.Push(parentHolder.KeySchedule);
				parentHolder.KeySchedule = SecondaryBuffer;
				SecondaryBuffer = new SchemaNode();
				SetState(1);
				ApplyAttributes();
			}
			else if ((nameBuffer as TextBuffer).b("composite"))
			{
				parents.Push(parentHolder.KeySchedule);
				parentHolder.KeySchedule = SecondaryBuffer;
				SecondaryBuffer = new SchemaNode();
				SetState(2);
				ApplyAttributes();
			}
			else if ((nameBuffer as TextBuffer).b("segment"))
			{
				// Only a segment met while the value is 0 starts a new tree, and its parent is
				// cleared because a segment is a root.
				if (state == 0)
				{
					parentHolder.KeySchedule = null;
					SecondaryBuffer = new SchemaNode();
					SetState(3);
					ApplyAttributes();
				}
				else
				{
					skippedSegments++;
				}
			}
		}

		public override void OnEndElement(string namespaceUri, string localName, string qualifiedName, bool empty)
		{
			object nameBuffer = new TextBuffer();
			(nameBuffer as TextBuffer).L(qualifiedName);
			(nameBuffer as TextBuffer).V();
			if ((nameBuffer as TextBuffer).b("data"))
			{
				// Trace: a data element directly under a segment pushed null when it opened. On
				// close it joins the segment node if its name value is empty, the segment node
				// becomes current again, and the parent returns to null.
				if (SecondaryBuffer != null)
				{
					if (EdiUtility.IsNullOrEmpty(SecondaryBuffer.GetNameValue()))
					{
						parentHolder.KeySchedule.AddChild(SecondaryBuffer);
					}
					else
					{
						HelperStream.n(SecondaryBuffer);
					}
					SecondaryBuffer = parentHolder.KeySchedule;
					parentHolder.KeySchedule = parents.Pop();
					Reset();
				}
			}
			else if ((nameBuffer as TextBuffer).b("composite"))
			{
				if (SecondaryBuffer != null)
				{
					if (EdiUtility.IsNullOrEmpty(SecondaryBuffer.GetNameValue()))
					{
						parentHolder.KeySchedule.AddChild(SecondaryBuffer);
					}
					else
					{
						HelperStream.n(SecondaryBuffer);
					}
					SecondaryBuffer = parentHolder.KeySchedule;
					parentHolder.KeySchedule = parents.Pop();
					Reset();
				}
			}
			else if ((nameBuffer as TextBuffer).b("segment"))
			{
				// The finished segment tree is passed on, and all state is cleared so the next
				// segment starts fresh; the end tag of a nested segment is skipped.
				if (skippedSegments > 0)
				{
					skippedSegments--;
				}
				else
				{
					HelperStream.G(SecondaryBuffer);
					Reset();
					parentHolder.KeySchedule = null;
					SecondaryBuffer = null;
				}
			}
		}

		/// <summary>
		/// Casts path to string and deletes that file with File.Delete; a T0 that is not string
		/// throws InvalidCastException at the cast.
		/// </summary>
		internal static void TryDeleteFile<T0>(T0 path, short key, short check) where T0 : class
		{
			File.Delete((string)(object)path);
		}
	}
}
