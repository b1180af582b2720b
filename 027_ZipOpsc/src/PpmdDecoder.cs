/*
 * Decompression output and compression input for this archive code, each a reused byte buffer
 * addressed by moving positions. OutWindow is a circular output buffer: decoders put single bytes,
 * copy back-references or copy stored input into it, and ReadOut hands pending bytes out oldest
 * first. PpmdDecoder is a state-driven block decoder that reads a 16-bit header, builds a model
 * and then decodes into that window until the model signals the end. DeflateCompressor keeps a
 * sliding work buffer with hash chains of 3-byte sequences, feeds literals and matches to an
 * encoder, and flushes finished blocks into a bit buffer that ProcessBytes drains. The remaining
 * static members forward single library calls.
 */
using FenreNix;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ZipOpsc
{
    /// <summary>
    /// Circular buffer whose wrapping relies on size being a power of two, since every index is
    /// reduced with mask = size - 1; windowFilled counts bytes written but not yet taken by
    /// ReadOut.
    /// </summary>
    internal sealed class OutWindow
    {
        private byte[] window;
        private int windowFilled;
        private ArchiveSink.Counters counters;

        public OutWindow(int size)
        {
            this.counters = new ArchiveSink.Counters();
            this.counters.position = 0;
            this.counters.size = size;
            // Example: size 32768 gives mask 32767, so a position that reaches 32768 wraps to
            // 32768 & 32767 = 0.
            this.counters.mask = size - 1;
            this.window = new byte[size];
        }

        public void PutByte(int value)
        {
            this.windowFilled++;
            this.window[this.counters.position++] = (byte)value;
            this.counters.position &= this.counters.mask;
        }

        /// <summary>
        /// Slow path for copies whose source or destination run reaches the end of the buffer: both
        /// indices wrap one byte at a time, and because each byte is written before later ones are
        /// read, overlapping copies repeat recent output.
        /// </summary>
        private void WriteBytes(int start, int len, int distance)
        {
            for (int i = 0; i < len; ++i)
            {
                this.window[this.counters.position++] = this.window[start++];
                this.counters.position &= this.counters.mask;
                start &= this.counters.mask;
            }
        }

        public void CopyMatch(int len, int distance)
        {
            this.windowFilled += len;
            // Source start is distance bytes behind the write position, wrapped; subtraction binds
            // tighter than &. Example: size 32768, position 10, distance 20 gives -10 & 32767 =
            // 32758.
            int num = this.counters.position - distance & this.counters.mask;
            int border = this.counters.size - len;
            // The fast path is taken only when neither the source run nor the destination run can
            // pass the buffer end, so no index needs wrapping.
            if (num <= border && this.counters.position < border)
            {
                // With len <= distance the source and destination do not overlap and a block copy
                // is exact; otherwise the byte loop lets freshly written bytes serve as source,
                // e.g. distance 1 and len 4 repeats the last byte four times.
                if (len <= distance)
                {
                    ZipUtilities.CopyBlock(this.window, num, this.window, this.counters.position, len);
                    this.counters.position += len;
                }
                else
                {
                    for (int index = 0; index < len; ++index)
                        this.window[this.counters.position++] = this.window[num + index];
                }
            }
            else
                this.WriteBytes(num, len, distance);
        }

        /// <summary>
        /// Copies stored bytes from input into the window, limited first by free space and then by
        /// what input has available, and returns how many actually arrived.
        /// </summary>
        public int ReadFrom(ConstantTableI input, int length)
        {
            if (this.counters.size - this.windowFilled < length)
                length = this.counters.size - this.windowFilled;
            if (input.AvailableBytes() < length)
                length = input.AvailableBytes();
            // Bytes left before the buffer end. Example: size 8, position 6, length 5 gives tail
            // 2, so two bytes land at 6..7 and the remaining three at 0..2; the second copy runs
            // only if the first delivered the whole tail.
            int tail = this.counters.size - this.counters.position;
            int copied;
            if (length > tail)
            {
                copied = input.CopyTo(this.window, this.counters.position, tail);
                if (copied == tail)
                    copied += input.CopyTo(this.window, 0, length - tail);
            }
            else
                copied = input.CopyTo(this.window, this.counters.position, length);
            // Advances and wraps the write position by what was really copied, not by the
            // requested length.
            this.counters.position = this.counters.position + copied & this.counters.mask;
            this.windowFilled += copied;
            return copied;
        }

        public int GetFreeSpace()
        {
            return this.counters.size - this.windowFilled;
        }

        public int GetPendingCount()
        {
            return this.windowFilled;
        }

        /// <summary>
        /// Pending bytes end at the write position, so the oldest one sits windowFilled bytes
        /// behind it; copyEnd is the index just past the last byte to hand out, and a request
        /// larger than the pending count is cut down to it.
        /// </summary>
        public int ReadOut(byte[] output, int offset, int len)
        {
            int copyEnd = this.counters.position;
            if (len > this.windowFilled)
                len = this.windowFilled;
            else
                copyEnd = this.counters.position - this.windowFilled + len & this.counters.mask;
            int copied = len;
            // A positive tailLen means the run wraps. Example: size 8, position 2, windowFilled 5,
            // len 5 gives copyEnd 2 and tailLen 3, so window[5..7] is copied first and then
            // window[0..1].
            int tailLen = len - copyEnd;
            if (tailLen > 0)
            {
                ZipUtilities.CopyBlock(this.window, this.counters.size - tailLen, output, offset, tailLen);
                offset += tailLen;
                len = copyEnd;
            }
            ZipUtilities.CopyBlock(this.window, copyEnd - len, output, offset, len);
            this.windowFilled -= copied;
            // Raises error 199 if more bytes were taken out than had been written.
            if (this.windowFilled < 0)
                throw new ZipException(199, "window not filled");
            return copied;
        }

        internal static int ReadCaptureIndex<T0>(T0 capture, char key, int check) where T0 : Capture
        {
            return capture.Index;
        }

        /// <summary>
        /// Acquires the monitor of value on the calling thread; that thread must later release it
        /// with Monitor.Exit on the same object.
        /// </summary>
        internal static void LockObject<T0>(T0 value, int key, int check)
        {
            Monitor.Enter((object)value);
        }

        /// <summary>
        /// Output order is first, second, third, which differs from the order of the type
        /// parameters.
        /// </summary>
        internal static string ConcatToString<T0, T1, T2>(T1 first, T2 second, T0 third, char key, int check)
        {
            return string.Concat((object)first, (object)second, (object)third);
        }
    }

    /// <summary>
    /// States: 0 reads the header and builds the model, 1 decodes, 14 runs one final pass, 7 is
    /// finished. A call returns true when it moves to state 7 and false while more calls are needed
    /// or once already finished.
    /// </summary>
    internal sealed class PpmdDecoder : Inflater
    {
        private QuadeRix.PpmdModel model;
        private long memorySize = 0L;

        public PpmdDecoder(long memorySize)
        {
            this.memorySize = memorySize;
        }

        protected internal override bool DecodeBlock()
        {
            try
            {
                switch (this.State)
                {
                    case 0:
                        // If the header cannot be read yet, the catch below turns error 130 into a
                        // false return and State stays 0, so the header is requested again on the
                        // next call.
                        int header = this.Input.GetBits(16);
                        if (header == -1)
                            throw new ZipException(130, "Out of input.");
                        // Low 4 bits hold order - 1 and the next 8 bits hold memory - 1. Example:
                        // header 0x0A35 gives order 5 + 1 = 6 and memory 0xA3 + 1 = 164.
                        int order = (header & 15) + 1;
                        int memory = (header >> 4 & 255) + 1;
                        if (order < 2 || order > 16)
                            throw new ZipException(101, "Bad model order.");
                        if (memory < 1 || memory > 256)
                            throw new ZipException(101, "Bad allocation size.");
                        this.model = new QuadeRix.PpmdModel(order, memory);
                        // Error 153 is raised when this call on the new model, given the
                        // configured memory size less two, returns false.
                        if (!this.model.d(this.memorySize - 2L))
                            throw new ZipException(153, "Memory allocation for PPMd failed!");
                        // No break to the caller here: after the switch the same call goes
                        // straight on to decoding.
                        this.State = 1;
                        break;
                    case 1:
                        break;
                    // State 14 is set by ThrowEndedEarly; it runs one last decode pass and then moves
                    // to the finished state 7.
                    case 14:
                        this.model.P(0);
                        this.model.b(this.Input, this.Window);
                        this.State = 7;
                        return true;
                    case 7:
                        return false;
                    default:
                        throw new ZipException(199, "End of case statement!");
                }
                // A result of 1 ends the stream, so State becomes 7 and this call reports
                // completion.
                if (this.model.b(this.Input, this.Window) == 1)
                {
                    this.State = 7;
                    return true;
                }
                return false;
            }
            catch (ZipException ex)
            {
                // Running out of input is not an error: the call returns false with State
                // unchanged so decoding resumes when more input arrives; other ZipExceptions
                // propagate unchanged.
                if (ex.ErrorCode() == 130)
                    return false;
                throw;
            }
            catch (Exception)
            {
                // Any other failure during decoding is reported as error 101.
                throw new ZipException(101, "Error decoding compressed data.");
            }
        }

        /// <summary>
        /// Only sets State 14; the final decode pass happens on the next DecodeBlock call.
        /// </summary>
        public override void ThrowEndedEarly()
        {
            this.State = 14;
        }

        internal static MethodInfo FindMethod<T0, T1>(T1 type, T0 name, Type[] types, int check, char key) where T0 : class where T1 : Type
        {
            // The name is cast through object to string, so a T0 other than string fails with
            // InvalidCastException.
            return type.GetMethod((string)(object)name, types);
        }

        internal static int GetCodePage<T0>(T0 encoding, char key, int check) where T0 : Encoding
        {
            return encoding.CodePage;
        }

        internal static bool PathExists<T0>(T0 info, char key, int check) where T0 : FileSystemInfo
        {
            return info.Exists;
        }

        internal sealed class MatchState
        {
            internal int Offset;
            internal Match CurrentMatch;
            internal int Length;
            internal int Count;
            internal bool IsMatched;
            internal string Label;
        }

        internal sealed class StreamHolder
        {
            internal Stream Source;
        }
    }

    internal sealed class Utilities
    {
        public static int ComputeHash(string value)
        {
            return HashUtil.l<string>(value, 781, 857);
        }

        internal static int CompareStrings<T0, T1>(T0 text, T1 other, int selector, int check) where T0 : class where T1 : class
        {
            // Picks the operation from (selector ^ check) - 3. Example: selector 5, check 6 gives
            // 5 ^ 6 = 3 and 3 - 3 = 0, so IndexOf runs; a result of 1 runs CompareTo, and any
            // other result returns selector itself.
            switch ((selector ^ check) - 3)
            {
                case 0:
                    return ((string)(object)text).IndexOf((string)(object)other);
                case 1:
                    return ((string)(object)text).CompareTo((string)(object)other);
                default:
                    return selector;
            }
        }

        internal static string GetWebName<T0>(T0 encoding, int key, int check) where T0 : Encoding
        {
            return encoding.WebName;
        }

        internal static int GetHour(ref DateTime time, int key, char check)
        {
            return time.Hour;
        }

        internal sealed class ModelHolder
        {
            internal BitBuffer Model;
        }
    }

    /// <summary>
    /// LZ77 compressor. WorkBuffer holds bytes from HeadPosition, the next byte to encode, up to
    /// TailPosition, the end of loaded data, with history behind HeadPosition. HashHead maps a
    /// 14-bit hash of three bytes to its newest position and HashPrev links each position to the
    /// previous one with the same hash; positions live in shorts and are masked with 65535 when
    /// read, and a masked 65535 ends a chain.
    /// </summary>
    internal sealed class DeflateCompressor : CodecBase
    {
        internal DeflateEncoder Coder;
        internal int MaxLength;
        internal short[] HashHead;
        internal short[] HashPrev;
        internal int BestLength;
        internal int BestMatchPos;
        /// <summary>
        /// Chain search budgets per level 1 to 6, chosen by SetLevel; a higher level searches
        /// longer chains for better matches.
        /// </summary>
        private int[] levelChainLimits = new int[6];
        internal int ChainLimit = 80;
        /// <summary>
        /// 16384 entries, matching the 16383 mask used when hashing.
        /// </summary>
        public static int HashSize = 16384;

        public DeflateCompressor()
        {
            this.levelChainLimits[0] = 6;
            this.levelChainLimits[1] = 20;
            this.levelChainLimits[2] = 45;
            this.levelChainLimits[3] = 80;
            this.levelChainLimits[4] = 200;
            this.levelChainLimits[5] = 1000;
            this.Coder = new DeflateEncoder();
            this.Bits = new BitBuffer();
            this.State = 0;
            this.TotalBytes = 0L;
            // WorkBuffer and HashPrev both have 65535 slots, so every buffer index has a chain
            // link.
            this.WorkBuffer = new byte[65535];
            this.HeadPosition = 0;
            this.TailPosition = 0;
            this.HashHead = new short[HashSize];
            for (int index = 0; index < HashSize; ++index)
                this.HashHead[index] = CodecBase.NoValue;
            this.HashPrev = new short[65535];
            for (int index = 0; index < 65535; ++index)
                this.HashPrev[index] = CodecBase.NoValue;
            this.Reset();
        }

        public override void Reset()
        {
            base.Reset();
            this.Coder.Reset();
            for (int index = 0; index < HashSize; ++index)
                this.HashHead[index] = CodecBase.NoValue;
            for (int index = 0; index < 65535; ++index)
                this.HashPrev[index] = CodecBase.NoValue;
        }

        /// <summary>
        /// Clamps level into 1..6 before indexing. Example: level 9 becomes 6, giving a budget of
        /// 1000, and level 0 becomes 1, giving 6.
        /// </summary>
        public void SetLevel(int level)
        {
            if (level < 1)
                level = 1;
            if (level > 6)
                level = 6;
            this.ChainLimit = this.levelChainLimits[level - 1];
        }

        /// <summary>
        /// Example: bytes 97, 98, 99 give 6208 ^ 784 ^ 99 = 6963, already below 16384.
        /// </summary>
        private int GetHash(int h1, int h2, int h3) => (h1 << 6 ^ h2 << 3 ^ h3) & 16383;

        /// <summary>
        /// Pushes pos onto the front of its chain; the old head becomes the link stored at pos.
        /// </summary>
        private void InsertHash(int h1, int h2, int h3, int pos)
        {
            int index = (h1 << 6 ^ h2 << 3 ^ h3) & 16383;
            short head = this.HashHead[index];
            this.HashHead[index] = (short)pos;
            this.HashPrev[pos] = head;
        }

        /// <summary>
        /// Rebases the hash tables after the buffer contents moved down by minPos. Example: minPos
        /// 10000 turns a head of 40000 into 30000 and clears a head of 5000; links from minPos up
        /// to the pre-slide HeadPosition move down to their new indices.
        /// </summary>
        private void SlideHashes(int minPos)
        {
            for (int index = 0; index < HashSize; ++index)
            {
                int head = this.HashHead[index] & 65535;
                if (head != 65535)
                {
                    if (head < minPos)
                        this.HashHead[index] = CodecBase.NoValue;
                    else
                        this.HashHead[index] -= (short)minPos;
                }
            }
            for (int index = minPos; index < this.HeadPosition; ++index)
            {
                int prev = this.HashPrev[index] & 65535;
                if (prev == 65535 || prev < minPos)
                    this.HashPrev[index - minPos] = CodecBase.NoValue;
                else
                    this.HashPrev[index - minPos] = (short)(prev - minPos);
            }
        }

        /// <summary>
        /// Walks the chain from the newest candidate, stopping at the chain end, at candidates more
        /// than 32768 bytes behind the scan position, or when the budget is spent. offset 1 scans
        /// from the byte after HeadPosition. Each candidate is first tested at index BestLength,
        /// since one that differs there cannot beat the current best.
        /// </summary>
        private void FindLongestMatch(int hashIndex, int offset)
        {
            int chainLength = this.ChainLimit;
            int matchPos = this.HashHead[hashIndex] & 65535;
            int scan = this.HeadPosition + offset;
            while (matchPos != 65535 && matchPos >= scan - 32768 && chainLength-- > 0)
            {
                if (this.WorkBuffer[matchPos + this.BestLength] == this.WorkBuffer[scan + this.BestLength])
                {
                    int len = 0;
                    while (len < this.MaxLength && this.WorkBuffer[matchPos + len] == this.WorkBuffer[scan + len])
                        ++len;
                    // BestLength is kept across calls, so a later search only replaces the result
                    // when it finds a strictly longer match.
                    if (len > this.BestLength)
                    {
                        this.BestLength = len;
                        this.BestMatchPos = matchPos;
                        if (len == this.MaxLength)
                            return;
                    }
                }
                // When the budget runs out, the chain is cut at this candidate so later searches
                // through it stop here.
                if (--chainLength == 0)
                {
                    this.HashPrev[matchPos] = CodecBase.NoValue;
                    return;
                }
                matchPos = this.HashPrev[matchPos] & 65535;
            }
        }

        /// <summary>
        /// Lazy matching: after finding a match at HeadPosition it also searches from the next
        /// byte, and if that match is longer the current byte goes out as a literal and the longer
        /// match is used. Returns true when the encoder reports a full block or the tail was
        /// drained.
        /// </summary>
        private bool CompressLazy(bool keepTail)
        {
            bool full = false;
            // Leaves 259 bytes before TailPosition so a 258-byte match read from HeadPosition + 1
            // and the 3-byte hash reads stay inside loaded data.
            int limit = this.TailPosition - 257 - 2;
            this.MaxLength = 258;
            while (this.HeadPosition < limit)
            {
                int hash = this.GetHash(this.WorkBuffer[this.HeadPosition], this.WorkBuffer[this.HeadPosition + 1], this.WorkBuffer[this.HeadPosition + 2]);
                this.BestLength = 0;
                if (this.HashHead[hash] != CodecBase.NoValue)
                    this.FindLongestMatch(hash, 0);
                if (this.BestLength > 2)
                {
                    int matchLen = this.BestLength;
                    hash = this.GetHash(this.WorkBuffer[this.HeadPosition + 1], this.WorkBuffer[this.HeadPosition + 2], this.WorkBuffer[this.HeadPosition + 3]);
                    if (this.HashHead[hash] != CodecBase.NoValue)
                    {
                        this.FindLongestMatch(hash, 1);
                        if (matchLen < this.BestLength)
                        {
                            this.InsertHash(this.WorkBuffer[this.HeadPosition], this.WorkBuffer[this.HeadPosition + 1], this.WorkBuffer[this.HeadPosition + 2], this.HeadPosition);
                            full = this.Coder.AddLiteral(this.WorkBuffer[this.HeadPosition++] & 255);
                            if (full)
                                return true;
                        }
                    }
                    this.InsertHash(this.WorkBuffer[this.HeadPosition], this.WorkBuffer[this.HeadPosition + 1], this.WorkBuffer[this.HeadPosition + 2], this.HeadPosition);
                    full = this.Coder.AddMatch(this.BestLength, this.HeadPosition - this.BestMatchPos);
                    // If the block filled right after the match, HeadPosition jumps past the match
                    // without hashing the skipped positions.
                    int end = this.HeadPosition + this.BestLength;
                    ++this.HeadPosition;
                    if (full)
                    {
                        this.HeadPosition = end;
                        return true;
                    }
                    // Hashes every position covered by the match so later matches can refer to
                    // them.
                    while (this.HeadPosition < end)
                    {
                        int index = (this.WorkBuffer[this.HeadPosition] << 6 ^ this.WorkBuffer[this.HeadPosition + 1] << 3 ^ this.WorkBuffer[this.HeadPosition + 2]) & 16383;
                        int prev = this.HashHead[index];
                        this.HashHead[index] = (short)this.HeadPosition;
                        this.HashPrev[this.HeadPosition] = (short)prev;
                        ++this.HeadPosition;
                    }
                }
                else
                {
                    int index = (this.WorkBuffer[this.HeadPosition] << 6 ^ this.WorkBuffer[this.HeadPosition + 1] << 3 ^ this.WorkBuffer[this.HeadPosition + 2]) & 16383;
                    int prev = this.HashHead[index];
                    this.HashHead[index] = (short)this.HeadPosition;
                    this.HashPrev[this.HeadPosition] = (short)prev;
                    full = this.Coder.AddLiteral(this.WorkBuffer[this.HeadPosition++] & 255);
                }
                if (full)
                    return true;
            }
            // With keepTail the remaining bytes wait for more input; otherwise CompressTail
            // encodes up to the end of loaded data.
            if (keepTail)
                return false;
            this.CompressTail();
            return true;
        }

        /// <summary>
        /// Greedy matching over the last bytes, with MaxLength capped to what remains. The final
        /// two bytes cannot start a 3-byte hash, so the last loop emits them as literals. On a full
        /// block it returns early and leaves the rest for a later call.
        /// </summary>
        private void CompressTail()
        {
            bool full;
            while (this.HeadPosition < this.TailPosition - 2)
            {
                int hash = this.GetHash(this.WorkBuffer[this.HeadPosition], this.WorkBuffer[this.HeadPosition + 1], this.WorkBuffer[this.HeadPosition + 2]);
                this.BestLength = 0;
                if (this.HashHead[hash] != CodecBase.NoValue)
                {
                    // Example: 100 bytes left gives MaxLength 100 instead of 258.
                    this.MaxLength = this.TailPosition - this.HeadPosition < 258 ? this.TailPosition - this.HeadPosition : 258;
                    this.FindLongestMatch(hash, 0);
                }
                this.InsertHash(this.WorkBuffer[this.HeadPosition], this.WorkBuffer[this.HeadPosition + 1], this.WorkBuffer[this.HeadPosition + 2], this.HeadPosition);
                if (this.BestLength >= 3)
                {
                    full = this.Coder.AddMatch(this.BestLength, this.HeadPosition - this.BestMatchPos);
                    int end = this.HeadPosition + this.BestLength;
                    ++this.HeadPosition;
                    while (this.HeadPosition < end)
                    {
                        if (this.HeadPosition < this.TailPosition - 2)
                            this.InsertHash(this.WorkBuffer[this.HeadPosition], this.WorkBuffer[this.HeadPosition + 1], this.WorkBuffer[this.HeadPosition + 2], this.HeadPosition);
                        ++this.HeadPosition;
                    }
                }
                else
                    full = this.Coder.AddLiteral(this.WorkBuffer[this.HeadPosition++] & 255);
                if (full)
                    return;
            }
            while (this.HeadPosition < this.TailPosition)
            {
                full = this.Coder.AddLiteral(this.WorkBuffer[this.HeadPosition++] & 255);
                if (full)
                    return;
            }
        }

        /// <summary>
        /// When the pending input cannot fit and more than 32768 bytes lie behind HeadPosition, the
        /// buffer slides down keeping exactly 32768 bytes of history, the farthest distance
        /// searched. Example: HeadPosition 40000 gives shift 7232 and a new HeadPosition of 32768.
        /// </summary>
        private void FillWindow()
        {
            if (this.TailPosition + this.InputEnd - this.InputIndex >= 65535 && this.HeadPosition > 32768)
            {
                int shift = this.HeadPosition - 32768;
                ZipUtilities.CopyBlock(this.WorkBuffer, shift, this.WorkBuffer, 0, this.TailPosition - shift);
                this.SlideHashes(shift);
                this.HeadPosition -= shift;
                this.TailPosition -= shift;
            }
            int num = MathUtil.U(65535 - this.TailPosition, this.InputEnd - this.InputIndex, 'ɗ', 'ȝ');
            // Appends input at TailPosition and advances InputIndex by the same count.
            ZipUtilities.CopyBlock(this.Input, this.InputIndex, this.WorkBuffer, this.TailPosition, num);
            this.TailPosition += num;
            this.InputIndex += num;
        }

        /// <summary>
        /// Drains pending bits first, then tops up the buffer and compresses. State 1 or 3 drains
        /// everything: State 1 writes a final block, flushes the bits and moves to 2, while State 3
        /// returns to 0. State 2 only copies out remaining output, and 0 is returned when nothing
        /// could be produced.
        /// </summary>
        public override int ProcessBytes(byte[] output, int offset, int length)
        {
            if (!this.Bits.IsEmpty())
                return this.CopyOut(output, offset, length);
            if (this.InputIndex < this.InputEnd)
                this.FillWindow();
            // Needs at least 257 bytes of lookahead; CompressLazy(true) returns true only when a
            // block filled, and that block is flushed as non-final.
            if (this.HeadPosition + 257 <= this.TailPosition && this.CompressLazy(true))
            {
                this.Coder.FlushBlock(this.Bits, false);
                this.Coder.Reset();
                return this.CopyOut(output, offset, length);
            }
            if (this.State == 1 || this.State == 3)
            {
                this.CompressLazy(false);
                // The drain stopped on a full block, so that block is flushed as non-final and the
                // final flush waits for a later call.
                if (this.HeadPosition != this.TailPosition)
                {
                    this.Coder.FlushBlock(this.Bits, false);
                    this.Coder.Reset();
                    return this.CopyOut(output, offset, length);
                }
                this.Coder.FlushBlock(this.Bits, this.State == 1);
                this.Coder.Reset();
                if (this.State == 1)
                    this.Bits.FlushBits();
                this.State = this.State == 1 ? 2 : 0;
                return this.CopyOut(output, offset, length);
            }
            if (this.State == 2)
                return this.CopyOut(output, offset, length);
            return 0;
        }
    }
}
