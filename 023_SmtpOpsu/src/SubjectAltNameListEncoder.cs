/*
 * Encodes a list of SubjectAltName entries inside one ASN.1 SEQUENCE (tag 48). While decoding, it
 * makes the base FrameStream create SubjectAltName frames. Static helpers forward to
 * StringBuilder.Append, Socket.LocalEndPoint and Socket.IOControl, ignoring their trailing integer
 * or char arguments.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys;

namespace SmtpOpsu {
internal sealed class SubjectAltNameListEncoder : FrameStream {
	/// <summary>
	/// The first argument is cast to StringBuilder, so passing any other class type fails the cast
	/// at run time.
	/// </summary>
	internal static void W<T0>(T0 a, long value, int c, char d) where T0 : class { ((System.Text.StringBuilder)(object)a).Append(value); }

  public SubjectAltNameListEncoder() : base () {
    base.ExpectedTag = 48;
  }

  public override void Encode(Asn1Codec data) {
    Asn1Codec vData = new Asn1Codec();
    int i;
    for (i = 0; i < Frames.GetSize(); i++) {
      // An item that is not a SubjectAltName stops encoding with the same code and message used by
      // the extension list.
      if (!(Frames.ItemAt(i) is SubjectAltName)) {
        throw new SmtpException(222, "Type validation error in Extensions.");
      }
      ((SubjectAltName)Frames.ItemAt(i)).Encode(vData);
    }
    vData.SetIdentifier(ExpectedTag);
    data.WriteEncoded(vData.BuildEncoding());
  }

#pragma warning disable
  protected internal override AsnElement CreateFrame() {
    AsnElement result = new SubjectAltName();
    return result;
  }

  internal static EndPoint GetLocalEndPoint<T0>(T0 socket, int key1, char key2) where T0 : Socket {
    return socket.LocalEndPoint;
  }

  /// <summary>
  /// Returns the number of bytes Socket.IOControl placed in optionOut.
  /// </summary>
  internal static int ControlSocketIO<T0>(T0 socket, IOControlCode code, byte[] optionIn, byte[] optionOut, short key1, int key2) where T0 : Socket {
    return socket.IOControl(code, optionIn, optionOut);
  }
#pragma warning restore
}
}
