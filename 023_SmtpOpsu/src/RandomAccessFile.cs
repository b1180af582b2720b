/*
 * Wraps a Stream opened with a mode string and offers byte reads, line reads, seeking and
 * truncation. Open runs only from the two-argument constructor, so an instance made with the
 * parameterless one has no stream in its handle. Read reports end of data as -1 rather than 0.
 * ReadLine accepts LF, CR or CRLF endings by reading one byte ahead after a CR.
 */
using System;
using System.IO;

namespace SmtpOpsu
{
  internal sealed class RandomAccessFile
  {
    private TextBuilder.FileHandle handle = default(TextBuilder.FileHandle);

    /// <summary>
    /// The mode may be "r", which opens an existing file for reading and lets others read and write
    /// it. It may also be "w", or "rw", which opens or creates the file for both. Any other mode
    /// throws IOException. Access errors are rethrown as IOException with the same message.
    /// </summary>
    private void Open(string path, string mode)
    {
      try
      {
        if (NodeLocation.MatchesText<string, string>(mode, "r", 811, '̔'))
          this.handle.D = AuthMechanism.OpenFileStream<string>(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 202, 204) as Stream;
        else if (NodeLocation.MatchesText<string, string>(mode, "w", 629, 'Ɋ'))
          this.handle.D = ContentTypeInfo.OpenWriteFile<string>(path, 442, 384) as Stream;
        else if (NodeLocation.MatchesText<string, string>(mode, "rw", 718, '˱'))
          this.handle.D = FileMessage.OpenFile<string>(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, 906, 971) as Stream;
        else
          throw new IOException("Invalid argument to RandomAccessFile constructor.");
      }
      catch (UnauthorizedAccessException ex)
      {
        throw new IOException(ex.Message);
      }
    }

    internal RandomAccessFile()
    {
    }

    internal RandomAccessFile(string path, string mode)
    {
      this.Open(path, mode);
    }

    public void Close()
    {
      EcCurve.CloseStream<Stream>(this.handle.D, '˓', '˟');
    }

    public int Read(byte[] buffer, int offset, int count)
    {
      int num;
      // A request for zero bytes returns 0. A real read that yields 0 bytes is reported as -1.
      if (count != 0)
      {
        num = RegistryReader.ReadBytes<Stream>(this.handle.D, buffer, offset, count, 'Å', 225);
        if (num == 0)
          num = -1;
      }
      else
        num = 0;
      return num;
    }

    public string ReadLine()
    {
      ByteBuffer line = new ByteBuffer();
      int value;
      while ((value = SecurityHandleWrapper.ReadStreamValue<Stream>(this.handle.D, 'ȑ', 534)) != -1)
      {
        if (value == 13)
        {
          // A lone CR also ends the line. If the next byte is not LF, the stream steps back one
          // byte so that byte starts the next line.
          value = SecurityHandleWrapper.ReadStreamValue<Stream>(this.handle.D, 'Ŷ', 369);
          if (value != 10 && value != -1)
          {
            PrimeField.SeekStream<Stream>(this.handle.D, -1L, SeekOrigin.Current, 951, 'η');
          }
          break;
        }
        if (value != 10)
          line.Append((byte) value);
        else
          break;
      }
      // At end of stream the loop ends with no bytes, so the result is the decoding of an empty
      // array.
      return CertificateCodec.DecodeDefault(line.ToArray()) as string;
    }

    public void Seek(long position)
    {
      PrimeField.SeekStream<Stream>(this.handle.D, position, SeekOrigin.Begin, 951, 'η');
    }

    public void SetLength(long length)
    {
      try
      {
        DesDecryptor.TruncateStream<Stream>(this.handle.D, length, 108, 114);
      }
      catch (Exception ex)
      {
        // A failed truncation is ignored when the stream already has the requested length.
        // Otherwise the exception goes to the caller.
        if (StreamMath.GetLength<Stream>(this.handle.D, 445, 422) == length)
          return;
        throw ex;
      }
    }
  }
}
