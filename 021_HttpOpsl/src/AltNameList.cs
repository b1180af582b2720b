/*
 * Holds a list of SubjectAltName children and encodes each one, in order, into a single buffer
 * wrapped with th (48). When decoding, CreateChild supplies a new SubjectAltName for every entry.
 * The class also carries a static helper that completes a WebRequest's asynchronous request-stream
 * call.
 */
using System;
using System.IO;
using System.Net;

namespace HttpOpsl
{
	internal sealed class AltNameList : Asn1Collection
	{
		public AltNameList()
		{
			th = 48;
		}

		public override void Encode(BerReader output)
		{
			BerReader inner = new BerReader();
			for (int i = 0; i < x.G(); i++)
			{
				// A child of any other type aborts the whole encode with error 222 before anything
				// is written to output.
				if (!(x.N(i) is SubjectAltName))
				{
					throw new HttpOpsException(222, "Type validation error in Extensions.");
				}
				((SubjectAltName)x.N(i)).Encode(inner);
			}
			inner.SetLength(th);
			output.WriteEncodedChunk(inner.EncodeChunk());
		}

		protected internal override AsnElement CreateChild()
		{
			return new SubjectAltName();
		}

		internal static Stream CompleteRequestStream<T0, T1>(T0 request, T1 result, short keyA, int keyB) where T0 : WebRequest where T1 : IAsyncResult
		{
			return request.EndGetRequestStream(result);
		}
	}
}
