/*
 * Names, creates and writes log files, and keeps a linked tree of nodes that can be searched with
 * slash-separated steps and bracketed predicates. LogFile expands % macros in the directory and
 * file names from an IFileNameResolver, claims a file name that is not yet taken under a static
 * lock, and stores the chosen base path; every write is then appended under that base path plus a
 * suffix. PathNode holds a parent link and previous/next sibling links, and its SelectNode walks
 * the query one step at a time, recursing from each node it finds. LinkedPathNode adds first/last
 * child ends and a child count to that tree. The small generic helpers ignore their trailing key
 * arguments.
 */
using System;
using System.IO;

namespace QuadeRix
{

/// <summary>
/// Adds integer parsing helpers to an EdiWriter whose constructor selects mode 1.
/// </summary>
internal sealed class NumberParser : EdiWriter
{
		/// <summary>Parses an integer; the last two arguments are not used.</summary>
		internal static int ParseInt32<T0>(T0 text, int key1, int key2) where T0 : class
		{
			// The argument must be a string at runtime; any other class type fails this cast with
			// InvalidCastException before parsing starts.
			return int.Parse((string)(object)text);
		}

	public NumberParser(object dest, object protocol) : base(dest, protocol)
	{
		SetMode(1);
	}

	internal static int ParseIntValue<T0>(T0 value, short key1, short key2) where T0 : class
	{
		return int.Parse((string)(object)value);
	}
}

/// <summary>
/// The state's Text is the log base path, with an empty string meaning "no log open", and IsActive
/// is a flag kept alongside it.
/// </summary>
internal sealed class LogFile : IReader
{
	public const string TimestampFormat = "yyyy-MM-dd-HH-mm-ss-fff";

	private MelmeTro.src.importPGPKey_rsb.PgpKeyState state;

	/// <summary>
	/// Static, so every instance shares one lock while it claims a unique file name.
	/// </summary>
	private static readonly object lockObject = new object();

	public static string GetEmptyText()
	{
		return DateTimeHelper.FormatDate("");
	}

	public static string GetBlankValue()
	{
		return DateTimeHelper.FormatDate("");
	}

	public static string OrEmpty(string s)
	{
		// A null or all-whitespace pattern falls back to GetBlankValue instead of being formatted.
		if (s != null && s.Trim().Length != 0)
		{
			return DateTimeHelper.FormatDate(s);
		}
		return GetBlankValue();
	}

	public LogFile()
	{
		state = new MelmeTro.src.importPGPKey_rsb.PgpKeyState();
		state.Text = "";
		state.IsActive = false;
	}

	public void ClearPath()
	{
		state.Text = "";
	}

	public bool IsPathSet()
	{
		// Every write method checks this same non-empty path; IsActive plays no part in that
		// check.
		return state.Text != "";
	}

	public string GetPath()
	{
		return state.Text;
	}

	public void WriteText(string name, string value)
	{
		if (state.Text != "")
		{
			WriteBytes(name, EncodingHelper.EncodeDefault(value));
		}
	}

	protected internal void WriteBytes(string name, byte[] buf)
	{
		// A null or zero-length buffer is skipped here, so an empty value never creates a file.
		if (state.Text != "" && buf != null && buf.Length != 0)
		{
			WriteBytesRange(name, buf, 0, buf.Length);
		}
	}

	protected internal void WriteBytesRange(string name, byte[] buf, int off, int length)
	{
		// Nothing is written when no path is set, the buffer is null, the offset is past the end,
		// or the length is not positive.
		if (!(state.Text != "") || buf == null || off >= buf.Length || length <= 0)
		{
			return;
		}
		// Clamps the length to what remains after the offset; for a 10-byte buffer at offset 4
		// asking for 100 bytes, 6 bytes are written.
		length = Math.Min(buf.Length - off, length);
		StreamWrapper stream = null;
		try
		{
			// The file is the base path with the name appended as a suffix, for example ".log" or
			// ".dat…".
			stream = new FileWriteStream(state.Text + name, true);
			stream.WriteBlock(buf, off, length);
		}
		catch (Exception e)
		{
			// Any failure while opening or writing is rethrown as ConnectionException code 701;
			// the flush in finally swallows its own errors so it cannot hide that exception.
			string message = "Unable to write log file " + state.Text + ": " + ConnectionException.GetExceptionText(e);
			throw new ConnectionException(701, message);
		}
		finally
		{
			if (stream != null)
			{
				try
				{
					stream.Flush();
				}
				catch (Exception)
				{
				}
			}
		}
	}

