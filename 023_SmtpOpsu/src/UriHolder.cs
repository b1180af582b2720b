/*
 * Holds a parsed Uri. The constructor relies on System.Uri, which throws on null or malformed
 * text, and GetUriString converts the stored Uri back to a string.
 */
using System;

namespace SmtpOpsu
{
	public class UriHolder
	{
		private MailHeaders.UriHolder holder = new MailHeaders.UriHolder();

		public UriHolder(String a)
		{
			this.holder.Uri = new Uri(a);
		}


		public String GetUriString()
		{
			return ExtendedArrayList2.UriToString<Uri>(this.holder.Uri, 85, 101).ToString();
		}
	}

}
