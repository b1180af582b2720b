/*
 * Static pass-throughs to ArrayList.IndexOf, Socket.GetSocketOption and CertLib.GetExtensionCount.
 * Each ignores its two trailing integer arguments, and IndexOfItem casts the item to object before
 * the lookup.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu {

internal sealed class SocketNativeHelper : KeyFrame {
  public SocketNativeHelper() {
  }

  internal static int IndexOfItem<T0, T1>(T0 list, T1 item, int key1, short key2) where T0 : ArrayList {
    return list.IndexOf((object)item);
  }

  internal static object GetSocketOptionValue<T0>(T0 socket, SocketOptionLevel level, SocketOptionName name, short key1, int key2) where T0 : Socket {
    return socket.GetSocketOption(level, name);
  }

  internal static int GetExtensionCount(IntPtr certContext, int key1, int key2) {
    return CertLib.GetExtensionCount(certContext);
  }
}
}
