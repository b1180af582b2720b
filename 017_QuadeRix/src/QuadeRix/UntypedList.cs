using System.Text;
using System;
using System.Collections;
using System.Collections.Generic;
namespace QuadeRix
{
	public class UntypedList : ArrayList
	{
		#region Constructors
		public UntypedList()
		{
		}
		public UntypedList(ICollection a) : base (a)
		{
		}
		public UntypedList(int a) : base (a)
		{
		}
		#endregion
		#region Properties
		#endregion
		#region Methods
		internal int CountItems()
		{
			int a = Pop3Connection.CountItems<ArrayList>(this, 212, '\u0098');
			return a;
		}
		internal void TruncateAt(int a)
		{
			if (a < Pop3Connection.CountItems<ArrayList>(this, 186, '\u00f6'))
			{
				FileAttributeHelper.RemoveItems<ArrayList>(this, a, Pop3Connection.CountItems<ArrayList>(this, 445, 'Ǳ') - a, '\u00a7', 225);
			}
			else
			{
				while (a > Count)
				{
					SessionHandler.CollectState<ArrayList, object>(this, null, 374, 275);
				}
			}
		}
		internal virtual void InsertValue(object a, int d)
		{
			OutputStreamBase.InsertAt<ArrayList, object>(this, d, a, '\u00a5', '\u00c6');
		}
		internal virtual void Push(object a)
		{
			SessionHandler.CollectState<ArrayList, object>(this, a, 175, 202);
		}
		internal virtual void AppendAll(ICollection a)
		{
			ExtensionSetEncoder.AppendAll<ArrayList, ICollection>(this, a, 32, 56);
		}
		internal virtual void InsertValueAt(int a, object d)
		{
			InsertValue(d, a);
		}
		internal virtual void InsertItemAt(int a, object d)
		{
			InsertItem(d, a);
		}
		internal virtual void InsertItem(object a, int d)
		{
			OutputStreamBase.InsertAt<ArrayList, object>(this, d, a, 'ɟ', 'Ȼ');
		}
		internal object Pop()
		{
			if (Pop3Connection.CountItems<ArrayList>(this, 930, 'Ϯ') == 0)
			{
				throw new Exception();
			}
			object a = this[Pop3Connection.CountItems<ArrayList>(this, 389, 'ǉ') - 1];
			return a;
		}
		internal bool IsEmpty()
		{
			bool a = Pop3Connection.CountItems<ArrayList>(this, 220, '\u0090') == 0;
			return a;
		}
		internal object GetAt(int a)
		{
			object d = ListItemGetter.GetItem<ArrayList>(this, a, 'G', 118);
			return d;
		}
		internal object PeekAt(int a)
		{
			object d = ListItemGetter.GetItem<ArrayList>(this, a, '˸', 713);
			return d;
		}
		internal virtual bool RemoveItem(object a)
		{
			int d = ListIndexer.IndexOfItem<object, ArrayList>(this, a, 166, '\u00f8');
			bool f = d != -1;
			bool h;
			if (f)
			{
				BusException.RemoveItemAt<ArrayList>(this, d, 'ɴ', 'Ȳ');
			}
			h = f;
			return h;
		}
		internal virtual void RemoveIndex(int a)
		{
			BusException.RemoveItemAt<ArrayList>(this, a, 'K', '\r');
		}
		public ListCursor GetIterator()
		{
			ListCursor a = new ListCursor(this);
			return a;
		}
		public override string ToString()
		{
			StringBuilder a = new StringBuilder();
			Worksheet.RowColumnFormats.ColumnInfo.AppendChar<StringBuilder>(a, '[', 462, 462);
			for (int d = 0; d < Count; d++)
			{
				if (d > 0)
				{
					ExcelSession.AppendText<StringBuilder, string>(a, ", ", 576, 568);
				}
				ExcelSession.AppendText<StringBuilder, string>(a, Convert.ToString(ListItemGetter.GetItem<ArrayList>(this, d, 'Ő', 353)), 1017, 897);
			}
			a.Append(']');
			object f = a.ToString();
			return f as string;
		}
		public override object Clone()
		{
			UntypedList a = new UntypedList(this);
			return a;
		}
		#endregion
		/// <summary>A cursor over the items (GetIterator).</summary>
		public ListCursor n() { return GetIterator(); }
	}
	public class TypedList<T> : ArrayList
	{
		#region Constructors
		public TypedList()
		{
		}
		public TypedList(ICollection a) : base (a)
		{
		}
		public TypedList(int a) : base (a)
		{
		}
		#endregion
		#region Properties
		#endregion
		#region Methods
		internal int CountItems()
		{
			int a = Pop3Connection.CountItems<ArrayList>(this, 777, 'ͅ');
			return a;
		}
		internal void TruncateAt(int a)
		{
			if (a < Pop3Connection.CountItems<ArrayList>(this, 701, '˱'))
			{
				FileAttributeHelper.RemoveItems<ArrayList>(this, a, Pop3Connection.CountItems<ArrayList>(this, 748, 'ʠ') - a, '\u00bd', 251);
			}
			else
			{
				while (a > Count)
				{
					SessionHandler.CollectState<ArrayList, object>(this, null, 933, 960);
				}
			}
		}
		internal virtual void InsertValue(T a, int d)
		{
			OutputStreamBase.InsertAt<ArrayList, object>(this, d, a, 'ʴ', '˗');
		}
		internal virtual void Push(T a)
		{
			SessionHandler.CollectState<ArrayList, object>(this, a, 22, 115);
		}
		internal virtual void AppendAll(ICollection a)
		{
			ExtensionSetEncoder.AppendAll<ArrayList, ICollection>(this, a, 1022, 998);
		}
		internal virtual void InsertItemAt(int a, T d)
		{
			InsertValue(d, a);
		}
		internal virtual void InsertItem(T a, int d)
		{
			OutputStreamBase.InsertAt<ArrayList, object>(this, d, a, 'Ģ', 'ņ');
		}
		internal T Pop()
		{
			if (Pop3Connection.CountItems<ArrayList>(this, 398, 'ǂ') == 0)
			{
				throw new Exception();
			}
			T a = (T) this[Pop3Connection.CountItems<ArrayList>(this, 242, '\u00be') - 1];
			return a;
		}
		internal bool IsEmpty()
		{
			bool a = Pop3Connection.CountItems<ArrayList>(this, 687, 'ˣ') == 0;
			return a;
		}
		internal T GetAt(int a)
		{
			T d = (T) ListItemGetter.GetItem<ArrayList>(this, a, 'Ɛ', 417);
			return d;
		}
		internal T PeekAt(int a)
		{
			T d = (T) ListItemGetter.GetItem<ArrayList>(this, a, 'ȋ', 570);
			return d;
		}
		internal virtual bool Remove(T a)
		{
			int d = ListIndexer.IndexOfItem<object, ArrayList>(this, a, 604, 'Ȃ');
			bool f = d != -1;
			bool h;
			if (f)
			{
				BusException.RemoveItemAt<ArrayList>(this, d, '\u001A', '\\');
			}
			h = f;
			return h;
		}
		internal virtual void RemoveIndex(int a)
		{
			BusException.RemoveItemAt<ArrayList>(this, a, '\u00a3', '\u00e5');
		}
		public ListCursor GetIterator()
		{
			ListCursor q = new ListCursor(this);
			return q;
		}
		public override string ToString()
		{
			StringBuilder q = new StringBuilder();
			Worksheet.RowColumnFormats.ColumnInfo.AppendChar<StringBuilder>(q, '[', 174, 174);
			for (int a = 0; a < Count; a++)
			{
				if (a > 0)
				{
					ExcelSession.AppendText<StringBuilder, string>(q, ", ", 135, 255);
				}
				ExcelSession.AppendText<StringBuilder, string>(q, Convert.ToString(ListItemGetter.GetItem<ArrayList>(this, a, 'ŉ', 376)), 533, 621);
			}
			q.Append(']');
			object f = q.ToString();
			return (string)f;
		}
		public override object Clone()
		{
			TypedList<T> q = new TypedList<T>(this);
			return q;
		}
		public T TakeAt(int a)
		{
			T q = PeekAt(a);
			RemoveIndex(a);
			T d = q;
			return d;
		}
		#endregion
	}
	sealed internal class NoMoreElementsException : Exception
	{
		#region Constructors
		internal NoMoreElementsException() : base ("No more elements.")
		{
		}
		#endregion
		#region Methods
		internal static bool TryParseAddress<T0>(T0 a, ref System.Net.IPAddress b, int d, char f) where T0 : class
		{
			bool h = System.Net.IPAddress.TryParse((string)(object) a, out b);
			return h;
		}
		#endregion
	}
	public class ListCursor
	{
		sealed internal class BufferState
		{
			internal bool[] usedFlags;
			internal char[] inputChars;
			internal char[] outputChars;
			internal char[] codeChars;
			internal int[] lengthCodes;
			internal int[] distanceCodes;
			internal int bitPosition;
			internal int[] literalCodes;
			internal int codeCount;
			internal int distanceCount;
			internal int hashMask;
			internal int hashShift;
			internal int bufferEnd;
			internal StreamWrapper stream;
		}
		#region Fields
		internal int NextIndex;
		internal int Limit;
		internal string delimiters;
		internal bool returnDelimiters;
		private MelmeTro.includes.excelPortSettingsForm_rst.FileListState state = new MelmeTro.includes.excelPortSettingsForm_rst.FileListState();
		#endregion
		#region Constructors
		internal ListCursor()
		{
			state.Index = 0;
			state.Items = null;
		}
		internal ListCursor(ArrayList a)
		{
			state.Index = 0;
			state.Items = a;
		}
		#endregion
		#region Properties
		#endregion
		#region Methods
		public virtual object Next()
		{
			if ((state.Items == null) || (state.Index > Pop3Connection.CountItems<ArrayList>(state.Items, 582, 'Ȋ')))
			{
				throw new NoMoreElementsException();
			}
			object a = ListItemGetter.GetItem<ArrayList>(state.Items, state.Index++, '\u00ca', 251);
			return a;
		}
		public virtual bool HasNext()
		{
			bool a;
			a = state.Items != null && state.Index < Pop3Connection.CountItems<ArrayList>(state.Items, 347, 'ė');
			return a;
		}
		internal static string GetUserName<T0>(T0 a, short b, char d) where T0 : nsoftware.Sys.Internal.Public.RASCREDENTIALS
		{
			object h = ((nsoftware.Sys.Internal.Public.RASCREDENTIALS) a).szUserName;
			return (string) h;
		}
		internal static bool SetCertificateProperty(System.IntPtr a, uint b, uint d, char[] f, short h, char j)
		{
			bool m = nsoftware.Sys.Internal.Public.WinSSL.CertSetCertificateContextProperty(a, b, d, f);
			return m;
		}
		#endregion
	}
	sealed internal class StringTokenizer : ListCursor
	{
		sealed internal class TokenState
		{
			internal DynamicBlock savedIndex;
		}
		#region Fields
		private int currentPosition;
		private string text;
		private bool delimitersChanged;
		private char maxDelimiter;
		#endregion
		#region Constructors
		internal StringTokenizer(string a, string d, bool f)
		{
			currentPosition = 0;
			NextIndex = -1;
			delimitersChanged = false;
			if (a == null)
			{
				a = "";
			}
			text = a;
			Limit = a.Length;
			delimiters = d;
			returnDelimiters = f;
			UpdateMaxDelimiter();
		}
		internal StringTokenizer(string a, string d) : this (a, d, false)
		{
		}
		internal StringTokenizer(string a) : this (a, " \t\n\r\u000C", false)
		{
		}
		#endregion
		#region Methods
		private int SkipDelimiters(int a)
		{
			if (delimiters == null)
			{
				throw new NullReferenceException();
			}
			int q = a;
			while (!returnDelimiters && q < Limit)
			{
				char q2 = DotStuffedReader.CharAt<string>(text, q, '̦', 822);
				if (q2 > maxDelimiter || SocketSupport.IndexOfChar<string>(delimiters, q2, 1017, 959) < 0)
				{
					break;
				}
				++q;
			}
			int d = q;
			return d;
		}
		private int ScanToken(int a)
		{
			int q = a;
			while (q < Limit)
			{
				char q2 = DotStuffedReader.CharAt<string>(text, q, 'ƭ', 445);
				if (q2 <= maxDelimiter && SocketSupport.IndexOfChar<string>(delimiters, q2, 805, 867) >= 0)
				{
					break;
				}
				++q;
			}
			if (returnDelimiters && a == q)
			{
				char m = DotStuffedReader.CharAt<string>(text, q, '\u0081', 145);
				if (m <= maxDelimiter && SocketSupport.IndexOfChar<string>(delimiters, m, 743, 673) >= 0)
				{
					++q;
				}
			}
			int f = q;
			return f;
		}
		internal bool HasMoreTokens()
		{
			NextIndex = SkipDelimiters(currentPosition);
			bool a = NextIndex < Limit;
			return a;
		}
		internal string NextToken()
		{
			currentPosition = (NextIndex >= 0 && !delimitersChanged) ? NextIndex : SkipDelimiters(currentPosition);
			delimitersChanged = false;
			NextIndex = -1;
			if (currentPosition >= Limit)
			{
				throw new Exception();
			}
			int q = currentPosition;
			currentPosition = ScanToken(currentPosition);
			System.IConvertible d = MonthNameProvider.SubstringOf<string>(text, q, currentPosition - q, 51, 101);
			object f = d;
			return f as string;
		}
		internal string NextTokenWith(string a)
		{
			delimiters = a;
			delimitersChanged = true;
			UpdateMaxDelimiter();
			object d = NextToken();
			return (string) d;
		}
		private void UpdateMaxDelimiter()
		{
			if(delimiters == null)
			{
				this.maxDelimiter = '\0';
				return;
			}
			char minormis = '\0';
			for (int i = 0, iLen = delimiters.Length; i < iLen; i++)
			{
				char c = delimiters[i];
				if (minormis < c) minormis = c;
			}
			this.maxDelimiter = minormis;
		}
		public override bool HasNext()
		{
			bool q = HasMoreTokens();
			return q;
		}
		public override object Next()
		{
			object a = NextToken();
			return a;
		}
		internal int CountTokens()
		{
			int a = 0;
			int q = currentPosition;
			while (q < Limit)
			{
				q = SkipDelimiters(q);
				if (q >= Limit)
				{
					break;
				}
				q = ScanToken(q);
				++a;
				if (q >= Limit)
				{
					break;
				}
			}
			int d = a;
			return d;
		}
		#endregion
	}
	sealed internal class UnknownHostException : Exception
	{
		#region Constructors
		internal UnknownHostException() : base ("Host unknown.")
		{
		}
		#endregion
	}
	sealed internal class AddressResolver
	{
		#region Constructors
		public AddressResolver()
		{
		}
		#endregion
		#region Methods
		internal static System.Net.IPAddress Resolve(string a)
		{
			if (a == null || EncodeStream.GetStringLength<string>(a, 162, 149) == 0)
			{
				a = MelmeTro.status_rst.BuildHostToken(297, 334);
			}
			object q = ResolveAddress(a, false);
			return (System.Net.IPAddress) q;
		}
		internal static System.Net.IPAddress ResolveOrThrow(string a)
		{
			if (EncodeStream.GetStringLength<string>(a, 661, 674) == 0)
			{
				throw new UnknownHostException();
			}
			object q = ResolveAddress(a, false);
			return q as System.Net.IPAddress;
		}
		private static System.Net.IPAddress ResolveAddress(string a, bool b)
		{
			System.Net.IPAddress q = default(System.Net.IPAddress);
			if (NoMoreElementsException.TryParseAddress<string>(a, ref q, 736, '˱'))
			{
				return q;
			}
			object d = ElseElement.ResolveHost<string>(a, 330, 286);
			object f = OlapCubeCommand.GetHostAddresses<System.Net.IPHostEntry>((System.Net.IPHostEntry) d, '\u038B', 'ϼ');
			if (f != null && ((System.Net.IPAddress[]) f).Length > 0)
			{
				System.Net.IPAddress[] h = (System.Net.IPAddress[]) f;
				for (int i = 0; i < h.Length; i++)
				{
					System.Net.IPAddress j = h[i];
					if ((int) (MelmeTro.api.importProfiles_rsb.GetAddressFamily<System.Net.IPAddress>(j, 'e', '&')) == (b? 23 : 2))
					{
						return j;
					}
				}
				return ((System.Net.IPAddress[]) f)[0];
			}
			throw new UnknownHostException();
		}
		internal static System.Net.IPAddress ResolveLocal()
		{
			object a = Resolve("");
			return a as System.Net.IPAddress;
		}
		internal static byte[] ToBytes(System.Net.IPAddress a)
		{
			object f = new byte[4];
			uint d = (uint) SignedDataStructParser.GetAddressValue<System.Net.IPAddress>(a, 642, 644);
			for (int i = 0; i < 4; i++)
			{
				((byte[]) f)[i] = (byte) d;
				d >>= 8;
			}
			object h = f;
			return (byte[]) h;
		}
		#endregion
	}
	sealed internal class LocalAddresses
	{
		sealed internal class LocalContext
		{
			internal ISlotWriter owner;
		}
		#region Fields
		private const uint AddressListQuery = 1207959574;
		#endregion
		#region Methods
		internal static ArrayList GetLocalAddresses(bool a)
		{
			System.IntPtr d = HopRecord.AllocateNativeBlock(2048, 221, 191);
			ICloneable f = new ArrayList();
			object h;
			if (a)
			{
				h = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetworkV6, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
			}
			else
			{
				h = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
			}
			object i = new byte[2048];
			System.Runtime.InteropServices.GCHandle pin = System.Runtime.InteropServices.GCHandle.Alloc(i, System.Runtime.InteropServices.GCHandleType.Pinned);
			HttpConnectionFacade.PerformSocketControl<System.Net.Sockets.Socket>((System.Net.Sockets.Socket) h, 1207959574, new byte[0], (byte[]) i, '\u0099', '\u008F');
			bool j;
			LocalFileService.CopyBuffer((byte[]) i, 0, d, ((byte[]) i).Length, 176, '\u0098');
			int k = MySqlKeys.ReadInt32At(d, 0, 'Ɋ', 517);
			int m;
			int n;
			System.IntPtr o;
			for (m = 0, n = ProtocolHandler.ReadPointerSize('̾', 856); m < k; n += (int) System.IntPtr.Size * 2, m++)
			{
				o = BreakOutsideLoopException.ResolveCertHandle(new System.IntPtr(PointerSupport.PointerToLong(ref d, 'ˠ', 651) + n), 740, '˜');
				int p = MySqlKeys.ReadInt32At(d, n + ProtocolHandler.ReadPointerSize('θ', 990), '\u00be', 241);
				if (a)
				{
					object q = new byte[16];
					for (int r = 0; r < ((byte[]) q).Length; r++)
					{
						((byte[]) q)[r] = ConnectionWrapper4.ReadByteAt(o, 8 + r, '\u0002', 60);
					}
					h = new System.Net.IPAddress((byte[]) q);
					MelmeTro.includes.databaseSettingsFormEnd_rst.ApplyScopeId<System.Net.IPAddress>((System.Net.IPAddress) h, MySqlKeys.ReadInt32At(o, 24, 'ǁ', 398), 352, 'Ļ');
					j = ConnectionFacade5.ValuesEqual<object, object>(System.Net.IPAddress.IPv6Loopback, h as System.Net.IPAddress, 972, 917);
				}
				else
				{
					object q = new byte[4];
					for (int r = 0; r < ((byte[]) q).Length; r++)
					{
						((byte[]) q)[r] = ConnectionWrapper4.ReadByteAt(o, 4 + r, 'ʧ', 665);
					}
					h = new System.Net.IPAddress((byte[]) q);
				}
				((ArrayList) f).Add((System.Net.IPAddress) h);
			}
			pin.Free();
			System.Runtime.InteropServices.Marshal.FreeHGlobal(d);
			object s = (ArrayList) f;
			return (ArrayList) s;
		}
		#endregion
	}
	sealed internal class DateFormatter
	{
		#region Fields
		private string format;
		#endregion
		#region Constructors
		internal DateFormatter() : this ("")
		{
		}
		internal DateFormatter(string a)
		{
			format = "";
			format = a;
		}
		#endregion
		#region Methods
		public DateTime Parse(string a)
		{
			if (EncodeStream.GetStringLength<string>(a, 285, 298) != EncodeStream.GetStringLength<string>(format, 1007, 984))
			{
				throw new Exception();
			}
			int q = 0;
			int d = 0;
			int f = 0;
			int h = 0;
			int i = 0;
			int j = 0;
			int m = 0;
			int n = 0;
			for (int o = 0; o < format.Length; o++)
			{
				char p = DotStuffedReader.CharAt<string>(format, n, '̰', 800);
				char q2 = p;
				switch (q2)
				{
					case 'y':
					q = q * 10 + NumberParser.ParseIntValue<string>(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) DotStuffedReader.CharAt<string>(a, n, 'ϼ', 1004), 857, 852), 9, 88);
					break;
					case 'M':
					d = d * 10 + NumberParser.ParseIntValue<string>(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) DotStuffedReader.CharAt<string>(a, n, 'ĩ', 313), 582, 587), 221, 140);
					break;
					case 'd':
					f = f * 10 + NumberParser.ParseIntValue<string>(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) DotStuffedReader.CharAt<string>(a, n, 'Ƕ', 486), 348, 337), 22, 71);
					break;
					case 'H':
					h = h * 10 + NumberParser.ParseIntValue<string>(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) DotStuffedReader.CharAt<string>(a, n, 'Ě', 266), 589, 576), 779, 858);
					break;
					case 'm':
					i = i * 10 + NumberParser.ParseIntValue<string>(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) DotStuffedReader.CharAt<string>(a, n, 'ȓ', 515), 5, 8), 76, 29);
					break;
					case 's':
					j = j * 10 + int.Parse("" + a[n]);
					break;
					case 'S':
					m = m * 10 + int.Parse("" + a[n]);
					break;
				}
				n++;
			}
			object q3 = new DateTime(q, d, f, h, i, j, m);
			return (DateTime) q3;
		}
		public void SetFormat(string a)
		{
			format = a;
		}
		public string Format(DateTime a)
		{
			object q = string.Format(TransferPump.ReplaceText<string, string, string>("{0:", ServiceClient.ReplaceCharacters<string>(format, 'S', 'f', 553, 'ȁ'), "}", 'ɘ', 'ɓ'), (object) a);
			return q as string;
		}
		#endregion
	}
	public class ObjectTable : Hashtable
	{	
		#region Methods
		public ObjectTable() : base (){}
		public ObjectTable(Hashtable a) : base ((IDictionary) a){}
		public ObjectTable(int a) : base (a){}
		public object Get(object a)
		{
			object q = this[a];
			return q;
		}
		public object Set(object a, object d)
		{
			object q = this[a];
			this[a] = d;
			object f = q;
			return f;
		}
		public object RemoveKey(object a)
		{
			object q = this[a];
			Remove(a);
			object d = q;
			return d;
		}
		public int CountEntries()
		{
			int q = Count;
			return q;
		}
		public ICollection GetKeys()
		{
			object a = Keys;
			return (ICollection) a;
		}
		public ListCursor KeyList()
		{
			object a = new ListCursor(new ArrayList(Keys));
			object d = (ListCursor) a;
			return d as ListCursor;
		}
		public ListCursor ValueList()
		{
			object a = new ListCursor(new ArrayList(Values));
			object d = (ListCursor) a;
			return (ListCursor) d;
		}
		public override object Clone()
		{
			object a = new ObjectTable();
			IEnumerator d = PrivateKeyCodec.OpenEntries<Hashtable>(this, 'ŵ', 282);
			while (((IDictionaryEnumerator) d).MoveNext())
			{
				SolviTiaion3.PutEntry<Hashtable, object, object>(a as ObjectTable, ((IDictionaryEnumerator) d).Key, ((IDictionaryEnumerator) d).Value, 915, 1014);
			}
			object q = a as ObjectTable;
			return q;
		}
		#endregion

		public object k(object a) { return Get(a); }
		public object b(object a, object d) { return Set(a, d); }
		public object E(object a) { return RemoveKey(a); }
		public ListCursor D() { return KeyList(); }
		public ICollection U() { return GetKeys(); }
		public int q() { return CountEntries(); }
	}
	/// <summary>
	/// Represents a collection of certain strongly typed key-and-value pairs that are organized based on
	///  the hash code of the key.
	/// </summary>
	public class TypedTable<TKey, TValue> : Hashtable
	{
		#region Methods
		public TValue Get(TKey a)
		{
			TValue q = (TValue) this[(object) a];
			return q;
		}
		public TValue Put(TKey a, TValue d)
		{
			object f = this[(object) a];
			this[(object) a] = (object) d;
			TValue h, j;
			if (f != null)
			{
				j = (TValue) f;
			}
			else
			{
				TValue i;
				i = default(TValue);
				j = i;
			}
			h = j;
			return h;
		}
		public TValue RemoveAndGet(TKey a)
		{
			TValue q = (TValue) this[(object) a];
			Remove((object) a);
			TValue d = q;
			return d;
		}
		public int CountEntries()
		{
			int q = Count;
			return q;
		}
		public ICollection GetKeys()
		{
			object q = Keys;
			return (ICollection) q;
		}
		public ListCursor KeyList()
		{
			object q = new ListCursor(new ArrayList(Keys));
			object d = (ListCursor) q;
			return d as ListCursor;
		}
		public System.Collections.Generic.ICollection<TKey> KeyCollection()
		{
			List<TKey> q = new List<TKey>();
			foreach (TKey d in Keys)
			{
				q.Add((TKey) d);
			}
			object f = q as List<TKey>;
			return f as System.Collections.Generic.ICollection<TKey>;
		}
		public System.Collections.Generic.ICollection<TValue> ValueCollection()
		{
			List<TValue> q = new List<TValue>();
			foreach (TValue d in Values)
			{
				q.Add((TValue) d);
			}
			object f = q;
			return f as System.Collections.Generic.ICollection<TValue>;
		}
		#endregion
	}
}
