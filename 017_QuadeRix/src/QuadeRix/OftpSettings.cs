/*
 * Holds the OFTP connection profile and turns its stored string values into typed results. A
 * static constructor fills two shared tables: KeyNameMap, which translates lowercase setting keys
 * into stored names for MapKey, and DefaultSettings3, which holds a default for each mapped key.
 * Each getter reads a value by key and supplies its own fallback, and the certificate path getters
 * first resolve the value against the base data directory. OnLoaded and PrepareSave both pass
 * DefaultSettings3 to AddMissing before the base class continues. PrepareSave also derives the
 * private key subject from the private key file.
 */
using MelmeTro;

namespace QuadeRix
{
public class OftpSettings : ConnectionProfile
{

	/// <summary>
	/// Shared by all instances and filled once in the static constructor; keys are lowercase and
	/// values are stored names, e.g. "sslpublickeypath" → "SSLPublicKeyPath".
	/// </summary>
	public static TypedTable<string, string> KeyNameMap = new TypedTable<string, string>();
	/// <summary>
	/// After the static constructor this table has an entry for every key in KeyNameMap: six keys
	/// carry real defaults and the rest hold an empty string.
	/// </summary>
	public static TypedTable<string, string> DefaultSettings3 = new TypedTable<string, string>();
	public OftpSettings(string sn) : base(sn)
	{
	}

	static OftpSettings()
	{
		KeyNameMap.Put("ssid", "SSID");
		KeyNameMap.Put("password", "Password");
		KeyNameMap.Put("port", "Port");
		KeyNameMap.Put("usessl", "UseSSL");
		KeyNameMap.Put("sslprivatekeypath", "SSLPrivateKeyPath");
		KeyNameMap.Put("sslprivatekeypassword", "SSLPrivateKeyPassword");
		KeyNameMap.Put("sslprivatekeysubject", "SSLPrivateKeySubject");
		KeyNameMap.Put("sslpublickeypath", "SSLPublicKeyPath");
		KeyNameMap.Put("privatekeypath", "PrivateKeyPath");
		KeyNameMap.Put("privatekeypassword", "PrivateKeyPassword");
		KeyNameMap.Put("privatekeysubject", "PrivateKeySubject");
		KeyNameMap.Put("publickeypath", "PublicKeyPath");
		KeyNameMap.Put("authchallengeprivatekeypath", "AuthChallengePrivateKeyPath");
		KeyNameMap.Put("authchallengeprivatekeypassword", "AuthChallengePrivateKeyPassword");
		KeyNameMap.Put("authchallengeprivatekeysubject", "AuthChallengePrivateKeySubject");
		KeyNameMap.Put("authchallengepublickeypath", "AuthChallengePublicKeyPath");
		KeyNameMap.Put("signprivatekeypath", "SignPrivateKeyPath");
		KeyNameMap.Put("signprivatekeypassword", "SignPrivateKeyPassword");
		KeyNameMap.Put("signprivatekeysubject", "SignPrivateKeySubject");
		KeyNameMap.Put("signpublickeypath", "SignPublicKeyPath");
		KeyNameMap.Put("receiptsignprivatekeypath", "ReceiptSignPrivateKeyPath");
		KeyNameMap.Put("receiptsignprivatekeypassword", "ReceiptSignPrivateKeyPassword");
		KeyNameMap.Put("receiptsignprivatekeysubject", "ReceiptSignPrivateKeySubject");
		KeyNameMap.Put("receiptsignpublickeypath", "ReceiptSignPublicKeyPath");
		KeyNameMap.Put("rolloverprivatekeypath", "RolloverPrivateKeyPath");
		KeyNameMap.Put("rolloverprivatekeypassword", "RolloverPrivateKeyPassword");
		KeyNameMap.Put("rolloverprivatekeysubject", "RolloverPrivateKeySubject");
		KeyNameMap.Put("rolloverpublickeypath", "RolloverPublicKeyPath");
		KeyNameMap.Put("verifycerts", "VerifyCerts");
		KeyNameMap.Put("trustedcerts", "TrustedCerts");
		KeyNameMap.Put("receivedfilenameformat", "ReceivedFilenameFormat");
		KeyNameMap.Put("deleteonerror", "DeleteOnError");
		KeyNameMap.Put("sslenabledprotocols", "SSLEnabledProtocols");
		KeyNameMap.Put("logdebug", "LogDebug");
		KeyNameMap.Put("serverlogfolder", "ServerLogFolder");
		// These explicit defaults match the fallbacks in the getters below, e.g. port 6619 here
		// and in LocalPort, and "TLSv1.1,TLSv1.2" here and in SslProtocols, so the two places
		// change together.
		DefaultSettings3.Put("port", "6619");
		DefaultSettings3.Put("usessl", "true");
		DefaultSettings3.Put("verifycerts", "false");
		DefaultSettings3.Put("deleteonerror", "true");
		DefaultSettings3.Put("sslenabledprotocols", "TLSv1.1,TLSv1.2");
		DefaultSettings3.Put("logdebug", "false");
		// Any mapped key without an explicit default gets "", so "ssid" ends up as "" while "port"
		// keeps "6619". Keys outside KeyNameMap, such as "systemlogpath", get no entry here.
		foreach (string er in KeyNameMap.Keys)
		{
			if (!DefaultSettings3.ContainsKey(er))
			{
				DefaultSettings3.Put(er, "");
			}
		}

	}

