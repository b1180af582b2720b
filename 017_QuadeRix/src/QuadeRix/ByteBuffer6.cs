/*
 * ByteBuffer6 is a growable byte message: a backing array held in a TransformPipe.PipeBuffer, plus
 * a separate logical length that marks how many leading bytes are content. Bytes past that length
 * are left over from earlier writes. Every append goes through EnsureCapacity, which grows the
 * array by a quarter beyond the need. Assign either overwrites in place or swaps in a new array.
 * The static search routines FindForward and LastIndexOfRange do all pattern matching; the
 * instance wrappers bound them by the logical length. The PipeBuffer Label names the encoding used
 * by SetString, AppendText, DecodeRange and DecodeText.
 */
namespace QuadeRix {
internal sealed class ByteBuffer6 {
  /// <summary>
  /// Logical content size; always at most storage.Data.Length.
  /// </summary>
  private int length;
  /// <summary>
  /// When set, EnsureCapacity still grows the array but then calls ErrorReporter.Report.
  /// </summary>
  private bool fixedSize;
  /// <summary>
  /// Data is the backing array. Length is a size hint, where -1 means none, and Reset uses it.
  /// Label is the encoding name.
  /// </summary>
  private TransformPipe.PipeBuffer storage;

public void SetFixedSize (bool a) { fixedSize = a; }

