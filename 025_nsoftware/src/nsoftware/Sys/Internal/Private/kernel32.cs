/*
 * StructBase manages one block of unmanaged memory that it takes from StaticStructBase.MALLOC or
 * adopts from a caller, and releases through StaticStructBase.FREE. Subclasses describe their
 * layout by overriding Size and posStructSize, and the constructors write dwSize at that position
 * before the block is used. Typed reads and writes take byte offsets into the block and pass
 * through static helpers that take a base pointer. Strings are read as single-byte or wide text
 * depending on the ansi flag. RasBase turns on 4-byte size rounding, picks ANSI only on
 * Win32Windows, and scales its RAS length limits by CHAR_WIDTH.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace nsoftware.Sys.Internal.Private {

  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
public class StructBase : IDisposable {
  /// <summary>
  /// Lets an instance be passed wherever an IntPtr is expected; a null instance converts to
  /// IntPtr.Zero.
  /// </summary>
  public static implicit operator IntPtr(StructBase obj) {
    return obj != null ? obj.p : IntPtr.Zero;
  }
  
  internal IntPtr p = IntPtr.Zero;

  /// <summary>
  /// When true, dwSize rounds Size up to the next multiple of 4.
  /// </summary>
  private bool wordBounded = false;
  /// <summary>
  /// Chooses between single-byte and CHAR_WIDTH-wide characters for the string helpers that do not
  /// take an explicit flag.
  /// </summary>
  private bool ansi = true;

  /// <summary>Virtual position of Struct size field; In certain cases struct size field must be set before struct is used OS calls.</summary>
  protected virtual int posStructSize { get { return -1; } }
  
  /// <summary>Size of struct.</summary>
  protected virtual int Size { get { return 0; } }
  
  internal StructBase() : this(false, true) { }

  /// <summary>
  /// The block is allocated before the size field is written, because WriteInt32 writes through p.
  /// Size and posStructSize are virtual calls made from the base constructor, so their overrides
  /// run before the derived constructor body and must not rely on values set there.
  /// </summary>
  internal StructBase(bool wordBounded, bool ansi) {
    this.wordBounded = wordBounded;
    this.ansi = ansi;
    ReAlloc();
    if (posStructSize > -1) {
      WriteInt32(posStructSize, dwSize); 
    }
  }

  internal StructBase(IntPtr ptr) : this(false, true, ptr) { }

  /// <summary>
  /// No memory is allocated here; dwSize is written into the caller's block, and Dispose later
  /// passes this adopted pointer to FREE as well.
  /// </summary>
  internal StructBase(bool wordBounded, bool ansi, IntPtr ptr) {
    this.wordBounded = wordBounded;
    this.ansi = ansi;
    this.p = ptr;
    if (posStructSize > -1) WriteInt32(ptr, posStructSize, dwSize);
  }

  /// <summary>
  /// Releases the block during finalization when Dispose was not called.
  /// </summary>
  ~StructBase() { Dispose(); }
  
  public virtual void Dispose() { StaticStructBase.FREE(ref p); }

  /// <summary>
  /// Rounding example: a Size of 13 gives 13/4*4 = 12 plus 4 for the remainder, so 16; a Size of 12
  /// stays 12.
  /// </summary>
  public virtual int dwSize {
    get { 
      if (!wordBounded) return Size;
      int dw = Size;
      return dw / (int)4 * (int)4 + (dw % (int)4 == 0 ? (int)0 : (int)4);
    } 
  }

  internal void ReAlloc() { ReAlloc(dwSize); }
  /// <summary>
  /// The old block is freed before the new one is allocated, so its previous contents are not
  /// carried over.
  /// </summary>
  internal void ReAlloc(int size) {
    StaticStructBase.FREE(ref p);
    p = StaticStructBase.MALLOC(size);
  }

  /// <summary>
  /// Length is first clamped to the end of the struct. For example, with Size 20, offset 10 and
  /// length 16 it becomes 10; "hello" then writes 5 bytes plus a zero byte in ANSI. In wide mode,
  /// with CHAR_WIDTH 2, at most 10/2 = 5 characters are written.
  /// </summary>
  protected void WriteCString(int offset, string value, int length) {
    if (offset + length > Size) length = Size - offset;
    if (length == 0) return;
    length = Math.Min(value.Length, ansi ? length : length / CHAR_WIDTH);
    IntPtr head = new IntPtr(p.ToInt64() + offset);
    if (ansi) {
      // The char-to-byte cast keeps only the low 8 bits of each character.
      for (int i = 0; i < length; i++) WriteByte(head, i, (byte)value[i]);
      WriteByte(head, length, (byte)0);
    }
    else {
      Marshal.Copy(value.ToCharArray(), 0, head, length);
      length *= StructBase.CHAR_WIDTH;
      switch (CHAR_WIDTH) {
      case 1: Marshal.WriteByte(head, length, 0); break;
      case 2: Marshal.WriteInt16(head, length, 0); break;
      }
    }
  }
  
  protected string ReadCString(IntPtr head) { return ReadCString(head, StructBase.MAX_STRING_LENGTH); }

  /// <summary>
  /// Uses the ansi field, which ReadPCHARString and ReadPWCHARString switch temporarily.
  /// </summary>
  protected string ReadCString(IntPtr head, int length) {
    if (ansi) { return ReadCHARString(head, length); }
    return ReadWCHARString(head, length);
  }

  protected string ReadCString(int offset, int length) { return ReadCString(offset, length, ansi); }

  /// <summary>
  /// Length is a byte count clamped to the struct's end; a zero remaining length returns an empty
  /// string without touching memory.
  /// </summary>
  protected string ReadCString(int offset, int length, bool ansi) {
    if(offset + length > Size) length = Size - offset;
    if (length == 0) return "";
    IntPtr head = new IntPtr(p.ToInt64() + offset);
    if (ansi) { return ReadCHARString(head, length); }
    return ReadWCHARString(head, length);
  }

  protected string ReadCHARString(IntPtr head, int length) {
    // The string stops at the first zero byte; if none is found within length, all length bytes
    // are decoded with StaticStructBase.cp_latin1.
    for (int i = 0; i < length; i++) if (Marshal.ReadByte(head, i) == 0) { length = i; break; }
    byte[] rslt = new byte[length];
    Marshal.Copy(head, rslt, 0, length); 
    return StaticStructBase.cp_latin1.GetString(rslt, 0, rslt.Length);
  }
  
  protected string ReadWCHARString(IntPtr head, int length) {
    // Setting length to i ends the loop at the first zero unit. For example, the bytes 41 00 42 00
    // 00 00 give length 4, which is 2 characters.
    for (int i = 0; i < length; i += StructBase.CHAR_WIDTH) {
      switch (CHAR_WIDTH) {
      case 1: if (Marshal.ReadByte(head, i) == 0) length = i; break;
      case 2: if (Marshal.ReadInt16(head, i) == 0) length = i; break;
      }
    }  //determine length by null termination
    char[] crslt = new char[length / CHAR_WIDTH]; //construct character buffer large enough to hold unicode string.
    Marshal.Copy(head, crslt, 0, crslt.Length);
    return new String(crslt); //use constructor for unicode char array
  }

  /// <summary>
  /// The pointer stored at offset is followed, and the text at its target is read as single-byte
  /// characters up to MAX_STRING_LENGTH bytes; the previous ansi value is restored afterwards.
  /// </summary>
  protected string ReadPCHARString(int offset) {
    bool ansi_ = ansi;
    ansi = true;
    string value = ReadCString(ReadIntPtr(offset));
    ansi = ansi_;
    return value;
  }
  
  protected string ReadPWCHARString(int offset) {
    bool ansi_ = ansi;
    ansi = false;
    string value = ReadCString(ReadIntPtr(offset));
    ansi = ansi_;
    return value;
  }

  /// <summary>
  /// Copies exactly length bytes, with no bounds check against any struct size.
  /// </summary>
  protected static byte[] ReadBString(IntPtr head, int length) {
    byte[] bytes = new byte[length];
    Marshal.Copy(head, bytes, 0, length); 
    return bytes;
  }
  
  protected static void WriteBString(IntPtr head, byte[] value) { WriteBString(head, value, 0, value.Length); }
  
  protected static void WriteBString(IntPtr head, byte[] value, int offset, int length) {
    Marshal.Copy(value, offset, head, length);
  }

  /// <summary>
  /// The copy is clamped both to the struct's end and to the length of value.
  /// </summary>
  protected void WriteBString(int offset, byte[] value, int length) {
    if (offset + length > Size) length = Size - offset;
    if (length == 0) return;
    length = Math.Min(value.Length, length);
    IntPtr head = new IntPtr(p.ToInt64() + offset);
    Marshal.Copy(value, 0, head, length);
  }

  protected byte[] ReadBString(int offset, int length) {
    if (offset + length > Size) length = Size - offset;
    if (length == 0) return new byte[0];
    IntPtr head = new IntPtr(p.ToInt64() + offset);
    byte[] bytes = new byte[length];
    Marshal.Copy(head, bytes, 0, length); 
    return bytes;
  }

  /// <summary>
  /// Returns a pointer into this instance's own block rather than a copy, so it is only valid until
  /// Dispose frees p.
  /// </summary>
  protected IntPtr ReadStruct(int offset, int size) {
    if (offset + size > Size) {
      throw new Exception("Cannot read structure: offset plus length is out of bounds.");
    }
    return new IntPtr(p.ToInt64() + offset);
  }

  /// <summary>
  /// Pointers are stored in PTR_SIZE bytes: 4 in a 32-bit process and 8 in a 64-bit one.
  /// </summary>
  protected void WriteIntPtr(int offset, IntPtr ptr) { this.WriteLong(offset, ptr.ToInt64(), PTR_SIZE); }

  protected IntPtr ReadIntPtr(int offset) { return new IntPtr(this.ReadLong(offset, PTR_SIZE)); }

  protected void WriteByte(int offset, byte value) { StructBase.WriteByte(p, offset, value); }

  protected byte ReadByte(int offset) { return StructBase.ReadByte(p, offset); }

  protected void WriteInt16(int offset, short value) { StructBase.WriteInt16(p, offset, value); }

  protected short ReadInt16(int offset) { return StructBase.ReadInt16(p, offset); }

  protected void WriteInt32(int offset, int value) { StructBase.WriteInt32(p, offset, value); }

  protected int ReadInt32(int offset) { return StructBase.ReadInt32(p, offset); }

  protected void WriteInt64(int offset, Int64 value) { this.WriteLong(offset, value, sizeof(Int64)); }

  protected Int64 ReadInt64(int offset) { return this.ReadLong(offset, sizeof(Int64)); }

  protected void WriteLong(int offset, long value, int length) { StructBase.WriteLong(p, offset, value, length); }

  protected long ReadLong(int offset, int length) { return StructBase.ReadLong(p, offset, length); }

  protected static void WriteIntPtr(IntPtr p, int offset, IntPtr ptr) { WriteLong(p, offset, ptr.ToInt64(), PTR_SIZE); }

  protected static IntPtr ReadIntPtr(IntPtr p, int offset) { return new IntPtr(ReadLong(p, offset, PTR_SIZE)); }

  protected static void WriteByte(IntPtr p, int offset, byte value) { Marshal.WriteByte(p, offset, value); }

  protected static byte ReadByte(IntPtr p, int offset) { return Marshal.ReadByte(p, offset); }

  protected static void WriteInt16(IntPtr p, int offset, short value) { Marshal.WriteInt16(p, offset, value); }

  protected static short ReadInt16(IntPtr p, int offset) { return Marshal.ReadInt16(p, offset); }

  protected static void WriteInt32(IntPtr p, int offset, int value) { Marshal.WriteInt32(p, offset, value); }

  protected static int ReadInt32(IntPtr p, int offset) { return Marshal.ReadInt32(p, offset); }

  // Since its generally very complex to serialize a 64 bit value using unmanaged functions, we will simply
  // use sequential writes.
  //
  protected static void WriteLong(IntPtr p, int offset, long value, int length) { 
    // Writes least-significant byte first. For example, 0x0102 with length 2 stores 02 then 01.
    for (int i = 0; i < length; i++, value >>= 8) {  
      WriteByte(p, offset + i, (byte)value); 
    }
  }

  /// <summary>
  /// This is the inverse of WriteLong: bytes are gathered from the highest offset down. Reads
  /// shorter than 8 bytes are not sign-extended, so four FF bytes give 4294967295.
  /// </summary>
  protected static long ReadLong(IntPtr p, int offset, int length) {
    long rslt = 0;
    for (int i = length - 1; i >= 0; i--) 
      rslt = (rslt << 8) | ReadByte(p, offset + i);
    return rslt;
  }
  
  protected static PlatformID osPlatform = Environment.OSVersion.Platform;
  protected static Version osVersion = Environment.OSVersion.Version;
  /// <summary>
  /// Strings are one byte per character on Win32Windows; on every other platform the width is
  /// Marshal.SystemDefaultCharSize.
  /// </summary>
  protected static int CHAR_WIDTH = osPlatform == PlatformID.Win32Windows ? 1 : Marshal.SystemDefaultCharSize;
  protected static int PTR_SIZE = IntPtr.Size;
  /// <summary>
  /// Byte limit used by ReadCString(IntPtr) when a string is reached through a pointer.
  /// </summary>
  internal const int  MAX_STRING_LENGTH = 256;
}

  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
public class RasBase : StructBase {
  /// <summary>
  /// These limits are byte counts, each a character count multiplied by CHAR_WIDTH; with a width of
  /// 2, for example, RAS_MaxDeviceType is 32 bytes.
  /// </summary>
  protected static int RAS_MaxDeviceType   = 16 * CHAR_WIDTH;
  protected static int RAS_MaxPhoneNumber  = 128 * CHAR_WIDTH;
  protected static int RAS_MaxIpAddress    = 15 * CHAR_WIDTH;
  protected static int RAS_MaxIpxAddress   = 21 * CHAR_WIDTH;
  protected static int RAS_MaxEntryName    = 256 * CHAR_WIDTH;
  protected static int RAS_MaxDeviceName   = 128 * CHAR_WIDTH;
  protected static int RAS_MaxCallbackNumber = 128 * CHAR_WIDTH;
  protected static int RAS_MaxAreaCode = 10 * CHAR_WIDTH;
  protected static int RAS_MaxPadType = 32 * CHAR_WIDTH;
  protected static int RAS_MaxPath = 260 * CHAR_WIDTH;
  protected static int RAS_MaxX25Address = 200 * CHAR_WIDTH;
  protected static int RAS_MaxFacilities = 200 * CHAR_WIDTH;
  protected static int RAS_MaxUserData = 200 * CHAR_WIDTH;
  protected static int RAS_MaxReplyMessage = 1024 * CHAR_WIDTH;
  protected static int RAS_MaxDnsSuffix = 256 * CHAR_WIDTH;

  protected static int UNLEN = 256 * CHAR_WIDTH;
  protected static int PWLEN = 256 * CHAR_WIDTH;
  protected static int DNLEN = 15 * CHAR_WIDTH;
  /// <summary>
  /// Room for one terminating character.
  /// </summary>
  protected static int TERM = CHAR_WIDTH;

  /// <summary>
  /// Sizes are rounded to 4 bytes, and ANSI strings are used only on Win32Windows, matching the
  /// 1-byte CHAR_WIDTH there.
  /// </summary>
  internal RasBase() : base(true, osPlatform == PlatformID.Win32Windows ) { }
}
}
