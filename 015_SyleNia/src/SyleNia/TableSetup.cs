/*
 * Inflater whose constructor fills the tables that turn DEFLATE length and distance symbols into
 * values, then resets the byte counters and creates a fresh bit input and a 65536-byte sliding
 * window. The tables hold 29 length entries and 32 distance entries, and with a 64 KB window they
 * follow the Deflate64 layout. Three static helpers wrap string concatenation, opening a file for
 * writing and reading the system time.
 */
using nsoftware.Sys.Internal.Public;
using System.IO;
namespace SyleNia
{
 internal sealed class TableSetup: Inflater
 {
    static TableSetup()
    {
      AsnResolverElement.RegisterResolver();
    }
    public TableSetup(): base()
    {
      // Runs first so the tables are ready before the stream state is reset.
      this.InitTables();
      totalIn = 0;
      totalOut = 0;
      bitInput = new HashFactory();
      outputWindow = new SlidingWindow(65536);
      state = 0;
    }
    /// <summary>
    /// Entry i describes length symbol 257 + i: the length is LengthBase[i] plus the next
    /// LengthExtraBits[i] bits. Example: symbol 266 (i = 9) has base 13 and 1 extra bit, giving 13
    /// or 14.
    /// </summary>
    protected internal override void InitTables()
    {
      int index;
      index = 0;
      LengthBase[index++] = 3;
      LengthBase[index++] = 4;
      LengthBase[index++] = 5;
      LengthBase[index++] = 6;
      LengthBase[index++] = 7;
      LengthBase[index++] = 8;
      LengthBase[index++] = 9;
      LengthBase[index++] = 10;
      LengthBase[index++] = 11;
      LengthBase[index++] = 13;
      LengthBase[index++] = 15;
      LengthBase[index++] = 17;
      LengthBase[index++] = 19;
      LengthBase[index++] = 23;
      LengthBase[index++] = 27;
      LengthBase[index++] = 31;
      LengthBase[index++] = 35;
      LengthBase[index++] = 43;
      LengthBase[index++] = 51;
      LengthBase[index++] = 59;
      LengthBase[index++] = 67;
      LengthBase[index++] = 83;
      LengthBase[index++] = 99;
      LengthBase[index++] = 115;
      LengthBase[index++] = 131;
      LengthBase[index++] = 163;
      LengthBase[index++] = 195;
      LengthBase[index++] = 227;
      // Symbol 285 takes base 3 with 16 extra bits, covering lengths 3 to 65538.
      LengthBase[index++] = 3;
      index = 0;
      LengthExtraBits[index++] = 0;
      LengthExtraBits[index++] = 0;
      LengthExtraBits[index++] = 0;
      LengthExtraBits[index++] = 0;
      LengthExtraBits[index++] = 0;
      LengthExtraBits[index++] = 0;
      LengthExtraBits[index++] = 0;
      LengthExtraBits[index++] = 0;
      LengthExtraBits[index++] = 1;
      LengthExtraBits[index++] = 1;
      LengthExtraBits[index++] = 1;
      LengthExtraBits[index++] = 1;
      LengthExtraBits[index++] = 2;
      LengthExtraBits[index++] = 2;
      LengthExtraBits[index++] = 2;
      LengthExtraBits[index++] = 2;
      LengthExtraBits[index++] = 3;
      LengthExtraBits[index++] = 3;
      LengthExtraBits[index++] = 3;
      LengthExtraBits[index++] = 3;
      LengthExtraBits[index++] = 4;
      LengthExtraBits[index++] = 4;
      LengthExtraBits[index++] = 4;
      LengthExtraBits[index++] = 4;
      LengthExtraBits[index++] = 5;
      LengthExtraBits[index++] = 5;
      LengthExtraBits[index++] = 5;
      LengthExtraBits[index++] = 5;
      LengthExtraBits[index++] = 16;
      index = 0;
      // Distance code d gives DistanceBase[d] plus DistanceExtraBits[d] extra bits; code 4 gives 5
      // or 6.
      DistanceBase[index++] = 1;
      DistanceBase[index++] = 2;
      DistanceBase[index++] = 3;
      DistanceBase[index++] = 4;
      DistanceBase[index++] = 5;
      DistanceBase[index++] = 7;
      DistanceBase[index++] = 9;
      DistanceBase[index++] = 13;
      DistanceBase[index++] = 17;
      DistanceBase[index++] = 25;
      DistanceBase[index++] = 33;
      DistanceBase[index++] = 49;
      DistanceBase[index++] = 65;
      DistanceBase[index++] = 97;
      DistanceBase[index++] = 129;
      DistanceBase[index++] = 193;
      DistanceBase[index++] = 257;
      DistanceBase[index++] = 385;
      DistanceBase[index++] = 513;
      DistanceBase[index++] = 769;
      DistanceBase[index++] = 1025;
      DistanceBase[index++] = 1537;
      DistanceBase[index++] = 2049;
      DistanceBase[index++] = 3073;
      DistanceBase[index++] = 4097;
      DistanceBase[index++] = 6145;
      DistanceBase[index++] = 8193;
      DistanceBase[index++] = 12289;
      DistanceBase[index++] = 16385;
      DistanceBase[index++] = 24577;
      // Codes 30 and 31 reach past 32768; code 31 spans 49153 to 49153 + 16383 = 65536, the window
      // size.
      DistanceBase[index++] = 32769;
      DistanceBase[index++] = 49153;
      index = 0;
      DistanceExtraBits[index++] = 0;
      DistanceExtraBits[index++] = 0;
      DistanceExtraBits[index++] = 0;
      DistanceExtraBits[index++] = 0;
      DistanceExtraBits[index++] = 1;
      DistanceExtraBits[index++] = 1;
      DistanceExtraBits[index++] = 2;
      DistanceExtraBits[index++] = 2;
      DistanceExtraBits[index++] = 3;
      DistanceExtraBits[index++] = 3;
      DistanceExtraBits[index++] = 4;
      DistanceExtraBits[index++] = 4;
      DistanceExtraBits[index++] = 5;
      DistanceExtraBits[index++] = 5;
      DistanceExtraBits[index++] = 6;
      DistanceExtraBits[index++] = 6;
      DistanceExtraBits[index++] = 7;
      DistanceExtraBits[index++] = 7;
      DistanceExtraBits[index++] = 8;
      DistanceExtraBits[index++] = 8;
      DistanceExtraBits[index++] = 9;
      DistanceExtraBits[index++] = 9;
      DistanceExtraBits[index++] = 10;
      DistanceExtraBits[index++] = 10;
      DistanceExtraBits[index++] = 11;
      DistanceExtraBits[index++] = 11;
      DistanceExtraBits[index++] = 12;
      DistanceExtraBits[index++] = 12;
      DistanceExtraBits[index++] = 13;
      DistanceExtraBits[index++] = 13;
      DistanceExtraBits[index++] = 14;
      DistanceExtraBits[index++] = 14;
    }
    static internal string JoinPair<T0, T1>(T0 first, T1 second, short key1, short key2)
    {
      // String.Concat turns null arguments into empty text.
      return string.Concat((object) first, (object) second);
    }
    static internal FileStream OpenForWrite<T0>(T0 path, char key1, short key2) where T0: class
    {
      // File.OpenWrite opens an existing file without truncating it, so writing fewer bytes leaves
      // old trailing bytes in place.
      return File.OpenWrite((string) (object) path);
    }
    static internal bool ReadSystemTime(ref SYSTEMTIME time, short key1, char key2)
    {
      // Returns the result of RtlLib.GetSystemTime, which fills time through the ref parameter.
      return RtlLib.GetSystemTime(ref time);
    }
 }
}
