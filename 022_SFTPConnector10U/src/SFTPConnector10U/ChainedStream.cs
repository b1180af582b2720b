/*
 * Wraps a Stream so stream layers can be linked, and converts implicitly to and from Stream. The
 * base class sends every read and write to InnerStream through helper calls. Subclasses override
 * those members to pass data along: HashStream uses Hasher, Next and Finished, and TeeStream uses
 * Input, Output and CloseTarget. Subclasses that call no base constructor inherit the
 * parameterless one, so they still get an InnerStream.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using nsoftware.Sys.Internal.Public;
using System.IO;
using System.Web;

namespace SFTPConnector10U
{
		internal class ChainedStream
		{
			protected internal Stream InnerStream;

			internal sealed class StreamState
			{
				internal byte[] Data;

				internal string Name;

				internal StreamState()
				{
				}
			}

			internal System.Security.Cryptography.HashAlgorithm Hasher;

			internal ChainedStream Next;

			internal bool Finished;

			internal ChainedStream Output;

			internal ChainedStream Input;

			internal bool CloseTarget;

			internal object Tag;

			internal int Cursor;

			internal int Mark;

			internal int Remaining;

			internal int Capacity;

			internal byte[] Buffer;

			internal bool Eof;

			internal bool Dirty;

			internal int Pending;

			internal ChainedStream Parent;

			internal bool Flushed;

			internal int Mode;

			internal int Step;

			internal byte[] Key;

			internal int Counter;

			internal int Salt;

			internal Credentials Cipher;

			internal System.Security.Cryptography.ICryptoTransform Transform;

			internal byte[] Iv;

			internal byte[] Digest;

			internal int Block;

			internal byte[] Scratch;

			internal string Label;

			internal bool Active;

			internal byte[] Chunk;

			internal bool Ready;

			internal ChainedStream(Stream stream)
			{
				this.InnerStream = stream;
			}

			/// <summary>
			/// A wrapper made this way owns a fresh MemoryStream, and that is the one case where
			/// ToArray returns bytes instead of null.
			/// </summary>
			internal ChainedStream() : this(new MemoryStream())
			{
			}

			/// <summary>
			/// Null maps to null in both directions. Converting to Stream returns the wrapped
			/// stream itself, while converting from Stream builds a new wrapper each time, so
			/// fields set on an earlier wrapper are not kept.
			/// </summary>
			public static implicit operator Stream(ChainedStream stream)
			{
				object result;
				if (stream is null)
				{
					result = null;
				}
				else
				{
					result = stream.InnerStream;
				}
				return (Stream)result;
			}

			public static implicit operator ChainedStream(Stream stream)
			{
				object result;
				if (stream is null)
				{
					result = null;
				}
				else
				{
					result = new ChainedStream(stream);
				}
				return (ChainedStream)result;
			}

			public virtual bool HasPendingData()
			{
				bool result = RunTasksCommand.IsStreamSeekable<Stream>(this.InnerStream, 804, 805);
				return result;
			}

			public virtual int GetSize()
			{
				// The difference of the two helper values is masked to its low 31 bits before the
				// cast, so the int is never negative. For example, a difference of -1 becomes
				// 2147483647.
				int result = (int)(Rc4Stubs.GetStreamLength<Stream>(this.InnerStream, 941, 935) - SftpException.GetStreamPosition<Stream>(this.InnerStream, '\b', 90) & 2147483647L);
				return result;
			}

			public virtual long Seek(long offset)
			{
				// SeekOrigin.Current is passed, so offset moves relative to the present position
				// rather than from the start.
				long result = HashBlockFinalizer.SeekStream<Stream>(this.InnerStream, offset, SeekOrigin.Current, 'Ș', 605);
				return result;
			}

			public virtual int ReadByte()
			{
				int result = ScheduleConfig.ReadStreamByte<Stream>(this.InnerStream, 340, 'ō');
				return result;
			}

			public virtual int Read(byte[] buffer)
			{
				int result = this.ReadBlock(buffer, 0, buffer.Length);
				return result;
			}

			public virtual int ReadBlock(byte[] buffer, int offset, int count)
			{
				int read = CbcEncryptor.ReadStream<Stream>(this.InnerStream, buffer, offset, count, 544, 543);
				// A read of zero bytes is reported as -1, so callers test for -1 to find the end
				// of the data. Any positive count passes through unchanged.
				int result = (read == 0) ? -1 : read;
				return result;
			}

			public virtual void Write(string text)
			{
				this.Write(PemCodec.EncodeUtf8(text));
			}

			public virtual void Write(int value)
			{
				// Only the low 8 bits of the value reach the stream. For example, 300 is written
				// as 44, and the long and char overloads below truncate the same way.
				StringTokenizer.WriteRepeated<Stream>(this.InnerStream, (byte)value, 878, 891);
			}

			public virtual void Write(long value)
			{
				StringTokenizer.WriteRepeated<Stream>(this.InnerStream, (byte)value, 25, 12);
			}

			public virtual void Write(char value)
			{
				StringTokenizer.WriteRepeated<Stream>(this.InnerStream, (byte)value, 801, 820);
			}

			public virtual void WriteBlock(byte[] buffer, int offset, int count)
			{
				As2Helpers.WriteBytes<Stream>(this.InnerStream, buffer, offset, count, 'ͥ', 'ͨ');
			}

			public virtual void Write(byte[] buffer)
			{
				this.WriteBlock(buffer, 0, buffer.Length);
			}

			public virtual byte[] ToArray()
			{
				// Returns null whenever the inner stream is not a MemoryStream.
				byte[] result = ((this.InnerStream is MemoryStream) ? ProgressTracker.ToByteArray<MemoryStream>((MemoryStream)this.InnerStream, 'Ƕ', 408) : null);
				return result;
			}

			public virtual void Flush()
			{
				// Flush does nothing when there is no inner stream, but Close below uses
				// InnerStream directly.
				if (this.InnerStream != null)
				{
					KEYBLOB.FlushStream<Stream>(this.InnerStream, 938, 928);
				}
			}

			public virtual void Close()
			{
				IdeaEncryptor.FlushStream<Stream>(this.InnerStream, 215, 'Ñ');
				this.InnerStream.Close();
			}

			internal static TimeZone GetLocalTimeZone(char key1, short key2)
			{
				return TimeZone.CurrentTimeZone;
			}
		}
}