  /// <summary>
  /// Starts with a 256-byte array and no size hint, so Reset always keeps whatever array is
  /// current.
  /// </summary>
  internal ByteBuffer6 () {
      storage = new TransformPipe.PipeBuffer ();
      storage.Label = (string) EncodingHelper2.GetEncodingName<System.Text.Encoding> (DataCodec.DefaultEncoding (), 119, 12);
      fixedSize = false;
      object c = new byte [256];
      storage.Data = c as byte []; // alloc buffer
      int d = -1;
      storage.Length = d;
  }
  /// <summary>
  /// Encodes with DataCodec.EncodeDefault, not with the Label, because the Label is only set by the
  /// chained constructor.
  /// </summary>
  internal ByteBuffer6 (string a) : this (DataCodec.EncodeDefault (a)) {}
  // with no buffer size hint 
  internal ByteBuffer6 (byte [] a) : this (a, 0, a.Length) {}
  // Create new message with given buffer (the buffer)
  internal ByteBuffer6 (byte [] a, int c, int d) {
      storage = new TransformPipe.PipeBuffer ();
      storage.Label = (object) EncodingHelper2.GetEncodingName<System.Text.Encoding> (DataCodec.DefaultEncoding (), 249, 130) as string; // character encoding
      fixedSize = false;
      int i = -1;
      storage.Length = i;
      this.Assign (a, c, d);
  }
  // Create new message with the given size
  internal ByteBuffer6 (int a) {
      storage = new TransformPipe.PipeBuffer ();
      storage.Label = (string) EncodingHelper2.GetEncodingName<System.Text.Encoding> (DataCodec.DefaultEncoding (), 899, 1016); // character encoding
      fixedSize = false;
      System.Array d = new byte [a];
      storage.Data = d as byte []; // alloc buffer
      int f = a;
      storage.Length = f;
  }
  // Set target encoding
  internal ByteBuffer6 SetEncoding (string a) {
      ByteBuffer6 f = this;
      f.storage.Label = a;
      object c;
      {
        c = this;
        return c as ByteBuffer6;
      }
  }
  // Return to initial state (zero length)
  internal void Reset () {
      length = 0;
      // The array is reallocated only when a hint exists and the array no longer has the hint's
      // size. For example, hint 64 with an array grown to 80 gives a fresh 64-byte array.
      bool a = storage.Length == -1 || storage.Data.Length == storage.Length;
      if (!a) {
          ByteBuffer6 f = this;
          object c = new byte [storage.Length];
          f.storage.Data = c as byte []; // re-alloc buffer
      }
  }
  /// <summary>
  /// Replaces content with d bytes of a starting at c. The copy is in place only when the current
  /// array is strictly longer than d. Equal or shorter sizes, or a null array, take the SliceBytes
  /// result as the new array.
  /// </summary>
  internal ByteBuffer6 Assign (byte [] a, int c, int d) {
      object f;
      bool i = storage.Data == null || !(storage.Data.Length > d);
      if (!i) {
          ArrayUtil.Copy (a, c, storage.Data, 0, d);
      } else {
          ByteBuffer6 u = this;
          System.Array p = DataCodec.SliceBytes (a, c, d);
          u.storage.Data = p as byte []; // replace buffer
      }
      length = d;
      {
        f = this;
        return f as ByteBuffer6;
      }
  }
  internal ByteBuffer6 AssignLength (byte [] a, int c) {
      object d = this.Assign (a, 0, c);
      return d as ByteBuffer6;
  }
  internal ByteBuffer6 AssignAll (byte [] a) {
      object c = AssignLength (a, a.Length);
      return c as ByteBuffer6;
  }
  internal ByteBuffer6 SetString (string a) {
      object c = this.AssignAll (DataCodec.EncodeWithName (a, storage.Label));
      return c as ByteBuffer6;
  }
  internal ByteBuffer6 SetBytes (byte [] a) {
      // An empty buffer is overwritten through Assign, which may replace the array; otherwise the
      // bytes are appended.
      object c = length == 0 ? this.AssignAll (a) : this.Append (a);
      return c as ByteBuffer6;
  }
  internal ByteBuffer6 WriteRange (byte [] a, int c, int d) {
      // Here d is a count, but AppendRange takes an end index, hence c + d.
      object f = length == 0 ? this.Assign (a, c, d) : this.AppendRange (a, c, c + d);
      return f as ByteBuffer6;
  }
  internal ByteBuffer6 CopyFrom (ByteBuffer6 a) {
      // Appends a snapshot from ToArray, so passing this buffer itself doubles its content safely.
      this.Append (a.ToArray ());
      object c = this;
      return c as ByteBuffer6;
  }
  // Add string
  internal ByteBuffer6 AppendText (string a) {
      object c = this.Append (DataCodec.EncodeWithName (a, storage.Label));
      return c as ByteBuffer6;
  }
  // Add byte array
  internal ByteBuffer6 Append (byte [] a) {
      object c = this.AppendRange (a, 0, a.Length);
      return c as ByteBuffer6;
  }
  /// <summary>
  /// Appends a[c..d), with d exclusive. A null array is ignored and returns the buffer unchanged.
  /// </summary>
  internal ByteBuffer6 AppendRange (byte [] a, int c, int d) {
      int f;
      object i;
      bool p = a != null;
      if (p) {
          f = d - c;
          this.EnsureCapacity (f);
          ArrayUtil.Copy (a, c, storage.Data, length, f);
          length += f;
      }
      i = this;
      return i as ByteBuffer6;
  }
  // Add a 32-bit integer
  internal ByteBuffer6 AppendInt (int a) {
      object c = this.Append (DataCodec.EncodeIntMinimal (a));
      return c as ByteBuffer6;
  }
  internal ByteBuffer6 AppendPair (int a, int c) {
      object d = this.Append (DataCodec.EncodeIntBigEndian (a, c));
      return d as ByteBuffer6;
  }
  // Add a 64-bit integer
  internal ByteBuffer6 AppendLong (long a) {
      object c = this.Append (DataCodec.ToBytesWithLength (a, 8));
      return c as ByteBuffer6;
  }
  // Add a byte 
  internal ByteBuffer6 AppendByte (byte a) {
      // Growth happens first, so the write at the old length always lands inside the array.
      this.EnsureCapacity (1);
      byte [] f = storage.Data;
      int d;
      length = (d = length) + 1;
      f [d] = a;
      object c = this;
      return c as ByteBuffer6;
  }
  // Remove bytes in [a,c)
  internal ByteBuffer6 RemoveRange (int a, int c) {
      object d;
      bool f = 0 > a || a >= c || c > length;
      if (!f) {
          ArrayUtil.Copy (storage.Data, c, storage.Data, a, length - c);
          length -= (c - a);
      }
      d = this;
      return d as ByteBuffer6;
  }
  // Remove bytes from a to the end
  internal ByteBuffer6 TruncateAt (int a) {
      // A >= length makes the range invalid, so nothing is removed.
      object c = RemoveRange (a, length);
      return c as ByteBuffer6;
  }
  /// <summary>
  /// Replaces every occurrence of a with c, searching from d. A d outside [0,length) does nothing.
  /// Each match resumes after the inserted bytes, so replacement text is never rescanned. An empty
  /// pattern finds nothing and ends the loop.
  /// </summary>
  internal ByteBuffer6 ReplaceAll (byte [] a, byte [] c, int d) {
      int f;
      int i;
      int p;
      int s;
      object u;
      bool aa = 0 > d || !(d < length);
      if (!aa) {
          while (true) {
              f = IndexOfFrom (a, d);
              aa = !(f == -1);
              if (!aa) { break; }
              // Example with content "aXb", replacing "X" by "YY": f=1, i=2, p=3, s=1. The tail
              // "b" moves from 2 to 3, "YY" goes to 1, the next search starts at 3, and length
              // becomes 4.
              i = f + a.Length;
              p = f + c.Length;
              s = p - i;
              // A negative s (shorter replacement) never needs growth, so nothing is reallocated.
              this.EnsureCapacity (s);
              // see if need to move behind buffer data
              // now, replace bytes and fix message length properly
              ArrayUtil.Copy (storage.Data, i, storage.Data, p, length - i);
              ArrayUtil.Copy (c, 0, storage.Data, f, c.Length);
              d = f + c.Length;
              length += s;
          }
      }
      u = this;
      return u as ByteBuffer6;
  }
  internal ByteBuffer6 Replace (byte [] a, byte [] c) {
      object d = this.ReplaceAll (a, c, 0);
      return d as ByteBuffer6;
  }
  private void EnsureCapacity (int a) {
      int c = length + a;
      System.Array d;
      bool f = storage.Data.Length >= c;
      if (!f) {
          // Grows to 125% of the required size. Example: length 250 needing 10 more gives c=260
          // and a 325-byte array. Only the first length bytes are carried over.
          d = new byte [c + c / 4];
          ArrayUtil.Copy (storage.Data, 0, (byte [])(object)d, 0, length);
          f = !fixedSize;
          ByteBuffer6 p = this;
          System.Array i = (byte [])(object)d;
          p.storage.Data = (byte [])(object)i; // replace with bigger buffer
          if (!f) ErrorReporter.Report (261, 'Ŏ');
      }
  }
  internal static bool StartsWith (byte [] a, byte [] c) {
      int d;
      bool f;
      // An empty pattern c matches at once, so StartsWith returns true; a pattern longer than a
      // gives false.
      bool i = a.Length >= c.Length;
      if (!i) {
          f = false;
      } else {
          f = true;
          d = 0;
          while (d < c.Length) {
              i = a [d] == c [d];
              if (!i) {
                  f = false;
                  break;
              }
              d++;
          }
      }
      return f;
  }
  internal static bool EndsWith (byte [] a, byte [] c) {
      int d;
      bool f;
      bool i = a.Length >= c.Length;
      if (!i) {
          f = false;
      } else {
          f = true;
          // D counts from 1 so that a.Length - d indexes backwards from the last byte.
          d = 1;
          while (d <= c.Length) {
              i = a [a.Length - d] == c [c.Length - d];
              if (!i) {
                  f = false;
                  break;
              }
              d++;
          }
      }
      return f;
  }
  internal static int IndexOf (byte [] a, byte [] c, int d) {
      int f = FindForward (a, c, d, a.Length);
      return f;
  }
  // Search for byte pattern inside byte array `a' starting from position `start'
  internal static int FindForward (byte [] a, byte [] c, int d, int f) {
      int i = f - c.Length + 1;
      byte p;
      int s;
      int u;
      int aa;
      bool ac = c.Length != 0 && i >= 0;
      if (!ac) {
          aa = -1;
      } else {
          aa = -1;
          p = c [0];
          s = d;
          while (s < i) {
              ac = a [s] == p;
              if (ac) {
                  u = 1;
                  while (u < c.Length && a [s + u] == c [u]) {
                      u++;
                  }
                  ac = u == c.Length;
                  if (ac) {
                      aa = s;
                      break;
                  }
              }
              s++;
          }
      }
      return aa;
  }
  internal static int IndexOfFirst (byte [] a, byte [] c) {
      int d = FindForward (a, c, 0, a.Length);
      return d;
  }
  // Search for byte pattern inside the message starting from position `start'
  internal int IndexOfFrom (byte [] a, int c) {
      // Bounded by length so stale bytes past the content are never matched.
      int d = FindForward (storage.Data, a, c, length);
      return d;
  }
  internal int IndexOfInRange (byte [] a, int c, int d) {
      int f = FindForward (storage.Data, a, c, d);
      return f;
  }
  internal int IndexOfAll (byte [] a) {
      int c = FindForward (storage.Data, a, 0, length);
      return c;
  }
  // Search for bytes starting from the end of the packet
  internal static int LastIndexOfRange (byte [] a, byte [] c, int d, int f) {
      d -= c.Length - 1;
      byte i;
      int p;
      int s;
      int u;
      bool aa = d >= 0;
      if (!aa) {
          u = -1;
      } else {
          u = -1;
          i = c [0];
          p = d;
          while (p > f) {
              aa = a [p] == i;
              if (aa) {
                  s = 1;
                  while (s < c.Length && a [p + s] == c [s]) {
                      s++;
                  }
                  aa = s == c.Length;
                  if (aa) {
                      u = p;
                      break;
                  }
              }
              p--;
          }
      }
      return u;
  }
  internal static int LastIndexOf (byte [] a, byte [] c) {
      int d = LastIndexOfRange (a, c, a.Length - 1, -1);
      return d;
  }
  // Search backward for byte pattern
  internal int LastIndexOfFrom (byte [] a, int c) {
      // C is passed straight through as the last byte index, unlike IndexOfFrom, which takes a
      // start.
      int d = LastIndexOfRange (storage.Data, a, c, -1);
      return d;
  }
  internal int LastIndexOfAll (byte [] a) {
      int c = LastIndexOfRange (storage.Data, a, length - 1, -1);
      return c;
  }
  internal byte GetByte (int a) {
      byte c = storage.Data [a];
      return c;
  }
  internal byte [] ToArray () {
      object a = new byte [length];
      ArrayUtil.Copy (storage.Data, 0, (byte [])(object)a, 0, length);
      System.Array c = a as byte [];
      return (object) c as byte [];
  }
  // Get subarray of message.
  internal byte [] CopyRange (int a, int c) {
      System.Array d = new byte [c - a];
      ArrayUtil.Copy (storage.Data, a, (byte [])(object)d as byte [], 0, c - a);
      object f = (byte [])(object)d as byte [];
      return (byte []) f;
  }
  internal byte [] CopyFromOffset (int a) {
      object c = CopyRange (a, length);
      return (byte []) c;
  }
  internal int GetLength () {
      int a = length;
      return a;
    }
  /// <summary>
  /// Returns the backing array itself, not a copy. It may be longer than GetLength, so callers must
  /// bound reads by the length.
  /// </summary>
  internal byte [] GetBuffer () {
      System.Array a = storage.Data;
      return (byte []) (object) a;
    }
  internal static bool ContentEquals (byte [] a, byte [] c) {
      int d;
      bool f;
      // Null on either side or differing lengths give false; two empty arrays are equal.
      bool i = a != null && c != null && a.Length == c.Length;
      if (!i) {
          f = false;
      } else {
          f = true;
          d = 0;
          while (d < a.Length) {
              i = a [d] == c [d];
              if (!i) {
                  f = false;
                  break;
              }
              d++;
          }
      }
      return f;
  }
  /// <summary>
  /// Negative offsets are clamped to 0, and the bytes remaining after each offset must be equal in
  /// number before i bytes are compared. Example: a.Length 10 with c=2 and d.Length 8 with f=0 both
  /// leave 8, so comparison proceeds.
  /// </summary>
  internal static bool RangeEquals (byte [] a, int c, byte [] d, int f, int i) {
      int p;
      bool s;
      bool u = a != null && d != null;
      if (!u) {
          s = false;
      } else {
          u = c >= 0;
          if (!u)
              c = 0;
          u = f >= 0;
          if (!u)
              f = 0;
          u = a.Length - c == d.Length - f;
          if (!u) {
              s = false;
          } else {
              s = true;
              p = 0;
              while (p < i) {
                  u = a [c + p] == d [f + p];
                  if (!u) {
                      s = false;
                      break;
                  }
                  p++;
              }
          }
      }
      return s;
  }
  /// <summary>
  /// Returns the index of the first entry of c whose content equals a, or -1.
  /// </summary>
  internal static int IndexOfMatch (byte [] a, byte [][] c) {
      int d;
      int f;
      bool i;
      f = -1;
      d = 0;
      while (d < c.Length) {
          i = !ContentEquals (a, c [d]);
          if (!i) {
              f = d;
              break;
          }
          d++;
      }
      return f;
  }
  public string GetString () {
      // Uses the default decoding rather than the Label encoding, unlike DecodeText.
      object a = DataCodec.DecodeDefaultRange (storage.Data, 0, length);
      return a as string;
  }
  public string DecodeRange (int a, int c) {
      // Decodes the half-open range [a,c) with the Label encoding.
      object d = DataCodec.DecodeWithEncoding (storage.Data, a, c - a, storage.Label);
      return (string) d;
  }
  public string DecodeText () {
      object a = DataCodec.DecodeWithEncoding (storage.Data, 0, length, storage.Label);
      return (string) a;
  }
  /// <summary>
  /// A plain holder of fields with no behaviour of its own.
  /// </summary>
  internal sealed class BufferOptions {
      internal byte [] Data;
      internal string EncodingName;
      internal int MaxLength;
      internal string Label;
      internal string Title;
      internal string Tag;
      internal StreamWrapper FirstMarker;
      internal StreamWrapper SecondMarker;
      internal long StartOffset;
      internal long EndOffset;
      internal bool IsEnabled;
      internal ILengthWriter Flags;
      internal BufferOptions () {
      }
  }
}
}
