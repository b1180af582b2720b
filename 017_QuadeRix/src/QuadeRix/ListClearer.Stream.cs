using System;
using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// The innermost layer of an outgoing S/MIME message (SmimeMessageProcessor.BuildMessage): the
	/// MIME headers followed by the content, read through while they are hashed with the message's
	/// hash algorithm (1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6 sha-512; 0 no hash). Once
	/// the end is read, o() is the digest the signature is made over and L() the MIC as the AS2
	/// sender keeps it (base64 text); with an async MDN directory set by QK, the MIC and the MDN
	/// options are then saved there under the message id, as the sender reads them back when the
	/// receipt comes.
	/// </summary>
	internal partial class ListClearer : StreamWrapper
	{
		private readonly StreamWrapper source;
		private readonly int hashAlgorithm;
		private HashAlgorithm hash;
		private byte[] header;
		private int headerPosition;
		private byte[] digest;
		private string infoDir, mdnOptions, messageId, customData;

		internal ListClearer(StreamWrapper source, string headers, int hashAlgorithm)
		{
			this.source = source;
			this.hashAlgorithm = hashAlgorithm;
			if (!string.IsNullOrEmpty(headers) && !headers.EndsWith("\r\n\r\n"))
			{
				headers += headers.EndsWith("\r\n") ? "\r\n" : "\r\n\r\n";
			}
			header = EncodingHelper.EncodeDefault(headers ?? "");
			if (hashAlgorithm != 0)
			{
				hash = new DefaultCryptoProvider().CreateHashAlgorithm(HashName(hashAlgorithm));
			}
		}

		private static string HashName(int id)
		{
			switch (id)
			{
				case 1: return "sha1";
				case 2: return "md5";
				case 3: return "sha-224";
				case 4: return "sha-256";
				case 5: return "sha-384";
				case 6: return "sha-512";
				default: throw new ConnectionException(194, "Unrecognized hash algorithm.");
			}
		}

		/// <summary>The MIC: the base64 digest as text bytes, or null before the end is read.</summary>
		internal byte[] L()
		{
			return digest == null ? null : EncodingHelper.EncodeDefault(Convert.ToBase64String(digest));
		}

		/// <summary>The digest of the headers and content, or null before the end is read.</summary>
		internal byte[] o()
		{
			return digest;
		}

		/// <summary>
		/// Sets where the async MDN verification data is saved: the directory, the MDN options
		/// asked for, the (encoded) message id the file is named by, and the custom data.
		/// </summary>
		internal void QK(string directory, string options, string id, string custom)
		{
			infoDir = directory;
			mdnOptions = options;
			messageId = id;
			customData = custom;
		}

		public override int GetAvailable()
		{
			return header.Length - headerPosition + source.GetAvailable();
		}

		public override int ReadByte()
		{
			byte[] one = new byte[1];
			return ReadBlock(one, 0, 1) == 1 ? one[0] : -1;
		}

		public override int Read(byte[] data)
		{
			return ReadBlock(data, 0, data.Length);
		}

		public override int ReadBlock(byte[] data, int start, int length)
		{
			int count;
			if (headerPosition < header.Length)
			{
				count = Math.Min(length, header.Length - headerPosition);
				Array.Copy(header, headerPosition, data, start, count);
				headerPosition += count;
			}
			else
			{
				count = source.ReadBlock(data, start, length);
			}
			if (count > 0)
			{
				if (hash != null)
				{
					hash.TransformBlock(data, start, count, null, 0);
				}
				return count;
			}
			Finish();
			return -1;
		}

		public override void Flush()
		{
			source.Flush();
		}

		private void Finish()
		{
			if (hash == null || digest != null)
			{
				return;
			}
			hash.TransformFinalBlock(new byte[0], 0, 0);
			digest = hash.Hash;
			if (!string.IsNullOrEmpty(infoDir) && !string.IsNullOrEmpty(messageId))
			{
				string mic = Convert.ToBase64String(digest) + ", " + HashName(hashAlgorithm);
				string xml = "<AsyncMDNVerificationData><OriginalContentMIC>" + System.Security.SecurityElement.Escape(mic)
					+ "</OriginalContentMIC><OriginalMDNOptions>" + System.Security.SecurityElement.Escape(mdnOptions ?? "")
					+ "</OriginalMDNOptions><CustomData>" + System.Security.SecurityElement.Escape(customData ?? "")
					+ "</CustomData></AsyncMDNVerificationData>";
				System.IO.File.WriteAllText(System.IO.Path.Combine(infoDir, messageId), xml);
			}
		}
	}
}
