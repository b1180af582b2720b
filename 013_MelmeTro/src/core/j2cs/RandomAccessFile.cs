using System;
using System.IO;

namespace MelmeTro.core.j2cs
{

    internal class RandomAccessFile
    {
        /// <summary>
        /// Called only from the constructors; the parameterless constructor leaves fstr null, so
        /// every member throws until it is set.
        /// </summary>
        private void OpenStream(String filename, String AccessType)
        {
            try
            {
                // Only the exact strings "r", "w" and "rw" are accepted; any other value,
                // including a different case, throws an IOException.
                if (AccessType.Equals("r"))
                {
                    fstr = System.IO.File.OpenRead(filename);
                }
                else if (AccessType.Equals("w"))
                {
                    // OpenWrite keeps existing bytes beyond what is written, so the file is not
                    // truncated on open.
                    fstr = System.IO.File.OpenWrite(filename);
                }
                else if (AccessType.Equals("rw"))
                {
                    // "rw" creates the file if it is missing, while "r" and "w" use the File
                    // helpers.
                    fstr = System.IO.File.Open(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                }
                else
                    throw new IOException("Invalid argument to RandomAccessFile constructor.");
            }
            catch (System.UnauthorizedAccessException e)
            {
                // Permission failures are rethrown as IOException so callers only need to catch
                // one exception type, at the cost of the original stack trace.
                throw new IOException(e.Message);
            }
        }

        /// <summary>
        /// Create a new RandomAccessFile with a default constructor.  The
        /// value of fstr will need to be initialized later.
        /// </summary>
        internal RandomAccessFile()
        { }

        /// <summary>
        /// Construct a new RandomAccess File from a JavaFile object and the access type given.
        /// </summary>
        /// <param name="fi">File to base access on.</param>
        /// <param name="AccessType">Access file for opening.  Can be either "r", "w", or "rw".</param>
        internal RandomAccessFile(JavaFile fi, String AccessType)
        {
            // The canonical path of the JavaFile is what gets opened.
            OpenStream(fi.GetCanonicalPath(), AccessType);
        }

        /// <summary>
        /// Construct a new RandomAccess File from a file path and the access type given.
        /// </summary>
        /// <param name="filename">Path to file to work against.</param>
        /// <param name="AccessType">Access file for opening.  Can be either "r", "w", or "rw".</param>
        internal RandomAccessFile(String filename, String AccessType)
        {
            OpenStream(filename, AccessType);
        }

        private System.IO.Stream fstr;

        /// <summary>
        /// Closes this random access file stream and releases any system resources associated with the stream. 
        /// A closed random access file cannot perform input or output operations and cannot be reopened.
        /// </summary>
        public void Close()
        {
            fstr.Close();
        }

        /// <returns>The current value of this file's offset value.</returns>
        public long GetFilePointer()
        {
            return fstr.Position;
        }

        /// <summary>
        /// Returns the length of this file.
        /// </summary>
        internal long Length
        {
            get
            {
                return fstr.Length;
            }
        }

        /// <summary>
        /// Reads a byte of data from this file. The byte is returned as an integer in the range 0 to 255 (0x00-0x0ff). 
        /// This method blocks if no input is yet available.
        /// </summary>
        /// <returns>The next byte of data, or -1 if the end of the file has been reached.</returns>
        public int Read()
        {
            return fstr.ReadByte();
        }

        /// <summary>
        /// Reads up to b.Length bytes of data from this file into an array of bytes. This method blocks until at least one byte 
        /// of input is available.
        /// </summary>
        /// <param name="b">The buffer into which the data is read.</param>
        /// <returns>The total number of bytes read into the buffer, or -1 if there is no more data because the end of the 
        /// file has been reached.</returns>
        public int Read(byte[] b)
        {
            return Read(b, 0, b.Length);
        }

        /// <summary>
        /// Reads up to len bytes of data from this file into an array of bytes. This method blocks until at least one byte 
        /// of input is available.
        /// </summary>
        /// <param name="b">The buffer into which the data is read.</param>
        /// <param name="off">The start offset in array b at which the data is written.</param>
        /// <param name="len">The maximum number of bytes read.</param>
        /// <returns>The total number of bytes read into the buffer, or -1 if there is no more data because the end of the 
        /// file has been reached.</returns>
        public virtual int Read(byte[] b, int off, int len)
        {
            if (len == 0) return 0;
            int nbytes = fstr.Read(b, off, len);
            // A zero-byte read from the stream means end of file here, so it is reported as -1
            // like the single-byte Read; a zero len is answered with 0 before this point so it is
            // not mistaken for the end.
            return (nbytes == 0 ? -1 : nbytes);
        }

        /// <summary>
        /// Reads the next line of text from this file. This method successively reads bytes from the file, blocking 
        /// until a newline or the end of the file is detected. The bytes read are converted with the platform encoding.
        /// </summary>
        /// <returns>The next line of text from the file.</returns>
        public virtual String ReadLine()
        {
            byte c;
            CustomByteBuffer buff = new CustomByteBuffer();
            int mign = -1;
            while ((mign = fstr.ReadByte()) != -1)
            {
                c = (byte)mign;
                if (c == '\r')
                {
                    // A carriage return ends the line; the byte after it is read to treat "\r\n"
                    // as one terminator, and any other byte is put back by stepping the position
                    // back one so the next read sees it.
                    int h = fstr.ReadByte();
                    // At end of file nothing was consumed after the carriage return, so the
                    // position is left as it is.
                    if (h != '\n' && h != -1)
                        fstr.Position -= 1;
                    break;
                }
                else if (c == '\n')
                    break;
                buff.AppendByte(c);
            }
            // The terminator bytes are never appended, so a line like "ab\r\n" gives "ab"; at end
            // of file with nothing read this returns an empty string rather than null.
            return Converter.GetPlatformString(buff.GetBytes());
        }

        /// <summary>
        /// Reads a single byte at the current position in the file.
        /// Throws an IOException at the end of the file.
        /// </summary>
        public byte ReadByte()
        {
            int next = fstr.ReadByte();
            // Unlike Read, end of file is signalled by an exception instead of -1.
            if (next == -1)
                throw new IOException("EOF");
            return (byte)next;
        }

        /// <summary>
        /// Sets the file-pointer offset, measured from the beginning of this file, at which the next read or write occurs.
        /// </summary>
        /// <param name="pos">The offset position, measured in bytes from the beginning of the file, at which to set the file 
        /// pointer.</param>
        public void Seek(long pos)
        {
            // The offset is always measured from the start of the file.
            fstr.Seek(pos, System.IO.SeekOrigin.Begin);
        }

        /// <summary>
        /// Sets the length of this file.
        /// </summary>
        /// <param name="pos">the new length of the file</param>
        public void SetLength(long pos)
        {
            fstr.SetLength(pos);
        }

        /// <summary>
        /// Writes the specified byte to this file. The write starts at the current file pointer. 
        /// </summary>
        /// <param name="b">the byte to be written</param>
        public void Write(int b)
        {
            // Only the low eight bits of b are written; for example 0x1FF writes 0xFF.
            fstr.WriteByte((byte)b);
        }

        /// <summary>
        /// Writes b.length bytes from the specified byte array to this file, starting at the current file pointer. 
        /// </summary>
        /// <param name="b">the data.</param>
        public void Write(byte[] b)
        {
            Write(b, 0, b.Length);
        }

        /// <summary>
        /// Writes len bytes from the specified byte array starting at offset off to this file. 
        /// </summary>
        /// <param name="b">the data.</param>
        /// <param name="off">the start offset in the data.</param>
        /// <param name="len">the number of bytes to write.</param>
        public void Write(byte[] b, int off, int len)
        {
            fstr.Write(b, off, len);
        }

        /// <summary>
        /// Moves the file pointer at the current position n bytes forward
        /// in the file.
        /// </summary>
        /// <returns>Total number of bytes skipped.</returns>
        public int SkipBytes(int n)
        {
            // Zero or negative counts skip nothing and return 0 without touching the stream.
            if (n < 1)
                return 0;
            // The skipped bytes are read into a scratch buffer of n bytes, so a large n allocates
            // that much memory.
            byte[] buff = new byte[n];
            // One Read call may return fewer than n bytes before the end, so the result can be
            // smaller than n.
            int nbytes = Read(buff, 0, n);
            // The -1 end-of-file result from Read is turned into 0 skipped bytes.
            return (nbytes > 0 ? nbytes : 0);
        }
    }
}
