/*
 * A named value whose name is compared case-insensitively through
 * CertificateCodec.EqualsIgnoreCase, and whose value can be replaced or extended with
 * space-separated parts. The nested SessionInfo struct only groups session strings and a flag.
 */
using System;
using System.Runtime.InteropServices;

namespace SmtpOpsu
{
	
	internal sealed class HostEndpoint : ProtocolMessage
	{
		
		private string valueText;
		
		private DigestAlgorithmIdentifiers.ContentText name;

		public HostEndpoint() : this("", "")
		{
		}
		/// <summary>
		/// The value is stored as passed; AppendValue reads its Length, so it must not be null
		/// before appending.
		/// </summary>
		public HostEndpoint(string id, string value)
		{
			name = new DigestAlgorithmIdentifiers.ContentText();
			object obj = "";
			name.Text = (obj as string);
			valueText = "";
			object obj2 = id;
			name.Text = (obj2 as string);
			valueText = value;
		}
		
		public string GetName3()
		{
			IComparable<string> comparable = name.Text;
			return (string)comparable;
		}

		public void SetValue(string user)
		{
			valueText = user;
		}

		public string GetValue()
		{
			IComparable comparable = valueText;
			return comparable as string;
		}

		/// <summary>
		/// A space separates parts only after existing text: starting from "", appending "a" then
		/// "b" gives "a b".
		/// </summary>
		public void AppendValue(string password)
		{
			if (valueText.Length > 0)
			{
				valueText += " ";
			}
			valueText += password;
		}
		
		public bool MatchesName(string id)
		{
			bool k = CertificateCodec.EqualsIgnoreCase(id, name.Text);
			return k;
		}
		
		[StructLayout(LayoutKind.Auto)]
		internal struct SessionInfo
		{
			
			internal string realm;
			
			internal string nonce;
			
			internal string opaque;
			
			internal string algorithm;
			
			internal string qop;
			
			internal string domain;
			
			internal string username;
			
			internal bool isTrusted;
		}
	}
}
