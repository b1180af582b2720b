/*
 * Decompresses a raw deflate stream that arrives in pieces. Write appends compressed bytes to a
 * GrowableBufferStream, and Read pulls inflated bytes from an InflaterInputStream layered over
 * that buffer. The inflater is created by the first Write, so Read must follow at least one Write.
 * IOExceptions from the buffer or the inflater are rethrown wrapped in SftpException2.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;
using MelmeTro;

namespace SFTPConnector10U {
    internal sealed class DeflateStreamWrapper
    {
        private GrowableBufferStream inputBuffer;

        private DeflaterOutputStream outputStream;

        private KeyEntry.BufferState state;
        public DeflateStreamWrapper()
        {
            object a = null;
            state.Stream = (System.IO.MemoryStream)a;
            inputBuffer = null;
            outputStream = null;
            object b = null;
            state.Data = (InflaterInputStream)b;
            int c = 4;
            state.Length = c;
        }

        public void Write(byte[] a, int b, int c)
        {
            System.SystemException d;
            try
                {
                if (inputBuffer == null)
                    {
                    // The first chunk becomes the buffer's initial content; later chunks are
                    // appended after it without moving the read position.
                    inputBuffer = new GrowableBufferStream(PemCodec.Slice(a, b, c));
                    DeflateStreamWrapper g = this;
                    InflaterStreamBase f = new InflaterInputStream(inputBuffer);
                    g.state.Data = (InflaterInputStream)f;
                    state.Data.SetRawMode(true);
                    state.Data.SetPartialInput(true);
                    }
                else
                    {
                    inputBuffer.WriteBlock(a, b, c);
                    }
                }
                catch (System.IO.IOException h)
                {
                d = h;
                throw new SftpException2((System.IO.IOException)(d as System.IO.IOException));
                }
        }

        public int Read(byte[] a, int b, int c)
        {
            System.Exception d;
            try
                {
                // Returns whatever ReadBlock yields from the inflater; before any Write,
                // state.Data is still null and this call fails.
                return state.Data.ReadBlock(a, b, c);
                }
                catch (System.IO.IOException f)
                {
                d = f;
                throw new SftpException2((System.IO.IOException)d);
                }
        }

        public void Flush()
        {
            System.SystemException a;
            try
                {
                // Each stream is flushed only if it exists, so a Flush before the first Write does
                // nothing.
                if (outputStream != null)
                    {
                    outputStream.Flush();
                    }
                if (state.Data != null)
                    {
                    state.Data.Flush();
                    }
                }
                catch (System.IO.IOException c)
                {
                a = c;
                throw new SftpException2((System.IO.IOException)(a as System.IO.IOException));
                }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]internal struct CryptoState
        {
            internal bool isActive;

            internal ICryptoTransform transform;

            internal byte[] buffer;

            internal string algorithmName;

            internal bool hasHeader;

            internal bool isFinal;

            internal object state;

            internal bool isComplete;

            internal Certificate context;
        }
    }
}
