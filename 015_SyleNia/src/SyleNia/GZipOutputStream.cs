/*
 * Writes a gzip member around the compressing base stream. OnFirstWrite emits the header. Every
 * WriteRange adds its bytes to a CRC-32 and to a running count, and OnFinishing appends both as
 * the footer. Name and Location must be set before the first write to appear in the header.
 */
using System;

namespace SyleNia
{
	internal sealed class GZipOutputStream : OutputStreamWrapper
	{
		internal long totalBytes;
		internal long modifiedTicks;

		private BufferPosition.HandleHolder crcHolder;
		private static byte[] GzipMagic;

		internal void SetModifiedTicks(long c)
		{
			// The input is divided by 1000, so 5,500 becomes 5.
			modifiedTicks = c / 1000L;
		}

		public void SetFileName(string c)
		{
			Name = c;
		}

		public string GetFileName()
		{
			return Name;
		}

		public void SetComment(string c)
		{
			Location = c;
		}

		public string GetComment()
		{
			return Location;
		}

		internal GZipOutputStream(ByteStream c, string f, IBlockWriter h)
		{
			modifiedTicks = 0;
			Name = "";
			Location = "";
			crcHolder.Handle = new Crc32();
			sink = new BufferedWriter(c, h);
			writer = new ZipStreamBase(sink);
			finished = false;
			totalBytes = 0;
		}

		public GZipOutputStream(ByteStream c) : this(c, "", (IBlockWriter) null)
		{
		}

		protected internal override void OnFirstWrite()
		{
			sink.Write(GzipMagic, 0, 2);
			sink.WriteByte(8);
			int c = 0;
			byte[] f;
			byte[] h;
			// Location is written first and gets flag 8, while Name is written second and gets
			// flag 16, matching the order in which a reader takes them.
			if (CharReader.GetStringLength<string>(Name, 124, '=') > 0)
			{
				c |= 16;
			}
			if (CharReader.GetStringLength<string>(Location, 331, '\u010A') > 0)
			{
				c |= 8;
			}
			sink.WriteByte(c);
			// When nothing has been set, a value is derived through TraceHelper.H,
			// TimeRecord.GetTicks and AttributeConverter.D.
			if (modifiedTicks == 0)
			{
				System.DateTime l = TraceHelper.H('\u026A', 610);
				SetModifiedTicks(AttributeConverter.D(TimeRecord.GetTicks(ref l, '9', 8)));
			}
			SetOption((int) (modifiedTicks & 0xFFFFFFFFL));
			// Next come an extra-flags byte of 0 and an operating-system byte of 255.
			sink.WriteByte(0);
			sink.WriteByte(255);
			if (CharReader.GetStringLength<string>(Location, 172, '\u00ED') > 0)
			{
				f = ByteArrayHelper.xE(Location);
				sink.Write(f, 0, f.Length);
				sink.WriteByte(0);
			}
			if (CharReader.GetStringLength<string>(Name, 672, '\u02E1') > 0)
			{
				h = ByteArrayHelper.xE(Name);
				sink.Write(h, 0, h.Length);
				sink.WriteByte(0);
			}
		}

		public override void WriteRange(byte[] c, int f, int h)
		{
			base.WriteRange(c, f, h);
			// The CRC and count cover the bytes as the caller gave them, before compression.
			crcHolder.Handle.Update(c, f, h);
			totalBytes += h;
		}

		protected internal override void OnFinishing()
		{
			SetOption((int) (crcHolder.Handle.GetValue() & 0xFFFFFFFFL));
			// Only the low 32 bits of the count are kept, so 5,368,709,120 bytes is written as
			// 1,073,741,824.
			SetOption((int) (totalBytes & 0xFFFFFFFFL));
		}

		static GZipOutputStream()
		{
			AsnResolverElement.RegisterResolver();
			GzipMagic = new byte[] { 31, 139 };
		}
	}
}
