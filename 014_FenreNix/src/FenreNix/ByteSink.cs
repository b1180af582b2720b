using System;
using System.IO;

namespace FenreNix
{
	/// <summary>
	/// The byte stream of this part's codecs and archives, read and written in the Java manner: a
	/// read at the end returns -1. The base reads and writes the .NET stream wrappedStream when a subclass
	/// sets one; subclasses override what they serve. ByteStream is another name of this class.
	/// </summary>
	internal class ByteSink
	{
		protected internal Stream wrappedStream;

		/// <summary>
		/// A byte sink that reads and writes the given stream.
		/// </summary>
		/// <summary>
		/// The .NET stream the sink reads and writes.
		/// </summary>
		public static explicit operator Stream(ByteSink sink) {
			return sink.wrappedStream;
		}

		public static explicit operator ByteSink(Stream stream) {
			ByteSink sink = new ByteSink();
			sink.wrappedStream = stream;
			return sink;
		}

		public virtual int ReadByte() {
			byte[] one = new byte[1];
			return Read(one, 0, 1) <= 0 ? -1 : one[0];
		}

		public virtual int Read(byte[] buffer, int offset, int length) {
			if (length == 0) return 0;
			int count = wrappedStream.Read(buffer, offset, length);
			return count == 0 ? -1 : count;
		}

		/// <summary>
		/// Moves count bytes on, or back where the stream can seek; returns how far it moved.
		/// </summary>
		public virtual long Skip(long count) {
			if (wrappedStream != null && wrappedStream.CanSeek) {
				long from = wrappedStream.Position;
				return wrappedStream.Seek(Math.Min(count, wrappedStream.Length - from), SeekOrigin.Current) - from;
			}
			byte[] buffer = new byte[(int) Math.Min(count, 4096L)];
			long skipped = 0;
			while (skipped < count) {
				int read = Read(buffer, 0, (int) Math.Min(buffer.Length, count - skipped));
				if (read <= 0) break;
				skipped += read;
			}
			return skipped;
		}

		public virtual long Seek(long count) {
			return Skip(count);
		}

		public virtual int Available() {
			return wrappedStream != null && wrappedStream.CanSeek ? (int) Math.Min(int.MaxValue, wrappedStream.Length - wrappedStream.Position) : 0;
		}

		public virtual int NextValue() {
			return ReadByte();
		}

		public virtual void WriteByte(int value) {
			Write(new byte[] { (byte) value }, 0, 1);
		}

		public virtual void WriteAll(byte[] buffer) {
			Write(buffer, 0, buffer.Length);
		}

		public virtual void Write(byte[] buffer, int offset, int length) {
			wrappedStream.Write(buffer, offset, length);
		}

		public virtual void WriteData(byte[] buffer, int offset, int length) {
			Write(buffer, offset, length);
		}

		/// <summary>
		/// Skips count bytes, as Skip(long); a writing stream may give it another meaning.
		/// </summary>
		public virtual void Skip(int count) {
			Skip((long) count);
		}

		public virtual void Flush() {
			if (wrappedStream != null) wrappedStream.Flush();
		}

		public virtual void Close() {
			if (wrappedStream != null) wrappedStream.Close();
		}

		public virtual void Close2() {
			Close();
		}

		public int ReadBuffer(byte[] buffer) { return Read(buffer, 0, buffer.Length); }

		public void Write(int value) { WriteByte(value); }

		public void Write(long value) { WriteByte((int) value); }

		public Stream BaseStream { get { return wrappedStream; } }

		public object Inner { get { return wrappedStream; } }

		public bool CanSeek() { return wrappedStream != null && wrappedStream.CanSeek; }

		public long GetPosition() { return wrappedStream.Position; }

		public long GetLength() { return wrappedStream.Length; }

		internal static char D<T0>(T0 text, int index, int key1, char key2) where T0 : class {
			return ((string) (object) text)[index];
		}

		internal static char CharAt<T0>(T0 text, int index, int key1, char key2) where T0 : class {
			return ((string) (object) text)[index];
		}

		internal sealed class StreamState
		{
			internal EntryContext O;
		}
	}
}
