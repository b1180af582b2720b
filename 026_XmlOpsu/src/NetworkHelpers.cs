/*
 * Static helpers that pass socket, DNS, threading and dictionary calls on to other classes, with
 * no state of their own. Host lookup runs from ResolveHostString into ResolveHostAddress. That
 * method resolves the host, returns the first address of the requested family, and throws
 * AsnDecodeException when the lookup fails or no address matches. Key enumeration handles
 * Hashtable inputs separately from other dictionaries. The remote-endpoint helpers return fallback
 * values instead of throwing when the socket or its endpoint is null.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace XmlOpsu
{
    internal sealed class NetworkHelpers
    {
        public static void CopyBlock(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int count)
        {
            CryptoProvider.CopyArray(source, sourceOffset, destination, destinationOffset, count, 227, 128);
        }
        public static Thread GetCurrentThread()
        { Thread thread = MessageResources.P(378, 281);
            return thread;
        }
        public static void ReleaseObject(object target) { TbsCertificate2.NotifyAll(target, 517, 559); }
        public static void WriteValue(object target, int value) { ImplicitTag.P(target, value, 755, 706); }
        public static string GetHostName()
        { string hostName = ExtendedSequence.GetHostName(790, 795);
            return hostName;
        }
        public static bool IsIPv6(IPAddress address)
        { bool result = XPathNode2.ResolveAddressFamily(address, 43, 111) == AddressFamily.InterNetworkV6;
            return result;
        }
        public static IPAddress ResolveHostAddress(string host, bool preferIPv6)
        { IPAddress[] addresses = null;
            try
            {
                // Any lookup exception is wrapped as the inner exception of AsnDecodeException, so
                // callers only need to catch that one type.
                addresses = RsbConnectorException.ResolveHost(host, 354, 367);
            }        catch (Exception ex)
            {
                throw new AsnDecodeException(ex);
            }
        int index = 0;
            while (index < addresses.Length)
            {
                IPAddress found;
            bool matches = preferIPv6 && (IsIPv6(addresses[index]));

                if (matches)
                {
                    found = addresses[index];
                    return found;
                }        matches = !preferIPv6 && !(IsIPv6(addresses[index]));

                if (matches)
                {
                    found = addresses[index];
                    return found;
                }    index++;
            }
        // Reached only when no address of the requested family exists. The error code is 0, and
        // the message names the family ("4" or "6") and the host in quotes.
        int code = 0;
            string[] parts = new string[5];
            parts[0] = "Could not detect an IPv";
            parts[1] = preferIPv6 ? "6" : "4";
            parts[2] = " address for hostname \"";
            parts[3] = host;
            parts[4] = "\".";

            throw new AsnDecodeException(code, WideEncryptor.ConcatStrings(parts, 459, 489));
        }
        public static string ResolveHostString(string host, bool preferIPv6)
        { string text = HmacSha384.ObjectToString(ResolveHostAddress(host, preferIPv6), 532, 602);
            return text;
        }
        public static object GetDictionaryValue(IDictionary dictionary, object key)
        { object value = dictionary[key];
            return value;
        }
        public static void SetDictionaryValue(IDictionary dictionary, object key, object value)
        {         dictionary[key] = value;
        }
        public static IEnumerator GetKeysEnumerator(IDictionary dictionary)
        { IEnumerator enumerator;
            // A Hashtable is first passed through CombinedHash.CloneTable, and its keys are taken
            // from that result rather than from the argument. Any other IDictionary is enumerated
            // directly.
            bool notHashtable = !(dictionary is Hashtable);

            if (!notHashtable)
            {
                dictionary = (IDictionary)CombinedHash.CloneTable((Hashtable)(object)dictionary, 276, 345);
            }        enumerator = GetEnumeratorOf(dictionary.Keys);

            return enumerator;
        }
        public static IEnumerator GetEnumeratorOf(ICollection collection)
        { IEnumerator enumerator = collection.GetEnumerator();

            return enumerator;
        }
        public static int GetDictionaryCount(IDictionary dictionary)
        { int count = dictionary.Count;
            return count;
        }
        public static string GetRemoteAddress(Socket socket)
        { string address;
            // A null socket or a missing remote endpoint yields BufferDefaults.jt. Otherwise the
            // endpoint is fetched a second time and cast to IPEndPoint, which throws
            // InvalidCastException for a non-IP endpoint.
            bool noEndPoint = !((socket != null) && (CombinedHash.GetRemoteEndPoint(socket, 752, 704) != null));

            if (noEndPoint)
            {
                address = BufferDefaults.jt;
            }        else
            {
                address = ((IPEndPoint)(object)CombinedHash.GetRemoteEndPoint(socket, 122, 74)).Address.ToString();
            }
            return address;
        }
        public static int GetRemotePort(Socket socket)
        { int port;
            // Same guard as GetRemoteAddress, but the fallback here is port 0.
            bool noEndPoint = !((socket != null) && (CombinedHash.GetRemoteEndPoint(socket, 174, 158) != null));

            if (noEndPoint)
            {
                port = 0;
            }        else
            {
                port = ((IPEndPoint)(object)CombinedHash.GetRemoteEndPoint(socket, 935, 919)).Port;
            }
            return port;
        }
    }
}
