/*
 * Holds two separate helpers. RegexMatchReader walks a MatchCollection that the caller has already
 * computed, keeping the current match and its character span. Its constructor calls Reset, so a
 * new reader already sits on the first match. Crc32 is a table-driven 32-bit checksum that takes
 * bytes one at a time or in a buffer slice, using a 256-entry lookup table shared by every
 * instance. Its running value can be read as an Int64 or as a 4-byte digest with the most
 * significant byte first.
 */
using System;
using System.Security.Principal;
namespace App.Metadata {
  /// <summary>
  /// Cursor over a match collection: after Reset or construction, HasMatch tells whether any match
  /// existed, and each MoveNext advances to the next match and updates the span fields.
  /// </summary>
  internal sealed class RegexMatchReader
    {
      private System.Text.RegularExpressions.MatchCollection matches = null;
      /// <summary>
      /// Index of the next match MoveNext will take, not of the current one; it is one past the
      /// current match once a match has been taken.
      /// </summary>
      private int matchIndex = 0;
      private System.Text.RegularExpressions.Match currentMatch = null;
     
      private int start = 0;
      private int end = 0;
      /// <summary>
      /// End of the match before the current one, so the text between previousEnd and start is the
      /// gap between two consecutive matches.
      /// </summary>
      private int previousEnd = 0;
      /// <summary>
      /// Assigned only in Reset, so it reports whether the collection had a first match and does
      /// not follow later MoveNext calls.
      /// </summary>
      private bool hasMatch = false;
      private string input = "";
     
      public RegexMatchReader(string input, System.Text.RegularExpressions.MatchCollection matches)
      {
        this.input = input;
        this.matches = matches;
        this.Reset();
      }

      /// <summary>
      /// Returns the flag captured by the last Reset or by construction.
      /// </summary>
      public bool HasMatch()
      {
        bool result = hasMatch;
        return result;
      }
      public bool MoveNext()
      {
        bool found = false;
        bool result;
        // With a null collection nothing moves: the result is false, and currentMatch and the span
        // fields keep their values.
        if (this.matches != null)
        {
          found = matchIndex < this.matches.Count;
          if (found)
          {
            // Takes the match and advances the index in one step, so successive calls walk the
            // collection in order and each match is returned once per pass.
            currentMatch = matches[matchIndex++];
            // For example, with matches at index 3 length 4 and index 10 length 2, the first call
            // gives start 3, end 7, previousEnd 0, and the second gives start 10, end 12,
            // previousEnd 7.
            this.previousEnd = this.end;
            this.start = currentMatch.Index;
            this.end = this.start + currentMatch.Length;
          }
          else currentMatch = null;
        }
        result = found;
        return result;
      }

