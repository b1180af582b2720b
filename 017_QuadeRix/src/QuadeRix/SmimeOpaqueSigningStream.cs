namespace QuadeRix
{
	/// <summary>
	/// Reads an opaque S/MIME signature (application/pkcs7-mime; smime-type=signed-data): the
	/// whole of the inner layer is read, and the PKCS#7 signed data carrying it and the signature
	/// over its digest is what this stream gives.
	/// </summary>
	internal sealed class SmimeOpaqueSigningStream : StreamWrapper
	{
		internal SmimeOpaqueSigningStream(ListClearer source, bool signedAttributes, bool includeCertificates, bool includeChain, int hashAlgorithm, CertificateRecord signer, CertificateRecord secondSigner)
			: base(new System.IO.MemoryStream(Sign(source, signedAttributes, includeCertificates, includeChain, hashAlgorithm, signer, secondSigner)))
		{
		}

		private static byte[] Sign(ListClearer source, bool signedAttributes, bool includeCertificates, bool includeChain, int hashAlgorithm, CertificateRecord signer, CertificateRecord secondSigner)
		{
			System.IO.MemoryStream content = new System.IO.MemoryStream();
			byte[] chunk = new byte[65536];
			int read;
			while ((read = source.Read(chunk)) > 0)
			{
				content.Write(chunk, 0, read);
			}
			return SmimeSigningStream.BuildSignedData(source.o(), signer, hashAlgorithm, signedAttributes, includeCertificates, includeChain, secondSigner, content.ToArray());
		}
	}
}
