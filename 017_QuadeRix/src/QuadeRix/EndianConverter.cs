/*
 * Converts integers, doubles, chars and strings between byte arrays, unmanaged memory and managed
 * values, changing byte order only when the tv (or targetOs) argument equals 1. The lb flag picks
 * the layout. For Int32 it keeps the bytes inside each 16-bit half in order while swapping the
 * halves. For Int16 it turns off the swap. For chars and strings it picks a two-byte decoding path
 * over a single-byte one. Pointer readers copy bytes one at a time through
 * ConnectionWrapper4.ReadByteAt into a local array and then reuse the array-based decoders.
 */
using System;
using System.Text;
using MelmeTro;

namespace QuadeRix
{
    sealed class EndianConverter
    {
        private static short SwapBytes(short a)
        {
            // Exchanges the two bytes, so 0x1234 becomes 0x3412; masking after the right shift
            // keeps sign extension of a negative short from filling the low byte.
            return (short)((a & 0x00ff) << 8 | (a >> 8) & 0x00ff);
        }
        private static int ReorderInt32(int a,bool z)
        {
            // Moves the low half of a to the top and the high half to the bottom, byte-swapping
            // each half when z is false; 0x11223344 gives 0x44332211 with z false and 0x33441122
            // with z true, and the 0xffff masks stop a sign-extended half from overwriting the
            // other.
            return (((z? (short)a:SwapBytes((short)a)) & 0xffff) << 16 |
                ((z ? (short)(a>>16) : SwapBytes((short)(a >> 16)))& 0xffff));
        }
        private static byte[] ReverseBytes(byte[] a,int off,int len)
        {
            // Reverses in place and returns the same array, so the reassignments in callers still
            // refer to one buffer.
            Array.Reverse(a, off, len);
            return a;
        }
        public static short FixInt16Order(short a, int tv, bool lb)
        {
            // With lb true a 16-bit value is left as is even when tv is 1, the same as the bytes
            // inside each half in the word-level Int32 mode.
            return tv == 1 && !lb ? SwapBytes(a) : a;
        }
        public static int FixInt32Order(int a, int tv,bool lb)
        {
            return tv == 1 ? ReorderInt32(a, lb) : a;
        }
        public static int ReadInt32(byte[] a, int targetOs,bool b)
        {
            // Always passes offset 0 and length 4, then applies the same reordering as
            // FixInt32Order.
            int d = (int) EncodingHelper.ReadIntegerBytes(
                a,
                0,
                4, true
             );
            return FixInt32Order(d, targetOs, b);
        }
        public static int ReadInt16(byte[] a, int tv, bool lb)
        {
            // The fixed short is widened to int on return, so negative values stay negative.
            short d = (short) EncodingHelper.ReadIntegerBytes(
                a,
                0,
                2, true
             );
            return FixInt16Order(d, tv, lb);

        }
        public static int ReadByte(byte[] a)
        {
            // The cast to byte limits the result to 0..255.
            byte d = (byte)EncodingHelper.ReadIntegerBytes(
                a,
                0,
                1, true
             );
            return d;
        }
        public static double ReadDouble(byte[] a)
        {
            // Uses machine byte order with no tv adjustment, unlike the integer readers;
            // BitConverter throws if fewer than eight bytes follow index 0.
            return System.BitConverter.ToDouble(a, 0);
        }
        public static int ReadInt32FromPointer(IntPtr a, int offset, int tv, bool lb)
        {
            // Assuming 4 bytes (sizeof(int)) that needs to be converted
            int t = 0;
            byte[] x = new byte[4];
            // Reads bytes offset to offset+3 into a buffer so that ReadInt32 applies the
            // byte-order rules.
            for (int i = 0; i < x.Length; i++)
            {
                x[i] = ConnectionWrapper4.ReadByteAt(a, offset + i, 'ũ', 343);
            }
            t = ReadInt32(x, tv, lb);
            return t;
        }
        public static char ReadCharFromPointer(IntPtr a, int offset, bool lb)
        {
            char t = '\0';
            // Without lb one byte is widened straight to char; with lb two bytes are decoded and
            // the first resulting char is kept, or '\0' if decoding yields none.
            if (!lb)
            {
                return (char)ConnectionWrapper4.ReadByteAt(a, offset, 'ˬ', 722);
            }
            else
            {
                // Assuming 2 bytes (sizeof(char)) that needs to be converted
                byte[] x = new byte[2];
                x[0] = ConnectionWrapper4.ReadByteAt(a, offset, 'Ͼ', 960);
                x[1] = ConnectionWrapper4.ReadByteAt(a, offset + 1, 'ˬ', 722);
                char[] chars = MelmeTro.includes.sftpPortAdvancedForm_rst.DecodeChars<Encoding>(ProductImplementation.j(578, 632), x, 0, x.Length, 737, 711);
                if (chars.Length > 0)
                {
                    t = chars[0];
                }
                return t;
            }
        }
        public static IntPtr StringToHandle(string a, bool lb)
        {
            IntPtr t = IntPtr.Zero;
            // Both branches call the same generic helper; lb only selects which pair of numeric
            // arguments is passed.
            if (!lb)
                return (IntPtr) ThreadNamer.l<string>(a, 565, 612);
            t = (IntPtr)ThreadNamer.l<string>(a, 354, 306);
            return t;
        }
        public static string ReadPointerString(IntPtr a, int tv, bool lb)
        {
            string t = "";
            // lb chooses ReadUnicodeString over ReadAnsiString; tv is passed through unchanged.
            if (!lb)
                return ConnectorBase4.ReadAnsiString(a, tv, 186, 'ã');
            t = MelmeTro.help.mft.pg_RSBenum_rst.ReadUnicodeString(a, tv, 906, 'δ');
            return t;
        }
         public static string ReadFixedString(IntPtr a, int offset,int z, bool lb)
         {
             string t = "";
             // A non-positive length returns an empty string without reading memory.
             if (z <= 0)
                 return t;
                byte[] byteArray = new byte[z] ;
                for (int i = 0; i < z; i++)
                {
                    byteArray[i] = ConnectionWrapper4.ReadByteAt(a, i + offset, 'Ǽ', 450);
                }
                // The whole range is decoded, so embedded '\0' chars are kept, unlike
                // DecodeCString.
                t= DecodeString(byteArray, 0, z, lb);
             return t;
         }
         public static byte[] GetInt32Bytes(int a, int tv, bool lb)
         {
             byte[] b = new byte[] { 0, 0, 0, 0 };
             // Starts little-endian; tv 1 reverses all four bytes, and lb then reverses each half
             // again, so 0x11223344 becomes 44 33 22 11, then 11 22 33 44, then 22 11 44 33.
             EncodingHelper.WriteLittleEndian(a, b, 0, 4);
             if (tv == 1)
             {
                 b = ReverseBytes(b, 0, 4);
                 if (lb)
                 {
                     b = ReverseBytes(b, 0, 2);
                     b = ReverseBytes(b, 2, 2);
                 }
             }
             return b;
         }
        public static byte[] GetInt16Bytes(short a, int tv, bool lb)
        {
            byte[] b = new byte[] { 0, 0 };
            EncodingHelper.WriteLittleEndian(a, b, 0, 2);
            // 0x1234 is written as 34 12 and reversed to 12 34 only when tv is 1 and lb is false.
            if (tv == 1 && !lb)
            {
                b = ReverseBytes(b, 0, 2);
            }
            return b;
        }
        public static byte[] GetDoubleBytes(double a)
        {
            return BitConverter.GetBytes(a);
        }
         public static byte[] GetStringBytes(string a, bool lb)
         {
             byte[] t = null;
             // lb chooses the generic encoding helper; otherwise EncodeDefault is used.
             if (lb)
             {
                t = PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(ProductImplementation.j(42, 16), a, 878, '̫');
             }
             else
             {
                 t = EncodingHelper.EncodeDefault(a);
             }
             return t;
         }
         public static string DecodeString(byte[] a,int off,int c,bool lb)
         {
             string t = "";
                if (lb)
                {
                    t = MelmeTro.SellanexOps.WebStart.GetDecodedString<Encoding>(ProductImplementation.j(498, 456), a, off, c, 295, 312);
                    return t;
                }
                else
                {
                      t = EncodingHelper.DecodeRangeText(a, off, c);
                    return t;
                }
         }
         public static string DecodeCString(byte[] a, int offset, int c,bool lb)
         {
             string t = DecodeString(a, offset, c, lb);
             // Cuts the decoded text at its first '\0', so "AB\0CD" gives "AB"; text with no '\0'
             // is returned whole.
             for (int i=0;i<t.Length;i++)
                if (t[i]=='\0')
                {
                    t = t.Substring(0, i);
                    break;
                }
             return t;
         }

