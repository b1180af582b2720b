/*
 * Reads and writes fixed-size records kept in a character buffer. Each record spans 6 characters:
 * two 16-bit fields at its first two positions and a reference read from the third, where a stored
 * 0 means no reference. BufferCursor does the raw field access at an offset, and BufferPosition
 * marks a place in the buffer and converts it into other views. RecordSlot steps through records 6
 * at a time, or is detached and keeps its fields in an in-memory RecordEntry. The five top-level
 * classes each call AsnResolverElement.RegisterResolver from their static constructors, and
 * several carry static helpers that forward to framework calls.
 */
namespace SyleNia {
    /// <summary>
    /// Reads and writes one record at Offset. Offset is public so that RecordSlot can move its
    /// existing cursor instead of allocating a new one.
    /// </summary>
    internal sealed class BufferCursor{private DsaSeedBlob storage;internal int Offset;public BufferCursor(DsaSeedBlob a,int b){storage=a;Offset=b;}
    /// <summary>
    /// The clone shares the same storage object, so a write through either cursor is seen by the
    /// other.
    /// </summary>
    public BufferCursor Clone(){object a=new BufferCursor(storage,Offset);object b=(BufferCursor)a;return(BufferCursor)b;}
    public short ReadFirstShort(){short a=(short)(storage.A(Offset));return a;}
    public void WriteFirstShort(short a){storage.S(Offset,(char)a);}
    public short ReadSecondShort(){short a=(short)(storage.A(Offset + 1));return a;}
    public void WriteSecondShort(short a){storage.S(Offset + 1,(char)a);}
    /// <summary>
    /// The short cast wraps on overflow: 32767 plus 1 is stored as -32768.
    /// </summary>
    public void AddToSecondShort(short a){WriteSecondShort((short)(ReadSecondShort()+a));}
    /// <summary>
    /// A stored 0 comes back as null. Any other value becomes a BufferPosition at that position in
    /// the same storage.
    /// </summary>
    public BufferPosition ReadReference(){int a=(int)(storage.g(Offset + 2));object b;bool c=!(a == 0);if(!c){b = null;}else{b = new BufferPosition(storage,a);}return(BufferPosition)b;}
    /// <summary>
    /// GetPosition binds to BufferPosition's version because the parameter's type is
    /// BufferPosition, so a RecordSlot passed here stores its Position, not its Size. Null is
    /// written as 0, so a reference to position 0 reads back as null.
    /// </summary>
    public void WriteReference(BufferPosition a){storage.P(Offset + 2,a == null?0:a.GetPosition());}
    public RecordSlot AsSlot(){object a=new RecordSlot(storage,Offset);return(RecordSlot)a;}
    static BufferCursor(){AsnResolverElement.RegisterResolver();}
    /// <summary>
    /// Only the first two arguments reach ImportParameters.
    /// </summary>
    internal static void ImportDsaKey<T0>(T0 a,System.Security.Cryptography.DSAParameters b,short c,int d)where T0:System.Security.Cryptography.DSA{a.ImportParameters(b);}
    /// <summary>
    /// Each generic argument is converted with 'as string', so a non-string value arrives as null.
    /// The two handles are passed by ref and receive whatever the call writes.
    /// </summary>
    internal static byte[] GetNtlmToken<T0,T1,T2,T3,T4>(T4 a,T2 b,T0 c,T1 d,T3 e,byte[] f,bool i,ref nsoftware.Sys.Internal.Public.SecHandle j,ref nsoftware.Sys.Internal.Public.SecHandle l,char m,int n)where T0:class where T1:class where T2:class where T3:class where T4:class{return nsoftware.Sys.Internal.Public.SystemNTLM.GetAuthenticationToken(a as string,b as string,c as string,d as string,e as string,f,i,ref j,ref l);}
    internal static void SetTextLines<T0>(T0 a,string[] b,short c,short d)where T0:System.Windows.Forms.TextBoxBase{a.Lines=b;}}
    internal sealed class RecordEntry{public BufferPosition Target;public short Kind;public short Size;
    public RecordEntry(){}
    /// <summary>
    /// Takes a snapshot of the three fields at the cursor's current offset. Later writes to the
    /// buffer do not change this entry.
    /// </summary>
    public RecordEntry(BufferCursor a){Target=a.ReadReference();Kind=a.ReadFirstShort();Size=a.ReadSecondShort();}
    /// <summary>
    /// Target is cloned, so moving the copy's Target does not move the original's.
    /// </summary>
    public RecordEntry Copy(){object a=new RecordEntry();((RecordEntry)a).Kind=Kind;(a as RecordEntry).Size=Size;(a as RecordEntry).Target=Target == null?null:Target.Clone();object b=(a as RecordEntry);return (RecordEntry)b;}
    static RecordEntry(){AsnResolverElement.RegisterResolver();}
    internal static int CountChars<T0>(T0 a,byte[] b,int c,int d,short e,int f)where T0:System.Text.Encoding{return a.GetCharCount(b,c,d);}
    internal sealed class Counter{internal uint Value;
    internal Counter(){}
    }}
    /// <summary>
    /// Of the classes shown, only RecordSlot sets Cursor.
    /// </summary>
    internal class BufferPosition{public DsaSeedBlob Buffer;public int Position;internal BufferCursor Cursor;
    public BufferPosition(DsaSeedBlob a,int b){Buffer=a;Position=b;}