	/// <summary>
	/// The directory is resolved and created first, then the file name; state.Text is set only
	/// after a file has been claimed, so a throw at any stage leaves any earlier path unchanged.
	/// </summary>
	public void OpenLogFile(IFileNameResolver resolver)
	{
		string text = PrepareDirectory(resolver);
		try
		{
			text = new FileWrapper(text).GetPath();
			// A trailing separator is guaranteed so the file name can be concatenated directly.
			if (!text.EndsWith("" + FileWrapper.SeparatorChar))
			{
				text = text + FileWrapper.SeparatorChar;
			}
			new FileWrapper(text).TryCreateDirectory();
		}
		catch (Exception e)
		{
			string message = "Cannot create log directory \"" + text + "\": " + ConnectionException.GetExceptionText(e);
			throw new ConnectionException(701, message);
		}
		object obj = resolver.GetLogFilename();
		// A null, non-string or empty log file name falls back to a timestamp macro.
		if (!(obj is string) || ((string)obj).Length <= 0)
		{
			obj = "%Timestamp%";
		}
		obj = text + ExpandMacros(resolver, (string)obj);
		// Checking and creating the file under the shared lock keeps two instances from claiming
		// the same name.
		lock (lockObject)
		{
			FileWrapper file = new FileWrapper((string)obj + ".log");
			try
			{
				// When "base.log" exists or cannot be created, numbered names "base-2.log" up to
				// "base-2000.log" are tried in order, and the first one created is kept.
				if (file.Exists() || !file.TryCreateNewFile())
				{
					int num = 2;
					bool flag = false;
					while (num <= 2000)
					{
						file = new FileWrapper((string)obj + "-" + num + ".log");
						if (!file.Exists() && file.TryCreateNewFile())
						{
							flag = true;
							break;
						}
						num++;
					}
					if (!flag)
					{
						string message = "Cannot create log file in directory \"" + text + "\": access denied or too many duplicate logs detected.";
						throw new ConnectionException(701, message);
					}
					// The stored base carries the suffix but not ".log"; after a clash with
					// "x.log", state.Text becomes "x-2", and later writes append their own suffix
					// to it.
					obj = (string)obj + "-" + num;
				}
			}
			catch (IOException ex)
			{
				string text2 = "Cannot create log file in directory \"" + text + "\": " + ConnectionException.GetExceptionText(ex);
				throw new ConnectionException(701, text2);
			}
		}
		state.Text = (string)obj;
	}

	public string ResolvePath(string path)
	{
		if (state.Text != "")
		{
			return state.Text + path;
		}
		// With no log open, the name goes into a temp folder and is prefixed with GetEmptyText().
		return Path.Combine(NodeFactory.ResolveTempFolder('Ƚ', 'ȩ'), GetEmptyText() + path);
	}

	private string PrepareDirectory(IFileNameResolver resolver)
	{
		// The expanded response file name is handed back to the resolver through
		// SetCustomHeaderPrefix before it is used as the log directory.
		string text = ExpandMacros(resolver, resolver.GetResponseFileName());
		resolver.SetCustomHeaderPrefix(text);
		return text;
	}

