using System;
using System.IO;


namespace FenreNix
{
	/// <summary>
	/// An object that can be used to construct XML documents from scratch.
	/// </summary>
	sealed class XmlTextWriter : ExpectSession
	{
		public const int ErrorBadArgument = 400;
		public const int ErrorBadState = 401;
		public const int ErrorInvalidName = 402;

		//--- Private state:

		/// <summary>
		/// What this writer did last.
		/// </summary>
		private const int StateInit = 0;
		private const int StateStartElement = 1;
		private const int StateEndElement = 2;
		private const int StateAttribute = 3;
		private const int StateContent = 4;
		private const int StateComment = 5;
		private const int StateCData = 6;
		private const int StateXmlDecl = 7;
		private const int StateRaw = 8;
		
		/// <summary>
		/// Output file name.
		/// </summary>
		private string fileName;
		
		/// <summary>
		/// Line indent increment (default a tab).
		/// </summary>
		private string indentText;
		
		/// <summary>
		/// New line string.
		/// </summary>
		private string newLineText;
		
		private ByteSink outputStream;
		private ByteSink currentStream;
		
		/// <summary>
		/// Whether to close the output stream when writing is complete.
		/// </summary>
		private bool closeOutput;
		
		/// <summary>
		/// Whether or not to close the stream in use.
		/// </summary>
		private bool closeCurrent;

		/// <summary>
		/// State that we are in.
		/// </summary>
		private int state;
		
		/// <summary>
		/// Element nesting depth, which is used for line indents.
		/// </summary>
		private int depth;

		/// <summary>
		/// Whether something has been written out since the stream was opened.
		/// </summary>
		private bool lineOpen;
		private AspNetWorkerRequest.NodeContainer scopes;

		//--- Constructors:
		
		/// <summary>
		/// Construct a new <code>XmlTextWriter</code>.
		/// </summary>
		/// <param name="listener">A listener for events from this
		/// <code>XmlTextWriter</code>.</param>
		/// <param name="owner">A listener for errors, activity, etc.</param> 
		public XmlTextWriter(object listener, object owner)
            : base(owner)
		{
            scopes = new AspNetWorkerRequest.NodeContainer();
			fileName = "";
			indentText = "\t";
			newLineText = Environment.NewLine;
			outputStream = null;
			currentStream = null;
			closeOutput = true;
			closeCurrent = true;
			logWriter = new ByteBuffer();
            if (listener is ILogWriter) transport = (ILogWriter)listener;
            scopes.stack = new ObjectStack();
			state = StateInit;
			depth = 0;
			terminatorChar = '"';
			lineOpen = false;
			SetText("utf-8");
		}

		//--- Beans

        public void SetOutput(object listener)
        {
            if (listener is ILogWriter) transport = (ILogWriter)listener;
        }
		
		/// <summary>
		/// Get the filename for the output file.
		/// </summary>
		/// <returns>The filename for the output file.</returns>
		public string IsMono()
		{
			return fileName;
		}

		/// <summary>
		/// Set the filename for the output file.
		/// </summary>
		/// <param name="path">The filename for the output file.</param>
		public void SetFilePath(string path)
		{
			fileName = (path != null) ? path : "";
			if(fileName.Length > 0)
			{
				outputStream = null;
			}
		}

		/// <summary>
		/// Get the line indent increment.
		/// </summary>
		/// <returns>The line indent increment.</returns>
		public string GetSyncRoot()
		{
			return indentText;
		}

		/// <summary>
		/// Set the line indent increment.
		/// </summary>
		/// <param name="indent">The line indent increment.</param>
		public void SetIndentChars(string indent)
		{
            indentText = (indent != null) ? indent : "";
		}

		/// <summary>
		/// Get the newline string.
		/// </summary>
		/// <returns>The newline string.</returns>
		public string GetCount()
		{
			return newLineText;
		}

		/// <summary>
		/// Set the newline string.
		/// </summary>
		/// <param name="newLine">The newline string.</param>
		public void SetNewLineChars(string newLine)
		{
			newLineText = (newLine != null) ? newLine : "";
		}
		
		/// <summary>
		/// Check if the output stream will be closed when writing is complete
		/// (default is <code>true</code>).
		/// </summary>
		public bool GetCloseOutput()
		{
			bool result = closeOutput;
			return result;
		}

