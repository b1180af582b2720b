using System.Runtime.InteropServices;

namespace MelmeTro.help.mft
{
    /// <summary>Holds the first/last child pair that LinkedPathNode keeps for its children.</summary>
    internal static class pg_RSBcall_rst
    {
        [StructLayout(LayoutKind.Auto)]
        internal struct HeaderPair
        {
            internal QuadeRix.PathNode First;
            internal QuadeRix.PathNode Second;
        }
    }
}
