namespace QuadeRix
{
	/// <summary>
	/// The RNIF profile: this party's business identifier and its private and signing certificates.
	/// </summary>
	public class RnifCertificateSettings : ConnectionProfile
	{
		public RnifCertificateSettings(string dataDirectory) : base(dataDirectory)
		{
		}

		public string GetBusinessIdentifier()
		{
			return FileUtils.DefaultIfEmpty(GetValue("businessidentifier"), "");
		}

		/// <summary>The private certificate (decryption, and signing when no signing certificate is set).</summary>
		public new string GetSettings()
		{
			return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(DataDirectory(), GetValue("privatecertificate")), "");
		}

		public string GetPrivateCertificatePassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("privatecertificatepassword"), "");
		}

		public string GetPrivateCertificateSubject()
		{
			return FileUtils.DefaultIfEmpty(GetValue("privatecertificatesubject"), "*");
		}

		public string GetSigningCertificate()
		{
			return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(DataDirectory(), GetValue("signingcertificate")), "");
		}

		public string GetSigningCertificatePassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("signingcertificatepassword"), "");
		}

		public string GetSigningCertificateSubject()
		{
			return FileUtils.DefaultIfEmpty(GetValue("signingcertificatesubject"), "*");
		}
	}
}
