using System;
using System.Collections;
using MelmeTro.As2connectorOps;

namespace AS2Connector34y
{
	/// <summary> Holds constants used in the SSLImplementation. </summary>
	internal sealed class TlsUtilities
	{
		
		/// <summary> Concatenates two arrays. </summary>
		internal static byte[] Concat(byte[] a, byte[] b)
		{
			// The result holds a's bytes followed by b's. For example, lengths 3 and 5 give 8
			// bytes, with b starting at offset 3.
			byte[] v=new byte[(a.Length + b.Length)];
			System.Array.Copy(a, 0, v, 0, a.Length);
			System.Array.Copy(b, 0, v, a.Length, b.Length);
			return v;
		}
		
		/// <summary> Concatenates three arrays. </summary>
		internal static byte[] Concat3(byte[] a, byte[] b, byte[] c)
		{
			// The offsets follow the lengths. For example, lengths 2, 3 and 4 place b at offset 2
			// and c at offset 5, in 9 bytes.
			byte[] v=new byte[(a.Length + b.Length + c.Length)];
			System.Array.Copy(a, 0, v, 0, a.Length);
			System.Array.Copy(b, 0, v, a.Length, b.Length);
			System.Array.Copy(c, 0, v, a.Length + b.Length, c.Length);
			return v;
		}
		
		/// <summary> Returns the name of the given alert. </summary>
		internal static String GetAlertName(int protocol)
		{
			string labelOut;
			switch (protocol)
			{
				case 0:
					labelOut = "CLOSE_NOTIFY";break;
				case 10:
					labelOut = "UNEXPECTED_MESSAGE";break;
				case 20:
					labelOut = "BAD_RECORD_MAC";break;
				case 21:
					labelOut = "DECRYPTION_FAILED";break;
				case 22:
					labelOut = "RECORD_OVERFLOW";break;
				case 30:
					labelOut = "DECOMPRESSION_FAILURE";break;
				case 40:
					labelOut = "HANDSHAKE_FAILURE";break;
				case 41:
					labelOut = "NO_CERTIFICATE_RESERVED";break;
				case 42:
					labelOut = "BAD_CERTIFICATE";break;
				case 43:
					labelOut = "UNSUPPORTED_CERTIFICATE";break;
				case 44:
					labelOut = "CERTIFICATE_REVOKED";break;
				case 45:
					labelOut = "CERTIFICATE_EXPIRED";break;
				case 46:
					labelOut = "CERTIFICATE_UNKNOWN";break;
				case 47:
					labelOut = "ILLEGAL_PARAMETER";break;
				case 48:
					labelOut = "UNKNOWN_CA";break;
				case 49:
					labelOut = "ACCESS_DENIED";break;
				case 50:
					labelOut = "DECODE_ERROR";break;
				case 51:
					labelOut = "DECRYPT_ERROR";break;
				case 60:
					labelOut = "EXPORT_RESTRICTION_RESERVED";break;
				case 70:
					labelOut = "PROTOCOL_VERSION";break;
				case 71:
					labelOut = "INSUFFICIENT_SECURITY";break;
				case 80:
					labelOut = "INTERNAL_ERROR";break;
				case 90:
					labelOut = "USER_CANCELED";break;
				case 100:
					labelOut = "NO_RENEGOTIATION";break;
				default:
					// Unlisted codes get a fixed label rather than null, so callers can always
					// print the result.
					labelOut = "UNKOWN_ALERT";break;
			}
			return labelOut;
		}
		
		internal static bool IsRecordType(byte contentType)
		{
			bool v;
			// Only 20 to 23 inclusive are accepted. Every other byte, including 0, is rejected.
			if (contentType >= 20 && contentType <= 23)
				v=true;
			else v=false;
			return v;
		}
		
		/// <summary> 
		/// Parses the given hexadecimal string.
		/// </summary>
		/// <param name="a">
		/// Hexadecimal string to parse.
		/// </param>
		/// <returns> 
		/// Value of the given string.
		/// </returns>
		internal static int ParseInt(String a)
		{
			// The radix is 16, so "2C" gives 44.
			int v=As2InsituPoll.ParseNumber<string>(a, 16, 748, 685);
			return v;
		}

		/// <summary> 
		/// Checks to see if the given character is a special character.
		/// </summary>
		/// <param name="c">
		/// Character to check.
		/// </param>
		/// <returns> 
		/// Returns true if the given character is a special charater.
		/// </returns>
		internal static bool IsSpecialChar(char c)
		{
			// After a backslash, only these characters are taken literally. Any other character
			// starts a two-digit hex escape.
			bool v=c=='=' || c=='+' || c==',' || c=='<' || c=='>' || c=='#' || c==';' || c=='"' || c=='\\' || c==':';
			return v;
		}

