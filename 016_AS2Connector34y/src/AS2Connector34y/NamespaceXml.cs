/*
 * Static helpers; the private constructor blocks instances. BuildNamespaceDeclaration fills a
 * fixed XML element template, and BuildNamespace calls it with the same string as prefix and name
 * and version 1. The other helpers each wrap one framework call (hash size, collection set,
 * Socket.Connected, Directory.Exists) and ignore their trailing char, short or int arguments.
 */
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Collections.Specialized;
using System.IO;
using System.Threading;

#pragma warning disable 1591

namespace AS2Connector34y
{
  public class NamespaceXml
  {
    private NamespaceXml()
    {
    }

    internal static int GetHashSize<T0>(T0 a, char b, char d) where T0 : HashAlgorithm
    {
      int num1 = a.HashSize;
      return num1;
    }

    public static string BuildNamespace(string a)
    {
      string str = BuildNamespaceDeclaration(a, a, 1);
      return str;
    }

    public static string BuildNamespaceDeclaration(string a, string b, int d)
    {
      // The name attribute ends with a, then "Ops/v", then d, so a="Pay", d=2 ends it with
      // ?PayOps/v2/.
      object[] objArray = new object[7]
      {
        "<ns prefix='",
        b,
        "' name='http://www.vendor.example/ns?",
        a,
        "Ops/v",
        d,
        "/' />"
      };
      string str = string.Concat(objArray);
      return str;
    }

    internal static void SetHeader<T0, T1, T2>(T1 a, T2 b, T0 d, short e, short h)
      where T0 : class
      where T1 : NameValueCollection
      where T2 : class
    {
      a[b as string] = d as string;
    }

    internal static bool IsSocketConnected<T0>(T0 a, short b, char d) where T0 : Socket
    {
      bool connected = a.Connected;
      return connected;
    }

    internal static bool DirectoryExists<T0>(T0 a, int b, short d) where T0 : class
    {
      // A non-string a becomes null through as, and Directory.Exists returns false for null.
      bool exists = Directory.Exists(a as string);
      return exists;
    }

    internal sealed class LockHolder
    {
      internal ReaderWriterLock RwLock;
    }
  }
}
