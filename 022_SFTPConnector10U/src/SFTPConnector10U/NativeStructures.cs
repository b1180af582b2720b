/*
 * Declares value types whose fields mirror native memory layouts for interop, and most hold raw
 * pointers, so they are usable only in unsafe code. C# structs default to sequential layout, so
 * field order is the layout: reordering or inserting a field shifts every later offset. Several
 * embed CryptoAPI types from nsoftware.Sys.Internal.Public, and pointer fields chain them
 * together. ChainSummary.Elements leads to ChainElementInfo, whose Chains leads to CertChainNode,
 * which points at a CERT_CONTEXT and at StringArray values.
 */
using MelmeTro;
using System;
using System.Runtime.InteropServices;

namespace SFTPConnector10U
{
    /// <summary>
    /// Copying this struct copies the Entries pointer but not the array behind it, so every copy
    /// reads and writes the same entries.
    /// </summary>
    internal struct HandleTable {
    internal int Capacity;
    internal int Used;
    internal int Size;
    internal unsafe void** Entries;
}

    internal struct Dimensions {
        internal int Width;
        internal int Height;
    }

    /// <summary>
    /// Algorithm is embedded by value, so this struct's size includes a pointer plus a CRYPT_BLOB's
    /// int and IntPtr, with alignment padding.
    /// </summary>
    internal struct AlgorithmInfo {
            internal int Size;
            internal int Count;
            internal nint Handle;
            internal nsoftware.Sys.Internal.Public.CRYPT_ALGORITHM_IDENTIFIER Algorithm;
            internal unsafe void* Parameters;
            internal int Flags;
            internal int Reserved;
        }
    internal struct HandlePair {
            public nint First;
            public nint Second;
    }

    internal struct ChainElementInfo {
        public int Size;
        public nsoftware.Sys.Internal.Public.CERT_TRUST_STATUS TrustStatus;
        public int Flags;
        public unsafe CertChainNode** Chains;
        public unsafe void* Reserved;
    }

    internal struct BufferRef {
        public uint Length;
        public StringArray Buffer;
    }

    /// <summary>
    /// Carries both an 8-bit character pointer (AnsiChars) and a 16-bit one (WideChars), plus an
    /// embedded CRYPT_BLOB whose own data pointer is an IntPtr.
    /// </summary>
    internal struct StringBuffer {
        public int Capacity;
        public unsafe sbyte* AnsiChars;
        public unsafe char* WideChars;
        public int Used;
        public int Reserved;
        public nsoftware.Sys.Internal.Public.CRYPT_BLOB Blob;
    }

    internal struct BufferHolder {
        public int Kind;
        public BufferRef Payload;
    }

    /// <summary>
    /// Each LPWStr field is marshalled as a pointer to a null-terminated UTF-16 string. The string
    /// fields make this struct non-blittable, so it must go through the marshaller rather than be
    /// used through a pointer or with sizeof.
    /// </summary>
    internal struct KeyProviderInfo {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ContainerName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ProviderName;
        public uint ProviderType;
        public Guid ProviderGuid;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string PinPrompt;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ReaderName;
        public uint KeySpec;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string CardName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Scope;
        
    }

    internal struct ChainContext {
        public uint ElementCount;
        public uint TrustCount;
        public unsafe nsoftware.Sys.Internal.Public.CERT_CONTEXT** Elements;
        public unsafe void* Extra;
        public uint Reserved1;
        public unsafe void** Handles;
        public uint Flags;
        public unsafe uint* Indices;
        public int ErrorCode;
        public int StatusCode;
        public int LinkCount;
        public uint Timestamp;
        public uint Options;
        public uint Policy;
    }

    internal struct ChainSpec {
        public int Kind;
        public int Version;
        public unsafe void* Data;
    }

    /// <summary>
    /// Size = 512 fixes the struct at 512 bytes. The fields fill the start, 48 bytes with 8-byte
    /// pointers or 28 with 4-byte ones, and the rest is padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 512)]
    internal struct LargeBuffer {
        public unsafe char* Text;
        public unsafe char* Name;
        public uint Flags;
        public uint Count;
        public uint Offset;
        public unsafe void* Data;
        public uint Length;
    }

    internal struct ChainSummary {
        public int Index;
        public nsoftware.Sys.Internal.Public.CERT_TRUST_STATUS Trust;
        public int Count;
        public unsafe ChainElementInfo** Elements;
    }

    internal struct PolicyParams {
        public int Size;
        public uint Flags;
        public uint Reserved;
        public unsafe char* Name;
    }

    internal struct CertChainNode {
        public int Index;
        public unsafe nsoftware.Sys.Internal.Public.CERT_CONTEXT* Certificate;
        public nsoftware.Sys.Internal.Public.CERT_TRUST_STATUS Trust;
        public nint Handle;
        public unsafe StringArray* Usage;
        public unsafe StringArray* Extensions;
        public unsafe char* Name;
    }

    internal struct HandleRef {
        public nint Handle;
    }

    /// <summary>
    /// Items is a pointer to an array of 8-bit string pointers, paired with Count. BufferRef embeds
    /// this struct by value next to its own Length.
    /// </summary>
    internal struct StringArray {
        public uint Count;
        public unsafe sbyte** Items;
    }

    internal struct StringRange {
        public unsafe char* Start;
        public int Length;
        public unsafe char* Next;
        public int Count;
        public unsafe char* End;
        public int Offset;
        public int Reserved;
    }
} // End of namespace SFTPConnector
