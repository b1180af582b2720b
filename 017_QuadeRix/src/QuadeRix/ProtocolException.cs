/*
 * Provides an exception type that carries an int error code, a set of static networking,
 * threading, collection and stream helpers, and an Encoding wrapper. ProtocolException maps any
 * exception to a code and message, and NetworkHelpers.ResolveAddress wraps resolver failures in
 * it. The NetworkHelpers methods are independent static wrappers that share no state.
 * ConfigurableEncoding forwards all conversion work to an inner Encoding and decides only whether
 * a preamble is reported.
 */
namespace QuadeRix {
   using System;
   using System.Net;
   using System.Net.Sockets;

   /// <summary>
   /// The code is stored once at construction and read back through GetErrorCode. The constants
   /// give 0 for no error, 699 for protocol errors, 700 for socket errors and -1 for unknown.
   /// </summary>
   internal class ProtocolException : Exception {
      public const int ErrorUnknown = -1;
      public const int ErrorNone = 0;
      public const int ErrorProtocol = 699;
      public const int ErrorSocket = 700;

      public static System.String GetMessage(Exception error) {
         return ExceptionMessageReader.GetExceptionMessage<Exception>(error, 34, 113);
      }

      public static int GetCode(Exception error) {
         int code = ResolveErrorCode(error);
         return code;
      }

      /// <summary>
      /// A ProtocolException keeps its own code, and a SocketException is converted through
      /// SocketErrorCode.q. Anything else, including null, yields ErrorSocket (700).
      /// </summary>
      private static int ResolveErrorCode(Exception error) {
         if (((Object) error is ProtocolException)) {
            return ((ProtocolException) error).GetErrorCode();
         }
         if (((Object) error is SocketException)) {
            return SocketErrorCode.q<System.Runtime.InteropServices.ExternalException>((SocketException) error, 'Ȍ', 521);
         }
         return ErrorSocket;
      }

      private static System.String DescribeError(Exception error) {
         // A ProtocolException's own message is used as it is. Any other exception gets "System
         // error: " put in front of its message.
         if (((Object) error is ProtocolException)) {
            return ((ProtocolException) error).GetErrorMessage();
         }
         return PathAndCryptoSupport.JoinPaths<System.String, System.String>("System error: ", GetMessage(error), 263, 288);
      }

      private int errorCode = 0;

      public ProtocolException(Exception inner, int code, System.String message) : base(message, inner) {
         errorCode = code;
      }
      public ProtocolException(int code, System.String message) : this((Exception) null, code, message) {}
      /// <summary>
      /// A message-only exception gets code 0, which equals ErrorNone.
      /// </summary>
      public ProtocolException(System.String message) : this(0, message) {}
      /// <summary>
      /// Wrapping another exception derives the code from it, and with no message given the message
      /// comes from DescribeError as well.
      /// </summary>
      public ProtocolException(Exception inner, System.String message) : this(inner, ResolveErrorCode(inner), message) {}
      public ProtocolException(Exception inner) : this(inner, DescribeError(inner)) {}

      public virtual int GetErrorCode() {
         return errorCode;
      }

      public virtual System.String GetErrorMessage() {
         return ExceptionMessageReader.GetExceptionMessage<Exception>(this, 785, 834);
      }

      internal static System.Net.EndPoint GetLocalEndPoint<T0>(T0 socket, int key, char check) where T0 : Socket {
         // Returns null unless key XOR check equals 111. For example, GetPort's 302 and 'Ł' (321)
         // give 111.
         if (((key ^ check) - 111) != 0) {
            return null;
         }
         System.Net.EndPoint endPoint = socket.LocalEndPoint;
         CharHolder.Chars[25] = (char) (((uint) CharHolder.Chars[25] + (uint) MelmeTro.ExcelportOps.WebStart.ScratchChars[42]) & 192u);
         return endPoint;
      }
   }

   internal sealed class NetworkHelpers {
      public static long GetUnixTimeMilliseconds() {
         System.DateTime now = OpmlReader.GetTimestamp(924, 923);
         // Subtracts a fixed tick offset from the current time and divides by 10000, the number of
         // 100-nanosecond ticks in a millisecond.
         long milliseconds = (MimeEnvelope.GetTicks(ref now, 193, 216) - 621355968000000000L) / 10000L;
         return milliseconds;
      }