      /// <summary>
      /// Needs a current match. Before any successful MoveNext, or after MoveNext has returned
      /// false, currentMatch is null and reading Groups throws a NullReferenceException.
      /// </summary>
      public String GroupValue(int group)
      {
        string result =
        currentMatch.Groups[group].Value;
        return result;
      }
      public void Reset()
      {
        // Clears the cursor and span, then calls MoveNext so the reader lands on the first match
        // again and hasMatch records whether one exists.
        matchIndex = 0;
        currentMatch = null;
        this.start = 0;
        this.end = 0;
        this.previousEnd = 0;
        hasMatch = this.MoveNext();
      }
    }
  /// <summary>
  /// Accumulates a 32-bit checksum in the crc field: Reset starts it at zero, UpdateByte and Append
  /// feed in bytes, and GetChecksum or GetDigest read the result.
  /// </summary>
  internal sealed class Crc32 : IChecksumProvider
    {
      /// <summary>
      /// Applied before and after each UpdateByte and Append step, and set to all ones by the
      /// static constructor. It is internal and static, so a change affects every instance.
      /// </summary>
      internal static uint XorMask;
      private static uint[] table;
      /// <summary>
      /// Writes 32 rows of 8 entries, so r ends at 256 and fills the whole table allocated in the
      /// static constructor.
      /// </summary>
      private static void FillTable()
      {
         int r = 0;
        table[r++] = 0u; table[r++] = 1996959894u; table[r++] = 3993919788u; table[r++] = 2567524794u; table[r++] = 124634137u; table[r++] = 1886057615u; table[r++] = 3915621685u; table[r++] = 2657392035u; 
        table[r++] = 249268274u; table[r++] = 2044508324u; table[r++] = 3772115230u; table[r++] = 2547177864u; table[r++] = 162941995u; table[r++] = 2125561021u; table[r++] = 3887607047u; table[r++] = 2428444049u; 
        table[r++] = 498536548u; table[r++] = 1789927666u; table[r++] = 4089016648u; table[r++] = 2227061214u; table[r++] = 450548861u; table[r++] = 1843258603u; table[r++] = 4107580753u; table[r++] = 2211677639u; 
        table[r++] = 325883990u; table[r++] = 1684777152u; table[r++] = 4251122042u; table[r++] = 2321926636u; table[r++] = 335633487u; table[r++] = 1661365465u; table[r++] = 4195302755u; table[r++] = 2366115317u; 
        table[r++] = 997073096u; table[r++] = 1281953886u; table[r++] = 3579855332u; table[r++] = 2724688242u; table[r++] = 1006888145u; table[r++] = 1258607687u; table[r++] = 3524101629u; table[r++] = 2768942443u; 
        table[r++] = 901097722u; table[r++] = 1119000684u; table[r++] = 3686517206u; table[r++] = 2898065728u; table[r++] = 853044451u; table[r++] = 1172266101u; table[r++] = 3705015759u; table[r++] = 2882616665u; 
        table[r++] = 651767980u; table[r++] = 1373503546u; table[r++] = 3369554304u; table[r++] = 3218104598u; table[r++] = 565507253u; table[r++] = 1454621731u; table[r++] = 3485111705u; table[r++] = 3099436303u; 
        table[r++] = 671266974u; table[r++] = 1594198024u; table[r++] = 3322730930u; table[r++] = 2970347812u; table[r++] = 795835527u; table[r++] = 1483230225u; table[r++] = 3244367275u; table[r++] = 3060149565u; 
        table[r++] = 1994146192u; table[r++] = 31158534u; table[r++] = 2563907772u; table[r++] = 4023717930u; table[r++] = 1907459465u; table[r++] = 112637215u; table[r++] = 2680153253u; table[r++] = 3904427059u; 
        table[r++] = 2013776290u; table[r++] = 251722036u; table[r++] = 2517215374u; table[r++] = 3775830040u; table[r++] = 2137656763u; table[r++] = 141376813u; table[r++] = 2439277719u; table[r++] = 3865271297u; 
        table[r++] = 1802195444u; table[r++] = 476864866u; table[r++] = 2238001368u; table[r++] = 4066508878u; table[r++] = 1812370925u; table[r++] = 453092731u; table[r++] = 2181625025u; table[r++] = 4111451223u; 
        table[r++] = 1706088902u; table[r++] = 314042704u; table[r++] = 2344532202u; table[r++] = 4240017532u; table[r++] = 1658658271u; table[r++] = 366619977u; table[r++] = 2362670323u; table[r++] = 4224994405u; 
        table[r++] = 1303535960u; table[r++] = 984961486u; table[r++] = 2747007092u; table[r++] = 3569037538u; table[r++] = 1256170817u; table[r++] = 1037604311u; table[r++] = 2765210733u; table[r++] = 3554079995u; 
        table[r++] = 1131014506u; table[r++] = 879679996u; table[r++] = 2909243462u; table[r++] = 3663771856u; table[r++] = 1141124467u; table[r++] = 855842277u; table[r++] = 2852801631u; table[r++] = 3708648649u; 
        table[r++] = 1342533948u; table[r++] = 654459306u; table[r++] = 3188396048u; table[r++] = 3373015174u; table[r++] = 1466479909u; table[r++] = 544179635u; table[r++] = 3110523913u; table[r++] = 3462522015u; 
        table[r++] = 1591671054u; table[r++] = 702138776u; table[r++] = 2966460450u; table[r++] = 3352799412u; table[r++] = 1504918807u; table[r++] = 783551873u; table[r++] = 3082640443u; table[r++] = 3233442989u; 
        table[r++] = 3988292384u; table[r++] = 2596254646u; table[r++] = 62317068u; table[r++] = 1957810842u; table[r++] = 3939845945u; table[r++] = 2647816111u; table[r++] = 81470997u; table[r++] = 1943803523u; 
        table[r++] = 3814918930u; table[r++] = 2489596804u; table[r++] = 225274430u; table[r++] = 2053790376u; table[r++] = 3826175755u; table[r++] = 2466906013u; table[r++] = 167816743u; table[r++] = 2097651377u; 
        table[r++] = 4027552580u; table[r++] = 2265490386u; table[r++] = 503444072u; table[r++] = 1762050814u; table[r++] = 4150417245u; table[r++] = 2154129355u; table[r++] = 426522225u; table[r++] = 1852507879u; 
        table[r++] = 4275313526u; table[r++] = 2312317920u; table[r++] = 282753626u; table[r++] = 1742555852u; table[r++] = 4189708143u; table[r++] = 2394877945u; table[r++] = 397917763u; table[r++] = 1622183637u; 
        table[r++] = 3604390888u; table[r++] = 2714866558u; table[r++] = 953729732u; table[r++] = 1340076626u; table[r++] = 3518719985u; table[r++] = 2797360999u; table[r++] = 1068828381u; table[r++] = 1219638859u; 
        table[r++] = 3624741850u; table[r++] = 2936675148u; table[r++] = 906185462u; table[r++] = 1090812512u; table[r++] = 3747672003u; table[r++] = 2825379669u; table[r++] = 829329135u; table[r++] = 1181335161u; 
        table[r++] = 3412177804u; table[r++] = 3160834842u; table[r++] = 628085408u; table[r++] = 1382605366u; table[r++] = 3423369109u; table[r++] = 3138078467u; table[r++] = 570562233u; table[r++] = 1426400815u; 
        table[r++] = 3317316542u; table[r++] = 2998733608u; table[r++] = 733239954u; table[r++] = 1555261956u; table[r++] = 3268935591u; table[r++] = 3050360625u; table[r++] = 752459403u; table[r++] = 1541320221u; 
        table[r++] = 2607071920u; table[r++] = 3965973030u; table[r++] = 1969922972u; table[r++] = 40735498u; table[r++] = 2617837225u; table[r++] = 3943577151u; table[r++] = 1913087877u; table[r++] = 83908371u; 
        table[r++] = 2512341634u; table[r++] = 3803740692u; table[r++] = 2075208622u; table[r++] = 213261112u; table[r++] = 2463272603u; table[r++] = 3855990285u; table[r++] = 2094854071u; table[r++] = 198958881u; 
        table[r++] = 2262029012u; table[r++] = 4057260610u; table[r++] = 1759359992u; table[r++] = 534414190u; table[r++] = 2176718541u; table[r++] = 4139329115u; table[r++] = 1873836001u; table[r++] = 414664567u; 
        table[r++] = 2282248934u; table[r++] = 4279200368u; table[r++] = 1711684554u; table[r++] = 285281116u; table[r++] = 2405801727u; table[r++] = 4167216745u; table[r++] = 1634467795u; table[r++] = 376229701u; 
        table[r++] = 2685067896u; table[r++] = 3608007406u; table[r++] = 1308918612u; table[r++] = 956543938u; table[r++] = 2808555105u; table[r++] = 3495958263u; table[r++] = 1231636301u; table[r++] = 1047427035u; 
        table[r++] = 2932959818u; table[r++] = 3654703836u; table[r++] = 1088359270u; table[r++] = 936918000u; table[r++] = 2847714899u; table[r++] = 3736837829u; table[r++] = 1202900863u; table[r++] = 817233897u; 
        table[r++] = 3183342108u; table[r++] = 3401237130u; table[r++] = 1404277552u; table[r++] = 615818150u; table[r++] = 3134207493u; table[r++] = 3453421203u; table[r++] = 1423857449u; table[r++] = 601450431u; 
        table[r++] = 3009837614u; table[r++] = 3294710456u; table[r++] = 1567103746u; table[r++] = 711928724u; table[r++] = 3020668471u; table[r++] = 3272380065u; table[r++] = 1510334235u; table[r++] = 755167117u; 
      }
      static Crc32()
      {
        // The table must be allocated before FillTable runs, because FillTable only assigns into
        // the existing array.
        XorMask = System.UInt32.MaxValue;
        table = new uint[256];
        FillTable();
      }
      private uint crc = 0u;
      public Crc32() => FillTable();
    
