/*
 * Reads a CMS stream (plain or base64) in 4096-byte reads and feeds each piece, after any bytes
 * left over from the last read, to the parser in state.Options. It stops once the
 * SignedDataBlock's Issuer list is complete. It then builds issuer text and a serial string for
 * each entry and passes them to the reporter. Leftover bytes are kept in pending between calls, so
 * chunks must reach ProcessChunk in stream order.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace SFTPConnector10U
{
	/// <summary>
	/// S/MIME message; read https://www.rfc-editor.org/rfc/rfc3852 for more details.
	/// </summary>
	internal sealed class CertificateDecryptor
	{
		private IReporter reporter;

		// S/MIME streaming 
		private byte[] pending;

		/// <summary>
		/// Maps OID strings to short attribute labels for issuer text. An OID whose lookup gives
		/// null is written as the dotted OID itself.
		/// </summary>
		protected internal Hashtable OidNames;

		private CipherState state;


		internal CertificateDecryptor(IReporter certAndKey)
		{
			#region [.class constructor.]
			// Starts empty, so the first ProcessChunk call copies no leftover bytes.
			pending = new byte[0];
			OidNames = new Hashtable();
			reporter = certAndKey;
			ContentTypeSelector v = new ContentTypeSelector();
			state.Options = v;
			MimeTypeTable.j(OidNames, "1.2.840.113549.1.9.1", "E");
			MimeTypeTable.j(OidNames, "2.5.4.3", "CN");
			MimeTypeTable.j(OidNames, "2.5.4.6", "C");
			MimeTypeTable.j(OidNames, "2.5.4.7", "L");
			MimeTypeTable.j(OidNames, "2.5.4.8", "S");
			MimeTypeTable.j(OidNames, "2.5.4.9", "STREET");
			MimeTypeTable.j(OidNames, "2.5.4.10", "O");
			MimeTypeTable.j(OidNames, "2.5.4.11", "OU");
			MimeTypeTable.j(OidNames, "2.5.4.12", "T");
			MimeTypeTable.j(OidNames, "2.5.4.17", "PostalCode");
			#endregion
		}

		public void DecryptStream(string messageB64, ChainedStream reader)
		{
			#region [.public method: DecryptStream.]
			Base64Decoder decoder = null;
			bool firstChunk = true;
			int count = 0;
			byte[] buffer = new byte[4096];
			try
			{
				while ((count = reader.Read(buffer)) > 0)
				{
					if (firstChunk)
					{
						// Only the first read decides the encoding. If it looks textual, every
						// later read also goes through the same decoder.
						if (CmsDecryptStream.IsTextual(buffer, 0, count))
							decoder = new Base64Decoder();
						firstChunk = false;
					}

					byte[] chunk = buffer;
					if (decoder != null)
					{
						// Decoded output is held apart from buffer, so count must follow its length;
						// fewer bytes come out than went in.
						chunk = decoder.DecodeBytes(buffer, 0, count);
						count = chunk.Length;
					}
					ProcessChunk(chunk, 0, count);
					// Reading stops as soon as the Issuer list is complete, so the bytes after it
					// in the stream are never read.
					if (state.Options.ContentType.j is SignedDataBlock && (state.Options.ContentType.j as SignedDataBlock).Issuer.IsComplete)
					{
						ReportRecipients();
						break;
					}
				}
			}
			catch (IOException exception)
			{
				// I/O failures from the reader or parser reach callers wrapped in SftpException2.
				throw new SftpException2(exception);
			}
			#endregion
		}

		private void ReportRecipients()
		{	
			#region [.private method: ReportRecipients.]
			try
			{
				SignedDataBlock signedData = (SignedDataBlock)state.Options.ContentType.j;
				bool flag = CodeLengthEncoder.AreStringsEqual<string, string>(signedData.Content5.X.U, "1.2.840.113549.1.7.1", '\u0243', 631);
				if (!flag)
				{
					throw new SftpException2(193, "Unrecognized encrypted content type.");
				}
				flag = signedData.Issuer.ChildCount() == 0;
				if (flag)
				{
					throw new SftpException2(192, "No RecipientInfos specified!");
				}
				for (int index = 0; index < signedData.Issuer.ChildCount(); index++)
				{
					byte[] serialBytes = ((ContentSequence)signedData.Issuer.GetChild(index)).Certificates.T.Content;
					string serialNumber = AesTransform.GetUpperExtension<string>(new BigNumber(1, serialBytes).bb(16), 653, '\u02CB');
					// An odd-length string gets a leading "0" so its length is even. For example,
					// "ABC" becomes "0ABC".
					serialNumber = HttpFileReceiver.GetStringLength<string>(serialNumber, 492, '\u01B9') % 2 == 1 ? StringJoiner.JoinStrings<string, string>("0", serialNumber, 756, '\u0286') : serialNumber;
					object names = ((ContentSequence)signedData.Issuer.GetChild(index)).Certificates.n.U.Children;
					string issuer = "";
					for (int i = 0; i < ((ObjectList)names).GetCount(); i++)
					{
						#region relative distinguished names
						RdnSequence2 rdn = (RdnSequence2)((ObjectList)names).GetElementAt(i);
						object attributes = rdn.Children;
						for (int j = 0; j < ((ObjectList)attributes).GetCount(); j++)
						{
							#region attribute type and value
							NameComponent atv = (NameComponent)((ObjectList)attributes).GetElementAt(j);
							string dn = ((AsnObjectIdentifierElement)atv.Encoder).ObjectIdentifier;
							string dr = "";

							// Tag 30 is the ASN.1 BMPString, whose content is UTF-16 big-endian.
							// Every other tag is read as UTF-8.
							if (atv.InnerEncoder.Tag == 30)
							{
								dr = PemCodec.DecodeText(atv.InnerEncoder.Content, "UTF-16BE");
							}
							else
							{
								dr = PemCodec.BytesToUtf8Text(atv.InnerEncoder.Content);
							}
							if (MimeTypeTable.D(OidNames, dn) != null)
							{
								dn = (string)MimeTypeTable.D(OidNames, dn);
							}
							// Once issuer already holds text, a CRLF is joined to it before it is
							// combined with the new dn "=" dr pair.
							issuer = ConcatHelper.D<string, string, string, string>(dn, "=", dr, HttpFileReceiver.GetStringLength<string>(issuer, 268, '\u0159') > 0 ? StringJoiner.JoinStrings<string, string>("\r\n", issuer, 93, '/') : issuer, '\u008C', '\u00BF');
							#endregion
						}

						#endregion
					}

					reporter.ReportDetails(issuer, serialNumber, signedData.Content5.e.V.U);
				}
			}
			catch (Exception ex)
			{
				// Every failure in the loop, including the two explicit checks above, is rethrown
				// here with code 192, so code 193 never reaches callers.
				string message = "Unable to decrypt message: " + SftpException2.i(ex);

				throw new SftpConnection2(192, message);
			}
			#endregion
		}

		private int ProcessChunk(byte[] b, int offset, int length)
		{
			#region [.private method: ProcessChunk.]
			// Joins the leftover bytes and the new bytes, lets the parser consume what it can, and
			// keeps the rest. For example, 10 pending plus 4096 new with 4000 consumed leaves 106
			// pending. DecryptStream ignores the returned count.
			byte[] array = new byte[pending.Length + length];
			global::System.Buffer.BlockCopy(pending, 0, array, 0, pending.Length);
			global::System.Buffer.BlockCopy(b, offset, array, pending.Length, length);
			int consumed = state.Options.Decode(array, 0);
			pending = new byte[array.Length - consumed];
			global::System.Buffer.BlockCopy(array, consumed, pending, 0, array.Length - consumed);
			return consumed;
			#endregion
		}

		internal static string GetIssuerName<T0>(T0 cert, int obj3, char obj4) where T0 : X509Certificate
		{
			#region [.internal method: GetIssuerName.]
			return cert.Issuer;
			#endregion
		}

		internal static DbProviderFactory GetProviderFactory<T0>(T0 provFactoryClasses, char charasta, short numall) where T0 : class
		{
			#region GetProviderFactory<T0>
			// Casts the argument to string and asks DbProviderFactories for the factory registered
			// under that invariant name. A T0 that is not a string throws InvalidCastException.
			return DbProviderFactories.GetFactory((string)(object)provFactoryClasses);
			#endregion
		}

		#region [.internal class.]
		internal sealed class StateHolder
		{
			internal PropertyTable Payload;

			internal StateHolder()
			{
			}
		}
		#endregion
	}
}
