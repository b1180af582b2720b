namespace QuadeRix
{
	/// <summary>
	/// One certificate read from its encoding (bytes, or PEM/base-64 text) for JsonParser's SSL
	/// outputs and certificate match: its encoding, validity dates, issuer, serial number and
	/// subject, MD5 and SHA-1 thumbprints and public key, as CertificateRecord gives them.
	/// </summary>
	internal sealed class KeyStoreClient2 : System.IDisposable
	{
		private CertificateRecord certificate = new CertificateRecord();

		public void SendBytes(byte[] data)
		{
			certificate = new CertificateRecord(data);
		}

		public void SendText(string text)
		{
			certificate = new CertificateRecord(EncodingHelper.EncodeDefault(text));
		}

		public byte[] ReadBytes()
		{
			return certificate.GetExportData();
		}

		/// <summary>The date the certificate is valid from.</summary>
		public string ReadString()
		{
			return certificate.GetValidFromText();
		}

		public string ReadAlternate()
		{
			return certificate.GetIssuerText();
		}

		public string ReadNode()
		{
			return certificate.GetSerialNumber();
		}

		/// <summary>The date the certificate expires.</summary>
		public string ReadObject()
		{
			return certificate.GetValidToText();
		}

		public string ReadDescription()
		{
			return certificate.GetSubjectName();
		}

		public string ReadEnumerableText()
		{
			return CertificateCodec.ComputeHashString("MD5", certificate.GetCertBytes());
		}

		public string ReadEquatable()
		{
			return CertificateCodec.ComputeHashString("SHA1", certificate.GetCertBytes());
		}

		/// <summary>The public key as PEM text.</summary>
		public string ReadChars()
		{
			return certificate.GetStoreText();
		}

		public void Dispose()
		{
			certificate.Dispose();
		}

		/// <summary>Calls an asynchronous operation's callback, if it has one, with its result; the last two arguments are not used.</summary>
		internal static void C<T0, T1>(T1 callback, T0 result, int key1, int key2) where T0 : System.IAsyncResult where T1 : System.Delegate
		{
			System.AsyncCallback handler = callback as System.AsyncCallback;
			if (handler != null)
			{
				handler(result);
			}
		}
	}
}
