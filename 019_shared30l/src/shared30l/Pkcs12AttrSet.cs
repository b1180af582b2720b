/*
 * Encodes a SET (tag 49) whose elements must all be PfxAttributeList objects. Encode throws
 * ServiceException 222 for any other element, before anything is written to the caller's stream.
 * DecodeFrom replaces Attributes with an empty list, then decodes PfxAttributeList elements, with
 * their own tag checks off, until the duplicated stream is exhausted. It finishes by checking the
 * end of contents. The static helpers read native strings, parse floats and expose sorted keys.
 */
using System;

namespace shared30l {
	internal sealed class Pkcs12AttrSet : Asn1Object
	{
		internal StringList Attributes = new StringList();
		public Pkcs12AttrSet() : base()
		{
			Tag = 49;
		}
		public void AddAttribute(PfxAttributeList attribute)
		{
			Asn1Object.AddOrIndexOf(Attributes, attribute, 630, 634);
		}

		public override void Encode(AsnStream output)
		{
			AsnStream inner = new AsnStream();
			for (int index = 0; index < Attributes.nU(); index++)
			{
				if (!(Attributes.N(index) is PfxAttributeList))
				{
					throw new ServiceException(222, "Type validation error in PKCS12AttrSet.");
				}
				((PfxAttributeList) (Attributes.N(index))).Encode(inner);
			}
			inner.SetTag(Tag);
			output.WriteRaw(inner.BuildBytes(), inner.GetDefiniteMode(), inner.GetBytesWritten(), inner.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream inner = input.Duplicate();
			CheckTagExact(inner);
			Attributes = new StringList();
			for (; !(inner.IsAtEnd()); )
			{
				PfxAttributeList attribute = new PfxAttributeList();
				attribute.SetValidateTag(false);
				attribute.DecodeFrom(inner);
				Asn1Object.AddOrIndexOf(Attributes, attribute, 826, 822);
			}
			inner.ReadEndOfContents();
		}

		/// <summary>
		/// An XOR of 49 reads an issuer through CertLib and 51 reads an extension identifier. An
		/// XOR of 50 copies a UTF-16 string from native memory with Marshal.PtrToStringUni. Other
		/// values keep the loop running.
		/// </summary>
		internal static string ReadNativeString(IntPtr handle, int key, int check)
		{
			for (;;)
			{
				switch (check ^ key)
				{
				case 49:
					return nsoftware.Sys.Internal.Public.CertLib.GetIssuer(handle);

				case 50:
					return System.Runtime.InteropServices.Marshal.PtrToStringUni(handle);

				case 51:
					return nsoftware.Sys.Internal.Public.CertLib.GetExtensionOid(handle);
				}
			}
		}

		/// <summary>
		/// float.Parse uses the current culture, so whether a comma or a point is the decimal
		/// separator depends on the thread's settings. Unparsable text throws FormatException.
		/// </summary>
		internal static float ParseFloat(string text, int key, int check)
		{
			while ((check ^ key) != 49)
			{
			}
			return float.Parse(text);
		}

		/// <summary>
		/// SortedList.Keys enumerates the keys in the list's sort order.
		/// </summary>
		internal static System.Collections.ICollection GetSortedKeys(System.Collections.SortedList list, int key, int check)
		{
			while ((check ^ key) != 39)
			{
			}
			return list.Keys;
		}
	}
}