      public static void CopyBytes(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length) {
         ArrayCopier.o<System.Array, System.Array>(source, sourceIndex, destination, destinationIndex, length, 947, 'ϖ');
      }

      public static System.Threading.Thread GetCurrentThread() {
         System.Object thread = EdiWriter2.a(627, 620);
         return (System.Threading.Thread) thread;
      }

      public static void Release(System.Object target) {
         AesKeySettings.PulseWaiters<System.Object>(target, 169, 245);
      }

      public static void Reserve(System.Object target, int timeout) {
         ConnectionSettings4.WaitOnLock<System.Object>(target, timeout, 559, 577);
      }

      public static void Publish(System.Object target) {
         MelmeTro.pub.public_rst.WaitOnLock<System.Object>(target, 'ʿ', 'ʆ');
      }

      public static System.String GetHostName() {
         System.Object hostName = MelmeTro.status_rst.BuildHostToken(459, 428);
         return (hostName as System.String);
      }

      public static bool IsIPv6(System.Net.IPAddress address) {
         bool result = MelmeTro.api.importProfiles_rsb.GetAddressFamily<System.Net.IPAddress>(address, '͈', '̋') == System.Net.Sockets.AddressFamily.InterNetworkV6;
         return result;
      }

      /// <summary>
      /// Returns the first resolved address whose family matches ipv6, in the order the resolver
      /// gives them. A resolver failure becomes a ProtocolException whose code comes from
      /// ResolveErrorCode. When no address matches, the ProtocolException has code 0 and a message
      /// naming the host and the family.
      /// </summary>
      public static System.Net.IPAddress ResolveAddress(System.String hostName, bool ipv6) {
         System.Net.IPAddress[] addresses = null;
         try {
            addresses = (System.Net.IPAddress[]) TransferTaskBase.ResolveHostAddresses<System.String>(hostName, 'ʁ', '˸');
         } catch (System.Exception error) {
            throw new ProtocolException(error);
         }
         for (int index = 0; index < addresses.Length; index++) {
            if (ipv6 && IsIPv6(addresses[index])) {
               return addresses[index];
            }
            if (!ipv6 && !IsIPv6(addresses[index])) {
               return addresses[index];
            }
         }
         System.String[] parts = new System.String[5];
         parts[0] = "Could not detect an IPv";
         parts[1] = ipv6 ? "6" : "4";
         parts[2] = " address for hostname \"";
         parts[3] = hostName;
         parts[4] = "\".";
         throw new ProtocolException(0, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 689, 654));
      }

      public static System.String ResolveAddressText(System.String hostName, bool ipv6) {
         return EdiHelpers.FormatAsString<System.Object>(ResolveAddress(hostName, ipv6), 'ƽ', 507);
      }

      public static System.String GetLocalAddressText(bool ipv6) {
         return ResolveAddressText(GetHostName(), ipv6);
      }

      public static System.String GetLocalIPv4() {
         return GetLocalAddressText(false);
      }

      public static System.Object GetValue(System.Collections.IDictionary dictionary, System.Object key) {
         System.Object value = dictionary[key];
         return value;
      }

      public static void SetValue(System.Collections.IDictionary dictionary, System.Object key, System.Object value) {
         dictionary[key] = value;
      }

      public static int IndexOf(UntypedList list, System.Object value) {
         int index = IndexOfFrom(list, value, 0);
         return index;
      }

      /// <summary>
      /// Null matches only null. Non-null items are compared with ConnectionFacade5.ValuesEqual,
      /// and a start at or past the count returns -1 without looking.
      /// </summary>
      public static int IndexOfFrom(UntypedList list, System.Object value, int start) {
         for (int index = start; index < list.CountItems(); index++) {
            System.Object item = list.PeekAt(index);
            if (((item == null) && (value == null)) || ((item != null) && ConnectionFacade5.ValuesEqual<System.Object, System.Object>(item, value, 412, 453))) {
               return index;
            }
         }
         return -1;
      }

      public static int LastIndexOf(UntypedList list, System.Object value) {
         // Searches from the end, so with duplicates it finds the last match.
         for (int index = list.CountItems() - 1; index >= 0; index--) {
            System.Object item = list.PeekAt(index);
            if (((item == null) && (value == null)) || ((item != null) && ConnectionFacade5.ValuesEqual<System.Object, System.Object>(item, value, 521, 592))) {
               return index;
            }
         }
         return -1;
      }

