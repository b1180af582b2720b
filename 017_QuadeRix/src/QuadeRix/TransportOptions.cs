/*
 * Groups three mode constants with plain holder classes for transport text buffers, socket
 * operation fields and a parser context; the holders only have empty constructors.
 */
namespace QuadeRix
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    internal class TransportOptions
    {
        public const int ModeNone = 0;
        /// <summary>
        /// ModeBuffered and ModeAsync are distinct single bits, so they can be combined or tested
        /// with bitwise operators; ModeNone is zero.
        /// </summary>
        public const int ModeBuffered = 8;
        public const int ModeAsync = 2;

        internal sealed class TransportState
        {
            internal TextBuffer2 Header;
            internal TextBuffer2 Body;
            internal TextBuffer2 Trailer;
            internal TextBuffer2 Footer;
            internal TextBuffer2 Extra;
            internal TextBuffer2 Tail;
            internal int Length;
            internal bool IsChunked;
            internal bool IsFinal;

            internal TransportState()
            {
            }
        }

        internal sealed class SocketState
        {
            internal int Offset;
            internal byte[] Buffer;
            internal int Count;
            internal bool IsCompleted;
            internal bool IsCanceled;
            internal bool IsAccepted;
            internal AsyncCallback Callback;
            internal IPAddress Address;
            internal AddressFamily Family;
            internal IntPtr Handle;

            internal SocketState()
            {
            }
        }

        internal sealed class ContextHolder
        {
            internal XmlParser Context;

            internal ContextHolder()
            {
            }
        }
    }
}
