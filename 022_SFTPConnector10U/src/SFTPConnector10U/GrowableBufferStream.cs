/*
 * In-memory byte stream that a writer keeps appending to while a reader consumes from position.
 * WriteBlock copies new bytes onto the end of the array, and ReadByte hands them out one at a
 * time. Once position passes 65536, ReadByte drops the bytes already read, so the array does not
 * keep every byte ever written.
 */
using System.Net.Security;
using System.Security.Cryptography;

namespace SFTPConnector10U 
{
    internal sealed class GrowableBufferStream: ChainedStream 
    {

        internal int position = 0;

        internal byte[] buffer = null;
        public GrowableBufferStream(byte[] b)
        {
            buffer = b;
        }

        public override void Write(byte[] b)
        {
            WriteBlock(b, 0, b.Length);
        }

        /// <summary>
        /// Grows to exactly the size needed, with no spare room. The copy is appended after the
        /// existing bytes, and position is not advanced.
        /// </summary>
        public override void WriteBlock(byte[] b, int c, int l)
        {
            byte[] n;
            int end = buffer.Length;
            if ( !(l + end <= buffer.Length))
                {
                n = new byte[buffer.Length];
                NetworkHelpers.CopyArray(buffer, 0, (byte[])n, 0, buffer.Length);
                buffer = new byte[l + end];
                NetworkHelpers.CopyArray((byte[])n, 0, buffer, 0, ((byte[])n).Length);
                }
            // end is the old length, so 10 existing bytes plus l = 5 give a 15-byte array with the
            // new bytes at offsets 10 to 14.
            NetworkHelpers.CopyArray(b, c, buffer, end, l);
        }

        public override int ReadByte()
        {
            object b;
            int c;
            // Compaction copies only the unread tail: a length of 70000 at position 65537 leaves
            // 4463 bytes and position 0.
            if ( !(this.position <= 65536))
                {
                b = new byte[buffer.Length - this.position];
                NetworkHelpers.CopyArray(buffer, this.position, (byte[])b, 0, buffer.Length - this.position);
                buffer = (byte[])b;
                this.position = 0;
                }
            int z;
            if (this.position >= buffer.Length)
                {
                z = -1;
                }
            else
                {
                z = buffer[this.position++] & 255;
                }
            c = z;
return c;
        }

        public override int Read(byte[] b)
        {
            int c = ReadBlock(b, 0, b.Length);
return c;
        }

        public override int ReadBlock(byte[] b, int c, int l)
        {
            int n = 0;
            int t = (-1);
            int v;
            while (n < l)
                {
                t = ReadByte();
                if (t == (-1))
                    {
                    break;
                    }
                // A null b still consumes and counts bytes, which skips up to l bytes.
                if (b != null)
                    {
                    b[c + n] = (byte)t;
                    }
                n++;
                }
            // Stops early at the end of the data, so the count may be below l; when nothing is
            // left it is 0, not -1.
            v = n;
            return v;
        }
        
        internal sealed class DecodeState
        {
            
            internal int tokenCode;

            internal int tokenLength;

            internal int count;

            internal char symbol;
            internal DecodeState()
            {
                
            }
        }
    }
}
