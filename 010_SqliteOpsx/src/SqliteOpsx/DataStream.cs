using System.IO;

namespace SqliteOpsx
{
    /// <summary>
    /// A file of the file service, read or written whole.
    /// </summary>
    internal sealed class DataStream
    {
        private Stream stream;

        private DataStream(Stream stream)
        {
            this.stream = stream;
        }

        public static explicit operator DataStream(Stream stream)
        {
            return new DataStream(stream);
        }

        public int GetLength()
        {
            return (int)stream.Length;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return stream.Read(buffer, offset, count);
        }

        public void Write(byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        public void Close()
        {
            stream.Close();
        }
    }
}
