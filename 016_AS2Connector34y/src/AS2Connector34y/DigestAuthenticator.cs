/*
 * Builds HTTP Digest Authorization header values from a server challenge. ParseHeader clears the
 * per-challenge state and reads qop, algorithm, realm, nonce and opaque from the challenge.
 * SetCredentials and SetRequest supply the user name, password, method, URI and body.
 * BuildAuthorizationHeader increments the nonce count, calls ComputeResponseDigest and assembles
 * the quoted parameter list. The settings fields are reused under their own names: Label holds the
 * user name, Host the realm, Secret the nonce, Subject the opaque value and Login the chosen qop.
 */
namespace AS2Connector34y;

using System;
using System.Security.Cryptography;

internal sealed class DigestAuthenticator
{
	private string algorithm;

	private string clientNonce;

	private int nonceCount;

	private string password;

	private string uri;

	private string method;

	private byte[] body;

	private StringPacketBuffer.ConnectionSettings settings = new StringPacketBuffer.ConnectionSettings();

	/// <summary>
	/// Clears only what comes from a challenge (realm, qop, nonce, opaque, client nonce and count)
	/// and sets the algorithm back to MD5. User name, password and request data stay, so one set of
	/// credentials can answer several challenges.
	/// </summary>
	public void Reset()
	{
		DigestAuthenticator hostOwner = this;
		System.Collections.IEnumerable emptyHost = "";
		hostOwner.settings.Host = emptyHost as string;
		DigestAuthenticator loginOwner = this;
		object emptyLogin = "";
		loginOwner.settings.Login = (string)emptyLogin;
		DigestAuthenticator secretOwner = this;
		object emptySecret = "";
		secretOwner.settings.Secret = emptySecret as string;
		DigestAuthenticator subjectOwner = this;
		object emptySubject = "";
		subjectOwner.settings.Subject = (string)emptySubject;
		this.algorithm = "MD5";
		this.clientNonce = "";
		this.nonceCount = 0;
	}

	/// <summary>
	/// Also drops the credentials and request data, and leaves the body as an empty array rather
	/// than null so ComputeResponseDigest can still read it.
	/// </summary>
	public void Clear()
	{
		this.Reset();
		DigestAuthenticator labelOwner = this;
		System.ICloneable emptyLabel = "";
		labelOwner.settings.Label = (string)emptyLabel;
		this.password = "";
		this.uri = "";
		this.method = "";
		this.body = new byte[0];
	}

	public DigestAuthenticator()
	{
		System.Collections.IEnumerable emptyHost = "";
		this.settings.Host = (string)emptyHost;
		object emptyLogin = "";
		this.settings.Login = (string)emptyLogin;
		System.ICloneable emptySecret = "";
		this.settings.Secret = emptySecret as string;
		System.Collections.Generic.IEnumerable<char> emptySubject = "";
		this.settings.Subject = emptySubject as string;
		this.algorithm = "";
		this.clientNonce = "";
		this.nonceCount = 0;
		System.ICloneable emptyLabel = "";
		this.settings.Label = emptyLabel as string;
		this.password = "";
		this.uri = "";
		this.method = "";
		this.body = new byte[0];
		// Clear runs Reset, so a new instance ends with the algorithm set to MD5 rather than the
		// empty string assigned above.
		this.Clear();
	}

	public void SetCredentials(string userName, string userPassword)
	{
		DigestAuthenticator labelOwner = this;
		object userValue = userName;
		labelOwner.settings.Label = userValue as string;
		this.password = userPassword;
	}

	public void SetRequest(string requestMethod, string requestUri, byte[] requestBody)
	{
		this.method = requestMethod;
		this.uri = requestUri;
		this.body = requestBody;
		// A null body is replaced by an empty array because the auth-int branch of
		// ComputeResponseDigest always reads the body.
		bool flag = requestBody == null;
		if (flag)
		{
			this.body = new byte[0];
		}
	}

