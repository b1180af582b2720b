using System;
using System.Runtime.InteropServices;

namespace SmtpOpsu
{
	/// <summary>
	/// A PKCS#12 certificate bag: the certificate type identifier followed by the certificate's
	/// bytes wrapped in context tag 160. Also holds the flag and span records and the helpers
	/// the SmtpOpsu files call on it.
	/// </summary>
	internal sealed class ContentTypeEncoder : AsnElement
	{
		internal AsnBase ObjectId = new AsnBase();
		internal OptionalTaggedValue Extension = new OptionalTaggedValue(160);

		public ContentTypeEncoder() : base()
		{
			base.ActualTag = 48;
		}

		public override void Encode(Asn1Codec data)
		{
			Asn1Codec vData = new Asn1Codec();
			ObjectId.Encode(vData);
			Extension.Encode(vData);
			vData.SetIdentifier(ExpectedTag);
			data.WriteEncoded(vData.BuildEncoding());
		}

		protected internal override int Decode(byte[] data, int count)
		{
			count = ObjectId.ReadFrom(data, count);
			if (!ObjectId.IsComplete)
			{
				return count;
			}
			count = Extension.ParseWithField(data, count, new KeyFrame());
			if (!Extension.IsComplete)
			{
				return count;
			}
			return this.SkipEndOfContent(data, count);
		}

		/// <summary>
		/// An input value such as "true" or "FALSE" as a boolean.
		/// </summary>
		internal static bool PathExists<T0>(T0 value, int guard1, int guard2) where T0 : class
		{
			return Convert.ToBoolean((string)(object)value);
		}

		/// <summary>
		/// The system store name the store enumeration hands back.
		/// </summary>
		internal static string ReadPointerString(IntPtr pointer, char guard1, char guard2)
		{
			return Marshal.PtrToStringUni(pointer);
		}

		internal sealed class FlagHolder
		{
			internal bool IsSet;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct BufferSpan
		{
			internal int Start;
			internal int Length;
			internal int Index;
			internal int Count;
		}
	}
}
