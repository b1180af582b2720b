/*
 * Presents a ByteSink as a write-only Stream: Write, WriteByte and Flush go straight to the sink,
 * while reading, seeking, Length and Position throw NotSupportedException. Close and Dispose close
 * the sink and drop the reference, so they must come after all writes. The class also carries
 * static helpers that import DSA parameters into a key, create an ASP.NET application host, and
 * join four strings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Web.Hosting;

namespace FenreNix
{
	internal class WriteOnlyStream : Stream
	{
		/// <summary>
		/// Set by the constructor and cleared on Close or Dispose; Flush, Write and WriteByte all
		/// rely on it being non-null.
		/// </summary>
		private ByteSink sink;

		internal WriteOnlyStream(ByteSink sink)
		{
			this.sink = sink;
		}

		public override bool CanRead
		{
			get
			{
				bool flag = false;
				return flag;
			}
		}

		public override bool CanSeek
		{
			get
			{
				bool flag = false;
				return flag;
			}
		}

		public override bool CanWrite
		{
			get
			{
				bool flag = true;
				return flag;
			}
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException("Length property not supported.");
			}
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException("Position property not supported.");
			}
			set
			{
				throw new NotSupportedException("Position property not supported.");
			}
		}

		public override void Close()
		{
			// Clearing the field makes a repeated Close, or a Dispose after Close, skip the sink,
			// so it is closed at most once.
			bool flag = this.sink != null;
			if (flag)
			{
				this.sink.Close();
				this.sink = null;
			}
		}

		protected override void Dispose(bool flag)
		{
			bool flag2 = this.sink != null;
			if (flag2)
			{
				this.sink.Close();
				this.sink = null;
			}
			// Runs even when the sink was already closed.
			base.Dispose(flag);
		}

		public override void Flush()
		{
			this.sink.Flush();
		}

		public override int Read(byte[] array, int num, int num2)
		{
			throw new NotSupportedException("Reading not supported.");
		}

		public override int ReadByte()
		{
			throw new NotSupportedException("Reading not supported.");
		}

		public override long Seek(long num, SeekOrigin seekOrigin)
		{
			throw new NotSupportedException("Seeking not supported.");
		}

		public override void SetLength(long num)
		{
			throw new NotSupportedException("SetLength not supported.");
		}

		public override void Write(byte[] array, int num, int num2)
		{
			// Offset and count go through unchecked, so the sink sees exactly what the caller
			// passed.
			this.sink.Write(array, num, num2);
		}

		public override void WriteByte(byte num)
		{
			// The byte widens to an int in 0..255 to match the sink's signature.
			this.sink.WriteByte((int)num);
		}

		internal static void ImportDsaParameters<T0>(T0 key, DSAParameters parameters, int unused1, int unused2) where T0 : DSA
		{
			key.ImportParameters(parameters);
		}

		internal static object CreateHost<T0, T1, T2>(T1 hostType, T2 virtualDir, T0 physicalDir, char unused1, short unused2) where T0 : class where T1 : Type where T2 : class
		{
			// The double casts throw InvalidCastException unless virtualDir and physicalDir are
			// really strings.
			object host = ApplicationHost.CreateApplicationHost((Type)hostType, (string)(object)virtualDir, (string)(object)physicalDir);
			return host;
		}

		internal static string ConcatStrings<T0, T1, T2, T3>(T3 first, T1 second, T0 third, T2 fourth, int unused1, char unused2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			// Each argument must be a string or null, or its cast throws; string.Concat turns null
			// into empty text.
			return string.Concat((string)(object)first, (string)(object)second, (string)(object)third, (string)(object)fourth);
		}

		internal sealed class Placeholder
		{
			internal Placeholder()
			{
			}
		}
	}
}
