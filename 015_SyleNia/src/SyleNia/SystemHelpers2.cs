/*
 * Static helpers used across the program for time, host and address lookup, socket endpoint
 * details, list searches, dictionary access and text stream creation. Address lookup chains
 * upward: GetLocalAddressText asks GetLocalHostAddress for IPv4, which resolves the local host
 * name through ResolveAddressString and ResolveAddress and turns the chosen IPAddress into text.
 * The list searches share one equality rule where two nulls match and a null never matches a
 * non-null value. Reader and writer factories fall back to the default StreamReader or
 * StreamWriter when the named encoding can't be used.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SyleNia
{
    sealed class SystemHelpers2
    {
        public static long GetUnixTimeMillis()
        {
            DateTime now = BerStream.GetCurrentUtc('ȸ', 520);
            // 621355968000000000 is the DateTime tick count of 1970-01-01 and a millisecond has
            // 10000 ticks, so a time 10000 ticks after the epoch yields 1.
            return (TimeRecord.GetTicks(ref now, '\t', 56) - 621355968000000000L) / 10000L;
        }

        public static void CopyBytes(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
        {
            Cookie.CopyArray<Array, Array>(source, sourceIndex, destination, destinationIndex, length, 386, 485);
        }

        public static Thread GetCurrentThread()
        {
            return XmlTreeNode.GetCurrentThread('÷', 223) as Thread;
        }

        public static void ValidateObject(object value)
        {
            CommonHelpers.PulseObject<object>(value, 408, 'ǻ');
        }

        public static void CheckValue(object value, int timeout)
        {
            HmacSha256.TryWait<object>(value, timeout, 'ð', 229);
        }

        public static void CheckReference(object value)
        {
            StringBuilderWrapper.TryWait<object>(value, 'Κ', 984);
        }

        public static string GetLocalHostName()
        {
            return SystemInfo.GetHostInfo('ϳ', 983) as string;
        }

        public static bool IsIPv6Address(IPAddress address)
        {
            return CharBuilder.GetAddressFamily<IPAddress>(address, 809, '͟') == AddressFamily.InterNetworkV6;
        }

        public static IPAddress ResolveAddress(string hostName, bool useIPv6)
        {
            IPAddress[] addresses;
            try
            {
                // Any resolver failure is rethrown wrapped in SslChainException, so callers see
                // one exception type.
                addresses = (IPAddress[])MiscHelpers.ResolveHostAddresses<string>(hostName, 150, 'À');
            }
            catch (Exception ex)
            {
                throw new SslChainException(ex);
            }

            // Returns the first address, in resolver order, whose family matches; useIPv6 false
            // picks the first IPv4-side (non-IPv6) entry.
            for (int i = 0; i < addresses.Length; i++)
            {
                if (IsIPv6Address(addresses[i]) == useIPv6)
                {
                    return addresses[i];
                }
            }

            // With no match, e.g. hostName "srv" and useIPv6 false, the message reads: Could not
            // detect an IPv4 address for hostname "srv".
            string[] parts = new string[5];
            parts[0] = "Could not detect an IPv";
            parts[1] = useIPv6 ? "6" : "4";
            parts[2] = " address for hostname \"";
            parts[3] = hostName;
            parts[4] = "\".";
            throw new SslChainException(0, ExtKeyUsage.JoinStrings(parts, 'ύ', 'ϟ'));
        }

        public static string ResolveAddressString(string hostName, bool useIPv6)
        {
            return OtherPrimeInfo.ToText<object>(ResolveAddress(hostName, useIPv6), '\u0006', 118) as string;
        }

        public static string GetLocalHostAddress(bool useIPv6)
        {
            return ResolveAddressString(GetLocalHostName(), useIPv6);
        }

        public static string GetLocalAddressText()
        {
            return GetLocalHostAddress(false);
        }

        public static object GetDictionaryValue(IDictionary dictionary, object key)
        {
            return dictionary[key];
        }

        public static void SetDictionaryValue(IDictionary dictionary, object key, object value)
        {
            dictionary[key] = value;
        }

        public static int IndexOfItem(ObjectList list, object value)
        {
            return IndexOfItemFrom(list, value, 0);
        }

        public static int IndexOfItemFrom(ObjectList list, object value, int startIndex)
        {
            // Count is re-read on each pass; a startIndex at or past the end, or a negative one
            // that the list rejects, never yields a match here beyond what GetValue allows, and an
            // empty list gives -1.
            for (int i = startIndex; i < list.GetCount(); i++)
            {
                object item = list.GetValue(i);
                // The non-null item is the receiver of the equality helper, so value may be null
                // there and simply doesn't match.
                if ((item == null && value == null) || (item != null && EntryMetadata.ObjectsEqual<object, object>(item, value, 488, 509)))
                {
                    return i;
                }
            }
            return -1;
        }

        public static int LastIndexOfItem(ObjectList list, object value)
        {
            // Scans from the end so the highest matching index wins; an empty list starts at -1
            // and returns -1 at once.
            for (int i = list.GetCount() - 1; i >= 0; i--)
            {
                object item = list.GetValue(i);
                if ((item == null && value == null) || (item != null && EntryMetadata.ObjectsEqual<object, object>(item, value, 315, 302)))
                {
                    return i;
                }
            }
            return -1;
        }

        public static IEnumerator GetKeysEnumerator(IDictionary dictionary)
        {
            // For ExtendedHashtable the keys come from the object returned by CloneObject, not
            // from the passed table.
            if (dictionary is ExtendedHashtable)
            {
                dictionary = (IDictionary)AsnResolverElement.CloneObject<Hashtable>((ExtendedHashtable)dictionary, 572, 549);
            }
            return GetCollectionEnumerator(dictionary.Keys);
        }

        public static IEnumerator GetCollectionEnumerator(ICollection collection)
        {
            return collection.GetEnumerator();
        }

        public static int GetDictionaryCount(IDictionary dictionary)
        {
            return dictionary.Count;
        }

        public static int GetRemotePort(Socket socket)
        {
            // A missing socket or an unconnected one gives 0 instead of throwing; a non-IPEndPoint
            // endpoint would make the cast throw InvalidCastException.
            if (socket == null || socket.RemoteEndPoint == null)
            {
                return 0;
            }
            return ((IPEndPoint)socket.RemoteEndPoint).Port;
        }

        public static string GetRemoteAddress(Socket socket)
        {
            if (socket == null || socket.RemoteEndPoint == null)
            {
                // Empty string, not null, is the value for a missing socket or endpoint.
                return "";
            }
            return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
        }

        public static string GetLocalAddress(Socket socket)
        {
            if (socket == null || socket.LocalEndPoint == null)
            {
                return "";
            }
            return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
        }

        public static int GetLocalPort(Socket socket)
        {
            if (socket == null || socket.LocalEndPoint == null)
            {
                return 0;
            }
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        public static bool IsNumericAddress(string value)
        {
            return NameSequence.FileExists<string>(value, 'ǥ', 'ƽ');
        }

        public static TextReader CreateStreamReader(ByteStream stream)
        {
            // Without an encoding StreamReader detects a byte order mark and otherwise reads
            // UTF-8.
            return new StreamReader(stream);
        }

        public static TextReader CreateStreamReaderWithEncoding(ByteStream stream, string encodingName)
        {
            // Any failure, from the encoding lookup or the constructor, falls back to the default
            // reader.
            try
            {
                return new StreamReader(stream, Bzip2Inflater.GetEncoding<string>(encodingName, 'ͬ', 866));
            }
            catch
            {
                return new StreamReader(stream);
            }
        }

        public static TextWriter CreateStreamWriter(ByteStream stream)
        {
            return new StreamWriter(stream);
        }

        public static TextWriter CreateStreamWriterWithEncoding(ByteStream stream, string encodingName)
        {
            try
            {
                // As with readers, any failure falls back to a StreamWriter with its default UTF-8
                // encoding.
                return new StreamWriter(stream, Bzip2Inflater.GetEncoding<string>(encodingName, '˭', 739));
            }
            catch
            {
                return new StreamWriter(stream);
            }
        }

        public static long GetRemainingLength(ByteStream stream)
        {
            try
            {
                // Length minus position is tried first; an IOException from either moves to the
                // stream's own count, and a second IOException gives 0. Other exceptions are not
                // caught.
                Stream inner = stream.InnerStream;
                return RandomHelper.GetStreamLength<Stream>(inner, 595, 'ȇ') - SessionSettings.GetStreamPosition<Stream>(inner, 926, 913);
            }
            catch (IOException)
            {
            }

            try
            {
                return stream.GetAvailableBytes();
            }
            catch (IOException)
            {
                return 0L;
            }
        }

        public static object CreateInstanceOf(Type type)
        {
            return ObjectFactory.CreateInstance<Type>(type, 'ǅ', 'Ǧ');
        }

        public static bool IsIPAddressString(string value)
        {
            // Null and empty input return false before the search for a '\0' character.
            if (value == null || CharReader.GetStringLength<string>(value, 232, '©') == 0)
            {
                return false;
            }
            if (SerializerList.FindIndex<string>(value, '\0', 871, 876) >= 0)
            {
                return false;
            }
            return new FileHandle(value).Exists();
        }

        public SystemHelpers2()
        {
        }

        static SystemHelpers2()
        {
            AsnResolverElement.RegisterResolver();
        }

        internal static bool IsSocketBlocking<T0>(T0 socket, short key1, int key2) where T0 : System.Net.Sockets.Socket
        {
            return socket.Blocking;
        }

        internal static bool IsTextModified<T0>(T0 textBox, short key1, short key2) where T0 : System.Windows.Forms.TextBoxBase
        {
            return textBox.Modified;
        }
    }
}
