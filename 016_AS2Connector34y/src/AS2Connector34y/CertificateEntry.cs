/*
 * Holds one certificate of a store with its key id, friendly name and private-key flag, plus two
 * small helpers that set a web request's timeout and report whether a stream can be written.
 */
using System.Security.Cryptography;
using AS2Connector34y;
using MelmeTro;
namespace AS2Connector34y
{
 internal sealed class CertificateEntry
 {
 internal string KeyId = "";
 internal string FriendlyName =

 "";
 internal ExtendedCertificateOrCertificate Certificate = null;
 internal bool HasPrivateKey =

 false;
 public CertificateEntry()
 {
 }
 internal static void ApplyRequestTimeout<T0>(T0 request, int timeout,

 char seed1, char seed2) where T0 : System.Net.WebRequest
 {
 request.Timeout = timeout;
 }

 internal static bool IsStreamWritable<T0>(T0 stream,

 int seed1, short seed2) where T0 : System.IO.Stream
 {
 return stream.CanWrite;
 }
 }
}