	/// <summary>
	/// Replaces %name% macros: Timestamp and Date are matched ignoring case, a "date:" name
	/// supplies its own format after its first five characters, and any other name is offered to
	/// the resolver's WriteTransactionId.
	/// </summary>
	private string ExpandMacros(IFileNameResolver resolver, string pattern)
	{
		// Null or one-character patterns cannot hold a macro and are returned as given.
		if (pattern == null || pattern.Length <= 1)
		{
			return pattern;
		}
		TextBuffer3 output = new TextBuffer3();
		TextBuffer3 macroName = new TextBuffer3();
		bool flag = false;
		char[] array = pattern.ToCharArray();
		for (int i = 0; i < array.Length; i++)
		{
			char c = array[i];
			if (flag)
			{
				if (c == '%')
				{
					flag = false;
					string text = macroName.ToText();
					macroName.SetCapacity(0);
					if (EncodingHelper.EqualsIgnoreCaseText(text, "Timestamp"))
					{
						output.AppendString(GetEmptyText());
					}
					else if (EncodingHelper.EqualsIgnoreCaseText(text, "Date"))
					{
						output.AppendString(DateTimeHelper.FormatDate("yyyy-MM-dd"));
					}
					else if (TransferEventsBase.SubstringAt<string>(text, 'ɲ', 617) == "date:")
					{
						string text2 = EncodingHelper.SubstringFrom(text, 5);
						output.AppendString(DateTimeHelper.FormatDate(text2));
					}
					else if (!resolver.WriteTransactionId(output, text))
					{
						output.AppendString("%" + text);
						flag = true;
					}
				}
				else
				{
					macroName.AppendChar(c);
				}
				continue;
			}
			if (c == '%')
			{
				flag = true;
				continue;
			}
			output.AppendChar(c);
		}
		// A macro still open at the end is written back literally; "%ab" with no closing % yields
		// "%ab".
		if (flag)
		{
			output.AppendChar('%');
		}
		if (macroName.Capacity > 0)
		{
			output.AppendString(macroName.ToText());
		}
		return output.ToText();
	}

	public void WriteDataFile(string name, byte[] buf, int off, int length)
	{
		// Data files share the log base path and differ only by the ".dat" prefix on the name.
		this.WriteBytesRange(".dat" + name, buf, off, length);
	}

	public bool IsEnabled()
	{
		return state.IsActive;
	}

	public void SetEnabled(bool enabled)
	{
		state.IsActive = enabled;
	}
}

/// <summary>
/// Base node for the searchable tree; its virtual child accessors return empty defaults and are
/// given real storage in LinkedPathNode.
/// </summary>
internal class PathNode : EdiNodeBase
{
	/// <summary>
	/// Parent link, read and written through GetPrevious/SetPrevious and followed by ".." in
	/// SelectNode.
	/// </summary>
	private PathNode container;

	/// <summary>
	/// Next sibling, read by GetNextSibling and set through SetFirstChild.
	/// </summary>
	private PathNode next;

	/// <summary>
	/// Previous sibling, read by GetParent and set through SetParent.
	/// </summary>
	private PathNode previous;

	/// <summary>
	/// In LinkedPathNode this counts the children and bounds numeric predicates.
	/// </summary>
	internal int level;

	public PathNode()
	{
		container = null;
		next = null;
		previous = null;
	}

	public virtual void ResetLinks()
	{
		container = null;
		next = null;
		previous = null;
	}

	public PathNode GetPrevious()
	{
		return container;
	}

	public void SetPrevious(PathNode node)
	{
		container = node;
	}

	public virtual int GetLevel()
	{
		return 0;
	}

	public virtual PathNode GetFirstChild()
	{
		return null;
	}

	public virtual PathNode GetLastChild()
	{
		return null;
	}

	public virtual string GetName()
	{
		return "";
	}

	public virtual string GetValue()
	{
		return "";
	}

	public virtual int GetIndex()
	{
		return 0;
	}

	public PathNode GetNextSibling()
	{
		return next;
	}

	/// <summary>
	/// Links node as this node's next sibling and makes this node its previous sibling, keeping
	/// both directions consistent.
	/// </summary>
	public void SetFirstChild(PathNode node)
	{
		next = node;
		if (node != null)
		{
			node.previous = this;
		}
	}

	public PathNode GetParent()
	{
		return previous;
	}

	/// <summary>
	/// Links node as this node's previous sibling and makes this node its next sibling.
	/// </summary>
	public void SetParent(PathNode node)
	{
		previous = node;
		if (node != null)
		{
			node.next = this;
		}
	}

	public virtual void AppendChild(PathNode child)
	{
	}

	public virtual void InsertChild(PathNode child, int where)
	{
	}

	public virtual Segment GetElement()
	{
		return null;
	}

	public virtual Segment GetRootElement()
	{
		return null;
	}