         public static int GetStringLength(string a, bool b)
         {
             int i = a.Length;
        // Counts UTF-16 code units, doubled when b is set to give two bytes per char.
        if (b)
            i = i * 2;
        return i;
    }

         public static int GetTrimmedLength(TextBuffer2 a, bool p)
         {
             if (!p)
                return a.b();
                else
                {
                    int start = 0;
                    // With p set the buffer is read as pairs, a blank pair being a space followed
                    // by a zero char; end is the first index of the last pair, and buffers shorter
                    // than two chars return 0.
                    int end = a.GetLength() - 2;

                    if (end < 0)
                        return 0;

                    // Skip leading blanks
                    char A = a.CharAt(start);
                    char B = a.CharAt(start+1);
                    bool X = (A=='\x0020' && B==0);
                    while (X)
                    {
                        start += 2;
                        if (start >= a.GetLength())
                        {
                            break;
                        }
                        A = a.CharAt(start);
                        B = a.CharAt(start+1);
                        X = (A == '\x0020' && B == 0);
                    }

                    // Skip trailing blanks
                    A = a.CharAt(end);
                    B = a.CharAt(end + 1);
                    X = (A == '\x0020' && B == 0);
                    while (X)
                    {
                        end -= 2;
                        if (end < 0)
                        {
                            break;
                        }
                        A = a.CharAt(end);
                        B = a.CharAt(end + 1);
                        X = (A == '\x0020' && B == 0);
                    }
                    // When every pair is blank start passes end and the Reset result is returned;
                    // otherwise start and end+2, the exclusive end of the last kept pair, go to H.
                    // For pairs [' ',0][x,0][' ',0], start and end both become 2 and the call is
                    // H(2, 4).
                    if (start > end)
                        return a.Reset();
                    return a.H(start, end + 2);
                }
         }