      public static System.Collections.IEnumerator GetDictionaryEnumerator(System.Collections.IDictionary dictionary) {
         // ObjectTable instances go through SettingsBag.CloneTable first, and the keys of the
         // table it returns are the ones enumerated.
         if ((dictionary is ObjectTable)) {
            dictionary = (System.Collections.IDictionary) SettingsBag.CloneTable<System.Collections.Hashtable>((ObjectTable) dictionary, 189, '\u0099');
         }
         System.Object enumerator = GetEnumerator(dictionary.Keys);
         return enumerator as System.Collections.IEnumerator;
      }

      public static System.Collections.IEnumerator GetEnumerator(System.Collections.ICollection collection) {
         System.Object enumerator = collection.GetEnumerator();
         return enumerator as System.Collections.IEnumerator;
      }

      public static int GetCount(System.Collections.IDictionary dictionary) {
         int count = dictionary.Count;
         return count;
      }

      public static int GetPort(Socket socket) {
         // Returns 0 when there is no socket or no local endpoint. Otherwise the endpoint is cast
         // to IPEndPoint, which throws if it is of another kind.
         if ((socket == null) || (ProtocolException.GetLocalEndPoint<System.Net.Sockets.Socket>(socket, 302, 'Ł') == null)) {
            return 0;
         }
         return ((IPEndPoint) ProtocolException.GetLocalEndPoint<System.Net.Sockets.Socket>(socket, 177, 'Þ')).Port;
      }

      public static System.String GetAddressText(Socket socket) {
         if ((socket == null) || (ProtocolException.GetLocalEndPoint<System.Net.Sockets.Socket>(socket, 260, 'ū') == null)) {
            return "";
         }
         return ((IPEndPoint) ProtocolException.GetLocalEndPoint<System.Net.Sockets.Socket>(socket, 333, 'Ģ')).Address.ToString();
      }

      public static System.String GetRemoteAddressText(Socket socket) {
         // Returns "" when there is no socket or XmlWriter2.K yields null. Otherwise its result is
         // cast to IPEndPoint for the address.
         if ((socket == null) || (XmlWriter2.K<System.Net.Sockets.Socket>(socket, '°', 163) == null)) {
            return "";
         }
         return ((IPEndPoint) XmlWriter2.K<System.Net.Sockets.Socket>(socket, 'Ķ', 293)).Address.ToString();
      }

      public static int GetRemotePort(Socket socket) {
         if ((socket == null) || (XmlWriter2.K<System.Net.Sockets.Socket>(socket, 'á', 242) == null)) {
            return 0;
         }
         return ((IPEndPoint) XmlWriter2.K<System.Net.Sockets.Socket>(socket, 'ȵ', 550)).Port;
      }

      public static bool IsHostName(System.String value) {
         bool result = NetworkHelper.IsValidPattern(value);
         return result;
      }

      public static System.IO.TextReader CreateReader(InputStream stream) {
         System.Object reader = new System.IO.StreamReader((System.IO.Stream) stream);
         return (System.IO.TextReader) reader;
      }

      /// <summary>
      /// Any exception while looking up the encoding or building the reader falls back to a
      /// StreamReader with its default UTF-8 detection.
      /// </summary>
      public static System.IO.TextReader CreateReaderEncoded(InputStream stream, System.String encodingName) {
         System.Object reader;
         try {
            reader = new System.IO.StreamReader((System.IO.Stream) stream, MelmeTro.FeedOps.Sql.GetTextEncoding<System.String>(encodingName, 'ǥ', 418));
         } catch {
            reader = new System.IO.StreamReader((System.IO.Stream) stream);
         }
         return (System.IO.TextReader) reader;
      }

      public static System.IO.TextWriter CreateWriter(InputStream stream) {
         System.Object writer = new System.IO.StreamWriter((System.IO.Stream) stream);
         return (System.IO.TextWriter) writer;
      }

      /// <summary>
      /// Like CreateReaderEncoded, any failure falls back to a StreamWriter with the default UTF-8
      /// encoding.
      /// </summary>
      public static System.IO.TextWriter CreateWriterEncoded(InputStream stream, System.String encodingName) {
         System.Object writer;
         try {
            writer = new System.IO.StreamWriter((System.IO.Stream) stream, MelmeTro.FeedOps.Sql.GetTextEncoding<System.String>(encodingName, 'ɩ', 558));
         } catch {
            writer = new System.IO.StreamWriter((System.IO.Stream) stream);
         }
         return (System.IO.TextWriter) writer;
      }

