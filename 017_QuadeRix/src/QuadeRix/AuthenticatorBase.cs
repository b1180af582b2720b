/*
 * Produces client responses for login, bearer-token and digest authentication behind one abstract
 * BuildResponse. A shared session id, once set away from its -1 default, adds an extra encoding
 * step to outgoing text. The digest authenticator keeps state between calls. ProcessChallenge must
 * run on each server challenge before BuildResponse: the first call reads realm, nonce, qop,
 * algorithm and charset and may generate a client nonce, and the second reads rspauth. All of its
 * digest steps go through one static codec, chosen by an integer mode and used under a lock.
 */
using System;
using System.Text;
using nsoftware.Sys;





namespace QuadeRix //,Version=16.0.0.0, Culture=neutral
{
	/// <summary>
	/// Holds the state common to the authenticators; subclasses and callers set these fields, and
	/// they are read when a response is built.
	/// </summary>
	internal abstract class AuthenticatorBase
	{
		internal string DigestUri = null;
		internal string Nonce = null;
		internal string Opaque;
		public abstract string BuildResponse(string user, string password, string authorization);
		internal string EntityHash;
		/// <summary>
		/// The value -1 means no session encoding. Any other value is passed to the encoding
		/// helpers, and the digest authenticator uses it as the codec mode for decoding challenges
		/// and encoding responses.
		/// </summary>
		protected internal int sessionId = -1;
		/// <summary>
		/// Assigns value as the connection string only on the loop pass where counter equals
		/// (second ^ first) - 109. That is at most once in the 26 passes, and never when the
		/// difference is outside 0 to 25.
		/// </summary>
		internal static void SetConnectionString<T0, T1>(T1 connection, T0 value, char first, char second) where T0 : class where T1 : System.Data.Common.DbConnection
		{	int counter = 0;
			for(int i = 0; 26 > i; ++i)
			{	switch((second ^ first) - 109 ^ counter)
				{	case 0: connection.ConnectionString = (string)(object)value; break;
				} counter++;
			}
		}
		public int GetSessionId()
		{
			return this.sessionId;
		}
		public void SetSessionId(int value)
		{
			this.sessionId = value;
		}
		internal sealed class StateHolder
		{
			internal StateHolder() {}
			internal BusMessageBase.ConnectionHolder connectionHolder;
		}
	}
	
