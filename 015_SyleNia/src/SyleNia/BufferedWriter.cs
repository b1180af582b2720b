/*
 * Collects single bytes in a 1000-byte buffer and sends them on to an optional session stream and
 * an optional next block writer. Before any range write, it flushes the pending buffer first. When
 * only a session is present, it can record named entries with their stream offsets and seek back
 * to the latest entry with a given name. It can also restore the position saved by that seek.
 * Finish and Close flush the buffer before acting on the session.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

namespace SyleNia
{
    internal sealed class BufferedWriter: IBufferedSink {
        /// <summary>
        /// Keys and Offsets are kept at matching indices, so SeekEntry reads Offsets at the index
        /// where Keys matches.
        /// </summary>
        internal ObjectList Keys;
        internal ObjectList Offsets;
        /// <summary>
        /// Stream position saved by SeekEntry just before it jumps to an entry; RestorePosition
        /// seeks back to it.
        /// </summary>
        internal long Position;
        private IBlockWriter next;
        
        internal byte[] buffer;
        /// <summary>
        /// Count of valid bytes at the start of buffer, from 0 to buffer.Length.
        /// </summary>
        internal int BufferCount;
        private NameValuePair.SessionState state = new NameValuePair.SessionState();

        public void SetActive(bool a)
        {
            this.state.IsReady = a;
        }

        public BufferedWriter(ByteStream s, IBlockWriter next)
        {
            this.Keys = new ObjectList();
            this.Offsets = new ObjectList();
            this.Position = 0L;
            this.buffer = new byte[1000];
            this.BufferCount = 0;

            this.state.IsReady = false;
            this.state.Session = s;

            this.next = next;
        }

        public void Write(byte[] buff, int start, int leg)
        {
            // Pending single bytes go out first so output order matches call order; a call with
            // leg 0 only flushes, which the other methods rely on.
            if (this.BufferCount != 0) {
                if(this.state.Session!=null)
                    this.state.Session.WriteRange(this.buffer, 0, this.BufferCount);
                if (this.next != null)
                    this.next.WriteOrIgnore(this.buffer, 0, this.BufferCount);
                this.BufferCount = 0;
            }
            if (leg != 0) {
                if(this.state.Session!=null)
                    this.state.Session.WriteRange(buff, start, leg);
                if (this.next!=null)
                    this.next.WriteOrIgnore(buff, start, leg);
            }
        }
        
        public void WriteByte(int n)
        {
            // Flushes only when the buffer is full: the 1001st byte causes a 1000-byte write, then
            // lands at index 0.
            if(this.BufferCount == this.buffer.Length){
                if(this.state.Session != null)
                    this.state.Session.WriteRange(this.buffer, 0, this.buffer.Length);
                if (this.next != null)
                    this.next.WriteOrIgnore(this.buffer, 0, this.buffer.Length);
                this.BufferCount = 0;    
            }

            this.buffer[this.BufferCount++] = (byte)n;
        }

        public void Finish()
        {
            this.Write(null, 0, 0);
            if (this.state.Session != null)
                this.state.Session.Flush();
        }
        
        public void Close()
        {
            this.Write(null, 0, 0);
            // The session is closed only after SetActive(true); otherwise Close just flushes and
            // leaves it open.
            if (this.state.Session != null && this.state.IsReady)
                this.state.Session.Close();
        }
        
        public void AddEntry(String filePath)
        {
            // Entries are tracked only when the writer sends to a session and to no next writer.
            if (this.state.Session == null || this.next != null)
                return;
            
            // Flushing first makes the recorded offset count every byte written before the entry.
            this.Write(null, 0, 0);
            Md5HmacKey.AppendToList<ArrayList, object>(this.Keys, filePath, 1020, 985);
            this.Offsets.Add((object)SessionSettings.GetStreamPosition<Stream>(this.state.Session.BaseStream, 381, 370));
        }

        public bool SeekEntry(String filePath)
        {
            if (this.next != null || this.state.Session == null || !StreamSerializer.IsSeekable<Stream>(this.state.Session.BaseStream, 'ǁ', 415))
                return false;

            this.Write(null, 0, 0);
            // Saved before the search, so it is overwritten even when no entry matches.
            this.Position = SessionSettings.GetStreamPosition<Stream>(this.state.Session.BaseStream, 735, 720);
            // Searching from the end makes the latest entry win when a name was added more than
            // once.
            for (int i = this.Keys.GetCount() - 1; i >= 0; i--) { // Reverse order search.
                if (OidMatcher.AreEqual<string, string>((String)this.Keys.GetValue(i), filePath, 819, 850)) {
                    DsaKeyBase.SeekStream<Stream>(this.state.Session.BaseStream, (long)this.Offsets.GetValue(i), SeekOrigin.Begin, 'û', '\u0094');
                    return true;
                }
            }
            return false;
        }

        public void RestorePosition()
        {
            if (this.next != null || this.state.Session == null || !StreamSerializer.IsSeekable<Stream>(this.state.Session.BaseStream, 'γ', 1005))
                return;

            // Flushing before the seek makes buffered bytes land at the current position, not at
            // the restored one.
            this.Write(null, 0, 0);
            this.state.Session.BaseStream.Seek(this.Position, SeekOrigin.Begin);
        }

        public bool CanSeek()
        {
            if (this.next != null || this.state.Session == null || !StreamSerializer.IsSeekable<Stream>(this.state.Session.BaseStream, '`', 62))
                return true;

            return false;
        }

        static BufferedWriter()
        {
            AsnResolverElement.RegisterResolver();
        }

        internal static long MinimumOf(long first, long second, char key, int salt)
        {
            return Math.Min(first, second);
        }

        internal static byte[] GetCertificateDer(IntPtr handle, char key, short salt)
        {
            object encoded = nsoftware.Sys.Internal.Public.CertLib.GetDEREncoded(handle);
            return encoded as byte[];
        }

        internal sealed class EncodingOptions
        {
            internal Encoding TextEncoding;
            internal bool Enabled;

            internal EncodingOptions()
            {
            }
        }
    }

}
