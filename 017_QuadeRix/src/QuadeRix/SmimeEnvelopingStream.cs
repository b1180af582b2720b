using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;

namespace QuadeRix
{
	/// <summary>
	/// Reads an S/MIME encryption (application/pkcs7-mime; smime-type=enveloped-data): the headers
	/// and the whole inner layer, enveloped for each recipient certificate with the content
	/// encryption algorithm given by its OID (and key size in bits, 0 for the algorithm's own).
	/// </summary>
	internal sealed class SmimeEnvelopingStream : StreamWrapper
	{
		internal SmimeEnvelopingStream(StreamWrapper source, string headers, byte[][] recipients, int count, string algorithmOid, int keySize)
			: base(new System.IO.MemoryStream(Envelope(new ListClearer(source, headers, 0), recipients, count, algorithmOid, keySize)))
		{
		}

		private static byte[] Envelope(StreamWrapper source, byte[][] recipients, int count, string algorithmOid, int keySize)
		{
			System.IO.MemoryStream content = new System.IO.MemoryStream();
			byte[] chunk = new byte[65536];
			int read;
			while ((read = source.Read(chunk)) > 0)
			{
				content.Write(chunk, 0, read);
			}
			try
			{
				CmsEnvelopedDataGenerator generator = new CmsEnvelopedDataGenerator();
				X509CertificateParser parser = new X509CertificateParser();
				for (int i = 0; i < count; i++)
				{
					generator.AddKeyTransRecipient(parser.ReadCertificate(recipients[i]));
				}
				CmsProcessableByteArray data = new CmsProcessableByteArray(content.ToArray());
				CmsEnvelopedData enveloped = keySize > 0 ? generator.Generate(data, algorithmOid, keySize) : generator.Generate(data, algorithmOid);
				return enveloped.GetEncoded();
			}
			catch (System.Exception ex)
			{
				throw new ConnectionException(ex);
			}
		}
	}
}
