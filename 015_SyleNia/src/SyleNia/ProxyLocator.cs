using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SyleNia
{
    internal sealed class ProxyLocator
    {
        internal static Dictionary<string, int> proxyCache;

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 16)]
        private struct DataBlock16
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 256)]
        private struct DataBlock256
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 1024)]
        private struct DataBlock1024
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 20)]
        private struct DataBlock20
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 18)]
        private struct DataBlock18
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 15)]
        private struct DataBlock15
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 19)]
        private struct DataBlock19
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 96)]
        private struct DataBlock96
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 32)]
        private struct DataBlock32
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 2048)]
        private struct DataBlock2048
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 56)]
        private struct DataBlock56
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 48)]
        private struct DataBlock48
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 40)]
        private struct DataBlock40
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 296)]
        private struct DataBlock296
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 28)]
        private struct DataBlock28
        {
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 148)]
        private struct DataBlock148
        {
        }
    }
}
