/*
 * Parses a character document into a tree of XmlNode objects, then answers slash-separated path
 * queries against it. ParseString runs Parse, which repeatedly calls ReadWord to gather text up to
 * the next delimiter and then acts on that delimiter according to state.Mode. StartTag, EndTag,
 * SetText and AddAttribute build the tree through a node stack whose top is the open element. A
 * five-character ring window lets Parse recognise sequences such as '</', '<!--' and '?>'.
 */
using System;
using System.Text;
using nsoftware.Sys.Internal.Public;
using MelmeTro;

namespace AS2Connector34y
{
#	region SimpleXML.cs

/*
 * Truly simple XML parser. 
 */

public class XmlParser2
{
	// Index of next character to be processed.
	private int position;

	// Number of characters stored in the window so far.
	private int count;

	// Accumulates current token value.
	private String text = "";

	// Number of characters to parse.
	private int length;

	// Node selected by the last call to SelectValues.
	private XmlNode currentNode;

	/// <summary>
	/// Appends to text everything from position up to the next delimiter and leaves position on
	/// that delimiter for Parse. For example, with "ab&gt;" and position 0 it adds "ab" and stops
	/// at index 2. If input runs out first, it moves position and count back by one, so Parse reads
	/// the last character and its own increments end the loop.
	/// </summary>
	private void ReadWord(char[] chars)
	{
		int index = position;
		while (index < length)
		{
			// count % 5 makes Window a ring buffer: count keeps rising and overwrites the oldest
			// of five characters, and (count + 4) % 5 in Parse reads the character stored just
			// before.
			state.Window[count % 5] = chars[index];

			switch (state.Window[count % 5])
			{
			case '<':
			case '>':
			case '/':
			case '=':
			case '\t':
			case '\n':
			case '\r':
			case '"':
			case ' ':
			case '?':
			case '-':
				// Treat the text before this character as text.
				text += new string(chars, position, (index - position));
				position = index;
				return;
			default:
				// Move on.
				index++;
				count++;
				continue;
			}
		}
		// Treat the text before this character as text.
		text += new string(chars, position, (index - position));
		position = index - 1;
		count--;
	}

	/*
	 * Returns true if character is whitespace.
	 */
	private bool IsWhitespace(char value)
	{
		if (value == ' ' || value == '\t' || value == '\n' || value == '\r')
			return true;
		else
			return false;
	}

	/*
	 * Returns true if string is all spaces.
	 */
	private bool IsAllWhitespace(string value)
	{
		for (int i = 0; i < value.Length; i++)
		{
			if (!IsWhitespace(value[i]))
				return false;
		}

		return true;
	}

	/*
	 * Handles start tags.
	 */
	private void StartTag(string name) 
	{		
		XmlNode tag = new XmlNode();
		tag.Name = name;
		
		// An empty stack means a top-level tag: the first becomes Root, and any later one raises
		// code 6, which ParseString returns.
		if (state.Nodes.GetCount() == 0)
		{
			if (state.Root == null)
			{
				state.Root = tag;
				tag.Parent = null;
			}
			else
			{
				throw new XmlParseException(6,
					"The document cannot have more than one root tag");
			}
		}
		else
		{
			XmlNode parent = ((XmlNode)state.Nodes.Peek());
			tag.Parent = parent;
			
			if (parent.Children == null)
			{
				parent.Children = new ObjectHashtable();
			}
			
			string k = name;
			// Repeated names get a suffix counting from 1, so a third item under one parent is
			// keyed item[2] after item and item[1]; SelectValues looks children up by these exact
			// keys.
			for (int i=1; parent.Children.ContainsKey(k); i++)
				k = name + "[" + i + "]";
			parent.Value = null; // no more saving the value once I have other elements for this key.
			parent.Children.SetValue(k, tag);
		}
		state.Nodes.Push(tag);
	}

	/*
	 * Handles text.
	 */
	private void SetText(string value)
	{
		try
		{
			XmlNode n = ((XmlNode)state.Nodes.Peek());
			n.Value = value;
		}
		catch (System.Exception)
		{
			throw new XmlParseException(7, "The format of the document is not correct");
		}
	}

	/*
	 * Handles attributes.
	 */
	private void AddAttribute(string name, string value)
	{
		try
		{
			XmlNode n = ((XmlNode)state.Nodes.Peek());
			if (n.Attributes == null)
			{
				n.Attributes = new ObjectHashtable();
			}
			n.Attributes.SetValue(name, value);
		}
		catch (System.Exception)
		{
			throw new XmlParseException(7, "The format of the document is invalid");
		}
	}

	/*
	 * Handles self closing tags.
	 */
	private void SelfClose()
	{
		EndTag(null);
	}

