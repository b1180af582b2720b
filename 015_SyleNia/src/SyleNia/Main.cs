/*
 * Implements PKCS#1 v1.5-style RSA block padding, encryption and decryption over BigNumber, and
 * holds session settings that decide whether a certificate is accepted. RsaEncrypt and RsaDecrypt
 * wrap byte arrays as non-negative BigNumbers, build or strip the padded block, and raise
 * SslChainException with code 220 on any size or format failure. SessionSettings collects URL,
 * host, user and token values, and TryValidate compares them with certificate details, reporting
 * the result through a one-element array. The remaining members are thin wrappers around framework
 * calls, and each class's static constructor first calls AsnResolverElement.RegisterResolver.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Security.Permissions;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Web;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using MelmeTro;
using MelmeTro.AppServer;

namespace SyleNia
{
	internal sealed class RsaCipher
	{
		public static byte[] RsaDecrypt(byte[] data, byte[] modulus, byte[] exponent)
		{
			byte[] result = RsaCipher.DecryptBlock(data, new BigNumber(1, modulus), new BigNumber(1, exponent));
			return result;
		}

		private static byte[] DecryptBlock(byte[] data, BigNumber modulus, BigNumber exponent)
		{
			// The key length is QB's result divided by 8 and rounded up, so 2047 gives 256 and
			// 2048 also gives 256.
			int keyLength = (modulus.QB() + 7) / 8;
			BigNumber input = new BigNumber(1, data);
			// The input must be strictly below the modulus, because a larger value cannot
			// round-trip through modular exponentiation.
			bool check = input.IE(modulus) == -1;
			if (!check)
			{
				throw new SslChainException(220, "RSA Error: Encrypted data is greater than modulus.");
			}
			BigNumber decrypted = input.IE(exponent, modulus);
			byte[] block = (byte[])decrypted.Qy();
			// A block one byte shorter than the key length is treated as padded, with its leading
			// zero byte absent. Any other length is accepted unpadded only if it leaves room for
			// 11 bytes of overhead.
			check = block.Length == keyLength - 1;
			byte[] result;
			if (!check)
			{
				check = block.Length <= keyLength - 11;
				if (!check)
				{
					string message = "RSA Error: Inadequate amount of padding in encrypted message.";
					// The message depends on the first byte: a value of 2 or less points to short
					// padding, and a larger value suggests the wrong key was used.
					check = block[0] <= 2;
					if (!check)
					{
						message = "RSA Error: cipher text may not have been created using the public key corresponding to the specified private key data.";
					}
					throw new SslChainException(220, message);
				}
				result = block;
			}
			else
			{
				check = block[0] <= 2;
				if (!check)
				{
					throw new SslChainException(220, "RSA Error: Incorrect encryption-block formatting.");
				}
				int i;
				// Scans for the zero byte that separates the padding from the data, starting after
				// the block-type byte.
				for (i = 1; i < block.Length; i++)
				{
					check = block[i] == 0;
					if (check)
					{
						break;
					}
				}
				// A separator at index 9 or later means at least 8 padding bytes. For example, if
				// a 127-byte block has its zero at index 100, the payload is 127 - 100 - 1 = 26
				// bytes.
				check = i >= 9;
				if (!check)
				{
					throw new SslChainException(220, "RSA Error: Inadequate amount of padding in encrypted message.");
				}
				check = i == block.Length;
				if (!check)
				{
					byte[] payload = new byte[block.Length - i - 1];
					ArrayUtil.p(block, i + 1, payload, 0, payload.Length);
					result = payload;
				}
				else
				{
					throw new SslChainException(220, "RSA Error: No delimiter between padding and encrypted data found.");
				}
			}
			return result;
		}

		public static byte[] RsaEncrypt(byte[] data, byte[] modulus, byte[] exponent, bool sign)
		{
			byte[] result = RsaCipher.EncryptBlock(data, new BigNumber(1, modulus), new BigNumber(1, exponent), sign);
			return result;
		}

		private static byte[] EncryptBlock(byte[] data, BigNumber modulus, BigNumber exponent, bool sign)
		{
			int keyLength = (modulus.QB() + 7) / 8;
			// Three bytes are reserved for the leading zero, the block type and the separator. A
			// 128-byte key with 20 bytes of data leaves 105 padding bytes, which meets the minimum
			// of 8.
			int padLength = keyLength - 3 - data.Length;
			bool check = padLength < 8;
			if (check)
			{
				throw new SslChainException(220, "Cannot apply RSA encryption: data is too long.");
			}
			byte[] block = new byte[keyLength];
			block[0] = 0;
			// Block type 2 uses padding bytes from TraceHelper. Type 1, used when signing, pads
			// with 0xFF.
			check = !sign;
			if (check)
			{
				block[1] = 2;
				TraceHelper random = new TraceHelper();
				for (int i = 0; i < padLength; i++)
				{
					block[2 + i] = (byte)(random.I(255) + 1);
				}
			}
			else
			{
				block[1] = 1;
				for (int j = 0; j < padLength; j++)
				{
					block[2 + j] = byte.MaxValue;
				}
			}
			// The zero separator follows the padding, and the data fills the rest of the block up
			// to its last byte.
			block[2 + padLength] = 0;
			ArrayUtil.p(data, 0, block, 3 + padLength, data.Length);
			BigNumber input = new BigNumber(1, block);
			BigNumber encrypted = input.IE(exponent, modulus);
			byte[] output = (byte[])encrypted.Qy();
			// The result is forced to exactly keyLength bytes. A leading zero byte is trimmed from
			// a result one byte too long, a short result is left-padded with zeros, and a result
			// longer than keyLength otherwise throws.
			check = output.Length == keyLength + 1;
			if (check)
			{
				check = output[0] == 0;
				if (check)
				{
					byte[] trimmed = new byte[output.Length - 1];
					ArrayUtil.p(output, 1, trimmed, 0, trimmed.Length);
					output = trimmed;
				}
			}
			else
			{
				check = output.Length >= keyLength;
				if (!check)
				{
					byte[] padded = new byte[keyLength];
					for (int j = 0; j < keyLength - output.Length; j++)
					{
						padded[j] = 0;
					}
					ArrayUtil.p(output, 0, padded, keyLength - output.Length, output.Length);
					output = padded;
				}
				else
				{
					check = output.Length <= keyLength;
					if (!check)
					{
						throw new SslChainException(220, "Length mismatch!");
					}
				}
			}
			byte[] result = output;
			return result;
		}

		/// <summary>
		/// Runs once, before the type is first used.
		/// </summary>
		static RsaCipher()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static void LockObject<T>(T target, char seed, char check)
		{
			// Only enters the monitor, so the caller must later call Monitor.Exit on the same
			// object.
			Monitor.Enter(target);
		}

		internal static Color GetColor(int seed, short check)
		{
			// Returns Magenta for every input.
			return Color.Magenta;
		}

		internal static void SetChecked<T>(T button, bool value, short seed, int check) where T : RadioButton
		{
			button.Checked = value;
		}

		/// <summary>
		/// Holds the public and private halves of a key as two separate tables.
		/// </summary>
		internal sealed class KeyPair
		{
			internal ExtendedHashtable PublicPart;

			internal ExtendedHashtable PrivatePart;
		}
	}

	internal sealed class Helpers
	{
		internal const int Code143 = 143;
		internal const int Code191 = 191;
		internal const int Code192 = 192;
		internal const int Code193 = 193;
		internal const int Code194 = 194;
		internal const int Code195 = 195;
		internal const int Code196 = 196;
		internal const int Code197 = 197;
		internal const int Code198 = 198;
		internal const int Code199 = 199;
		/// <summary>
		/// Matches the code that RsaCipher passes to SslChainException.
		/// </summary>
		internal const int Code220 = 220;
		internal const int Code221 = 221;
		internal const int Code222 = 222;
		internal const int Code223 = 223;
		internal const int Code228 = 228;
		internal const int Code432 = 432;
		internal const int Code501 = 501;
		internal const int Code201 = 201;
		internal const int Code202 = 202;
		internal const int Code203 = 203;
		internal const int Code204 = 204;
		internal const int Code0 = 0;
		internal const int Code1 = 1;
		internal const int Code2 = 2;
		internal const int Code3 = 3;
		internal const int Code4 = 4;
		internal const int Code5 = 5;
		internal const int Code6 = 6;
		internal const int Code7 = 7;
		internal const int Code8 = 8;

		internal sealed class ConnectionState
		{
			internal int BufferSize;

			internal bool IsConnected;

			internal string HostName;

			internal Transport Transport;

			internal byte[] Buffer;

			internal bool IsSecure;

			internal DeferredCommand Credentials;

			internal bool IsAuthenticated;

			internal nsoftware.Sys.Internal.Public.SecHandle SecurityHandle;

			internal X509Certificate3 KeyBlob;

			internal bool IsClosed;

			internal bool IsReady;

			internal IArchiveWriter Settings;

			internal IRecordWriter Logger;
		}

		/// <summary>
		/// Auto layout lets the runtime choose the field order.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct TimeStamp
		{
			internal System.DateTime Moment;
		}

		internal static double CeilingOf(double value, short seed, char check)
		{
			return Math.Ceiling(value);
		}

		internal static byte[] EncodeString<T0, T1>(T0 encoding, T1 text, short seed, int check) where T0 : System.Text.Encoding where T1 : class
		{
			return encoding.GetBytes((string)((object)text));
		}

		internal static long ParseLong<T0>(T0 text, NumberStyles style, int seed, int check) where T0 : class
		{
			return long.Parse((string)((object)text), style);
		}

		internal static HttpStatusCode GetStatusCode<T0>(T0 response, short seed, short check) where T0 : HttpWebResponse
		{
			return response.StatusCode;
		}

		internal static void ClickItem<T0>(T0 item, int seed, char check) where T0 : ToolStripItem
		{
			item.PerformClick();
		}

		internal static string GetWorkingDirectory(char seed, short check)
		{
			return System.IO.Directory.GetCurrentDirectory();
		}

		static Helpers()
		{
			AsnResolverElement.RegisterResolver();
		}
	}

	internal sealed class SessionSettings : IArchiveWriter
	{
		private byte[] keyData;

		private string url;

		private string domain;

		private string realm;

		private string label;

		private string tag;

		/// <summary>
		/// Holds the host, user name and token strings, plus the builder that collects header
		/// lines.
		/// </summary>
		private FileDeleter.SessionInfo session;

		public void ResetPayload()
		{
			// Discards all lines appended by SetHeaderLines.
			this.session.Owner = new StringBuilderWrapper();
		}

		public string GetUrl()
		{
			return this.url;
		}

		public void SetUrl(string value)
		{
			this.url = value;
		}

		public string GetUser()
		{
			return this.session.Host;
		}

		public void SetUser(string value)
		{
			// Stores into session.Host, which TryValidate compares with realmValue.
			this.session.Host = value;
		}

		public string GetHost()
		{
			return this.session.UserName;
		}

		public void SetHost(string value)
		{
			// Stores into session.UserName, which TryValidate compares with labelValue.
			this.session.UserName = value;
		}

		public string GetToken()
		{
			return this.session.Token;
		}

		public void SetToken(string value)
		{
			this.session.Token = value;
		}

		public byte[] GetKeyData()
		{
			return this.keyData;
		}

		public string GetDomain()
		{
			return this.domain;
		}

		public string GetRealm()
		{
			return this.realm;
		}

		public string GetLabel()
		{
			return this.label;
		}

		public string GetTag()
		{
			return this.tag;
		}

		public string GetSecret()
		{
			// Produces the text of the accumulated header-line builder.
			return OtherPrimeInfo.ToText<object>(this.session.Owner, 'Ÿ', 264);
		}

		/// <summary>
		/// The arguments are always stored first, whatever the outcome. Acceptance is written only
		/// into accepted[0], so the caller sees it through the array. A value that is already true
		/// is left as it is, and nothing is checked.
		/// </summary>
		public void TryValidate(byte[] certificateData, string labelValue, string domainValue, string realmValue, bool[] accepted)
		{
			this.keyData = certificateData;
			this.label = labelValue;
			this.domain = domainValue;
			this.realm = realmValue;
			bool check = accepted[0];
			if (!check)
			{
				// If the URL, host, user name and token are all empty, accepted[0] stays false.
				check = CharReader.GetStringLength<string>(this.url, 449, 'ƀ') == 0 && CharReader.GetStringLength<string>(this.session.Host, 256, 'Ł') == 0 && CharReader.GetStringLength<string>(this.session.UserName, 1009, 'ΰ') == 0 && CharReader.GetStringLength<string>(this.session.Token, 593, 'Ȑ') == 0;
				if (!check)
				{
					// Each configured value must pass OidMatcher.E against its certificate value.
					// An empty value skips its check.
					check = (CharReader.GetStringLength<string>(this.session.UserName, 893, '̼') == 0 || OidMatcher.E<string, string>(this.session.UserName, labelValue, 658, 755));
					if (check)
					{
						check = (CharReader.GetStringLength<string>(this.url, 530, 'ɓ') == 0 || OidMatcher.E<string, string>(this.url, domainValue, 967, 934));
						if (check)
						{
							check = (CharReader.GetStringLength<string>(this.session.Host, 543, 'ɞ') == 0 || OidMatcher.E<string, string>(this.session.Host, realmValue, 413, 508));
							if (check)
							{
								check = (CharReader.GetStringLength<string>(this.session.Token, 724, 'ʕ') == 0);
								if (!check)
								{
									try
									{
										// A non-empty token must equal the issuer display name of
										// the parsed certificate under string.Equals. A parse
										// failure leaves accepted[0] false.
										X509Certificate3 certificate = new X509Certificate3(certificateData);
										check = this.session.Token.Equals(certificate.GetIssuerDisplayName());
										if (!check)
										{
											return;
										}
									}
									catch (SslChainException)
									{
										return;
									}
								}
								accepted[0] = true;
							}
						}
					}
				}
			}
		}

		public void SetHeaderLines(string value)
		{
			// Appends the result of joining the value with a CRLF to the header-line builder.
			this.session.Owner.AppendString(DsaKeyBase.JoinStrings<string, string>(value, "\r\n", 711, '˳'));
		}

		public SessionSettings()
		{
			this.session = new FileDeleter.SessionInfo();
			this.session.Owner = new StringBuilderWrapper();
			// Every string starts empty rather than null, so the length checks in TryValidate
			// treat unset values as absent.
			this.url = "";
			this.session.Host = "";
			this.session.UserName = "";
			this.session.Token = "";
			this.domain = "";
			this.realm = "";
			this.label = "";
			this.tag = "";
		}

		static SessionSettings()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static byte[] ComputeHashBytes<T0, T1>(T0 algorithm, T1 input, int seed, short check) where T0 : System.Security.Cryptography.HashAlgorithm where T1 : System.IO.Stream
		{
			return algorithm.ComputeHash(input);
		}

		internal static long GetStreamPosition<T0>(T0 stream, int seed, short check) where T0 : System.IO.Stream
		{
			return stream.Position;
		}

		internal static int GetEndpointPort<T0>(T0 endpoint, int seed, char check) where T0 : System.Net.IPEndPoint
		{
			return endpoint.Port;
		}

		internal static byte[] GetStreamBytes<T0>(T0 stream, short seed, short check) where T0 : System.IO.MemoryStream
		{
			return stream.ToArray();
		}
	}
}
