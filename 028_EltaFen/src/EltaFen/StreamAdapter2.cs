/*
 * Wraps a System.IO.Stream behind a small byte-oriented read/write API, with two file-backed
 * subclasses and a parser for key=value settings. StreamAdapter2 forwards each call to a helper
 * that takes the wrapped stream. FileWriteStream and FileReadStream override those calls to use an
 * ArchiveWriter or a FileReaderStream instead, and can expand a run of '?' in the file name into a
 * zero-padded part number. The writer opens the next part once a positive size limit is reached.
 * The reader opens the next part whenever the current one reports zero length, until a part cannot
 * be opened. Failures surface as ArchiveException with a numeric code.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Configuration;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#pragma warning disable 1591
#pragma warning disable 0612

namespace EltaFen {

/// <summary>
/// Summary description for Stream
/// </summary>
internal class StreamAdapter2{
 protected internal System.IO.Stream BaseStream;
 internal byte[] Buffer;
 internal int Position;
 /// <summary>
 /// FileReadStream uses this as its current part; it becomes null once a later numbered part fails
 /// to open.
 /// </summary>
 internal FileReaderStream Reader;
 /// <summary>
 /// FileReadStream substitutes this part number into a '?' pattern and increments it each time. It
 /// is stepped back by one when that part fails to open.
 /// </summary>
 internal int RenameCount;
 internal BitReader Source;
 internal int ReadCount;
 internal int Mark;
 internal int Limit;
 /// <summary>
 /// FileReadStream keeps its multi-part flag in Options.t. The flag is set when the name has a '?'
 /// run and cleared when a later part fails to open.
 /// </summary>
 internal im Options;
 internal int Offset;
 internal char[] Alphabet;
 internal char[] Symbols;
 internal char[] Table;
 internal char[] Digits;
 internal int[][] LengthTables;
 internal int[][] DistanceTables;
 internal StreamAdapter2 Parent;
 internal int Remaining;
 internal int Capacity;
 internal int Checksum;
 internal int Flags;
 internal SymmetricAlgorithm Cipher;
 internal string Key;

 internal StreamAdapter2(System.IO.Stream d) {
   BaseStream = d;
 }

 /// <summary>
 /// The parameterless, string and byte[] constructors all wrap a fresh MemoryStream. The subclasses
 /// below also get one through this constructor, although their overrides use their own reader or
 /// writer.
 /// </summary>
 internal StreamAdapter2(): this((System.IO.Stream)new MemoryStream()) {
 }

 internal StreamAdapter2(String d) : this((System.IO.Stream)new MemoryStream()) {
   Write(d);
 }

 internal StreamAdapter2(byte[] d) : this((System.IO.Stream)new MemoryStream()) {
   Write(d);
 }

 /// <summary>
 /// Implicitly casts a StreamAdapter2 to the stream it wraps.
 /// </summary>
 /// <param name="stream">The wrapper to cast.</param>
 /// <returns>The wrapped stream.</returns>
 public static implicit operator System.IO.Stream( StreamAdapter2 stream ) {
   // A null wrapper casts to null rather than throwing, matching the reverse operator below.
   return stream != null ? stream.BaseStream as System.IO.Stream : null;
 }

 /// <summary>
 /// Implicitly casts a Stream to a StreamAdapter2.
 /// </summary>
 /// <param name="d">The stream to cast.</param>
 /// <returns>The new StreamAdapter2 that wraps the stream.</returns>
 public static implicit operator StreamAdapter2( System.IO.Stream d ) {
   return d == null ? null : new StreamAdapter2(d) as StreamAdapter2;
 }

 public virtual  bool CanRead()
 {
   return KeyOidHelpers.GetStreamCapability<System.IO.Stream>(BaseStream, 'ɭ', 543);
 }

 public virtual  int Length()
 {
   // Subtraction binds tighter than &, so the difference of the two helper results is masked
   // before the cast. The result therefore always lies in 0..0x0FFFFFFF: a difference of 10 stays
   // 10, and a negative difference is reduced to its low 28 bits.
   return (int) (StreamInfo.GetStreamLength<System.IO.Stream>(BaseStream, 840, 'ͨ') - NamedPayload.GetStreamPosition<System.IO.Stream>(BaseStream, 92, 100) & 0x0FFFFFFF);
 }

 public virtual  long Seek(long d)
 {
   return LastProcessor.SeekStream<System.IO.Stream>(BaseStream, d, SeekOrigin.Current, 'Ĳ', 328);
 }

 public virtual  int ReadByte()
 {
   return EnvelopeContentWriter.ReadStreamByte<System.IO.Stream>(BaseStream, 537, 607);
 }

 public virtual  int Read(byte[] d)
 {
   return Read(d, 0, d.Length);
 }

 public virtual  int Read(byte[] d, int f, int i)
 {
   int l = PacketHandler.ReadChunk<System.IO.Stream>(BaseStream, d, f, i, 301, 'ŵ');
   // A zero-byte read is reported as -1, so callers see an end marker instead of an empty read.
   int m = l == 0 ? -1 : l;
   return m;
 }

 public virtual  void Write(String d)
 {
   Write(ByteConverter.EncodeUtf8(d));
 }

 public virtual void Write(int d)
 {
   // Only the low eight bits are written, so 0x141 is written as 0x41. The long and char overloads
   // truncate the same way.
   StreamBuffer.WriteByte<System.IO.Stream>(BaseStream, (byte)d, 372, 374);
 }

 public virtual  void Write(long d)
 {
   StreamBuffer.WriteByte<System.IO.Stream>(BaseStream, (byte)d, 262, 260);
 }

 public virtual  void Write(char d)
 {
   StreamBuffer.WriteByte<System.IO.Stream>(BaseStream, (byte) d, 513, 515);
 }

 public virtual  void WriteBytes(byte[] d, int f, int i)
 {
   CodeWriter.WriteToStream<System.IO.Stream>(BaseStream, d, f, i, 535, 597);
 }

  public virtual  void Write(byte[] d)
  {
    WriteBytes(d, 0, d.Length);
  }

  public virtual  byte[] ToByteArray( )
  {
    	// Returns null unless the wrapped stream is a MemoryStream, such as the one the
    	// parameterless, string and byte[] constructors create.
    	return BaseStream is MemoryStream ? global::MelmeTro.FeedOps.Search.ToByteArray<MemoryStream>((MemoryStream)BaseStream, '»', 222) : null;
  }

  public virtual  void Close( )
  {
	  if (BaseStream != null) {
        FeedRequest.CloseStream<System.IO.Stream>(BaseStream, 'Ɲ', 'ƶ');
      }
  }

  public virtual  void Flush( )
  {
     HuffmanNode.FlushStream<System.IO.Stream>(BaseStream, 508, 469);
  }
}

/// <summary>
/// Summary description for FileWriteStream.
/// </summary>
internal sealed class FileWriteStream : StreamAdapter2
{
 /// <summary>
 /// Output for the current part; OpenNext replaces it on each rollover.
 /// </summary>
 internal ArchiveWriter Writer;
 private bool overwrite;
 private int renameIndex;
 internal static char[] SharedChars;
 /// <summary>
 /// Label holds the file-name pattern, FirstValue the per-part byte limit (0 or less means no
 /// splitting), and SecondValue the bytes written to the current part.
 /// </summary>
 private RandomValues.ValueRecord state;

 public FileWriteStream(String d, long f, bool i)
 {
  state = new RandomValues.ValueRecord();
  Writer=null;
  overwrite=false;

  state.Label="";
  state.FirstValue=0L;
  state.SecondValue=0L;
  renameIndex=0;

  state.FirstValue=f;
  state.Label=d;
  overwrite=i;

   // Opens the first part immediately, so the constructor itself can throw ArchiveException 3 or
   // 8.
   OpenNext(d);
 }

 private void OpenNext(String d)
 {
   try{
     if (Writer != null)
       Writer.Close();
   }
   catch(IOException){
     throw new ArchiveException(304,"Error closing file \"" + d + "\".");
   }

   // The byte count restarts for every part, whether or not the name is numbered.
   state.SecondValue = 0L;
   // A name is numbered only when splitting is on and the '?' lookup returns a position above 0,
   // so a '?' at the very start is left as is. The run of '?' from that position sets the digit
   // width: with "out???.dat" and renameIndex 7, the part becomes "out007.dat". A number with more
   // digits than the run is not cut, so 1234 in "??" keeps all four digits.
   if (state.FirstValue > 0L && ItemFilter.IndexOfChar<string>(d, '?', 510, 500) > 0)
   {
     int i = ItemFilter.IndexOfChar<string>(d, '?', 933, 943);
     int j = 0;

     for (int k = i; k < d.Length; k++)
     {
       if (d[k] != '?') {
         break;
       }
       j++;
     }

     String m = "" + renameIndex;

     while(j > m.Length) {
       m = "0" + m;
     }
     d = d.Substring(0, i) + m + d.Substring(i + j);
     renameIndex++;
   }

   bool fileMissing = !(new EntryInfo(d).o());

   // Refuses to replace a name for which EntryInfo.o() returns true, unless overwrite was
   // requested.
   if (!((overwrite) || (fileMissing))) {
     throw new ArchiveException(8, "File \"" + d + "\" exists and Overwrite is set to false.");
   }

   try
   {
     Writer = new ArchiveWriter(d);
   }
   catch(IOException)
   {
     throw new ArchiveException(3,"Cannot create file \"" + d + "\".");
   }
 }

 public override void Write(String d)
 {
   Write(PrivateKeyAttributes.EncodeToBytes<string, System.Text.Encoding>(CertificateCodec.DefaultEncoding(), d, 189, '\u0098'));
 }

 public override void Write(long d)
 {
   Write((int)d);
 }

 public override void Write(char d)
 {
   Write((int)d);
 }

 public override void Write(byte[] d)
 {
   WriteBytes(d,0,d.Length);
 }

 public override void WriteBytes(byte[] d, int f, int i)
 {
   if (d == null)
   {
     throw new System.NullReferenceException();
   }
   if ((f < 0) || (f > d.Length) || (i < 0) ||
       ((f + i) > d.Length) || ((f + i) < 0))
   {
     throw new Exception();
   }
   if (i == 0)
   {
     return;
   }
   for (;;)
   {
     int j = i;

     // With a limit set, the chunk length comes from Wh.t, given the bytes left to write and the
     // room left in the current part.
     if (state.FirstValue > 0)
       j = (int)Wh.t(i, state.FirstValue - state.SecondValue, 1020, 'ν');

     Writer.WriteBytes(d, f, j);
     f += j;
     i -= j;

     state.SecondValue += j;
     // Rollover happens right after a chunk fills the part. A write that ends exactly on the limit
     // therefore leaves a new, empty part open.
     if ((state.FirstValue > 0) && (state.SecondValue >= state.FirstValue))
     {
       OpenNext(state.Label);
     }

     if (i > 0) continue;
     break;
   }
 }

 public override void Flush()
 {
   Writer.Flush();
 }

 public override void Close()
 {
   Writer.Close( );
 }

 public override void Write(int d)
 {
   // Single-byte writes roll over lazily, unlike WriteBytes: the next part is opened only when a
   // byte arrives for a full part.
   if ((state.FirstValue > 0) && (state.SecondValue >= state.FirstValue))
   {
     OpenNext(state.Label);
   }

   try
   {
     Writer.Write(d);
   }
   catch(IOException)
   {
     throw new ArchiveException(3,"Cannot create file \"" + state.Label + "\".");
   }
   state.SecondValue += 1L;
 }


 /// <summary>
 /// Returns how many numbered names OpenNext has produced so far, which is also the next part
 /// number.
 /// </summary>
 public int GetRenameCount()
 {
   return renameIndex;
 }

}


/// <summary>
/// Summary description for FileReadStream.
/// </summary>
internal sealed class FileReadStream : StreamAdapter2 {


 private string fileName;

 public FileReadStream(String d)
 {
  // Options.t starts false; OpenNext sets it when the name contains a '?' run.
  Options = new JarManifestWriter.ReservedMarker();

  fileName = "";

  bool f = false;
  Options.t = f;

  RenameCount = 0;

  // The pattern is kept so that each later OpenNext call can substitute the next RenameCount into
  // it.
  fileName = d;

  this.OpenNext(d);
 }

 private void OpenNext(String d)
 {
   try
   {
     if (Reader != null)
       Reader.Close();
   }
   catch(IOException)
   {
     throw new ArchiveException(304,"Error closing file \"" + d + "\".");
   }

   // startCount tells the first open (0) apart from a later part. Only the first open throws for a
   // missing or unopenable file.
   int startCount = RenameCount;
   if (ItemFilter.IndexOfChar<string>(d, '?', 219, 209) > 0)
   {
     bool k = true;
     Options.t = k;

     int j = ItemFilter.IndexOfChar<string>(d, '?', 967, 973);
     int f = 0;

     for (int i = j; i < d.Length; i++)
     {
       if (d[i] != '?') {
         break;
       }
       f++;
     }

     String l = "" + RenameCount;

     while(f > l.Length) {
       l = "0" + l;
     }

     d = d.Substring(0, j) + l + d.Substring(j + f);
     RenameCount++;
   }

   bool file= new EntryInfo(d).o();

   if (startCount == 0 && !file) {
     throw new ArchiveException(4,"File \"" + d + "\" does not exist.");
   }

   try
   {
     Reader = new FileReaderStream(d);
   }
   catch(IOException)
   {
     // A later part that cannot be opened ends the sequence: Reader becomes null and numbering is
     // switched off. RenameCount is stepped back, so GetRenameCount reports only the parts
     // actually opened.
     if (startCount > 0) {
       Reader = null;
       bool jm = false;
       Options.t = jm;
       RenameCount -= 1;
     }
     else {
       throw new ArchiveException(4,"Cannot open file \"" + d + "\" for reading.");
     }
   }
 }

 public override int ReadByte()
 {
     // Length() may itself open the next part when the current one is empty, and a zero result
     // here opens another. One call can therefore step past exhausted parts before reading.
     if (Options.t && Length() == 0) {
       this.OpenNext(fileName);
     }

     // Once no reader is left, -1 marks the end.
     return Reader == null ? -1 : Reader.ReadByte();
 }

 public override int Read(byte[] d)
 {
   return Read(d, 0, d.Length);
 }

 public override int Read(byte[] d, int f, int i)
 {
   if (d == null)
   {
     throw new System.NullReferenceException();
   }
   if ((f < 0) || (f > d.Length) || (i < 0) ||
       ((f + i) > d.Length) || ((f + i) < 0))
   {
     throw new Exception();
   }
   if (i == 0)
   {
     return 0;
   }

   // The first byte is read outside the try, so an IOException on it propagates, while one on a
   // later byte only ends the loop. -1 is returned only when nothing at all could be read.
   int j = ReadByte();

   if (j == -1)
   {
     return -1;
   }

   d[f] = ((byte)j);

   int k = 1;
   try
   {

     for (; d != null && k < i; k++)
     {
       j = ReadByte();

       if ( j == -1 ) {
         break;
       }

       d[f + k] = ((byte)j);
     }
   }
   catch(IOException) { }

   // k is the number of bytes stored: asking for 4 when 2 remain returns 2.
   return k;
 }

 public override long Seek(long d)
 {
   return Reader.Seek(d);
 }

 public override int Length()
 {
   if (Options.t && Reader.Length() == 0) {
     this.OpenNext(fileName);
   }
   return Reader == null ? 0 : Reader.Length();
 }

 public override void Close()
 {
   if (Reader != null) {
      Reader.Close();
   }
 }

 public override bool CanRead()
 {
   return Reader != null && Reader.CanRead();
 }

 public int GetRenameCount()
 {
   return RenameCount;
 }

}

/// <summary>
/// Summary description for SettingParser
/// </summary>
  internal class SettingParser
  {
    /// <summary>
    /// Number found between '[' and ']' in the key, or -1 when the key has no '['.
    /// </summary>
    private int index;
    private SettingsStore.ConfigEntry entry;

    public SettingParser(string d)
    {
      entry = new SettingsStore.ConfigEntry();

      entry.Key = "" as string;
      entry.Value = "" as string;
      entry.IsSet = false;

      index = -1;
      if (d == null || d.Length == 0) return;

      // Without '=', the whole text becomes the key and IsSet is true; with '=', IsSet stays
      // false. For "port[2]=80", the key becomes "port", the index 2 and the value "80".
      int i=ItemFilter.IndexOfChar<string>(d, '=', 905, 899);
      if (i == -1) {
        entry.IsSet = true;
        entry.Key = AssemblyNames.M<string>(d,509,390);
      }
      else {
        entry.Key = AssemblyNames.M<string>(d.Substring(0,i),696,707);
        if (i < (d.Length-1)) {
          entry.Value = AssemblyNames.M<string>(d.Substring(i+1),194,185);
        }

        // A leading quote is removed, and a trailing one too if present. A value in quotes, or
        // with only the opening quote, such as "abc, gives abc; a lone quote gives an empty value.
        if (entry.Value.StartsWith("\"")) {
          int j = entry.Value.Length;
          if (j > 1 && entry.Value[j-1] == '"') {
            j--;
          }
          entry.Value = entry.Value.Substring(1,j-1);
        }
      }

      i = ItemFilter.IndexOfChar<string>(entry.Key, '[', 181, 191);
      if (i != -1)
      {
        // If no closing bracket is found, the rest of the key is taken as the index text and the
        // key is cut at '['.
        int j = RsbPanel.IndexOfChar<string>(entry.Key, ']', i, 'ƫ', 'Ʋ');
        if (j < 0) {
          j = entry.Key.Length;
        }
        if (j != i)
        {
          index = PacketHandler.ParseInt<string>(entry.Key.Substring(i+1, (j-(i+1))),354,343);
        }
        entry.Key = entry.Key.Substring(0,i) + (j == entry.Key.Length ? "" : entry.Key.Substring(j+1));
      }
    }

    public int GetIndex()
    {
      return index;
    }

    public bool IsEnabled()
    {
      return entry.IsSet;
    }

    public bool MatchesName(String d)
    {
      return CertificateCodec.TextEqualsZero(entry.Key, d);
    }

    public String GetName()
    {
      return entry.Key;
    }


    public String GetValue()
    {
      return entry.Value;
    }

    public String GetValueText()
    {
      return entry.Value;
    }

    /// <summary>
    /// Accepts only 1/yes/true and 0/no/false after the value is passed through
    /// ObjectStack.ToLowerText and AssemblyNames.M. Anything else throws ArchiveException 202 with
    /// the key and raw value.
    /// </summary>
    public bool GetBoolean()
    {
      string d= AssemblyNames.M<string>(ObjectStack.ToLowerText<string>(entry.Value,272,301),809,850);
      if (d.Equals("1") || d.Equals("yes") || d.Equals("true")) {
        return true;
      }
      else if (d.Equals("0") || d.Equals("no") || d.Equals("false")) {
        return false;
      }

      throw new ArchiveException(202,"Error parsing boolean value \"" + entry.Key + "\": [" + entry.Value + "]");
    }

    public int GetInt32()
    {
      string d = AssemblyNames.M<string>(ObjectStack.ToLowerText<string>(entry.Value,148,169),526,629);
      try
      {
        // A "0x" prefix selects hex parsing. Any exception from either parser is rethrown as
        // ArchiveException 202 naming the key and the raw value.
        if (d.StartsWith("0x")) {
          return (int)CertificateCodec.HexTextToLong(d.Substring(2));
        }
        else
          return PacketHandler.ParseInt<string>(d,321,372);
      }
      catch (Exception)
        {
        throw new ArchiveException(202,"Error parsing integer value \"" + entry.Key + "\": [" + entry.Value + "]");
      }
    }

    public Int64 GetInt64()
    {
      string d = AssemblyNames.M<string>(ObjectStack.ToLowerText<string>(entry.Value,315,262),634,513);
      try
      {
        if (d.StartsWith("0x")) {
          return CertificateCodec.HexTextToLongAlt(d.Substring(2));
        }
        else
          return LocalFileService.ParseLongValue<string>(d,844,'̡');
      }
      catch (Exception) {
        throw new ArchiveException(202,"Error parsing long value \"" + entry.Key + "\": [" + entry.Value + "]");
      }
    }

    internal static NameValueCollection GetAppSettings(short d, short e)
    {
      // Both parameters are ignored; the application's appSettings collection is returned.
      return ConfigurationManager.AppSettings;
    }

    internal static X509ExtensionCollection GetExtensions<T0>(T0 d, short e, char f) where T0 : X509Certificate2
    {
      // Returns the certificate's extension collection; the short and char parameters are not
      // read.
      return d.Extensions;
    }
  }
}
