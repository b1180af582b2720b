/*
 * Holds one element entry of a record definition as RecordParser reads it: the element name as
 * tag, the first character of its usage field as delimiter, the min length through SetLevel, the
 * max length, and the data type as text. Composite elements keep nested ElementDefinition children
 * in the inherited y list, which AddChild adds to.
 */
using System.Collections;
using System.Collections.Concurrent;
using nsoftware.Sys.Internal.Public;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Cryptography;
using AS2Connector34y;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using nsoftware;
using nsoftware.Sys;
using nsoftware.async;
using MelmeTro;
using System.Windows.Forms;

namespace AS2Connector34y
{
	internal sealed class ElementDefinition : EdiNodeBase
	{
		private TextBuffer tag;

		private int level;

		private TextBuffer text;

		private StateRunner.Slot slot;

		/// <summary>
		/// Defaults are level 1, max length 1 and a '\0' delimiter, so an element read with only a
		/// max-length token keeps level 1.
		/// </summary>
		public ElementDefinition()
		{
			this.slot = new StateRunner.Slot();
			this.tag = new TextBuffer();
			this.text = new TextBuffer();
			base.y = new SegmentArrayList();
			this.level = 1;
			int c = 1;
			this.slot.Count = c;
			char f = '\0';
			this.slot.Symbol = f;
		}

		public string GetTag()
		{
			return this.tag.b() as string;
		}

		public void SetTag(string s)
		{
			this.tag.L(s);
		}

		public char GetDelimiter()
		{
			return this.slot.Symbol;
		}

		public void SetDelimiter(char c)
		{
			this.slot.Symbol = c;
		}

		public int GetCharsetName()
		{
			return this.level;
		}

		public void SetLevel(int i)
		{
			this.level = i;
		}

		public int GetMaxLength()
		{
			return this.slot.Count;
		}

		public void SetMaxLength(int i)
		{
			this.slot.Count = i;
		}

		public string GetText()
		{
			return this.text.b() as string;
		}

		public void SetText(string s)
		{
			this.text.L(s);
		}

		public bool HasChildren()
		{
			return base.y.CountItems() > 0;
		}

		public SegmentArrayList GetChildren()
		{
			return base.y as SegmentArrayList;
		}

		public void AddChild(ElementDefinition child)
		{
			AdapterInfo.w<object, ArrayList>(base.y, child, 807, 852);
			this.text.A();
		}
	}
}