	public bool HasAttributeValue(string fieldName, string value)
	{
		Segment segment = GetRootElement();
		if (segment == null)
		{
			return false;
		}
		NodeBase field = segment.FindField(fieldName);
		if (!(field is RecordCursor))
		{
			return false;
		}
		// Compares ignoring case and requires the field to be a RecordCursor; a missing field or
		// root element gives false.
		return EncodingHelper.EqualsIgnoreCaseText(value, ((RecordCursor)field).GetCurrentValue());
	}

	public bool AttributeEquals(string fieldName, string value)
	{
		Segment segment = GetRootElement();
		if (segment == null)
		{
			return false;
		}
		NodeBase field = segment.FindField(fieldName);
		if (!(field is RecordCursor))
		{
			return false;
		}
		// A null value matches any field that exists as a RecordCursor.
		return value == null || EncodingHelper.EqualsIgnoreCaseText(value, ((RecordCursor)field).GetCurrentValue());
	}

	public virtual bool MatchesName(string nodeName)
	{
		TextBuffer2 pattern = new TextBuffer2();
		pattern.Set(nodeName);
		// An empty pattern, or one that passes dn against "*", matches every node; otherwise the
		// node's name is tried first, then its value.
		if (pattern.GetLength() == 0 || pattern.dn("*"))
		{
			return true;
		}
		if (pattern.dv(GetName()))
		{
			return true;
		}
		return pattern.dv(GetValue());
	}

