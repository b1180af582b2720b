/*
 * Wraps single primitive values for a BER stream. Each element class fixes its tag in both
 * constructors, writes its byte payload through the stream, and on decode reads the content before
 * checking the tag through the base class. The payload fields start as empty arrays, so a
 * default-constructed element encodes with zero content bytes. The file also holds a generic
 * helper that forwards to NTLM message decryption. It also holds a ByteStream subclass whose J
 * method may call V on its context before returning hashFactory.W(8).
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SyleNia
{
	internal sealed class CryptoValue : AsnElementBase
	{
		public CryptoValue()
		{
			base.Tag = 12;
		}
		
		public CryptoValue(byte[] P)
		{
			base.Tag = 12;
			this.Blob = P;
		}
		
		/// <summary>
		/// Writes Blob unchanged under the current Tag, so a tag changed after construction is the
		/// one that goes on the wire.
		/// </summary>
		public override void Encode(BerStream BG)
		{
			BG.WriteTaggedBytes(this.Blob, this.Tag);
		}
		
		public override void Decode(BerStream ol)
		{
			// Content is read before the tag check, so Blob already holds the new bytes when
			// CheckTag runs.
			this.Blob = ol.ReadContent();
			base.CheckTag(ol);
		}
		
		[StructLayout(LayoutKind.Auto)]
		internal struct CertEntry
		{
			internal string Name;
			internal string Path;
			internal string Subject;
			internal bool IsSigned;
			internal nsoftware.Sys.Internal.Public.SecHandle Handle;
		}
		
		/// <summary>
		/// Passes a, b, c and d to SystemNTLM.DecryptMessage and casts its result to a byte array;
		/// d goes by reference so the callee can change the caller's flag.
		/// </summary>
		internal static byte[] DecryptBuffer<T0>(T0 a, byte[] b, int c, ref bool d, short e, int f) where T0 : nsoftware.Sys.Internal.Public.SecHandle
		{
			return (byte[]) nsoftware.Sys.Internal.Public.SystemNTLM.DecryptMessage(a, b, c, ref d);
		}
		
		internal byte[] Blob = new byte[0];
	}
	
	internal sealed class ByteArrayValue : AsnElementBase
	{
		public ByteArrayValue()
		{
			base.Tag = 4;
		}
		
		public ByteArrayValue(byte[] k)
		{
			base.Tag = 4;
			this.Data = k;
		}
		
		public override void Encode(BerStream z)
		{
			// Switches the stream to indefinite length, then writes the tag and Data bytes.
			z.SetDefiniteLength(false);
			z.WriteTaggedBytes(this.Data, this.Tag);
		}
		
		public override void Decode(BerStream ch)
		{
			this.Data = ch.ReadContent();
			base.CheckTag(ch);
		}
		
		internal byte[] Data = new byte[0];
		internal static int[] LookupTable;
	}
	
	internal sealed class ParsedDateValue : AsnElementBase
	{
		public ParsedDateValue()
		{
			base.Tag = 3;
		}
		
		public ParsedDateValue(byte[] c)
		{
			base.Tag = 3;
			this.Content = c;
		}
		
		public override void Encode(BerStream kw)
		{
			// Unlike the other elements here, Content goes through the stream's bit-string writer
			// rather than WriteTaggedBytes.
			kw.WriteBitString(this.Content, this.Tag);
		}
		
		public override void Decode(BerStream U)
		{
			this.Content = U.ReadBitString();
			base.CheckTag(U);
		}
		
		internal static DateTime ParseExactDate<T0, T1>(T1 str, string[] formats, T0 provider, DateTimeStyles style, short a120, short b120) where T0 : IFormatProvider where T1 : class
		{
			// The as-cast yields null when str is not a string, and that null is what ParseExact
			// receives.
			return (DateTime) DateTime.ParseExact(str as string, formats, (System.IFormatProvider) provider, (System.Globalization.DateTimeStyles) style);
		}
		
		internal byte[] Content = new byte[0];
	}
	
	internal sealed class ConnectionWrapper : ByteStream
	{
		public ConnectionWrapper(HashFactory jh, CharLookupB jy)
		{
			this.hashFactory = null;
			this.layoutHolder.Context = jy;
			this.hashFactory = jh;
		}
		
		public override int J()
		{
			int num;
			// When N() returns true, the context's V() runs first; either way the result comes
			// from W(8) on hashFactory.
			if (this.hashFactory.N())
			{
				this.layoutHolder.Context.V();
			}
			num = this.hashFactory.W(8);
			return num;
		}
		
		private HashFactory hashFactory;
		private HttpHeaderConfigurator.AutoLayoutHolder layoutHolder;
	}
}
