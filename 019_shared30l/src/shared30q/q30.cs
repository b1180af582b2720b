/*
 * Provides static helpers for null defaults, copying byte ranges, packing and unpacking integers
 * in big- and little-endian byte order, two-character formatting of bytes, splitting and joining
 * strings, line-break cleanup, header value lookup and text-to-byte conversion under a named or
 * platform-chosen encoding. It also holds a thin wrapper over the encoding helpers and TTJ, a
 * StringBuilder-backed builder. Most TTs text code works through TTs.r(text, start, end) and
 * TTs.Iq(text, start), which take an end index rather than a length, and collects output in a TTJ
 * through its mk overloads before calling ToString. The encoding name fields at the end of TTs are
 * declared before x and i, so they are already set when XP runs for those two fields during static
 * initialization.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
namespace shared30q {
/// <summary>
/// Holds only static members and constants; it derives from TTB, which declares det, the fallback
/// these helpers return for null or unusable input.
/// </summary>
internal sealed class TTs : TTB {
  internal const int t = 0, dfd = 1, f = 2;
  /// <summary>
  /// The division binds before the mask, so the result is (Tqx.h() / 1000) cut to its low 32 bits,
  /// a value from 0 to 4294967295.
  /// </summary>
  public static long d ()=> Tqx.h() / 1000 & 4294967295;
  /// <summary>
  /// Same body as d(string): null becomes det, and every other string, including an empty one,
  /// comes back unchanged.
  /// </summary>
  public static string X (string text) {
    return text == null ? det : text;
  }
  /// <summary>
  /// Returns the caller's own array when it is not null, so writes through the result reach the
  /// caller; s builds a new array instead.
  /// </summary>
  public static byte[] q (byte[] data) {
    return data == null ? Q : data;
  }
  public static string d (string text) {
    return text == null ? det : text;
  }
  public static byte[] s (byte[] data) {
    return data == null ? Q : q(data, 0, data.Length) as byte[];
  }
  /// <summary>
  /// Clamps before copying: offset is forced into 0..Length and a negative count becomes 0.
  /// </summary>
  public static byte[] I (byte[] data, int offset, int count) {
    if (data == null) {
      return Q;
    } else {
      if (offset < 0) {
        offset = 0;
      } else {
        if (offset > data.Length) {
          offset = data.Length;
        }
      }
      if (count < 0) {
        count = 0;
      }
      // Runs after both clamps, so the copy ends at the array end; for a 10-byte array with offset
      // 8 and count 5, count becomes 2 and two bytes are returned.
      if (offset + count > data.Length) {
        count = data.Length - offset;
      }
      return q(data, offset, count);
    }
  }

  /// <summary>
  /// Does no clamping itself and allocates exactly count bytes, so callers must pass an in-range
  /// offset and count.
  /// </summary>
  private static byte[] q (byte[] data, int offset, int count) {
    byte[] result = new byte [count];
    fB.A<Array, Array>(data, offset, result, 0, count, '͟', 876);
    return result;
  }
  internal static byte[] P (string text) {
    return text == null ? Q : Xk(text) as byte[];
  }
  internal static string O (string text) {
    int index;

    if (text == null || lf.F<string>(text, '\u00A0', '\u0080') == 0) {
      return det;
    }
    // Walks index downward from one below lf.F's result until neither fC.u test matches '\r' or
    // '\n', then keeps text up to and including that index and joins dex to it; if no index
    // qualifies, det is returned.
    for (index = lf.F<string>(text, 'ʆ', 'ʦ') - 1; index >= 0; index--) {
      if (fC.u<string>(text, index, 21, 14) != '\r' && fC.u<string>(text, index, 180, 175) != '\n') {
        return Tqa.j<string, string>(r(text, 0, index + 1), dex, 644, 'ʭ');
      }
    }
    return det;
  }
  internal static string I (string headers, string name) {
    string text = MelmeTro.TimerOps.List.s<string>(headers, 'Z', 69) as string;
    // The name is searched with ": " attached, so only a full "name: " match counts and the later
    // skip passes over the colon and space too.
    name = Tqa.j<string, string>(name, ": ", 107, 'B');
    int start = WC.K<string, string>(text, name, 540, 516) ? 0 : Tqs.D<string, string>(text, Tqa.j<string, string>(dex, name, 491, 'ǂ'), 416, 'ǽ') + 2;
    // A failed Tqs.D search gives -1, which becomes 1 after the + 2 above, so start == 1 means the
    // name was not found.
    if (start == -1 || start == 1) {
      return det;
    }
    start += lf.F<string>(name, 'ϵ', 'ϕ');
    TTJ value = new TTJ();
    // Collects the value and any continuation lines: each piece runs to the next dex match, and
    // the loop goes on only when the character two past that match is a space or a tab.
    for (;;) {
      // Positions found in text are used to slice headers, so the two strings must line up index
      // for index.
      int end = pq.l<string, string>(text, dex, start, 53, '\u0012');
      value.mk(end == -1 ? Iq(headers, start) : r(headers, start, end));
      // Skips two characters past each match before the next piece is read.
      start = end + 2;
      if (end == -1 || end + 2 >= lf.F<string>(headers, '\u008C', '¬') || fC.u<string>(headers, end + 2, 814, 821) != ' ' && headers[end + 2] != '\t') {
        break;
      }
    }
    return value.ToString();
  }
  internal static int y (string text) {
    // Any exception from lf.F is swallowed and reported as 0.
    try {
      return lf.F<string>(text, '¢', '\u0083');
    } catch (Exception) {
      return 0;
    }
  }
  /// <summary>
  /// Combines count bytes into an int: for bytes 01 02 the little-endian branch gives 0x0201 and
  /// the other gives 0x0102. Only counts up to 4 fit an int, because C# masks int shift counts to
  /// five bits.
  /// </summary>
  internal static int D (byte[] data, int offset, int count, bool littleEndian) {
    int value = 0;
    if (littleEndian) {
      for (int index = 0; index < count; index++) {
        value |= (data[offset++] & 255) << 8 * index;
      }
    } else {
      for (; count-- > 0; value = value << 8 | data[offset++] & 0xFF) ;
    }
    return value;
  }
  internal static int J (byte[] data, int offset, int count)=> D(data, offset, count, false);
  /// <summary>
  /// Big-endian like D but into a long, so up to 8 bytes fit.
  /// </summary>
  internal static long P (byte[] data, int offset, int count) {
    long value = 0;
    while (count-- > 0) {
      value = value << 8 | data[offset++] & 0xFF;
    }
    return value;
  }
  internal static int I (string text) {
    // The first message is kept when lf.F returns a negative number; an exception replaces it with
    // text built from the caught exception.
    object message = Tqx.D<string, string, string>("Invalid argument: could parse a positive integer value from \"", text, "\".", 484, 'Ɛ');
    try {
      int value = lf.F<string>(text, '̬', '̍');
      if (value >= 0) {
        return value;
      }
    } catch (Exception e) {
      message = Tqa.j<string, string>("Error parsing positive integer: ", zn.x<Exception>(e, 'ȼ', 532), 35, '\n');
    }
    throw new Exception(message as string);
  }
  internal static int h (string text)=> lf.F<string>(MelmeTro.FeedOps.Common.s<string>(text, 969, 1022), 'Ø', 'ù');
  /// <summary>
  /// Produces the shortest little-endian form: mask starts on the top byte, and each zero top byte
  /// drops length by one, never below 1. 0x1234 gives 34 12, zero gives a single 00 and any
  /// negative value keeps all 4 bytes.
  /// </summary>
  internal static byte[] U (int value) {
    int length = 4;
    for (uint mask = 4278190080; length > 1 && (value & mask) == 0; mask >>= 8) {
      --length;
    }
    byte[] result = new byte [length];
    for (int index = 0; index < length; index++) {
      result[index] = (byte)value;
      value >>= 8;
    }
    return result;
  }
  /// <summary>
  /// Writes big-endian into length bytes, lowest byte last; with length 4 the value 0x0102 gives 00
  /// 00 01 02.
  /// </summary>
  internal static byte[] q (int value, int length) {
    length = MI.j(length, 4, 298, 'ŭ');
    byte[] result = new byte [length];
    for (int index = 0; index < length; index++) {
      result[length - index - 1] = (byte)(value & 255);
      value >>= 8;
    }
    return result;
  }
  /// <summary>
  /// Reads big-endian starting at offset; count is passed through MI.j twice, first with 4 and then
  /// with the bytes left after offset.
  /// </summary>
  internal static int X (byte[] data, int offset, int count) {
    int value = 0;
    count = MI.j(count, 4, 44, 'k');
    count = MI.j(count, data.Length - offset, 77, '\n');
    for (int index = offset; index < offset + count; index++) {
      value = value << 8 | data[index] & 255;
    }
    return value;
  }
  /// <summary>
  /// Keeps the first two characters of a longer result or puts "0" before a one-character one, so
  /// every output has two characters; any exception becomes a plain Exception with a fixed message
  /// and the original is not attached.
  /// </summary>
  internal static string XV (int value) {
    try {
      string hex = Bq.t<string>(Xb(value), 339, 'Ž');
      if (lf.F<string>(hex, 'ğ', 'Ŀ') > 2) {
        return r(hex, 0, 2);
      } else if (lf.F<string>(hex, 'Ί', 'Ϊ') < 2) {
        return Tqa.j<string, string>("0", hex, 803, '̊');
      }
      return hex;
    } catch (Exception) {
      throw new Exception("Invalid argument.");
    }
  }
  internal static string XX (byte[] data) {
    return J(data, " ");
  }
  /// <summary>
  /// The separator goes only between items, never after the last; null data returns det.
  /// </summary>
  internal static string J (byte[] data, string separator) {
    if (data == null) {
      return det;
    }
    TTJ builder = new TTJ();
    for (int index = 0; index < data.Length; index++) {
      builder.mk(XV(data[index]));
      if (index < data.Length - 1) {
        builder.mk(separator);
      }
    }
    return yO.l<object>(builder, 322, 363) as string;
  }
  /// <summary>
  /// Two nulls count as equal, one null as unequal; otherwise lengths and then each byte are
  /// compared in order.
  /// </summary>
  internal static bool P (byte[] first, byte[] second) {
    if (first == null && second == null) {
      return true;
    } else if (first == null || second == null || first.Length != second.Length) {
      return false;
    }
    for (int index = 0; index < first.Length; index++) {
      if (first[index] != second[index]) {
        return false;
      }
    }
    return true;
  }
  /// <summary>
  /// Turns every lone CR, lone LF, CR LF or LF CR into one CR LF and collapses each run of spaces
  /// and tabs into one space; "a\r\n\r\nb" gives two CR LF pairs, since previous is reset after
  /// each pair.
  /// </summary>
  internal static string Xq (string text) {
    TTJ result = new TTJ();
    char previous = '\0';
    for (int index = 0; index < lf.F<string>(text, 'ǁ', 'ǡ'); index++) {
      char current = fC.u<string>(text, index, 760, 739);
      switch (current) {
        case '\n':
          // The second character of a CR LF or LF CR pair was already written as part of the
          // first, so it is dropped and previous cleared so a following break starts a new pair.
          if (previous == '\r') {
            previous = '\0';
            continue;
          }
          result.mk("\r\n");
          break;
        case '\r':
          if (previous == '\n') {
            previous = '\0';
            continue;
          }
          result.mk("\r\n");
          break;
        case '\t':
        case ' ':
          // Whitespace at the start, right after a line break or after other whitespace (previous
          // is '\0') writes nothing.
          if (previous != '\n' && previous != '\r' && previous != '\0') {
            result.mk(' ');
          }
          // Clearing previous here is what makes a whole run of blanks write at most one space.
          previous = '\0';
          continue;
        default:
          result.mk(current);
          break;
      }
      previous = current;
    }
    return result.ToString();
  }
  /// <summary>
  /// Rounds value up to the next multiple. A value already on a multiple stays where it is:
  /// X(8, 4) is 8 and X(5, 4) is 8. A multiple of zero throws from the modulo.
  /// </summary>
  public static int X (int value, int multiple) {
    // For a negative value the C# remainder is negative: X(-5, 4) computes (4 - (-1)) % 4 = 1 and
    // gives -4, still the next multiple upward.
    return value + (multiple - value % multiple) % multiple;
  }
  public static string L (string separator, string[] values) {
    // Joins the whole array; a null array gives det through the overload below.
    return I(separator, values, 0, values != null ? values.Length : 0);
  }
  public static string I (string separator, string[] values, int start, int end) {
    if (values == null) {
      return det;
    }
    end = MI.j(end, values.Length - start, 275, 'Ŕ');
    TTJ result = new TTJ();
    while (start < end) {
      if (start != 0) {
        result.mk(separator);
      }
      result.mk(values[start++]);
    }
    return yO.l<object>(result, 748, 709) as string;
  }
  /// <summary>
  /// Splits text at any character found in separators. With trim set, the trim loops step first and
  /// last inward past characters ep.F reports; a piece is kept only if it is non-empty or keepEmpty
  /// is set, so "a,,b" split on "," without keepEmpty gives "a" and "b".
  /// </summary>
  public static string[] q (string text, string separators, bool trim, bool keepEmpty) {
    if (text == null || lf.F<string>(text, 'ƚ', 'ƺ') == 0) {
      return new string[0];
    }
    char[] chars = ll.x<string>(text, 609, 618) as char[], delimiters = ll.x<string>(separators, 671, 660) as char[];
    TqI parts = new TqI();
    int tokenStart = 0;
    for (int index = 0; index < chars.Length; index++) {
      for (int delimiter = 0; delimiter < delimiters.Length; delimiter++) {
        if (chars[index] == delimiters[delimiter]) {
          int first = tokenStart, last = index;
          if (trim) {
            for (; first < last && ep.F(chars[first], 245, 'Ò'); first++)
              ;
            for (; first < last && ep.F(chars[last - 1], 1006, 'ω'); last--)
              ;
          }
          if (first != last || keepEmpty) {
            MG.F<ArrayList, object>(parts, r(text, first, last), 999, 977);
          }
          // The next piece begins just after the delimiter; the break stops checking other
          // delimiters for the same character.
          tokenStart = index + 1;
          break;
        }
      }
    }
    if (tokenStart < lf.F<string>(text, 'l', 'L')) {
      parts.Add(Iq(text, tokenStart));
    }
    return parts.ToArray(typeof(string)) as string[];
  }
  /// <summary>
  /// Drops empty pieces; N below also leaves them untrimmed.
  /// </summary>
  public static string[] u (string text, string separators, bool trim)=> q(text, separators, trim, false) as string[];
  public static string[] N (string text, string separators) {
    return u(text, separators, false) as string[];
  }
  /// <summary>
  /// Linear search returning the first index hn.J matches, or -1.
  /// </summary>
  public static int r (object[] items, object value) {
    for (int index = 0; index < items.Length; index++) {
      if (hn.J<object, object>(value, items[index], 470, 'ƽ')) {
        return index;
      }
    }
    return -1;
  }
  public static bool B (object[] items, object value)=> r(items, value) >= 0;
  public static bool L (object[] first, object[] second, object value) {
    // True only when value is found in both arrays.
    return B(first, value) && B(second, value);
  }
  public static string Xd (string text) {
    string first = r(text, 0, 1);
    // Only the first character goes through Bq.t; the rest is appended as it was.
    return Tqa.j<string, string>(Bq.t<string>(first, 670, 'ʰ'), Iq(text, 1), 542, 'ȷ');
  }
  public static long Xa (string text)=> M(text, 10);
  /// <summary>
  /// Only radix 16 switches to hexadecimal; every other radix, 8 included, is read with
  /// NumberStyles.Integer.
  /// </summary>
  public static long M (string text, int radix)=> Gf.Y<string>(text, radix == 16 ? NumberStyles.HexNumber : NumberStyles.Integer, 'ŭ', 324);
  public static char ID (TTJ builder, int index)=> builder.N(index);
  /// <summary>
  /// Turns an end index into the length that builder.G expects.
  /// </summary>
  public static string N (TTJ builder, int start, int end)=> builder.G(start, end - start);
  public static string II (TTJ builder, int start)=> N(builder, start, builder.Length);
  public static string Iq (string text, int start) {
    return Cs.L<string>(text, start, 570, 572) as string;
  }
  /// <summary>
  /// The end index is exclusive: r("abcd", 1, 3) passes start 1 and length 2.
  /// </summary>
  public static string r (string text, int start, int end)=> TqD.A<string>(text, start, end - start, 'έ', 965) as string;
  public static bool IJ (string first, string second)=> IT(first, second) == 0;
  public static int Ik (string text, string value)=> Tqp.K<string, string>(text, value, 657, 760);
  /// <summary>
  /// IJ above treats a 0 result from this case-insensitive ordinal comparison as equal.
  /// </summary>
  public static int IT (string first, string second)=> sD.b<string, string>(first, second, StringComparison.OrdinalIgnoreCase, 'Ǣ', 453);
  internal static string J (byte[] data, int offset, int count, string encodingName) {
    // A null or rejected name falls back to E, which the field list sets to l.
    if (encodingName == null || lf.F<string>(encodingName, 'Ƌ', 'ƫ') == 0) {
      encodingName = E;
    }
    Encoding encoding = shared30q.Ik.G<string>(encodingName, 528, 569) as Encoding;
    return encoding.GetString(data, offset, count);
  }
  internal static string IH (byte[] data, string encodingName)=> J(data, 0, data.Length, encodingName) as string;
  internal static string Xj (byte[] data)=> B(data, 0, data.Length) as string;
  internal static Encoding q () {
    Encoding encoding = ah.m(220, 170) as Encoding;
    return encoding;
  }
  internal static string B (byte[] data, int offset, int count)=> Bn.n<Encoding>(q(), data, offset, count, 'Ŗ', 'ŧ') as string;
  internal static string XT (byte[] data)=> M(data, 0, data.Length);
  internal static string M (byte[] data, int offset, int count) {
    // When Tp.U gives PlatformID.WinCE the bytes are read with l; on every other platform with
    // dfg.
    if (Tp.U<OperatingSystem>(TJ.y('ϩ', 930), 694, 721) == PlatformID.WinCE) {
      return J(data, offset, count, l);
    } else {
      return J(data, offset, count, dfg);
    }
  }
  internal static string Xs (byte[] data) {
    // Only one trailing zero byte is removed; bytes before it are kept even if they are zero too.
    if (data != null && data.Length > 0 && data[data.Length - 1] == 0) {
      return Z(data, 0, data.Length - 1) as string;
    } else {
      return Z(data, 0, data.Length) as string;
    }
  }
  internal static string Z (byte[] data, int offset, int count) {
    return Bn.n<Encoding>(xe.W(781, 889), data, offset, count, 'ɘ', 'ɩ') as string;
  }
  internal static byte[] IC (string text, string encodingName) {
    if (encodingName == null || lf.F<string>(encodingName, '˒', '˲') == 0) {
      // A null or rejected encoding name uses the encoding from q(), as Xk does.
      return Xk(text) as byte[];
    }
    return shared30q.Ik.G<string>(encodingName, 456, 481).GetBytes(text);
  }
  internal static byte[] Xk (string text) => Tp.D<string, Encoding>(q(), text, 741, 663) as byte[];
  internal static byte[] XP (string text)=> Tp.U<OperatingSystem>(TJ.y('Ϊ', 993), 333, 298) == PlatformID.WinCE
    ? IC(text, l)
    : IC(text, dfg);
  internal static byte[] XF (string text)=> Tp.D<string, Encoding>(xe.W(736, 660), text, 325, 311) as byte[];
  internal static string Xb (int value) => Gv.X<string>(ref value, "X", 388, 'Ƹ') as string;
  internal static long Xg (string text)=> MelmeTro.FeedOps.Range.G<string>(text, NumberStyles.HexNumber, 918, 911);
  internal static long XR (string text)=> Gf.Y<string>(text, NumberStyles.HexNumber, 'h', 65);
  /// <summary>
  /// A "\0" is appended before conversion, so the char array ends in a zero character.
  /// </summary>
  internal static char[] Xm (string text) {
    return ll.x<string>(Tqa.j<string, string>(text, "\0", 966, 'ϯ'), 923, 912) as char[];
  }
  /// <summary>
  /// Big-endian read of 2 bytes; the long from ID is truncated to short.
  /// </summary>
  public static short Ia (byte[] data, int offset) {
    return (short)ID(data, offset, 2);
  }
  public static short XO (byte[] data) {
    return Ia(data, 0);
  }
  public static int IP (byte[] data, int offset)=> (int)ID(data, offset, 4);
  public static int Xn (byte[] data) {
    return IP(data, 0);
  }
  public static long IX (byte[] data, int offset) {
    return ID(data, offset, 8);
  }
  public static long Xy (byte[] data) {
    return IX(data, 0);
  }
  /// <summary>
  /// Big-endian read that stops at the array end, so a short array gives a smaller value: bytes 01
  /// 02 read with count 4 give 0x0102.
  /// </summary>
  public static long ID (byte[] data, int offset, int count) {
    long value = 0L;
    for (; count > 0 && offset < data.Length; --count) {
      value = value << 8 | data[offset++] & 255;
    }
    return value;
  }
  /// <summary>
  /// Little-endian read starting from the last of the count bytes; if offset + count runs past the
  /// array, the loop never runs and 0 is returned. Bytes 01 02 with count 2 give 0x0201.
  /// </summary>
  public static long II (byte[] data, int offset, int count) {
    long value = 0;
    for (; count > 0 && offset + count <= data.Length; --count) {
      value = value << 8 | data[offset + count - 1] & 255;
    }
    return value;
  }
  public static byte[] XI (short value) => IS(value, 2) as byte[];
  public static byte[] Xh (int value)=> IS(value, 4) as byte[];
  public static byte[] XC (long value) => IS(value, 8) as byte[];
  /// <summary>
  /// Big-endian through k; IY below is the little-endian twin through T.
  /// </summary>
  public static byte[] IS (long value, int length) {
    byte[] result = new byte [length];
    k(value, result, 0, length);
    return result;
  }
  public static byte[] IY (long value, int length) {
    byte[] result = new byte [length];
    T(value, result, 0, length);
    return result;
  }
  public static void Iq (short value, byte[] data, int offset) {
    k(value, data, offset, 2);
  }
  public static void IJ (int value, byte[] data, int offset) {
    k(value, data, offset, 4);
  }
  public static void Ik (long value, byte[] data, int offset) {
    k(value, data, offset, 8);
  }
  /// <summary>
  /// Fills from the last index back, lowest byte last; the shift is arithmetic, so -1 with count 4
  /// writes FF FF FF FF and bytes above the eighth get copies of the sign.
  /// </summary>
  public static void k (long value, byte[] data, int offset, int count) {
    for (int index = offset + count - 1; index >= offset; index--) {
      data[index] = (byte)(value & 255);
      value >>= 8;
    }
  }
  /// <summary>
  /// Little-endian: the lowest byte goes to offset and each later byte is the next higher one.
  /// </summary>
  public static void T (long value, byte[] data, int offset, int count) {
    int index = offset;
    for (int end = offset + count; index < end; index++) {
      data[index] = (byte)(value & 255);
      value >>= 8;
    }
  }
  public static string Ig (string[] values, string separator) {
    TTJ result = new TTJ();
    for (int index = 0; index < values.Length; index++) {
      // Each value gets the separator attached except the last, so nothing trails the output.
      result.mk(Tqa.j<string, string>(values[index], index < values.Length - 1 ? separator : "", 790, '̿'));
    }
    return yO.l<object>(result, 293, 268) as string;
  }
  /// <summary>
  /// E and j copy l and dff when the type initializes, so later changes to l or dff do not reach
  /// them.
  /// </summary>
  internal static string dfe = "UTF-8", dff = TTB.det, l = "US-ASCII", dfg = "ISO-8859-1",
  c = "ISO-2022-JP", dfh = "SJIS", j = dff, E = l;
  /// <summary>
  /// These calls run during type initialization and read l and dfg, which are already set because
  /// they are declared earlier.
  /// </summary>
  internal static byte[] x = XP(
      "-----BEGIN CERTIFICATE-----"), i = XP("-----END CERTIFICATE-----");

}
/// <summary>
/// Passes straight through to TTs; mk gives a null name, so IC uses its default encoding path.
/// </summary>
internal sealed class TTn {
  public static byte[] mk (string text)=> TTs.IC(text, null);
  public static byte[] wb (string text, string encodingName)=> TTs.IC(text, encodingName) as byte[];
  public static string wn (byte[] data, string encodingName)=> TTs.IH(data, encodingName);
}
/// <summary>
/// Wraps one StringBuilder; every mutating method returns this, so calls chain.
/// </summary>
internal class TTJ {
  private StringBuilder l;
  public int Length {
    get => Bs.V<StringBuilder>(l, 'ļ', 282);
    set => Iv.H<StringBuilder>(l, value, '\u008B', 250);
  }
  public char this [int index]=> WD.y<StringBuilder>(l, index, 'Ĵ', 313);
  /// <summary>
  /// Chains to the parameterless constructor so l exists before mk runs.
  /// </summary>
  internal TTJ (byte[] data) : this() {
    mk(data);
  }
  internal TTJ (string text) : this() {
    mk(text);
  }
  internal TTJ () {
    l = new StringBuilder();
  }
  internal TTJ (int capacity) {
    l = new StringBuilder(capacity);
  }
  internal void J (int length) {
    Length = length;
  }
  public virtual TTJ mk (byte value) {
    sq.T<StringBuilder>(l, value, 'ĕ', 'ń');
    return this;
  }
  public virtual TTJ mk (object value)=> mk(yO.l<object>(value, 792, 817) as string) as TTJ;
  public virtual TTJ mk (TTJ value)=> mk(yO.l<object>(value, 83, 122) as string) as TTJ;
  public virtual TTJ mk (byte[] data)=> x(data, 0, data.Length);
  /// <summary>
  /// Passes the bytes with TTs.q() to Dz.y, and hands that result with l to FeedOps.Core.G.
  /// </summary>
  public virtual TTJ x (byte[] data, int offset, int count) {
    MelmeTro.FeedOps.Core.G<StringBuilder>(l, Dz.y<Encoding>(TTs.q(), data, offset, count, 12, 112), 292, 265);
    return this;
  }
  public virtual TTJ mk (string text) {
    MelmeTro.Formatters.tourl.t<StringBuilder, string>(l, text, 732, 730);
    return this;
  }
  public virtual TTJ mk (char value) {
    TW.t<StringBuilder>(l, value, '·', '\u0081');
    return this;
  }
  public virtual TTJ y (int index, string text) {
    hW.y<string, StringBuilder>(l, index, text, '"', 'p');
    return this;
  }
  /// <summary>
  /// Takes an exclusive end index and hands yh.x a length of end - start.
  /// </summary>
  public virtual TTJ v (int start, int end) {
    yh.x<StringBuilder>(l, start, end - start, '̗', 809);
    return this;
  }
  public virtual TTJ x (char[] chars, int offset, int count) {
    By.G<StringBuilder>(l, chars, offset, count, 257, 267);
    return this;
  }
  public char N (int index)=> WD.y<StringBuilder>(l, index, '˴', 761);
  public void L (int index, char value) {
    kp.t<StringBuilder>(l, index, value, 697, 739);
  }
  /// <summary>
  /// Bytes come from the current text through TTs.Xk, so they use the same encoding as TTs.q().
  /// </summary>
  public virtual byte[] v ()=> TTs.Xk(yO.l<object>(this, 199, 238) as string) as byte[];
  public override string ToString ()=> yO.l<object>(l, 227, 202) as string;
  /// <summary>
  /// Works on a char array taken from the text and returns a new TTJ built from it; this builder's
  /// contents are left as they were.
  /// </summary>
  public TTJ L () {
    char[] chars = ll.x<string>(yO.l<object>(l, 959, 918) as string, 3, 8) as char[];
    fC.v<Array>(chars, 298, 'Ŀ');
    return new TTJ(new string(chars));
  }
  public string G (int start, int length)=> ye.T<StringBuilder>(l, start, length, 725, 690) as string;
  public int r (string value)=> Tqs.D<string, string>(yO.l<object>(l, 282, 307) as string, value, 19, 'N');
  public int P (string value)=> Tqp.K<string, string>(yO.l<object>(l, 901, 940) as string, value, 674, 714);
  public int t (string value, int start)=> pq.l<string, string>(yO.l<object>(l, 288, 265) as string, value, start, 759, 'ː');
  /// <summary>
  /// Changes the builder only when 0 &lt;= start &lt; end &lt;= Bs.V's result; any other range,
  /// including an empty one, returns this unchanged.
  /// </summary>
  public TTJ N (int start, int end, string text) {
    if (start >= 0 && start < end && end <= Bs.V<StringBuilder>(l, 'Ⱦ', 536)) {
      yh.x<StringBuilder>(l, start, end - start, 'Α', 943);
      hW.y<string, StringBuilder>(l, start, text, 'ʍ', '˟');
    }
    return this;
  }
  /// <summary>
  /// Runs a switch over state, starting at 4, and returns result only from state 6. State 4 goes to
  /// 5 when ((seed ^ salt) - 24) ^ counter is zero, otherwise to 9; since counter starts at 0, seed
  /// 24 with salt 0 reaches 5. States 5, 7 and 8 set result to left == right; 9 sets it true. Where
  /// states 1, 2, 3, 9 and the default lead next comes from entries of the four arrays read below.
  /// </summary>
  internal static bool X (IntPtr left, nint right, int seed, short salt) {
    bool result = false;
    int counter = 0, state = 4;
    byte[] bytes = al.l;
    char[] chars = ha.Ub;
    int[] numbers = MelmeTro.FeedOps.AsyncState.v;
    char[] letters = Ia.UH;
    for (;;) {
      switch (state) {
        case 0:
          counter = 0;
          state = 4;
          break;
        case 1:
          counter++;
          state = numbers[407] - 4275;
          break;
        case 2:
          state = letters[116] - 1593;
          break;
        case 3:
          state = numbers[407] - 4275;
          break;
        case 4:
          state = ((seed ^ salt) - 24 ^ counter) == 0 ? 5 : 9;
          break;
        case 5:
        case 7:
        case 8:
          result = left == right;
          state = 1;
          break;
        case 6:
          return result;
        case 9:
          result = true;
          state = chars[100] - 20828;
          break;
        default:
          state = bytes[186] - 146;
          break;
      }
    }
  }
}
}