	public void ParseHeader(string header)
	{
		// Reset comes first, so a parameter missing from this challenge reads as an empty string
		// instead of keeping a value from an earlier challenge.
		this.Reset();
		this.settings.Login = GetParameter(header, "qop");
		this.algorithm = GetParameter(header, "algorithm");
		if (this.algorithm.Length == 0)
		{
			this.algorithm = "MD5";
		}
		this.settings.Host = GetParameter(header, "realm");
		this.settings.Secret = GetParameter(header, "nonce");
		this.settings.Subject = GetParameter(header, "opaque");
		// qop may list several options, and the first entry that ConnectorBase.AreEqual matches
		// against auth or auth-int is kept. If none matches, qop ends up empty and the digest is
		// built without count, client nonce and qop.
		if (this.settings.Login.Length > 0)
		{
			string[] offered = CertificateCodec.SplitValuesWithOptions(this.settings.Login, ",", true) as string[];
			this.settings.Login = "";
			for (int i = 0; i < offered.Length; i++)
			{
				if (ConnectorBase.AreEqual<string, string>(offered[i], "auth", 819, '\u030A') || ConnectorBase.AreEqual<string, string>(offered[i], "auth-int", 44, '\u0015'))
				{
					this.settings.Login = offered[i];
					break;
				}
			}
		}
		// A fresh client nonce is hashed from the challenge values and the current Unix time in
		// milliseconds. The count restarts at zero, so the first header sent carries count 1.
		if (this.settings.Login.Length > 0 && !FlaggedEnvelope.StartsWithText<string, string>(this.clientNonce, "*", 816, '\u034E'))
		{
			this.clientNonce = string.Concat(new object[]
			{
				this.settings.Login,
				this.algorithm,
				this.settings.Host,
				this.settings.Secret,
				this.settings.Subject,
				TimeUtilities.UnixTimeMilliseconds()
			});
			this.clientNonce = HashHex(6, this.clientNonce);
			this.nonceCount = 0;
		}
	}

	/// <summary>
	/// Builds three parts. secretHash comes from user, realm and password. requestHash comes from
	/// method and URI. data comes from the nonce and, when qop is set, the count, client nonce and
	/// qop. The response is KeyedDigest of HashHex(secretHash) and data followed by
	/// HashHex(requestHash).
	/// </summary>
	public string ComputeResponseDigest()
	{
		int hashMode = -1;
		string cnonce = this.clientNonce;
		if (FlaggedEnvelope.StartsWithText<string, string>(cnonce, "*", 742, '\u0298'))
		{
			cnonce = CertificateCodec.SkipChars(cnonce, 1);
		}
		string secretHash = "";
		// Only an algorithm starting with MD5 sets hashMode to 6 and fills secretHash. Any other
		// name leaves hashMode at -1 and secretHash empty.
		if (FlaggedEnvelope.StartsWithText<string, string>(this.algorithm, "MD5", 981, '\u03AB'))
		{
			hashMode = 6;
			secretHash = StringPacketBuffer.JoinStrings(new string[]
			{
				this.settings.Label,
				":",
				this.settings.Host,
				":",
				this.password
			}, 'X', 22);
			// For MD5-sess, the user, realm and password hash is combined again with the server
			// nonce and the client nonce.
			if (ConnectorBase.AreEqual<string, string>(this.algorithm, "MD5-sess", 709, '\u02FC'))
			{
				secretHash = StringPacketBuffer.JoinStrings(new string[]
				{
					HashHex(hashMode, secretHash),
					":",
					this.settings.Secret,
					":",
					cnonce
				}, '@', 14);
			}
		}
		string requestHash = MatchReader.JoinOrReplace<string, string, string>(this.method, ":", this.uri, 1001, 937);
		// With auth-int, the hash of the body, read as a string, is added after the method and URI
		// part.
		if (CertificateCodec.EqualsIgnoreCase(this.settings.Login, "auth-int"))
		{
			requestHash = MatchReader.JoinOrReplace<string, string, string>(requestHash, ":", HashHex(hashMode, CertificateCodec.BytesToString(this.body)), 521, 585);
		}
		string data = ContextHelper.JoinStrings<string, string>(this.settings.Secret, ":", '\u0014', ']');
		// Without qop, the data part is just the nonce followed by the request hash.
		if (this.settings.Login.Length > 0)
		{
			string count = CertificateCodec.BytesToString(CertificateCodec.TransformWithFlag(8, CertificateCodec.IntToFixedBytes(this.nonceCount, 4)));
			data = string.Concat(new string[]
			{
				data,
				count,
				":",
				cnonce,
				":",
				this.settings.Login,
				":"
			});
		}
		data = data + HashHex(hashMode, requestHash);
		data = KeyedDigest(hashMode, HashHex(hashMode, secretHash), data);
		return data;
	}

