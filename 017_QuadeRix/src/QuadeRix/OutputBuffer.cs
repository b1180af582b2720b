/*
 * Collects bits low-order first in an int accumulator and moves them into a growable byte array as
 * whole bytes, which ReadBytes then copies out. Writers call WriteBits and FlushBits. ReadBytes
 * resets both positions to zero once everything has been read, which makes IsEmpty true again.
 */
namespace QuadeRix {
using System;
using MelmeTro;
using System.IO.Compression;
internal sealed class OutputBuffer {
public const int InitialCapacity = 33068;
protected internal byte[] buffer;
internal int readPosition;
internal int writePosition;
internal int bitBuffer;
internal int bitCount;
internal int flushThreshold;
public OutputBuffer(){
buffer = new byte[InitialCapacity];
// Keeps 20 bytes of headroom so WriteBits can grow the array before it stores its two bytes.
flushThreshold = InitialCapacity - 20;
}
public void ResetPositions(){
readPosition = 0;
writePosition = 0;
bitCount = 0;
}
public void GrowBuffer(){
Array ag = new byte[buffer.Length * 2];
ArrayUtil.Copy((Array)buffer, 0, (Array)(ag as byte[]), 0, buffer.Length);
buffer = ag as byte[];
flushThreshold = buffer.Length - 20;
}
public void FlushBits(){
if (writePosition == buffer.Length) {
GrowBuffer();
}
if (bitCount > 0) {
buffer[writePosition++] = (byte)bitBuffer;
}
if (bitCount > 8) {
buffer[writePosition++] = (byte)(bitBuffer >> 8);
}
bitBuffer = 0;
bitCount = 0;
}
public void WriteBits(int bits, int count){
// Example: WriteBits(5,3) then WriteBits(0x3FFF,14) gives 0x1FFFD with 17 bits. Bytes 0xFD and
// 0xFF are stored, and 1 bit of value 1 remains.
bitBuffer |= (bits << bitCount);
bitCount += count;
if (bitCount >= 16) {
if (writePosition > flushThreshold) {
GrowBuffer();
}
buffer[writePosition++] = (byte)bitBuffer;
buffer[writePosition++] = (byte)(bitBuffer >> 8);
bitBuffer >>= 16;
bitCount -= 16;
}
}
/// <summary>
/// Counts only stored bytes; bits still held in bitBuffer are not counted.
/// </summary>
public bool IsEmpty(){
bool ah;
ah = writePosition == 0;
return ah;
}
public int ReadBytes(byte[] target, int offset, int length){
int ag;
// At most one whole pending byte is moved in. Fewer than 8 leftover bits stay in bitBuffer.
if (bitCount >= 8) {
buffer[writePosition++] = (byte)bitBuffer;
bitBuffer >>= 8;
bitCount -= 8;
}
length = MathHelper.ComputeMinimum(length, writePosition - readPosition, 1000, 1006);
ArrayUtil.Copy((Array)buffer, readPosition, (Array)target, offset, length);
readPosition += length;
if (readPosition == writePosition) {
readPosition = writePosition = 0;
}
ag = length;
return ag;
}
internal static System.TimeSpan GetUtcOffset<T0>(T0 zone, System.DateTime time, short seed, char salt) where T0 : System.TimeZone{
System.TimeSpan offset;
offset = zone.GetUtcOffset(time);
return offset;
}

}
}
