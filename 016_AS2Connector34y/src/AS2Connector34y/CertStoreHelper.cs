/*
 * Opens a named certificate store through WinSSL.CertOpenStore with the caller's flags and returns
 * the handle; when As2Message.HandlesEqual matches it against IntPtr.Zero, it throws
 * ConnectorException2 code 271 with the formatted last system error.
 */
using System;
using System.Windows.Forms;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
    sealed class CertStoreHelper
    {
        internal static IntPtr OpenCertStore(int
          flags, string storeName)
        {
          IntPtr handle = WinSSL.CertOpenStore(10, 0, IntPtr.Zero,
            flags, storeName);
          if (As2Message.HandlesEqual(handle, IntPtr.Zero, 825, 872))
            throw new ConnectorException2(271, ContextHelper.JoinStrings("Cannot open certificate store: ",
              NSSystem.FormatLastError(), 's',
              ':'));
          return handle;
        }

        internal sealed class StoreState { internal MessageContext Context; }

    }
}
