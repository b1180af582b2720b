/*
 * Provides list, map, enumeration, tokenizing, address and date helpers built on the non-generic
 * .NET collections and System.Net. ObjectList wraps ArrayList and ObjectMap wraps Hashtable, and
 * both hand out an Enumeration: a forward-only cursor that throws NoMoreElementsException once it
 * is exhausted. StringTokenizer derives from Enumeration, keeping its text and highest delimiter
 * character in the inherited fields, so that it can be walked like any other enumeration. NetUtils
 * turns host names into IPAddress values, and LocalAddresses reads the machine's addresses through
 * a socket IO control call. DateFormatter parses fixed-width digit strings and formats dates
 * through a .NET custom format string.
 */
using shared30q;

namespace shared30q {

	/// <summary>
	/// Stores items as plain objects and casts them to T only on read, so an item added through the
	/// base ArrayList methods that is not a T makes Get, ElementAt and Last throw
	/// InvalidCastException.
	/// </summary>
	internal class ObjectList<T>: System.Collections.ArrayList {
		public ObjectList() : base() {
		}
		
		public ObjectList(System.Collections.ICollection items) : base(items) {
		}
		
		public ObjectList(int capacity) : base(capacity) {
		}
		
		/// <devdoc>
		/// 	Returns the number of objects currently in the list.
		/// </devdoc>
		internal int Size() {
			int size = Count;
			return size;
		}
		
		/// <devdoc>
		/// 	Sets the size of the list, removing the trailing elements or padding it with nulls.
		/// </devdoc>
		internal void SetSize(int size) {
			// Shrinking removes the tail: with Count 5 and size 2, RemoveRange(2, 3) leaves two
			// items. Growing appends nulls until Count equals size. A negative size fails in
			// RemoveRange with ArgumentOutOfRangeException.
			if (size < Count) {
				RemoveRange(size, Count - size);
			} else {
				for (; size > Count; ) {
					Add(null);
				}
			}
		}
		
		/// <devdoc>
		/// 	Inserts the strongly typed object into the list.
		/// </devdoc>
		internal virtual void InsertAt(T item, int index) {
			Insert(index, item);
		}
		
		/// <devdoc>
		/// 	Adds the specified object to the list.
		/// </devdoc>
		internal virtual void AddItem(T item) {
			Add(item);
		}
		
		/// <devdoc>
		/// 	Adds the strongly typed list to this list.
		/// </devdoc>
		internal virtual void AddAll(System.Collections.ICollection items) {
			AddRange(items);
		}
		
		/// <devdoc>
		/// 	Inserts the strongly typed value into the list.
		/// </devdoc>
		internal virtual void InsertItemAt(int index, T item) {
			// Goes through the virtual InsertAt, so a subclass that overrides InsertAt also
			// controls this path; InsertElementAt calls Insert directly and skips that override.
			InsertAt(item, index);
		}
		
		/// <devdoc>
		/// 	Inserts the value into the list.
		/// </devdoc>
		internal virtual void InsertElementAt(T item, int index) {
			Insert(index, item);
		}
		
		/// <devdoc>
		/// 	Returns the last object in the list.
		/// </devdoc>
		internal T Last() {
			// An empty list throws a plain Exception here rather than an index error from the
			// indexer.
			if (Count == 0) {
				throw new System.Exception();
			}
			T last = (T)this[Count - 1];
			return last;
		}
		
		/// <devdoc>
		/// 	Returns a value indicating whether the list is empty.
		/// </devdoc>
		internal bool IsEmpty() {
			bool empty = (Count == 0);
			return empty;
		}
		
		/// <devdoc>
		/// 	Returns the strongly typed object at the specified index.
		/// </devdoc>
		internal T Get(int index) {
			T item = (T)base[index];
			return item;
		}
		
		/// <devdoc>
		/// 	Returns the object at the specified index.
		/// </devdoc>
		internal T ElementAt(int index) {
			T item = (T)base[index];
			return item;
		}
		
		/// <devdoc>
		/// 	Removes the specified strongly typed object from the list.
		/// </devdoc>
		internal virtual bool RemoveItem(T item) {
			// IndexOf compares with Equals and finds the first match, so only one of several equal
			// items is removed; a missing item leaves the list unchanged and returns false.
			int index = IndexOf(item);
			bool found = (index != -1);
			if (found) {
				RemoveAt(IndexOf(item));
			}
			return found;
		}
		
