/*
 * Layers a writer over a ByteStream: data passes through a ZipStreamBase into a BufferedWriter
 * that wraps the target stream. Subclasses can hook in at two points. OnFirstWrite runs once
 * before the first data, or at Close if nothing was written. OnFinishing runs after the writer
 * finishes and before the sink does. The flag named isOpen is set true by Close. Once it is true,
 * writes and Flush throw IOException and later Close calls do nothing.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Net.Mail;
namespace SyleNia
{
    internal class OutputStreamWrapper : SyleNia.ByteStream
    {
        internal string Name, Location;
        internal SyleNia.Adler32Checksum Properties;
        protected internal SyleNia.ZipStreamBase writer = null;
        protected internal SyleNia.IBufferedSink sink = null;
        /// <summary>
        /// finished records that OnFirstWrite has already run, not that the stream has ended.
        /// </summary>
        protected internal bool finished = false;
        internal bool isOpen = true;
        /// <summary>
        /// Leaves writer and sink null, so a subclass must assign both before any write, Flush or
        /// Close.
        /// </summary>
        public OutputStreamWrapper(   ) : base(   ) {
            this.sink = null;
            this.writer = null;
            this.isOpen = false;
        }
        /// <summary>
        /// Data written after this passes from writer to sink and then to c.
        /// </summary>
        public OutputStreamWrapper(SyleNia.ByteStream c) : base(   ) {
            this.sink = new SyleNia.BufferedWriter(c, null);
            this.writer = new SyleNia.ZipStreamBase(this.sink);
            this.finished = false;
            this.isOpen = false;
        }
        /// <summary>
        /// Unlike the other forwarding setters, this one tolerates a null sink.
        /// </summary>
        internal void SetSinkFlag(bool c) {
            if (!(sink == null)) {
                sink.SetActive(c);
            }
        }
        internal void SetBuffer(int c) {
            this.writer.SetBufferSize(c);
        }
        protected internal virtual void OnFirstWrite(   ) {
        }
        protected internal virtual void OnFinishing(   ) {
        }
        public override void WriteByte(int c) {
            object f = new byte[1];
            (f as byte[])[0] = ((byte)(c));
            this.WriteRange((f as byte[]), 0, 1);
        }
        public override void Write(byte[] c) {
            this.WriteRange(c, 0, c.Length);
        }
        /// <summary>
        /// Accepts f and h when f is non-negative and f + h stays within c. For a 10-byte array, f
        /// 4 with h 6 passes and h 7 throws.
        /// </summary>
        public override void WriteRange(byte[] c, int f, int h) {
            if (this.isOpen) {
                throw new System.IO.IOException("Output stream was already closed.");
            }
            if (!((f >= 0) && !((f + h) > c.Length))) {
                throw new System.Exception("Array index out of bounds.");
            }
            if (!this.finished) {
                this.OnFirstWrite(   );
                this.finished = true;
            }
            this.writer.Write(c, f, h);
        }
        /// <summary>
        /// The writer is finished before OnFinishing, and the sink is finished and closed last.
        /// isOpen is set only after all four calls return, so an exception leaves Close able to run
        /// again.
        /// </summary>
        public override void Close(   ) {
            if (!this.isOpen) {
                if (!this.finished) {
                    this.OnFirstWrite(   );
                }
                this.writer.Finish(   );
                this.OnFinishing(   );
                this.sink.Finish(   );
                this.sink.Close(   );
                this.isOpen = true;
            }
        }
        /// <summary>
        /// Flushes the writer and then finishes the sink without closing it, so further writes
        /// remain allowed.
        /// </summary>
        public override void Flush(   ) {
            if (this.isOpen) {
                throw new System.IO.IOException("Output stream was already closed.");
            }
            this.writer.Flush(   );
            this.sink.Finish(   );
        }
        protected internal void EndBlock(int c) {
            this.writer.EndBlock(c);
        }
        protected internal void SetOption(int c) {
            this.writer.SetOption(c);
        }
        protected internal void SetMode(int c) {
            this.writer.SetMode(c);
        }
        internal static void SetTabIndex<T0>(T0 control, int tabIndex, char check, short seed)
            where T0 : System.Windows.Forms.Control
        {
            control.TabIndex = tabIndex;
        }
        static OutputStreamWrapper() {
            SyleNia.AsnResolverElement.RegisterResolver();
        }
    }
}
