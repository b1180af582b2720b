/*
 * Keeps two helpers used together in this namespace. ServerAddress holds a name, an optional
 * address and a base path, and derives a full path and a slash-joined path that Matches compares
 * against. XmlDocumentWriter is a streaming XML writer that keeps open elements on the Dispatcher
 * stack. Each Write* call first passes through BeginNode, which checks that the call is legal
 * after the previous node and closes any still-open start tag. Output goes to a file or stream
 * that is opened lazily on the first node; with neither set, the bytes collect in an in-memory
 * buffer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SyleNia
{
	internal sealed class ServerAddress
	{
		/// <summary>
		/// Every field starts as an empty string, so BuildPath, SetAddress and Matches can read
		/// Length without null checks.
		/// </summary>
		public ServerAddress()
		{
			this.Name = "";
			this.Address = "";
			this.BasePath = "";
			this.FullPath = "";
		}

		/// <summary>
		/// With no address, FullPath is just the name, the same result SetAddress("") would give.
		/// </summary>
		public ServerAddress(string name)
		{
			this.Name = name;
			this.Address = "";
			this.BasePath = "";
			this.FullPath = name;
		}

		/// <summary>
		/// Name must be set before SetAddress, because SetAddress builds FullPath from the current
		/// Name.
		/// </summary>
		public ServerAddress(string address, string name, string basePath)
		{
			this.Name = name;
			this.BasePath = basePath;
			this.SetAddress(address);
		}

		/// <summary>
		/// FullPath is taken as given and not rebuilt, so it may differ from the Address:Name form
		/// that SetAddress would produce.
		/// </summary>
		public ServerAddress(string address, string name, string basePath, string fullPath)
		{
			this.Name = name;
			this.Address = address;
			this.BasePath = basePath;
			this.FullPath = fullPath;
		}

		public ServerAddress(ServerAddress other)
		{
			this.Name = other.Name;
			this.Address = other.Address;
			this.BasePath = other.BasePath;
			this.FullPath = other.FullPath;
		}

		/// <summary>
		/// Joins BasePath and Name, inserting "/" only when BasePath is non-empty and lacks a
		/// trailing slash. For example, ("dir","x") gives "dir/x", ("dir/","x") gives "dir/x" and
		/// ("","x") gives "x". A null Name with BasePath "dir" gives "dir/".
		/// </summary>
		public string BuildPath()
		{
			object obj = this.Name;
			if (this.BasePath.Length > 0 && !this.BasePath.EndsWith("/"))
			{
				obj = ("/" + (obj as string ?? ""));
			}
			return this.BasePath + (obj as string);
		}

		/// <summary>
		/// FullPath becomes "address:name" when an address is given, for example "host:svc", and
		/// otherwise just the name.
		/// </summary>
		public void SetAddress(string address)
		{
			this.Address = address;
			if (this.Address.Length > 0)
			{
				this.FullPath = this.Address + ":" + this.Name;
				return;
			}
			this.FullPath = this.Name;
		}

		/// <summary>
		/// Reapplies the current address so that FullPath follows the new name.
		/// </summary>
		public void SetName(string name)
		{
			this.Name = name;
			this.SetAddress(this.Address);
		}

		/// <summary>
		/// A value counts as a match if TextCodec.EqualsIgnoreCase accepts it against any one of
		/// three forms: the full path, the bare name or the joined base path.
		/// </summary>
		public bool Matches(string value)
		{
			return TextCodec.EqualsIgnoreCase(this.FullPath, value) || TextCodec.EqualsIgnoreCase(this.Name, value) || TextCodec.EqualsIgnoreCase(value, this.BuildPath());
		}

		public string Name;

		public string Address;

		public string BasePath;

		public string FullPath;
	}
}

namespace SyleNia
{
	internal sealed class XmlDocumentWriter : RecordingSession
	{
		/// <summary>
		/// Defaults are tab indentation, CRLF line breaks and double quotes. The sink is kept only
		/// when it implements ILogSink and is otherwise ignored.
		/// </summary>
		public XmlDocumentWriter(object sink, object owner) : base(owner)
		{
			this.state.Label = "";
			this.indentChars = "\t";
			this.newLineChars = "\r\n";
			this.underlyingStream = null;
			this.output = null;
			this.state.IsPresent = true;
			this.closeOutput = true;
			this.buffer = new ByteBuffer();
			base.Dispatcher = new ObjectStack2();
			this.lastNode = 0;
			this.state.Length = 0;
			this.quoteChar = '"';
			this.state.IsCritical = false;
			if (sink is ILogSink)
			{
				this.state.Store = (sink as ILogSink);
			}
			this.SetSocketOptions("utf-8");
		}

		public void SetSink(object sink)
		{
			if (sink is ILogSink)
			{
				this.state.Store = (sink as ILogSink);
			}
		}

		public string GetFileName()
		{
			return (string)this.state.Label;
		}

		/// <summary>
		/// A file name and an underlying stream exclude each other: setting a non-empty name drops
		/// the stream, and SetUnderlyingStream clears the name. A null name is stored as empty.
		/// </summary>
		public void SetFileName(string fileName)
		{
			this.state.Label = (fileName ?? "");
			if (this.state.Label.Length > 0)
			{
				this.underlyingStream = null;
			}
		}

		public string RethrowPending()
		{
			return this.indentChars;
		}

		public void SetIndentChars(string value)
		{
			this.indentChars = (value ?? "");
		}

		public string GetResultCount()
		{
			return this.newLineChars;
		}

		public void SetNewLineChars(string value)
		{
			this.newLineChars = (value ?? "");
		}

		public bool GetMasterThread()
		{
			return this.state.IsPresent;
		}

		public void SetAutoFlush(bool value)
		{
			this.state.IsPresent = value;
		}

		public char GetCodePageFlag()
		{
			return this.quoteChar;
		}

		public void SetQuoteChar(char value)
		{
			this.quoteChar = value;
		}

		/// <summary>
		/// Holds only what was written while no file or stream was attached.
		/// </summary>
		public byte[] GetBufferedBytes()
		{
			return this.buffer.ToArray();
		}

		public int PopMasterThread()
		{
			return base.Dispatcher.GetCount();
		}

		/// <summary>
		/// Handles the "CloseStream" and "QuoteChar" keys locally and passes every other property
		/// to the base class. For QuoteChar, only the first character of the value is used.
		/// </summary>
		protected internal override string ApplyConfigProperty(ISettingsReader property)
		{
			object result;
			if (property.Q("CloseStream"))
			{
				if (property.Q())
				{
					result = "" + this.GetMasterThread().ToString();
				}
				else
				{
					this.SetAutoFlush(property.IE());
					result = "";
				}
			}
			else if (property.Q("QuoteChar"))
			{
				if (property.Q())
				{
					result = "" + this.GetCodePageFlag().ToString();
				}
				else
				{
					this.SetQuoteChar(property.V()[0]);
					result = "";
				}
			}
			else
			{
				result = base.ApplyConfigProperty(property);
			}
			return (string)result;
		}

		/// <summary>
		/// Errors from closing the output are swallowed here. The buffer, the open-element stack
		/// and the depth are all cleared, so the writer can start a new document.
		/// </summary>
		public void ResetState()
		{
			try
			{
				this.CloseOutput();
			}
			catch (SslChainException)
			{
			}
			this.buffer.Reset();
			base.Dispatcher.Clear();
			this.lastNode = 0;
			this.state.Length = 0;
			this.state.IsCritical = false;
		}

		/// <summary>
		/// Ends every open element, but still closes the output and resets the state when an end
		/// fails. The first error caught is rethrown only after that cleanup.
		/// </summary>
		public void CloseOpenElements()
		{
			SslChainException error = null;
			try
			{
				while (base.Dispatcher.GetCount() > 0)
				{
					this.WriteEndElement();
				}
			}
			catch (SslChainException ex)
			{
				error = ex;
			}
			this.CloseOutput();
			base.Dispatcher.Clear();
			this.lastNode = 0;
			this.state.Length = 0;
			if (error != null)
			{
				throw error;
			}
		}

		public void SetUnderlyingStream(AesStreamBase stream)
		{
			this.underlyingStream = stream;
			if (this.underlyingStream != null)
			{
				this.state.Label = "";
			}
		}

		/// <summary>
		/// IOExceptions from the stream are rewrapped as SslChainException, as they are everywhere
		/// else in this writer.
		/// </summary>
		public void FlushStream()
		{
			if (this.underlyingStream != null)
			{
				try
				{
					this.underlyingStream.X();
				}
				catch (IOException ex)
				{
					throw new SslChainException(ex);
				}
			}
		}

		/// <summary>
		/// The name is validated and split before BeginNode runs, so an invalid name throws before
		/// any output is written.
		/// </summary>
		public void WriteStartElement(string name, string namespaceUri)
		{
			string[] prefix = new string[1];
			string[] localName = new string[1];
			this.SplitName(name, prefix, localName);
			this.BeginNode(1);
			PrefixedName element = new PrefixedName(prefix[0], localName[0], namespaceUri);
			// The first (root) element gets an entry with an empty prefix and empty URI, already
			// enabled. That makes the empty default namespace count as declared, so it is never
			// emitted.
			if (base.Dispatcher.IsEmpty())
			{
				element.AddAttribute("", "").SetEnabled(true);
			}
			base.Dispatcher.Push(element);
			// A declaration is queued on the new element only when no element on the stack already
			// maps this prefix to this URI. Queued entries are written when the start tag closes.
			if (this.FindNamespace(prefix[0], namespaceUri, true) == null)
			{
				element.AddAttribute(prefix[0], namespaceUri);
			}
			this.WriteText("<" + name);
		}

		public void WriteEndElement()
		{
			this.BeginNode(2);
			base.Dispatcher.Pop();
		}

		public void WriteElementString(string name, string namespaceUri, string text)
		{
			this.WriteStartElement(name, namespaceUri);
			this.WriteString(text);
			this.WriteEndElement();
		}

		/// <summary>
		/// Attributes with the "xml" prefix are written as they are. Names of the form xmlns or
		/// xmlns:p are not written directly: they become queued declarations, and nothing is
		/// written if the mapping is already in scope. Any other attribute is written and then gets
		/// its namespace declared when needed.
		/// </summary>
		public void WriteAttributeString(string name, string namespaceUri, string value)
		{
			string[] prefix = new string[1];
			string[] localName = new string[1];
			this.SplitName(name, prefix, localName);
			this.BeginNode(3);
			if (this.IsXmlPrefix(prefix[0], localName[0]))
			{
				this.WriteText(" " + name + "=");
				this.WriteQuoted(value);
				return;
			}
			if (this.IsNamespaceDeclaration(prefix, localName))
			{
				if (this.FindNamespace(localName[0], value, true) == null)
				{
					((PrefixedName)base.Dispatcher.Peek()).AddAttribute(localName[0], value);
					return;
				}
			}
			else
			{
				this.WriteText(" " + name + "=");
				this.WriteQuoted(value);
				// An attribute without a prefix but with a namespace borrows the current element's
				// prefix for its declaration. Remapping is disallowed here, so a conflicting
				// mapping at stack index 0 throws.
				if (!(this.IsNullOrEmpty(prefix[0]) && this.IsNullOrEmpty(namespaceUri)))
				{
					if (this.IsNullOrEmpty(prefix[0]))
					{
						prefix[0] = ((PrefixedName)base.Dispatcher.Peek()).Prefix;
					}
					if (this.FindNamespace(prefix[0], namespaceUri, false) == null)
					{
						((PrefixedName)base.Dispatcher.Peek()).AddAttribute(prefix[0], namespaceUri);
					}
				}
			}
		}

		/// <summary>
		/// Null or empty text is ignored without any state change, so it neither closes an open
		/// start tag nor marks the element as having content. The same holds for the other text
		/// writers below.
		/// </summary>
		public void WriteString(string text)
		{
			if (text != null && text.Length > 0)
			{
				this.BeginNode(4);
				this.Write(text, true);
			}
		}

		public void WriteRaw(string text)
		{
			if (text != null && text.Length > 0)
			{
				this.BeginNode(8);
				this.Write(text, false);
			}
		}

		public void WriteComment(string text)
		{
			if (text != null && text.Length > 0)
			{
				this.BeginNode(5);
				this.WriteText("<!-- ");
				this.Write(text, true);
				this.WriteText(" -->");
			}
		}

		/// <summary>
		/// The text is written unescaped between the CDATA markers.
		/// </summary>
		public void WriteCData(string text)
		{
			if (text != null && text.Length > 0)
			{
				this.BeginNode(6);
				this.Write("<![CDATA[" + text + "]]>", false);
			}
		}

		/// <summary>
		/// The encoding value comes from EncodingProvider.P().
		/// </summary>
		public void WriteStartDocument(string version, bool writeEncoding, bool standalone)
		{
			this.BeginNode(7);
			this.WriteText("<?xml version=");
			this.WriteQuoted(version);
			if (writeEncoding)
			{
				this.WriteText(" encoding=");
				this.WriteQuoted(EncodingProvider.P());
			}
			if (standalone)
			{
				this.WriteText(" standalone=");
				this.WriteQuoted("yes");
			}
			this.WriteText("?>");
		}

		private bool IsNullOrEmpty(string value)
		{
			return value == null || value.Length == 0;
		}

		/// <summary>
		/// Results come back through one-element arrays. For example, "a:b" gives prefix "a" and
		/// local name "b". A leading colon (index 0), an empty part, or a second colon left in the
		/// local name all make the name invalid and throw error 402.
		/// </summary>
		private void SplitName(string name, string[] prefix, string[] localName)
		{
			prefix[0] = "";
			localName[0] = name;
			bool valid = false;
			int index = name.IndexOf(':');
			if (index > 0)
			{
				prefix[0] = TextCodec.Slice(name, 0, index);
				localName[0] = TextCodec.SubstringFrom(name, index + 1);
				valid = this.IsValidName(prefix[0]);
				valid = (valid && this.IsValidName(localName[0]));
			}
			else if (index < 0)
			{
				valid = this.IsValidName(localName[0]);
			}
			if (!valid)
			{
				throw new SslChainException(InvalidNameErrorCode, "Invalid XML name: \"" + name + "\".");
			}
		}

		/// <summary>
		/// The first character must be an ASCII letter or an underscore. Later characters may also
		/// be digits, '-', '.', the middle dot, or characters accepted by the ZalroRex range check.
		/// </summary>
		private bool IsValidName(string name)
		{
			if (name.Length == 0)
			{
				return false;
			}
			if (!this.IsNameStartChar(name[0]))
			{
				return false;
			}
			for (int i = 1; i < name.Length; i++)
			{
				char c = name[i];
				if (!this.IsNameStartChar(c) && c != '-' && c != '.' && (c < '0' || c > '9') && c != '\u00b7' && !ZalroRex.CertificateSelectorForm.e(c, 866, 889))
				{
					return false;
				}
			}
			return true;
		}

		private bool IsNameStartChar(char c)
		{
			bool result;
			if (c >= 'A' && c <= 'Z')
			{
				result = true;
			}
			else if (c >= 'a' && c <= 'z')
			{
				result = true;
			}
			else
			{
				result = (c == '_');
			}
			return result;
		}

		/// <summary>
		/// The bare name "xmlns" is turned into an empty local name, so it is handled as a
		/// declaration of the default namespace.
		/// </summary>
		private bool IsNamespaceDeclaration(string[] prefix, string[] localName)
		{
			if (prefix[0] == "xmlns")
			{
				return true;
			}
			if (prefix[0].Length == 0 && localName[0] == "xmlns")
			{
				localName[0] = "";
				return true;
			}
			return false;
		}

		private bool IsXmlPrefix(string prefix, string localName)
		{
			return prefix == "xml";
		}

		/// <summary>
		/// Opens the output lazily on the first node, with a file name taking precedence over an
		/// underlying stream. A file is always closed afterwards. A stream is closed only if the
		/// state's IsPresent flag was set, which is the flag the CloseStream setting controls.
		/// </summary>
		private void BeginNode(int node)
		{
			if (this.output == null)
			{
				if (this.state.Label.Length > 0)
				{
					try
					{
						this.output = new ArchiveFileStream(this.state.Label);
						this.closeOutput = true;
						this.state.IsCritical = false;
					}
					catch (IOException)
					{
						throw new SslChainException(306, "Cannot open file \"" + this.state.Label + "\".");
					}
				}
				else if (this.underlyingStream != null)
				{
					this.output = this.underlyingStream;
					this.closeOutput = this.state.IsPresent;
					this.state.IsCritical = false;
				}
			}
			PrefixedName current = base.Dispatcher.IsEmpty() ? null : (PrefixedName)base.Dispatcher.Peek();
			// A previous node of 1 or 3 means the start tag is still open. For example, start "a"
			// then end gives "<a />", while start "a", text "x", end gives "<a>x</a>".
			switch (node)
			{
			case 1:
				if (this.lastNode == 1 || this.lastNode == 3)
				{
					this.CloseStartTag(false);
				}
				this.WriteIndent();
				// state.Length tracks nesting depth, and WriteIndent repeats the indent string
				// that many times.
				this.state.Length++;
				break;
			case 2:
				if (base.Dispatcher.IsEmpty())
				{
					throw new SslChainException(InvalidStateErrorCode, "No elements are currently open.");
				}
				if (this.lastNode == 1 || this.lastNode == 3)
				{
					this.CloseStartTag(true);
					this.state.Length--;
				}
				else
				{
					this.state.Length--;
					this.WriteIndent();
					this.WriteText("</" + current.GetQualifiedName() + ">");
				}
				break;
			case 3:
				if (this.lastNode != 1 && this.lastNode != 3)
				{
					throw new SslChainException(InvalidStateErrorCode, "Attributes cannot be written at this time.");
				}
				break;
			case 4:
				if (base.Dispatcher.IsEmpty())
				{
					throw new SslChainException(InvalidStateErrorCode, "Can't write content text here.");
				}
				if (this.lastNode == 1 || this.lastNode == 3)
				{
					this.CloseStartTag(false);
				}
				// Marking the element as having content stops WriteIndent from inserting line
				// breaks inside mixed content.
				current.IsDefault = true;
				break;
			case 5:
				if (this.lastNode == 1 || this.lastNode == 3)
				{
					this.CloseStartTag(false);
				}
				this.WriteIndent();
				break;
			case 6:
				if (this.lastNode == 1 || this.lastNode == 3)
				{
					this.CloseStartTag(false);
				}
				current.IsDefault = true;
				break;
			case 7:
				// A declaration is allowed only before any node or directly after an end element.
				if (this.lastNode != 0 && this.lastNode != 2)
				{
					throw new SslChainException(InvalidStateErrorCode, "Cannot write an XML declaration at this time.");
				}
				break;
			case 8:
				if (this.lastNode == 1 || this.lastNode == 3)
				{
					this.CloseStartTag(false);
				}
				if (current != null)
				{
					current.IsDefault = true;
				}
				break;
			}
			this.lastNode = node;
		}

		/// <summary>
		/// Writes each attribute entry that is not yet enabled, with ":name" when its name is
		/// non-empty, followed by the quoted value. Each entry is then enabled, so it is written
		/// only once.
		/// </summary>
		private void CloseStartTag(bool selfClosing)
		{
			PrefixedName element = (PrefixedName)base.Dispatcher.Peek();
			for (int i = 0; i < element.Attributes.g(); i++)
			{
				XmlAttribute attribute = (XmlAttribute)element.Attributes.W(i);
				if (!attribute.GetEnabled())
				{
					attribute.SetEnabled(true);
					this.WriteText(" o");
					if (attribute.GetRuntimeName().Length > 0)
					{
						this.WriteText(":" + attribute.GetRuntimeName());
					}
					this.WriteText("=");
					this.WriteQuoted(attribute.GetValue());
				}
			}
			if (selfClosing)
			{
				this.WriteText(" />");
				return;
			}
			this.WriteText(">");
		}

		/// <summary>
		/// Walks the stack from index 0. The first element that has an entry for the prefix decides
		/// the result: that entry if its value matches, otherwise null. When remapping is
		/// disallowed and that element is at index 0, a mismatch throws error 401 instead. Null
		/// means no element declares the prefix.
		/// </summary>
		private XmlAttribute FindNamespace(string prefix, string namespaceUri, bool allowRemap)
		{
			for (int i = 0; i < base.Dispatcher.GetCount(); i++)
			{
				PrefixedName element = (PrefixedName)base.Dispatcher.PeekAt(i);
				object found = element.FindAttribute(prefix);
				XmlAttribute attribute = found as XmlAttribute;
				if (attribute != null)
				{
					if (attribute.MatchesValue(namespaceUri))
					{
						return attribute;
					}
					if (i == 0 && !allowRemap)
					{
						string[] value = new string[]
						{
							"The prefix \"",
							prefix,
							"\" cannot be mapped to namespace \"",
							namespaceUri,
							"\" because it has already been mapped to \"",
							attribute.GetValue(),
							"\"."
						};
						throw new SslChainException(InvalidStateErrorCode, string.Concat(value));
					}
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// IsCritical is set only after bytes have been written, so the very first node gets no
		/// leading line break.
		/// </summary>
		private void WriteIndent()
		{
			if (!this.state.IsCritical)
			{
				return;
			}
			if (!base.Dispatcher.IsEmpty())
			{
				PrefixedName element = (PrefixedName)base.Dispatcher.Peek();
				if (element.IsDefault)
				{
					return;
				}
			}
			if (this.newLineChars.Length > 0)
			{
				this.WriteText(this.newLineChars);
			}
			if (this.indentChars.Length > 0)
			{
				for (int i = 0; i < this.state.Length; i++)
				{
					this.WriteText(this.indentChars);
				}
			}
		}

		private void WriteQuoted(string value)
		{
			this.WriteText(this.quoteChar + this.Escape(value) + this.quoteChar);
		}

		private void WriteText(string text)
		{
			this.Write(text, false);
		}

		private void Write(string text, bool escape)
		{
			if (text != null && text.Length > 0)
			{
				this.WriteBytes(EncodingProvider.A(escape ? this.Escape(text) : text));
			}
		}

		/// <summary>
		/// Bytes go to the open output if there is one and are otherwise appended to the in-memory
		/// buffer.
		/// </summary>
		private void WriteBytes(byte[] data)
		{
			this.state.IsCritical = true;
			if (this.output != null)
			{
				try
				{
					this.output.e(data, 0, data.Length);
					return;
				}
				catch (IOException ex)
				{
					throw new SslChainException(ex);
				}
			}
			this.buffer.AppendAll(data);
		}

		/// <summary>
		/// The output is closed only when it is owned, but the references are always dropped.
		/// Resetting IsCritical means the next document starts without a leading line break.
		/// </summary>
		private void CloseOutput()
		{
			if (this.closeOutput && this.output != null)
			{
				try
				{
					this.output.b();
				}
				catch (IOException)
				{
				}
			}
			this.output = null;
			this.underlyingStream = null;
			this.state.IsCritical = false;
		}

		/// <summary>
		/// "&amp;" must be replaced first so the entities added afterwards are not escaped a second
		/// time. For example, "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c".
		/// </summary>
		private string Escape(string text)
		{
			text = text.Replace("&", "&amp;");
			text = text.Replace("<", "&lt;");
			text = text.Replace(">", "&gt;");
			text = text.Replace("\"", "&quot;");
			text = text.Replace("'", "&apos;");
			return text;
		}

		/// <summary>
		/// Status messages are dropped when no ILogSink was supplied.
		/// </summary>
		public override void OnStatus(int code, string message)
		{
			if (this.state.Store != null)
			{
				this.state.Store.t(code, message);
			}
		}

		public const int ArgumentErrorCode = 400;

		public const int InvalidStateErrorCode = 401;

		public const int InvalidNameErrorCode = 402;

		/// <summary>
		/// These node kinds are passed to BeginNode and kept in lastNode to decide which call may
		/// come next.
		/// </summary>
		private const int NodeNone = 0;

		private const int NodeStartElement = 1;

		private const int NodeEndElement = 2;

		private const int NodeAttribute = 3;

		private const int NodeText = 4;

		private const int NodeComment = 5;

		private const int NodeCData = 6;

		private const int NodeDeclaration = 7;

		private const int NodeRaw = 8;

		private string indentChars;

		private string newLineChars;

		private AesStreamBase underlyingStream;

		private AesStreamBase output;

		/// <summary>
		/// Decides whether CloseOutput closes the current output or only detaches from it.
		/// </summary>
		private bool closeOutput;

		private ByteBuffer buffer;

		/// <summary>
		/// Holds the kind of node most recently begun, with 0 meaning nothing has been written
		/// since the last reset.
		/// </summary>
		private int lastNode;

		private char quoteChar;

		private SystemHelpers.HeaderState state;
	}
}