         public static string TrimString(string a)
         {
             return a.Trim();
         }

        public static byte[] TrimTrailingSpaces(byte[] a)
        {
            int length = a.Length;
            while (length > 0 && a[length - 1] == 32) length--;
            return EncodingHelper.SliceBytes(a,0,length);
        }

        public static string DecodeAsciiString(byte[] a)
        {
            string s = EncodingHelper.DecodeAsciiText(a);
            // Truncates at the first '\0', as DecodeCString does.
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\0')
                {
                    s = s.Substring(0, i);
                    break;
                }
            }
            return s;
        }

        public static byte[] ToByteArray(TextBuffer2 a)
        {
            return EncodingHelper.EncodePlatformText(a.GetText());
        }

        public static Int32 ReadBigEndianInt32(byte[] a, Int32 p)
        {
            // Big-endian regardless of tv: bytes 01 02 03 04 at p give 0x01020304, and a first
            // byte of 0x80 or more gives a negative result.
            return a[p] << 24 | a[p + 1] << 16 | a[p + 2] << 8 | a[p + 3];
        }

        /// <summary>
        /// Only pairs a Reader with a Writer; the empty constructor leaves both null until they are
        /// assigned.
        /// </summary>
        internal sealed class Buffers
        {
            internal MimeMessage Reader;
            internal IBlockWriter Writer;

            internal Buffers()
            {
            }
        }
    }

}