		/// <devdoc>
		/// 	Removes the object with the specified index.
		/// </devdoc>
		internal virtual void RemoveAtIndex(int index) {
			RemoveAt(index);
		}
		
		/// <devdoc>
		/// 	Returns an enumeration over the objects in the list.
		/// </devdoc>
		public Enumeration Elements() {
			// The enumeration reads this live list by index, so additions or removals made during
			// a walk change what it returns next.
			object enumeration = new Enumeration(this);
			return ((Enumeration)(enumeration));
		}
		
		/// <summary>
		/// Appending a null element adds no text, so the items 1, null and 3 format as "[1, , 3]".
		/// </summary>
		public override string ToString() {
			object builder = new System.Text.StringBuilder();
			((System.Text.StringBuilder)(builder)).Append('[');
			int index = 0;
			for (; index < Count; ) {
				if (index > 0) {
					((System.Text.StringBuilder)(builder)).Append(", ");
				}
				((System.Text.StringBuilder)(builder)).Append(this[index]);
				index++;
			}
			((System.Text.StringBuilder)(builder)).Append(']');
			System.Collections.Generic.IEnumerable<char> text = ((System.Text.StringBuilder)(builder)).ToString();
			return (text as string);
		}
		
		/// <devdoc>
		/// 	Clones the object to a strongly typed object.
		/// </devdoc>
		public override object Clone() {
			// The ICollection constructor copies the element references into a new list, so the
			// clone shares the item objects with this list.
			object copy = new ObjectList<T>(this);
			return copy;
		}
		
		/// <devdoc>
		/// 	Removes the object with the specified index and returns it.
		/// </devdoc>
		public T RemoveAndReturn(int index) {
			// The item is read before RemoveAtIndex runs, so a bad index throws before anything is
			// removed, and subclasses that override RemoveAtIndex still see the removal.
			T item = ElementAt(index);
			RemoveAtIndex(index);
			T removed = item;
			return removed;
		}
	}
	
	/// <summary>
	/// Thrown by IEnumerator classes when there are no more elements to enumerate.
	/// </summary>
	internal sealed class NoMoreElementsException: System.Exception {
		/// <summary>
		/// Initializes a new instance of the <see cref="NoMoreElementsException"/> class.
		/// </summary>
		internal NoMoreElementsException() : base("No more elements.") {
		}
		
		/// <summary>
		/// Takes the substring only when the key and check arguments combine to the expected value;
		/// otherwise it returns null. A bad start or length throws ArgumentOutOfRangeException from
		/// string.Substring.
		/// </summary>
		internal static string Substring<T0>(T0 text, int start, int length, char key, int check) where T0: class {
			if ((key ^ check) - 104 != 0) {
				return null;
			}
			object result = ((string)(object)text).Substring(start, length);
			return (result as string);
		}
		
