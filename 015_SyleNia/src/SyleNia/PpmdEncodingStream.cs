/*
 * Encodes buffered input with a PPMd model and copies the produced bytes back to the caller of
 * Process. The first call writes a two-byte header packing order and memory size into the
 * BitWriter, allocates the model and moves to state 3. In state 3 each call runs model.Encode with
 * a coder state built on this stream and copies the ready output with ReadOutput. State 1 writes
 * the header if state 3 never ran, creates the model if needed, encodes with a coder state built
 * without the stream and enters state 2. A return of 1 from Encode in state 3 also leads to state
 * 2.
 */
using System;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Net.Mail;
namespace SyleNia
{
    internal sealed class PpmdEncodingStream : SyleNia.DeflateStreamBase
    {
        private KeyOptions model;
        private SyleNia.Ppmd.PpmdOptions options;
        /// <summary>
        /// b becomes the model order and c the memory size; both feed the header and the KeyOptions
        /// model.
        /// </summary>
        public PpmdEncodingStream(int b, int c) : base() {
            options = new SyleNia.Ppmd.PpmdOptions(   );
            options.HeaderWritten = false;
            options.Order = 16;
            memorySize = 64;
            options.Order = b;
            memorySize = c;
            bitWriter = new SyleNia.BitWriter(   );
            state = 0;
            bytesWritten = 0L;
            inputBuffer = new byte[BufferLength];
            inputPosition = 0;
            inputCount = 0;
            Initialize(   );
        }
        static PpmdEncodingStream() {
            SyleNia.AsnResolverElement.RegisterResolver();
        }
        public override int Process(byte[] b, int c, int d) {
            int i;
            try {
                {
                    int e = state;
                    if (e == 1) {
                        // HeaderWritten is set true only in state 3, so a stream finished without
                        // ever encoding still gets its header here.
                        if ((options.HeaderWritten == false)) {
                            // Puts order minus 1 in the low four bits and memorySize minus 1 from
                            // bit 4 up, then masks the result with BufferLength. Before the mask,
                            // order 6 and memory 16 give 5 | 240 = 245.
                            i = (BufferLength & ((options.Order - 1) | ((memorySize - 1) << 4)));
                            // The header goes out low byte first, eight bits per call.
                            bitWriter.WriteBits((i & 255), 8);
                            bitWriter.WriteBits(((i >> 8) & 255), 8);
                        }
                        if ((model == null)) {
                            model = new KeyOptions(options.Order, memorySize);
                            // A false result from Allocate means the model could not get its
                            // memory.
                            if ((model.Allocate(0L) == false)) {
                                throw new SyleNia.SslChainException(153, "Memory allocation for PPMd failed!");
                            }
                        }
                        KeyOptions.PpmdCoderState g = new KeyOptions.PpmdCoderState(  );
                        model.Encode(g, bitWriter);
                        // ReadOutput fills b from offset c with limit d, and its result is the
                        // value Process returns.
                        int h = ReadOutput(b, c, d);
                        state = 2;
                        options.HeaderWritten = false;
                        return h;
                    }
                    // The first call writes the header and allocates the model before any input is
                    // encoded, then falls through to state 3 in the same call.
                    if (e == 0) {
                        i = (BufferLength & ((options.Order - 1) | ((memorySize - 1) << 4)));
                        bitWriter.WriteBits((i & 255), 8);
                        bitWriter.WriteBits(((i >> 8) & 255), 8);
                        model = new KeyOptions(options.Order, memorySize);
                        if ((model.Allocate(0L) == false)) {
                            throw new SyleNia.SslChainException(153, "Memory allocation for PPMd failed!");
                        }
                        state = 3;
                        e = 3;
                    }
                    if (e == 3) {
                        options.HeaderWritten = true;
                        KeyOptions.PpmdCoderState g = new KeyOptions.PpmdCoderState(this);
                        int r = model.Encode(g, bitWriter);
                        int h = ReadOutput(b, c, d);
                        // A return of 1 from Encode ends the stream; any other value keeps state
                        // 3, so the next call continues encoding.
                        if ((r == 1)) {
                            state = 2;
                        }
                        return h;
                    }
                    return 0;
                }
            }
            catch (System.Exception) {
                throw new SyleNia.SslChainException(101, "Error encoding data.");
            }
        }
        internal static System.Net.EndPoint GetLocalEndPoint<T0>(T0 socket, char check, int seed)
            where T0 : System.Net.Sockets.Socket
        {
            return socket.LocalEndPoint;
        }
        /// <summary>
        /// format is cast to string through object, so a non-null format of any other type throws
        /// InvalidCastException at run time.
        /// </summary>
        internal static void WriteLineFormatted<T0, T1>(T1 writer, T0 format, object[] args, int check, short seed)
            where T0 : class
            where T1 : System.IO.TextWriter
        {
            writer.WriteLine((string)(object)format, args);
        }
    }
}