	/*
	 * Handles end tags.
	 */
	private void EndTag(string name)
	{
		try
		{
			XmlNode n = ((XmlNode)state.Nodes.Pop());
			if (!(FileHelper.IsEmpty(name)) && !n.Name.Equals(name))
			{
				throw new XmlParseException(9,
					"Nested tags not allowed in XML.");
			}
		}
		catch (System.Exception)
		{
			throw new XmlParseException(8, "The format of the document is invalid");
		}
	}

	/*
	 * Parses a character array for tags and text.
	 */
	private void Parse(char[] chars)
	{
		// Traverses the string.
		do
		{
			this.ReadWord(chars);
			char c = state.Window[count % 5];

			switch (c)
			{
                case '\t':
                case '\n':
                case '\r':
                case ' ':
					// Close NAME state.
					if (state.Mode == StateTagName)
					{
						if ("".Equals(text))
						{
							throw new XmlParseException(1, "Identifier name cannot start with space.");
						}
						StartTag(text);
						state.Mode = StateAttributes;
						text = "";
					}
					// text state, keep reading
					else if (state.Mode == StateText || state.Mode == StateAttributeValue)
					{
						this.text += c;
					}
					break;
                case '"':
					// Quotes switch between attribute names and one value. For id="7", '=' saves
					// id as the name, the opening quote clears text, 7 is read, and the closing
					// quote stores id=7 and returns to attribute mode.
					if (state.Mode == StateAttributes)
					{
						state.Mode = StateAttributeValue;
						this.text = "";
					}
					else if (state.Mode == StateAttributeValue)
					{
						AddAttribute(state.AttributeName, text);
						state.AttributeName = "";
						this.text = "";
						state.Mode = StateAttributes;
					}
					else if (state.Mode == StateText)
					{
						this.text += c;
					}
					break;
                case '<' :
					// Text outside of an element must be whitespace.
					if (state.Mode != StateText && state.Mode != StateNone)
					{
						// For example, '<a x<' leaves x in text while in attribute mode and raises
						// code 2; whitespace alone, or empty text, passes.
						if (!(IsAllWhitespace(text)))
						{
							throw new XmlParseException(2, "You cannot start a tag here.");
						}
					}
					if (state.Mode == StateText)
					{
						SetText(text);
					}
					text = "";
					this.state.Mode = StateTagName;
					break;
				case '/':
					// The slot at (count + 4) % 5 holds the previous character, so only '</'
					// starts an end tag; a slash elsewhere is kept as text.
					if (state.Window[(count + 4) % 5] == '<')
					{
						this.state.Mode = StateEndTag;
						text = "";
					}
					else
					{
						this.text += c;
					}
					break;
				case '?':
					if (state.Window[(count + 4) % 5] == '<')
					{
						state.Mode = StateDeclaration;
						text = "";
					}
					else
					{
						this.text += c;
					}
					break;
				case '-':
					if (state.Window[(count + 4) % 5] == '-' && state.Window[(count + 3) % 5] == '!' && state.Window[(count + 2) % 5] == '<')
					{
						state.Mode = StateComment;
						text = "";
					}
					else
					{
						this.text += c;
					}
					break;
				case '>':
					if (state.Mode == StateTagName)
					{
						// Self-closing tag.
						if (state.Window[(count + 4) % 5] == '/')
						{
							StartTag(text);
							EndTag(text);
							state.Mode = StateNone;
						}
						else
						{
							StartTag(text);
							state.Mode = StateText;
						}
						text = "";
					}
					// Close a tag.
					else if (state.Mode == StateEndTag)
					{
						EndTag(text);
						text = "";
						state.Mode = StateNone;
					}
					// End of declaration.
					else if (state.Mode == StateDeclaration)
					{
						// A declaration must end in '?>': '<?xml version="1.0"?>' passes, while
						// '<?xml>' raises code 3.
						if (state.Window[(count + 4) % 5] != '?')
						{
							throw new XmlParseException(3, "Incomplete declaration");
						}
						text = "";
						state.Mode = StateNone;
					}
					// End of comment.
					else if (state.Mode == StateComment)
					{
						// Every '>' inside a comment must follow '--', so '<!-- a > b -->' raises
						// code 4 at its first '>'.
						if (!(state.Window[(count + 4) % 5] == '-' && state.Window[(count + 3) % 5] == '-'))
						{
							throw new XmlParseException(4, "Incomplete comment");
						}
						text = "";
						state.Mode = StateNone;
					}
					// Attributes are done.
					else if (state.Mode == StateAttributes)
					{
						if (state.Window[(count + 4) % 5] == '/')
						{
							SelfClose();
							state.Mode = StateNone;
						}
						else
						{
							state.Mode = StateText;
						}
						text = "";
					}
					break;
				case '=':
					// move from attrib name to quote/attrib value,
					if (state.Mode == StateAttributes)
					{
						state.AttributeName = text;
						text = "";
					}
					// text state, keep reading
					else if (state.Mode == StateText || state.Mode == StateAttributeValue)
					{
						this.text += c;
					}
					break;
				default:
					break;
			}

			this.position++;
			this.count++;
		} while (this.position < this.length);
	}

