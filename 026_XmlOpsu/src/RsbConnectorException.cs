/*
 * Wraps connector failures as RSBException with an empty first argument, built from a message or
 * from a cause's message and stack trace; two static helpers forward to Convert and Dns.
 */
using System;
using MelmeTro;

namespace XmlOpsu {

  public class RsbConnectorException: RSBException {
    public RsbConnectorException(string message): base("", message) {}

    public RsbConnectorException(System.Exception cause): base("", HttpConnection2.GetErrorMessage(cause, 537, 591), Asn1OidIdentifier.GetExceptionStackTrace(cause, 782, 803)) {}

  internal static string ToRadixString(long value, int radix, int seed, int key) {
    return Convert.ToString(value, radix);
  }
  internal static System.Net.IPAddress[] ResolveHost(string host, int seed, int key) {
    return System.Net.Dns.GetHostAddresses(host);
  }
}
}