		/// <summary>
		/// Set whether the output stream should be closed when writing is
		/// complete (default is <code>true</code>).
		/// </summary>
		public void SetCloseOutput(bool shouldClose)
		{
			closeOutput = shouldClose;
		}

		/// <summary>
		/// Get the character to use for surrounding attribute values
		/// (default is <code>"</code>).
		/// </summary>
		public char GetText()
		{
			char result = terminatorChar;
			return result;
		}

		/// <summary>
		/// Set the character to use for surrounding attribute values
		/// (default is <code>"</code>).
		/// </summary>
		public void SetQuoteChar(char c)
		{
			terminatorChar = c;
		}
		
		/// <summary>
		/// Get the byte array encoding of the in-memory representation.
		/// </summary>
		/// <returns>The current in-memory output.</returns>
		public byte[] GetBytes()
		{
			return logWriter.ToArray();
		}

		/// <summary>
		/// Get the number of open elements.
		/// </summary>
		public int ThrowPending()
		{
			int result = scopes.stack.Count();
			return result;
		}

		//--- Properties and virtual methods of the base class.

		protected internal override string GetConfigValue(ConfigEntry entry)
		{
			if (entry.Matches("CloseStream"))
			{
				if (entry.GetFlag())
				{
					return "" + GetCloseOutput();
				}
				SetCloseOutput(entry.ParseBool());
			}
			else if (entry.Matches("QuoteChar"))
			{
				if (entry.GetFlag())
				{
					return "" + GetText();
				}
				SetQuoteChar(entry.GetValueChars()[0]);
			}
			else
			{
				return base.GetConfigValue(entry);
			}

			return "";
		}

		//--- Noncontrol public high-level methods:
		
		/// <summary>
		/// Close the output and reset the internal state.
		/// </summary>
		public void Reset()
		{
			try
			{
				this.CloseStream();
			}
			catch (CodecException)
			{
			}

			logWriter.Reset();

			scopes.stack.Clear();
			state = StateInit;
			depth = 0;
			lineOpen = false;
		}

		/// <summary>
		/// Close all open elements, close the output and reset the internal state.
		/// </summary>
		public void RaiseInterrupted()
		{
			CodecException error = null;

			try
			{
				while (scopes.stack.Count() > 0)
				{
					WriteEndElement();
				}
			}
			catch (CodecException ex)
			{
				error = ex;
			}
			this.CloseStream();

			scopes.stack.Clear();
			state = StateInit;
			depth = 0;

			if (error != null)
			{
				throw error;
			}
		}

		/// <summary>
		/// Set where to write the output to.
		/// </summary>
		/// <param name="stream">A stream to which to write output.</param>
		public void SetStream(ByteSink stream)
		{
			outputStream = stream;

			if (outputStream != null)
			{
				fileName = "";
			}
		}

		public void Flush()
		{
			if (outputStream != null)
			{
				try
				{
					outputStream.Flush();
				}
				catch (System.IO.IOException ex)
				{
					throw new CodecException(ex);
				}
			}
		}

		/// <summary>
		/// Write an opening element tag out.
		/// </summary>
		/// <param name="name">The name of the element to write.</param>
		/// <param name="namespaceUri">The namespace of the element to write.</param>
		public void WriteStartElement(string name, string namespaceUri)
		{
			string[] localName = new string[1];
			string[] prefix = new string[1];
			SplitName(name, prefix, localName);

			ChangeState(StateStartElement);
			CookieJar scope = new CookieJar(prefix[0], localName[0], namespaceUri);

			if (scopes.stack.IsEmpty())
			{
				scope.Add("", "").SetFlag(true);
			}

			scopes.stack.Push(scope);

			if (FindNamespace(prefix[0], namespaceUri, true) == null)
			{
				scope.Add(prefix[0], namespaceUri);
			}

			WriteText("<" + name);
		}

		public void WriteEndElement()
		{
			ChangeState(StateEndElement);
			scopes.stack.Pop();
		}

		public void WriteElementString(string name, string namespaceUri, string value)
		{
			WriteStartElement(name, namespaceUri);
			WriteString(value);
			WriteEndElement();
		}