	/*====================PUBLIC METHODS===================*/

	// Current state of the parser.
	private DateTimeEncoder.ValueState state = new DateTimeEncoder.ValueState();
	
	public XmlParser2()
	{
		state.Mode = StateNone;
		text = "";	
		state.RawValue = null;
		length = count = position = 0;
		state.Window = new char[5];
		state.Root = null;
		state.Nodes = new ObjectStack();
	}

	/// <summary>
	/// Reads the whole resource through FileHelper.ReadUrl, decodes it with the encoding
	/// EdiEncodedPart.GetEncoding returns, and parses it. It yields DefaultErrorCode on success or
	/// the code of the XmlParseException that stopped the parse.
	/// </summary>
	public int ParseDocument(RSBContext context, string url)
	{
		byte[] data = FileHelper.ReadUrl(context, url);
		string content = EdiEncodedPart.GetEncoding(713, '\u02EA').GetString(data);
		return ParseString(content);
	}

	private int ParseString(string content)
	{
		// Only XmlParseException becomes a return code; any other exception from Parse reaches the
		// caller.
		int retcode = DefaultErrorCode;
		try
		{
			char[] charArr = content.ToCharArray();
			length = charArr.Length;
			Parse(charArr);
		}
		catch (XmlParseException exception)
		{
			retcode = exception.ErrorCode;
		}

		return retcode;
	}

	public void LoadXml(string path)
	{
		SelectValues(path, 0);
	}

	/*
		* Traverses the document. throws exception if the path is invalid.
		* path is of the form /Document/Element1/Element2[2]/Element3
		*/
	public string[] SelectValues(string path, int select)
	{
		string[] retString = null;
		XmlNode node = null;
		try
		{
			// The first segment must name the root, and each later one must be an exact child key,
			// including any [n] suffix from StartTag; for example, /Doc/item[1] reaches the second
			// item under Doc.
			PatternScanner tokenizer = new PatternScanner(path, "/");
			int level = 0;
			while (tokenizer.TryAdvance())
			{
				String token = tokenizer.ReadToken();

				if (level++ == 0)
				{
					node = state.Root;
					if (!(state.Root != null && state.Root.Name.Equals(token)))
					{
						throw new XmlParseException(10,
							"Invalid root element." + token);
					}
				}
				else
				{
					string nodeName = token;
					
					// A node with no children throws here too; this and both code 10 throws are
					// caught below and rethrown as code 9.
					node = ((XmlNode)node.Children.GetValue(nodeName));
					if (node == null)
					{
						throw new XmlParseException(10, "No such element " + nodeName);
					}
				}
			}

			RecordList names = new RecordList();
			// With select 1 it returns child names, or null when the node has no children; any
			// other value makes the node current and saves its text for GetRawValue.
			if (select == 1)
			{
				if (node.Children != null)
				{
					ItemReader keys = (ItemReader)node.Children.GetKeyList();
					while (keys.HasNext())
					{
						XmlNode element = (XmlNode)node.Children.GetValue(keys.ReadNext());
						int index = 0;
						string key = element.Name;
						// Names are rebuilt from element.Name in key-list order, counting up until
						// unused, so children a, a and b come back as a, a[1] and b.
						while (names.Contains(key))
						{
							key = element.Name + "[" + (++index) +"]";
						}
						names.Add(key);
					}

					retString = new System.String[names.GetSize()];
					ItemReader iterator = (ItemReader)names.CreateReader();
					int itr = 0;
					while (iterator.HasNext())
					{
						retString[itr++] = (String)iterator.ReadNext();
					}
				}
			}
			else
			{
				state.RawValue = node.Value;
				currentNode = node;
			}
		}
		catch (Exception)
		{
			throw new XmlParseException(9, "Invalid index: No such element at path " + path);
		}
		return retString;
	}

	/*
		* Gets the value of current row.
		*/
	public string GetRawValue()
	{
		// Returns the text saved by the last SelectValues call made with select other than 1, or
		// null before any such call.
		return (string) state.RawValue;
	}

	/* 
		* Some final fields.
		*/

	public static int DefaultErrorCode = 0;
	public static int MaxErrorCode = 101;

	// Index of current parse state.
	private static int StateNone = 1;
	private static int StateTagName = 2;
	private static int StateEndTag = 3;
	private static int StateText = 4;
	private static int StateDeclaration = 5;
	private static int StateComment = 6;
	private static int StateAttributes = 7;
	private static int StateReserved = 8;
	private static int StateAttributeValue = 9;
}
#	endregion
}
