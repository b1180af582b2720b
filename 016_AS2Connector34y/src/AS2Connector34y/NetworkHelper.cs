/*
 * Static wrappers for threads, monitors, DNS lookups, dictionary access, socket peer details and
 * text readers. Host resolution holds most of the logic: it picks the first address of the
 * requested IP family and reports failures as ConnectorException2. The socket helpers return empty
 * values when there is no socket or no remote endpoint.
 */
namespace AS2Connector34y
{
    #region Using Directives
    using System;
    using System.Collections;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    #endregion

    ///<summary>
    /// Helper functions for threads, host name resolution, dictionaries and sockets.
    ///</summary>
    internal sealed class NetworkHelper
    {
        #region "Bridge Methods"

        public static void CopyBytes(byte[] source, int sourceIndex, byte[] dest, int destIndex, int MaxLen)
        {
            // Array.Copy throws when either range falls outside its array; MaxLen is the exact
            // count copied.
            Array.Copy(source, sourceIndex, dest, destIndex, MaxLen);
        }

        public static Thread GetCurrentThread()
        {
            Thread ethread = Thread.CurrentThread;
            return ethread;
        }

        public static void CloseObject(object TCPStream)
        {
            MelmeTro.As2connectorOps.CreateCert.PulseWaiters<object>(TCPStream, 193, 195);
        }

        public static void ApplyOptions(object TCPStream, int Timeout)
        {
            // Monitor.Wait requires the caller to hold the lock on TCPStream; it releases it,
            // blocks until a pulse or until Timeout milliseconds pass, then reacquires it.
            Monitor.Wait(TCPStream, Timeout);
        }

        public static string GetMachineName()
        {
            string LocalName = Environment.MachineName;
            return LocalName;
        }

        public static bool IsIPv6(IPAddress address)
        {
            bool isIPv6 = address.AddressFamily == AddressFamily.InterNetworkV6;
            return isIPv6;
        }

        public static IPAddress ResolveHostAddress(string HostName, bool IPv6)
        {
            IPAddress[] IPHostEntry = null;
            try
            {
                // Any lookup failure is wrapped; through the constructor chain a SocketException's
                // ErrorCode becomes the fault code and the message gains the "System error: "
                // prefix.
                IPHostEntry = Dns.GetHostAddresses(HostName);
            }
            catch (Exception ex)
            {
                throw new ConnectorException2(ex);
            }

            // Returns the first address of the requested family in DNS order; with IPv6 false and
            // results of one IPv6 then one IPv4 address, the IPv4 one is returned.
            for (int i = 0; i < IPHostEntry.Length; i++)
            {
                if (IPv6 && IsIPv6(IPHostEntry[i]))
                {
                    return IPHostEntry[i];
                }
                else if (!IPv6 && !IsIPv6(IPHostEntry[i]))
                {
                    return IPHostEntry[i];
                }
            }

            // When no address matches, the error carries fault code 0 and a message naming the
            // family and host.
            int FaultCode = 0;
            string[] accessDeinied = { "Could not detect an IPv", IPv6 ? "6" : "4", " address for hostname \"", HostName, "\"." };
            throw new ConnectorException2(FaultCode, String.Concat(accessDeinied));
        }

        public static string ResolveHostName(string HostName, bool IPv6)
        {
            string IPAddress = ResolveHostAddress(HostName, IPv6).ToString();
            return IPAddress;
        }

        public static object GetItem(IDictionary phash, object skey)
        {
            object value = phash[skey];
            return value;
        }

        public static void SetItem(IDictionary phash, object skey, object sVal)
        {
            phash[skey] = sVal;
        }

        public static IEnumerator GetKeyEnumerator(IDictionary phash)
        {
            // Only Hashtable instances go through this extra call before their keys are
            // enumerated.
            if (phash is Hashtable)
                phash = (IDictionary)OS.o<Hashtable>((Hashtable)phash, 160, 229);
            return GetCollectionEnumerator(phash.Keys);
        }

        public static IEnumerator GetCollectionEnumerator(ICollection coll)
        {
            return coll.GetEnumerator();
        }

        public static int GetCount(IDictionary phash)
        {
            return phash.Count;
        }
        #endregion

        ///<summary>
        /// Retrieves the remote client address
        ///</summary>
        public static string GetRemoteAddress(Socket clnt)
        {
            string remoteAddress = "";
            // A null socket or missing remote endpoint yields an empty string; otherwise the
            // endpoint must be an IPEndPoint for the cast to succeed.
            if (clnt == null || (clnt.RemoteEndPoint == null))
            {
                remoteAddress = "";
            }
            else
            {
                remoteAddress = ((IPEndPoint)clnt.RemoteEndPoint).Address.ToString();
            }

            return remoteAddress;
        }

        ///<summary>
        /// Retrieves the remote client port
        ///</summary>
        public static int GetRemotePort(Socket clnt)
        {
            int remotePort = 0;
            // Returns 0 in the same cases where GetRemoteAddress returns an empty string.
            if (clnt == null || (clnt.RemoteEndPoint == null))
            {
                remotePort = 0;
            }
            else
            {
                remotePort = ((IPEndPoint)clnt.RemoteEndPoint).Port;
            }

            return remotePort;
        }

        ///<summary>
        /// Creates a reader over the stream with the named encoding, or the default one
        ///</summary>
        public static TextReader CreateTextReader(EdiStream stream, string encodingName)
        {
            StreamReader reader;
            try
            {
                // Encoding.GetEncoding throws for an unknown or null name, and the catch then
                // builds a reader with StreamReader's default UTF-8 handling; any exception from
                // this first constructor lands in the same fallback.
                reader = new StreamReader((Stream)stream, Encoding.GetEncoding(encodingName));
            }
            catch
            {
                reader = new StreamReader((Stream)stream);
            }
            return reader;
        }
    }
}
