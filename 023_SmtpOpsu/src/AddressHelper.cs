/*
 * Static helpers that build an identifier string and complete a bare mail address with a domain.
 */
namespace SmtpOpsu
{
	internal sealed class AddressHelper
	{
		public static string GenerateMessageId(CodecBase owner, int key)
		{
			long seed = SystemUtil.GetUnixTimeMillis() + BlockCipherAlgorithm.MixHash<object>(
				owner, 934, '\u0381') + BlockCipherAlgorithm.MixHash<object>(new object(), 394, 'ƭ');
			byte[] data = CertificateCodec.EncodeAscii(SignedFieldSet.ConcatValues<object, object, object>("",
				BlockCipherAlgorithm.MixHash<object>(owner, 658, 'ʵ'), seed, 'å', '\u008d'));
			string id = CertificateCodec.DecodeAsciiOrLatin(CertificateCodec.TransformBytes(8, CertificateCodec.TransformBytes(key, data)));
			return id;
		}

		public static string NormalizeAddress(string address, string domain)
		{
			int start, end, at;
			if (XOAuth2Mechanism.IndexOfText<string, string>(
				domain, "<", '\u0002', 63) >= 0)
			{
				start = XOAuth2Mechanism.IndexOfText<string, string>(domain, "<", 'ɷ', 586) + 1;
				if (start > 0)
				{
					end = RandomKeyEncryptor.IndexOfText<string, string>(domain, ">", start, 750, 644);
					if (end > start)
					{
						domain = CertificateCodec.SubstringRange(domain, start, end);
					}
					else
					{
						domain = CertificateCodec.SubstringFrom(domain, start);
					}
				}
			}

			if (XOAuth2Mechanism.IndexOfText<string, string>(address, "@", 'Q', 108) < 0)
			{
				at = XOAuth2Mechanism.IndexOfText<string, string>(domain, "@", '˳', 718);
				if (at > 0)
				{
					domain = CertificateCodec.SubstringFrom(domain, at);
				}
				else
				{
					domain = ContentTypeInfo.ConcatStrings<string, string>("@", domain,
						834, 888);
				}
				if (XOAuth2Mechanism.IndexOfText<string, string>(address, domain,
					'ź', 327) < 0)
				{
					address += domain;
				}
			}
			return address;
		}
	}
}