	/// <summary>
	/// Resolves one step of the query and recurses with global false while path.v() holds and a
	/// node was found. With global true the step is tested against this node itself and the result
	/// is this node, so only the first step can refer to the starting node.
	/// </summary>
	public PathNode SelectNode(QueryTokenizer path, bool global)
	{
		PathNode rx = null;
		TextBuffer2 step = new TextBuffer2();
		step.Set(path.r());
		if (step.dn("."))
		{
			rx = this;
		}
		else if (step.dn(".."))
		{
			rx = container;
		}
		else
		{
			int num = 0;
			int num2 = 0;
			TextBuffer2 predicate = new TextBuffer2();
			if ((num = step.IndexOf("[")) > -1)
			{
				num2 = step.IndexOf("]", num);
				// num2 - num - 1 counts the characters between the brackets; for "item[3]", num is
				// 4 and num2 is 6, giving 1 character.
				predicate.k(step.bv(num + 1), num2 - num - 1);
				predicate.X();
				step.H(0, num);
				step.X();
			}
			if (step.GetLength() > 0 && global && !MatchesName(step.GetText()))
			{
				return null;
			}
			if (predicate.GetLength() > 0 && GetFirstChild() != null)
			{
				if (IsNumber(predicate.GetText()))
				{
					num = ToNumber(predicate.GetText());
					// Positions are 1-based and cannot exceed the child count held in level.
					if (num < 1 || num > GetLevel())
					{
						return null;
					}
					// Counts down over children whose name matches; for [2] with children a, b, a
					// and step "a", the third child is returned.
					if (!global)
					{
						rx = GetFirstChild();
						while (rx != null)
						{
							if (rx.MatchesName(step.GetText()))
							{
								num--;
							}
							if (num == 0)
							{
								break;
							}
							rx = rx.next;
						}
					}
					else if (num != 1)
					{
						return null;
					}
				}
				else if (predicate.dE("@"))
				{
					TextBuffer2 attrName = new TextBuffer2();
					TextBuffer2 attrValue = new TextBuffer2();
					// Searching for "=" from index 1 and requiring it past index 1 makes sure the
					// attribute name is not empty.
					if ((num = predicate.IndexOf("=", 1)) > 1)
					{
						attrName.k(predicate.bv(1), num - 1);
						attrName.X();
						num++;
						num2 = predicate.GetLength() - 1;
						char c = predicate.CharAt(num2);
						// Only the quote character that ends the predicate is stripped; for
						// @id="7", num moves from 4 to 5 and num2 from 6 to 5, giving the
						// one-character value "7".
						if (c == '"' || c == '\'')
						{
							while (predicate.CharAt(num) == c)
							{
								num++;
							}
						}
						c = predicate.CharAt(num2);
						if (c == '"' || c == '\'')
						{
							while (predicate.CharAt(num2) == c)
							{
								num2--;
							}
						}
						attrValue.k(predicate.bv(num), num2 + 1 - num);
						attrValue.X();
					}
					else
					{
						attrName.Set(predicate.bv(1));
						attrName.X();
					}
					if (!global)
					{
						rx = GetFirstChild();
						while (rx != null && (!rx.MatchesName(step.GetText()) || !rx.HasAttributeValue(attrName.GetText(), attrValue.GetText())))
						{
							rx = rx.next;
						}
					}
					else if (!HasAttributeValue(attrName.GetText(), attrValue.GetText()))
					{
						return null;
					}
				}
				else if (predicate.dE("last()"))
				{
					num2 = 0;
					// "last()-N" skips N matching children counting back from the last; an empty N
					// counts as 0, and a non-digit N rejects the step.
					if ((num = predicate.IndexOf("-")) > -1)
					{
						TextBuffer2 offsetText = new TextBuffer2();
						offsetText.Set(predicate.bv(num + 1));
						offsetText.X();
						if (IsNumber(offsetText.GetText()))
						{
							num2 = ToNumber(offsetText.GetText());
						}
						else
						{
							return null;
						}
					}
					rx = GetLastChild();
					while (rx != null)
					{
						if (rx.MatchesName(step.GetText()))
						{
							if (num2 == 0)
							{
								break;
							}
							num2--;
						}
						// Walks backward through previous-sibling links from the last child.
						rx = rx.previous;
					}
				}
				else
				{
					TextBuffer2 fieldName = new TextBuffer2();
					TextBuffer2 fieldValue = new TextBuffer2();
					// Without "=", only the field's existence is tested, because fieldValue is
					// reset.
					if ((num = predicate.IndexOf("=")) > 0)
					{
						fieldName.k(predicate.GetText(), num);
						fieldName.X();
						num++;
						num2 = predicate.GetLength() - 1;
						char c2 = predicate.CharAt(num2);
						if (c2 == '"' || c2 == '\'')
						{
							while (predicate.CharAt(num) == c2)
							{
								num++;
							}
						}
						c2 = predicate.CharAt(num2);
						if (c2 == '"' || c2 == '\'')
						{
							while (predicate.CharAt(num2) == c2)
							{
								num2--;
							}
						}
						fieldValue.k(predicate.bv(num), num2 + 1 - num);
						fieldValue.X();
					}
					else
					{
						fieldName.bo(predicate);
						fieldName.X();
						fieldValue.Reset();
					}
					if (!global)
					{
						rx = GetFirstChild();
						while (rx != null && (!rx.MatchesName(step.GetText()) || !rx.AttributeEquals(fieldName.GetText(), fieldValue.GetText())))
						{
							rx = rx.next;
						}
					}
					else if (!AttributeEquals(fieldName.GetText(), fieldValue.GetText()))
					{
						return null;
					}
				}
			}
			else if (!global)
			{
				// With no predicate, or no children to apply it to, the first child whose name
				// matches is taken.
				rx = GetFirstChild();
				while (rx != null && !rx.MatchesName(step.GetText()))
				{
					rx = rx.next;
				}
			}
		}
		if (global)
		{
			rx = this;
		}
		if (path.v() && rx != null)
		{
			return rx.SelectNode(path, false);
		}
		return rx;
	}

	public virtual string GetPathString()
	{
		if (container != null)
		{
			return container.BuildPath(this);
		}
		return "";
	}

	/// <summary>
	/// Appends "/name[k]" to this node's own path, where k is the 1-based position of child among
	/// the siblings with the same name; for children a, b, a the second a gives "/a[2]". A child
	/// not found among the children leaves only this node's path.
	/// </summary>
	protected internal string BuildPath(PathNode child)
	{
		TextBuffer2 path = new TextBuffer2();
		path.Set(GetPathString());
		int num = 0;
		TextBuffer2 childName = new TextBuffer2();
		childName.Set(child.GetName());
		for (PathNode node = GetFirstChild(); node != null; node = node.GetNextSibling())
		{
			if (childName.dv(node.GetName()))
			{
				num++;
			}
			if ((object)node == child)
			{
				path.Append("/");
				path.Append(childName.GetText());
				path.Append("[");
				path.v(num);
				path.Append("]");
				return path.GetText();
			}
		}
		return path.GetText();
	}

