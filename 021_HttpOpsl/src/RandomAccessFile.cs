/*
 * Wraps a file stream for byte-range and line-by-line access in three modes: "r" opens an existing
 * file for reading while others may still open it for writing, "w" creates or truncates, and "rw"
 * opens or creates for both. Every other method acts on the one stream opened by the two-argument
 * constructor, so an instance from the parameterless constructor has none.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace HttpOpsl
{
    internal sealed class RandomAccessFile {
        #region Private Fields
        private Stream raf = null;
        #endregion
        #region Private Constructors & Finalizers
        private void Setup( String name, String mode )
        {
            try {
                if ( mode == "r" ) {
                    raf = File.Open( name, FileMode.Open,
                        FileAccess.Read, FileShare.ReadWrite );
                } else if ( mode == "w" ) {
                    raf = File.Create( name );
                } else if ( mode == "rw" ) {
                    raf = File.Open( name,
                        FileMode.OpenOrCreate, FileAccess.ReadWrite );
                } else {
                    throw new IOException( "Invalid argument to RandomAccessFile constructor." );
                }
            } catch ( UnauthorizedAccessException unaux ) {
                
                // Access errors are rethrown as IOException with only the message, so callers
                // catch a single exception type.
                throw new IOException( unaux.Message );
            }
        }
        #endregion
        #region Internal Constructors & Finalizers
        internal RandomAccessFile()
        {
        }
        internal RandomAccessFile( String name, String mode ) {
            Setup( name, mode );
        }
        #endregion
        #region Public methods
        public void Close() {
            raf.Dispose();
        }
        public int Read( byte[] b, int off, int len )
        {
            int retval;

            // A zero-length request returns 0 at once; any other read that gets no bytes returns
            // -1 to mark end of stream.
            if ( len == 0 )
                return 0;
            else {
                retval = raf.Read( b, off, len );
                return retval == 0 ? -1 : retval;
            }
        }
        public String ReadLine()
        {
            ByteBuffer sb = new ByteBuffer();
            int c = -1;

            while ( ( c = raf.ReadByte() ) != -1 ) {
                // A lone CR, CRLF or LF ends the line; after CR one byte is peeked and, if it is
                // not LF, the position moves back so that byte starts the next line, which needs a
                // seekable stream.
                if ( c == '\r' ) {
                    c = raf.ReadByte();
                    if ( c != '\n' && c != -1 ) {
                        raf.Seek( raf.Position - 1, SeekOrigin.Begin );
                    }
                    break;
                } else if ( c == '\n' ) {
                    break;
                }

                sb.AppendByte( (byte) c );
            }

            return CertificateCodec.DecodeUtf8( sb.ToArray() );
        }
        public void Seek( long pos ) {
            raf.Seek( pos, SeekOrigin.Begin );
        }

        public void SetLength( long len ) {
            try {
                raf.SetLength( len );
            } catch ( Exception ) {
                // A failed resize is ignored when the stream already has the requested length.
                if (raf.Length != len ) {
                    throw;
                }
            }
        }

        public void WriteAll( byte[] b ) {
            Write( b, 0, b.Length );
        }
        public void Write( byte[] b, int off, int len ) {
            raf.Write( b, off, len );
        }
        #endregion
    }

}
