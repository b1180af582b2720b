/*
 * Encodes an ASN.1 SET (tag 49) of ExtendedCertificateChoice children. Each child is written into
 * a scratch buffer in index order, and the buffer is then emitted under this element's tag. New
 * children are created as ExtendedCertificateChoice. A static Socket.Send wrapper is also
 * included.
 */
using System;

namespace SFTPConnector10U {

internal sealed class ExtendedCertificateSet : AsnConstructedElement {
  public ExtendedCertificateSet() {
    this.Tag = 49;
  }

  public override void WriteTo(Asn1Reader writer) {
    object buffer = new Asn1Reader();
    for ( int i = 0; i < base.Children.GetCount(); i++ ) {
      bool d = base.Children.GetElementAt(i) is AsnElement;
      if ( !d ) {
        throw new SftpException2(222, "Type validation error in ExtendedCertificatesAndCertificates.");
      }
      ((ExtendedCertificateChoice)base.Children.GetElementAt(i)).WriteTo((Asn1Reader)buffer);
    }
    ((Asn1Reader)buffer).SetOffset(this.Tag);
    writer.WriteEncoded(((Asn1Reader)buffer).BuildEncoded());
  }

  /// <summary>
  /// Each decoded child is created as an ExtendedCertificateChoice, so it picks its own alternative
  /// from the tag byte.
  /// </summary>
  protected internal override AsnElement CreateChildElement() {
    object child = new ExtendedCertificateChoice();
    return child as AsnElement;
  }

  /// <summary>
  /// Returns the number of bytes Socket.Send reports as sent; the key arguments are ignored.
  /// </summary>
  internal static int SendPayload<T0>(T0 socket, byte[] buffer, int offset, int size, System.Net.Sockets.SocketFlags flags, short key1, int key2) where T0 : System.Net.Sockets.Socket {
    return socket.Send(buffer, offset, size, flags);
  }
}
}