		public void WriteAttributeString(string name, string namespaceUri, string value)
		{
			string[] localName = new string[1];
			string[] prefix = new string[1];
			SplitName(name, prefix, localName);

			ChangeState(StateAttribute);

			if (IsXmlPrefix(prefix[0], localName[0]))
			{
				WriteText(" " + name + "=");
				WriteQuoted(value);
			}
			else if (IsNamespaceDeclaration(prefix, localName))
			{
				if (FindNamespace(localName[0], value, true) == null)
				{
					((CookieJar)scopes.stack.Peek()).Add(localName[0], value);
				}
			}
			else
			{
				WriteText(" " + name + "=");
				WriteQuoted(value);

				if (!(IsEmpty(prefix[0]) && IsEmpty(namespaceUri)))
				{
					if (IsEmpty(prefix[0]))
					{
						prefix[0] = ((CookieJar)scopes.stack.Peek()).Prefix;
					}

					if (FindNamespace(prefix[0], namespaceUri, false) == null)
					{
						((CookieJar)scopes.stack.Peek()).Add(prefix[0], namespaceUri);
					}
				}
			}
		}

		/// <summary>
		/// Write escaped character content to the output.
		/// </summary>
		/// <param name="data">The content to write.</param>
		public void WriteString(string data)
		{
			if (data != null && data.Length > 0)
			{
				ChangeState(StateContent);
				Write(data, true);
			}
		}

		/// <summary>
		/// Write literal character content to the output.
		/// </summary>
		/// <param name="data">The literal content to write.</param>
		public void WriteRaw(string data)
		{
			if (data != null && data.Length > 0)
			{
				ChangeState(StateRaw);
				Write(data, false);
			}
		}

		/// <summary>
		/// Write a comment.
		/// </summary>
		/// <param name="data">The comment's data.</param>
		public void AsComparable(string data)
		{
			if (data != null && data.Length > 0)
			{
				ChangeState(StateComment);
				WriteText("<!-- ");
				Write(data, true);
				WriteText(" -->");
			}
		}

		/// <summary>
		/// Write a CDATA section.
		/// </summary>
		/// <param name="data">The section to be written.</param>
		public void WriteCData(string data)
		{
			if (data != null && data.Length > 0)
			{
				ChangeState(StateCData);
				Write("<![CDATA[" + data + "]]>", false);
			}
		}

		/// <summary>
		/// Output an XML declaration with information about the document version,
		/// encoding, and standalone.
		/// </summary>
		/// <param name="version">A string specifying the version of the document to
		/// be included in the declaration.</param>
		/// <param name="encoding">If <code>true</code>, encoding information will be
		/// included in the declaration.</param>
		/// <param name="standalone">If <code>true</code>, standalone="yes" is
		/// included in the declaration.</param>
		public void WriteStartDocument(string version, bool encoding, bool standalone)
		{
			ChangeState(StateXmlDecl);

			WriteText("<?xml version=");
			WriteQuoted(version);

			if (encoding)
			{
                WriteText(" encoding=");
                WriteQuoted(TextEncoder.P());
			}

			if (standalone)
			{
				WriteText(" standalone=");
				WriteQuoted("yes");
			}

			WriteText("?>");
		}

		//--- Helper methods
		
		/// <summary>
		/// Check if the input is <code>null</code> or has no length.
		/// </summary>
		private bool IsEmpty(string s)
		{
			bool result = (s == null) || (s.Length == 0);
			return result;
		}

		/// <summary>
		/// Split a name into prefix and local-part-of-name parts.
		/// </summary>
		private void SplitName(string name, string[] prefix, string[] localName)
		{
			prefix[0] = "";
			localName[0] = name;
			bool valid = false;

			int i;
			i = name.IndexOf(':');
			if (i > 0)
			{
				prefix[0] = TextConverter.Substring(name, 0, i);
				localName[0] = TextConverter.TailOf(name, i + 1);
				valid = IsValidName(prefix[0]);
				valid = valid && IsValidName(localName[0]);
			}
			else if (i < 0)
			{
				valid = IsValidName(localName[0]);
			}

			if (!valid)
			{
				throw new CodecException(402, "Invalid XML name: \"" + name + "\".");
			}
		}
		