      /// <summary>
      /// The uint is widened to Int64, so the value is never negative and the upper 32 bits are
      /// always zero.
      /// </summary>
      public Int64 GetChecksum() => this.crc;
      public void Reset() => this.crc = 0u;
     
      /// <summary>
      /// Only the low 8 bits of value choose the table entry, because of the mask with 0xff after
      /// the XOR; a value of 0x1FF acts like 0xFF.
      /// </summary>
      public void UpdateByte(int value) {
        // The stored crc is kept in finished form: it is XORed with the mask to resume, updated,
        // then XORed back, so it can be read at any time between calls.
        this.crc ^= Crc32.XorMask; 
        this.crc = (uint)table[(this.crc ^ value) & 0xff] ^ (uint)(this.crc >> 8); 
        this.crc ^= Crc32.XorMask;
      }
 
      /// <summary>
      /// Performs one raw table step with no mask XOR, leaving any pre- or post-XOR to the caller;
      /// the shift drops the low byte and the chosen table entry is mixed into the remaining 24
      /// bits.
      /// </summary>
      public static uint UpdateCrc(uint crc, byte value) {
        crc = (uint)(table[(crc ^ value) & 0xff] ^ (uint)(crc >> 8 & 0xffffffL)); 
        return crc;
      }

      /// <summary>
      /// Processes bytes buffer[offset] through buffer[offset + count - 1] in order. A range past
      /// the array's end throws IndexOutOfRangeException partway through, with crc still in its
      /// unfinished, masked form.
      /// </summary>
      public void Append(byte[] buffer, int offset, int count)
      {
        this.crc ^= Crc32.XorMask; 
        // A count of zero or below skips the loop, and the two mask XORs cancel, so crc is left
        // unchanged.
        while (--count >= 0) 
          this.crc = (uint)table[(this.crc ^ buffer[offset++]) & 0xff] ^
          (uint)((this.crc >> 8) & 0xffffffL); 
        this.crc ^= Crc32.XorMask;
      }
      public byte[] GetDigest()
      {
        Int64 checksum = this.GetChecksum();
        // Four bytes are enough, because the widened uint checksum never uses more than its low 32
        // bits.
        byte[] bytes = new byte[4];
        for (int i = 0; i < 4; i++)
        {
          // The most significant byte comes first. A checksum of 0x12345678 gives bytes 0x12, 0x34,
          // 0x56 and 0x78 at indexes 0, 1, 2 and 3.
          bytes[i] = (byte)((checksum >> (24 - 8 * i)) & 0xFF);
        }
        byte[] returnstuff = bytes;
        return returnstuff;
      }
  }



}