    public int GetPosition(){int a=Position;return a;}
    public void SetPosition(int a){Position=a;}
    public void Advance(int a){Position+=a;}
    public char ReadChar(){char a=Buffer.A(Position);return a;}
    public void WriteChar(char a){Buffer.S(Position,a);}
    public BufferPosition Clone(){object a=new BufferPosition(Buffer,Position);return (a as BufferPosition);}
    public static ReaderView ToReaderView(BufferPosition a){object b=new ReaderView(a.Buffer,a.Position);return (ReaderView)b;}
    public static HandleView ToHandleView(BufferPosition a){object b=new HandleView(a.Buffer,a.Position);return (b as HandleView);}
    /// <summary>
    /// Returns null for null input. The other conversions read a.Buffer directly and so need a
    /// non-null argument.
    /// </summary>
    public static RecordSlot ToRecordSlot(BufferPosition a){BufferPosition b;bool c=!(a == null);if(!c){b = null;}else{b = new RecordSlot(a.Buffer,a.Position);}return (RecordSlot)(object)b;}
    public static DsaParameterBlob ToWriterView(BufferPosition a){object b=new DsaParameterBlob(a.Buffer,a.Position);return (b as DsaParameterBlob);}
    static BufferPosition(){AsnResolverElement.RegisterResolver();}
    internal static string GetMatchResult<T0,T1>(T1 a,T0 b,int c,short d)where T0:class where T1:System.Text.RegularExpressions.Match{return a.Result(b as string);}
    internal static bool PollSocket<T0>(T0 a,int b,System.Net.Sockets.SelectMode c,short d,char f)where T0:System.Net.Sockets.Socket{return a.Poll(b,c);}
    internal static void SetMultiline<T0>(T0 a,bool b,int c,int d)where T0:System.Windows.Forms.TextBoxBase{a.Multiline=b;}
    internal static bool GetChecked<T0>(T0 a,short b,short c)where T0:System.Windows.Forms.CheckBox{return a.Checked;}
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]internal struct HandleHolder{internal Crc32 Handle;}}
    internal sealed class RecordSlot : BufferPosition{private bool detached;
    
    /// <summary>
    /// Creates a detached slot. With no buffer, a Position of -1 and no cursor, the field accessors
    /// below read and write holder.Context instead of storage.
    /// </summary>
    private ObjectStack.Holder holder;public RecordSlot(RecordEntry a):base(null,-1){holder=new ObjectStack.Holder();base.Cursor=null;object b=a;holder.Context=b as RecordEntry;detached=true;base.Buffer=null;}
    public RecordSlot(DsaSeedBlob a,int b):base(a,b){holder=new ObjectStack.Holder();base.Cursor=null;base.Cursor=new BufferCursor(a,b);}
    /// <summary>
    /// Records are 6 characters apart. A slot at Position 10 gives a cursor at offset 22 for a=2.
    /// </summary>
    public BufferCursor GetCursorAt(int a){object b=new BufferCursor(base.Buffer,Position + a * 6);return (BufferCursor)b;}
    /// <summary>
    /// Copies all three fields from b into record a, counted from this slot.
    /// </summary>
    public void CopyFieldsFrom(int a,BufferCursor b){object c=new BufferCursor(base.Buffer,Position + a * 6);(c as BufferCursor).WriteSecondShort(b.ReadSecondShort());(c as BufferCursor).WriteFirstShort(b.ReadFirstShort());(c as BufferCursor).WriteReference(b.ReadReference());}
    public short GetKind(){short a;bool b=!detached;if(!b){a=holder.Context.Kind;}else{a=base.Cursor.ReadFirstShort();}return a;}
    public void SetKind(short a){bool b=!detached;if(!b){holder.Context.Kind=a;}else{base.Cursor.WriteFirstShort(a);}}
    /// <summary>
    /// Hides the base GetPosition and returns the Size field. When the object is called through a
    /// BufferPosition reference, the base version runs and returns Position.
    /// </summary>
    public short GetPosition(){short a;bool b=!detached;if(!b){a=holder.Context.Size;}else{a=base.Cursor.ReadSecondShort();}return a;}
    public short SetSize(short a){short b;bool c=!detached;if(!c){holder.Context.Size=a;}else{base.Cursor.WriteSecondShort(a);}b=a;return b;}
    /// <summary>
    /// Wraps the same way as BufferCursor.AddToSecondShort.
    /// </summary>
    public void AddSize(short a){SetSize((short)(GetPosition()+a));}
    public RecordEntry Clone(){object a;bool b=!detached;if(!b){a=holder.Context.Copy();}else{a=new RecordEntry(base.Cursor);}return (RecordEntry)a;}
    /// <summary>
    /// In detached mode the Target reference is stored as is, not cloned, so the entry and a keep
    /// sharing one BufferPosition.
    /// </summary>
    public void WriteEntry(RecordEntry a){bool b=!detached;if(!b){holder.Context.Size=a.Size;holder.Context.Kind=a.Kind;holder.Context.Target=a.Target;}else{base.Cursor.WriteSecondShort(a.Size);base.Cursor.WriteFirstShort(a.Kind);base.Cursor.WriteReference(a.Target);}}
    public BufferPosition GetTarget(){object a;bool b=!detached;if(!b){a=holder.Context.Target;}else{a=base.Cursor.ReadReference();}return (BufferPosition)a;}
    public BufferPosition SetTarget(BufferPosition a){object b;bool c=!detached;if(!c){holder.Context.Target=a;}else{base.Cursor.WriteReference(a);}b=a;return b as BufferPosition;}
    /// <summary>
    /// Moves forward one record and keeps the cursor's Offset matched to Position. A cursor is
    /// created only if none exists.
    /// </summary>
    public RecordSlot MoveNext(){Position+=6;object a;bool b=!(base.Cursor == null);if(!b){base.Cursor = new BufferCursor(base.Buffer,Position);}else{base.Cursor.Offset=Position;}a=this;return (a as RecordSlot);}
    /// <summary>
    /// Moves back one record and always replaces the cursor, so a cursor obtained earlier from
    /// GetCursor stays at the old offset.
    /// </summary>
    public RecordSlot MovePrevious(){Position-=6;base.Cursor = new BufferCursor(base.Buffer,Position);BufferPosition a;bool b=!(base.Cursor == null);if(!b){base.Cursor = new BufferCursor(base.Buffer,Position);}else{base.Cursor.Offset=Position;}a=this;return (RecordSlot)(object)a;}
    /// <summary>
    /// Moves Position by a records of 6 characters and keeps the cursor in step.
    /// </summary>
    public void Skip(int a){Position+=a * 6;if(base.Cursor != null){base.Cursor.Offset=Position;}}
    public BufferCursor GetCursor(){object a=base.Cursor;return (BufferCursor)a;}
    /// <summary>
    /// The clone shares the same holder.Context object, so a detached clone edits the same
    /// RecordEntry as this slot.
    /// </summary>
    public RecordSlot Clone2(){BufferPosition a=new RecordSlot(base.Buffer,Position);RecordSlot d=(RecordSlot)(object)a;object b;object c=holder.Context;d.holder.Context=(RecordEntry)c;((RecordSlot)(object)a).detached=detached;b=(RecordSlot)(object)a;return (RecordSlot)b;}
    /// <summary>
    /// Like Clone2 but a records further: at Position 12, a=-1 gives 6.
    /// </summary>
    public RecordSlot CloneAt(int a){object b=new RecordSlot(base.Buffer,Position + a * 6);RecordSlot f=(b as RecordSlot);object c;object d=holder.Context;f.holder.Context=(d as RecordEntry);((RecordSlot)b).detached=detached;c=(b as RecordSlot);return (RecordSlot)c;}
    /// <summary>
    /// Returns a plain BufferPosition with no cursor and no detached state.
    /// </summary>
    public static BufferPosition ToReference(RecordSlot a){object b=new BufferPosition(((BufferPosition)a).Buffer,a.Position);return (b as BufferPosition);}
    static RecordSlot(){AsnResolverElement.RegisterResolver();}
    /// <summary>
    /// Returns RtlLib.GetLastError; neither argument is passed to it.
    /// </summary>
    internal static int GetLastErrorCode(short a,int b){return nsoftware.Sys.Internal.Public.RtlLib.GetLastError();}}
    /// <summary>
    /// Holds three long values with no behaviour of its own.
    /// </summary>
    internal sealed class TimeRecord{public long Ticks;
    public long Stamp;
    public long Span;
    public TimeRecord(){}
    static TimeRecord(){AsnResolverElement.RegisterResolver();}
    internal static long GetTicks(ref System.DateTime a,char d,int e){return a.Ticks;}
    /// <summary>
    /// d and e are passed to CreateDecryptor as key and IV. The remaining arguments are not used.
    /// </summary>
    internal static System.Security.Cryptography.ICryptoTransform CreateDecryptorFor<T0>(T0 a,byte[] d,byte[] e,int f,char g)where T0:System.Security.Cryptography.SymmetricAlgorithm{return a.CreateDecryptor(d,e);}}}