	public string GetSsid()
	{
		return FileUtils.DefaultIfEmpty(GetValue("ssid"), "");
	}

	public string GetPassword()
	{
		return FileUtils.DefaultIfEmpty(GetValue("password"), "");
	}

	public int LocalPort()
	{
		return FileUtils.ParseIntOrDefault(GetValue("port"), 6619);
	}

	public bool GetUseSsl()
	{
		return FileUtils.ParseBool(GetValue("usessl"), true);
	}

	/// <summary>
	/// Path getters like this one resolve the stored value against base.DataDirectory(), and an
	/// empty result becomes "".
	/// </summary>
	public string SslCertificate()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("sslprivatekeypath")), "");
	}

	public string SslCertificatePassword()
	{
		return FileUtils.DefaultIfEmpty(GetValue("sslprivatekeypassword"), "");
	}

	/// <summary>
	/// Subject getters fall back to "*" rather than "" when no subject is stored.
	/// </summary>
	public string SslCertificateSubject()
	{
		return FileUtils.DefaultIfEmpty(GetValue("sslprivatekeysubject"), "*");
	}

	/// <summary>
	/// This method returns the resolved sslpublickeypath value, not the profile folder, and it
	/// hides the base member of the same name. The other getters call base.DataDirectory()
	/// explicitly for that reason, since an unqualified call here would give the SSL public key
	/// path.
	/// </summary>
	public string DataDirectory()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("sslpublickeypath")), "");
	}

	public string SslProtocols()
	{
		return FileUtils.DefaultIfEmpty(GetValue("sslenabledprotocols"), "TLSv1.1,TLSv1.2");
	}

	public string PrivateCertificate()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("privatekeypath")), "");
	}

	public string PrivateCertificatePassword()
	{
		return FileUtils.DefaultIfEmpty(GetValue("privatekeypassword"), "");
	}

	public string PrivateCertificateSubject()
	{
		return FileUtils.DefaultIfEmpty(GetValue("privatekeysubject"), "*");
	}

	public string PublicCertificate()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("publickeypath")), "");
	}

	public string AsymmetricCertificate()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("authchallengeprivatekeypath")), "");
	}

	public string AsymmetricCertificatePassword()
	{
		return FileUtils.DefaultIfEmpty(GetValue("authchallengeprivatekeypassword"), "");
	}

	public string AsymmetricCertificateSubject()
	{
		return FileUtils.DefaultIfEmpty(GetValue("authchallengeprivatekeysubject"), "*");
	}

	public string PublicAsymmetricCertificate()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("authchallengepublickeypath")), "");
	}

	public string SigningCertificate()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("signprivatekeypath")), "");
	}

	public string SigningCertificatePassword()
	{
		return FileUtils.DefaultIfEmpty(GetValue("signprivatekeypassword"), "");
	}

	public string SigningCertificateSubject()
	{
		return FileUtils.DefaultIfEmpty(GetValue("signprivatekeysubject"), "*");
	}

	public string PublicSigningCertificate()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("signpublickeypath")), "");
	}

	public string ReceiptCertificate()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("receiptsignprivatekeypath")), "");
	}

	public string ReceiptCertificatePassword()
	{
		return FileUtils.DefaultIfEmpty(GetValue("receiptsignprivatekeypassword"), "");
	}

	public string ReceiptCertificateSubject()
	{
		return FileUtils.DefaultIfEmpty(GetValue("receiptsignprivatekeysubject"), "*");
	}

	public string PublicReceiptCertificate()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("receiptsignpublickeypath")), "");
	}

	public string RolloverCertificate()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("rolloverprivatekeypath")), "");
	}

	public string RolloverCertificatePassword()
	{
		return FileUtils.DefaultIfEmpty(GetValue("rolloverprivatekeypassword"), "");
	}

	public string RolloverCertificateSubject()
	{
		return FileUtils.DefaultIfEmpty(GetValue("rolloverprivatekeysubject"), "*");
	}

	public string PublicRolloverCertificate()
	{
		return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("rolloverpublickeypath")), "");
	}

	/// <summary>
	/// This key and several below (enablelogging, signnerpcreator, sslenabledciphersuites,
	/// useserversecondport, serversecondport, allowweakdhkeys) are absent from KeyNameMap. MapKey
	/// therefore sends them to the base mapping, and DefaultSettings3 holds no default for them, so
	/// the getter's fallback is the only default.
	/// </summary>
	public string GetSystemLogPath()
	{
		return FileUtils.DefaultIfEmpty(GetValue("systemlogpath"), "");
	}

	public bool IsLoggingEnabled()
	{
		return FileUtils.ParseBool(GetValue("enablelogging"), true);
	}

	public bool IsLogDebug()
	{
		return FileUtils.ParseBool(GetValue("logdebug"), false);
	}

	public bool SignNerpCreator()
	{
		return FileUtils.ParseBool(GetValue("signnerpcreator"), true);
	}

	public string SslCipherSuites()
	{
		return FileUtils.DefaultIfEmpty(GetValue("sslenabledciphersuites"), "");
	}

	public bool UseServerSecondPort()
	{
		return FileUtils.ParseBool(GetValue("useserversecondport"), false);
	}

	/// <summary>
	/// Reads serversecondport with a fallback of 6618, which differs from the main port default of
	/// 6619.
	/// </summary>
	public int AutoReplyPort()
	{
		return FileUtils.ParseIntOrDefault(GetValue("serversecondport"), 6618);
	}

	public string ReceivedFileNameFormat()
	{
		return FileUtils.DefaultIfEmpty(GetValue("receivedfilenameformat"), "");
	}

	public bool UseTrustedCertificates()
	{
		return FileUtils.ParseBool(GetValue("verifycerts"), false);
	}

	public string TrustedCertificatesData()
	{
		return FileUtils.DefaultIfEmpty(GetValue("trustedcerts"), "");
	}

	public bool DeleteOnError()
	{
		return FileUtils.ParseBool(GetValue("deleteonerror"), true);
	}

	public bool AllowWeakDHKeys()
	{
		return FileUtils.ParseBool(GetValue("allowweakdhkeys"), false);
	}

	public string ServerLogFolder()
	{
		return FileUtils.DefaultIfEmpty(GetValue("serverlogfolder"), "");
	}

	/// <summary>
	/// A null or empty key comes back unchanged, and a key found in KeyNameMap returns its stored
	/// name, e.g. "verifycerts" → "VerifyCerts". Any other key goes to base.MapKey. Lookup is
	/// exact, so an already mapped name such as "UseSSL" is not in the table and also goes to the
	/// base.
	/// </summary>
	protected override string MapKey(string o)
	{
		if (FileUtils.IsNullOrEmpty(o))
		{
			return o;
		}
		else
		{
			if (KeyNameMap.ContainsKey(o))
			{
				return KeyNameMap.Get(o);
			}
			else
			{
				return base.MapKey(o);
			}
		}

	}

	protected override void PrepareSave()
	{
		// Runs only when a private key path is set: the subject is recomputed from that file and
		// its password and stored, replacing any privatekeysubject entered by hand. The path is
		// joined with CombineRelativePath here, while PrivateCertificate uses ResolvePath.
		if (!FileUtils.IsNullOrEmpty(GetValue("privatekeypath")))
		{
			SetValue("privatekeysubject", CertificateHelper.GenerateCertificate(FileUtils.CombineRelativePath(base.DataDirectory(), GetValue("privatekeypath")), GetValue("privatekeypassword")));
		}

		// Defaults pass through AddMissing after the subject step and before base.PrepareSave
		// runs.
		AddMissing(DefaultSettings3);
		base.PrepareSave();
	}

	protected override void OnLoaded()
	{
		// The same defaults table goes through AddMissing on load, before base.OnLoaded continues.
		AddMissing(DefaultSettings3);
		base.OnLoaded();
	}

	protected override string GetSectionName()
	{
		// Name of the section under which this profile's settings are grouped.
		return "OFTP";
	}

}
}
