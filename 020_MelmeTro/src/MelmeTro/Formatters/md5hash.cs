/*
 * Computes the MD5 digest of the attribute value's UTF-8 bytes and returns it as Base64 by
 * default, or as hex text when the first parameter converts to false.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class md5hash:SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | md5hash([converttobase64])]' desc='Computes the MD5 hash of the attribute value.'>" +
				@"<input name='encodetobase64' desc='The optional boolean value that specifies whether to convert the" +
				@" result into a base 64 encoded string. Default is true.' values='true, false' def='true' />" + 
				@"<ns prefix=Miscellaneous " +
				@"   name=http://formatters.example/formatters/misc />" + 
				@"<output desc='The base 64 encoded MD5 hash.'/>" + 
				@"</rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			string val = aval;
			HashAlgorithm hash = new MD5CryptoServiceProvider();
			byte[] ret = hash.ComputeHash(new UTF8Encoding().GetBytes(val));
			
			// Base64 is kept unless a first parameter is present and converts to false, so a
			// missing parameter always gives Base64.
			if (param.Length > 0 && !FormatterUtil.ToBoolean(param[0], true))
			{
				return FormatterUtil.ToHex(FormatterUtil.ToByteArray(ret, true));
			}
			else
			{
				// The 16-byte MD5 digest always encodes to 24 Base64 characters.
				return Convert.ToBase64String(ret) ; 
			}
		}
	}
}
