namespace QuadeRix
{
    internal partial class TreeFileReader
    {
        /// <summary>
        /// The connection state ProxyClient keeps apart from its own fields: the proxy state
        /// (Flags 0 idle, 1 connecting, 2 connected, 3 closing), the buffers, the NTLM and digest
        /// proxy authentication, the certificates and the SSL session objects.
        /// </summary>
        internal sealed class ReaderState
        {
            internal int Flags;
            internal byte[] Buffer;
            internal int Position;
            internal string Name;
            internal NtlmAuthenticator Owner;
            internal string Text;
            internal byte[] Data;
            internal DigestCredentials Context;
            internal ByteBuffer5 Source;
            internal int Count;
            internal int Index;
            internal object Children;
            internal object FirstValue;
            internal object SecondValue;
            internal string Label;
            internal object Parent;
            internal int Size;
            internal bool IsComplete;
            internal IClientSession Reader;
            internal string Path;
            internal bool IsRoot;
            internal string Key;
        }
    }
}
