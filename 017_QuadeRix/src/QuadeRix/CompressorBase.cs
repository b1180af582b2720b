/*
 * Keeps the shared state of a chunked compressor: a window over a caller's input array, an
 * OutputBuffer of produced bytes, a running byte count and a state value that subclasses act on in
 * CompressChunk. Callers set input, pick a state with StartNewBlock or Finish, call CompressChunk,
 * then drain results with ReadOutput. NeedsInput, IsFinished and IsIdle are all false while the
 * output buffer still holds bytes.
 */
namespace QuadeRix {
using MelmeTro;
using System.IO.Compression;
internal abstract class CompressorBase {
internal const int NoFlush = 0;
internal const int PartialFlush = 1;
internal const int SyncFlush = 2;
internal const int FullFlush = 3;
internal const int MaxStored = 0xffff;
internal const short Unspecified = unchecked((short)(-1));
internal const int LiteralLimit = 257;
public const int ChunkLimit = 1000;
internal byte[] inputBuffer;
internal int stateFlag;
internal int headerWritten;
internal byte[] input;
internal int inputPos;
internal int inputEnd;
internal long totalBytesRead;
internal OutputBuffer outputBuffer;
/// <summary>
/// Holds one of the four flush constants. Reset and the subclass constructor start it at NoFlush.
/// </summary>
internal int state;
internal DeflateEngine engine;
internal PpmdModel checksum;
public abstract int CompressChunk(byte[] data, int offset, int length);
public virtual void Reset(){
state = NoFlush;
totalBytesRead = 0;
outputBuffer.ResetPositions();
stateFlag = 1;
this.headerWritten = 1;
}

public long GetTotalBytesRead(){
long ah;
ah = totalBytesRead;
return ah;
}

public bool NeedsInput(){
bool ah;
ah = (inputPos == this.inputEnd) && outputBuffer.IsEmpty();
return ah;
}

public bool IsFinished(){
bool ah;
ah = (state == SyncFlush) && outputBuffer.IsEmpty();
return ah;
}

public bool IsIdle(){
bool ah;
ah = (state == NoFlush) && outputBuffer.IsEmpty();
return ah;
}

/// <summary>
/// Adds the number of bytes actually copied, which can be less than length, to totalBytesRead.
/// </summary>
public int ReadOutput(byte[] data, int offset, int length){
int aj;
int ah;
aj = outputBuffer.ReadBytes(data as byte[], offset, length);
totalBytesRead += aj;
ah = aj;
return ah;
}

/// <summary>
/// Writes three zero bits, pads to a byte boundary, then writes 0 and its 16-bit complement 0xffff.
/// It then copies out pending bytes without adding them to totalBytesRead.
/// </summary>
public int WriteStoredBlock(byte[] data, int offset, int length){
int aj;
outputBuffer.WriteBits(0, 3);
outputBuffer.FlushBits();
outputBuffer.WriteBits(0, 16);
outputBuffer.WriteBits(MaxStored, 16);
aj = outputBuffer.ReadBytes(data as byte[], offset, length);
return aj;
}

public void SetInput(byte[] data){
SetInputRange(data, 0, data.Length);
}

public void SetInputRange(byte[] data, int offset, int length){
input = data;
inputPos = offset;
this.inputEnd = offset + length;
}

public void StartNewBlock(){
state = PartialFlush;
}

public void Finish(){
state = FullFlush;
}

/// <summary>
/// Returns the next input byte as 0 to 255, or -1 once inputPos reaches inputEnd, so callers can
/// loop until -1.
/// </summary>
internal int ReadByte(){
int ah;
int aj;
if (inputPos < this.inputEnd) {
aj = input[inputPos++];
ah = ((byte)aj) & 0xff;
} else {
ah = -1;
}
return ah;
}

}
}
