/*
 * Wraps a System.IO stream in a compressing or decompressing stream chosen by Mode, and uses those
 * wrappers to turn a whole byte array into its compressed or decompressed form through a
 * MemoryStream. The level and the close flag are handed to each stream as it is built, so they
 * must be set before Compress, Decompress or either Wrap method is called. Changing them later
 * does not affect streams already returned. IOExceptions raised inside the try blocks come out as
 * ProtocolException.
 */
namespace QuadeRix {
using System;
using MelmeTro;
using System.IO;
using System.IO.Compression;
/// <summary>
/// Chooses a stream codec by Mode: ModeStored (0) raw deflate, ModeDeflate (1) zlib, ModeZlib (2)
/// gzip. Any other Mode leaves the reader or writer null.
/// </summary>
internal sealed class DataTransformer : CodecBase2 {
public static int ModeStored = 0;
public static int ModeDeflate = 1;
public static int ModeZlib = 2;
public int Mode;
/// <summary>
/// The closeOptions field initializer runs before this body, so the flag object already exists when
/// it is cleared here. The level starts at 4.
/// </summary>
public DataTransformer(object context, object settings) : base(settings){
level = 4;
closeOptions.enabled = false;
}

private int level;
public int GetCompressionLevel(){
return level;
}

/// <summary>
/// Sets the level that WrapInOutputStream passes to each output stream through SetLevel.
/// </summary>
public void SetIntSetting(int value){
level = value;
}

private PdfDocument.PdfFlags closeOptions = new PdfDocument.PdfFlags();
/// <summary>
/// closeOptions.enabled goes to SetLeaveOpen on readers and SetFlushMode on writers. While it is
/// false, Compress and Decompress close the MemoryStream themselves.
/// </summary>
public bool GetCodePageFlag(){
return closeOptions.enabled;
}

public void SetFlushOption(bool value){
this.closeOptions.enabled = value;
}

/// <summary>
/// Returns the current Mode.
/// </summary>
public int GetMode(){
return this.Mode;
}

public void SetMode(int value){
this.Mode = value;
}

public void Reset(){
}

public void Finish(){
}

public System.IO.Stream WrapInCodecStream(System.IO.Stream stream){
object input = new InputStream(stream);
ILengthReader reader;
object result;
try {
reader = null;
if (Mode == ModeZlib) {
// The header is read at once, so a bad header fails here inside the try and surfaces as
// ProtocolException.
reader = new GzipInputStream((InputStream)input);
((GzipInputStream)reader).ReadHeader();
} else if (Mode == ModeDeflate) {
reader = new ZlibInputStream(input as InputStream);
} else if (Mode == ModeStored) {
reader = new DeflateStream(input as InputStream);
}
// The close-inner setting is applied only when a reader was created. An unknown Mode gives a null
// stream (InputStream converts to System.IO.Stream).
if (reader != null) {
((DeflateStream)reader).SetLeaveOpen(closeOptions.enabled);
}
result = (System.IO.Stream)(reader as DeflateStream);
} catch (System.IO.IOException error) {
throw new ProtocolException(error as System.IO.IOException);
}
return result as System.IO.Stream;
}
public System.IO.Stream WrapInOutputStream(System.IO.Stream stream){
object input;
object output;
object result;
input = new InputStream(stream);
output = null;
if (Mode == ModeZlib) {
output = new GzipOutputStream((InputStream)input);
} else if (Mode == ModeDeflate) {
output = new ZlibStream(input as InputStream);
} else if (Mode == ModeStored) {
output = new DeflateOutputStream((InputStream)input);
}
// Level and flag reach only a created stream. The cast to DeflateOutputStream means each output
// type built above must derive from it.
if (output != null) {
(output as DeflateOutputStream).SetFlushMode(closeOptions.enabled);
(output as DeflateOutputStream).SetLevel(level);
}
result = (System.IO.Stream)(output as DeflateOutputStream);
return (System.IO.Stream)result;
}
public byte[] Compress(byte[] data){
System.IO.Stream memory;
System.IO.Stream output;
Array bytes;
byte[] result;
try {
memory = new System.IO.MemoryStream();
output = WrapInOutputStream(memory as System.IO.MemoryStream);
RsaPublicKeyDecoder.WriteToStream(output as System.IO.Stream, data, 0, data.Length, 280, ProviderBase.ErrorInvalidState);
// The codec stream is closed before the MemoryStream is read, so its closing writes (writer
// finish, trailer, engine output) are already in memory when the bytes are copied out.
IoHelper.CloseStream(output as System.IO.Stream, '\u000B', 0);
if (!closeOptions.enabled) {
IoHelper.CloseStream(memory as System.IO.MemoryStream, '͊', 833);
}
bytes = ScheduledTask2.ToBytes(memory as System.IO.MemoryStream, 'η', 'Η');
result = bytes as byte[];
} catch (System.IO.IOException error) {
throw new ProtocolException(error as System.IO.IOException);
}
return result;
}
public byte[] Decompress(byte[] data){
System.IO.Stream memory;
System.IO.Stream input;
byte[] chunk;
object buffer;
int count;
object result;
try {
memory = new System.IO.MemoryStream(data as byte[]);
input = WrapInCodecStream(memory as System.IO.MemoryStream);
// Reads in 2000-byte chunks. Only positive counts are appended, and the loop stops when a read
// returns 0.
chunk = new byte[2000 * 1];
buffer = new ByteBuffer6();
while ((count = MelmeTro.XmlOps.Put.ReadBlock(input as System.IO.Stream, chunk as byte[], 0, (chunk as byte[]).Length, '̕', '͛')) != 0) {
if (count > 0) {
((ByteBuffer6)buffer).AppendRange(chunk as byte[], 0, count);
}
}
IoHelper.CloseStream(input as System.IO.Stream, 'ɴ', 639);
if (!closeOptions.enabled) {
IoHelper.CloseStream(memory as System.IO.MemoryStream, 'ĭ', 294);
}
result = ((ByteBuffer6)buffer).ToArray();
} catch (System.IO.IOException error) {
throw new ProtocolException(error as System.IO.IOException);
}
return result as byte[];
}

}
}
