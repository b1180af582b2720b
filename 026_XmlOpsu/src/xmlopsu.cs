/*
 * Provides small collection, string and text-building utilities, plus one-line forwarding helpers
 * over framework, socket and Windows certificate calls. PropertyTable and ObjectList2 extend
 * Hashtable and ArrayList. PropertyTable hands out its keys through an ItemCursor, which walks a
 * snapshot ArrayList by position. StringSplitter splits and slices text and turns text into bytes,
 * choosing an encoding by name or falling back to a default Encoding. TextBuilder passes that same
 * default Encoding along with appended byte ranges, and its ToBytes encodes with it. TypedList
 * wraps a generic List and is walked by ItemEnumerator2, which reads it through its indexer one
 * index at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;


namespace XmlOpsu {

	/// <summary>
	/// Assembly-level attribute carrying a Title and an Author, each defaulting to the empty string
	/// rather than null; its static members are thin wrappers over single framework calls.
	/// </summary>
	[System.AttributeUsage(System.AttributeTargets.Assembly)] 
	public class AssemblyMetadataAttribute : System.Attribute
	{
		public string Title
		{
		get
		{ return title; }
		set
		{ title = value; }
		}
		public string Author
		{
		get
		{ return this.author; }
		set
		{ this.author = value; }
		}
		private string title = "";
		private string reserved = "";
		private string author = "";
		internal static StringBuilder AppendChar(StringBuilder builder, char value, int key1, int key2){ return builder.Append(value); }
		internal static byte[] GetIV(SymmetricAlgorithm algorithm, int key1, int key2){ return algorithm.IV; }
		internal static void WriteByteTo(Stream stream, byte value, int key1, int key2){ stream.WriteByte(value); }
		/// <summary>
		/// Returns the sign of string.Compare: negative when first sorts before second, zero when
		/// they are equal under the chosen case rule, positive otherwise; a null string sorts
		/// before any non-null string.
		/// </summary>
		internal static int CompareStrings(string first, string second, bool ignoreCase, int key1, int key2){ return string.Compare(first, second, ignoreCase); }
		/// <summary>
		/// Trim removes leading and trailing white space; a null text throws
		/// NullReferenceException.
		/// </summary>
		internal static string TrimText(string text, int key1, int key2){ return text.Trim(); }
	}

	/// <summary>
	/// Static forwarding helpers; CopyArray passes its arguments through to
	/// CryptoProvider.CopyArray unchanged and adds two fixed integers.
	/// </summary>
	internal sealed class TransportHelpers {
	internal static void CopyArray(System.Array source, int sourceIndex, System.Array destination, int destinationIndex, int length){ CryptoProvider.CopyArray(source, sourceIndex, destination, destinationIndex, length, 717, 686); }
	/// <summary>
	/// Returns the byte count Socket.Send reports, so a caller that needs the whole range sent must
	/// compare it with size.
	/// </summary>
	internal static int SendBytes(Socket socket, byte[] buffer, int offset, int size, SocketFlags flags, int key1, int key2){ return socket.Send(buffer, offset, size, flags); }
	/// <summary>
	/// The format string sees arg as its only argument, so only {0} may appear; a {1} makes
	/// string.Format throw FormatException.
	/// </summary>
	internal static string FormatString(string format, object arg, int key1, int key2){ return string.Format(format, arg); }
	}
	/// <summary>
	/// Thrown by ItemCursor.NextItem when its end check fails, carrying a fixed message.
	/// </summary>
	internal sealed class NoMoreElementsException : Exception {
	internal NoMoreElementsException() : base("No more elements."){}
	/// <summary>
	/// text[index] throws IndexOutOfRangeException for any index outside 0 to Length - 1.
	/// </summary>
	internal static char GetCharAt(string text, int index, int key1, int key2){ return text[index]; }
	internal static string ConcatStrings(string first, string second, string third, int key1, int key2){ return first + second + third; }
	/// <summary>
	/// Returns the count Socket.IOControl reports for bytes written into output.
	/// </summary>
	internal static int ControlSocket(Socket socket, IOControlCode code, byte[] input, byte[] output, int key1, int key2){ return socket.IOControl(code, input, output); }
	}
	internal sealed class CertStoreHelper {
	public static string NormalizeText(string text){ string a = CryptoProvider.FormatPath(text, 717, 686); return a; }
	/// <summary>
	/// Hands back the result of CertDeleteCertificateFromStore unchanged.
	/// </summary>
	internal static bool DeleteCertificate(IntPtr certificate, int key1, int key2){ return nsoftware.Sys.Internal.Public.WinSSL.CertDeleteCertificateFromStore(certificate); }
	}
	/// <summary>
	/// Shared static fields; StringSplitter inherits from this class, so its static initializers
	/// read DefaultEncodingName through inheritance.
	/// </summary>
	internal class ConstantsHolder {
	public static byte[] RawBytes;
	public static char[] CharBuffer;
	public static string DefaultEncodingName;
	public static string EmptyText;
	public static string BeginMarker;
	public static string EndMarker;
	public static string TrailingText;
	public static byte[] ChunkBytes;
	public static byte[] BufferBytes;
	public static byte[] SeedBytes;
	public static byte[] KeyBytes;
	public static byte[] ShiftJisBytes;
	public static byte[] EncodingFallbackBytes;
	public static string PrefixText;
	public static string SuffixText;
	public static byte[] DataBytes;
	public static string TailText;
	/// <summary>
	/// Returns a string here; StringSplitter hides this method with one returning an Encoding, so
	/// StringSplitter.GetDefaultName calls get the Encoding.
	/// </summary>
	public static string GetDefaultName(){ string a = CryptoProvider.GetNewLine(717, 686); return a; }
	/// <summary>
	/// The result always begins with "DN", followed by the text GetMajorVersion returns.
	/// </summary>
	public static string GetDnPrefix(){ string a = string.Concat("DN", HmacSha384.GetMajorVersion(nsoftware.BribeNexSSL.BribeNexSSLException.P(305, 316), 423, 489)); return a; }
	}
	/// <summary>
	/// Forward-only cursor over an ArrayList, reading items at a position that starts at 0 and only
	/// grows.
	/// </summary>
	public class ItemCursor
	{
		private int position;
		private ArrayList items;
		/// <summary>
		/// A cursor built without a list reports no items, and its first NextItem call throws.
		/// </summary>
		internal ItemCursor()
		{
			position = 0;
			items = null;
		}
		internal ItemCursor(ArrayList x)
		{
			position = 0;
			items = x;
		}
		
		/// <summary>
		/// The post-increment hands the current position to the read and then advances, so
		/// successive calls return items 0, 1, 2 and so on.
		/// </summary>
		public virtual object NextItem()
		{
			bool noMore = items == null || position > CryptoProvider.GetListCount(items, 717, 686);
			if (noMore) {
				throw new NoMoreElementsException();
			}
			
			return nsoftware.BribeNexSSL.BribeNexSSLException.w(items, position++, 305, 316);
		}
		
		/// <summary>
		/// True only while a list is present and position is below its count; with 3 items it is
		/// true after 0, 1 or 2 calls to NextItem and false after the third.
		/// </summary>
		public virtual bool HasMoreItems()
		{
			bool hasMore = items != null && position < CryptoProvider.GetListCount(items, 633, 538);
			if (hasMore) {
				return true;
			} else {
				return false;
			}
		}
		internal static void SetIV(SymmetricAlgorithm algorithm, byte[] iv, int key1, int key2){ algorithm.IV = iv; }
		/// <summary>
		/// Compares the handle values themselves, not what they point to.
		/// </summary>
		internal static bool HandlesEqual(IntPtr first, IntPtr second, int key1, int key2){ return first == second; }
		internal static bool ExportCertStore(IntPtr store, nsoftware.Sys.Internal.Public.CRYPT_BLOB blob, string password, uint flags, int key1, int key2){ return nsoftware.Sys.Internal.Public.WinSSL.PFXExportCertStore(store, blob, password, flags); }
	}

	/// <summary>
	/// Hashtable whose set and remove methods also hand back the value the key held before.
	/// </summary>
	public class PropertyTable : Hashtable
	{
		public PropertyTable()
		{
		}
		
		/// <summary>
		/// Hashtable's indexer returns null for a missing key, so a null result means either an
		/// absent key or a stored null.
		/// </summary>
		public object GetValue(object key)
		{
			return this[key];
		}
		
		/// <summary>
		/// Returns the key's earlier value, or null if the key is new; a null key makes the
		/// Hashtable indexer throw ArgumentNullException.
		/// </summary>
		public object SetValue(object key, object value)
		{
			object temp = this[key];
			this[key] = value;
			return temp;
		}
		
		/// <summary>
		/// Reads the value before removing it so the caller receives it; removing a missing key
		/// changes nothing and yields null.
		/// </summary>
		public object RemoveValue(object key)
		{
			object temp = this[key];
			this.Remove(key);
			return temp;
		}
		
		public int CountEntries()
		{
			return this.Count;
		}
		
		/// <summary>
		/// The keys are copied into a new ArrayList, so the cursor keeps the keys present at this
		/// call even if the table changes afterwards.
		/// </summary>
		public ItemCursor GetKeyCursor()
		{
			return new ItemCursor(new ArrayList(this.Keys));
		}
		
		/// <summary>
		/// Builds a PropertyTable instead of using Hashtable.Clone, so the copy keeps this type;
		/// entries are carried over one by one from the enumerator.
		/// </summary>
		public override object Clone()
		{
			PropertyTable newDict = new PropertyTable();
			IDictionaryEnumerator en = CryptoProvider.GetHashtableEnumerator(this, 717, 686);
			while (en.MoveNext()) {
				nsoftware.BribeNexSSL.BribeNexSSLException.d(newDict, en.Key, en.Value, 305, 316);
			}
			
			return newDict;
		}
		/// <summary>
		/// FileInfo.Length throws FileNotFoundException when the file does not exist.
		/// </summary>
		internal static long GetFileSize(FileInfo file, int key1, int key2){ return file.Length; }
		internal static int CountChains(IntPtr chain, int key1, int key2){ return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainCount(chain); }
		/// <summary>
		/// Reads a null-terminated UTF-16 string; IntPtr.Zero yields null.
		/// </summary>
		internal static string ReadUnicodeString(IntPtr pointer, int key1, int key2){ return Marshal.PtrToStringUni(pointer); }
	}

	/// <summary>
	/// StringBuilder wrapper whose methods return this so calls can chain, e.g.
	/// AppendText("a").AppendCharacter('b').
	/// </summary>
	[System.Reflection.DefaultMember("Item")]
	public class TextBuilder
	{
		private StringBuilder builder;
		public int GetLength(){ int a = CryptoProvider.GetBuilderLength(builder, 717, 686); return a; }
		/// <summary>
		/// Starts with room for 2048 characters; the builder still grows past that.
		/// </summary>
		internal TextBuilder() : this(2048)
		{
		}
		internal TextBuilder(int capacity)
		{
			builder = new StringBuilder(capacity);
		}
		public virtual TextBuilder AppendByte(byte value)
		{
			nsoftware.BribeNexSSL.BribeNexSSLException.h(builder, value, 305, 316);
			return this;
		}
		public virtual TextBuilder AppendObject(object value)
		{
			return this.AppendText(HmacSha384.ObjectToString(value, 423, 489));
		}
		public virtual TextBuilder AppendBuilder(TextBuilder other)
		{
			return this.AppendText(other.ToText());
		}
		/// <summary>
		/// A null array throws NullReferenceException at bytes.Length before anything is appended.
		/// </summary>
		public virtual TextBuilder AppendBytes(byte[] bytes)
		{
			return this.AppendByteRange(bytes, 0, bytes.Length);
		}
		/// <summary>
		/// Supplies the default Encoding from StringSplitter.GetDefaultName, the same one ToBytes
		/// encodes with.
		/// </summary>
		public virtual TextBuilder AppendByteRange(byte[] bytes, int offset, int count)
		{
			SubstringFrom.x(builder, ReflectionMethodLocator.P(StringSplitter.GetDefaultName(), bytes, offset, count, 828, 784), 659, 717);
			return this;
		}
		public virtual TextBuilder AppendText(string text)
		{
			SubstringRange.x(builder, text, 447, 491);
			return this;
		}
		public virtual TextBuilder AppendCharacter(char value)
		{
			AssemblyMetadataAttribute.AppendChar(builder, value, 62, 125);
			return this;
		}
		/// <summary>
		/// Passes index and text to StringHelper.InsertText, so the text goes in at index rather
		/// than at the end.
		/// </summary>
		public virtual TextBuilder AppendPadded(int index, string text)
		{
			StringHelper.InsertText(builder, index, text, 588, 618);
			return this;
		}
		/// <summary>
		/// Turns the exclusive end into a length: DeleteRange(2, 5) removes 3 characters, those at
		/// 2, 3 and 4.
		/// </summary>
		public virtual TextBuilder DeleteRange(int start, int end)
		{
			BlockEncryptor3.RemoveFromBuilder(builder, start, end - start, 652, 715);
			return this;
		}
		public virtual TextBuilder AppendChars(char[] chars, int offset, int count)
		{
			CertificateSignatureBlock.AppendChars(builder, chars, offset, count, 194, 207);
			return this;
		}
		/// <summary>
		/// Encodes the current text with the default Encoding through StringSplitter.GetBytes2.
		/// </summary>
		public virtual byte[] ToBytes()
		{
			return StringSplitter.GetBytes2(this.ToText());
		}
		public string ToText()
		{
			return HmacSha384.ObjectToString(builder, 665, 727);
		}
		/// <summary>
		/// Takes a start and a length, unlike SliceBuilder and DeleteRange, which take an exclusive
		/// end.
		/// </summary>
		public string ReadSubstring(int start, int length)
		{
			return MixedSequence.ToStringRange(builder, start, length, 323, 339);
		}
		internal static X509Certificate2Enumerator GetCertificateEnumerator(X509Certificate2Collection certificates, int key1, int key2){ return certificates.GetEnumerator(); }
	}

	/// <summary>
	/// ArrayList subclass adding internal wrappers that route adds, inserts, reads and removals
	/// through helper calls.
	/// </summary>
	public class ObjectList2 : ArrayList
	{
		public ObjectList2()
		{
		}
		
		public ObjectList2(ICollection x) : base(x) {}
		internal int GetSize(){ int a = CryptoProvider.GetListCount(this, 430, 461); return a; }
		internal virtual void InsertItem(object item, int index){ MiscHelpers.InsertItem(this, index, item, 471, 398); }
		internal virtual void AppendItem(object item){ SetOfAttributeValues.AddItem(this, item, 963, 953); }
		
		internal virtual void AppendItems(ICollection items)
		{
			ConnectionInfoQuery.x(this, items, 121, 54);
		}
		
		internal virtual void ReplaceItemAt(int index, object item)
		{ this.InsertItem(item, index); }
		
		internal virtual void InsertItemAt(int index, object item)
		{ this.SetItemAt(item, index); }
		
		internal virtual void SetItemAt(object item, int index)
		{
			ConnectionWrapper.StoreListItem(this, index, item, 594, 548);
		}
		
		internal object GetItem(int index){ object a = nsoftware.BribeNexSSL.BribeNexSSLException.w(this, index, 359, 362); return a; }
		internal object FetchItem(int index){ object a = nsoftware.BribeNexSSL.BribeNexSSLException.w(this, index, 828, 817); return a; }
		
		/// <summary>
		/// A search result of -1 means the item was not found, so nothing is removed and false is
		/// returned; otherwise the item at that index is removed and true is returned.
		/// </summary>
		internal virtual bool RemoveItem(object item)
		{
			int i = SubstringFrom.M(this, item, 659, 717);
			bool temp = i != -1;
			if (temp){CertificateEnvelope.RemoveItemAt(this, i, 747, 732);}
			return temp;
		}
		
		internal virtual void RemoveItemAt(int index)
		{
			CertificateEnvelope.RemoveItemAt(this, index, 0, 55);
		}
		
		/// <summary>
		/// Writes '[' and ']' around the items and puts ", " only before items after the first, so
		/// an empty list prints "[]"; Convert.ToString turns a null item into an empty string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('['); for (int i = 0; i < Count; i++) {if (i > 0) {SubstringRange.x(sb, ", ", 62, 106);} SubstringRange.x(sb, Convert.ToString(nsoftware.BribeNexSSL.BribeNexSSLException.w(this, i, 304, 317)), 308, 352);}
			sb.Append(']');
			return sb.ToString();
		}
		
		/// <summary>
		/// The ArrayList constructor copies the element references into a new list, so the clone
		/// can be reordered or resized without touching this one while the items themselves are
		/// shared.
		/// </summary>
		public override object Clone()
		{
			object tempVar = new ObjectList2(this);
			return tempVar;
		}
		internal static IPAddress GetEndPointAddress(IPEndPoint endPoint, int key1, int key2){ return endPoint.Address; }
		/// <summary>
		/// Returns -1 when value does not occur at or after startIndex.
		/// </summary>
		internal static int IndexOfText(string text, string value, int startIndex, int key1, int key2){ return text.IndexOf(value, startIndex); }
	}
	//*********************************************************************
	// StringOps class
	//*********************************************************************

	internal class StringSplitter : ConstantsHolder {

		internal static string Utf8Name = "UTF-8";
		/// <summary>
		/// Takes DefaultEncodingName's value when the type initializes; a later reassignment of
		/// that field is not seen here.
		/// </summary>
		internal static string DefaultName = DefaultEncodingName;
		internal static string AsciiName = "US-ASCII";
		internal static string Latin1Name = "ISO-8859-1";
		internal static string Iso2022Name = "ISO-2022-JP";
		internal static string SjisName = "SJIS";
		/// <summary>
		/// Same snapshot rule: FallbackName takes DefaultName's value as set just above.
		/// </summary>
		internal static string FallbackName = DefaultName;
		internal static string ConfiguredAsciiName = AsciiName;
		/// <summary>
		/// Keep these two below AsciiName and Latin1Name: static fields initialize in textual
		/// order, and moving them up would pass a null name, which GetBytesWithEncoding sends to
		/// the default Encoding.
		/// </summary>
		internal static byte[] BeginCertificateBytes = GetBytesForPlatform("-----BEGIN CERTIFICATE-----");
		internal static byte[] EndCertificateBytes = GetBytesForPlatform("-----END CERTIFICATE-----");
		
		/// <summary>
		/// Splits text at any character found in separators. Trace for "a,,b" with ",", trim false
		/// and keepEmpty false: the comma at 1 yields "a", the comma at 2 yields an empty token
		/// that is dropped, and the tail from 3 yields "b", giving ["a","b"]; with keepEmpty true
		/// the result is ["a","","b"].
		/// </summary>
		public static string[] SplitText(string text, string separators, bool trim, bool keepEmpty)
		{
			     // Null or empty text returns an empty array before separators is read.
			     if (text == null || CryptoProvider.GetStringLength(text, 717, 686) == 0) {       return new string[0];     }         
			char[] textChars = nsoftware.BribeNexSSL.BribeNexSSLException.N(text, 305, 316);
			char[] separatorChars = nsoftware.BribeNexSSL.BribeNexSSLException.N(separators, 633, 628);
			
			ObjectList2 tagList = new ObjectList2();
			int lastTokStart = 0;
			
			for (int i = 0; i < textChars.Length; i++){
				// The inner loop stops at the first separator matching this character, so a
				// character listed twice in separators acts like one.
				for (int j = 0; j < separatorChars.Length; j++){
					if (textChars[i] == separatorChars[j]){
						int tokStart = lastTokStart;
						int tokEnd = i;
						
						     // Trimming moves tokStart right and tokEnd left past characters
						     // IsBlankChar accepts and stops where they meet, so an all-blank
						     // token becomes empty.
						     if (trim) {         for (; tokStart < tokEnd && SetOfAttributeValues.IsBlankChar(textChars[tokStart], 950, 898); tokStart++) {}         for (; tokStart < tokEnd && SetOfAttributeValues.IsBlankChar(textChars[tokEnd - 1], 594, 614); tokEnd--) {}       }         
						   if (tokStart != tokEnd || keepEmpty) {       SetOfAttributeValues.AddItem(tagList, StringSplitter.Substring(text, tokStart, tokEnd), 359, 285);     }         
						// The next token starts just after this separator.
						lastTokStart = i + 1;
						break;
					}
				}
			}
			
			   // Text after the last separator is added only if it is non-empty, so "a," yields
			   // ["a"] even with keepEmpty; this tail skips the trim step.
			   if (lastTokStart < CryptoProvider.GetStringLength(text, 828, 863)) {     tagList.Add(StringSplitter.SubstringFrom(text, lastTokStart));   }       
			return (string[]) tagList.ToArray(typeof(string));
		}
		
		public static string[] SplitTextWithFlag(string text, string separators, bool trim){ string[] a = StringSplitter.SplitText(text, separators, trim, false); return a; }
		public static string[] SplitByText(string text, string separators){ string[] a = StringSplitter.SplitTextWithFlag(text, separators, false); return a; }
		
		/// <summary>
		/// Takes an exclusive end; start 2 and end 5 read 3 characters.
		/// </summary>
		public static string SliceBuilder(TextBuilder builder, int start, int end)
		{
			return builder.ReadSubstring(start, end - start);
		}
		
		public static string SubstringFrom(string text, int start)
		{
			return XmlOpsu.SubstringFrom.h(text, start, 659, 717);
		}
		
		/// <summary>
		/// end is exclusive and is turned into the length end - start, so (1, 3) passes a length of
		/// 2.
		/// </summary>
		public static string Substring(string text, int start, int end)
		{
			return SubstringRange.h(text, start, end - start, 447, 491);
		}
		
		/// <summary>
		/// Case-insensitive, since CompareText passes ignoreCase true.
		/// </summary>
		public static bool TextEquals(string first, string second)
		{
			return CompareText(first, second) == 0;
		}
		
		public static int CompareText(string first, string second)
		{
			return AssemblyMetadataAttribute.CompareStrings(first, second, true, 62, 125);
		}
		
		/// <summary>
		/// new hides ConstantsHolder.GetDefaultName; this version returns an Encoding rather than a
		/// string.
		/// </summary>
		internal static new Encoding GetDefaultName(){ Encoding a = StringHelper.GetDefaultEncoding(588, 618); return a; }
		/// <summary>
		/// A null or empty encoding name falls back to GetBytes2 and the default Encoding; any
		/// other name is looked up and used.
		/// </summary>
		internal static byte[] GetBytesWithEncoding(string text, string encodingName){ byte[] a; if (encodingName == null || CryptoProvider.GetStringLength(encodingName, 526, 621) == 0) {a = GetBytes2(text);}  else {a = SafeContentsSequence.GetEncodingByName(encodingName, 594, 515).GetBytes(text);} return a;  }
		internal static byte[] GetBytes2(string text){ byte[] a = RipeMd160Hmac.EncodeString(GetDefaultName(), text, 665, 641); return a; }
		/// <summary>
		/// On Windows CE the text is encoded as US-ASCII, elsewhere as ISO-8859-1.
		/// </summary>
		internal static byte[] GetBytesForPlatform(string text){ byte[] a; if (SubstringRange.N(MixedSequence.GetOperatingSystem(323, 339), 265, 282) == System.PlatformID.WinCE) {a = GetBytesWithEncoding(text, AsciiName);} else {a = GetBytesWithEncoding(text, Latin1Name);} return a;  }
	}

	/// <summary>
	/// Generic list over a private List; the non-generic IList and ICollection members forward to
	/// the same inner list, so both views share one set of items.
	/// </summary>
	public class TypedList<T0> : IList<T0>, ICollection<T0>, IEnumerable<T0>, IList, ICollection, IEnumerable {
		private List<T0> items = new List<T0>();
		public void Add(T0 x) {
			items.Add(x);
		}
		System.Collections.IEnumerator IEnumerable.GetEnumerator() {
			IEnumerator enumerator = ((IEnumerable<T0>)this).GetEnumerator();
			return enumerator;
		}
		/// <summary>
		/// Returns an ItemEnumerator2 rather than the inner list's own enumerator, so foreach reads
		/// through this type's indexer.
		/// </summary>
		IEnumerator<T0> IEnumerable<T0>.GetEnumerator() {
			var enumerator = new ItemEnumerator2<T0>(this);
			return enumerator;
		}
		public ItemEnumerator2<T0> CreateEnumerator() {
			ItemEnumerator2<T0> enumerator = new ItemEnumerator2<T0>(this);
			return enumerator;
		}
		public T0 this[int x] {
			get {
				T0 value = items[x];
				return value;
			}
			set {
				items[x] = value;
			}
		}
		public int CountItems() {
			int count = items.Count;
			return count;
		}
		public bool Contains(T0 x) {
			bool contains = items.Contains(x);
			return contains;
		}
		public void Clear() {
			items.Clear();
		}
		public int IndexOf(T0 x) {
			int index = items.IndexOf(x);
			return index;
		}
		/// <summary>
		/// Delegates to CountItems so both report the inner list's count.
		/// </summary>
		public int Count {
			get {
				int count = this.CountItems();
				return count;
			}
		}
		public void RemoveAt(int x) {
			items.RemoveAt(x);
		}
		public void CopyTo(T0[] x, int w) {
			items.CopyTo(x, w);
		}
		bool System.Collections.IList.IsReadOnly {
			get {
				bool getter_val = ((System.Collections.IList)items).IsReadOnly;
				return getter_val;
			}
		}
		bool System.Collections.IList.IsFixedSize {
			get {
				bool getter_val = ((System.Collections.IList)items).IsFixedSize;
				return getter_val;
			}
		}
		object System.Collections.IList.this[int x] {
			get {
				object getter_val = ((System.Collections.IList)items)[x];
				return getter_val;
			}
			set {
				((System.Collections.IList)items)[x] = value;
			}
		}
		void System.Collections.IList.Remove(object x) {
			((System.Collections.IList)items).Remove(x);
		}
		void System.Collections.IList.Insert(int x, object w) {
			((System.Collections.IList)items).Insert(x, w);
		}
		int System.Collections.IList.IndexOf(object x) {
			int getter_val = ((System.Collections.IList)items).IndexOf(x);
			return getter_val;
		}
		bool System.Collections.IList.Contains(object x) {
			bool getter_val = ((System.Collections.IList)items).Contains(x);
			return getter_val;
		}
		/// <summary>
		/// Non-generic adds go to the inner List, which throws ArgumentException for a value that
		/// is not a T0.
		/// </summary>
		int System.Collections.IList.Add(object x) {
			int value = ((System.Collections.IList)items).Add(x);
			return value;
		}
		void System.Collections.ICollection.CopyTo(System.Array x, int w) {
			((System.Collections.ICollection)items).CopyTo(x, w);
		}
		bool System.Collections.ICollection.IsSynchronized {
			get {
				bool getter_val = ((System.Collections.ICollection)items).IsSynchronized;
				return getter_val;
			}
		}
		object System.Collections.ICollection.SyncRoot {
			get {
				object getter_val = ((System.Collections.ICollection)items).SyncRoot;
				return getter_val;
			}
		}
		bool System.Collections.Generic.ICollection<T0>.IsReadOnly {
			get {
				bool getter_val = ((System.Collections.Generic.ICollection<T0>)items).IsReadOnly;
				return getter_val;
			}
		}
		public void Insert(int x, T0 w) {
			items.Insert(x, w);
		}
		public bool Remove(T0 x) {
			bool removed = items.Remove(x);
			return removed;
		}
	}

	/// <summary>
	/// Index-based enumerator over a TypedList that reads the count and the item afresh on each
	/// MoveNext, so items added during enumeration are reached.
	/// </summary>
	public class ItemEnumerator2<T> : IEnumerator<T>, IDisposable, IEnumerator {
		private TypedList<T> list;
		private int index;
		/// <summary>
		/// Holds default(T) until the first successful MoveNext.
		/// </summary>
		private T current;
		public ItemEnumerator2(TypedList<T> list) {
			this.list = list;
			// -400 + 399 is -1, one before the first index, so the first MoveNext lands on 0.
			index = - 400 + 399;
			current = default(T);
		}
		public bool MoveNext() {
			int next;
			// Advances before checking; with 2 items the calls move to 0 and 1 and return true,
			// then move to 2 and return false.
			index = next = index + 1;
			bool temp = next < this.list.CountItems();
			if (!temp){return false;}
			current = this.list[index];
			return true;
		}
		public void Reset() {
			index = - 400 + 399;
		}
		void System.IDisposable.Dispose() {
		}
		public T Current {
			get {
				T temp = current;
				return temp;
			}
		}
		object System.Collections.IEnumerator.Current {
			get {
				object value = Current;
				return value;
			}
		}
	}
}
