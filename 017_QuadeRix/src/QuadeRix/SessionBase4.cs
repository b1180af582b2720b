using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace QuadeRix
{
	/// <summary>
	/// Base of the readers of a workbook package's XML parts (sheet, styles, shared strings,
	/// relationships, comments, drawings, charts). Configure pulls the part's text from its
	/// archive handler and walks it, calling OnBegin and OnEnd for each element with the
	/// element's prefixed name second. While an element is open, GetOption and GetLastTextFor
	/// give its attributes ("" when absent); in OnEnd, GetLastText gives its text, and
	/// GetLastValue the whole element as XML when OnBegin called MarkEmpty for it.
	/// </summary>
	internal abstract class SessionBase4 : IHandler
	{
		protected internal bool suppressPending;

		// The workbook's XMLCheckPendingException: when off, a part whose XML breaks off is kept as
		// far as it was read instead of failing.
		protected internal bool checkPending = true;

		// The ids of a relationships part, kept here as SheetRelationships reads them (base.bufferB).
		protected internal ElementList bufferB;

		private StringBuilder received = new StringBuilder();
		private Stack attributeStack = new Stack();
		private Stack textStack = new Stack();
		private Stack marks = new Stack();
		private StringBuilder captured = new StringBuilder();
		private int pendingOffset;
		private string pendingStartTag;
		private string lastText = "";
		private string lastValue = "";

		protected internal virtual void OnBegin(string uri, string qualifiedName, string localName, bool isEmpty)
		{
		}

		protected internal virtual void OnEnd(string uri, string qualifiedName, string localName, bool isEmpty)
		{
		}

		public void Send(string text)
		{
			this.received.Append(text);
		}

		/// <summary>
		/// Reads the whole part from its handler, then walks its elements.
		/// </summary>
		public void Configure(TransferHandlerBase source)
		{
			this.received.Length = 0;
			source.SetSink(this);
			while (source.SendTarget())
			{
			}
			source.Detach();
			try
			{
				this.Parse(this.received.ToString());
			}
			catch (XmlException) when (!this.checkPending)
			{
			}
		}

		protected internal string GetOption(string name)
		{
			if (this.attributeStack.Count == 0)
			{
				return "";
			}
			string value = (string)((Hashtable)this.attributeStack.Peek())[name];
			return value ?? "";
		}

		protected internal string GetLastTextFor(string name)
		{
			return this.GetOption(name);
		}

		protected internal string GetLastText()
		{
			return this.lastText;
		}

		protected internal string GetLastValue()
		{
			return this.lastValue;
		}

		/// <summary>
		/// Called from OnBegin: the element being opened is kept as XML until its end.
		/// </summary>
		protected internal void MarkEmpty()
		{
			if (this.marks.Count == 0)
			{
				this.captured.Length = 0;
				this.pendingOffset = 0;
				this.captured.Append(this.pendingStartTag);
			}
			this.marks.Push(new int[] { this.attributeStack.Count, this.pendingOffset });
		}

		private void Parse(string text)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(new StringReader(text), settings))
			{
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							this.StartElement(reader);
							break;
						case XmlNodeType.EndElement:
							this.EndElement(reader.NamespaceURI, reader.Name, reader.LocalName, false);
							break;
						case XmlNodeType.Text:
						case XmlNodeType.CDATA:
						case XmlNodeType.Whitespace:
						case XmlNodeType.SignificantWhitespace:
							if (this.textStack.Count > 0)
							{
								((StringBuilder)this.textStack.Peek()).Append(reader.Value);
							}
							if (this.marks.Count > 0)
							{
								this.captured.Append(ExcelFormatting.EscapeXml(reader.Value));
							}
							break;
					}
				}
			}
		}

		private void StartElement(XmlReader reader)
		{
			string uri = reader.NamespaceURI;
			string qualifiedName = reader.Name;
			string localName = reader.LocalName;
			bool isEmpty = reader.IsEmptyElement;
			Hashtable attributes = new Hashtable();
			StringBuilder tag = new StringBuilder("<").Append(qualifiedName);
			if (reader.MoveToFirstAttribute())
			{
				do
				{
					attributes[reader.Name] = reader.Value;
					tag.Append(' ').Append(reader.Name).Append("=\"").Append(ExcelFormatting.EscapeXml(reader.Value)).Append('"');
				}
				while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			tag.Append(isEmpty ? "/>" : ">");
			this.attributeStack.Push(attributes);
			this.textStack.Push(new StringBuilder());
			this.pendingStartTag = tag.ToString();
			this.pendingOffset = this.captured.Length;
			if (this.marks.Count > 0)
			{
				this.captured.Append(this.pendingStartTag);
			}
			this.OnBegin(uri, qualifiedName, localName, isEmpty);
			if (isEmpty)
			{
				this.EndElement(uri, qualifiedName, localName, true);
			}
		}

		private void EndElement(string uri, string qualifiedName, string localName, bool isEmpty)
		{
			if (!isEmpty && this.marks.Count > 0)
			{
				this.captured.Append("</").Append(qualifiedName).Append('>');
			}
			this.lastText = this.textStack.Count > 0 ? ((StringBuilder)this.textStack.Pop()).ToString() : "";
			if (this.marks.Count > 0 && ((int[])this.marks.Peek())[0] == this.attributeStack.Count)
			{
				int[] mark = (int[])this.marks.Pop();
				this.lastValue = this.captured.ToString(mark[1], this.captured.Length - mark[1]);
				if (this.marks.Count == 0)
				{
					this.captured.Length = 0;
				}
			}
			this.OnEnd(uri, qualifiedName, localName, isEmpty);
			if (this.attributeStack.Count > 0)
			{
				this.attributeStack.Pop();
			}
		}
		internal static string GetEntryString<T0>(T0 entry, int key, char seed) where T0 : nsoftware.Sys.Internal.Public.StructBase { return ((nsoftware.Sys.Internal.Public.RASAUTODIALENTRY)(object)entry).szEntry; }
	}
}
