/*
 * Looks up Winsock service entries by name or by port and turns the native results into managed
 * values. Each lookup brackets its native call with WSAStartup and WSACleanup, reads the servent
 * before cleanup runs, and returns a default servent when nothing is found. JoinAliases walks an
 * entry's alias pointers and decodes each one through ReadStringFromPointer.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using MelmeTro.As2connectorOps;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class ServiceLookup
    {
        [DllImport("Ws2_32.dll", EntryPoint = "WSAStartup")]
        private static extern int WsaStartup(ushort versionRequested, IntPtr wsaData);
        [DllImport("Ws2_32.dll", EntryPoint = "WSACleanup")]
        private static extern int WsaCleanup();
        [DllImport("Ws2_32.dll", EntryPoint = "getservbyname")]
        private static extern IntPtr GetServByName(string name, string protocol);
        [DllImport("Ws2_32.dll", EntryPoint = "getservbyport")]
        private static extern IntPtr GetServByPort(short port, string protocol);
        [DllImport("Ws2_32.dll", EntryPoint = "WSAGetLastError")]
        private static extern int WsaGetLastError();

        internal static servent GetServiceByName(string name, string protocol)
        {
            // The layout object becomes the buffer that WSAStartup fills; 257 is 0x0101, so the
            // major and minor version bytes are both 1.
            StructBase structBase = new CertStructLayout();
            ushort wVersionRequested = 257;
            int num =
            WsaStartup(wVersionRequested, (IntPtr)structBase);
            if (num != 0)
            {
                throw new CSystemException(WsaGetLastError());
            }
            servent result = default(servent);
            // The finally block pairs this startup with one WsaCleanup even on an early return,
            // which keeps Winsock's startup count balanced.
            try
            {
                IntPtr intPtr =
                GetServByName(name, protocol);
                if (!As2Message.HandlesEqual(intPtr, IntPtr.Zero, 812, 893))
                {
                    // The entry is read here, before the finally block releases Winsock, and its
                    // port is then put in host byte order.
                    result = (servent)SystemNTLM.ReadStructure<Type>(intPtr, typeof(servent), 340, '\u0122');
                    result.port = SocketTransport.ConvertNetworkToHostShort(result.port, 933, 926);
                    return result;
                }
            }
            finally
            {
                WsaCleanup();
            }
            return result;
        }

        internal static servent GetServiceByPort(int port, string protocol)
        {
            StructBase gj = new CertStructLayout();
            ushort chcode = 257;
            int code =
            WsaStartup(chcode, (IntPtr)gj);
            if (code != 0)
            {
                throw new CSystemException(WsaGetLastError());
            }
            servent result = default(servent);
            try
            {
                IntPtr pIntPtr =
                GetServByPort(MessageUtility.ToNetworkShort((short)port, 933, '\u0391'), protocol);
                if (!As2Message.HandlesEqual(pIntPtr, IntPtr.Zero, 29, 76))
                {
                    return result = (servent)SystemNTLM.ReadStructure<Type>(pIntPtr, typeof(servent), 469, '\u01A3');
                }
            }
            finally
            {
                WsaCleanup();
            }
            return result;
        }

        internal static string JoinAliases(servent entry)
        {
            // When there is no alias list, the method returns an empty string.
            if (!As2Message.HandlesEqual(CodeSetUsage.e(entry.aliases, 517, '\u0254'), IntPtr.Zero, 778, 859))
            {
                IntPtr intPtr = NumberHelper.B(CodeSetUsage.e(entry.aliases, 172, '\u00FD'), 378, 260);
                string text = "";
                // Each pass adds a space only after the first alias and appends the next one. It
                // then steps entry.aliases one slot and reads the next pointer, stopping at a zero
                // one, so aliases "www" and "http" give "www http".
                while (intPtr != IntPtr.Zero)
                {
                    text = ContextHelper.JoinStrings<string, string>(text, HashDeriveBytes.GetStringLength<string>(text, '\u0192', '\u0181') > 0 ? " " : "", '\u0188', '\u01C1');
                    text = ContextHelper.JoinStrings<string, string>(text, ReadStringFromPointer(intPtr), '}', '4');
                    entry.aliases = (int)new IntPtr(entry.aliases + AppLock.Y(793, 867));
                    intPtr = Marshal.ReadIntPtr((IntPtr)entry.aliases);
                }
                return text;
            }
            return "";
        }

        protected static string ReadStringFromPointer(IntPtr pointer)
        {
            // Counts the bytes before the first zero byte, so 'f','t','p',0 gives 3 and a leading
            // zero gives an empty string.
            int num = 0;
            while (X12Interchange.ReadMarshalByte(pointer, num, 32, 104) != 0)
            {
                num++;
            }
            byte[] pDest = new byte[num];
            BlowfishCipher.CopyUnmanaged(pointer, pDest, 0, num, 994, '\u03FF');
            return EdiEncodedPart.GetEncoding(618, '\u0249').GetString(pDest, 0, pDest.Length);
        }
    }
}
