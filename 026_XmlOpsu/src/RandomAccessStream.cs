/*
 * Wraps a Stream opened on a file path in one of three mode strings and offers reads, line
 * reading, seeking, length setting and writes over it. The two-argument constructor must be used,
 * since the parameterless one leaves the stream null.
 */
using System;
using System.IO;
using nsoftware.BribeNexSSL;

namespace XmlOpsu {
using System.Globalization;

internal sealed class RandomAccessStream {
  private Stream @in;
  private void  open(String name, String mode)
  {
    try
    {
      // Modes are matched exactly; any string other than "r", "w" or "rw" throws IOException.
      if (mode == "r")
      {
        @in = new FileStream(name, FileMode.Open, FileAccess.Read);
      }
      else if (mode == "w")
      {
        @in = ConnectionInfoQuery.M(name, 652, 674);
      }
      else if (mode == "rw")
      {
        @in = new FileStream(name, FileMode.OpenOrCreate, FileAccess.ReadWrite);
      }
      else
        throw new IOException("Invalid argument to RandomAccessFile constructor.");
    }
    catch (UnauthorizedAccessException e)
    {  
      // Access denial is rethrown as IOException with only the message kept, so callers catch one
      // exception type.
      throw new IOException(e.Message);
    }
  }
    
  internal RandomAccessStream()
  {
  }
  
    internal RandomAccessStream(String name, String mode): base()
  {
    open(name, mode);
  }
  
  public void  Close()
  {
    @in.Close();
  }
  
  public int Read(byte[] b, int off, int len)
  {
    if (len == 0)
      return 0;
    int n = @in.Read(b, off, len); 
    // End of stream yields -1 rather than 0, so it differs from a zero-length request, which
    // returns 0.
    return (n == 0)?- 1:n;
  }
  
  public String ReadLine()
  {
    int i;
    ByteBuffer buf = new ByteBuffer();
    
    i = - 1;
    while ((i = @in.ReadByte()) != - 1)
    {
      // A lone '\r', "\r\n" or '\n' ends the line, and the terminator is left out of the result.
      if (i == '\r')
      {
        i = @in.ReadByte();
        if (i != '\n' && i != - 1)
        {
          Stream tmpStream;
          tmpStream = @in;
          // Steps back one byte so the character after a lone '\r' starts the next line; for
          // "a\rb" the first call gets "a" and the next starts at 'b'.
          tmpStream.Seek(tmpStream.Position - 1, SeekOrigin.Begin);
        }
        break;
      }
      else if (i == '\n')
      {
        break;
      }
      
      buf.hg((byte) i);
    }
    
    return CertificateEncoder.hf(buf.hI());
  }
  
  public void  Seek(long pos)
  {
    @in.Seek(pos, SeekOrigin.Begin);
  }
  
  public void  SetLength(long n)
  {
    
    try
    {
      @in.SetLength(n);
    }
    catch (System.Exception e)
    {
      // The failure is ignored only when this call's result equals the requested length; otherwise
      // the original exception is rethrown.
      if (BribeNexSSLException.k(@in, 861, 848) == n)
        return ;
      else
        throw e;
    }
  }

    public void Write(byte[] b) {
        WriteSpan(b, 0, b.Length); 
    }

    public void WriteSpan(byte[] b, int off, int len)
    {
        @in.Write(b, off, len);
    }
    
    internal static DateTimeFormatInfo GetDateFormat(int style1, int style2)
  {
    return DateTimeFormatInfo.InvariantInfo;
  }

  internal static DirectoryInfo EnsureDirectory(string path, int flag1, int flag2)
  {
    return Directory.CreateDirectory(path);
  }
}
}
