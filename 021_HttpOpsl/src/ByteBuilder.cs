/*
 * Collects bytes into an array that grows as needed and hands back a copy trimmed to what was
 * written. The buffer doubles as both storage and length: tos marks the last byte filled, each
 * append first grows the buffer, and ToArray copies only the filled part.
 */
namespace HttpOpsl {
using System;

public class ByteBuilder
{
    public static byte[] Empty = new byte[0];
    static byte TWO_BYTES_FLAG = (byte)(0xFF & 0xC0);
    static byte[] PREFIX = new byte[] { 
                TWO_BYTES_FLAG, 
                (byte)(0xFF & 0xE0),
                (byte)(0xFF & 0xF0),
                (byte)(0xFF & 0xF8),
                (byte)(0xFF & 0xFC)
            };

    byte[] bytes;
    string enc;
    /// <summary>
    /// Index of the last written byte, so -1 means empty and the used length is tos + 1.
    /// </summary>
    int tos;

    public ByteBuilder()
    {
        this.enc = "utf-8";

        this.bytes = new byte[256];
        this.tos = -1;
    }

    public ByteBuilder( int capacity )
    {
        this.enc = "utf-8";

        this.bytes = new byte[ capacity ];
        this.tos = - 1;
    }

    public ByteBuilder Append( byte[] bs, int offs, int length )
    {

        if ( bs != null )
        {
            int newSize = length - offs;
            ensureCapacity( newSize );
            // Copies length - offs bytes starting at offs into the slot just after the last
            // written byte.
            Array.Copy( bs, offs, this.bytes, this.tos + 1, newSize );
            this.tos += newSize;
        }

        return this;
    }

    public ByteBuilder AppendByte( byte b )
    {
        ensureCapacity( 1 );
        this.bytes[ ++this.tos ] = b;

        return this;
    }

    /// <summary>
    /// Allocates 25% beyond the required size. For example, with all 256 bytes filled (tos 255),
    /// appending one byte needs 257 and allocates 321, then copies the 256 used bytes across.
    /// </summary>
    private void ensureCapacity( int newSize )
    {
        int length = this.tos + 1 + newSize;

        if ( this.bytes.Length < length )
        {
            byte[] newBytes = new byte[ length + length / 4 ];
            Array.Copy( this.bytes, 0, newBytes, 0, this.tos + 1 );
            this.bytes = newBytes;
        }
    }

    public byte[] ToArray()
    {
        // Returns a new array of exactly tos + 1 bytes, so later appends never change an array
        // already returned.
        byte[] dest = new byte[ this.tos + 1 ];

        Array.Copy( this.bytes, 0, dest, 0, this.tos + 1 );

        return dest;
    }
}
}
