/*
 * OBJECT IDENTIFIER element (tag 6) that keeps its value as a dotted string in Oid. After
 * decoding, DecodeComponents turns the content into arcs and FormatComponents joins them with
 * dots. Writing hands Oid back to the codec.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Globalization;
using QuadeRix;

namespace QuadeRix
{
	internal class ObjectIdentifierDecoder : BerElement
	{
		public ObjectIdentifierDecoder()
		{
			this.tag = 6;
		}

		public override void WriteTo(BerCodec encoder)
		{
			encoder.WriteObjectIdTagged(this.Oid, this.tag);
		}

		protected internal override void OnDecoded()
		{
			this.Oid = ObjectIdentifierDecoder.FormatComponents(this.DecodeComponents());
		}

		/// <summary>
		/// Each subidentifier is base-128, and bit 0x80 marks that more bytes follow. Slot 0 is
		/// kept for the first arc, so decoded values start at slot 1. Example: 2A 86 48 yields 42
		/// and (6 &lt;&lt; 7) + 0x48 = 840, giving 1.2.840.
		/// </summary>
		private int[] DecodeComponents()
		{
			if (this.contentLength == 0)
			{
				throw new ConnectionException(446, "Error decoding.");
			}
			int count = 1;
			int[] components = new int[255];
			int index = 0;
			int remaining = this.contentLength;
			while (remaining > 0)
			{
				long value = 0L;
				int octet;
				do
				{
					if (remaining <= 0 || index >= this.content.Length)
					{
						throw new ConnectionException(446, "Error decoding.");
					}
					octet = (int)this.content[index++] & 255;
					// Rejects a value whose top seven of 32 bits are already set, because one more
					// seven-bit shift would not fit in 32 bits.
					if ((value & 4261412864L) != 0L)
					{
						throw new ConnectionException(446, "Error decoding: subidentifier too loong.");
					}
					value = (value << 7) + ((long)octet & -129L);
					remaining--;
				}
				while ((octet & 128) != 0);
				// At most 254 subidentifiers fit, since slot 0 is reserved.
				if (count == 255)
				{
					throw new ConnectionException(446, "Error decoding: MaxObjID value (" + 255.ToString(CultureInfo.InvariantCulture) + ") has been reached.");
				}
				components[count++] = (int)value;
			}
			int[] result = new int[count];
			Array.Copy(components, 0, result, 0, count);
			// The first encoded value packs two arcs as X*40+Y. Example: 42 gives 1.2. Values of
			// 80 or more give first arc 2 with the remainder (n-80) in the second arc.
			long first = (long)result[1];
			result[0] = (first >= 80L) ? 2 : (int)(first / 40L);
			result[1] = (first >= 80L) ? (int)(first - 80L) : (int)(first % 40L);
			return result;
		}

		private static string FormatComponents(int[] comp)
		{
			int count = comp.Length;
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < count; i++)
			{
				// The 0xFFFFFFFF mask prints each arc as an unsigned value.
				builder.Append(0xFFFFFFFFL & (long)comp[i]);
				if (i < count - 1)
				{
					builder.Append('.');
				}
			}
			object result = builder.ToString();
			return (string)result;
		}

		internal string Oid;

		/// <summary>The dotted identifier, as some callers name it.</summary>
		internal string Value
		{
			get { return this.Oid; }
			set { this.Oid = value; }
		}

		internal string b
		{
			get { return this.Oid; }
			set { this.Oid = value; }
		}
	}
}
