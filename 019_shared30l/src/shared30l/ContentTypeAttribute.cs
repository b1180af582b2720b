/*
 * Handles a SEQUENCE (tag 48) made of an object identifier followed by a value wrapped in tag 160.
 * Encode writes ContentType and then Signers. DecodeFrom reads the identifier first, because it
 * decides how the tagged value is read.
 */
using System;

namespace shared30l {
	internal sealed class ContentTypeAttribute : Asn1Object
	{
		internal ApplicationContextAccessor ContentType = new ApplicationContextAccessor();
		internal ObjectConcatenator Signers = new ObjectConcatenator(160);
		public ContentTypeAttribute() : base()
		{
			Tag = 48;
		}
		public override void Encode(AsnStream output)
		{
			AsnStream inner = new AsnStream();
			ContentType.Encode(inner);
			Signers.Encode(inner);
			inner.SetTag(Tag);
			output.WriteRaw(inner.BuildBytes(), inner.GetDefiniteMode(), inner.GetBytesWritten(), inner.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream inner = input.Duplicate();
			CheckTagExact(inner);
			ContentType.DecodeFrom(inner);
			ServiceException error = null;
			// Only 1.2.840.113549.1.9.22.1 is understood, and its value is decoded into a new
			// CryptoParameters octet string. Any other identifier leaves the value undecoded and
			// produces ServiceException 224. That exception is thrown only after ReadEndOfContents
			// has run.
			if (StringChecks.p(ContentType.Oid, ObjectIdentifiers.X509CertificateCert, 997, 902))
			{
				Signers.SetInnerAndDecode(inner, new CryptoParameters());
			}
			else
			{
				error = new ServiceException(224, CryptoParameters.ConcatStrings("Unrecognized Content-Type object identifier ", ContentType.Oid, 514, 541));
			}
			inner.ReadEndOfContents();
			if (error != null)
			{
				throw error;
			}
		}

		internal static string ResolvePathRoot(string path, int key, int check)
		{
			while ((check ^ key) != 48)
			{
			}
			return System.IO.Path.GetPathRoot(path);
		}
	}
}
