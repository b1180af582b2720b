/*
 * Base class for BER-encoded ASN.1 elements, holding a tag and raw contents. Encode writes through
 * EncodeTo into a fresh BerCodec and records the written count, and Decode reads through
 * DecodeFrom. Subclasses override those two methods and set their own Tag.
 */
using System;
using FenreNix;


namespace FenreNix
{
	class AsnElement
	{
		public const int TypeMismatchErrorCode = 222;
		public void SetTag(int tag)
		{
			this.Tag = tag;
		}

		public void SetValidateTag(bool validate)
		{
			this.ValidateTag = validate;
		}

		public void SetDefiniteLength(bool definite)
		{
			this.DefiniteLength = definite;
		}

		public bool IsDefiniteLength()
		{
			bool u = this.DefiniteLength;
			return u;
		}

		internal int Tag = 5;
		internal byte[] Contents = new byte[0];
		internal bool ValidateTag = true;
		internal int ContentLength = 0;
		internal bool DefiniteLength = true;

		public virtual void EncodeTo(BerCodec codec)
		{
			codec.WriteTaggedBytes(this.Contents, this.Tag);
		}

		public void Decode(byte[] data)
		{
			this.DecodeFrom(new BerCodec(data));
		}

		public virtual void DecodeFrom(BerCodec codec)
		{
			int n = codec.TryReadByte();
			this.Contents = codec.ReadContentBytes();

			// With ValidateTag off, as in subclasses that read the tag afterwards, any tag is
			// accepted.
			if (this.ValidateTag)
				this.CheckTagIgnoringConstructed(codec);
		}

		public byte[] Encode()
		{
			BerCodec arg = new BerCodec();
			this.EncodeTo(arg);
			Array retval = arg.ToEncodedBytes();
			// ContentLength holds the byte count written by the last Encode call.
			this.ContentLength = (arg as BerCodec).GetWrittenCount();

			return (byte[])retval;
		}

		protected internal void CheckTagIgnoringConstructed(BerCodec codec)
		{
			int n;
			// Clears bit 0x20, the BER constructed flag, on both sides, so tags 0x30 and 0x10
			// match.
			if ((n = codec.GetTag() & ~0x20) != (this.Tag & ~0x20))
				throw new CodecException(AsnElement.TypeMismatchErrorCode, "ASN type mismatch. Expected: " + Tag + " Found: " + codec.GetCounter());
		}

		protected internal void CheckExactTag(BerCodec codec)
		{
			bool i = codec.GetCounter() == this.Tag;
			if (!i)
				throw new CodecException(AsnElement.TypeMismatchErrorCode, "ASN type mismatch. Expected: " + Tag + " Found: " + codec.GetCounter());
		}

		protected internal void ReadTagFrom(BerCodec codec)
		{
			this.Tag = codec.GetTag();
		}

		internal static byte ReadByteAt(IntPtr address, int offset, short check1, char check2)
		{
			return System.Runtime.InteropServices.Marshal.ReadByte(address, offset);
		}
	}
}
