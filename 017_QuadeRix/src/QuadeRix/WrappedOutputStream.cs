/*
 * Data written here goes to a ZipOutputBase built with an EncodeStream at the given level. The
 * encoder's output is set to this object, which implements IChunkWriter2, and the sink also
 * receives the given chunk writer.
 */
using System;
using System.Windows.Forms;
using System.Web;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using MelmeTro;

namespace QuadeRix
{
    internal sealed class WrappedOutputStream : OutputStreamBase, IChunkWriter2
    {
        public void SetName(string name)
        {
        }

        /// <summary>
        /// Name and title are not stored: the setters discard their value and the getters return an
        /// empty string.
        /// </summary>
        public string GetName()
        {
            object name = "";

            return (string)(name as IEnumerable);
        }

        public void SetTitle(string title)
        {
        }

        public string GetTitle()
        {
            object title = "";

            return (title as IEquatable<string>) as string;
        }

        public WrappedOutputStream(StreamWrapper output, int level, IChunkWriter2 chunkWriter)
        {
            this.sink = new BufferedZipSink(output, chunkWriter);
            object encoder = new EncodeStream(level);

            ((EncodeStream)encoder).SetOutput(this);
            this.writer = new ZipOutputBase(this.sink, (CompressionStreamBase)(EncodeStream)encoder);
            // Marked as written so the base OnFirstWrite hook never runs for this stream,
            // including in Flush.
            this.headerWritten = true;
        }

        protected internal override void OnFirstWrite()
        {
        }

        /// <summary>
        /// Unlike the base, this override skips the closed and bounds checks and sends data
        /// straight to the writer.
        /// </summary>
        public override void WriteBlock(byte[] data, int offset, int count)
        {
            this.writer.Write(data, offset, count);
        }

        protected internal override void OnBeforeClose()
        {
        }

        /// <summary>
        /// Compressed chunks from the encoder go to the writer. Any IOException is passed on here,
        /// so callers see it.
        /// </summary>
        public void WriteChunk(byte[] data, int offset, int count)
        {
            try
            {
                // WriteCompressed takes no offset, so a nonzero offset is copied out first. Offset
                // 5 with count 3 becomes a new 3-byte array holding data[5..7].
                if (offset != 0)
                {
                    byte[] part = new byte[count];
                    System.Array.Copy(data, offset, part, 0, count);
                    data = part;
                }
                this.writer.WriteCompressed(data, count);
            }
            catch (IOException)
            {
                throw;
            }
        }
    }
}