	public string BuildAuthorizationHeader()
	{
		// Without a user name or a server nonce there is nothing to answer, so an empty string is
		// returned and the count is not advanced.
		if (this.settings.Label.Length == 0 || this.settings.Secret.Length == 0)
		{
			return "";
		}
		TextBuffer header = new TextBuffer("Digest username=\"" + this.settings.Label + "\"");
		header.AppendText(", realm=\"" + this.settings.Host + "\"");
		if (this.settings.Login.Length > 0)
		{
			header.AppendText(", qop=\"" + this.settings.Login + "\"");
		}
		header.AppendText(", algorithm=\"" + this.algorithm + "\"");
		header.AppendText(", uri=\"" + this.uri + "\"");
		header.AppendText(", nonce=\"" + this.settings.Secret + "\"");
		// The count is incremented here, before ComputeResponseDigest runs, so the nc value in the
		// header and the one inside the digest are the same.
		byte[] count = CertificateCodec.TransformWithFlag(8, CertificateCodec.IntToFixedBytes(this.nonceCount = this.nonceCount + 1, 4));
		header.AppendText(ContextHelper.JoinStrings<string, string>(", nc=", CertificateCodec.BytesToString(count), '\u01C6', '\u018F'));
		string cnonce = this.clientNonce;
		if (FlaggedEnvelope.StartsWithText<string, string>(cnonce, "*", 994, '\u039C'))
		{
			cnonce = CertificateCodec.SkipChars(cnonce, 1);
		}
		header.AppendText(", cnonce=\"" + cnonce + "\"");
		header.AppendText(", response=\"" + this.ComputeResponseDigest() + "\"");
		// opaque is echoed back only when the challenge supplied one.
		if (this.settings.Subject.Length > 0)
		{
			header.AppendText(", opaque=\"" + this.settings.Subject + "\"");
		}
		return header.ToText();
	}

	/// <summary>
	/// Returns the value after name=, without its quotes, ending at the first comma outside quotes
	/// or at the end of the header; a missing name gives an empty string. For realm="x",
	/// nonce="abc" and name realm: start lands on x, the quote after x drops quotes to 0, and the
	/// comma sets end. The quote before the comma is then stepped back over, giving x.
	/// </summary>
	private static string GetParameter(string header, string name)
	{
		int start = 0;
		int end = -1;
		int quotes = 0;
		start = StringIndexer.b<string, string>(header, ContextHelper.JoinStrings<string, string>(name, "=", 'C', '\n'), 633, 606);
		if (start == -1)
		{
			return "";
		}
		start += name.Length + 1;
		// An opening quote is counted and skipped so it is not part of the value.
		if (MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(header, start, '\u0308', 828) == '"')
		{
			quotes = quotes + 1;
			start += quotes;
		}
		for (int position = start; end == -1 && position < header.Length; position++)
		{
			switch (MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(header, position, 'Y', 109))
			{
			case ',':
				if (quotes == 0)
				{
					end = position;
				}
				if (end > 0 && MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(header, end - 1, '\u039D', 937) == '"')
				{
					end--;
				}
				break;
			case '"':
				quotes--;
				break;
			}
		}
		// With no closing comma found, the value runs to the end of the header, minus a trailing
		// quote.
		if (end == -1)
		{
			end = header.Length;
			if (end > start && header[end - 1] == '"')
			{
				end--;
			}
		}
		return CertificateCodec.SliceString(header, start, end);
	}

	/// <summary>
	/// Encodes the text with CertificateCodec.EncodeDefault, transforms the bytes with the given
	/// mode and then with mode 8, and turns the result into a string. Every hash in this class goes
	/// through here.
	/// </summary>
	private static string HashHex(int mode, string text)
	{
		object value = CertificateCodec.EncodeDefault(text);
		value = CertificateCodec.TransformWithFlag(mode, value as byte[]);
		value = CertificateCodec.TransformWithFlag(8, value as byte[]);
		object result = CertificateCodec.BytesToString(value as byte[]);
		return result as string;
	}

	/// <summary>
	/// Hashes the result of MatchReader.JoinOrReplace on secret, a colon and data, using the same
	/// mode.
	/// </summary>
	private static string KeyedDigest(int mode, string secret, string data)
	{
		System.Collections.Generic.IEnumerable<char> digest = HashHex(mode, MatchReader.JoinOrReplace<string, string, string>(secret, ":", data, 64, 0));
		return digest as string;
	}
}
