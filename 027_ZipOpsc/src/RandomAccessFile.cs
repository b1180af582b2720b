/*
 * Opens a file under one of three mode strings and offers positioned byte, block, line and length
 * operations over that one stream. The stream lives in the holder field and is reached through
 * static helper calls. The string and FileEntry constructors open it, while the parameterless one
 * leaves it unset, so a stream must be opened before any other member is used. Close releases it.
 */
using System;
using System.IO;

namespace ZipOpsc
{
    sealed class RandomAccessFile
    {
        internal static char[] cachedChars;

        void Open(string path, string mode)
        {
            try
            {
                // Mode "r" opens an existing file read-only while letting others read and write
                // it, "w" creates or truncates the file, and "rw" opens or creates it for reading
                // and writing; any other string throws.
                if ((mode == "r"))
                    this.holder.Source = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) as Stream;
                else if ((mode == "w"))
                    this.holder.Source = File.Create(path) as Stream;
                else if ((mode == "rw"))
                    this.holder.Source = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite) as Stream;
                else
                    throw new IOException("Invalid argument to RandomAccessFile constructor.");
            }
            catch (UnauthorizedAccessException ex)
            {
                // An access denial is reported as an IOException that carries only the message,
                // with no inner exception.
                throw new IOException(ex.Message);
            }
        }

        /// <summary>
        /// Field initializers run before any constructor body, so the holder already exists when
        /// Open stores the stream in it.
        /// </summary>
        private PpmdDecoder.StreamHolder holder = new PpmdDecoder.StreamHolder();
        internal RandomAccessFile()
        {
        }

        internal RandomAccessFile(FileEntry file, string mode) : this(file.GetFullName(), mode)
        {
        }

        internal RandomAccessFile(string path, string mode) : this()
        {
            this.Open(path, mode);
        }

        public void Close()
        {
            ZipReader.CloseStream<Stream>(holder.Source, 793, 831);
        }

        public long GetPosition()
        {
            return HmacSha256.GetStreamPosition<Stream>(holder.Source, '0', 23);
        }

        internal long Length
        {
            get
            {
                return AesEncryptStream.GetStreamLength<Stream>(holder.Source, 'Δ', 979);
            }
        }

        public int ReadInt()
        {
            return Deflate64Decoder.ReadStreamByte<Stream>(holder.Source, 0, 97);
        }

        public int ReadBytes(byte[] buffer, int offset, int count)
        {
            // A zero count returns 0 without touching the stream, which lets a real read of 0
            // bytes be reported as -1, meaning end of data.
            if ((count == 0))
                return 0;

            int read = ObjectList.ReadStreamBlock<Stream>(holder.Source, buffer, offset, count, 743, 699);
            return read == 0 ? -1 : read;
        }

        public string ReadLine()
        {
            BufferWriter line = new BufferWriter();
            int value = -1;
            while (((value = Deflate64Decoder.ReadStreamByte<Stream>(holder.Source, 979, 946)) != -1))
            {
                // A line ends at LF, CR or CR LF. After a CR the next byte is read ahead, and
                // unless it is LF or end of data, the position is set back by one so that byte
                // starts the next line.
                if ((value == 13))
                {
                    value = Deflate64Decoder.ReadStreamByte<Stream>(holder.Source, 958, 991);
                    if ((value != 10) && value != -1)
                        ByteStreamBuffer.SetStreamPosition<Stream>(holder.Source, HmacSha256.GetStreamPosition<Stream>(holder.Source, '½', 154) - 1, 'Ð', '×');

                    break;
                }

                if ((value == 10))
                    break;

                line.WriteByte((byte)value);
            }

            // The bytes collected so far are decoded even when end of data ended the loop.
            return (string)PemEncoding.DecodeDefault(line.ToArray());
        }

        public byte ReadByteStrict()
        {
            int value = Deflate64Decoder.ReadStreamByte<Stream>(holder.Source, 423, 454);
            if ((value == -1))
                throw new IOException("EOF");

            return (byte)value;
        }

        public void Seek(long position)
        {
            TarArchiver.SeekStream<Stream>(holder.Source, position, SeekOrigin.Begin, 866, 'ͼ');
        }

        public void SetLength(long length)
        {
            try
            {
                FenreNix.CrcCheckStream.SetStreamLength<Stream>(holder.Source, length, 73, ',');
            }
            catch (Exception ex)
            {
                // A failed resize is ignored when the stream already has the requested length;
                // otherwise the exception is rethrown.
                if ((AesEncryptStream.GetStreamLength<Stream>(holder.Source, 'ώ', 905) == length))
                    return;

                throw ex;
            }
        }

        public void WriteByte(int value)
        {
            DateTimeFactory.WriteStreamByte<Stream>(holder.Source, (byte)value, 'Ǒ', 'ƨ');
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            EndOfDataException.WriteStreamBlock<Stream>(holder.Source, buffer, offset, count, 'Ɯ', 416);
        }
    }
}
