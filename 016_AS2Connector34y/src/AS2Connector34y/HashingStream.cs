using nsoftware.Sys.Internal.Public;
using System;
using System.IO;
using System.Security.Cryptography;

namespace AS2Connector34y  
{
  /// <summary>A stream sink which also computes a cryptographic hash for all written bytes.</summary>
  internal sealed class HashingStream : EdiStream 
  {
    private AuthTokenBuilder.HashState hashState;

    /// <summary>Constructs a new <see cref="HashingStream" /> with the specified hash algorithm name
    /// and output stream.</summary>
    /// <param name="hashName">Name of the hash algorithm to use.</param>
    /// <param name="stream">Output stream.</param>
    internal HashingStream(string hashName, EdiStream stream)
      : this(SSLSockFilter.CreateHashAlgorithm(hashName, '\u03c5', 921), stream)
    {
    }

    /// <summary>Constructs a new <see cref="HashingStream" /> with the specified hash algorithm and output stream.</summary>
    /// <param name="hashAlgorithm">Hash algorithm to use.</param>
    /// <param name="stream">Output stream.</param>
    internal HashingStream(HashAlgorithm hashAlgorithm, EdiStream stream)
    {
      // The hash starts unfinished; IsEnabled becomes true only once FinishHash has run.
      hashState = new AuthTokenBuilder.HashState();
      hashState.Hasher = null;
      NextLink = null;
      hashState.IsEnabled = false;
      hashState.Hasher = hashAlgorithm;
      NextLink = stream;
    }

    /// <summary>Writes the specified byte to the output stream and adds it to the hash.</summary>
    /// <param name="value">Byte to write.</param>
    public override void Write(int value) 
    {
      byte[] single = new byte[1];
      single[0] = (byte) value;
      WriteBytes(single, 0, 1);
    }

    /// <summary>Writes the specified bytes to the output stream and adds them to the hash.</summary>
    /// <param name="buffer">Bytes to write.</param>
    public override void Write(byte[] buffer) 
    {
      WriteBytes(buffer, 0, buffer.Length);
    }

    /// <summary>Writes the specified number of bytes starting with the specified index in the given array
    /// to the output stream and adds them to the hash.</summary>
    /// <param name="buffer">Buffer to write.</param>
    /// <param name="offset">Offset within the buffer to begin writing.</param>
    /// <param name="count">Number of bytes to write.</param>
    public override void WriteBytes(byte[] buffer, int offset, int count) 
    {
      // Bytes reach the next stream before they are hashed, so a hashing failure is raised only
      // after the write has already gone through.
      NextLink.WriteBytes(buffer, offset, count);
      try 
      {
        SetTaskCommand.ComputeHashBlock<HashAlgorithm>(hashState.Hasher, buffer, offset, count, buffer, offset, 170, 223);
      } 
      catch (CryptographicException) 
      {
        // Reported as IOException so callers of a stream write need handle only one failure type.
        throw new IOException("Could not compute hash.");
      }
    }

    /// <summary>Completes the hash computation.</summary>
    private void FinishHash() 
    {
      try 
      {
        try 
        {
          // Finishing feeds an empty final block; after this no further bytes can be added to the
          // hash.
          HashFeeder.v<HashAlgorithm>(hashState.Hasher, ParserBase.EmptyBytes, 0, 0, 192, 160);
        } 
        catch (CryptographicException) 
        {
          throw new ConnectorException2(751, "Could not compute hash.");
        }
      } 
      finally 
      {
        // Set in finally so a failed finish is never attempted twice by GetHash or Close.
        hashState.IsEnabled = true;
      }
    }

    /// <summary>Gets the hash value.</summary>
    /// <returns>Hash value as an array of bytes.</returns>
    public byte[] GetHash() 
    {
      Array hash;
      bool finished = hashState.IsEnabled;
      if (!finished) 
      {
        // The hash is finished at most once, whether GetHash or Close comes first.
        FinishHash();
      }
      hash = BitMath.R(hashState.Hasher);
      return (byte[]) hash;
    }

    /// <summary>Flushes the underlying stream.</summary>
    public override void Flush() 
    {
      NextLink.Flush();
    }

    /// <summary>Closes the output stream and completes the hash computation.</summary>
    public override void Close() 
    {
      // The next stream is flushed and closed before the hash is finished, so a failure while
      // finishing the hash does not leave it open.
      Flush();
      NextLink.Close();
      bool finished = hashState.IsEnabled;
      if (!finished) 
      {
        FinishHash();
      }
    }
  }
}
