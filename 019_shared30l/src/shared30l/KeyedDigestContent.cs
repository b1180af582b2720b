/*
 * Encodes a SEQUENCE (tag 48) of Content2 followed by the Digest octet string. Decoding reads the
 * same two members in the same order from a duplicate of the input, then requires the end of
 * contents. Its static helpers set a keyed hash algorithm's Key, call ToString, and read
 * HttpRequest fields, each gated on key XOR check.
 */
namespace shared30l
{
	internal class KeyedDigestContent : Asn1Object
	{
		internal CertChainInterop Content2 = new CertChainInterop();
		internal Asn1OctetString Digest = new Asn1OctetString();
		public KeyedDigestContent() : base()
		{
			Tag = 48;
		}
		public override void Encode(AsnStream output)
		{
			AsnStream inner = new AsnStream();
			Content2.Encode(inner);
			Digest.Encode(inner);
			inner.SetTag(Tag);
			output.WriteRaw(inner.BuildBytes(), inner.GetDefiniteMode(), inner.GetBytesWritten(), inner.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream inner = input.Duplicate();
			CheckTagExact(inner);
			Content2.DecodeFrom(inner);
			Digest.DecodeFrom(inner);
			inner.ReadEndOfContents();
		}

		internal static void SetHashKey(System.Security.Cryptography.KeyedHashAlgorithm algorithm, byte[] hashKey, int key, int check)
		{
			while ((check ^ key) != 62)
			{
			}
			// Setting Key replaces the secret used by the keyed hash; the array passed in becomes
			// the key for later hashing.
			algorithm.Key = hashKey;
		}

		internal static string ToText(object value, int key, int check)
		{
			while ((check ^ key) != 71)
			{
			}
			return value.ToString();
		}

		/// <summary>
		/// An XOR of 95 gives UserHostName, 96 HttpMethod, 97 PathInfo and 98 PhysicalPath. Other
		/// values keep the loop running.
		/// </summary>
		internal static string GetRequestField(System.Web.HttpRequest request, int key, int check)
		{
			for (;;)
			{
				switch (check ^ key)
				{
				case 95:
					return request.UserHostName;

				case 96:
					return request.HttpMethod;

				case 97:
					return request.PathInfo;

				case 98:
					return request.PhysicalPath;
				}
			}
		}

		internal static string GetRequestType(System.Web.HttpRequest request, int key, int check)
		{
			while ((check ^ key) != 19)
			{
			}
			return request.RequestType;
		}
	}
}