	private static bool IsNumber(string text)
	{
		// An empty string counts as a number, and ToNumber turns it into 0.
		for (int i = 0; i < text.Length; i++)
		{
			if (!char.IsDigit(text[i]))
			{
				return false;
			}
		}
		return true;
	}

	private static int ToNumber(string text)
	{
		int num = 0;
		for (int i = 0; i < text.Length; i++)
		{
			// Subtracting 48 converts each ASCII digit to its value; no range check is made.
			num = num * 10 + (text[i] - 48);
		}
		return num;
	}

	internal static int ReadOrdinal<T0, T1>(T0 reader, T1 columnName, int key1, int key2) where T0 : System.Data.Common.DbDataReader where T1 : class
	{
		// Looks up the column's index by name through DbDataReader.GetOrdinal; the two key
		// arguments are ignored.
		return reader.GetOrdinal((string)(object)columnName);
	}

	internal sealed class ScanState
	{
		internal int position;

		internal int length;

		internal bool found;

		internal ScanState()
		{
		}
	}

	internal sealed class ReadState
	{
		internal byte[] buffer;

		internal bool done;

		internal int start;

		internal int count;

		internal ReadState()
		{
		}
	}
}

internal class LinkedPathNode : PathNode
{
	/// <summary>
	/// The segment this node wraps.
	/// </summary>
	internal Segment element;

	/// <summary>
	/// First holds the first child and Second the last child, so appends take constant time.
	/// </summary>
	private MelmeTro.help.mft.pg_RSBcall_rst.HeaderPair ends = new MelmeTro.help.mft.pg_RSBcall_rst.HeaderPair();

	public LinkedPathNode()
	{
		ends.First = null;
		ends.Second = null;
		level = 0;
	}

	public override void ResetLinks()
	{
		base.ResetLinks();
		ends.First = null;
		ends.Second = null;
		level = 0;
	}

	public override int GetLevel()
	{
		return level;
	}

	public override PathNode GetFirstChild()
	{
		return ends.First;
	}

	public override PathNode GetLastChild()
	{
		return ends.Second;
	}

	public override int GetIndex()
	{
		return 0;
	}

	/// <summary>
	/// Sets this node as the child's parent, then links the child after the current last child.
	/// </summary>
	public override void AppendChild(PathNode child)
	{
		child.SetPrevious(this);
		InsertAfter(ends.Second, child);
	}

	public override void InsertChild(PathNode child, int where)
	{
		child.SetPrevious(this);
		// Position 1 replaces the child list with this child alone and resets the count to 1
		// without unlinking the former children.
		if (where == 1)
		{
			ends.Second = child;
			ends.First = child;
			level = 1;
		}
		else
		{
			AppendChild(child);
		}
	}

	private void InsertAfter(PathNode anchor, PathNode newChild)
	{
		// The count is raised before either branch, so both splicing and prepending add one.
		level++;
		// An empty list or a null anchor falls back to putting the child at the front.
		if (ends.First == null || ends.Second == null || anchor == null)
		{
			PrependChild(newChild);
			return;
		}
		PathNode following = anchor.GetNextSibling();
		anchor.SetFirstChild(newChild);
		newChild.SetFirstChild(following);
		// Splicing after the last child makes the new node the new last end.
		if (following == null)
		{
			ends.Second = newChild;
		}
	}

	private void PrependChild(PathNode child)
	{
		PathNode first = ends.First;
		if (first == null)
		{
			// In an empty list the child becomes both ends, and its sibling links are cleared.
			ends.Second = child;
			ends.First = ends.Second;
			child.SetParent(null);
			child.SetFirstChild(null);
			return;
		}
		child.SetFirstChild(first);
		child.SetParent(null);
		first.SetParent(child);
		ends.First = child;
	}

	/// <summary>
	/// Sets the tab page's TabIndex; the two key arguments are ignored.
	/// </summary>
	internal static void SetTabIndex<T0>(T0 page, int index, short key1, int key2) where T0 : System.Windows.Forms.TabPage
	{
		page.TabIndex = index;
	}

	/// <summary>
	/// Stops the timer; the two key arguments are ignored.
	/// </summary>
	internal static void StopTimer<T0>(T0 timer, int key1, char key2) where T0 : System.Timers.Timer
	{
		timer.Stop();
	}
}
}
