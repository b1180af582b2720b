/*
 * Reads connector settings and a small XML document. LocalSettingsFeed runs the feed named by the
 * "localsettingsfeed" input to fill its property table, then exposes typed settings with fallback
 * values. FtpConnectionSettings picks each connection value from the context inputs, or from
 * "a2p:" settings when the upload flag setting is true. XmlDocumentParser decodes a file's bytes,
 * scans the text one character at a time with a state machine and a five-character ring of recent
 * characters, builds an XmlElementNode tree, and answers slash-separated path queries. Parse has
 * to run before SelectPaths can find a root. LocalizationFormatter returns a resource string for a
 * key, culture and base name.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Data;

using MelmeTro;
namespace SFTPConnector10U
{
	#region Operations
	public class LocalSettingsFeed : ConnectorBase
	{
		private MelmeTro.RSBItem feedItem;
		private MelmeTro.RSBContext ctx;
		internal string GetSetting(string name) { return GetProperty(name); }
		/// <summary>
		/// The fields stay unset unless the "localsettingsfeed" input is non-empty. In that case
		/// the property table is created before Context.Call receives this object, and only then is
		/// Culture() read to set LocalizationLookup.DefaultLanguage.
		/// </summary>
		public LocalSettingsFeed(MelmeTro.RSBContext Context): base(Context)
		{
			object OperationsFeed = Context.GetInput("localsettingsfeed");
			if (!string.IsNullOrEmpty(Convert.ToString(OperationsFeed)))
			{
				properties = new PropertyTable();
				Context.Call(Convert.ToString(OperationsFeed), Context.GetInputItem(), this);
				LocalizationLookup.DefaultLanguage = this.Culture();
				feedItem = Context.CreateItem();
				tag = OperationsFeed as string;
				ctx = Context;
			}
		}
		public bool ThreadSafe()
		{
			// The second argument of each StringHelper conversion is the fallback passed to the
			// helper. Here it is true, while LogDebug passes false.
			bool ret = StringHelper.toBool(GetSetting("fa:ThreadSafty"), true);
			return ret;
		}
		public string AutomationCert()
		{
			object ret = GetSetting("fa:AutomationCert");
			return (string)ret;
		}
		public string Localhost()
		{
			object ret = GetSetting("fa:Localhost");
			return ret as string;
		}
		public bool LogDebug()
		{
			bool ret = StringHelper.toBool(GetSetting("fa:LogDebug"), false);
			return ret;
		}
		public int MaxFilesToUpload()
		{
			// The fallback passed to toInt is -1.
			int ret = StringHelper.toInt(GetSetting("fa:maxfilestoupload"), -1);
			return ret;
		}
		public bool EnableRecoveryLogs()
		{
			bool ret = StringHelper.toBool(GetSetting("fa:enablerecoverylogs"), true);
			return ret;
		}
		public string Culture()
		{
			// valstring falls back to "en". The constructor copies this value into
			// LocalizationLookup.DefaultLanguage.
			object ret = StringHelper.valstring(GetSetting("fa:Culture"), "en");
			return ret as string;
		}
	}
	#endregion
	/// <summary>
	/// Most getters branch on IsUploadMode(). When it is false they read a named context input;
	/// when it is true they read an "a2p:" setting or a helper. The two sources often have
	/// different fallbacks.
	/// </summary>
	public class FtpConnectionSettings: ITransferPaths
	{
		protected internal MelmeTro.RSBContext Context;
		/// <summary>
		/// GetPort uses this as its fallback in both modes.
		/// </summary>
		public int DefaultPort = 21;
		internal string GetSetting(string name) { return GetProperty(name); }
		public FtpConnectionSettings(RSBContext context, string path): base(context, path)
		{
			Context = context;
		}
		public string GetHost()
		{
			string localCT;
			if (!((ConnectorBase)this).IsUploadMode())
				localCT = (string)Context.GetInput("server");
			else
				localCT = (string)GetSetting("a2p:ftpremotehost");
			return localCT;
		}
		public int GetPort()
		{
			int retu;
			if (!((ConnectorBase)this).IsUploadMode())
				retu = StringHelper.toInt(Context.GetInput("port"), DefaultPort);
			else
				retu = StringHelper.toInt(GetSetting("a2p:ftpport"), DefaultPort);
			return retu;
		}
		public string GetUser()
		{
			string retur;
			if (!((ConnectorBase)this).IsUploadMode())
				retur = (string)Context.GetInput("user");
			else
				retur = (string)GetSetting("a2p:ftpuser");
			return retur;
		}
		public string GetPassword()
		{
			object retu;
			if (!((ConnectorBase)this).IsUploadMode())
				retu = Context.GetInput("password");
			else
				retu = GetSetting("a2p:ftppassword");
			return retu as string;
		}
		/// <summary>
		/// Outside upload mode the "timeout" input falls back to 60. In upload mode
		/// GetConnectionTimeout supplies the value.
		/// </summary>
		public int GetTimeout()
		{
			int retur;
			if (!((ConnectorBase)this).IsUploadMode())
				retur = StringHelper.toInt(Context.GetInput("timeout"), 60);
			else
				retur = GetConnectionTimeout();
			return retur;
		}
		/// <summary>
		/// The "a2p:ftpuploadfiles" setting defaults to false. Without that setting, every
		/// mode-dependent getter reads context inputs.
		/// </summary>
		public bool IsUploadMode()
		{
			bool retur = StringHelper.toBool(GetSetting("a2p:ftpuploadfiles"), false);
			return retur;
		}
		public string GetLocalPath()
		{
			string retu;
			if (!((ConnectorBase)this).IsUploadMode())
			{
				retu = (string)Context.GetInput("localpath");
			}
			else
			{
				retu = base.GetTimeout() as string;
			}
			return retu;
		}
		public string GetRemotePath()
		{
			string retur;
			if (!((ConnectorBase)this).IsUploadMode())
			{
				retur = Context.GetInput("remotepath") as string;
			}
			else
			{
				retur = GetUploadDir();
			}
			return retur;
		}
		/// <summary>
		/// Precedence runs as follows. A non-empty "localpaths" input wins in either mode.
		/// Otherwise upload mode uses GetOutgoingDir. Otherwise the raw input is returned, which
		/// may be null or empty.
		/// </summary>
		public string GetLocalPaths()
		{
			object retu = Context.GetInput("localpaths");
			string ret2;
			if (!string.IsNullOrEmpty(retu as string))
			{
				ret2 = retu as string;
			}
			else if (((ConnectorBase)this).IsUploadMode())
			{
				ret2 = GetOutgoingDir();
			}
			else
				ret2 = (string)retu;
			return ret2 as string;
		}
		public string GetUploadDir()
		{
			object localCT = StringHelper.valstring(GetSetting("a2p:ftpuploaddir"), "");
			return (localCT as string);
		}
		/// <summary>
		/// The two modes use different fallbacks: true for the "overwrite" input and false for the
		/// "a2p:ftpoverwritelocal" setting.
		/// </summary>
		public bool OverwriteLocal()
		{
			bool ret;
			if (!((ConnectorBase)this).IsUploadMode())
				ret = StringHelper.toBool(Context.GetInput("overwrite"), true);
			else
				ret = StringHelper.toBool(GetSetting("a2p:ftpoverwritelocal"), false);
			return ret;
		}
		public string GetLocalFileScheme()
		{
			object retu = StringHelper.valstring(GetSetting("a2p:localfilescheme"), "");
			return retu as string;
		}
		public string GetDownloadDir()
		{
			string retu = (string)StringHelper.valstring(GetSetting("a2p:ftpdownloaddir"), "");
			return (retu);
		}
		public string GetDownloadFileMask()
		{
			object retu = StringHelper.valstring(GetSetting("a2p:ftpdownloadfilemask"), "");
			return retu as string;
		}
		public bool DeleteDownloaded()
		{
			bool localCT;
			if (!((ConnectorBase)this).IsUploadMode())
				localCT = StringHelper.toBool(Context.GetInput("deleteafterdownload"), false);
			else
				localCT = StringHelper.toBool(GetSetting("a2p:ftpdeldownloaded"), false);
			return localCT;
		}
		/// <summary>
		/// When "a2p:lastpoll" gives no date, the fallback is now shifted back by PollingInterval
		/// through addMin. With the default interval of 60, that is addMin(now, -60).
		/// </summary>
		public DateTime LastPoll()
		{
			DateTime retu = StringHelper.toDate(GetSetting("a2p:lastpoll"), StringHelper.addMin(StringHelper.now(), -this.PollingInterval()));
			return retu;
		}
		/// <summary>
		/// Stores the timestamp under the "lastpoll" key through UpdatePartner, formatted by
		/// practoString with "s".
		/// </summary>
		public void SetLastPoll(DateTime timestamp)
		{
			UpdatePartner("lastpoll", StringHelper.practoString(timestamp, "s"));
		}
		public int PollingInterval()
		{
			int localCT = StringHelper.toInt(GetSetting("a2p:ftppollinginterval"), 60);
			return localCT;
		}
		public string BeforeGet()
		{
			object retur = StringHelper.valstring(GetSetting("a2p:beforeget"), "");
			return retur as string;
		}
		public string AfterGet()
		{
			string retu = (string)StringHelper.valstring(GetSetting("a2p:afterget"), "");
			return (retu);
		}
		public string AfterConnect()
		{
			object retu = StringHelper.valstring(GetSetting("a2p:afterconnect"), "");
			return retu as string;
		}
		public string BeforePut()
		{
			string retur = (string)StringHelper.valstring(GetSetting("a2p:beforeput"), "");
			return (retur);
		}
		public string AfterPut()
		{
			string retur = (string)StringHelper.valstring(GetSetting("a2p:afterput"), "");
			return (retur);
		}
		public string TempExtension()
		{
			object localCT = StringHelper.valstring(GetSetting("a2p:tempextension"), "");
			return localCT as string;
		}
		public string TempPath()
		{
			object ret = StringHelper.valstring(GetSetting("a2p:temppath"), "");
			return ret as string;
		}
		public string TempDownloadExtension()
		{
			object localCT = StringHelper.valstring(GetSetting("a2p:tempdownloadextension"), "");
			return (string)localCT;
		}
		public string TempDownloadPath()
		{
			string retur = (string)StringHelper.valstring(GetSetting("a2p:tempdownloadpath"), "");
			return (retur);
		}
		public string SyncDownloadModel()
		{
			object ret = StringHelper.valstring(GetSetting("a2p:syncdownloadmodel"), "");
			return ret as string;
		}
		public string SyncUploadModel()
		{
			object ret = StringHelper.valstring(GetSetting("a2p:syncuploadmodel"), "");
			return ret as string;
		}
		public bool RecurseSubdirectories()
		{
			bool ret = StringHelper.toBool(GetSetting("a2p:recursesubdirectories"), false);
			return ret;
		}
		[StructLayout(LayoutKind.Auto)]
		internal struct LayoutPair
		{
			internal int Start;
			internal int End;
		}
	}

	#region XMLParser
	public class XmlDocumentParser
	{
		/// <summary>
		/// Holds the token being collected. ReadText and the delimiter handlers in ParseChars both
		/// append to it, and each handler clears it once the token is used.
		/// </summary>
		private string text;
		/// <summary>
		/// Records every character visited, indexed by ringIndex % 5. Slot (ringIndex + 4) % 5 is
		/// the previous character, (ringIndex + 3) % 5 is two back and (ringIndex + 2) % 5 is three
		/// back. For example, at ringIndex 7 the current slot is 2 and the previous slot is 1.
		/// </summary>
		private char[] ring;
		/// <summary>
		/// Total character count, set by ParseString before ParseChars runs. Both the scan loop and
		/// ReadText stop at it.
		/// </summary>
		private int length;
		private XmlElementNode current;
		private XmlElementNode root;
		private int state;
		/// <summary>
		/// Set when '=' arrives in the attribute state, then consumed by the closing quote of the
		/// value.
		/// </summary>
		private string attributeName;
		private int ringIndex;
		private int position;
		/// <summary>
		/// Holds the open elements. At depth 0, the next opened element becomes the root.
		/// </summary>
		private QuadeRix.ObjectStack stack;
		/// <summary>
		/// Text of the element last chosen by SelectPaths with a type other than 1.
		/// </summary>
		private string value;

		public static int NoError = 0;
		public static int DefaultLimit = 101;
		/// <summary>
		/// The state values drive the delimiter handling in ParseChars.
		/// </summary>
		private static int StateIdle = 1;
		private static int StateTagOpen = 2;
		private static int StateTagClose = 3;
		private static int StateText = 4;
		private static int StateDeclaration = 5;
		private static int StateComment = 6;
		private static int StateAttributes = 7;
		private static int StateAttributeValue = 9;

		public XmlDocumentParser()
		{
			state = StateIdle;
			text = "";
			value = null;
			length = ringIndex = position = 0;
			ring = new char[5];
			root = null;
			stack = new QuadeRix.ObjectStack();
		}
		/// <summary>
		/// Scans from position and copies each character into the ring until the first delimiter.
		/// That delimiter stays in the current ring slot and position points at it, while the
		/// characters before it are appended to text. If the input ends first, position and
		/// ringIndex are moved back one so the current slot holds the last character. For "ab" with
		/// position 0 and length 2, text gains "ab" and position becomes 1; the caller's increment
		/// then reaches 2 and stops.
		/// </summary>
		private void ReadText(char[] chars)
		{
			int index = position;
			while (index < length)
			{
				ring[ringIndex % 5] = chars[index];
				switch (ring[ringIndex % 5])
				{
					case '\t':
					case '\n':
					case '\r':
					case ' ':
					case '"':
					case '-':
					case '/':
					case '<':
					case '=':
					case '>':
					case '?':
						text += new string(chars, position, index - position);
						position = index;
						return;
				}
				index++;
				ringIndex++;
			}
			text += new string(chars, position, index - position);
			position = index - 1;
			ringIndex--;
		}
		private bool IsWhitespace(char c)
		{
			return c == ' ' || c == '\t' || c == '\n' || c == '\r';
		}
		/// <summary>
		/// An empty string counts as blank.
		/// </summary>
		private bool IsBlank(string s)
		{
			for (int i = 0; i < s.Length; i++)
			{
				if (!IsWhitespace(s[i]))
					return false;
			}
			return true;
		}
		/// <summary>
		/// Attaches the new node under the top of the stack, or makes it the root at depth 0; a
		/// second root throws code 6. Siblings with the same name get distinct keys, so three
		/// &lt;item&gt; children are stored as "item", "item[1]" and "item[2]". The parent's Text
		/// is cleared, so any element with children ends with null Text.
		/// </summary>
		private void OpenElement(string name)
		{
			XmlElementNode node = new XmlElementNode();
			node.Name = name;
			if (stack.Depth() == 0)
			{
				if (root != null)
					throw new XmlParseException(6, "The document cannot have more than one root tag");
				root = node;
				node.Parent = null;
			}
			else
			{
				XmlElementNode parent = (XmlElementNode)stack.Peek();
				node.Parent = parent;
				if (parent.Children == null)
					parent.Children = new PropertyTable();
				int index = 0;
				string key = name;
				while (parent.Children.ContainsKey(key))
				{
					index++;
					key = name + "[" + index + "]";
				}
				parent.Text = null;
				parent.Children.ReplaceValue(key, node);
			}
			stack.Push(node);
		}
		/// <summary>
		/// Any exception raised while reaching the top node is reported as code 7.
		/// </summary>
		private void SetText(string content)
		{
			try
			{
				XmlElementNode node = (XmlElementNode)stack.Peek();
				node.Text = content;
			}
			catch (Exception)
			{
				throw new XmlParseException(7, "The format of the document is not correct");
			}
		}
		private void AddAttribute(string name, string attributeValue)
		{
			try
			{
				XmlElementNode node = (XmlElementNode)stack.Peek();
				if (node.Attributes == null)
					node.Attributes = new PropertyTable();
				node.Attributes.ReplaceValue(name, attributeValue);
			}
			catch (Exception)
			{
				throw new XmlParseException(7, "The format of the document is invalid");
			}
		}
		/// <summary>
		/// Passing null skips the name check in CloseElement.
		/// </summary>
		private void CloseEmptyElement()
		{
			CloseElement(null);
		}
		/// <summary>
		/// Any exception inside, including the name-mismatch one, leaves this method as code 8.
		/// </summary>
		private void CloseElement(string name)
		{
			try
			{
				XmlElementNode node = (XmlElementNode)stack.Pop();
				if (!(string.IsNullOrEmpty(name) || node.Name == name))
					throw new XmlParseException(9, "Nested tags not allowed in XML.");
			}
			catch (Exception)
			{
				throw new XmlParseException(8, "The format of the document is invalid");
			}
		}
		/// <summary>
		/// Each pass lets ReadText collect a token up to the next delimiter. The delimiter and the
		/// current state then decide what happens, and the index moves one past it. Whitespace
		/// outside tag names, text and attribute values is ignored.
		/// </summary>
		private void ParseChars(char[] chars)
		{
			do
			{
				ReadText(chars);
				char c = ring[ringIndex % 5];
				switch (c)
				{
					case '\t':
					case '\n':
					case '\r':
					case ' ':
						// Whitespace here ends an element name that has attributes. The element is
						// opened now so that AddAttribute can reach it on the stack.
						if (state == StateTagOpen)
						{
							if (text == "")
								throw new XmlParseException(1, "Identifier name cannot start with space.");
							OpenElement(text);
							state = StateAttributes;
							text = "";
						}
						else if (state == StateText || state == StateAttributeValue)
						{
							text += c;
						}
						break;
					case '"':
						if (state == StateAttributes)
						{
							state = StateAttributeValue;
							text = "";
						}
						else if (state == StateAttributeValue)
						{
							AddAttribute(attributeName, text);
							attributeName = "";
							text = "";
							state = StateAttributes;
						}
						else if (state == StateText)
						{
							text += c;
						}
						break;
					// For id="5", "id" becomes the attribute name at '='. The first quote then
					// starts the value, "5" is collected, and the second quote stores the
					// attribute.
					case '=':
						if (state == StateAttributes)
						{
							attributeName = text;
							text = "";
						}
						else if (state == StateText || state == StateAttributeValue)
						{
							text += c;
						}
						break;
					case '<':
						// Text before a tag must be blank except in the text or idle state. In the
						// text state, the collected text becomes the open element's Text.
						if (state != StateText && state != StateIdle && !IsBlank(text))
							throw new XmlParseException(2, "You cannot start a tag here.");
						if (state == StateText)
							SetText(text);
						text = "";
						state = StateTagOpen;
						break;
					case '/':
						// A '/' starts a closing tag only right after '<'. Elsewhere it is kept,
						// so "<br/" leaves "br/" in text for the '>' handler.
						if (ring[(ringIndex + 4) % 5] == '<')
						{
							state = StateTagClose;
							text = "";
						}
						else
							text += c;
						break;
					case '?':
						if (ring[(ringIndex + 4) % 5] == '<')
						{
							state = StateDeclaration;
							text = "";
						}
						else
							text += c;
						break;
					case '-':
						// The second dash of "<!--" starts a comment, because the three characters
						// before it are '-', '!' and '<'.
						if (ring[(ringIndex + 4) % 5] == '-' && ring[(ringIndex + 3) % 5] == '!' && ring[(ringIndex + 2) % 5] == '<')
						{
							state = StateComment;
							text = "";
						}
						else
							text += c;
						break;
					case '>':
						if (state == StateTagOpen)
						{
							// For "<br/>" the trailing '/' is stripped from text, and the element
							// is opened and closed at once.
							if (ring[(ringIndex + 4) % 5] == '/')
							{
								text = text.Substring(0, text.Length - 1);
								OpenElement(text);
								CloseElement(text);
								state = StateIdle;
							}
							else
							{
								OpenElement(text);
								state = StateText;
							}
							text = "";
						}
						else if (state == StateTagClose)
						{
							CloseElement(text);
							text = "";
							state = StateIdle;
						}
						else if (state == StateDeclaration)
						{
							// A declaration must end with "?>".
							if (ring[(ringIndex + 4) % 5] != '?')
								throw new XmlParseException(3, "Incomplete declaration");
							text = "";
							state = StateIdle;
						}
						else if (state == StateComment)
						{
							// A comment must end with "-->".
							if (ring[(ringIndex + 4) % 5] != '-' || ring[(ringIndex + 3) % 5] != '-')
								throw new XmlParseException(4, "Incomplete comment");
							text = "";
							state = StateIdle;
						}
						else if (state == StateAttributes)
						{
							// For <a x="1"/>, the element opened at the whitespace is closed here.
							if (ring[(ringIndex + 4) % 5] == '/')
							{
								CloseEmptyElement();
								state = StateIdle;
							}
							else
							{
								state = StateText;
							}
							text = "";
						}
						break;
				}
				position++;
				ringIndex++;
			}
			while (position < length);
		}
		/// <summary>
		/// Decodes the bytes with the encoding that QuadeRix.StringLiteral.GetEncoding returns. It
		/// returns NoError (0) or the ErrorCode of an XmlParseException; other exception types are
		/// not caught.
		/// </summary>
		public int Parse(MelmeTro.RSBContext context, string path)
		{
			byte[] byteArray = (byte[])StringHelper.Bytes(context, path);
			string sarr = QuadeRix.StringLiteral.GetEncoding('ϴ', 'Ͽ').GetString(byteArray);
			int retu = ParseString(sarr);
			return retu;
		}
		/// <summary>
		/// Only length is set here. Position, state, stack and root carry over from any earlier
		/// call on the same instance.
		/// </summary>
		private int ParseString(string sarr)
		{
			int status = NoError;
			try
			{
				char[] arr = sarr.ToCharArray();
				this.length = arr.Length;
				ParseChars(arr);
			}
			catch (XmlParseException f)
			{
				status = f.ErrorCode;
			}
			return status;
		}
		/// <summary>
		/// Runs SelectPaths in value mode and discards its null result. GetDocumentValue then
		/// returns that element's text.
		/// </summary>
		public void ParseAll(string name)
		{
			SelectPaths(name, 0);
		}
		/// <summary>
		/// The first token must equal the root name. Each later token is a child key that may carry
		/// a suffix, so "config/item[1]" reaches the second item child. Type 1 returns the child
		/// names; any other type records the node's Text and node and returns null. Every failure,
		/// including an empty path that leaves node null, is rethrown as code 9 naming the path.
		/// </summary>
		public string[] SelectPaths(string name, int type)
		{
			string[] ret = null;
			try
			{
				ZipOpsc.StringTokenizer tokens = new ZipOpsc.StringTokenizer(name, "/");
				int count = 0;
				XmlElementNode node = null;
				while (tokens.HasMoreTokens())
				{
					string s = (string)tokens.NextToken();
					if (count++ == 0)
					{
						node = root;
						if (!(root != null && root.Name == s))
						{
							throw new XmlParseException(10, "Invalid root element." + s);
						}
					}
					else
					{
						node = (XmlElementNode)node.Children.GetValue(s);
						if (node == null)
						{
							throw new XmlParseException(10, "No such element " + s);
						}
					}
				}
				ItemList names = new ItemList();
				if (type == 1)
				{
					if (node.Children != null)
					{
						// Suffixes are recomputed from each child's Name in enumeration order, so
						// the returned names use the name[n] form that SelectPaths accepts.
						ItemEnumerator keys = node.Children.GetKeyEnumerator();
						while (keys.HasNext())
						{
							XmlElementNode child = (XmlElementNode)node.Children.GetValue(keys.NextItem());
							int index = 0;
							string childName = child.Name;
							while (names.Contains(childName))
							{
								index++;
								childName = child.Name + "[" + index + "]";
							}
							names.Add(childName);
						}
						// An element without children leaves ret null.
						ret = new string[names.CountItems()];
						ItemEnumerator items = names.CreateEnumerator();
						count = 0;
						while (items.HasNext())
						{
							ret[count++] = (string)items.NextItem();
						}
					}
				}
				else
				{
					value = node.Text;
					current = node;
				}
			}
			catch (Exception)
			{
				throw new XmlParseException(9, "Invalid index: No such element at path " + name);
			}
			return ret;
		}
		/// <summary>
		/// Null before any value-mode selection, and null for an element that has children.
		/// </summary>
		public string GetDocumentValue()
		{
			object retu = value;
			return (retu as string);
		}
	}
	/// <summary>
	/// Children are keyed by element name with [n] suffixes for repeats. Attributes are keyed by
	/// attribute name.
	/// </summary>
	internal sealed class XmlElementNode
	{
		public string Name;
		public string Text;
		public XmlElementNode Parent;
		public PropertyTable Children;
		public PropertyTable Attributes;
		internal XmlElementNode()
		{
			Name = null;
			Text = null;
			Parent = null;
			Children = null;
		}
	}
	internal sealed class XmlParseException: Exception
	{
		/// <summary>
		/// Parse returns this code to its caller.
		/// </summary>
		public int ErrorCode;
		internal XmlParseException(int iNumber, string sMessage): base(sMessage)
		{
			ErrorCode = iNumber;
		}
	}
	#endregion
}
namespace MelmeTro.Formatters
{
	public class LocalizationFormatter : RSBFormatter
	{
		/// <summary>
		/// Describes the formatter's tag and its key, culture and basename inputs, with their
		/// defaults.
		/// </summary>
		public string Info()
		{
			string ret = "<rsb:info title='[rss:attr | " + SFTPConnector10U.StringHelper.GetFormatterTag(this) + "(key[, culture][, basename])]' desc='Returns the localization string by value.'><ns prefix=String name=http://www.rssbus.com/formatters/string /><input name='key' desc='The key of the resource.' required='true'/><input name='culture' desc='The culture.' default=''/><input name='basename' desc='The resource base name.' default='ui'/><output desc='Returns the localization string by value.'/></rsb:info>";
			return ret;
		}
		/// <summary>
		/// aval must hold exactly one entry, but its value is not used in the lookup. The
		/// parameters are key, then optional culture (default "en"), then optional basename
		/// (default "ui"). For example, param {"greeting"} calls GetResourceString("greeting",
		/// "ui", "en"). Every exception, including this method's own argument errors, is rethrown
		/// as an RSBException carrying getStackTrace text.
		/// </summary>
		public string Format(string[] aval, string[] param)
		{
			string ret;
			try
			{
				if (aval.Length > 1)
					throw new RSBException(SFTPConnector10U.StringHelper.GetFormatterTag(this),
						"This formatter accepts only single valued attributes.");
				if (aval.Length < 1)
					throw new RSBException(SFTPConnector10U.StringHelper.GetFormatterTag(this), "Attribute value is required.");
				if (param == null || param.Length < 1)
					throw new RSBException(SFTPConnector10U.StringHelper.GetFormatterTag(this),
						"Formatter accepts one single valued parameter.");
				string key = param[0], culture = "en", basename = "ui";
				if (param.Length > 1)
					culture = param[1];
				if (param.Length > 2)
					basename = param[2];
				ret = SFTPConnector10U.LocalizationLookup.GetResourceString(key, basename, culture);
			}
			catch (Exception ex)
			{
				throw new RSBException(SFTPConnector10U.StringHelper.GetFormatterTag(this), SFTPConnector10U.StringHelper.getStackTrace(ex));
			}
			return ret;
		}
	}
}
