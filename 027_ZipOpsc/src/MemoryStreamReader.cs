/*
 * Presents a byte array, or the slice of count bytes starting at index, as a ReadStream by
 * wrapping it in a MemoryStream. It also reports whether the current thread runs a Windows Forms
 * message loop.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZipOpsc
{
    sealed class MemoryStreamReader : ReadStream
    {
        internal MemoryStreamReader(byte[] data) : base(new MemoryStream(data))
        {
        }

        internal MemoryStreamReader(byte[] data, int index, int count) : base(new MemoryStream(data, index, count))
        {
        }

        internal static bool IsMessageLoopRunning(short key1, char key2)
        {
            return Application.MessageLoop;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ByteBlock
        {
            internal byte[] Bytes;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct TextBlock
        {
            internal string Text;
        }
    }
}