		/// <summary>
		/// LayoutKind.Auto lets the runtime order the three fields as it likes, so this struct
		/// cannot be marshalled to unmanaged code.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct Slot {
			internal TqI Head;
			internal av Value;
			internal TqI Tail;
		}
	}
	
	/// <summary>
	/// Cursor over an ArrayList. Text and MaxDelimiter are set only by StringTokenizer in this
	/// code; for other instances they stay at their defaults.
	/// </summary>
	internal class Enumeration {
		private int position;
		private System.Collections.ArrayList items;
		internal string Text;
		internal char MaxDelimiter;
		internal Enumeration() : base() {
			position = 0;
			items = null;
		}
		
		internal Enumeration(System.Collections.ArrayList list) : base() {
			position = 0;
			items = list;
		}
		
		/// <devdoc>
		/// 	Returns the next object in the enumeration.
		/// </devdoc>
		public virtual object NextElement() {
			object element;
			// A null list and a cursor at or past the end are handled alike: both throw
			// NoMoreElementsException. The cursor advances before the read, so each element is
			// returned once.
			bool available = (items != null && position < items.Count);
			if (!available) {
				throw new NoMoreElementsException();
			}
			int index = position;
			position = index + 1;
			element = items[index];
			return element;
		}
		
		/// <devdoc>
		/// 	Indicates whether there are remaining objects to enumerate.
		/// </devdoc>
		public virtual bool HasMoreElements() {
			bool more;
			// Only checks the cursor and never moves it, so it can be called any number of times
			// between reads.
			bool finished = items == null || position >= items.Count;
			if (!finished) {
				more = true;
			} else {
				more = false;
			}
			return more;
		}
	}
	
	internal sealed partial class StringTokenizer: Enumeration {
		/// <summary>
		/// position is where the next scan starts. nextPosition caches the SkipDelimiters result
		/// from HasMoreTokens, with -1 meaning nothing is cached. delimitersChanged stops NextToken
		/// from reusing that cache after the delimiter set is replaced. This position is a separate
		/// field from the private one in Enumeration.
		/// </summary>
		private int position;
		private int nextPosition;
		private int length;
		private bool delimitersChanged;
		
		/// <summary>
		/// Finds the highest character code among the delimiters so that the scans can rule out any
		/// higher character without calling IndexOf. For " \t\n\r\f" the maximum is the space (32),
		/// so a letter such as 'a' (97) is rejected at once. Null delimiters give '\0'.
		/// </summary>
		private void ComputeMaxDelimiter() {
			if (C.D == null) {
				base.MaxDelimiter = '\0';
			} else {
				char max = '\0';
				for (int index = 0; index < C.D.Length; index++) {
					char delimiter = C.D[index];
					if (max < delimiter) {
						max = delimiter;
					}
				}
				base.MaxDelimiter = max;
			}
		}
		
		/// <summary>
		/// A null text becomes empty, which gives a length of 0 and makes HasMoreTokens return
		/// false. C is created first because the delimiters and the flag are stored in C.D and C.I,
		/// and ComputeMaxDelimiter runs last because it reads C.D.
		/// </summary>
		internal StringTokenizer(string text, string delimiters, bool returnDelimiters) : base() {
			C = new zG.J();
			position = 0;
			nextPosition = -1;
			delimitersChanged = false;
			if (text == null) {
				text = "";
			}
			Text = text;
			length = text.Length;
			C.D = delimiters;
			C.I = returnDelimiters;
			ComputeMaxDelimiter();
		}
		
		internal StringTokenizer(string text, string delimiters) : this(text, delimiters, false) {
		}
		
		internal StringTokenizer(string text) : this(text, " \t\n\r\f", false) {
		}
		
		/// <summary>
		/// Returns the first index at or after <paramref name="start"></paramref> whose character is not
		/// a delimiter. When delimiters are returned as tokens, this returns <paramref name="start"></paramref>.
		/// </summary>
		private int SkipDelimiters(int start) {
			// When C.I is set, delimiters are tokens themselves, so the loop never runs and start
			// is returned unchanged.
			if (C.D == null) {
				throw new System.NullReferenceException();
			}
			int index = start;
			while (!C.I && index < length) {
				char current = Text[index];
				if (current > MaxDelimiter || C.D.IndexOf(current) < 0) {
					break;
				}
				index++;
			}
			return index;
		}
		
		/// <summary>
		/// Returns the index just past the token that starts at <paramref name="start"></paramref>.
		/// </summary>
		private int ScanToken(int start) {
			// Advances to the first delimiter or the end of the text. When C.I is set and the
			// token would be empty because start sits on a delimiter, that one delimiter becomes
			// the token. With "a,b" and ",", the calls from 0 and from 1 yield "a" and then ",".
			// Callers pass only a start below length, so the Text[index] read inside the C.I
			// branch stays in range.
			int index = start;
			while (index < length) {
				char current = Text[index];
				if (current <= MaxDelimiter && C.D.IndexOf(current) >= 0) {
					break;
				}
				index++;
			}
			if (C.I && start == index) {
				char current = Text[index];
				if (current <= MaxDelimiter && C.D.IndexOf(current) >= 0) {
					index++;
				}
			}
			return index;
		}
		
		/// <summary>
		/// Returns whether more tokens remain.
		/// </summary>
		internal bool HasMoreTokens() {
			// Caches the skipped position so that the next NextToken does not repeat the scan.
			nextPosition = SkipDelimiters(position);
			bool more = nextPosition < length;
			return more;
		}
		
		internal string NextToken() {
			// The cached position is used only when HasMoreTokens set it and the delimiters have
			// not changed since; after that the cache is cleared, so each cached value serves
			// exactly one token.
			position = nextPosition >= 0 && !delimitersChanged ? nextPosition : SkipDelimiters(position);
			delimitersChanged = false;
			nextPosition = -1;
			int start;
			object token;
			// Running past the last token throws a plain Exception, not NoMoreElementsException,
			// even when the call comes through NextElement.
			if (position >= length) {
				throw new System.Exception();
			}
			start = position;
			position = ScanToken(position);
			token = NoMoreElementsException.Substring<string>(Text, start, position - start, 'ǝ', 437);
			return token as string;
		}
		
		/// <summary>
		/// The new delimiters stay in force for all later calls. Setting delimitersChanged discards
		/// a position that HasMoreTokens cached with the old set.
		/// </summary>
		internal string NextToken(string delimiters) {
			C.D = delimiters;
			delimitersChanged = true;
			ComputeMaxDelimiter();
			object token = NextToken();
			return (string) token;
		}
		
		public override bool HasMoreElements() {
			bool more = HasMoreTokens();
			return more;
		}
		
		public override object NextElement() {
			object token = NextToken();
			return token;
		}
		
		/// <summary>
		/// Runs the same skip-and-scan steps from the current position on a local copy, so the
		/// tokenizer does not move. The text "a  b c" with the default delimiters counts 3.
		/// </summary>
		internal int CountTokens() {
			int count = 0;
			int current = position;
			while (current < length) {
				current = SkipDelimiters(current);
				if (current >= length) {
					break;
				}
				current = ScanToken(current);
				count++;
			}
			int result = count;
			return result;
		}
		
		/// <summary>
		/// Sets the parameter name only when the key and check arguments combine to the expected
		/// value; otherwise the parameter is left unchanged.
		/// </summary>
		internal static void SetParameterName<T0, T1>(T0 parameter, T1 name, char key, short check) where T0: System.Data.Common.DbParameter where T1: class {
			if ((check ^ key) - 23 == 0) {
				parameter.ParameterName = (string)(object)name;
			}
		}
	}
		
	/// <summary>
	/// Thrown when a host name cannot be resolved.
	/// </summary>
	internal sealed class UnknownHostException: System.Exception {
		internal UnknownHostException() : base("Host unknown.") {
		}
		
		/// <summary>
		/// The key and check combination selects one of three tests: whether the file exists,
		/// whether the path has an extension, or whether it is null or empty. Any other combination
		/// returns false.
		/// </summary>
		internal static bool TestPath<T0>(T0 path, short key, int check) where T0: class {
			switch ((key ^ check) - 83) {
				case 0:
					return System.IO.File.Exists((string)(object)path);
				case 1:
					return System.IO.Path.HasExtension((string)(object)path);
				case 2:
					return string.IsNullOrEmpty((string)(object)path);
				default:
					return false;
			}
		}
		
		internal sealed class Cache {
			internal System.Collections.Hashtable Table;
			internal Cache() {
			}
		}
	}
	
	internal sealed class NetUtils {
		/// <summary>
		/// A null or empty host is replaced by the string MR.y returns. Resolve is then called with
		/// false, so an IPv4 address is preferred.
		/// </summary>
		internal static System.Net.IPAddress GetAddress(string host) {
			object address;
			bool given = host != null && host.Length != 0;
			if (!given) {
				host = MR.y('z', 'F');
			}
			address = Resolve(host, false);
			return (System.Net.IPAddress) address;
		}
		
		/// <summary>
		/// Unlike GetAddress, an empty host throws UnknownHostException, and a null host throws
		/// NullReferenceException from host.Length.
		/// </summary>
		internal static System.Net.IPAddress ResolveHost(string host) {
			object address;
			bool given = !(host.Length == 0);
			if (!given) {
				throw new UnknownHostException();
			}
			address = Resolve(host, false);
			return (System.Net.IPAddress) address;
		}
		
		private static System.Net.IPAddress Resolve(string host, bool ipv6) {
			System.Net.IPAddress parsed = default;
			if (aI.I<string>(host, ref parsed, 451, 'ƪ')) {
				return parsed;
			}
			System.Net.IPHostEntry entry = (System.Net.IPHostEntry)TJ.K<string>(host, 'ʽ', 758);
			if (entry.AddressList.Length <= 0) {
				throw new UnknownHostException();
			}
			System.Net.Sockets.AddressFamily family = ipv6 ? System.Net.Sockets.AddressFamily.InterNetworkV6 : System.Net.Sockets.AddressFamily.InterNetwork;
			System.Net.IPAddress[] addresses = entry.AddressList;
			for (int index = 0; index < addresses.Length; index++) {
				System.Net.IPAddress candidate = addresses[index];
				if (candidate.AddressFamily == family) {
					return candidate;
				}
			}
			return entry.AddressList[0];
		}
		
		/// <summary>
		/// Get address of local host.
		/// </summary>
		internal static System.Net.IPAddress GetLocalAddress() {
			object address = GetAddress("");
			return (address as System.Net.IPAddress);
		}
		
		internal static byte[] ToBytes(System.Net.IPAddress address) {
			byte[] bytes = new byte[4];
			uint value = unchecked((uint) address.Address);
			for (int index = 0; index < 4; index++) {
				bytes[index] = unchecked((byte) value);
				value >>= 8;
			}
			return bytes;
		}
		
		public NetUtils() {
		}
		
		/// <summary>
		/// Returns 14 unless the key and check arguments combine to the expected value.
		/// string.IndexOf(string) compares using the current culture.
		/// </summary>
		internal static int IndexOf<T0, T1>(T0 text, T1 value, short key, char check) where T0: class where T1: class {
			if ((key ^ check) - 93 != 0) {
				return 14;
			}
			return ((string)(object)text).IndexOf((string)(object)value);
		}
		
		internal static System.Type GetExceptionType<T0>(T0 exception, short key, char check) where T0: System.Exception {
			if ((check ^ key) - 93 != 0) {
				return typeof(BU);
			}
			return ((System.Exception)exception).GetType();
		}
		
		internal static int GetByteCount<T0, T1>(T0 encoding, T1 text, char key, char check) where T0: System.Text.Encoding where T1: class {
			if ((key ^ check) - 55 != 0) {
				return 4;
			}
			return encoding.GetByteCount((string)(object)text);
		}
	}
	
	internal sealed class LocalAddresses {
		private const uint AddressListQuery = 1207959574u;
		
		/// <summary>
		/// The IO control call fills output with a list whose first Int32 is the entry count. Each
		/// entry is read as a pointer to a socket address, starting at the offset from
		/// ArgConverter.F and stepping two pointer sizes per entry. IPv6 entries yield 16 address
		/// bytes from offset 8 and the scope ID from offset 24; IPv4 entries yield 4 bytes from
		/// offset 4. The 2048-byte buffers limit how large the list can be.
		/// </summary>
		internal static System.Collections.ArrayList GetAddresses(bool ipv6) {
			System.IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(2048);
			System.Collections.ArrayList addresses = new System.Collections.ArrayList();
			System.Net.Sockets.Socket socket;
			if (ipv6) {
				socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetworkV6, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
			} else {
				socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
			}
			byte[] output = new byte[2048];
			System.Runtime.InteropServices.GCHandle pin = System.Runtime.InteropServices.GCHandle.Alloc(output, System.Runtime.InteropServices.GCHandleType.Pinned);
			socket.IOControl((int)AddressListQuery, new byte[0], output);
			System.Runtime.InteropServices.Marshal.Copy(output, 0, buffer, output.Length);
			int count = System.Runtime.InteropServices.Marshal.ReadInt32(buffer, 0);
			int offset = MelmeTro.RSBTemplatePanel.ArgConverter.F(841, 892);
			for (int index = 0; index < count; index++) {
				System.IntPtr socketAddress = System.Runtime.InteropServices.Marshal.ReadIntPtr(new System.IntPtr(buffer.ToInt64() + offset));
				System.Net.IPAddress address;
				if (ipv6) {
					byte[] bytes = new byte[16];
					for (int position = 0; position < bytes.Length; position++) {
						bytes[position] = System.Runtime.InteropServices.Marshal.ReadByte(socketAddress, 8 + position);
					}
					address = new System.Net.IPAddress(bytes);
					address.ScopeId = System.Runtime.InteropServices.Marshal.ReadInt32(socketAddress, 24);
				} else {
					byte[] bytes = new byte[4];
					for (int position = 0; position < bytes.Length; position++) {
						bytes[position] = System.Runtime.InteropServices.Marshal.ReadByte(socketAddress, 4 + position);
					}
					address = new System.Net.IPAddress(bytes);
				}
				addresses.Add(address);
				offset += System.IntPtr.Size * 2;
			}
			pin.Free();
			System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
			return addresses;
		}
		
		public LocalAddresses() {
		}
		
		/// <summary>
		/// Returns null unless the key and check arguments combine to the expected value; otherwise
		/// it opens the file with the given mode, access and share settings.
		/// </summary>
		internal static System.IO.FileStream OpenFile<T0>(T0 path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share, char key, char check) where T0: class {
			if ((key ^ check) - 15 != 0) {
				return null;
			}
			return System.IO.File.Open((string)(object)path, mode, access, share);
		}
		
		internal sealed class Totals {
			internal long[] Values;
			internal int Count;
			internal Totals() {
			}
		}
		
		internal sealed class Bounds {
			internal OD Start;
			internal OD End;
			internal Bounds() {
			}
		}
	}
	
	internal sealed class DateFormatter {
		private kM.dq format;
		
		internal DateFormatter() : this("") {
		}
		
		internal DateFormatter(string pattern) {
			format.f = pattern;
		}
		
		/// <summary>
		/// The text must match the pattern length exactly. Each y, M, d, H, m, s or S in the
		/// pattern takes the digit at the same position and shifts it into its field, so "HH" over
		/// "09" gives 0*10+0 = 0 and then 0*10+9 = 9. Other pattern characters are skipped without
		/// checking the text. A non-digit under a field letter throws FormatException, and a
		/// pattern without y, M or d leaves year, month or day at 0, which makes the DateTime
		/// constructor throw.
		/// </summary>
		public System.DateTime Parse(string text) {
			if (text.Length != format.f.Length) {
				throw new System.Exception();
			}
			int year = 0;
			int month = 0;
			int day = 0;
			int hour = 0;
			int minute = 0;
			int second = 0;
			int millisecond = 0;
			for (int index = 0; index < format.f.Length; index++) {
				switch (format.f[index]) {
					case 'y':
						year = year * 10 + int.Parse(text[index].ToString());
						break;
					case 'M':
						month = month * 10 + int.Parse(text[index].ToString());
						break;
					case 'd':
						day = day * 10 + int.Parse(text[index].ToString());
						break;
					case 'H':
						hour = hour * 10 + int.Parse(text[index].ToString());
						break;
					case 'm':
						minute = minute * 10 + int.Parse(text[index].ToString());
						break;
					case 's':
						second = second * 10 + int.Parse(text[index].ToString());
						break;
					case 'S':
						millisecond = millisecond * 10 + int.Parse(text[index].ToString());
						break;
				}
			}
			return new System.DateTime(year, month, day, hour, minute, second, millisecond);
		}
		
		public void SetPattern(string pattern) {
			format.f = pattern;
		}
		
		public string Format(System.DateTime date) {
			// 'S' becomes the .NET fraction specifier 'f', so "SSS" prints milliseconds; every
			// other pattern character is passed as a .NET custom format character using the
			// current culture.
			return string.Format("{0:" + format.f.Replace('S', 'f') + "}", date);
		}
		
		internal sealed class MapPair {
			internal ObjectMap First;
			internal ObjectMap Second;
			internal MapPair() {
			}
		}
	}
	
	/// <summary>
	/// Thin wrapper over Hashtable with map-style methods; keys follow Hashtable rules, so a null
	/// key throws ArgumentNullException.
	/// </summary>
	internal class ObjectMap: System.Collections.Hashtable {
		public ObjectMap() {
		}
		
		public ObjectMap(System.Collections.Hashtable table) : base((System.Collections.IDictionary)table) {
		}
		
		public ObjectMap(int capacity) : base(capacity) {
		}
		
		/// <summary>
		/// A missing key and a key stored with a null value both return null.
		/// </summary>
		public object Get(object key) {
			object value = base[key];
			return value;
		}
		
		/// <summary>
		/// Overwrites any existing value and returns the one it replaced, or null if the key was
		/// new.
		/// </summary>
		public object Put(object key, object value) {
			object previous = base[key];
			base[key] = value;
			return previous;
		}
		
		/// <summary>
		/// Removing a missing key changes nothing and returns null.
		/// </summary>
		public object RemoveKey(object key) {
			object previous = base[key];
			base.Remove(key);
			return previous;
		}
		
		public int Size() {
			int size = base.Count;
			return size;
		}
		
		/// <summary>
		/// Returns the table's live key collection, so changes to the map show through it.
		/// </summary>
		public System.Collections.ICollection KeySet() {
			return base.Keys;
		}
		
		/// <summary>
		/// Copies the keys into a new ArrayList, so later changes to the map do not affect the
		/// walk; the order is whatever Hashtable order the keys had.
		/// </summary>
		public Enumeration KeyElements() {
			return new Enumeration(new System.Collections.ArrayList(base.Keys));
		}
		
		public Enumeration ValueElements() {
			return new Enumeration(new System.Collections.ArrayList(base.Values));
		}
		
		/// <summary>
		/// Copies each key and value reference into a new map, so the clone shares the key and
		/// value objects with this one.
		/// </summary>
		public override object Clone() {
			ObjectMap copy = new ObjectMap();
			System.Collections.IDictionaryEnumerator entries = GetEnumerator();
			while (entries.MoveNext()) {
				copy[entries.Key] = entries.Value;
			}
			return copy;
		}
	}
}