		/// <summary> 
		/// Parses the given string into the items after the elements that are surrounded with ','
		/// </summary>
		/// <param name="dn">
		/// String to parse.
		/// </param>
		/// <returns> 
		/// Returns a list containing the elements in the string.
		/// </returns>
		internal static SegmentArrayList SplitDn(String dn)
		{
			// v collects the current item. The escape, quoted and hexChars variables carry parser
			// state from one character to the next.
			String v="";
			SegmentArrayList items=new SegmentArrayList();
			bool escape = false;
			bool quoted = false;
			String hexChars="";
			for (int ctr = 0; ctr < dn.Length; ctr++)
			{
				char oChar=CheckLicense.CharAt<string>(dn, ctr, '\u009B', 175);
				if (quoted)
				{
					// Inside quotes, a backslash makes the next character literal, even ',' or
					// '"'. An unescaped '"' ends the quoted part.
					if (escape)
					{
						v=v+oChar;
						escape = false;
					}
					else
					{
						if ((oChar=='\\'))
						{
							escape = true;
						}
						else
						{
							if ((oChar=='"'))
							{
								quoted = false;
							}
							else
							{
								v=v+oChar;
							}
						}
					}
				}
				else if (escape)
				{
					if (IsSpecialChar(oChar))
					{
						v=v+oChar;
						escape = false;
					}
					else
					{
						// The first hex digit is only buffered. The second one completes the pair,
						// so "\2C" yields ','.
						if (HashDeriveBytes.GetStringLength<string>(hexChars, 'ώ', 'ϝ')==0)
						{
							hexChars=hexChars+oChar;
						}
						else
						{
							hexChars=hexChars+oChar;
							v=v+((char)ParseInt(hexChars));
							escape = false;
						}
					}
				}
				else
				{
					// Only a comma outside quotes and escapes ends an item. An empty item before a
					// comma is still added.
					if ((oChar==','))
					{
						nsoftware.Sys.Internal.Public.AdapterInfo.AddToList<object,System.Collections.ArrayList>(items, EdiElementNode2.NormalizeDirectory<string>(v, 982, 963), 378, 265);
						v = "";
					}
					else if ((oChar=='\\'))
					{
						escape = true;
						// The hex buffer is cleared at each backslash, so digits from an earlier
						// escape never carry over.
						hexChars = "";
					}
					else if ((oChar=='"'))
					{
						quoted = true;
					}
					else
					{
						v=v+oChar;
					}
				}
			}
			// A trailing empty segment is dropped. An escape still pending at the end of the
			// string is discarded with its buffered digit.
			if(v.Length>0)
				items.Add(v.Trim());
			return items;
		}

		/// <summary> 
		/// Checks to see if the given String is in the distinguishable name.
		/// </summary>
		/// <param name="dn">
		/// String to check to see if its in the names.
		/// </param>
		/// <param name="name">
		/// Name to compare the dn elements to.
		/// </param>
		/// <returns>
		/// True if the name matches the distinguishable name.
		/// </returns>
		internal static bool HasCommonName(String dn, String name)
		{
			SegmentArrayList l=TlsUtilities.SplitDn(dn);
			// Only the first item that starts with "cn=" is tested, and any later CN items are
			// never checked. A DN without one gives false.
			for (int i = 0; i < l.CountItems(); i++)
			{
				string v=GetTaskCommand.TransformString<string>((string)l.Get(i), 'ñ', 'È');
				bool e;
				bool b=FlaggedEnvelope.StartsWithText<string,string>(v, "cn=", 3, '}');
				if (b)
				{
					// SkipChars removes the three characters of "cn=", so only the value is
					// matched against name.
					e=NameMatcher.Matches(name, CertificateCodec.SkipChars(v, 3), true);
					return e;
				}
			}
			return false;
		}

		public TlsUtilities()
		{
		}
		/// <summary> The master secret constant used in key generation: "master secret" </summary>
		public static byte[] MasterSecretLabel = CertificateCodec.EncodeLatin("master secret");
		
		/// <summary> The client finish message: "client finished" </summary>
		public static byte[] ClientFinishedLabel = CertificateCodec.EncodeLatin("client finished");
		
		/// <summary> The server finish message: "server finished" </summary>
		public static byte[] ServerFinishedLabel = CertificateCodec.EncodeLatin("server finished");
		
		/// <summary> <p>Used for key expansion: "key expansion" </p></summary>
		public static byte[] KeyExpansionLabel = CertificateCodec.EncodeLatin("key expansion");
		
		/// <summary> Used for key material generation: "client write key" </summary>
		public static byte[] ClientWriteKeyLabel = CertificateCodec.EncodeLatin("client write key");
		
		/// <summary> Used for key material generation: "server write key" </summary>
		public static byte[] ServerWriteKeyLabel = CertificateCodec.EncodeLatin("server write key");
		
		/// <summary> Used for key material generation: "IV block" </summary>
		public static byte[] IvBlockLabel = CertificateCodec.EncodeLatin("IV block");
		
		/// <summary> Sender string: "CLNT" </summary>
		public static byte[] ClientLabel = CertificateCodec.EncodeLatin("CLNT");
		
		/// <summary> Sender string: "SRVR" </summary>
		public static byte[] ServerLabel = CertificateCodec.EncodeLatin("SRVR");

		public static uint ResultSuccess = 0x0;

		public static uint ErrorCodeFirst = 0x80010001;

		public static uint ErrorCodeSecond = 0x80010009;
	}
}