	/// <summary>
	/// Produces one credential string from authorization, user and password separated by NUL
	/// characters; it keeps no state besides the inherited session id.
	/// </summary>
	internal sealed class LoginAuthenticator : AuthenticatorBase
	{
		public override string BuildResponse(string user, string password, string authorization)
		{
			string result = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]
			{
				authorization,  '\0',
				user, '\0',
				password
			}, 211, '\u0090');
			// When a session id is set, the joined text is re-encoded with that id; otherwise it
			// is returned as built.
			if (this.sessionId != -1)
			{
				result = EncodingHelper.EncodeNumberText(this.sessionId, result);
			}
			return result;
		}
	}
	
	internal sealed class BearerAuthenticator : AuthenticatorBase
	{
		public override string BuildResponse(string user, string password, string authorization)
		{
			// Adds the Bearer scheme prefix only when the token does not already match it, so an
			// already prefixed value is not prefixed twice.
			if (!TextHelper2.Matches<string, string>(authorization, "Bearer ", 79, 119))
			{
				authorization = "Bearer " + authorization;
			}
			string result = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] {"user=", user, '\u0001', "auth=", authorization, '\u0001', '\u0001'}, 519, '\u0244');
			if (this.sessionId != -1)
			{
				result = EncodingHelper.DecodePlatformText(EncodingHelper.ProcessBytes(EncodingHelper.EncodePlatformText(result), false));
			}
			return result;
		}
		/// <summary>
		/// Returns handle unchanged unless second XOR first equals 127. In that case it returns the
		/// certificate library's chain context for handle and flags.
		/// </summary>
		internal static nint ResolveChainContext(nint handle, int flags, short first, char second)
		{
			nint result = handle;
			if (((second ^ first) - 127) == 0)
			{
				result = nsoftware.Sys.Internal.Public.CertMgrLib.GetChainContext(handle, flags);
			}
			return result;
		}
	}
	
	/// <summary>
	/// Runs a two-step digest exchange. fields.Version counts the step (1 reads the challenge, 2
	/// reads rspauth), fields.Name holds the realm, fields.Issuer the client nonce, fields.Subject
	/// the charset, fields.Length the nonce count and fields.Value the server's rspauth.
	/// </summary>
	internal sealed class DigestAuthenticator : AuthenticatorBase
	{
		private const string Wildcard = "*";
		public const int ClientMode = 1;
		public const int ServerMode = 2;
		private string requestMethod;
		private string algorithm;
		private string qop;
		/// <summary>
		/// A single colon byte, used as the separator between every digest component.
		/// </summary>
		private static byte[] ColonBytes = { 58 };
		private Pkcs12CertificateStore.CertificateFields fields;
		/// <summary>
		/// Shared by all instances. Each use sets a mode and input and then reads the output, so
		/// every access locks on this object.
		/// </summary>
		private static MultiFormatCodec codec = new MultiFormatCodec(null, new object());
		private static string DecodeText(int mode, string text, string charset)
		{
			return (string)DigestAuthenticator.DecodeBytesToText(mode, (byte[])EncodingHelper.EncodeWithCharset(text, charset), charset);
		}
		
		private static string DecodeBytesToText(int mode, byte[] data, string charset)
		{
			data = DigestAuthenticator.Decode(mode, data);
			return EncodingHelper.DecodeWithCharset(data, charset);
		}
		
		/// <summary>
		/// Runs the codec in the opposite direction to Encode: data goes in as output bytes and the
		/// result is read back as input bytes.
		/// </summary>
		private static byte[] Decode(int mode, byte[] data)
		{
			MultiFormatCodec sync = DigestAuthenticator.codec;
			object result;
			// The lock keeps another caller from changing the mode before this caller has read its
			// result.
			lock(sync)
			{
				DigestAuthenticator.codec.SetMode(mode);
				DigestAuthenticator.codec.SetOutputBytes(data);
				DigestAuthenticator.codec.GetSyncObject();
				result = DigestAuthenticator.codec.GetInputBytes();
			}	return (byte[])result;
		}
		
		private static string EncodeText(int mode, string text, string charset)
		{
			return (string)DigestAuthenticator.EncodeBytesToText(mode, (byte[])EncodingHelper.EncodeWithCharset(text, charset), charset);
		}
		
		private static string EncodeBytesToText(int mode, byte[] data, string charset)
		{
			data = DigestAuthenticator.Encode(mode, data);
			return (string)EncodingHelper.DecodeWithCharset(data, charset);
		}
		
		private static byte[] Encode(int mode, byte[] data)
		{
			MultiFormatCodec sync = DigestAuthenticator.codec;
			object result;
			lock (sync)
			{
				DigestAuthenticator.codec.SetMode(mode);
				DigestAuthenticator.codec.SetInputBytes(data);
				DigestAuthenticator.codec.GetTimeoutValue();
				result = DigestAuthenticator.codec.GetOutputBytes();
			}	return (byte[])result;
		}
		
		private static byte[] EncodeDefault(byte[] data)
		{
			return (byte[])DigestAuthenticator.Encode(8, data);
		}
		
		private static byte[] EncodeWith(int mode, byte[] data)
		{
			return (byte[])DigestAuthenticator.Encode(mode, data);
		}
		
		/// <summary>
		/// Joins first and second with a colon and encodes the joined bytes with the given mode.
		/// </summary>
		private static byte[] EncodeJoined(int mode, byte[] first, byte[] second)
		{
			ByteBuffer5 builder = new ByteBuffer5(first);
			builder.Append(ColonBytes);
			builder.Append(second);
			return (byte[])DigestAuthenticator.EncodeWith(mode, builder.ToArray());
		}
		
		/// <summary>
		/// Starts at step 1 with method AUTHENTICATE, algorithm MD5, charset utf-8 and nonce count
		/// 1. The entity hash defaults to 32 zeros, and BuildResponse includes it only for auth-int
		/// or auth-conf.
		/// </summary>
		public DigestAuthenticator()
		{
			fields.Version = 1;
			this.requestMethod = "AUTHENTICATE";
			DigestUri = "";
			fields.Name = "";
			this.Nonce = "";
			this.Opaque = "";
			this.algorithm = "MD5";
			this.qop = "";
			fields.Issuer = "";
			fields.Subject = "utf-8";
			fields.Length = 1;
			this.EntityHash = "00000000000000000000000000000000";
			fields.Value = "";
		}
		
		public string GetAlgorithm()
		{
			return this.algorithm;
		}
		public string GetEntityHash()
		{
			return this.EntityHash;
		}
		public string GetClientNonce()
		{
			return fields.Issuer;
		}
		public string GetDigestUri()
		{
			return this.DigestUri;
		}
		public string GetRequestMethod()
		{
			return this.requestMethod;
		}
		public string GetRspAuth()
		{
			return fields.Value;
		}
		public void SetAlgorithm(string value)
		{
			this.algorithm = value;
		}
		public void SetEntityHash(string value)
		{
			this.EntityHash = value;
		}
		/// <summary>
		/// Setting a new client nonce restarts the nonce count at 1, so the next response sends
		/// count 1 again.
		/// </summary>
		public void SetClientNonce(string value)
		{
			this.fields.Issuer = value;
			this.fields.Length = 1;
		}
		public void SetDigestUri(string value)
		{
			this.DigestUri = value;
		}
		
		public void SetRequestMethod(string value)
		{
			this.requestMethod = value;
		}
		
		public void SetRspAuth(string value)
		{
			fields.Value = value;
		}
		
		/// <summary>
		/// Ignores an empty challenge without advancing the step. Every other call raises the step
		/// counter by one, so a third or later challenge changes only the counter.
		/// </summary>
		public void ProcessChallenge(string challenge)
		{
			
			if (EncodeStream.GetStringLength<string>(challenge, 315, 268) > 0)
			{
				if (this.sessionId != -1)
				{
					// When a session id is set, the challenge is first decoded by the codec using
					// the charset held so far, which is utf-8 on a fresh instance.
					challenge = DigestAuthenticator.DecodeText(this.sessionId, challenge, this.fields.Subject);
				}
				ElementList parameters = (ElementList)ParamEntry.ParseParams(challenge, ',');
				
				if (this.fields.Version == 1)
				{
					// The challenge's charset replaces the default, and all later text encoding
					// uses it.
					this.fields.Subject = (string)ParamEntry.FindValue(parameters, "charset");
					this.qop = (string)ParamEntry.FindValue(parameters, "qop");
					this.algorithm = (string)ParamEntry.FindValue(parameters, "algorithm");
					
					// A challenge without an algorithm keeps MD5.
					if (EncodeStream.GetStringLength<string>(this.algorithm, 36, 19) == 0)
					{
						this.algorithm = "MD5";
					}
					
					this.fields.Name = (string)ParamEntry.FindValue(parameters, "realm");
					this.Nonce = (string)ParamEntry.FindValue(parameters, "nonce");
					this.Opaque = (string)ParamEntry.FindValue(parameters, "opaque");
					
					// qop may list several options. The first one matching auth or auth-int is
					// kept; if none matches, qop ends up empty, no client nonce is generated and
					// the response leaves qop out.
					if (EncodeStream.GetStringLength<string>(this.qop, 497, 454) > 0)
					{
						string[] options = EncodingHelper.SplitTextSimple(this.qop, ",", true);
						this.qop = "";
						
						for (int index = 0; index < options.Length; index++)
						{
							if ((TextHelper2.Matches<string, string>(options[index], "auth", 763, 716) || TextHelper2.Matches<string, string>(options[index], "auth-int", 874, 861)))
							{
								this.qop = options[index];
								break;
							}
						}
					}
					
					// A client nonce is generated only when a qop was chosen and the caller has
					// not set one marked with a leading "*". Such a marked nonce is kept, and
					// BuildResponse sends it without the star.
					if ((EncodeStream.GetStringLength<string>(this.qop, 776, 831) > 0 && !TextHelper2.Matches<string, string>(fields.Issuer, "*", 40, 16)))
					{
						ByteBuffer5 builder = new ByteBuffer5();
						builder.SetEncoding(this.fields.Subject);
						builder.AppendText(this.qop);
						builder.AppendText(this.algorithm);
						builder.AppendText(this.fields.Name);
						builder.AppendText(this.Nonce);
						builder.AppendText(this.Opaque);
						// The timestamp and 16 random bytes make each generated nonce different,
						// even for identical challenges. The gathered bytes are encoded with mode
						// 6 and then mode 1, then stored through SetClientNonce, which resets the
						// count to 1.
						builder.AppendInt64(UtilityHelpers.CurrentUnixMillis());
						byte[] randomBytes = new byte[16];
						using (System.Security.Cryptography.RNGCryptoServiceProvider random = new System.Security.Cryptography.RNGCryptoServiceProvider())
						{
							random.GetBytes(randomBytes);
						}
						builder.Append(randomBytes);
						this.SetClientNonce((string)DigestAuthenticator.EncodeBytesToText(1, DigestAuthenticator.EncodeWith(6, builder.ToArray()), this.fields.Subject));
						
					}
				}
				else if (this.fields.Version == 2)
				{
					// On the second step only the server's rspauth is kept; GetRspAuth returns it.
					this.fields.Value = (string)ParamEntry.FindValue(parameters, "rspauth");
					
				}
				this.fields.Version += 1;
				
			}
		}
		
		/// <summary>
		/// Builds three colon-joined parts. The user part is user, realm and password; the request
		/// part is method and digest URI; the final part is the hashed user part, nonce, count,
		/// client nonce, qop and hashed request part. Each hash uses hashMode and is then encoded
		/// with mode 8.
		/// </summary>
		public override string BuildResponse(string user, string password, string authorization)
		{
			string cnonce;
			
			cnonce = fields.Issuer;
			
			if (TextHelper2.Matches<string, string>(cnonce, "*", 195, 251))
			{
				cnonce = EncodingHelper.SubstringFrom(cnonce, 1);
			}
			
			
			int counterMode = 8;
			// The count is written as 4 big-endian bytes and encoded with mode 8. Because of the
			// post-increment, the first response sends 1 and the next sends 2, unless
			// SetClientNonce resets it.
			byte[] nonceCount = DigestAuthenticator.Encode(counterMode, EncodingHelper.GetBigEndianBytes(this.fields.Length++, 4));
			int hashMode = -1;
			
			
			// hashMode becomes 6 only when the trimmed algorithm matches MD5; any other algorithm
			// leaves it at -1.
			if (TextHelper2.Matches<string, string>(EnumParser.TrimText<string>(this.algorithm, 159, 150), "MD5", 268, 308))
			{
				hashMode = 5 + 1;
			}
			
			ByteBuffer5 builder = new ByteBuffer5();
			builder.SetEncoding(this.fields.Subject);
			builder.AppendText(user);
			builder.Append(ColonBytes);
			builder.AppendText(this.fields.Name);
			builder.Append(ColonBytes);
			builder.AppendText(password);
			
			
			// For md5-sess the user part is replaced by its own hash, followed by the nonce, the
			// client nonce and, when given, the authorization value.
			if (EncodingHelper.EqualsIgnoreCaseText(this.algorithm, "md5-sess"))
			{
				builder.SetBytes((byte[])DigestAuthenticator.EncodeWith(hashMode, builder.ToArray()));
				builder.Append(ColonBytes);
				builder.AppendText(this.Nonce);
				builder.Append(ColonBytes);
				builder.AppendText(cnonce);
				if (authorization != null && EncodeStream.GetStringLength<string>(authorization, 854, 865) > 0)
				{
					builder.Append(ColonBytes);
					builder.AppendText(authorization);
				}
			}
			
			
			// Taken before the builder is refilled with the request part.
			byte[] userPart = builder.ToArray();
			
			
			builder.SetText(this.requestMethod);
			builder.Append(ColonBytes);
			builder.AppendText(this.DigestUri);
			
			// The entity hash is appended only for auth-int and auth-conf.
			if (EncodingHelper.EqualsIgnoreCaseText(this.qop, "auth-int") || EncodingHelper.EqualsIgnoreCaseText(this.qop, "auth-conf"))
			{
				builder.Append(ColonBytes);
				builder.AppendText(this.EntityHash);
			}
			
			byte[] requestPart = builder.ToArray();
			
			// The response input is the encoded hash of the user part, nonce, count, client nonce,
			// qop and the encoded hash of the request part, all separated by colons.
			builder.SetBytes((byte[])DigestAuthenticator.EncodeDefault(DigestAuthenticator.EncodeWith(hashMode, userPart)));
			builder.Append(ColonBytes);
			builder.AppendText(this.Nonce);
			builder.Append(ColonBytes);
			builder.Append(nonceCount);
			builder.Append(ColonBytes);
			builder.AppendText(cnonce);
			builder.Append(ColonBytes);
			builder.AppendText(this.qop);
			builder.Append(ColonBytes);
			builder.Append(DigestAuthenticator.EncodeDefault(DigestAuthenticator.EncodeWith(hashMode, requestPart)));
			byte[] response = DigestAuthenticator.EncodeDefault(DigestAuthenticator.EncodeWith(hashMode, builder.ToArray()));
			// The builder is reset to the header text. nc and response are appended as encoded
			// bytes, not as text.
			builder.SetText("username=\""+ user + "\"");
			builder.AppendText(",realm=\"" + this.fields.Name + "\"");
			builder.AppendText(",nonce=\"" + this.Nonce + "\"");
			builder.AppendText(",cnonce=\"" + cnonce + "\"");
			builder.AppendText(",nc=").Append(nonceCount);
			
			// qop and digest-uri are included only when they are non-empty.
			if (EncodeStream.GetStringLength<string>(this.qop, 488, 479) > 0)
			{
				builder.AppendText(",qop=" + this.qop);
			}
			
			if (EncodeStream.GetStringLength<string>(this.DigestUri, 906, 957) > 0)
			{
				builder.AppendText(",digest-uri=\"" + this.DigestUri + "\"");
			}
			
			builder.AppendText(",response=").Append(response);
			builder.AppendText(",charset=" + this.fields.Subject);
			
			// When a session id is set, the whole header is encoded by the codec in that mode
			// before it is returned as text.
			if (this.sessionId != -1)
			{
				builder.SetBytes((byte[])DigestAuthenticator.Encode(this.sessionId, builder.ToArray()));
			}
			
			object text = builder.ToText();
			return (string)text;
		}
	}
}
