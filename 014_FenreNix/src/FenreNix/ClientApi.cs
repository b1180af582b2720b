/*
 * Supplies static helpers for time, host and address lookup, socket endpoints, list and dictionary
 * search, and stream readers and writers, plus an encoding wrapper with an optional preamble and a
 * regex match walker. Most helpers forward to a single outside call and add null checks, fallbacks
 * or error wrapping around it. MatchIterator keeps a cursor into a MatchCollection; Reset must run
 * before its accessors mean anything, and the constructor calls it. Nothing is shared between the
 * types.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using nsoftware.Sys.Internal.Public;

namespace FenreNix {
	#region Private Support Types

	internal sealed class NetUtil {
		/// <summary>
		/// DateTime ticks are 100 ns, so dividing by 10000 yields milliseconds; the subtracted
		/// constant is the .NET tick count of 1970-01-01, which makes the result count from the
		/// Unix epoch.
		/// </summary>
		public static long GetUnixMillis()
		{
			DateTime now = ObjectStack2.NowOrDefault(587, 519);
			long num = (PacketBuffer.DateTimeToTicks(ref now, 480, 'ǳ') - 621355968000000000L) / 10000L;
			return num;
		}
		public static void CopyBytes(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
		{
			ZipArchive.CopyArray<Array, Array>(source, sourceIndex, destination, destinationIndex, length, 459, 472);
		}
		public static Thread GetCurrentThread()
		{
			object thread = ArrayGetHelper.CurrentThread('n', 'p');
			return (Thread)thread;
		}
		public static void Release(object target)
		{
			ThreadSignaling.PulseMonitor<object>(target, 737, 647);
		}
		public static void ProcessItem(object target, int timeout)
		{
			TransformSettings.WaitOnMonitor<object>(target, timeout, 29, 25);
		}
		public static void CheckObject(object target)
		{
			DiagnosticsHelper.WaitOnMonitor<object>(target, 76, 80);
		}
		public static string GetHostName()
		{
			object hostName = ServiceSettings.ResolveHostName(66, ':');
			return hostName as string;
		}
		public static bool IsIPv6(IPAddress address)
		{
			bool isIPv6 = MessageCodec.GetAddressFamily<IPAddress>(address, 'Ȭ', 521) == AddressFamily.InterNetworkV6;
			return isIPv6;
		}
		/// <summary>
		/// Returns the first resolved address of the requested family and ignores the rest. Any
		/// resolver exception is rethrown wrapped in CodecException. If no address matches, the
		/// message is built from five parts naming the family and host, for example IPv4 and "x".
		/// </summary>
		public static IPAddress ResolveAddress(string hostName, bool preferIPv6)
		{
			Array results = null;
			try {
				results = CryptoProvider.ResolveHost<string>(hostName, 300, 368);
			} catch (Exception ex) {
				throw new CodecException(ex);
			}
			IPAddress[] addresses = (IPAddress[])(object)results;
			for (int i = 0; i < addresses.Length; i++) {
				if (preferIPv6 && IsIPv6(addresses[i])) {
					return addresses[i];
				}
				if (!preferIPv6 && !IsIPv6(addresses[i])) {
					return addresses[i];
				}
			}
			string[] parts = new string[5];
			parts[0] = "Could not detect an IPv";
			parts[1] = preferIPv6 ? "6" : "4";
			parts[2] = " address for hostname \"";
			parts[3] = hostName;
			parts[4] = "\".";
			throw new CodecException(0, CertificateStore2.JoinStrings(parts, '=', 73));
		}
		public static string GetAddressString(string hostName, bool preferIPv6)
		{
			string address = DeflaterEngine.ToText<object>(ResolveAddress(hostName, preferIPv6), 'ȗ', 631);
			return address;
		}
		/// <summary>
		/// Resolves the machine's own host name, so it fails the same way ResolveAddress does.
		/// </summary>
		public static string GetLocalAddressString(bool preferIPv6)
		{
			object address = GetAddressString(GetHostName(), preferIPv6);
			return address as string;
		}
		public static string GetLocalIPv4Address()
		{
			string address = GetLocalAddressString(false);
			return address;
		}
		public static object GetEntry(IDictionary dictionary, object key)
		{
			object item = dictionary[key];
			return item;
		}
		public static void SetEntry(IDictionary dictionary, object key, object value)
		{
			dictionary[key] = value;
		}
		public static int GetIndexOf(TrackedArrayList list, object item)
		{
			int num = GetIndexOfFrom(list, item, 0);
			return num;
		}
		/// <summary>
		/// An entry matches when both it and item are null, or when it is non-null and AreEqual
		/// holds. A null entry never matches a non-null item. For [null, "a"] with item null and
		/// startIndex 0, the result is 0. A startIndex at or beyond the count returns -1.
		/// </summary>
		public static int GetIndexOfFrom(TrackedArrayList list, object item, int startIndex)
		{
			for (int i = startIndex; i < list.CountItems(); i++) {
				object value = list.ValueAt(i);
				bool differs = (value != null || item != null) && (value == null || !EqualitySettings.AreEqual<object, object>(value, item, 84, '#'));
				if (!differs) {
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Scans from the last index down with the same match rule as GetIndexOfFrom, so for [x, y,
		/// x] and item x the result is 2.
		/// </summary>
		public static int GetLastIndexOf(TrackedArrayList list, object item)
		{
			for (int i = list.CountItems() - 1; i >= 0; i--) {
				object value = list.ValueAt(i);
				bool differs = (value != null || item != null) && (value == null || !EqualitySettings.AreEqual<object, object>(value, item, 414, 'ǩ'));
				if (!differs) {
					return i;
				}
			}
			return -1;
		}
		public static IEnumerator GetKeyEnumerator(IDictionary dictionary)
		{
			// An OidNameMap is replaced by the CloneTable result before its Keys are enumerated;
			// any other dictionary is enumerated directly.
			bool v = dictionary is OidNameMap;
			if (v) {
				dictionary = (IDictionary)CipherParamsCodec.CloneTable<Hashtable>((OidNameMap)(object)dictionary, 110, 105);
			}
			object enumerator = GetEnumeratorOf(dictionary.Keys);
			return (IEnumerator)enumerator;
		}
		public static IEnumerator GetEnumeratorOf(ICollection collection)
		{
			object enumerator = collection.GetEnumerator();
			return enumerator as IEnumerator;
		}
		public static int GetCount(IDictionary dictionary)
		{
			int count = dictionary.Count;
			return count;
		}
		/// <summary>
		/// A null socket, or one whose local endpoint is null, yields 0. Otherwise the endpoint is
		/// fetched again and cast to IPEndPoint.
		/// </summary>
		public static int GetLocalPort(Socket socket)
		{
			int port;
			bool v0 = socket != null && ConnectionCodec.GetLocalEndPoint<Socket>(socket, '˵', 658) != null;
			if (!v0) {
				port = 0;
			} else {
				port = ((IPEndPoint)(object)ConnectionCodec.GetLocalEndPoint<Socket>(socket, 'Ή', 1006)).Port;
			}
			return port;
		}
		/// <summary>
		/// Same guard as GetLocalPort, but the fallback is an empty string instead of 0.
		/// </summary>
		public static string GetLocalAddress(Socket socket)
		{
			object address;
			bool v0 = socket != null && ConnectionCodec.GetLocalEndPoint<Socket>(socket, 'Ϥ', 899) != null;
			if (!v0) {
				address = "";
			} else {
				address = ((IPEndPoint)(object)ConnectionCodec.GetLocalEndPoint<Socket>(socket, 'ƃ', 484)).Address.ToString();
			}
			return address as string;
		}
		/// <summary>
		/// Uses the remote endpoint in place of the local one; a null socket or endpoint gives an
		/// empty string.
		/// </summary>
		public static string GetRemoteAddress(Socket socket)
		{
			string address;
			bool v0 = socket != null && SlidingWindow.GetRemoteEndPoint<Socket>(socket, 370, 'ķ') != null;
			if (!v0) {
				address = "";
			} else {
				address = ((IPEndPoint)(object)SlidingWindow.GetRemoteEndPoint<Socket>(socket, 467, 'Ɩ')).Address.ToString();
			}
			return address;
		}
		/// <summary>
		/// Remote-endpoint counterpart of GetLocalPort; returns 0 when there is no socket or
		/// endpoint.
		/// </summary>
		public static int GetRemotePort(Socket socket)
		{
			int port;
			bool v0 = socket != null && SlidingWindow.GetRemoteEndPoint<Socket>(socket, 913, 'ϔ') != null;
			if (!v0) {
				port = 0;
			} else {
				port = ((IPEndPoint)(object)SlidingWindow.GetRemoteEndPoint<Socket>(socket, 125, '8')).Port;
			}
			return port;
		}
		public static bool IsValidAddress(string address)
		{
			bool v = ExceptionSwallower.IsValidAddress<string>(address, 938, 967);
			return v;
		}
		public static TextReader CreateReader(ByteSink stream)
		{
			IDisposable v = new StreamReader((Stream)stream);
			return (TextReader)(object)v;
		}
		/// <summary>
		/// If the encoding lookup or the StreamReader constructor throws, the reader is rebuilt
		/// with StreamReader's default encoding, so an unknown name never surfaces as an error.
		/// </summary>
		public static TextReader CreateEncodedReader(ByteSink stream, string encodingName)
		{
			object v;
			try {
				v = new StreamReader((Stream)stream, CompactKeyReader.GetEncodingByName<string>(encodingName, 96, 112));
			} catch {
				v = new StreamReader((Stream)stream);
			}
			return (TextReader)(object)v;
		}
		public static TextWriter CreateWriter(ByteSink stream)
		{
			IDisposable v = new StreamWriter((Stream)stream);
			return (TextWriter)(object)v;
		}
		/// <summary>
		/// Same fallback as CreateEncodedReader: any exception produces a writer with
		/// StreamWriter's default encoding.
		/// </summary>
		public static TextWriter CreateEncodedWriter(ByteSink stream, string encodingName)
		{
			object v;
			try {
				v = new StreamWriter((Stream)stream, CompactKeyReader.GetEncodingByName<string>(encodingName, 574, 558));
			} catch {
				v = new StreamWriter((Stream)stream);
			}
			return (TextWriter)v;
		}
		/// <summary>
		/// If the length computation throws IOException, the sink's position is used instead. If
		/// that also throws IOException, the result is 0.
		/// </summary>
		public static long GetStreamLength(ByteSink stream)
		{
			long length;
			try {
				object inner = stream.Inner;
				length = PrivateKeySpec.GetStreamLength<Stream>(inner as Stream, 1011, 962) - PrivateKeySpec.GetStreamLength<Stream>((Stream)inner, 884, 838);
			} catch (IOException) {
				try {
					length = stream.GetPosition();
				} catch (IOException) {
					length = 0L;
				}
			}
			return length;
		}
		public static object CreateInstance(Type type)
		{
			object v = ObjectFactory.CreateInstance<Type>(type, 163, '·');
			return v;
		}
		/// <summary>
		/// Returns false for null text, when GetHeaderIndex returns 0, or when the search for '\0'
		/// gives a non-negative index. Only text that passes all three checks is tested with
		/// FileHandle.Exists.
		/// </summary>
		public static bool IsValidHostname(string text)
		{
			bool v;
			bool v0 = text != null && ConfigurationRecord.GetHeaderIndex<string>(text, 509, 503) != 0;
			if (!v0) {
				v = false;
			} else {
				v0 = CertificateStore4.FindCharIndex<string>(text, '\0', 'ǚ', 'ǒ') < 0;
				if (!v0) {
					v = false;
				} else {
					v = new FileHandle(text).Exists();
				}
			}
			return v;
		}
		public NetUtil()
		{
		}
		/// <summary>
		/// When selector XOR seed equals 30, the indexer is used, so a duplicate key overwrites the
		/// old value. For example, 16 ^ 14 = 30. Otherwise Hashtable.Add is used, which throws
		/// ArgumentException on a duplicate key.
		/// </summary>
		internal static void FillHashtable<T0, T1, T2>(T2 table, T0 key, T1 value, int selector, short seed) where T2 : Hashtable
		{
			if (((selector ^ seed) - 30) == 0) {
				((Hashtable)table)[(object)key] = (object)value;
			} else {
				table.Add((object)key, (object)value);
			}
		}
		/// <summary>
		/// The buffer pointer is returned only when selector XOR seed equals 8, for example 12 ^ 4.
		/// Every other pair returns IntPtr.Zero.
		/// </summary>
		internal static IntPtr GetSecBufferPointer(SecBuffer buffer, short selector, short seed)
		{
			if (((selector ^ seed) - 8) == 0) {
				return SSLSockFilter.GetPVBuffer(buffer);
			}
			return IntPtr.Zero;
		}
	}

	/// <summary>
	/// Sends every encode and decode call to the wrapped Encoding, and changes only whether
	/// GetPreamble reports a byte-order mark.
	/// </summary>
	internal sealed class EncodingWrapper : Encoding {
		private Encoding inner;
		private KeyAlgorithm.OperationState emitPreamble;

		/// <summary>
		/// IsSet is first cleared and then overwritten with withPreamble, so only the argument
		/// decides the preamble.
		/// </summary>
		public EncodingWrapper(Encoding encoding, bool withPreamble)
		{
			emitPreamble = new KeyAlgorithm.OperationState();
			inner = null;
			bool v = false;
			emitPreamble.IsSet = v;
			inner = encoding;
			bool v0 = withPreamble;
			emitPreamble.IsSet = v0;
		}

		/// <summary>
		/// Defaults to emitting no preamble.
		/// </summary>
		internal EncodingWrapper(Encoding encoding) : this(encoding, false)
		{
		}

		/// <summary>
		/// With the flag clear, it returns the shared EmptyBytes array instead of the inner
		/// encoding's preamble.
		/// </summary>
		public override byte[] GetPreamble()
		{
			Array v;
			bool v0 = !emitPreamble.IsSet;
			if (!v0) {
				v = TripleDesCrypto.GetEncodingPreamble<Encoding>(inner, 693, '˻');
			} else {
				v = EnvironmentInfo.EmptyBytes;
			}
			return (object)v as byte[];
		}

		public override int GetByteCount(char[] chars, int index, int count)
		{
			int v = VersionedPayload.CountEncodedBytes<Encoding>(inner, chars, index, count, '\u0094', 130);
			return v;
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			int v = ObjectStack2.EncodeBytes<Encoding>(inner, chars, charIndex, charCount, bytes, byteIndex, 678, 'ˤ');
			return v;
		}

		public override int GetCharCount(byte[] bytes, int index, int count)
		{
			int v = TransformBase.CountChars<Encoding>(inner, bytes, index, count, 143, 152);
			return v;
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			int v = TransformSettings.GetCharsFromEncoding<Encoding>(inner, bytes, byteIndex, byteCount, chars, charIndex, 817, 841);
			return v;
		}

		public override int GetMaxByteCount(int charCount)
		{
			int v = TextEncodingCodec.GetEncodedMaxBytes<Encoding>(inner, charCount, 'y', '8');
			return v;
		}

		public override int GetMaxCharCount(int byteCount)
		{
			int v = SignerInfoHandler.GetMaxCharByteCount<Encoding>(inner, byteCount, 234, 130);
			return v;
		}
	}

	/// <summary>
	/// Three offsets track the walk. segmentStart is where the text before the current match
	/// begins, which is the end of the previous match or 0. matchStart is where the current match
	/// begins, and state.Position is where it ends.
	/// </summary>
	internal sealed class MatchIterator {
		private MatchCollection matches;
		private int matchIndex;
		private int matchStart;
		private int segmentStart;
		private string text;
		private DsaKey.MatchState state;

		public MatchIterator(string input, MatchCollection matchCollection)
		{
			state = new DsaKey.MatchState();
			matches = null;
			matchIndex = 0;
			state.Match = null;
			matchStart = 0;
			state.Position = 0;
			segmentStart = 0;
			state.Found = false;
			text = "";
			text = input;
			matches = matchCollection;
			Reset();
		}

		public bool HasMatch()
		{
			bool v = state.Found;
			return v;
		}

		/// <summary>
		/// Advances to the next match and shifts the offsets. For matches at 1 (length 1) and 3
		/// (length 2), the first call gives segment start 0, match start 1 and position 2. The
		/// second call gives 2, 3 and 5. Found is not updated here.
		/// </summary>
		public bool MoveNext()
		{
			bool found = false;
			if (matches != null) {
				found = matchIndex < KeyParameterReader.CountMatches<MatchCollection>(matches, 505, 425);
				if (found) {
					state.Match = (Match)ConfigEntry.ReadMatch<MatchCollection>(matches, matchIndex++, 658, 751);
					segmentStart = state.Position;
					matchStart = CaptureHelper.GetIndex<Capture>(state.Match, 'Ǌ', 'Ƥ');
					state.Position = matchStart + BracketFinder.GetLength<Capture>(state.Match, '?', 104);
				} else {
					state.Match = null;
				}
			}
			return found;
		}

		/// <summary>
		/// Found is written only by Reset, so this reports whether any first match existed. It does
		/// not report whether the latest MoveNext succeeded.
		/// </summary>
		public bool IsMatchValid()
		{
			bool v = state.Found;
			return v;
		}

		/// <summary>
		/// Treats a null group value, or one for which GetHeaderIndex returns 0, as empty.
		/// </summary>
		public bool IsGroupEmpty(int index)
		{
			string value = GetGroupValue(index);
			bool v0 = value == null || ConfigurationRecord.GetHeaderIndex<string>(value, 268, 262) == 0;
			return v0;
		}

		public string GetGroupValue(int index)
		{
			string value = TextUtilities.GetGroup<GroupCollection>(RsaKeyHelper.GetGroups<Match>(state.Match, 283, 362), index, 1005, 926).Value;
			return value;
		}

		/// <summary>
		/// Rewinds all offsets to 0 and primes the first match. Found records whether that first
		/// MoveNext succeeded.
		/// </summary>
		public void Reset()
		{
			matchIndex = 0;
			state.Match = null;
			matchStart = 0;
			state.Position = 0;
			segmentStart = 0;
			state.Found = this.MoveNext();
		}

		/// <summary>
		/// Returns the text between the end of the previous match and the start of the current one.
		/// </summary>
		public string GetSegment()
		{
			string segment = TextConverter.Substring(text, segmentStart, matchStart);
			return segment;
		}

		public void AppendReplacement(TextBuilder builder, string replacement)
		{
			builder.Append(CertificateReader.FormatMatch<Match, string>(state.Match, replacement, 948, 994));
		}

		public string Replace(string replacement)
		{
			TextBuilder builder = new TextBuilder();
			AppendReplacement(builder, replacement);
			string result = DeflaterEngine.ToText<object>(builder, 'ʪ', 714);
			return result;
		}

		/// <summary>
		/// Returns the text from the end of the current match onward, or from 0 when there was no
		/// match.
		/// </summary>
		public string GetTail()
		{
			string tail = TextConverter.TailOf(text, state.Position);
			return tail;
		}

		/// <summary>
		/// With no match, the whole input is copied unchanged through GetTail. Otherwise it appends
		/// text before the first match, then each replacement followed by the next gap, then the
		/// tail after the last match. It ends with Reset, so the iterator is back on the first
		/// match afterwards. In the example above, the tail starts at offset 5.
		/// </summary>
		public void AppendAllReplacements(TextBuilder builder, string replacement)
		{
			Reset();
			if (!state.Found) {
				builder.Append(GetTail());
				return;
			}
			builder.Append(GetSegment());
			bool v;
			do {
				AppendReplacement(builder, replacement);
				v = this.MoveNext();
				if (v) {
					builder.Append(GetSegment());
				}
			} while (v);
			builder.Append(GetTail());
			Reset();
		}

		public string ReplaceMatches(string replacement)
		{
			TextBuilder builder = new TextBuilder();
			AppendAllReplacements(builder, replacement);
			string result = DeflaterEngine.ToText<object>(builder, 'ː', 688);
			return result;
		}

		/// <summary>
		/// Only holds two fields that the code here never reads or writes.
		/// </summary>
		internal sealed class ResultBox {
			internal string text;
			internal ChecksumState info;

			internal ResultBox()
			{
			}
		}
	}
	#endregion
}
