/*
 * Produces NTLM authentication tokens, either through the SystemNTLM wrapper, which keeps
 * credential and context handles across calls, or by building the messages itself. Authenticate is
 * called first with an empty token and then with the server's challenge. On the built-in path it
 * writes a negotiate message, then parses the challenge and answers with an authenticate message
 * holding DES-based LM and NT responses. Credentials, charset and negotiatedFlags carry state
 * between the two calls. Seal and Unseal only work on the SystemNTLM path.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using nsoftware.Sys.Internal.Public;
using FenreNix;
using AlternatePacket = FenreNix.LittleEndianPacketBuffer;
using DesCipher = System.Security.Cryptography.DES;
using DesEngine = QuadeRix.DesCipher;
using Md5Hash = System.Security.Cryptography.MD5CryptoServiceProvider;
using Packet = FenreNix.PacketBuffer;
using RuntimeInfo = FenreNix.EnvironmentInfo;
using ServiceException = FenreNix.CodecException;
using StringList = FenreNix.TrackedArrayList;

namespace shared30l
{
	internal sealed class NtlmAuthenticator : RuntimeInfo
	{
		private const int NegotiateMessage = 1;
		private const int ChallengeMessage = 2;
		private const int AuthenticateMessage = 3;
		
		private const int FlagKeyExchange = 0x40000000;
		private const int Flag128 = 0x20000000;
		private const int FlagReserved1 = 0x10000000;
		private const int FlagReserved2 = 0x08000000;
		private const int FlagReserved3 = 0x04000000;
		private const int FlagVersion = 0x02000000;
		private const int FlagReserved4 = 0x01000000;
		private const int FlagTargetInfo = 0x00800000;
		private const int FlagNonNtSessionKey = 0x00400000;
		private const int FlagReserved5 = 0x00200000;
		private const int FlagIdentify = 0x00100000;
		private const int FlagNtlm2 = 0x00080000;
		private const int FlagTargetTypeShare = 0x00040000;
		private const int FlagTargetTypeServer = 0x00020000;
		private const int FlagTargetTypeDomain = 0x00010000;
		private const int FlagAlwaysSign = 0x00008000;
		private const int FlagLocalCall = 0x00004000;
		private const int FlagWorkstationSupplied = 0x00002000;
		private const int FlagDomainSupplied = 0x00001000;
		private const int FlagAnonymous  = 0x00000800;
		private const int FlagNtOnly = 0x00000400;
		private const int FlagNtlm = 0x00000200;
		private const int FlagNetware = 0x00000100;
		
		private const int FlagLmKey = 0x00000080;
		private const int FlagDatagram = 0x00000040;
		private const int FlagSeal = 0x00000020;
		private const int FlagSign = 0x00000010;
		private const int FlagReserved10 = 0x00000008;
		private const int FlagRequestTarget = 0x00000004;
		private const int FlagOem = 0x00000002;
		private const int FlagUnicode = 0x00000001;
		
		private static string signature = "NTLMSSP";
		private static uint defaultFlags = 0x80000000;
		private static byte versionMajor = 0;
		private static byte versionMinor = 0;
		private static int versionBuild = 0;
		private static int ntlmRevision = 0x0f;
		private static string oemCharset = "ASCII";
		private static string unicodeCharset = "utf-16";
		private static byte[] lmMagic = Encoding.ASCII.GetBytes("KGS!@#$%");
		
		/// <summary>
		/// Flags sent in the negotiate message. They are later narrowed by the server's challenge
		/// flags and written into the authenticate message.
		/// </summary>
		private int negotiatedFlags = 0;
		private bool useNegotiate = false;
		/// <summary>
		/// Charset for the domain, user, workstation and target name strings. It is reset to OEM
		/// for each negotiate message and switched to UTF-16 when the challenge sets the Unicode
		/// flag.
		/// </summary>
		private string charset = oemCharset;
		/// <summary>
		/// Credentials from the last Authenticate call. All of them are replaced whenever user,
		/// domain, password or target differ.
		/// </summary>
		private string currentUser = RuntimeInfo.EmptyString;
		private string currentDomain = RuntimeInfo.EmptyString;
		private string currentPassword = RuntimeInfo.EmptyString;
		private string currentWorkstation = RuntimeInfo.EmptyString;
		private string currentTarget = RuntimeInfo.EmptyString;
		private bool useSspi = false;
		/// <summary>
		/// Handles owned by this instance for the SystemNTLM path. They are released by GetOsName,
		/// by the finalizer, and before a new exchange starts.
		/// </summary>
		private SecHandle credentialHandle = null;
		private SecHandle contextHandle = null;
		
		public NtlmAuthenticator(bool useNegotiate)
		{
			this.useNegotiate = useNegotiate;
		}
		
		public NtlmAuthenticator(bool useNegotiate, bool useSspi)
		{
			this.useNegotiate = useNegotiate;
			this.useSspi = useSspi;
		}
		
		~NtlmAuthenticator()
		{
			GetOsName();
		}
		
		/// <summary>
		/// Frees both SystemNTLM handles and suppresses finalization, so the finalizer does not
		/// release them again.
		/// </summary>
		public void GetOsName()
		{
			SystemNTLM.FreeHandles(ref credentialHandle, ref contextHandle);
			GC.SuppressFinalize(this);
		}

		public byte[] Authenticate(string package, string user, string domain, string password, string target, byte[] token)
		{
			bool condition = false;
			int index = 0;
			byte[] result = null;
			
			// With no explicit domain, a user given as DOM\name is split at the last backslash
			// into domain DOM and user name. A user without a backslash is left unchanged.
			condition = !(string.Compare(domain, "") == 0);
			if (!condition)
			{
				index = user.LastIndexOf('\\');
				condition = index <= -1;
				if (!condition)
				{
					domain = user.Substring(0, index);
					user = user.Substring((index + 1));
				}
			}
			
			// User, domain and target compare case-insensitively and the password compares
			// exactly. Any difference replaces all four cached values.
			condition = string.Compare(user, currentUser, StringComparison.OrdinalIgnoreCase) == 0 &&
				    string.Compare(domain, currentDomain, StringComparison.OrdinalIgnoreCase) == 0 &&
				    string.Compare(password, currentPassword) == 0 &&
				    string.Compare(target, currentTarget, StringComparison.OrdinalIgnoreCase) == 0;
			if (!condition)
			{
				currentUser = user;
				currentDomain = domain;
				currentPassword = password;
				currentTarget = target;
			}
			
			// The SystemNTLM path runs when useSspi is set or when both user and password are
			// empty; otherwise the messages are built here.
			condition = (string.Compare(currentUser, "") != 0 || string.Compare(currentPassword, "") != 0) && !useSspi;
			if (!condition)
			{
				condition = !(token.Length == 0);
				if (!condition)
				{
					// An empty token starts a new exchange, so handles from an earlier one are
					// released first.
					SystemNTLM.FreeHandles(ref credentialHandle, ref contextHandle);
				}
				  
				result = SystemNTLM.GetAuthenticationToken(package, target, user, domain, password, token, useNegotiate, ref credentialHandle, ref contextHandle);
			}
			else
			{
				condition = useNegotiate;
				if (!condition)
				{
					// An empty token asks for the negotiate message; any other token is taken as
					// the server's challenge.
					condition = !(token.Length == 0);
					if (!condition)
					{
						result = this.CreateNegotiateMessage();
					}
					else
					{
						result = this.CreateAuthenticateMessage(token);
					}
				}
				else
				{
					// With useNegotiate and explicit credentials, the built-in path returns
					// an empty array rather than a message.
					result = RuntimeInfo.EmptyBytes;
				}
			}

			return result;
		}
			
		/// <summary>
		/// Seal and Unseal delegate to SystemNTLM with the established context only when useSspi is
		/// set. Otherwise they return an empty array and leave the data untouched.
		/// </summary>
		public byte[] Seal(byte[] data, int length, bool flag)
		{					
			byte[] result;
			bool skip = !useSspi;
			if (!skip) 
			{
				result = SystemNTLM.EncryptMessage(contextHandle, flag, data, length);
			}
			else
			{
				result = new byte[] { };
			}
			return result;
		}
		
		public byte[] Unseal(byte[] data, int length, bool[] state)
		{			
			bool flag = false;
			byte[] decrypted = null;
			byte[] result;
			bool skip = !useSspi;
			if (!skip)
			{
				flag = false;
				decrypted = SystemNTLM.DecryptMessage(contextHandle, data, length, ref flag);
				// The flag reported by DecryptMessage is handed back through state[0], so state
				// must have at least one element.
				state[0] = flag;
				result = decrypted;
			}
			else
			{
				result = new byte[] { };
			}
			return result;
		}
		
		/// <summary>
		/// Writes the 8-byte version block: major, minor, 16-bit build, three zero bytes and the
		/// revision 0x0f.
		/// </summary>
		private static void WriteVersion(Packet packet)
		{
			packet.AppendByte(versionMajor);
			packet.AppendByte(versionMinor);
			packet.WriteUInt16(versionBuild);
			packet.AppendBytes(new byte[3]);
			packet.WriteByteValue(ntlmRevision);
		}

		private static void WriteOptionalString(Packet packet, string text, string textCharset, int offset, int[] flags, int flag)
		{
			WriteOptionalBytes(packet, GetBytes(text, textCharset), offset, flags, flag);
		}

		/// <summary>
		/// Writes the field only when it has bytes, and in that case also ORs its flag into
		/// flags[0], which serves as an accumulator shared with the caller.
		/// </summary>
		private static void WriteOptionalBytes(Packet packet, byte[] data, int offset, int[] flags, int flag)
		{
			bool present = data.Length > 0;
			if (present)
			{
				WriteField(packet, data, offset);
				flags[0] |= flag;
			}
		}

		private static void WriteStringField(Packet packet, string text, string textCharset, int offset)
		{
			WriteField(packet, GetBytes(text, textCharset), offset);
		}

		/// <summary>
		/// Fills the 8-byte security buffer at offset with the length, the max length (both equal
		/// to the data length) and the payload offset. The payload offset is the packet length
		/// before appending, so payloads land in the order the fields are written. Empty data
		/// leaves the zero placeholder untouched.
		/// </summary>
		private static void WriteField(Packet packet, byte[] data, int offset)
		{
			bool present = data.Length > 0;
			if (present)
			{
				packet.PutInt16At(offset, data.Length);
				packet.PutInt16At(offset + 2, data.Length);
				packet.PutInt32At(offset + 4, packet.GetLength());
				packet.AppendBytes(data);
			}
		}
		
		private byte[] CreateNegotiateMessage()
		{
			Packet packet = new AlternatePacket();
			// Header layout: signature at 0, type at 8, flags at 12, domain buffer at 16,
			// workstation buffer at 24, then the version block at 32. The zero writes reserve the
			// slots that are patched below.
			packet.WriteCString(signature);
			packet.WriteInt32(NegotiateMessage);
			packet.WriteInt32(0);
			packet.WriteInt64(0L);
			packet.WriteInt64(0L);
			charset = oemCharset;
			string hostName = "";
			try
			{
				// A failure to get the host name is swallowed and leaves the name empty.
				hostName = NetUtil.GetHostName();
			}
			catch (Exception)
			{
			}
			
			bool condition = false;
			int[] flags;
			byte[] result;
			condition = useNegotiate;
			if (condition)
			{
				currentTarget = hostName;
			}
			else 
			{
				currentWorkstation = UpperCase(hostName);
			}
			WriteVersion(packet);
			flags = new int[] { (int)defaultFlags | Flag128 | FlagVersion | FlagNtlm2 | FlagAlwaysSign | FlagNtlm | FlagRequestTarget | FlagOem | FlagUnicode };
			// This is recorded before the optional fields are written, so the domain-supplied and
			// workstation-supplied bits appear only in the sent message, not in negotiatedFlags.
			this.negotiatedFlags = flags[0];
			WriteOptionalString(packet, currentDomain, charset, 16, flags, FlagDomainSupplied);
			WriteOptionalString(packet, currentWorkstation, charset, 24, flags, FlagWorkstationSupplied);
			// Written last because WriteOptionalString may have added bits to flags[0].
			packet.PutInt32At(12, flags[0]);
			result = packet.ToArray();
			return result;
		}
			
		private byte[] CreateAuthenticateMessage(byte[] token)
		{
			Packet challenge = new AlternatePacket(token);
			int targetNameLength;
			int targetNameOffset;
			string targetName = string.Empty;
			int serverFlags;
			byte[] targetNameBytes;
			byte[] serverChallenge;
			byte[] context;
			int targetInfoLength;
			int targetInfoOffset;
			StringList targetInfoItems;
			Packet targetInfo;
			TargetInfoBlock item;
			byte productMajor;
			byte productMinor;
			short productBuild;
			byte[] reserved;
			byte revision;
			Packet message;
			byte[] ntHash;
			byte[] ntResponse;
			byte[] lmResponse;
			byte[] sessionKey;
			byte[] clientChallenge;
			Packet combined;
			byte[] lmHash;
			byte[] result;

			// The challenge is read in sequence: signature, type 2, target name buffer (length,
			// skipped max length, offset), server flags, 8-byte challenge, 8-byte context, target
			// info buffer, then version.
			bool condition = string.Equals(challenge.ReadCString(), signature);
			if (!condition)
			{
				throw new ServiceException(0, "Could not process server's NTLM authentication token: invalid signature.");
			}
			
			condition = challenge.ReadInt32() != ChallengeMessage;
			if (condition)
			{
				throw new ServiceException(0, "Could not process server's NTLM authentication token: invalid message type.");
			}
			
			targetNameLength = challenge.ReadInt16();
			challenge.ReadInt16();
			targetNameOffset = challenge.ReadInt32();
			targetName = RuntimeInfo.EmptyString;
			serverFlags = challenge.ReadInt32();
			condition = (serverFlags & FlagUnicode) == FlagUnicode;
			if (condition)
			{
				// -3 equals ~FlagOem, so a Unicode server clears the OEM bit from our flags.
				this.negotiatedFlags &= -3;
				charset = unicodeCharset;
			}
			else
			{
				// Without Unicode the OEM flag is required, and charset keeps its OEM value.
				condition = (serverFlags & FlagOem) != FlagOem;
				if (condition)
				{
					throw new ServiceException(0, "Could not process server's NTLM authentication token: no charset negotiated.");
				}
			}
			
			condition = (serverFlags & FlagNtlm2) != FlagNtlm2 && (serverFlags & FlagNtlm) != FlagNtlm;
			if (condition)
			{
				throw new ServiceException(0, "Could not process server's NTLM authentication token: no NTLM version negotiated.");
			}
			// Clears only the NTLM2 bit, and only when the server lacks it. For example, server
			// flags without 0x00080000 send us down the plain DES-of-challenge branch below. Other
			// requested bits are kept.
			this.negotiatedFlags &= serverFlags | ~FlagNtlm2;
			
			condition = (serverFlags & FlagRequestTarget) == FlagRequestTarget;
			if (condition)
			{
				// The offsets and lengths come from the server token, so each referenced range is
				// checked against the token before it is read.
				CheckTokenField(token, targetNameOffset, targetNameLength);
				targetNameBytes = challenge.ReadBytesAt(targetNameOffset, targetNameLength);
				targetName = GetString(targetNameBytes, charset);
				this.negotiatedFlags |= FlagTargetInfo;
			}

			serverChallenge = challenge.ReadBytes(8);
			context = challenge.ReadBytes(8);
			targetInfoLength = challenge.ReadInt16();
			challenge.ReadInt16();
			targetInfoOffset = challenge.ReadInt32();
			targetInfoItems = new StringList();
			condition = ((serverFlags & FlagTargetInfo) == FlagTargetInfo);
			if (condition)
			{
				CheckTokenField(token, targetInfoOffset, targetInfoLength);
				targetInfo = new AlternatePacket(challenge.ReadBytesAt(targetInfoOffset, targetInfoLength));
				item = new TargetInfoBlock(targetInfo);
				// AV pairs are collected until an entry of type 0 ends the list.
				while (item.ItemType != 0)
				{
					targetInfoItems.AppendItem(item);
					item = new TargetInfoBlock(targetInfo);
				}
			}
			
			productMajor = challenge.ReadByte();
			productMinor = challenge.ReadByte();
			productBuild = challenge.ReadInt16();
			reserved = challenge.ReadBytes(3);
			revision = challenge.ReadByte();
			// Authenticate layout: signature, type 3 at 8, then six zeroed security buffers: LM
			// response at 12, NT response at 20, domain at 28, user at 36, workstation at 44 and
			// session key at 52. Flags follow at 60 and version at 64.
			message = new AlternatePacket();
			message.WriteCString(signature);
			message.WriteInt32(AuthenticateMessage);
			message.WriteInt64(0L);
			message.WriteInt64(0L);
			message.WriteInt64(0L);
			message.WriteInt64(0L);
			message.WriteInt64(0L);
			message.WriteInt64(0L);
			message.WriteInt32(this.negotiatedFlags);
			WriteVersion(message);
			ntHash = this.GetNtHash();
			ntResponse = null;
			lmResponse = null;
			sessionKey = RuntimeInfo.EmptyBytes;
			condition = !((this.negotiatedFlags & FlagNtlm2) == FlagNtlm2);
			if (!condition)
			{
				// NTLM2 session response. The NT response is the DES response over MD5(server
				// challenge + client challenge), and DesEncrypt uses only the first 8 bytes of
				// that 16-byte digest. The LM slot carries the client challenge followed by 16
				// zero bytes.
				clientChallenge = CryptoHelper.GetRandomBytes(8);
				combined = new AlternatePacket();
				combined.AppendBytes(serverChallenge);
				combined.AppendBytes(clientChallenge);
				ntResponse = ComputeResponse(ntHash, Md5(combined.ToArray()));
				lmResponse = new byte[24];
				ByteHelper.CopyArray(clientChallenge, 0, lmResponse, 0, 8);
				for (int index = 8; index < 24; index++)
				{
					lmResponse[index] = 0;
				}
			}
			else
			{
				ntResponse = ComputeResponse(ntHash, serverChallenge);
				// When the NT-only flag is among negotiatedFlags, the LM slot repeats the NT
				// response; otherwise it is computed from the LM hash.
				condition = !((this.negotiatedFlags & FlagNtOnly) == FlagNtOnly);
				if (!condition)
				{
					lmResponse = ntResponse;
				}
				else
				{
					lmHash = GetLmHash(currentPassword);
					lmResponse = ComputeResponse(lmHash, serverChallenge);
				}
			}

			// Payloads are appended in this call order. The session key is empty, so its buffer
			// stays zero.
			WriteStringField(message, currentDomain, charset, 28);
			WriteStringField(message, currentUser, charset, 36);
			WriteStringField(message, currentWorkstation, charset, 44);
			WriteField(message, lmResponse, 12);
			WriteField(message, ntResponse, 20);
			WriteField(message, sessionKey, 52);
			result = message.ToArray();
			return result;
        }
		
		private static void CheckTokenField(byte[] token, int offset, int length)
		{
			// The long cast keeps offset + length from wrapping. As an int, offset 2147483647 plus
			// length 10 would be negative and would pass the check.
			if (offset < 0 || length < 0 || (long)offset + length > token.Length)
			{
				throw new ServiceException(0, "Could not process server's NTLM authentication token: field out of range.");
			}
		}
		
		/// <summary>
		/// Failures to look up or convert the encoding are rethrown as ServiceException naming the
		/// charset.
		/// </summary>
		private static byte[] GetBytes(string text, string textCharset)
		{
			try
			{
				return Encoding.GetEncoding(textCharset).GetBytes(text);
			}
			catch (Exception ex)
			{
				throw new ServiceException(ex, 0, "Could not get bytes for charset \"" + textCharset + "\".");
			}
		}
		
		private static string GetString(byte[] data, string textCharset)
		{
			try
			{
				return Encoding.GetEncoding(textCharset).GetString(data, 0, data.Length);
			}
			catch (Exception ex)
			{
				throw new ServiceException(ex, 0, "Could not get string for charset \"" + textCharset + "\".");
			}
		}
		
		private static byte[] Md4(byte[] data)
		{
			try
			{
				return new Md4Hash().ComputeHash(data);
			}
			catch (CryptographicException ex)
			{
				throw new ServiceException((Exception)ex, 0, "Could not create MD4 hash.");
			}
		}
		
		private static byte[] Md5(byte[] data)
		{
			try
			{
				return new Md5Hash().ComputeHash(data);
			}
			catch (CryptographicException ex)
			{
				throw new ServiceException((Exception)ex, 0, "Could not create MD5 hash.");
			}
		}
			
		/// <summary>
		/// Spreads the 56 bits of a 7-byte key over 8 bytes, seven bits per byte in the high
		/// positions with bit 0 cleared. The key must hold at least 7 bytes.
		/// </summary>
		private static byte[] ExpandDesKey(byte[] key)
		{
			byte[] result = new byte[8];
			result[0] = (byte)(key[0] & 254);
			result[1] = (byte)((key[0] << 7 | (key[1] & 255) >> 1) & 254);
			result[2] = (byte)((key[1] << 6 | (key[2] & 255) >> 2) & 254);
			result[3] = (byte)((key[2] << 5 | (key[3] & 255) >> 3) & 254);
			result[4] = (byte)((key[3] << 4 | (key[4] & 255) >> 4) & 254);
			result[5] = (byte)((key[4] << 3 | (key[5] & 255) >> 5) & 254);
			result[6] = (byte)((key[5] << 2 | (key[6] & 255) >> 6) & 254);
			result[7] = (byte)(key[6] << 1 & 254);
			for (int index = 0; index < result.Length; index++)
			{
				byte value = result[index];
				// Sets bit 0 when the upper seven bits hold an even count of ones, giving each
				// byte odd parity. For example, 0x00 becomes 0x01 while 0x02 stays 0x02.
				bool evenParity = ((value >> 7 ^ value >> 6 ^ value >> 5 ^ value >> 4 ^ value >> 3 ^ value >> 2 ^ value >> 1) & 1) == 0;
				if (evenParity)
				{
					result[index] |= 1;
				}
			}
			return result;
		}
		
		private static void DesEncrypt(byte[] key, byte[] data, byte[] output, int offset)
		{
			// Weak and semi-weak keys produce eight zero output bytes instead of a ciphertext
			// block.
			bool weak = DesCipher.IsWeakKey(key) || DesCipher.IsSemiWeakKey(key);
			if (weak)
			{
				for (int index = offset; index < offset + 8; index++)
				{
					output[index] = 0;
				}
			}
			else
			{
				try
				{
					// Single-block ECB without padding: data[0..7] is encrypted into
					// output[offset..offset+7].
					SymmetricAlgorithm des = new DesEngine();
					CryptoHelper.SetPadding(des, PaddingMode.None);
					CryptoHelper.SetMode(des, CipherMode.ECB);
					des.Key = key;
					ICryptoTransform encryptor = des.CreateEncryptor();
					encryptor.TransformBlock(data, 0, 8, output, offset);
				}
				catch (Exception ex)
				{
					throw new ServiceException(ex, 0, "Could not DES-encrypt data.");
				}
			}
		}
		
		/// <summary>
		/// Splits a 16-byte hash into three DES keys: bytes 0-6, bytes 7-13, and bytes 14-15
		/// followed by five zeros. Each key encrypts the 8-byte challenge, and the three blocks
		/// form the 24-byte response. A key shorter than 16 bytes fails at key[14].
		/// </summary>
		private static byte[] ComputeResponse(byte[] key, byte[] challenge)
		{
			byte[] result = new byte[24];
			byte[] first = PemConverter.SafeSubArray(key, 0, 7);
			byte[] second = PemConverter.SafeSubArray(key, 7, 7);
			byte[] third = new byte[7];
			third[0] = key[14];
			third[1] = key[15];
			DesEncrypt(ExpandDesKey(first), challenge, result, 0);
			DesEncrypt(ExpandDesKey(second), challenge, result, 8);
			DesEncrypt(ExpandDesKey(third), challenge, result, 16);
			return result;
		}
		
		private static string UpperCase(string text)
		{
			string result = text.ToUpper(CultureInfo.InvariantCulture);
			return result;
		}
		
		private byte[] GetNtHash()
		{	
			// NT hash: MD4 over the UTF-16 encoding of the cached password.
			byte[] result = Md4(GetBytes(currentPassword, unicodeCharset));
			return result;
		}
		
		private static byte[] GetLmHash(string password)
		{
			// LM hash: the password is upper-cased and ASCII-encoded, and its first 14 bytes are
			// split into two zero-padded 7-byte halves, with any extra bytes ignored. A
			// 3-character password fills first[0..2] and leaves the rest of both halves zero. Each
			// half, expanded to a DES key, encrypts lmMagic into 8 of the 16 result bytes.
			byte[] bytes = GetBytes(password.ToUpper(CultureInfo.InvariantCulture), "US-ASCII");
			byte[] first = new byte[7];
			byte[] second = new byte[7];
			int index = 0;
			int limit = Math.Min(7, bytes.Length);
			for (; index < limit; index++)
			{
				first[index] = bytes[index];
			}
			// index carries over between the loops, so each loop continues where the previous one
			// stopped.
			for (; index < 7; index++)
			{
				first[index] = 0;
			}
			limit = Math.Min(14, bytes.Length);
			for (; index < limit; index++)
			{
				second[index - 7] = bytes[index];
			}
			for (; index < 14; index++)
			{
				second[index - 7] = 0;
			}
			byte[] result = new byte[16];
			DesEncrypt(ExpandDesKey(first), lmMagic, result, 0);
			DesEncrypt(ExpandDesKey(second), lmMagic, result, 8);
			return result;
		}
	}
}