      /// <summary>
      /// Only IOException triggers the fallbacks. Other exceptions, such as a failed cast of
      /// WrappedStream, reach the caller.
      /// </summary>
      public static long GetStreamLength(InputStream stream) {
         long length;
         try {
            System.Object inner = stream.WrappedStream;
            // The remaining length is the length minus the position. On IOException it falls back
            // to stream.AvailableCount(), and then to 0.
            length = MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<System.IO.Stream>(inner as System.IO.Stream, 143, '¡') - AtanFunction.StreamPosition<System.IO.Stream>((System.IO.Stream) inner, 79, '&');
         } catch (System.IO.IOException) {
            try {
               length = stream.AvailableCount();
            } catch (System.IO.IOException) {
               length = 0L;
            }
         }
         return length;
      }

      public static System.Object CreateInstance(System.Type type) {
         System.Object instance = FileStreamService.y<System.Type>(type, 917, 947);
         return instance;
      }

      /// <summary>
      /// Returns false for null, empty, or text containing a NUL char. Otherwise it reports whether
      /// FileInfoWrapper finds an existing file at that path.
      /// </summary>
      public static bool IsValidAddress(System.String address) {
         if ((address == null) || (EncodeStream.GetStringLength<System.String>(address, 579, 628) == 0)) {
            return false;
         }
         if (SocketSupport.IndexOfChar<System.String>(address, '\0', 948, 1010) >= 0) {
            return false;
         }
         bool result = new FileInfoWrapper(address).Exists();
         return result;
      }

      public NetworkHelpers() {}
   }

   /// <summary>
   /// Every conversion and count member forwards to innerEncoding with the same arguments, so
   /// behavior differs from the wrapped encoding only in GetPreamble.
   /// </summary>
   internal sealed class ConfigurableEncoding : System.Text.Encoding {
      private System.Text.Encoding innerEncoding;
      private PdfDocument.PdfFlags flags;

      /// <summary>
      /// flags.enabled ends up equal to emitPreamble. The constructor that takes only an encoding
      /// passes false.
      /// </summary>
      public ConfigurableEncoding(System.Text.Encoding encoding, bool emitPreamble) {
         flags = new PdfDocument.PdfFlags();
         innerEncoding = null;
         bool initial = false;
         flags.enabled = initial;
         innerEncoding = encoding;
         bool enabled = emitPreamble;
         flags.enabled = enabled;
      }

      internal ConfigurableEncoding(System.Text.Encoding encoding) : this(encoding, false) {}

      public override byte[] GetPreamble() {
         // When emitPreamble is false, SessionBase.emptyBytes is returned instead of the inner encoding's
         // preamble, so writers that ask for one get that array.
         if (flags.enabled) {
            return ChartPart.FormulaReference.GetEncodingPreamble<System.Text.Encoding>(innerEncoding, 'Ÿ', 313);
         }
         return SessionBase.emptyBytes;
      }

      public override int GetByteCount(char[] chars, int index, int count) {
         int result = LiteralDataPacket.G<System.Text.Encoding>(innerEncoding, chars, index, count, 47, 122);
         return result;
      }

      public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) {
         int result = TimeValue.EncodeToBuffer<System.Text.Encoding>(innerEncoding, chars, charIndex, charCount, bytes, byteIndex, 12, 'A');
         return result;
      }

      public override int GetCharCount(byte[] bytes, int index, int count) {
         int result = SqlDatabase.Q<System.Text.Encoding>(innerEncoding, bytes, index, count, '\u0015', 103);
         return result;
      }

      public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) {
         int result = AmazonEcsClient.DecodeChars<System.Text.Encoding>(innerEncoding, bytes, byteIndex, byteCount, chars, charIndex, 86, 48);
         return result;
      }

      public override int GetMaxByteCount(int charCount) {
         int result = UnaryNode.GetEncodedBufferSize<System.Text.Encoding>(innerEncoding, charCount, 'ϔ', 'Ϲ');
         return result;
      }

      public override int GetMaxCharCount(int byteCount) {
         int result = MelmeTro.PortOps.SendToPort.CalcMaxCharCount<System.Text.Encoding>(innerEncoding, byteCount, 326, 373);
         return result;
      }
   }
}
