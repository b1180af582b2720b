/*
 * Holds elements for time strings and raw octets. TimestampValue turns its Timestamp string into
 * bytes through ByteArrayHelper on encode and back on decode. It keeps whatever tag byte the
 * stream reports, and EncodeToBytes fills the value from the UTC clock and picks tag 23 or 24 by
 * the string's length. BinaryValue carries a byte payload under tag 4 with a read-then-check
 * decode. The nested state classes and struct only hold fields here.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SyleNia
{
	internal sealed class TimestampValue : AsnElementBase
	{
		public TimestampValue()
		{
			base.Tag = 23;
		}
		
		public TimestampValue(string g)
		{
			base.Tag = 23;
			this.Timestamp = g;
		}
		
		public override void Encode(BerStream kF)
		{
			kF.WriteTaggedBytes(ByteArrayHelper.xE(this.Timestamp), this.Tag);
		}
		
		public override void Decode(BerStream ac)
		{
			this.Timestamp = ByteArrayHelper.xc(ac.ReadContent());
			// The tag is not checked but copied from the stream, so a value read under either time
			// tag keeps that tag when encoded again.
			this.Tag = ac.GetTagByte();
		}
		
		/// <summary>
		/// Uses two-digit years before 2050 and four-digit years from 2050 on; for example 4 March
		/// 2031 05:06:07 UTC gives 310304050607Z, which is 13 characters.
		/// </summary>
		private static string FormatCurrentTime()
		{
			string shortForm = DateTime.UtcNow.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z";
			string longForm = DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "Z";
			if (DateTime.UtcNow.Year >= 2050)
			{
				return longForm;
			}
			return shortForm;
		}
		
		public void EncodeToBytes()
		{
			this.Timestamp = TimestampValue.FormatCurrentTime();
			// Only the two-digit form is 13 characters (12 digits plus Z); the four-digit form is
			// 15, which selects tag 24.
			if (this.Timestamp.Length != 13)
			{
				this.Tag = 24;
				return;
			}
			
			this.Tag = 23;
		}
		
		internal string Timestamp = "";
		
		internal sealed class LoaderState
		{
			internal PathNode Owner;
			internal string Name;
			
			internal LoaderState()
			{
			}
		}
		
		internal sealed class DecoderState
		{
			internal bool[] flags;
			internal char[] chars;
			internal char[] digits;
			internal char[] symbols;
			internal int[] offsets;
			internal int[] table;
			internal int[] widths;
			internal IBlockWriter state;
			internal int position;
			internal int count;
			internal int length;
			internal int index;
			internal ByteStream node;
			internal int[] weights;
			
			internal DecoderState()
			{
			}
		}
	}
	
	internal class BinaryValue : AsnElementBase
	{
		public BinaryValue()
		{
			base.Tag = 4;
		}
		
		public BinaryValue(byte[] a)
		{
			base.Tag = 4;
			this.Payload2 = a;
		}
		
		public override void Encode(BerStream g)
		{
			g.WriteTaggedBytes(this.Payload2, this.Tag);
		}
		
		public override void Decode(BerStream j)
		{
			this.Payload2 = j.ReadContent();
			base.CheckTag(j);
		}
		
		internal byte[] Payload2 = new byte[0];
		
		[StructLayout(LayoutKind.Auto)]
		internal struct PendingRecord
		{
			internal bool isReady;
			internal object state;
			internal byte[] payload;
			internal PacketBuffer firstSegment;
			internal bool isFinal;
			internal X509Certificate3 handler;
			internal bool isValid;
			internal string label;
			internal PacketBuffer secondSegment;
			internal byte[] checksum;
			internal long offset;
			internal IArchiveWriter owner;
		}
	}
}
