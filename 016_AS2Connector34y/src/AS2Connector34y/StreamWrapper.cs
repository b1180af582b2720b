/*
 * Wraps a Stream behind byte-oriented read and write methods and converts implicitly to and from
 * Stream. Reads report end of data as -1, writes narrow their values to single bytes, and text is
 * encoded with StringUtil.GetBytesDefault. A wrapper made without a stream owns a MemoryStream,
 * and ToArray returns that stream's contents.
 */
using System;
using System.IO;

namespace AS2Connector34y
{
    public class StreamWrapper
    {
        protected internal Stream BaseStream = null;
        /// <summary>
        /// Chains to the parameterless constructor, whose new MemoryStream is then replaced by st.
        /// </summary>
        internal StreamWrapper(Stream st)
            : this()
        {
            BaseStream = st;
        }
        internal StreamWrapper() : base()
        {
            BaseStream = new MemoryStream();
        }
        public static implicit operator Stream(StreamWrapper st)
        {
            Stream ret;
            if (st == null)
                ret = null;
            else
                ret = st.BaseStream;
            return ret;
        }
        /// <summary>
        /// Each conversion creates a new wrapper around the same stream, so closing any of these
        /// wrappers closes st. A null stream converts to null.
        /// </summary>
        public static implicit operator StreamWrapper(Stream st)
        {
            StreamWrapper ret;
            if (st == null)
                ret = null;
            else
                ret = new StreamWrapper(st);
            return ret;
        }
        public virtual bool IsEndOfStream()
        {
            bool ret = AttributeList.CanReadSeek<Stream>(BaseStream, 217, 158);
            return ret;
        }
        public virtual int GetAvailable()
        {
            // Returns the remaining bytes, masked to the low 28 bits so the result fits a
            // non-negative int. For example, Length 100 and Position 40 give 60.
            int ret = (int)((BaseStream.Length - BaseStream.Position) & 0xfffffff);
            return ret;
        }
        public virtual Int64 Seek(Int64 offset)
        {
            // offset is relative to the current position, and the returned value is the new
            // absolute position.
            Int64 ret = BaseStream.Seek(offset, System.IO.SeekOrigin.Current);
            return ret;
        }
        public virtual int ReadByte()
        {
            int ret = BaseStream.ReadByte();
            return ret;
        }
        public virtual int Read(byte[] buffer)
        {
            int ret = ReadRange(buffer, 0, buffer.Length);
            return ret;
        }
        public virtual int ReadRange(byte[] buffer, int offset, int count)
        {
            // Stream.Read returns 0 at end of data and this method turns that into -1, so a
            // request with count 0 also returns -1.
            int len = BaseStream.Read(buffer, offset, count);
            int ret = len == 0 ? -1 : len;
            return ret;
        }
        public virtual void WriteString(string str)
        {
            WriteBytes(StringUtil.GetBytesDefault(str));
        }
        /// <summary>
        /// The cast keeps only the low 8 bits, so 0x141 is written as 0x41. The long and char
        /// variants below narrow the same way, for example '€' (U+20AC) is written as 0xAC.
        /// </summary>
        public virtual void WriteByte(int value)
        {
            BaseStream.WriteByte((byte)value);
        }
        public virtual void WriteLongByte(Int64 value)
        {
            BaseStream.WriteByte((byte)value);
        }
        public virtual void WriteCharByte(char value)
        {
            BaseStream.WriteByte((byte)value);
        }
        public virtual void WriteRange(byte[] buffer, int offset, int count)
        {
            BaseStream.Write(buffer, offset, count);
        }
        public virtual void WriteBytes(byte[] buffer)
        {
            WriteRange(buffer, 0, buffer.Length);
        }
        public virtual byte[] ToArray()
        {
            // Only a MemoryStream can return its contents; any other base stream yields null.
            if(BaseStream is MemoryStream)
			{
                return ((MemoryStream)BaseStream).ToArray();
			}
            return null;
        }
        public virtual void Close()
        {
            if (BaseStream != null)
                BaseStream.Close();
        }
        public virtual void Flush()
        {
            BaseStream.Flush();
        }
    }
}