		private bool IsValidName(string s)
		{
			if (s.Length == 0)
			{
				return false;
			}
			if (!IsNameStartChar(s[0]))
			{
				return false;
			}
			for (int i = 1; i < s.Length; i++)
			{
				char c = s[i];
				if (IsNameStartChar(c))
				{
					continue;
				}
				else if (c == '-' || c == '.')
				{
					continue;
				}
				else if (c >= '0' && c <= '9')
				{
					continue;
				}
				else if (c == (char)183)
				{
					continue;
				}
				else if (ProductValue.IsLetterCase(c, 625, 'Ȉ'))
				{
					continue;
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		private bool IsNameStartChar(char c)
		{
			if (c >= 'A' && c <= 'Z')
			{
				return true;
			}
			else if (c >= 'a' && c <= 'z')
			{
				return true;
			}
			else if (c == '_')
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool IsNamespaceDeclaration(string[] prefix, string[] localName)
		{
			bool result;
			if (StringMatcher.StringEquals<string, string>(prefix[0], "xmlns", '\u000E', '\u001A'))
			{
				result = true;
			}
			else if (prefix[0].Length == 0 && StringMatcher.StringEquals<string, string>(localName[0], "xmlns", 'θ', 'ά'))
			{
				localName[0] = "";
				result = true;
			}
			else
			{
				result = false;
			}

			return result;
		}

		private bool IsXmlPrefix(string prefix, string localName)
		{
			bool result;
			result = StringMatcher.StringEquals<string, string>(prefix, "xml", 'Ư', 'ƻ');
			return result;
		}

		private void ChangeState(int newState)
		{
			if (currentStream == null)
			{
				if (fileName.Length > 0)
				{
					try
					{
						currentStream = new ByteWriter(fileName);
						closeCurrent = true;
						lineOpen = false;
					}
					catch (IOException)
					{
						string message = "Cannot open file \"" + fileName + "\".";
						throw new CodecException(306, message);
					}
				}
				else if (outputStream != null)
				{
					currentStream = outputStream;
					closeCurrent = closeOutput;
					lineOpen = false;
				}
			}

			CookieJar current = scopes.stack.IsEmpty() ? null : (CookieJar)scopes.stack.Peek();

			switch (newState)
			{
				case StateStartElement:
					if (state == StateStartElement || state == StateAttribute)
					{
						CloseStartTag(false);
					}
					WriteLineIndent();
					depth++;
					break;
				case StateEndElement:
					if (scopes.stack.IsEmpty())
					{
						throw new CodecException(401, "No elements are currently open.");
					}
					if (state == StateStartElement || state == StateAttribute)
					{
						CloseStartTag(true);
						depth--;
					}
					else
					{
						depth--;
						WriteLineIndent();
						WriteText("</" + current.ResolveName() + ">");
					}
					break;
				case StateContent:
					if (scopes.stack.IsEmpty())
					{
						throw new CodecException(401, "Can't write content text here.");
					}
					if (state == StateStartElement || state == StateAttribute)
					{
						CloseStartTag(false);
					}
					current.IsRequired = true;
					break;
				case StateAttribute:
					if (state != StateStartElement && state != StateAttribute)
					{
						throw new CodecException(401, "Attributes cannot be written at this time.");
					}
					break;
				case StateComment:
					if (state == StateStartElement || state == StateAttribute)
					{
						CloseStartTag(false);
					}
					WriteLineIndent();
					break;
				case StateCData:
					if (state == StateStartElement || state == StateAttribute)
					{
						CloseStartTag(false);
					}
					current.IsRequired = true;
					break;
				case StateRaw:
					if (state == StateStartElement || state == StateAttribute)
					{
						CloseStartTag(false);
					}
					if (current != null)
					{
						current.IsRequired = true;
					}
					break;
				case StateXmlDecl:
					if (state != StateInit && state != StateEndElement)
					{
						throw new CodecException(401, "Cannot write an XML declaration at this time.");
					}
					break;
			}

			state = newState;
		}

		private void CloseStartTag(bool empty)
		{
			CookieJar scope = (CookieJar)scopes.stack.Peek();
			for (int i = 0; i < scope.Items.CountItems(); i++)
			{
				XmlAttribute declaration = (XmlAttribute)scope.Items.ItemAt(i);
				if (!declaration.IsFlagged())
				{
					declaration.SetFlag(true);
					WriteText(" ");
					if(declaration.GetFrameworkName().Length > 0)
					{
						WriteText(":" + declaration.GetFrameworkName());
					}
					WriteText("=");
					WriteQuoted(declaration.GetValue());
				}
			}

			WriteText((empty ? " />" : ">"));
		}

		private XmlAttribute FindNamespace(string prefix, string namespaceUri, bool strict)
		{
			for (int i = 0, len = scopes.stack.Count(); i < len; i++)
			{
				CookieJar scope = (CookieJar)scopes.stack.PeekAt(i);
				XmlAttribute found = scope.FindByName(prefix) as XmlAttribute;
				if (found != null)
				{
					if (found.MatchesValue(namespaceUri))
					{
						return found;
					}

					if (i == 0 && !strict)
					{
						string message = "The prefix \"" + prefix + "\" cannot be mapped to namespace \"" + namespaceUri + "\" because it has already been mapped to \"" + found.GetValue() + "\".";
						throw new CodecException(401, message);
					}

					return null;
				}
			}

			return null;
		}

		/// <summary>
		/// Start a new line and indent it to the current depth, unless the
		/// current element holds content.
		/// </summary>
		private void WriteLineIndent()
		{
			if (!lineOpen)
			{
				return;
			}
			if (!scopes.stack.IsEmpty())
			{
				CookieJar scope = (CookieJar)scopes.stack.Peek();
				if (scope.IsRequired)
				{
					return;
				}
			}

			if (newLineText.Length > 0)
			{
				WriteText(newLineText);
			}
			if (indentText.Length > 0)
			{
				for (int i = 0; i < depth; i++)
				{
					WriteText(indentText);
				}
			}
		}

		/// <summary>
		/// Write an attribute value out (delimited with the current delimiter).
		/// </summary>
		private void WriteQuoted(string value)
		{
			WriteText(terminatorChar + Escape(value) + terminatorChar);
		}

		/// <summary>
		/// Writes a string out unescaped.
		/// </summary>
		/// <param name="text">String to write out.</param>
		private void WriteText(string text)
		{
			Write(text, false);
		}

		/// <summary>
		/// Writes a string out to the current output.
		/// </summary>
		/// <param name="text">String to write out.</param>
		/// <param name="escape">Whether to escape the string first.</param>
		private void Write(string text, bool escape)
		{
			if (text != null && text.Length > 0)
			{
				string output = escape ? Escape(text) : text;
				WriteBytes(TextEncoder.r(output));
			}
		}

		private void WriteBytes(byte[] data)
		{
			lineOpen = true;
			if (currentStream != null)
			{
				try
				{
					currentStream.Write(data, 0, data.Length);
				}
				catch (System.IO.IOException ex)
				{
					throw new CodecException(ex);
				}
			}
			else
			{
				logWriter.AppendBytes(data);
			}
		}

		private void CloseStream()
		{
			if (closeCurrent && currentStream != null)
			{
				try
				{
					currentStream.Close();
				}
				catch (System.IO.IOException)
				{
				}
			}
			this.currentStream = null;
			this.outputStream = null;
			lineOpen = false;
		}

		private string Escape(string text)
		{
			text = text.Replace("&", "&amp;");
			text = text.Replace("<", "&lt;");
			text = text.Replace(">", "&gt;");
			text = text.Replace("\"", "&quot;");
			text = text.Replace("'", "&apos;");

			return text;
		}

		public override void OnError(int code, string s)
		{
			if (transport != null)
			{
				transport.WriteLine(code, s);
			}
		}

		internal static void SignAndEncodeCertificate(nint provider, int keySpec, byte[] structType, nsoftware.Sys.Internal.Public.CERT_REQUEST_INFO requestInfo, byte[] encoded, ref int encodedLength, char key1, short key2)
		{
			nsoftware.Sys.Internal.Public.CertMgrLib.CryptSignAndEncodeCertificate(provider, keySpec, structType, requestInfo, encoded, ref encodedLength);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct BlockState
		{
			internal uint[] words;
			internal int count;
		}
	}
}
